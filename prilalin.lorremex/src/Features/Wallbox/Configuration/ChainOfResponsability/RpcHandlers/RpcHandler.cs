using System.Threading.Tasks;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability.RpcHandlers
{
    /// <summary>
    /// Base node for chains of remote calls, where every node is built with the same command and
    /// the node that owns it acts on it.
    /// </summary>
    public abstract class RpcHandler
    {
        /// <summary>
        /// Service for Rpc methods.
        /// </summary>
        protected readonly IRpcService _rpcService;

        /// <summary>
        /// Command to execute along this chain.
        /// </summary>
        protected readonly DeviceCommand _commandToExecute;

        /// <summary>
        /// Next node in the chain.
        /// </summary>
        protected RpcHandler successor;

        /// <summary>
        /// Request logic.
        /// </summary>
        /// <param name="wallboxDto">Wallbox data.</param>
        /// <returns>Wallbox state after request.</returns>
        public abstract Task<ChargerServiceState> HandleRequest(IWallboxDto wallboxDto);

        /// <summary>
        /// Initializes a new instance of the <see cref="RpcHandler"/> class.
        /// </summary>
        /// <param name="rpcService">rpc service.</param>
        /// <param name="commandToExecute">command to execute.</param>
        public RpcHandler(IRpcService rpcService, DeviceCommand commandToExecute)
        {
            _rpcService = rpcService;
            _commandToExecute = commandToExecute;
        }

        /// <summary>
        /// Sets next node in the chain.
        /// </summary>
        /// <param name="successor">Next node in the chain.</param>
        public void SetSuccessor(RpcHandler successor) => this.successor = successor;
    }
}

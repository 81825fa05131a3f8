/*
 * Builds the eco-toggle chain with the same services for every handler and returns its head.
 * Callers invoke HandleRequest on the head, and each handler either claims the request or passes
 * it on.
 */
using prilalin.lorremex.services.Services;
using prilalin.lorremex.BLE.ConnectionWrapper;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox.Details.ToggleEcoChainOfResponsability
{
    public static class ToggleEcoFactory
    {
        public static ToggleEcoChainHandler GetChain(INetworkService networkService, IBleServiceWrapper bleServiceWrapper, ILogger logger)
        {
            var selfConsumptionHandler = new SelfConsumptionHandler(networkService, bleServiceWrapper, logger);
            var scheduleHandler = new ScheduleHandler(networkService, bleServiceWrapper, logger);
            var smartTariffHandler = new SmartTariffHandler(networkService, bleServiceWrapper, logger);
            var standardHandler = new StandardHandler(networkService, bleServiceWrapper, logger);
            var defaultHandler = new DefaultHandler(networkService, logger);

            // The wiring order is SelfConsumption → Schedule → SmartTariff → Standard → Default,
            // and the first handler whose condition matches wins. For example, a Solar request on
            // a Dynamic network reaches StandardHandler only if the two earlier handlers pass it
            // on.
            selfConsumptionHandler.SetSuccessor(scheduleHandler);
            scheduleHandler.SetSuccessor(smartTariffHandler);
            smartTariffHandler.SetSuccessor(standardHandler);
            // DefaultHandler is the tail. It receives no successor and no BLE wrapper.
            standardHandler.SetSuccessor(defaultHandler);

            return selfConsumptionHandler;
        }

    }
}

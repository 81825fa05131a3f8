
/*
 * Response holding a list of parameter entries, each pairing a ParameterName with a VariantTypes
 * tag and its value stored as an untyped object.
 */
using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

public class GetParametersResponse : BaseResponse
{
    public List<ParameterItem> Payload { get; set; } = new();

    public class ParameterItem
    {
        public ParameterName Parameter { get; set; }
        public VariantTypes Type { get; set; }
        public object Data { get; set; }

        public override string ToString()
        {
            return $"{nameof(Parameter)}: {Parameter}, {nameof(Type)}: {Type}, {nameof(Data)}: {Data}";
        }
    }
}

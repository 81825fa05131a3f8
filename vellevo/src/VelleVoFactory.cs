/*
 * Creates decoders, either with a new BLEMessageValidatorsService or with a validator service
 * supplied by the caller.
 */
namespace vellevo;

public static class VelleVoFactory
{
    public static VelleVoDecoder Decoder()
    {
        return new VelleVoDecoder(new BLEMessageValidatorsService());
    }
    public static VelleVoDecoder Decoder(IBLEMessageValidatorsService service)
    {
        return new VelleVoDecoder(service);
    }

}

/*
 * Firmware version set: an integer hardware version plus semantic versions for the ESP32 and STM32
 * images, printed together by ToString; it has no BaseResponse status.
 */
using Semver;

namespace vellevo.Protocol;

public class FwVersionResponse
{
    
    public int HardwareVersion { get; set; }
    
    public SemVersion ESP32 { get; set; }
    public SemVersion STM32 { get; set; }
    
    public override string ToString() =>
        $"{nameof(HardwareVersion)}: {HardwareVersion}, {nameof(ESP32)}: {ESP32}, {nameof(STM32)}: {STM32}";
    
}

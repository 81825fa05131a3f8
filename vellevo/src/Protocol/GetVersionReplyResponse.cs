/*
 * Version reply in which hardware, ESP32 and STM32 are all semantic versions, unlike
 * FwVersionResponse where hardware is an int; ToString prints all three.
 */
using Semver;
namespace vellevo.Protocol;

public class GetVersionReplyResponse : BaseResponse
{
    public SemVersion HardwareVersion { get; set; }
    public SemVersion ESP32 { get; set; }
    public SemVersion STM32 { get; set; }
    public override string ToString() =>
    $"{nameof(HardwareVersion)}: {HardwareVersion}, {nameof(ESP32)}: {ESP32}, {nameof(STM32)}: {STM32}";
}

using System.Text.Json;
using System.Text.Json.Serialization;

namespace prilalin.lorremex.common.Helpers;

/// <summary>
/// System.Text.Json with case-insensitive names on read; bad input throws JsonException, null
/// input throws ArgumentNullException.
/// </summary>
public static class JsonHelper
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true,
        ReferenceHandler = ReferenceHandler.IgnoreCycles
    };

    public static string Serialize<T>(T value) =>
        JsonSerializer.Serialize(value, Options);

    public static T Deserialize<T>(string json) =>
        JsonSerializer.Deserialize<T>(json, Options);
}

/// <summary>
/// Writes a TimeSpan as its whole number of seconds, and reads it back from seconds.
/// </summary>
public class TimeSpanFromSecondsConverter : JsonConverter<TimeSpan>
{
    public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        TimeSpan.FromSeconds(reader.GetDouble());

    public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options) =>
        writer.WriteNumberValue((long)value.TotalSeconds);
}

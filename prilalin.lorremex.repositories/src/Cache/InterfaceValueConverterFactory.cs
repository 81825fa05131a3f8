/*
 * A System.Text.Json converter factory that round-trips values whose declared type is an interface
 * or abstract class by recording the runtime type next to the value. CacheRepository adds it to
 * its options, so Save writes this wrapper and Get checks it when a file is read back.
 */
using System.Collections;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace prilalin.lorremex.repositories.Cache;

/// <summary>
/// Lets values declared by an interface or abstract type (such as IEvse) be read back: each is
/// written as {"$type": concrete type, "value": …}. Only a type that implements the declared
/// one is accepted when reading.
/// </summary>
internal class InterfaceValueConverterFactory : JsonConverterFactory
{
    /// <summary>
    /// Collections are left to the built-in converters, which then ask the options for each
    /// element, so a List of an interface still gets wrapped element by element.
    /// </summary>
    public override bool CanConvert(Type typeToConvert) =>
        (typeToConvert.IsInterface || typeToConvert.IsAbstract)
        && typeToConvert != typeof(object)
        && !typeof(IEnumerable).IsAssignableFrom(typeToConvert);

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(typeof(InterfaceValueConverter<>).MakeGenericType(typeToConvert));

    private class InterfaceValueConverter<T> : JsonConverter<T>
    {
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;
            if (!root.TryGetProperty("$type", out var typeName) || !root.TryGetProperty("value", out var value))
            {
                throw new JsonException($"No concrete type stored for {typeof(T).Name}");
            }

            // The name is the "FullName, AssemblyName" text that Write produced; an unknown name
            // gives null.
            var type = Type.GetType(typeName.GetString() ?? string.Empty);
            if (type is null || !typeof(T).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new JsonException($"Type {typeName.GetString()} cannot be read as {typeof(T).Name}");
            }

            return (T)value.Deserialize(type, options);
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            var type = value.GetType();
            writer.WriteStartObject();
            writer.WriteString("$type", $"{type.FullName}, {type.Assembly.GetName().Name}");
            writer.WritePropertyName("value");
            // Serializing as the concrete type keeps this factory from being chosen again for the
            // same value.
            JsonSerializer.Serialize(writer, value, type, options);
            writer.WriteEndObject();
        }
    }
}

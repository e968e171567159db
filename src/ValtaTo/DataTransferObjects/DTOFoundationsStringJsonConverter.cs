/*
 * Bridges System.Text.Json to Newtonsoft.Json for DTO_Api and its subclasses. Reading and writing
 * both go through Newtonsoft's JSON text.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Serializes an API object through its JSON text as written by Newtonsoft.Json.
    /// </summary>
    public class DTOFoundationsStringJsonConverter : JsonConverter<DTO_Api>
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return typeof(DTO_Api).IsAssignableFrom(typeToConvert);
        }

        public override DTO_Api Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using (JsonDocument document = JsonDocument.ParseValue(ref reader))
            {
                // The raw JSON is parsed again by Newtonsoft as the requested runtime type, so a
                // subclass comes back as itself. The System.Text.Json options are not used.
                return (DTO_Api)Newtonsoft.Json.JsonConvert.DeserializeObject(document.RootElement.GetRawText(), typeToConvert);
            }
        }

        public override void Write(Utf8JsonWriter writer, DTO_Api value, JsonSerializerOptions options)
        {
            // Newtonsoft's text is written as-is, so System.Text.Json settings such as naming
            // policy do not apply.
            writer.WriteRawValue(Newtonsoft.Json.JsonConvert.SerializeObject(value));
        }
    }
}

// Stand-in for System.Web.Script.Serialization.JavaScriptSerializer (System.Web.Extensions of .NET Framework):
// only what this project calls, handed on to System.Text.Json; a DateTime is written as that serializer writes it,
// "\/Date(<milliseconds since 1970-01-01 UTC>)\/".
namespace System.Web.Script.Serialization
{
    public class JavaScriptSerializer
    {
        private static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping, Converters = { new DateConverter() } };

        public string Serialize(object obj)
        {
            return System.Text.Json.JsonSerializer.Serialize(obj, obj == null ? typeof(object) : obj.GetType(), options);
        }

        private class DateConverter : System.Text.Json.Serialization.JsonConverter<DateTime>
        {
            public override DateTime Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
            {
                return reader.GetDateTime();
            }

            public override void Write(System.Text.Json.Utf8JsonWriter writer, DateTime value, System.Text.Json.JsonSerializerOptions options)
            {
                writer.WriteRawValue("\"\\/Date(" + (long)(value.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds + ")\\/\"");
            }
        }
    }
}

// Stand-in for System.Web.Script.Serialization.JavaScriptSerializer (System.Web.Extensions of .NET Framework):
// only what this project calls, handed on to System.Text.Json.
namespace System.Web.Script.Serialization
{
    public class JavaScriptSerializer
    {
        private static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public string Serialize(object obj)
        {
            return System.Text.Json.JsonSerializer.Serialize(obj, obj == null ? typeof(object) : obj.GetType(), options);
        }
    }
}

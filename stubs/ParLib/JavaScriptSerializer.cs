// Stand-in for System.Web.Script.Serialization.JavaScriptSerializer (System.Web.Extensions of
// .NET Framework), which net10.0 lacks. Only Serialize, handed on to Newtonsoft.Json.
namespace System.Web.Script.Serialization
{
    public class JavaScriptSerializer
    {
        public string Serialize(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }
    }
}

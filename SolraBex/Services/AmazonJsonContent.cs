using System.Text;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// A request body holding the object as UTF-8 JSON (application/json).
    /// </summary>
    public class AmazonJsonContent : System.Net.Http.StringContent
    {
        public AmazonJsonContent(object body, JsonSerializerSettings settings = null)
            : base(JsonConvert.SerializeObject(body, settings), Encoding.UTF8, "application/json")
        {
        }
    }
}

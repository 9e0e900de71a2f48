using System.Collections;
using System.Configuration;
using System.Web.Script.Serialization;

namespace galtetro.Screen
{
  /// <summary>
  /// Builds the request that goes to the GALTETRO server: its base url, the API key header and the
  /// data as JSON, all from the host's app settings GaltetroUrl and GaltetroApiKey.
  /// </summary>
  public class QuickAssistInterface
  {
    public void buildQuickAssistRequest<T>(T data, ref PostData postData)
    {
      postData.url = ConfigurationManager.AppSettings["GaltetroUrl"];
      postData.headers = new ArrayList { new HeaderData { name = "X-Api-Key", value = ConfigurationManager.AppSettings["GaltetroApiKey"] } };
      postData.body = new JavaScriptSerializer().Serialize(data);
    }
  }
}

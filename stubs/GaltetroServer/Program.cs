// Stand-in for the GALTETRO server: a plain sign-on service on HttpListener. Every answer is
// computed from the request and from the JSON settings file (API key, 3DES key in hex and the
// config object it serves), which is read again for each request.
// Usage: GaltetroServer.exe http://127.0.0.1:PORT/ settings.json
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace GaltetroServer
{
  public class Program
  {
    private static Dictionary<string, Dictionary<string, string>> signOns = new Dictionary<string, Dictionary<string, string>>();

    public static void Main(string[] args)
    {
      Start(args[0], args[1]);
      Console.WriteLine("GALTETRO server stand-in listening on " + args[0]);
      Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string prefix, string settingsPath)
    {
      HttpListener listener = new HttpListener();
      listener.Prefixes.Add(prefix);
      listener.Start();
      new Thread(() => {
        try {
          while (true) answer(listener.GetContext(), settingsPath);
        } catch (Exception) {
          // The listener was stopped.
        }
      }) { IsBackground = true }.Start();
      return listener;
    }

    private static void answer(HttpListenerContext context, string settingsPath)
    {
      JavaScriptSerializer serializer = new JavaScriptSerializer();
      Dictionary<string, object> settings = serializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(settingsPath));
      HttpListenerRequest request = context.Request;
      string path = request.Url.AbsolutePath;
      string body = new StreamReader(request.InputStream).ReadToEnd();
      bool post = request.HttpMethod == "POST";
      int status = 200;
      string contentType = "application/json";
      string text;
      Dictionary<string, string> signOn;

      if (!post && path == "/sso/config") {
        text = serializer.Serialize(settings["Config"]);
      } else if (post && request.Headers["X-Api-Key"] != (string)settings["ApiKey"]) {
        status = 401;
        text = "Missing or wrong X-Api-Key";
      } else if (post && path == "/sso/guid") {
        string guid = Guid.NewGuid().ToString();
        signOns[guid] = serializer.Deserialize<Dictionary<string, string>>(body);
        text = serializer.Serialize(new { guid });
      } else if (post && path == "/sso/transformData") {
        string inputData = serializer.Deserialize<Dictionary<string, string>>(body)["inputData"];
        if (Regex.IsMatch(inputData, "^([0-9A-Fa-f]{16})+$")) {
          text = serializer.Serialize(new { transformedData = decrypt(inputData, (string)settings["TripleDesKey"]) });
        } else {
          status = 400;
          text = "inputData must be hex in whole 8-byte blocks";
        }
      } else if (!post && path.StartsWith("/sso/") && signOns.TryGetValue(path.Substring(5), out signOn)) {
        contentType = "text/html";
        text = $"<html><body><h2>GALTETRO QuickAssist</h2><p>User: {WebUtility.HtmlEncode(signOn["UserId"])}</p>" +
          $"<p>Account: {WebUtility.HtmlEncode(signOn["ExternalAccount"])}</p></body></html>";
      } else {
        status = 404;
        text = "Not found";
      }

      Console.WriteLine($"{request.HttpMethod} {path} {status}");
      byte[] bytes = Encoding.UTF8.GetBytes(text);
      context.Response.StatusCode = status;
      context.Response.ContentType = contentType;
      context.Response.OutputStream.Write(bytes, 0, bytes.Length);
      context.Response.Close();
    }

    /// <summary>3DES, ECB, no padding; the NULs that fill the last block are trimmed.</summary>
    private static string decrypt(string hex, string keyHex)
    {
      using (TripleDES tripleDes = TripleDES.Create()) {
        tripleDes.Key = SoapHexBinary.Parse(keyHex).Value;
        tripleDes.Mode = CipherMode.ECB;
        tripleDes.Padding = PaddingMode.None;
        byte[] input = SoapHexBinary.Parse(hex).Value;
        return Encoding.UTF8.GetString(tripleDes.CreateDecryptor().TransformFinalBlock(input, 0, input.Length)).TrimEnd('\0');
      }
    }
  }
}

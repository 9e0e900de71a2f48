using CefSharp;
using CefSharp.WinForms;
using System.Configuration;
using System.Windows.Forms;

namespace galtetro.Screen
{
  /// <summary>
  /// The DNAapp's screen, created by the host: shows the GALTETRO page and binds its
  /// BrowserInterface into the page's script as "galtetro".
  /// </summary>
  public class GaltetroScreen : UserControl
  {
    public GaltetroScreen()
    {
      string galtetroUrl = ConfigurationManager.AppSettings["GaltetroUrl"];
      if (!Cef.IsInitialized) Cef.Initialize(new CefSettings());
      ChromiumWebBrowser chromeBrowser = new ChromiumWebBrowser(galtetroUrl) { Dock = DockStyle.Fill };
      chromeBrowser.JavascriptObjectRepository.Register("galtetro", new BrowserInterface(galtetroUrl, chromeBrowser), true);
      Controls.Add(chromeBrowser);
    }
  }
}

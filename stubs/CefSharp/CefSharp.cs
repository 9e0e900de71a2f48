// Stand-in for CefSharp, the embedded Chromium renderer: only the members that galtetro.Screen
// calls. The browser is a plain WinForms label that shows its address, or the HTML last loaded
// into it, as text; the objects bound for the page's script are kept by name.
using System.Collections.Generic;
using System.Windows.Forms;

namespace CefSharp
{
  public class CefSettings
  {
  }

  public static class Cef
  {
    public static bool IsInitialized { get; private set; }

    public static bool Initialize(CefSettings settings)
    {
      IsInitialized = true;
      return true;
    }
  }

  public class JavascriptObjectRepository
  {
    public Dictionary<string, object> Objects { get; } = new Dictionary<string, object>();

    public void Register(string name, object objectToBind, bool isAsync)
    {
      Objects[name] = objectToBind;
    }
  }
}

namespace CefSharp.WinForms
{
  public class ChromiumWebBrowser : Label
  {
    public string Address { get; }
    public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

    public ChromiumWebBrowser(string address)
    {
      Address = address;
      Text = address;
    }

    public void LoadHtml(string html)
    {
      Text = html;
    }

    public void ShowDevTools()
    {
      Form devTools = new Form { Text = "DevTools" };
      devTools.Controls.Add(new Label { Text = Address, Dock = DockStyle.Fill });
      devTools.Show();
    }
  }
}

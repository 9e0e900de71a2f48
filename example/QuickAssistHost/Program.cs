// Plays the host program's part for the DNAapp: loads the DNA stand-in's data, shows the real
// GaltetroScreen in a form, then makes each CALL, in order, on the object that the screen
// registered as "galtetro", as the page's script would, and prints what each returns.
// Usage: QuickAssistHost.exe DATA.json [getConfig|getCreditCards|getDebitCards|quickAssist=EXTERNALACCOUNT|developerTools ...]
using CefSharp.WinForms;
using galtetro.Screen;
using OSI.Core.Data;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace QuickAssistHost
{
  public static class Program
  {
    [STAThread]
    public static void Main(string[] args)
    {
      DataLoader.Load(args[0]);
      Console.WriteLine("BuildInformation.GetVersionObject(): " + BuildInformation.GetVersionObject());
      Console.WriteLine("galtetro.Screen assembly version: " + typeof(GaltetroScreen).Assembly.GetName().Version);

      GaltetroScreen screen = new GaltetroScreen { Dock = DockStyle.Fill };
      Form form = new Form { Text = "DNA - GALTETRO QuickAssist", Width = 900, Height = 600 };
      form.Controls.Add(screen);
      object galtetro = ((ChromiumWebBrowser)screen.Controls[0]).JavascriptObjectRepository.Objects["galtetro"];
      form.Shown += async (sender, e) => {
        foreach (string call in args.Skip(1)) {
          string[] parts = call.Split(new[] { '=' }, 2);
          object result = galtetro.GetType().GetMethod(parts[0]).Invoke(galtetro, parts.Skip(1).ToArray());
          if (result is Task<string> json) {
            Console.WriteLine(parts[0] + ": " + await json);
          } else {
            if (result is Task task) await task;
            Console.WriteLine(parts[0] + ": done");
          }
        }
      };
      Application.Run(form);
    }
  }
}

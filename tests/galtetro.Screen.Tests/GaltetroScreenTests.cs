using CefSharp;
using CefSharp.WinForms;
using galtetro.Screen;
using OSI.Base.Tasks;
using OSI.Core.Business.Common;
using OSI.Core.Business.Organization;
using OSI.Core.Data;
using OSI.Core.Windows.Tasks;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace galtetro.Screen.Tests
{
  /// <summary>
  /// Each test opens the screen as the host does, on the DNA stand-in's data.json, and calls the
  /// object it registered as "galtetro", with the GALTETRO server stand-in at GaltetroUrl.
  /// </summary>
  public class GaltetroScreenTests
  {
    private static readonly string galtetroUrl = ConfigurationManager.AppSettings["GaltetroUrl"];
    /// <summary>
    /// One temp file is shared by every test. The server reads it again on each request, so serve()
    /// can change the config in the middle of a test without a restart.
    /// </summary>
    private static readonly string settingsPath = Path.GetTempFileName();
    /// <summary>
    /// Static, so the server is started only once across all test instances. The error-page test
    /// stops it and puts a new listener here.
    /// </summary>
    private static HttpListener server;
    private ChromiumWebBrowser browser;
    private BrowserInterface galtetro;

    public GaltetroScreenTests()
    {
      // No message loop runs here, so awaits must not resume on a WinForms context.
      WindowsFormsSynchronizationContext.AutoInstall = false;
      // Reloading restores the user, bank options and active task that an earlier test may have
      // overwritten.
      DataLoader.Load("data.json");
      // The default config has empty code lists and masking on. Tests that need other values call
      // serve again.
      serve("{\"CreditCardCodes\":[],\"DebitCardCodes\":[],\"AccountStatusCodes\":[],\"maskCardNumbers\":true}");
      // HttpListener prefixes must end with a slash, so "/" is appended to the url.
      if (server == null) server = GaltetroServer.Program.Start(galtetroUrl + "/", settingsPath);
      // GaltetroScreen adds its browser as its only control, so Controls[0] is that browser.
      browser = (ChromiumWebBrowser)new GaltetroScreen().Controls[0];
      galtetro = (BrowserInterface)browser.JavascriptObjectRepository.Objects["galtetro"];
    }

    private static void serve(string config)
    {
      // The server compares ApiKey with the X-Api-Key header of every POST and answers 401 on a
      // mismatch. GaltetroApiKey in the app settings must equal this value for the POST requests
      // to succeed.
      File.WriteAllText(settingsPath, "{\"ApiKey\":\"galtetro-test-key\",\"TripleDesKey\":\"8C1F4A7B2D9E03C5F61A7E2B4D8C9F0135A7C2E4B6D8F091\",\"Config\":" + config + "}");
    }

    // Each listed account as its number and the display of its third-party id.
    private static string credit(string json)
    {
      // Keeps the account number and ExtAcctNbrDisplay of the first external id only. That id
      // arrives as a dictionary, which gives strings like "1001 XXXX XXXX XXXX 4444".
      return string.Join(", ", new JavaScriptSerializer().Deserialize<List<JSONAcct>>(json).Select(acct => acct.AcctNbr + " " + ((Dictionary<string, object>)acct.ExternalOrganizationIds[0])["ExtAcctNbrDisplay"]));
    }

    private static string debit(string json)
    {
      // Builds strings like "501 XXXX XXXX XXXX 7899" from each card's agreement number and
      // ExtCardNbrDisplay.
      return string.Join(", ", new JavaScriptSerializer().Deserialize<List<JSONDebitCard>>(json).Select(card => card.AgreeNbr + " " + card.ExtCardNbrDisplay));
    }

    private static Form openForm(Func<Form, bool> match)
    {
      // Polls Application.OpenForms up to 100 times at 100 ms, about ten seconds, for the window
      // that the code under test opens. It throws TimeoutException if no window appears.
      for (int wait = 0; wait < 100; wait++) {
        Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(match);
        if (form != null) return form;
        Thread.Sleep(100);
      }
      throw new TimeoutException("no such window opened");
    }

    [Fact]
    public void screen_registers_galtetro_on_a_browser_at_GaltetroUrl()
    {
      Assert.True(Cef.IsInitialized);
      Assert.Equal(galtetroUrl, browser.Address);
      Assert.NotNull(galtetro);
    }

    [Fact]
    public async Task getCreditCards_lists_masked_third_party_external_accounts_of_person_or_organization()
    {
      // In the expected masking, every four-character group is X except the last. The last group
      // keeps the final four characters, so 1003's longer value shows eight groups.
      Assert.Equal("1001 XXXX XXXX XXXX 4444, 1002 XXXX XXXX XXXX 0004, 1003 XXXX XXXX XXXX XXXX XXXX XXXX XXXX 70FC", credit(await galtetro.getCreditCards()));
      // Switching the task to organization 2 is expected to list only that organization's account
      // 2001.
      TaskManager.ActiveTask = new CoreTask { ActiveOrganization = new Org { OrgNbr = 2 } };
      Assert.Equal("2001 XXXX XXXX XXXX 3333", credit(await galtetro.getCreditCards()));
    }

    [Fact]
    public async Task getDebitCards_lists_agreements_with_members_and_issues_of_person_or_organization()
    {
      string json = await galtetro.getDebitCards();
      Assert.Equal("501 XXXX XXXX XXXX 7899, 502 XXXX XXXX XXXX XXXX XXXX XXXX XXXX 84CD, 503 XXXX XXXX XXXX XXXX XXXX XXXX XXXX XXXX XXXX XXXX XXXX XXXX XXXX XXXX XXXX A1EA, 504 XXXX XXXX XXXX XXXX XXXX XXXX XXXX 4242", debit(json));
      // Checks the raw JSON as well, because debit() reads only agreement numbers and displays and
      // not the nested members and issues.
      Assert.Contains("\"Members\":[{\"MemberNbr\":1,\"CurrentIssueNbr\":2,\"Issues\":[{\"IssueNbr\":2,\"CurrStatusCd\":\"ACT\"", json);
      TaskManager.ActiveTask = new CoreTask { ActiveOrganization = new Org { OrgNbr = 2 } };
      json = await galtetro.getDebitCards();
      Assert.Equal("601 XXXX XXXX XXXX 2222", debit(json));
      Assert.Contains("\"Members\":[{\"MemberNbr\":3,\"CurrentIssueNbr\":1,\"Issues\":[{\"IssueNbr\":1,\"CurrStatusCd\":\"ISS\"", json);
    }

    [Fact]
    public async Task no_person_or_organization_gives_empty_lists()
    {
      // A task with neither an active person nor an active organization is expected to give "[]"
      // from both calls.
      TaskManager.ActiveTask = new CoreTask();
      Assert.Equal("[]", await galtetro.getCreditCards());
      Assert.Equal("[]", await galtetro.getDebitCards());
    }

    [Fact]
    public async Task getConfig_applies_the_servers_codes_and_masking()
    {
      // Nothing given: masking stays on, no code filters, and ACT, CO and CWB stay, so the closed
      // 1004 is still left out.
      serve("{}");
      await galtetro.getConfig();
      Assert.Equal("1001 XXXX XXXX XXXX 4444, 1002 XXXX XXXX XXXX 0004, 1003 XXXX XXXX XXXX XXXX XXXX XXXX XXXX 70FC", credit(await galtetro.getCreditCards()));
      Assert.StartsWith("501 XXXX XXXX XXXX 7899, 502 XXXX XXXX XXXX XXXX XXXX XXXX XXXX 84CD, 503", debit(await galtetro.getDebitCards()));

      // With these filters only the VISA account and the DBT cards are expected, and account
      // status is limited to ACT. Masking off shows whole numbers, and card 503 drops out.
      serve("{\"CreditCardCodes\":[\"VISA\"],\"DebitCardCodes\":[\"DBT\"],\"AccountStatusCodes\":[\"ACT\"],\"maskCardNumbers\":false}");
      await galtetro.getConfig();
      Assert.Equal("1001 4111222233334444", credit(await galtetro.getCreditCards()));
      Assert.Equal("501 4000001234567899, 502 EBD148D012B1DCDDD88218C22A9284CD, 504 G0000000000000000000000000004242", debit(await galtetro.getDebitCards()));
    }

    [Fact]
    public async Task getConfig_shows_the_error_page_when_the_server_does_not_answer()
    {
      // Stopping the listener makes GetContext throw in the server thread, which then exits. The
      // finally block starts a new listener so that later tests still have a server.
      server.Stop();
      try {
        await galtetro.getConfig();
      } finally {
        server = GaltetroServer.Program.Start(galtetroUrl + "/", settingsPath);
      }
      Assert.Contains("<h2>GALTETRO DNAapp Error</h2>", browser.Text);
      Assert.Contains("<p>getConfig</p>", browser.Text);
    }

    [Fact]
    public async Task legacy_encrypted_numbers_are_transformed_by_the_server()
    {
      // Options is the dictionary from data.json, so the next constructor's reload undoes this
      // change. Under "3DES" the server's /sso/transformData is expected to decrypt the legacy
      // numbers of 1003, 502 and 503.
      BankOption.Options["SDCP"].BankOptionValue = "3DES";
      Assert.Equal("1001 XXXX XXXX XXXX 4444, 1002 XXXX XXXX XXXX 0004, 1003 XXXX XXXX XXXX 1881", credit(await galtetro.getCreditCards()));
      Assert.Equal("501 XXXX XXXX XXXX 7899, 502 XXXX XXXX XXXX 3210, 503 XXXX XXXX XXXX 9424, 504 XXXX XXXX XXXX XXXX XXXX XXXX XXXX 4242", debit(await galtetro.getDebitCards()));
    }

    [Fact]
    public async Task AES_or_VOLTAGE_in_any_case_transforms_nothing()
    {
      // Lowercase "aes" and mixed-case "Voltage" are expected to leave the values as they are
      // under the default option.
      foreach (string sdcp in new[] { "aes", "Voltage" }) {
        BankOption.Options["SDCP"].BankOptionValue = sdcp;
        Assert.EndsWith("1003 XXXX XXXX XXXX XXXX XXXX XXXX XXXX 70FC", credit(await galtetro.getCreditCards()));
        Assert.StartsWith("501 XXXX XXXX XXXX 7899, 502 XXXX XXXX XXXX XXXX XXXX XXXX XXXX 84CD", debit(await galtetro.getDebitCards()));
      }
    }

    [Fact]
    public async Task quickAssist_signs_the_teller_on_and_opens_the_guid_page()
    {
      // The call is not awaited. The test waits for the window whose first control is a browser.
      galtetro.quickAssist("1003");
      Form form = openForm(open => open.Controls.Count > 0 && open.Controls[0] is ChromiumWebBrowser);
      string address = ((ChromiumWebBrowser)form.Controls[0]).Address;
      // Invoke runs Close on the thread that created the window.
      form.Invoke((Action)form.Close);
      Assert.StartsWith(galtetroUrl + "/sso/", address);
      // For a GET on a guid that was posted, the server answers with a page holding the
      // HTML-encoded UserId and ExternalAccount from the sign-on body.
      string page = await new HttpClient().GetStringAsync(address);
      Assert.Contains("User: TELLER7", page);
      Assert.Contains("Account: 1003", page);
    }

    [Fact]
    public void developerTools_opens_dev_tools_on_the_screens_browser()
    {
      galtetro.developerTools();
      Form devTools = openForm(open => open.Text == "DevTools");
      string shown = devTools.Controls[0].Text;
      devTools.Close();
      Assert.Equal(browser.Address, shown);
    }

    [Fact]
    public void version_is_1_0_0_1000_both_ways()
    {
      // AssemblyInfo sets the assembly version from BuildInformation.Version, so both checks are
      // expected to give 1.0.0.1000.
      Assert.Equal(new Version(1, 0, 0, 1000), BuildInformation.GetVersionObject());
      Assert.Equal(new Version(1, 0, 0, 1000), typeof(GaltetroScreen).Assembly.GetName().Version);
    }
  }
}

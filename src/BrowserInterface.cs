/*
 * Builds JSON strings for the active person's or organization's external card accounts and card
 * agreements, and opens a separate browser window for a single-sign-on link from the server at
 * galtetroUrl. Accounts and agreements are read from the core business collections and filtered by
 * code lists. Those lists hold their defaults until getConfig succeeds against /sso/config. When
 * IsLegacy3DesEncryption holds, card numbers that match a stored-value pattern are posted to
 * /sso/transformData through Transform, and then masked for display. Failures are reported in
 * message boxes, except in getConfig, which loads an error page into the embedded browser.
 */
using CefSharp;
using CefSharp.WinForms;
using OSI.Base.Tasks;
using OSI.Core.Business.Account;
using OSI.Core.Business.Agreement;
using OSI.Core.Data;
using OSI.Core.Windows.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Windows.Forms;
using OSI.Core.Base;
using OSI.Core.Security;
using Agreement = OSI.Core.Business.Agreement;

namespace galtetro.Screen
{
  /// <summary>
  /// Flat copy of an Acct for serialization. Dates and enum values are stored as their ToString
  /// text, and ExternalOrganizationIds holds JSONExternalOrganizationId objects.
  /// </summary>
  public class JSONAcct
  {
    public string AcctAcctDescription;
    public string AccountCurrency;
    public long? AcctNbr;
    public string AcctOpenDate;
    public string AcctProductDescription;
    public string AddressFormatDescription;
    public string AllAcctRolesString;
    public JSONBranchOrg BranchOrg;
    public string CurrAcctStatCd;
    public decimal? CurrentBalance;
    public string DateLastMaint;
    public ArrayList ExternalOrganizationIds;
    public string FullProductDesc;
    public bool IsDeleted;
    public bool IsValid;
    public string MiCustDesc;
    public string MjAcctTypCd;
    public string MjAcctTypDesc;
    public string MiAcctTypCd;
    public string MiAcctTypDesc;
    public string OwnerName;
    public string TaxOwnerType;
    public long? TaxRptForOrgNbr;
    public long? TaxRptForPersNbr;
    public string TEAcctDescription;
  }

  /// <summary>
  /// ExtCardNbr carries the stored or transformed number; ExtCardNbrDisplay carries the same value,
  /// masked when masking is on. Members holds JSONCardMembers objects.
  /// </summary>
  public class JSONDebitCard
  {
    public long? AgreeNbr;
    public string AgreeTypCd;
    public string AgreeTypeDesc;
    public string CardNbr;
    public string ExtCardNbr;
    public string ExtCardNbrDisplay;
    public bool IsDeleted;
    public bool IsValid;
    public long? Prefix;
    public long? OwnerOrgNbr;
    public long? OwnerPersNbr;
    public string DateLastMaint;
    public ArrayList Members;
  }

  /// <summary>
  /// Issues holds JSONCardIssues objects, one for each issue of the member.
  /// </summary>
  public class JSONCardMembers
  {
    public long? MemberNbr;
    public long? CurrentIssueNbr;
    public ArrayList Issues;
  }

  public class JSONCardIssues
  {
    public long? IssueNbr;
    public string CurrStatusCd;
    public string IssueDate;
    public string ExpireDate;
  }

  public class JSONBranchOrg
  {
    public long? OrgNbr;
    public string OrgName;
  }

  public class JSONExternalOrganizationId
  {
    public long? AcctNbr;
    public string ActivityCatCd;
    public string ActivityTypCd;
    public string EffDate;
    public string ExtAcctNbr;
    public string ExtAcctNbrDisplay;
    public decimal? ExtAmt;
    public string ExtIdTypCd;
    public string ExtIdTypDesc;
    public long? ExtOrgNbr;
    public bool IsDeleted;
    public bool IsValid;
    public string OrgName;
    public long? OrgNbr;
  }

  /// <summary>
  /// Shape of the /sso/guid response; only guid is read from it.
  /// </summary>
  public class JSONGaltetroSso
  {
    public string guid;
  }

  /// <summary>
  /// Shape of the /sso/config response. JavaScriptSerializer sets only the members present in the
  /// JSON, so the initializer keeps maskCardNumbers true when the response leaves it out.
  /// </summary>
  public class JSONConfig
  {
    public List<string> CreditCardCodes;
    public List<string> DebitCardCodes;
    public List<string> AccountStatusCodes;
    public bool maskCardNumbers = true;
  }

  public class BrowserInterface
  {
    private string galtetroUrl;
    private ChromiumWebBrowser chromeBrowser;
    /// <summary>
    /// An empty list means "accept every minor account type", because the filters test Count == 0
    /// first.
    /// </summary>
    private List<String> listCreditCardMiAcctTypCd = new List<String> { };
    /// <summary>
    /// An empty list means "accept every agreement type".
    /// </summary>
    private List<String> listDebitCardAgreeTypeCd = new List<String> { };
    /// <summary>
    /// Default status filter, used until getConfig delivers a non-empty list.
    /// </summary>
    private List<String> listCurrentAccountStatusCd = new List<String> { "ACT", "CO", "CWB" };
    /// <summary>
    /// getConfig can only turn masking off, never back on.
    /// </summary>
    private bool maskCardNumbers = true;
    private QuickAssistInterface quickAssistInterface;

    public BrowserInterface(string galtetroUrl, ChromiumWebBrowser chromeBrowser)
    {
      this.galtetroUrl = galtetroUrl;
      this.chromeBrowser = chromeBrowser;
      quickAssistInterface = new QuickAssistInterface();
    }

    /// <summary>
    /// Returns "[]" when there is no active person or organization, or when fetching or formatting
    /// throws, after a message box. A person takes priority over an organization when both are set.
    /// </summary>
    public async Task<string> getCreditCards()
    {
      string json = "[]";
      CoreTask coreTask = TaskManager.ActiveTask as CoreTask;
      OSI.Core.Business.Person.Pers pers = coreTask.ActivePerson;
      OSI.Core.Business.Organization.Org org = coreTask.ActiveOrganization;
      if (pers != null || org != null)
      {
        try
        {
          if (pers != null)
          {
            AcctCollection acctColl = AcctCollection.GetAcctCollectionForPers((long)pers.PersNbr, false, null, AcctCollectionFetch.AcctExtOrgId);
            json = await formatAccounts(acctColl);
          }
          else
          {
            AcctCollection acctColl = AcctCollection.GetAcctCollectionForOrg((long)org.OrgNbr, false, null, AcctCollectionFetch.AcctExtOrgId);
            json = await formatAccounts(acctColl);
          }
        }
        catch (Exception e)
        {
          MessageBox.Show(e.Message, "GALTETRO QuickAssist Error - getCreditCards", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      return json;
    }

    /// <summary>
    /// Keeps an account only when MjAcctTypCd is "EXT", it passes both code filters, and at least
    /// one of its external ids has type "3RDP". Every external id of a kept account is copied, not
    /// only the "3RDP" ones. For example, an account with one "3RDP" id and one other id yields
    /// both.
    /// </summary>
    public async Task<string> formatAccounts(AcctCollection acctColl)
    {
      ArrayList acctJsonColl = new ArrayList();
      foreach (Acct acct in acctColl)
      {
        bool isCreditCardMiAcctTypCdValid = (listCreditCardMiAcctTypCd.Count == 0 || listCreditCardMiAcctTypCd.Contains(acct.MjMiAcctType.MiAcctTypCd));
        bool isCurrentAccountStatusCdValid = (listCurrentAccountStatusCd.Count == 0 || listCurrentAccountStatusCd.Contains(acct.CurrAcctStatCd));
        if ((acct.MjAcctTypCd == "EXT") && isCreditCardMiAcctTypCdValid && isCurrentAccountStatusCdValid)
        {
          bool thirdPartyAccount = false;
          foreach (AcctExtOrgId acctExtOrgId in acct.ExternalOrganizationIds)
          {
            if (acctExtOrgId.ExtIdTypCd == "3RDP") {
              thirdPartyAccount = true;
            }
          }
          
          if (thirdPartyAccount)
          {
            JSONAcct acctJson = new JSONAcct();

            acctJson.AccountCurrency = acct.AccountCurrency.ToString();
            acctJson.AcctOpenDate = acct.AcctOpenDate.ToString();
            acctJson.AcctNbr = acct.AcctNbr;
            acctJson.AcctProductDescription = acct.AcctProductDescription;
            acctJson.AddressFormatDescription = acct.AddressFormatDescription;
            acctJson.AllAcctRolesString = acct.AllAcctRolesString;
            acctJson.BranchOrg = new JSONBranchOrg();
            acctJson.BranchOrg.OrgNbr = acct.BranchOrg.OrgNbr;
            acctJson.BranchOrg.OrgName = acct.BranchOrg.OrgName;
            acctJson.CurrAcctStatCd = acct.CurrAcctStatCd;
            acctJson.DateLastMaint = acct.DateLastMaint.ToString();
            acctJson.FullProductDesc = acct.FullProductDesc;
            acctJson.IsDeleted = acct.IsDeleted;
            acctJson.IsValid = acct.IsValid;
            acctJson.MiAcctTypDesc = acct.MiAcctTypDesc;
            acctJson.MiCustDesc = acct.MiCustDesc;
            acctJson.MjAcctTypCd = acct.MjAcctTypCd;
            acctJson.MjAcctTypDesc = acct.MjAcctTypDesc;
            acctJson.MiAcctTypCd = acct.MjMiAcctType.MiAcctTypCd;
            acctJson.MiAcctTypDesc = acct.MjMiAcctType.MiAcctTypDesc;
            acctJson.OwnerName = acct.OwnerName;
            acctJson.TaxOwnerType = acct.TaxOwnerType.ToString();
            acctJson.TaxRptForOrgNbr = acct.TaxRptForOrgNbr;
            acctJson.TaxRptForPersNbr = acct.TaxRptForPersNbr;
            acctJson.TEAcctDescription = acct.TEAcctDescription;
            acctJson.ExternalOrganizationIds = new ArrayList();

            if (acct.MjAcctTypCd == "EXT")
            {
              foreach (AcctExtOrgId acctExtOrgId in acct.ExternalOrganizationIds)
              {
                JSONExternalOrganizationId acctExtOrgIdJson = new JSONExternalOrganizationId();
                acctExtOrgIdJson.ExtAcctNbr = acctExtOrgId.ExtAcctNbr;
                acctExtOrgIdJson.ExtAcctNbrDisplay = acctExtOrgId.ExtAcctNbr;
                // Only "3RDP" ids longer than 16 characters go to Transform. The result replaces
                // both the raw and the display value before masking.
                if (IsLegacy3DesEncryption() && acctExtOrgId.ExtIdTypCd == "3RDP" && acctExtOrgId.ExtAcctNbr.Length > 16)
                {
                  acctExtOrgIdJson.ExtAcctNbr = await Transform(acctExtOrgId.ExtAcctNbr);
                  acctExtOrgIdJson.ExtAcctNbrDisplay = acctExtOrgIdJson.ExtAcctNbr;
                }

                if (maskCardNumbers)
                {
                  // Keeps the last four characters and pads with X back to the full length. A
                  // 19-character value becomes 15 X followed by the last four, and then, after
                  // spacing, "XXXX XXXX XXXX XXX1 234" for a value ending in 1234.
                  acctExtOrgIdJson.ExtAcctNbrDisplay = (acctExtOrgIdJson.ExtAcctNbrDisplay.Substring(acctExtOrgIdJson.ExtAcctNbrDisplay.Length - 4)).PadLeft(acctExtOrgIdJson.ExtAcctNbrDisplay.Length, 'X');
                  // Inserts a space after every group of four. The extra ++i steps over the space
                  // just inserted, so 16 characters become "XXXX XXXX XXXX 1234". The bound is
                  // re-read each pass because each insert lengthens the string.
                  for (int i = 4; i < acctExtOrgIdJson.ExtAcctNbrDisplay.Length; i += 4)
                  {
                    acctExtOrgIdJson.ExtAcctNbrDisplay = acctExtOrgIdJson.ExtAcctNbrDisplay.Insert(i, " ");
                    ++i;
                  }
                }

                acctExtOrgIdJson.AcctNbr = acctExtOrgId.AcctNbr;
                acctExtOrgIdJson.ActivityCatCd = acctExtOrgId.ActivityCatCd;
                acctExtOrgIdJson.ActivityTypCd = acctExtOrgId.ActivityTypCd;
                acctExtOrgIdJson.EffDate = acctExtOrgId.EffDate.ToString();
                acctExtOrgIdJson.ExtAmt = acctExtOrgId.ExtAmt;
                acctExtOrgIdJson.ExtIdTypCd = acctExtOrgId.ExtIdTypCd;
                acctExtOrgIdJson.ExtIdTypDesc = acctExtOrgId.ExtIdTypDesc;
                acctExtOrgIdJson.ExtOrgNbr = acctExtOrgId.ExtOrgNbr;
                acctExtOrgIdJson.IsDeleted = acctExtOrgId.IsDeleted;
                acctExtOrgIdJson.IsValid = acctExtOrgId.IsValid;
                acctExtOrgIdJson.OrgName = acctExtOrgId.OrgName;
                acctExtOrgIdJson.OrgNbr = acctExtOrgId.OrgNbr;

                acctJson.ExternalOrganizationIds.Add(acctExtOrgIdJson);
              }
            }

            acctJsonColl.Add(acctJson);
          }
        }
      }
      // Serializes an empty list as "[]" when no account qualifies. Exceptions from the account
      // properties are not caught here; they reach the caller.
      return new JavaScriptSerializer().Serialize(acctJsonColl);
    }

    /// <summary>
    /// Unlike getCreditCards, the result list sits outside the try. If an exception stops the loop,
    /// the agreements already added are still serialized and returned.
    /// </summary>
    public async Task<string> getDebitCards()
    {
      ArrayList debitJsonColl = new ArrayList();
      CoreTask coreTask = TaskManager.ActiveTask as CoreTask;
      OSI.Core.Business.Person.Pers pers = coreTask.ActivePerson;
      OSI.Core.Business.Organization.Org org = coreTask.ActiveOrganization;
      if (pers != null || org != null)
      {
        try
        {
          Agreement.CardAgreementCollection cardAgrColl;
          if (pers != null) { 
            cardAgrColl = Agreement.CardAgreementCollection.GetCardAgreementCol((long)pers.PersNbr, Agreement.CardAgreementFetch.None);
            Agreement.CardMemberCollection cardMemColl = Agreement.CardMemberCollection.GetCardMemberCol((long)pers.PersNbr, Agreement.CardMemberFetch.CardMemberPersOwner);
          }
          else
          {
            // Organizations are fetched with IncludeOwnerAndPrimaryCardholder, while persons use
            // CardAgreementFetch.None.
            cardAgrColl = Agreement.CardAgreementCollection.GetCardAgreementCol((long)org.OrgNbr, Agreement.CardAgreementFetch.IncludeOwnerAndPrimaryCardholder);
          }
          foreach (Agreement.CardAgreement cardAgr in cardAgrColl)
          {
            if (listDebitCardAgreeTypeCd.Count == 0 || listDebitCardAgreeTypeCd.Contains(cardAgr.AgreeTypCd))
            {
              JSONDebitCard debitJson = new JSONDebitCard();

              debitJson.AgreeNbr = cardAgr.AgreeNbr;
              debitJson.AgreeTypeDesc = cardAgr.AgreementType.AgreeTypDesc;
              debitJson.AgreeTypCd = cardAgr.AgreeTypCd;
              debitJson.CardNbr = cardAgr.CardNbr;
              debitJson.ExtCardNbr = cardAgr.ExtCardNbr;
              debitJson.ExtCardNbrDisplay = cardAgr.ExtCardNbr;
              // Uses a different test from the credit-card path: only values of exactly 32 or 64
              // characters that are all hex digits are transformed.
              if (IsLegacy3DesEncryption() && (debitJson.ExtCardNbr.Length == 32 || debitJson.ExtCardNbr.Length == 64) && IsHex(debitJson.ExtCardNbr))
              {
                debitJson.ExtCardNbr = await Transform(debitJson.ExtCardNbr);
                debitJson.ExtCardNbrDisplay = debitJson.ExtCardNbr;
              }
              if (maskCardNumbers)
              {
                // Same masking as for credit cards: the last four characters stay visible, X pads
                // the rest, and a space goes between groups of four.
                debitJson.ExtCardNbrDisplay = (debitJson.ExtCardNbrDisplay.Substring(debitJson.ExtCardNbrDisplay.Length - 4)).PadLeft(debitJson.ExtCardNbrDisplay.Length, 'X');
                for (int i = 4; i < debitJson.ExtCardNbrDisplay.Length; i += 4)
                {
                  debitJson.ExtCardNbrDisplay = debitJson.ExtCardNbrDisplay.Insert(i, " ");
                  ++i;
                }
              }
              debitJson.IsDeleted = cardAgr.IsDeleted;
              debitJson.IsValid = cardAgr.IsValid;
              debitJson.Prefix = cardAgr.Prefix;
              debitJson.OwnerOrgNbr = cardAgr.OwnerOrgNbr;
              debitJson.OwnerPersNbr = cardAgr.OwnerPersNbr;
              debitJson.DateLastMaint = cardAgr.DateLastMaint.ToString();

              debitJson.Members = new ArrayList();
              // Makes one member fetch for each kept agreement, and then reads each member's
              // issues.
              Agreement.CardMemberCollection cardMemColl = Agreement.CardMemberCollection.GetCardMemberCollection(cardAgr.AgreeNbr, false, Agreement.CardMemberFetch.CardMemberPersOwner);
              foreach (Agreement.CardMember cardMem in cardMemColl) 
              {
                JSONCardMembers cardMemJson = new JSONCardMembers();
                cardMemJson.MemberNbr = cardMem.MemberNbr;
                cardMemJson.CurrentIssueNbr = cardMem.CurrIssueNbr;
                cardMemJson.Issues = new ArrayList();
                foreach (Agreement.CardMemberIssue cardMemIss in cardMem.CardIssues) 
                {
                  JSONCardIssues cardIssJson = new JSONCardIssues();
                  cardIssJson.IssueNbr = cardMemIss.IssueNbr;
                  cardIssJson.CurrStatusCd = cardMemIss.CurrStatusCd;
                  cardIssJson.IssueDate = cardMemIss.IssueDate.ToString();
                  cardIssJson.ExpireDate = cardMemIss.ExpireDate.ToString();

                  cardMemJson.Issues.Add(cardIssJson);
                }
                debitJson.Members.Add(cardMemJson);
              }

              debitJsonColl.Add(debitJson);
            }
          }
        }
        catch (Exception e)
        {
          MessageBox.Show(e.Message, "GALTETRO QuickAssist Error - getDebitCards", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      return new JavaScriptSerializer().Serialize(debitJsonColl);
    }

    /// <summary>
    /// Opens the Chromium developer tools for the embedded browser.
    /// </summary>
    public void developerTools()
    {
      chromeBrowser.ShowDevTools();
    }

    /// <summary>
    /// Because this is async void, callers cannot observe its exceptions. Every failure is caught
    /// here and shown in a message box.
    /// </summary>
    public async void quickAssist(string externalAccount) {
      DNAData dnaData = new DNAData();
      PostData postData = new PostData();

      try {
        dnaData.UserId = CoreUser.SAFUserId;
        dnaData.ExternalAccount = externalAccount;

        // The request is built into postData by ref; its url, headers and body are read
        // afterwards.
        quickAssistInterface.buildQuickAssistRequest<DNAData>(dnaData, ref postData);

        HttpClientHandler handler = new HttpClientHandler();

        using (HttpClient httpClient = new HttpClient(handler)) {
          httpClient.DefaultRequestHeaders.Accept.Clear();

          using (HttpContent httpContent = new StringContent(postData.body)) {
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // Headers go onto the content rather than the client, so they are sent only with this
            // post.
            foreach (HeaderData header in postData.headers) {
              httpContent.Headers.Add(header.name, header.value);
            }

            // Post the body to the API
            HttpResponseMessage response = await httpClient.PostAsync(postData.url + "/sso/guid", httpContent);

            if (response.IsSuccessStatusCode) {
              string contents = await response.Content.ReadAsStringAsync();
              var serializer = new JavaScriptSerializer();
              JSONGaltetroSso ssoData = serializer.Deserialize<JSONGaltetroSso>(contents);
              // The target address is built from postData.url, not galtetroUrl, with the returned
              // guid appended.
              string targetUrl = postData.url + "/sso/" + ssoData.guid;

              // Ensure that valid url was returned from backend
              if (Uri.TryCreate(targetUrl, UriKind.Absolute, out Uri safeUri) && (safeUri.Scheme == Uri.UriSchemeHttp || safeUri.Scheme == Uri.UriSchemeHttps)) {
                // Create new thread and open url in CefSharp browser
                try {
                  // The form gets its own thread and message loop, so it runs apart from the
                  // host's UI thread. Application.Run blocks this thread until the form closes.
                  Thread cefThread = new Thread(
                    new ThreadStart(() => {
                      Application.EnableVisualStyles();
                      // The host's windows already exist, and then this setting can no longer be
                      // changed and throws.
                      try { Application.SetCompatibleTextRenderingDefault(false); } catch (InvalidOperationException) { }

                      // CEF can be initialized only once per process, so later calls reuse the
                      // existing initialization.
                      if (!Cef.IsInitialized) Cef.Initialize(new CefSettings());
                      var cefForm = new Form { WindowState = FormWindowState.Maximized };
                      cefForm.Controls.Add(new ChromiumWebBrowser(safeUri.AbsoluteUri) { Dock = DockStyle.Fill });
                      Application.Run(cefForm);
                    })
                  );

                  // The apartment state must be set before Start; WinForms controls need STA.
                  cefThread.SetApartmentState(ApartmentState.STA);
                  cefThread.Start();
                } catch (Exception ex) {
                  MessageBox.Show("Failed to open URL: " + ex.Message, "GALTETRO QuickAssist Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
              } else {
                // Show error if url is invalid
                MessageBox.Show("Invalid URL provided.", "GALTETRO QuickAssist Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
              }
            } else {
              // Thrown so that the outer catch shows the server's error body in its message box.
              throw new Exception("API Error: " + await response.Content.ReadAsStringAsync());
            }
          }
        }
      }
      catch (Exception e) {
        MessageBox.Show(e.Message, "GALTETRO QuickAssist Error - quickAssist", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Call and await this before the card fetches for the server's filters to apply. On any
    /// failure, all settings keep their current values and an error page replaces the browser
    /// content.
    /// </summary>
    public async Task getConfig() {
      try {
        HttpClientHandler handler = new HttpClientHandler();
        using (HttpClient httpClient = new HttpClient(handler)) {
          httpClient.DefaultRequestHeaders.Accept.Clear();
          httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

          HttpResponseMessage response = await httpClient.GetAsync(galtetroUrl + "/sso/config");
          if (response.IsSuccessStatusCode) {

            string contents = await response.Content.ReadAsStringAsync();

            var serializer = new JavaScriptSerializer();
            JSONConfig config = serializer.Deserialize<JSONConfig>(contents);

            // These lists are replaced as delivered, even when empty. An empty or missing list
            // turns that filter off.
            listCreditCardMiAcctTypCd = config.CreditCardCodes ?? new List<String> { };
            listDebitCardAgreeTypeCd = config.DebitCardCodes ?? new List<String> { };
            // The status list is replaced only when non-empty, so an empty list keeps the current
            // statuses instead of disabling the filter.
            if (config.AccountStatusCodes != null && config.AccountStatusCodes.Count > 0)
            {
              listCurrentAccountStatusCd = config.AccountStatusCodes;
            }
            if (!config.maskCardNumbers) {
              maskCardNumbers = config.maskCardNumbers;
            }
          }
        }
      }
      catch (Exception) {
        displayError("getConfig", "The GALTETRO Server URL is incorrect or unavailable");
      }
    }

    /// <summary>
    /// Pads with '=' to a multiple of four. For example, a length of 10 gives mod4 = 2, so two '='
    /// are added to reach 12. A length that is already a multiple of four is returned unchanged.
    /// </summary>
    private string safeBase64(string textIn)
    {
      int mod4 = textIn.Length % 4;
      if (mod4 > 0)
      {
        return textIn.PadRight(textIn.Length + (4 - mod4), '=');
      }
      return textIn;
    }

    /// <summary>
    /// Returns textIn unchanged when it is null or empty, when the call fails (after a message
    /// box), or when the response has no "transformedData" key. Unlike quickAssist, it posts to
    /// galtetroUrl rather than to postData.url.
    /// </summary>
    private async Task<string> Transform(string textIn)
    {
      var postData = new PostData();
      var textOut = textIn;

      try
      {
        if (string.IsNullOrEmpty(textIn)) return textIn;

        // An anonymous type is passed as the payload, so its member names become the JSON keys.
        var payload = new { jackHackUserID = CoreUser.SAFUserId, inputData = textIn };
        quickAssistInterface.buildQuickAssistRequest(payload, ref postData);

        var handler = new HttpClientHandler();

        using (var client = new HttpClient(handler)) {
          client.DefaultRequestHeaders.Accept.Clear();

          using (var httpContent = new StringContent(postData.body)) {
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            foreach (HeaderData header in postData.headers) {
              httpContent.Headers.Add(header.name, header.value);
            }

            var response = await client.PostAsync(galtetroUrl + "/sso/transformData", httpContent);

            if (!response.IsSuccessStatusCode) {
              var error = await response.Content.ReadAsStringAsync();
              throw new Exception($"API Error: {error}");
            }
            
            var responseString = await response.Content.ReadAsStringAsync();
            var serializer = new JavaScriptSerializer();
            var result = serializer.Deserialize<Dictionary<string, string>>(responseString);

            if (result != null && result.ContainsKey("transformedData"))
            {
              textOut = result["transformedData"];
            }
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "GALTETRO QuickAssist Error - Transform", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }

      return textOut;
    }

    /// <summary>
    /// Reads the "SDCP" bank option. Any value other than "AES" or "VOLTAGE", compared ignoring
    /// case, counts as legacy, including null, since string.Equals(null, ...) is false.
    /// </summary>
    private bool IsLegacy3DesEncryption()
    {
      string SDCP = OSI.Core.Business.Common.BankOption.Options["SDCP"].BankOptionValue;
      return !string.Equals(SDCP, "AES", StringComparison.OrdinalIgnoreCase) && !string.Equals(SDCP, "VOLTAGE", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Converts each pair of hex digits to one byte, for example "0aFF" to { 0x0A, 0xFF }.
    /// </summary>
    private byte[] ToByteArray(string hex) {
      int NumberChars = hex.Length;
      byte[] bytes = new byte[NumberChars / 2];
      for (int i = 0; i < NumberChars; i += 2)
      bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
      return bytes;
    }
    
    /// <summary>
    /// Accepts digits and a–f in either case. An empty sequence returns true.
    /// </summary>
    private bool IsHex(IEnumerable<char> chars) {
      foreach (char c in chars) {
        bool isHex = ((c >= '0' && c <= '9') ||
                      (c >= 'a' && c <= 'f') ||
                      (c >= 'A' && c <= 'F'));

        if (!isHex) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// The doubled braces in the interpolated string produce literal CSS braces. Loading the page
    /// replaces whatever the embedded browser was showing.
    /// </summary>
    private void displayError(string title, string message) {
      string errHtml = $@"
             <html>
               <head>
                 <style>
                   body {{ color: #333333; font-family: arial; margin-top: 1rem; margin-left: 1rem; }}
		           h2 {{ color: #ff6600 }}
                   p {{ color: #666666; font-size:.75rem }}
                 </style>
               </head>
               <body>
                 <h2>GALTETRO DNAapp Error</h2>
                 <h4> Location: </h4><p>{title}</p>
                 <h4> Error: </h4><p>{message}</p>
               </body>
             </html>
           ";

      if (chromeBrowser != null) {
        chromeBrowser.LoadHtml(errHtml);
      } else {
        // Fallback in case something breaks so the error is not blank
        MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }
}

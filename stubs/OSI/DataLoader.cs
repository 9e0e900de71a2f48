// Stand-in for DNA's data layer: fills the host stand-in's user, bank options, active task,
// accounts and card agreements from one JSON file shaped like this class.
using OSI.Base.Tasks;
using OSI.Core.Business.Account;
using OSI.Core.Business.Agreement;
using OSI.Core.Business.Common;
using OSI.Core.Security;
using OSI.Core.Windows.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace OSI.Core.Data
{
  public class DataLoader
  {
    public static DataLoader Loaded { get; private set; }

    public string SAFUserId { get; set; }
    public Dictionary<string, BankOption> BankOptions { get; set; }
    public CoreTask ActiveTask { get; set; }
    public List<Acct> Accounts { get; set; } = new List<Acct>();
    public List<CardAgreement> CardAgreements { get; set; } = new List<CardAgreement>();
    public List<CardMember> CardMembers { get; set; } = new List<CardMember>();

    public static void Load(string path)
    {
      Loaded = new JavaScriptSerializer().Deserialize<DataLoader>(File.ReadAllText(path));
      CoreUser.SAFUserId = Loaded.SAFUserId;
      BankOption.Options = Loaded.BankOptions;
      TaskManager.ActiveTask = Loaded.ActiveTask;
    }
  }
}

// Stand-in for DNA, the core banking host program: only the OSI types and members that
// galtetro.Screen calls, as plain data that OSI.Core.Data.DataLoader fills from a JSON file.
using OSI.Core.Base;
using OSI.Core.Business.Organization;
using OSI.Core.Business.Person;
using OSI.Core.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OSI.Core.Base
{
  public class BusinessObject
  {
    public bool IsDeleted { get; set; }
    public bool IsValid { get; set; }
    public DateTime? DateLastMaint { get; set; }
  }
}

namespace OSI.Core.Business.Person
{
  public class Pers
  {
    public long? PersNbr { get; set; }
  }
}

namespace OSI.Core.Business.Organization
{
  public class Org
  {
    public long? OrgNbr { get; set; }
    public string OrgName { get; set; }
  }
}

namespace OSI.Core.Business.Common
{
  public class BankOption
  {
    public static Dictionary<string, BankOption> Options { get; set; }
    public string BankOptionValue { get; set; }
  }
}

namespace OSI.Core.Security
{
  public static class CoreUser
  {
    public static string SAFUserId { get; set; }
  }
}

namespace OSI.Base.Tasks
{
  public static class TaskManager
  {
    public static object ActiveTask { get; set; }
  }
}

namespace OSI.Core.Windows.Tasks
{
  public class CoreTask
  {
    public Pers ActivePerson { get; set; }
    public Org ActiveOrganization { get; set; }
  }
}

namespace OSI.Core.Business.Account
{
  public enum AcctCollectionFetch { AcctExtOrgId }

  public class MjMiAcctType
  {
    public string MiAcctTypCd { get; set; }
    public string MiAcctTypDesc { get; set; }
  }

  public class AcctExtOrgId : BusinessObject
  {
    public long? AcctNbr { get; set; }
    public string ActivityCatCd { get; set; }
    public string ActivityTypCd { get; set; }
    public DateTime? EffDate { get; set; }
    public string ExtAcctNbr { get; set; }
    public decimal? ExtAmt { get; set; }
    public string ExtIdTypCd { get; set; }
    public string ExtIdTypDesc { get; set; }
    public long? ExtOrgNbr { get; set; }
    public string OrgName { get; set; }
    public long? OrgNbr { get; set; }
  }

  public class Acct : BusinessObject
  {
    public string AccountCurrency { get; set; }
    public DateTime? AcctOpenDate { get; set; }
    public long? AcctNbr { get; set; }
    public string AcctProductDescription { get; set; }
    public string AddressFormatDescription { get; set; }
    public string AllAcctRolesString { get; set; }
    public Org BranchOrg { get; set; }
    public string CurrAcctStatCd { get; set; }
    public List<AcctExtOrgId> ExternalOrganizationIds { get; set; } = new List<AcctExtOrgId>();
    public string FullProductDesc { get; set; }
    public string MiAcctTypDesc { get; set; }
    public string MiCustDesc { get; set; }
    public string MjAcctTypCd { get; set; }
    public string MjAcctTypDesc { get; set; }
    public MjMiAcctType MjMiAcctType { get; set; }
    public string OwnerName { get; set; }
    public string TaxOwnerType { get; set; }
    public long? TaxRptForOrgNbr { get; set; }
    public long? TaxRptForPersNbr { get; set; }
    public string TEAcctDescription { get; set; }
  }

  public class AcctCollection : List<Acct>
  {
    public AcctCollection(IEnumerable<Acct> accts) : base(accts)
    {
    }

    public static AcctCollection GetAcctCollectionForPers(long persNbr, bool option, object filter, AcctCollectionFetch fetch)
    {
      return new AcctCollection(DataLoader.Loaded.Accounts.Where(acct => acct.TaxRptForPersNbr == persNbr));
    }

    public static AcctCollection GetAcctCollectionForOrg(long orgNbr, bool option, object filter, AcctCollectionFetch fetch)
    {
      return new AcctCollection(DataLoader.Loaded.Accounts.Where(acct => acct.TaxRptForOrgNbr == orgNbr));
    }
  }
}

namespace OSI.Core.Business.Agreement
{
  public enum CardAgreementFetch { None, IncludeOwnerAndPrimaryCardholder }
  public enum CardMemberFetch { CardMemberPersOwner }

  public class AgreementType
  {
    public string AgreeTypDesc { get; set; }
  }

  public class CardAgreement : BusinessObject
  {
    public long AgreeNbr { get; set; }
    public string AgreeTypCd { get; set; }
    public AgreementType AgreementType { get; set; }
    public string CardNbr { get; set; }
    public string ExtCardNbr { get; set; }
    public long? Prefix { get; set; }
    public long? OwnerOrgNbr { get; set; }
    public long? OwnerPersNbr { get; set; }
  }

  public class CardMemberIssue
  {
    public long? IssueNbr { get; set; }
    public string CurrStatusCd { get; set; }
    public DateTime? IssueDate { get; set; }
    public DateTime? ExpireDate { get; set; }
  }

  public class CardMember
  {
    public long AgreeNbr { get; set; }
    public long? MemberNbr { get; set; }
    public long? CurrIssueNbr { get; set; }
    public List<CardMemberIssue> CardIssues { get; set; } = new List<CardMemberIssue>();
  }

  public class CardAgreementCollection : List<CardAgreement>
  {
    public CardAgreementCollection(IEnumerable<CardAgreement> cardAgrs) : base(cardAgrs)
    {
    }

    /// <summary>The agreements owned by that person or organization number.</summary>
    public static CardAgreementCollection GetCardAgreementCol(long ownerNbr, CardAgreementFetch fetch)
    {
      return new CardAgreementCollection(DataLoader.Loaded.CardAgreements.Where(cardAgr => cardAgr.OwnerPersNbr == ownerNbr || cardAgr.OwnerOrgNbr == ownerNbr));
    }
  }

  public class CardMemberCollection : List<CardMember>
  {
    public CardMemberCollection(IEnumerable<CardMember> cardMems) : base(cardMems)
    {
    }

    /// <summary>The members of the agreements that the person owns.</summary>
    public static CardMemberCollection GetCardMemberCol(long persNbr, CardMemberFetch fetch)
    {
      return new CardMemberCollection(DataLoader.Loaded.CardMembers.Where(cardMem => DataLoader.Loaded.CardAgreements.Any(cardAgr => cardAgr.AgreeNbr == cardMem.AgreeNbr && cardAgr.OwnerPersNbr == persNbr)));
    }

    public static CardMemberCollection GetCardMemberCollection(long agreeNbr, bool option, CardMemberFetch fetch)
    {
      return new CardMemberCollection(DataLoader.Loaded.CardMembers.Where(cardMem => cardMem.AgreeNbr == agreeNbr));
    }
  }
}

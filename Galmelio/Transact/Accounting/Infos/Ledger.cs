/*
 * Maps a ledger and builds the select that reads it together with its group, ledger type, status,
 * series and contact. __TableName returns a view name, but GetQuery starts from the ledgers table
 * itself. Inner joins to the ledger group, and through the group to the ledger type, mean a ledger
 * is returned only when both exist. Status, series and contact are left outer joins, so a ledger
 * without them still appears, with those columns null. GetDefaultSort orders by LedgerName
 * descending.
 */
using System;
using System.Data.Common;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using System.ComponentModel.DataAnnotations;
using Galmelio.Transact.Accounting.Enums;

namespace Galmelio.Transact.Accounting.Infos
{
    [Serializable]
    public class Ledger : BaseInfo, IInfo
    {
        public string GroupName { get; set; }

        public string ParentName { get; set; }
      
        public string Description { get; set; }

        public DateTime Date { get; set; }

        public string LedgerType { get; set; }

        public decimal ClosingBal { get; set; }

        public bool IsSystemGenerated { get; set; }

        public object AddlData { get; set; }

        public int DefaultTaxGroupId { get; set; }
		
		public long LedgerId { get; set; }
		
		public string LedgerName { get; set; }
		
		public long FiscalYearId { get; set; }
		
		public string FiscalYearName { get; set; }
		
		public long LedgerGroupId { get; set; }
		
		public long InstalledAppId { get; set; }
		
		public string LedgerGroupName { get; set; }
		
		public long ParentId { get; set; }
		
		public string Balance { get; set; }

        public string Action { get; set; }
		public decimal CB { get; set; }
		
		public decimal OB { get; set; }
		
		public Guid RefGuid { get; set; }
		
		public string Notes { get; set; }
		
		public string ShortCode { get; set; }
		
		public decimal ObAmount { get; set; }
		
		public DateTime ObDate { get; set; }
		
		public decimal MinCredit { get; set; }
		
		public decimal MinDebit { get; set; }
		
		public decimal MaxCredit { get; set; }
		
		public decimal MaxDebit { get; set; }
		
		public int LedgerTypeId { get; set; }
		
		public string LedgerTypeName { get; set; }
		
		public bool EnableTDS { get; set; }
		
		public bool EnableReverseChg { get; set; }
		
		public bool EnableITC { get; set; }
		
		public bool EnableTCS { get; set; }
		
		public long ObJournalId { get; set; }
		
		public string PortalIds { get; set; }
		
		public string WidgetUrl { get; set; }
		
		public long ContactId { get; set; }
		
		public string ContactName { get; set; }
		
		public string CreateUrl { get; set; }
		
		public long SeriesId { get; set; }

		public decimal ObAmount1 { get; set; }

		public long AccountTypeId { get; set; }
		
		public string Code { get; set; }
		/// <summary>
		/// Includes StatusId, VersionGuid, TenantId, LastUpdatedDate, Email and PhoneNo, which this
		/// class does not declare; Email and PhoneNo are selected from the joined contact table.
		/// </summary>
		public enum Property: int
		{
			LedgerId = 0,
			LedgerName = 1,
			FiscalYearId = 2,
			FiscalYearName = 3,
			LedgerGroupId = 4,
			RefGuid = 5,
			Balance = 6,
			StatusId = 7,
			VersionGuid = 8,
			ContactId = 9,
			TenantId = 10,
			LastUpdatedDate = 11,
			AccountTypeId = 12,
			ShortCode = 13,
			Code = 14,
            GroupName = 15,
			LedgerGroupName = 16,
			Email = 17,
			PhoneNo = 18
        }

		public string __TableName
		{
			get 
			{
				return "vw_GalmelioTransact_LedgerInfo";
			}
		}

		public override Select GetQuery() 
		{			
			// Several columns are aliased to fit the properties: the group's GroupName becomes
			// LedgerGroupName, ObAmount also comes back as TotalAmount, and LedgerId also comes
			// back as Pk_Id. The CASE expression gives every row a refguid: when refguid is null,
			// the row's versionguid is cast to text and used instead, so a row with refguid null
			// and versionguid g returns g. coalesce with a single argument returns accounttypeid
			// unchanged, including null.
			string[] cols = {"GalmelioTransact_Ledgers.LedgerId","GalmelioTransact_Ledgers.FiscalYearId","GalmelioTransact_Ledgers.LedgerGroupId","GalmelioTransact_Ledgers.ParentId"
            ,"GalmelioTransact_Ledgers.CB","GalmelioTransact_Ledgers.OB","GalmelioTransact_Ledgers.VersionGuid","GalmelioTransact_Ledgers.LedgerName"
			, "GalmelioTransact_Ledgers.ShortCode","GalmelioTransact_Ledgers.Notes","GalmelioTransact_Ledgers.ObAmount","GalmelioTransact_Ledgers.ObDate","GalmelioTransact_Ledgers.ObJournalId"
            ,"GalmelioTransact_Ledgers.IsSystemGenerated","GalmelioTransact_Ledgers.DefaultTaxGroupId","CASE WHEN galmeliotransact_ledgers.refguid is null then galmeliotransact_ledgers.versionguid::character varying(1000) ELSE galmeliotransact_ledgers.refguid END as refguid"
			, "GalmelioTransact_Ledgers.PortalGroupIds" ,"GalmelioTransact_Ledgers.PortalIds","GalmelioTransact_Ledgers.ContactId","GalmelioTransact_Ledgers.EnableTDS"
			, "GalmelioTransact_Ledgers.EnableReverseChg","GalmelioTransact_Ledgers.EnableITC",
			"GalmelioTransact_Ledgers.EnableTCS"
            ,"GalmelioTransact_LedgerGroups.GroupName AS LedgerGroupName","GalmelioTransact_LedgerGroups.LedgerTypeId","GalmelioTransact_LedgerTypes.LedgerTypeName","GalmelioCrm_Contacts.ContactName","GalmelioCrm_Contacts.Email","GalmelioCrm_Contacts.PhoneNo",
			"GalmelioTransact_Ledgers.StatusId","GalmelioTransact_Ledgers.CreatedDate","GalmelioTransact_Ledgers.CreatedBy","GalmelioTransact_Ledgers.LastUpdatedDate"
			,"GalmelioTransact_Ledgers.LastUpdatedBy","GalmelioTransact_Ledgers.LatId","GalmelioTransact_Ledgers.LngId","GalmelioTransact_Ledgers.SourceId"
            ,"GalmelioTransact_Ledgers.OwnerId","GalmelioTransact_Ledgers.RemoteId","GalmelioTransact_Ledgers.TenantId","unibase_status.StatusName", "GalmelioTransact_Ledgers.Description","GalmelioTransact_Ledgers.Code",
			"unibase_series.SeriesName","GalmelioTransact_Ledgers.ObAmount AS TotalAmount","GalmelioTransact_Ledgers.LedgerId AS Pk_Id","GalmelioTransact_Ledgers.OBAction","coalesce(galmeliotransact_ledgers.accounttypeid) as accounttypeid"};

			// The ledger type join's condition reads LedgerGroups.LedgerTypeId, so it must come
			// after the ledger group join. Reordering them makes the query refer to a table that
			// is not yet joined.
			Select sel = new Select("GalmelioTransact_Ledgers").Columns(cols)
			.InnerJoin("GalmelioTransact_LedgerGroups",Exp.EqColumns("GalmelioTransact_Ledgers.LedgerGroupId","GalmelioTransact_LedgerGroups.LedgerGroupId"))
			.InnerJoin("GalmelioTransact_LedgerTypes",Exp.EqColumns("GalmelioTransact_LedgerGroups.LedgerTypeId","GalmelioTransact_LedgerTypes.LedgerTypeId"))
            .LeftOuterJoin("unibase_status", Exp.EqColumns("GalmelioTransact_Ledgers.StatusId", "unibase_status.StatusId"))
            .LeftOuterJoin("unibase_series", Exp.EqColumns("GalmelioTransact_Ledgers.SeriesId", "unibase_series.SeriesId"))
            .LeftOuterJoin("GalmelioCrm_Contacts", Exp.EqColumns("GalmelioTransact_Ledgers.ContactId", "GalmelioCrm_Contacts.ContactId"));
			return sel;
		}

		/// <summary>
		/// Descending on LedgerName, so names later in text order are listed first; pass an
		/// explicit sort to list names from A to Z.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sl =  new SortList();			
			sl.Add(new Sort("LedgerName", SortOrder.Descending));
			return sl;
		}

		
	}
}

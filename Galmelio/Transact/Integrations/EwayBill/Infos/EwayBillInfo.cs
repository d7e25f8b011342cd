/*
 * Holds one e-way bill record and builds the query that loads it. GetQuery selects from
 * galmeliotransact_ewaybill with left outer joins to the supply type, sub-supply type, document
 * type and unit type lookup tables. Because every join is outer, an e-way bill row is returned
 * even when a lookup has no match; that lookup's text columns come back null, and several ids are
 * coalesced to 0. GetDefaultSort orders by EwayBillId ascending, and __TableName returns a
 * different name from the table GetQuery reads.
 */
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using System;
using System.Dynamic;
using System.Runtime.Serialization;

namespace Galmelio.Transact.Integrations.EwayBill.Infos
{
    [DataContract()]
	public class EwayBillInfo : BaseInfo, IInfo
	{
		#region "Properties"
        /// <summary>
        /// Only three of the properties have an entry here; the others have none.
        /// </summary>
        public enum Property
        {
            EwayBillId,
            InvoiceId,
            EwaybillStatusId
        }
        public long EwayBillId { get; set; }
        public long BranchId { get; set; }
        public long SupplyTypeId { get; set; }
        public long SubSupplyTypeId { get; set; }
        public long DocTypeId { get; set; }
        public long TransactionTypeId { get; set; }
        public long ApproxDistance { get; set; }
        public long FromPinCode { get; set; }
        public long ToPinCode { get; set; }
        /// <summary>
        /// As a non-nullable DateTime, an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime TransporterDocDate { get; set; }
        public string ShipToGSTin { get; set; }
        public string DispatchFromGSTin { get; set; }
        public string ShipToTradeName { get; set; }
        public string DispatchFromTradeName { get; set; }
        public long TransportTypeId { get; set; }
        public long TransporterId { get; set; }
        public string TransporterName { get; set; }
        public string VehicleNo { get; set; }
        public string TransporterDocNo { get; set; }
        public string DocTypeName { get; set; }
        public string SupplyTypeName { get; set; }
        public string VehicleType { get; set; }
        public string SubSupplyType { get; set; }
        public string SupplyType { get; set; }
        public string UnitType { get; set; }
        /// <summary>
        /// validupto, ewaybilldate and ewaybillno keep lowercase names matching their selected
        /// columns, and the two dates are held as strings rather than DateTime.
        /// </summary>
        public string validupto { get; set; }
        public string ewaybilldate { get; set; }
        public string ewaybillno { get; set; }
        public string TransporterGSTin { get; set; }
        public long InvoiceId { get; set; }
        public long DcId { get; set; }
        public long RefId { get; set; }
        public long UnitTypeId { get; set; }
        public string CancelRmrk { get; set; }
        public int CancelRsnCode { get; set; }
        public int TransMode { get; set; }
        public bool IsDc { get; set; }
        public string FromPlace { get; set; }
        /// <summary>
        /// GetQuery coalesces fromstatecode to 0, so a null column arrives as 0 rather than failing
        /// to fit this int.
        /// </summary>
        public int FromStateCode { get; set; }
        public int ReasonCode { get; set; }
        /// <summary>
        /// Filled from the statusid column, which GetQuery aliases to EwaybillStatusId.
        /// </summary>
        public int EwaybillStatusId { get; set; }
        public string ReasonRem { get; set; }
        /// <summary>
        /// Computed in SQL by the CASE expression in GetQuery; no column stores it.
        /// </summary>
        public string TransactionTypeName { get; set; }
        public long InstalledAppId { get; set; }
        #endregion

        #region "BaseInfo Implementation"
        /// <summary>
        /// This name differs from galmeliotransact_ewaybill, the table GetQuery selects from.
        /// </summary>
        public string __TableName
        {
            get { return "vw_galmeliotransact_ewaybillinfo"; }
        }

        /// <summary>
        /// EwayBillId ascending gives a stable order when a caller supplies no sort.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("EwayBillId", SortOrder.Asc));
            return sorts;
        }

        /// <summary>
        /// The sub-supply join matches on both subsupplytypeid and supplytypeid. The doc-type join
        /// matches doctypes.doctype to the row's doctypeid plus its subsupplytypeid, so a lookup
        /// row only applies within its parent type.
        /// </summary>
        public override Select GetQuery()
        {
            
            // Columns are qualified by table because joined tables share names such as
            // supplytypeid. subsupplytypeid is read from the lookup table, so an unmatched pair
            // reports 0. The CASE maps TransactionTypeId 1, 2 and 3 to names; any other value,
            // null included, gives 'Combination of 2 and 3'.
            string[] qcolumns = new string[] { "galmeliotransact_ewaybill.ewaybillid",
                "galmeliotransact_ewaybill.transactiontypeid",
                "galmeliotransact_ewaybill.approxdistance",
                "galmeliotransact_ewaybill.frompincode",
                "galmeliotransact_ewaybill.topincode",
                "galmeliotransact_ewaybill.transporterdocdate",
                "galmeliotransact_ewaybill.shiptogstin",
                "galmeliotransact_ewaybill.shiptotradename",
                "galmeliotransact_ewaybill.dispatchfromgstin",
                "galmeliotransact_ewaybill.dispatchfromtradename",
                "galmeliotransact_ewaybill.transporttypeid",
                "galmeliotransact_ewaybill.invoiceid",
                "galmeliotransact_ewaybill.dcid",
                "galmeliotransact_ewaybill.transportername",
                "galmeliotransact_ewaybill.transportergstin",
                "galmeliotransact_ewaybill.transporterid",
                "galmeliotransact_ewaybill.vehicleno",
                "galmeliotransact_ewaybill.vehicletype",
                "galmeliotransact_ewaybill.transporterdocno",
                "galmeliotransact_ewaybill.unittypeid",
                "galmeliotransact_ewaybill.transmode",
                "galmeliotransact_ewaybill.installedappid",
                "galmeliotransact_ewaybill.branchid",
                "galmeliotransact_ewaybill.lastupdateddate",
                "galmeliotransact_ewaybill.createddate",
                "galmeliotransact_ewaybill.ewaybillno",
                "galmeliotransact_ewaybill.ewaybilldate",
                "galmeliotransact_ewaybill.validupto",
                "galmeliotransact_ewaybill.cancelrmrk",
                "galmeliotransact_ewaybill.cancelrsncode",
                "galmeliotransact_supplytypes.supplytypename",
                "galmeliotransact_supplytypes.supplytype",
                "galmeliotransact_subsupplytypes.subsupplytype",
                "coalesce(galmeliotransact_subsupplytypes.subsupplytypeid,0) as subsupplytypeid",
                "coalesce (galmeliotransact_ewaybill.doctypeid,0) as doctypeid",
                "galmeliotransact_doctypes.doctypename",
                "galmeliotransact_unittypes.unittype",
                "galmeliotransact_unittypes.unittypename",
                "galmeliotransact_ewaybill.isdc",
                "galmeliotransact_ewaybill.refid",
                "galmeliotransact_ewaybill.supplytypeid",
                "galmeliotransact_ewaybill.fromplace",
                "coalesce(galmeliotransact_ewaybill.reasoncode,0) as reasoncode",
                "galmeliotransact_ewaybill.reasonrem",
                "coalesce(galmeliotransact_ewaybill.fromstatecode,0) as fromstatecode",
                "galmeliotransact_ewaybill.statusid as EwaybillStatusId",
                "galmeliotransact_ewaybill.installedappid",
                "case when galmeliotransact_ewaybill.TransactionTypeId=1 then 'Regular' when galmeliotransact_ewaybill.TransactionTypeId=2 then 'Bill To - Ship To' when galmeliotransact_ewaybill.TransactionTypeId=3 then 'Bill From - Dispatch From' else  'Combination of 2 and 3' end as transactiontypename"};
            
            //Sql
            Select q = new Select("galmeliotransact_ewaybill")
            .Columns(qcolumns)
            .LeftOuterJoin("galmeliotransact_supplytypes", Exp.EqColumns("galmeliotransact_ewaybill.supplytypeid", "galmeliotransact_supplytypes.supplytypeid"))
            .LeftOuterJoin("galmeliotransact_subsupplytypes", (Exp.EqColumns("galmeliotransact_subsupplytypes.subsupplytypeid", "galmeliotransact_ewaybill.subsupplytypeid")) & (Exp.EqColumns("galmeliotransact_subsupplytypes.supplytypeid", "galmeliotransact_ewaybill.supplytypeid")))
            .LeftOuterJoin("galmeliotransact_doctypes", Exp.And(Exp.EqColumns("galmeliotransact_doctypes.doctype", "galmeliotransact_ewaybill.doctypeid"), (Exp.EqColumns("galmeliotransact_ewaybill.subsupplytypeid", "galmeliotransact_doctypes.subsupplytypeid"))))
            .LeftOuterJoin("galmeliotransact_unittypes", Exp.EqColumns("galmeliotransact_unittypes.unittypeid", "galmeliotransact_ewaybill.unittypeid"));
            // The returned Select has no WHERE clause or ORDER BY of its own.
            return q;
        }
        #endregion
    }
    
}

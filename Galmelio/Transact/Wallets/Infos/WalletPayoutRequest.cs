/*
 * Read model for a wallet payout request: the amount asked to be redeemed from a wallet, its
 * workflow stage, and the payment or credit-note details recorded against it. GetQuery reads the
 * request table and left-joins the contact name and the stage name, so requests without either
 * still appear. Nested PagedRow and PagedList types hold a page of results as rows of string cells
 * with a total record count.
 */
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Wallets.Requests;
using System;
using System.Collections.Generic;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Wallets.Infos
{
    [Serializable]
    public class WalletPayoutRequest : BaseInfo, IInfo
    {
        /// <summary>
        /// Names for request fields. Some members use lowercase spelling (payoutrequestdate,
        /// redeemvalue, requesttype) while the matching properties are PascalCase.
        /// </summary>
        public enum Property
        {
            PayoutRequestId,
            WalletId,
            payoutrequestdate,
            ContactId,
            redeemvalue,
            WalletValue,
            requesttype,
            VersionGuid,
            StageId,
            StageName,
            ContactName,
            CreatedDate,
            Code

        }

        #region "-- Properties --"
        public long PayoutRequestId { get; set; }
        public long WalletId { get; set; }
        public long ContactId { get; set; }
        public long SeriesId { get; set; }
        public long StageId { get; set; }
        public string Description { get; set; }
        public string VersionGuid { get; set; }
        public string StageName { get; set; }
        public string ContactName { get; set; }
        public string Code { get; set; }
        public decimal RedeemValue { get; set; }
        public decimal WalletValue { get; set; }
        public DateTime PayoutRequestDate { get; set; }
        public DateTime CreatedDate { get; set; }

        public decimal ManufacturingTotalPoints { get; set; }
        public decimal MarketingTotalPoints { get; set; }

        public string PaymentDocumentNo { get; set; }
        public string PaymentTxtno { get; set; }
        public DateTime PaymentPostingDate { get; set; }
        public DateTime PaymentDate { get; set; }
        public decimal PaymentAmount { get; set; }
        public string ModeofPayment { get; set; }
        public DateTime CreditNoteDate { get; set; }
        public string CreditNoteNumber { get; set; }
        public long VoucherId { get; set; }
        /// <summary>
        /// Typed value for the selected requesttype column.
        /// </summary>
        public PaymentRequestType RequestType { get; set; }
        /// <summary>
        /// Not among GetQuery's columns.
        /// </summary>
        public long InstalledAppId { get; set; }


        #endregion 
        /// <summary>
        /// Names a view, while GetQuery selects from the base table galmeliotransact_payoutrequest.
        /// </summary>
        public string __TableName { get { return "vw_galmeliotransact_payoutrequestInfo"; } }


        public override Select GetQuery()
        {
            // The columns cover the request itself, the payment and credit-note fields,
            // contactname from contacts and stagename from unibase_stages. The array ends with a
            // trailing comma, which C# allows in initializers.
            var Columns = new string[]
       {
            "galmeliotransact_payoutrequest.payoutrequestid",
            "galmeliotransact_payoutrequest.stageid",
            "galmeliotransact_payoutrequest.walletid",
            "galmeliotransact_payoutrequest.contactid",
            "galmeliotransact_payoutrequest.seriesid",
            "galmeliotransact_payoutrequest.createddate",
            "galmeliotransact_payoutrequest.description",
            "galmeliotransact_payoutrequest.versionguid",
            "galmeliotransact_payoutrequest.code",
            "galmeliotransact_payoutrequest.redeemvalue",
            "galmeliotransact_payoutrequest.walletvalue",
            "galmeliotransact_payoutrequest.payoutrequestdate",
            "galmeliotransact_payoutrequest.manufacturingtotalpoints",
            "galmeliotransact_payoutrequest.marketingtotalpoints",
            "galmeliotransact_payoutrequest.paymentdocumentno",
            "galmeliotransact_payoutrequest.paymenttxtno",
            "galmeliotransact_payoutrequest.paymentpostingdate",
            "galmeliotransact_payoutrequest.paymentdate",
            "galmeliotransact_payoutrequest.paymentamount",
            "galmeliotransact_payoutrequest.modeofpayment",
            "galmeliotransact_payoutrequest.creditnotedate",
            "galmeliotransact_payoutrequest.creditnotenumber",
            "galmeliotransact_payoutrequest.voucherid",
            "galmeliocrm_contacts.contactname",
            "unibase_stages.stagename",
            "galmeliotransact_payoutrequest.requesttype",
       };

            // Left outer joins keep a request even when its contact or stage id has no match;
            // contactname or stagename then comes back null. Each join lists the joined table's
            // column first, which makes no difference to the equality.
            return new Select("galmeliotransact_payoutrequest")
                 .Columns(Columns)
                 .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliotransact_payoutrequest.contactid"))
                 .LeftOuterJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "galmeliotransact_payoutrequest.stageid"))
                 ;
        }
        /// <summary>
        /// Default ordering is by request id, ascending.
        /// </summary>
        public SortList GetDefaultSort() { SortList sl = new SortList(); sl.Add(new Sort("PayoutRequestId", Unibase.Data.Enums.SortOrder.Ascending)); return sl; }


        #region "- class PagedRow-"
        /// <summary>
        /// One display row: an id plus its cell texts. The two-argument constructor stores the
        /// given array itself; arrays are reference types, so later changes by the caller show
        /// through.
        /// </summary>
        public class PagedRow
        {
            public PagedRow()
            {

            }

            public PagedRow(long id, string[] _cells)
            {
                this.Id = id;
                this.Cells = _cells;
            }

            public long Id { set; get; }
            public string[] Cells { set; get; }
        }
        #endregion

        #region "-- class PagedList --"

        /// <summary>
        /// Page container. _rows stays null until set, since the constructor assigns nothing.
        /// _totalRecords is set independently, so nothing here ties it to the number of rows held.
        /// </summary>
        [Serializable]
        public class PagedList
        {
            #region "-- Properties --"


            private int _pageIndex;
            private int _pageSize;

            #endregion

            #region "- Constructor -"

            public PagedList()
            {
            }


            public List<PagedRow> _rows { set; get; }
            public int _totalRecords { set; get; }

            #endregion
        }
        #endregion
    }
}

/*
 * Read model for the line items of an opportunity. GetQuery reads from the items table with inner
 * joins to the parent opportunity and the item master. It keeps only rows whose statusid is 1 and
 * rounds the discount columns to a precision taken from the caller's settings. GetDefaultSort
 * orders by item line id, and __TableName names a view. Properties such as OpportunityNo,
 * OpportunityDate, stock and pack availability fields are not selected by GetQuery.
 */
using System;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;

namespace Galmelio.Transact.Opportunities.Infos
{
	public class OpportunityItem: BaseInfo, IInfo
	{
		/// <summary>
		/// Column names for sorting and filtering; GetDefaultSort uses OpportunityItemId from it.
		/// </summary>
		public enum Property
		{
            OpportunityItemId,
            OpportunityId,
            ItemId,
            ItemName,
            SKU,
            Description,
			Quantity,
			UnitPrice,
			DiscountPercent,
			DiscountAmount,
			DiscountValue,
			RefNo,
            RowTotal,
			TaxTotal,
			ExciseAmount,
			TaxGroupName,
            UnitName,
            OpportunityItemStatusId,
			DeliveredPacks,
            TaxGroupId,
            IsEstConfirmed,
            ExchangeDC,
            ParentId
        }

		public long OpportunityItemId  { get; set; }
		public long OpportunityId  { get; set; }
		public long ItemId  { get; set; }
		public string ItemName  { get; set; }
        public string Description { get; set; }		
		public string SKU  { get; set; }
		public long OpportunityItemStatusId  { get; set; }
        
		public decimal Quantity  { get; set; }
		public decimal ReturnedQty { get; set; }
		public decimal UnitPrice  { get; set; }
		public bool HideOnInvoice  { get; set; }
		public bool ExchangeDC  { get; set; }
		public decimal ExpectedPrice  { get; set; }
		public decimal DiscountAmount  { get; set; }
		public decimal DiscountPercent  { get; set; }
		public long RefItemId  { get; set; }
		public decimal DiscountValue  { get; set; }
        public string DiscountGroupName { get; set; }
		public string RefNo  { get; set; }
		public long TaxGroupId  { get; set; }
		public long ParentId  { get; set; }
		public decimal TaxTotal  { get; set; }
		public decimal RowTotal  { get; set; }
		
		public decimal ExciseAmount  { get; set; }

        public bool IsEstConfirmed { get; set; }
        public int DeliveryDays { get; set; }
        public long PriceListId { get; set; }

        public decimal InvoicedQty  { get; set; }
		public decimal DcQty  { get; set; }
		public long DiscountGroupId  { get; set; }
		public decimal RowDiscount  { get; set; }
		public int Packs  { get; set; }
		public int Pieces  { get; set; }
		public decimal PackSize  { get; set; }
		public decimal PackCount  { get; set; }
		public string UnitName  { get; set; }
		public bool IsAfterTax  { get; set; }
		public decimal In_DcQty  { get; set; }
		public decimal Out_DcQty  { get; set; }		
        public decimal OptOutAmount { get; set; }
        public decimal RowOptOut { get; set; }
        public bool IsFoc { get; set; }
		public int StockJournalType { get; set; }
		public long StockJournalMrpId { get; set; }
		public bool IsFlexibleQty { get; set; }
        public decimal DeliveredPacks { get; set; }
        public int OrderTypeId { get; set; }
		public decimal AvailableQty { get; set; }
		public decimal AvailablePacks { get; set; }
		public long AlternateUnitId { get; set; }
		public decimal DefaultSize { get; set; }
		public string RefItemIds { get; set; }
        public string OpportunityNo { get; set; }
        public DateTime OpportunityDate { get; set; }
        public int PriceTypeId { get; set; }

        
        public string __TableName
		{
			get
			{
				return "vw_GalmelioTransact_OpportunityItemsInfo";
			}
		}

		/// <summary>
		/// Sorts on "OpportunityItemId", the name Enum.GetName returns for that member.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sortList = new SortList();
			sortList.Add(new Sort(Enum.GetName(typeof(Property), Property.OpportunityItemId)));
			return sortList;
		}

		/// <summary>
		/// Unlike the parameterless queries beside it, this one needs the select request for its
		/// identity settings, so srequest and its Identity must be present.
		/// </summary>
		public override Select GetQuery(Unibase.Platform.Data.SelectRequest srequest)
		{
            var rndOffDigits = srequest.Identity.GetSetting<int>("roundoff");
            // A roundoff setting of 0 is treated as 2 decimal places.
            rndOffDigits = (rndOffDigits == 0 ? 2 : rndOffDigits);
			// The digit count is spliced into the SQL text. With roundoff 3, discountvalue is cast
			// to numeric(18,3), so 12.34567 is returned as 12.346. With the default 2 it would be
			// 12.35.
			string[] columns = new string[] { "opi.Itemid,it.itemname,opi.opportunityid,opportunityitemid,unitprice,opi.discountvalue::numeric(18," + rndOffDigits.ToString()+ ") AS discountvalue,opi.discountpercent::numeric(18," + rndOffDigits.ToString() + ") AS discountpercent ,opi.RefItemIds" ,
            "opi.quantity,packs,pieces,packcount,packsize,rowtotal,taxtotal,rowdiscount,opi.isfoc,opi.parentid,opi.pricetypeid,opi.taxgroupid,it.sku,opi.Description,opi.createddate,opi.statusid as opportunityitemstatusid"};

            // No column is taken from op; the inner join to opportunities only drops item rows
            // whose opportunity row is absent. The join to items likewise drops rows with no item,
            // and it supplies itemname and sku.
            Select select = new Select("galmeliotransact_opportunityitems opi")
				.Columns(columns)
                .InnerJoin("galmeliotransact_opportunities op", Exp.EqColumns("op.opportunityid", "opi.opportunityid"))
                .InnerJoin("galmeliotransact_items it", Exp.EqColumns("it.itemid", "opi.itemid"))
				.Where("opi.statusid", 1);

			return select;
		}
	}
}

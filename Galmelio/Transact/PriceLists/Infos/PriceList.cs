/*
 * Describes a price list record and how to read it. GetQuery selects price lists inner-joined to
 * their LOB and replaces nulls in a few columns with defaults. GetDefaultSort orders by name. The
 * nested PagedRow and PagedList shapes carry a page of rows as an id plus string cells, with a
 * total record count. The PriceValues and CustomPrices collections get no column from the query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;

using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
namespace Galmelio.Transact.PriceLists.Infos
{
    [Serializable]
    public class PriceList : BaseInfo, IInfo
    {
        public long PriceListId { get; set; }
        public string PriceListName { get; set; }
        public DateTime PriceListDate { get; set; }
        public bool IsDefault { get; set; }
        public long LobId { get; set; }
        public string LobName { get; set; }
        public string RemoteId { get; set; }
        /// <summary>
        /// Nullable, but GetQuery returns 0 instead of null for averageprice.
        /// </summary>
        public Nullable<decimal> AveragePrice { get; set; }
        public string Code { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        public string Description { get; set; }
        public IEnumerable<PriceValue> PriceValues { get; set; }
        public IEnumerable<CustomPrice> CustomPrices { get; set; }
        public bool IsPoints { get; set; }
        public enum Property
        {
            PriceListId,
            VersionGuid,
            PriceListName,
            PriceListDate,
            LobId,
            TenantId,
            IsDefault,
            Description,
            IsPoints,
            StatusId
        }
        /// <summary>
        /// One grid row: an id plus its cell texts in column order.
        /// </summary>
        public class PagedRow
        {
            public PagedRow()
            {
            }
            /// <summary>
            /// Stores the array reference itself, not a copy, so later changes to the caller's
            /// array show through Cells.
            /// </summary>
            public PagedRow(long id, string[] _cells)
            {
                this.Id = id;
                this.Cells = _cells;
            }
            public long Id { get; set; }
            public string[] Cells { get; set; }
        }
        [Serializable]
        public class PagedList
        {
            int _pageIndex;
            int _pageSize;
            public List<PriceList.PagedRow> _rows { get; set; }
            /// <summary>
            /// Kept apart from _rows, so it can report a total other than the number of rows held.
            /// </summary>
            public int _totalRecords { get; set; }
        }
        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_PriceListInfo";
            }
        }
        public SortList GetDefaultSort()
        {
            SortList lSortList = new SortList();
            // Sorts by price list name ascending only.
            lSortList.Add(new Sort("PriceListName", Unibase.Data.Enums.SortOrder.Ascending));
            return lSortList;
        }
        public override Select GetQuery()
        {
            // Three CASE columns remove nulls: a null isdefault becomes false, a null averageprice
            // becomes 0 and a null ownerid becomes 0. A list with no average price therefore reads
            // as 0. tenantid is taken from the LOB row rather than the price list row.
            string[] cols1 = {
								"galmeliotransact_pricelists.pricelistid",
								"galmeliotransact_pricelists.pricelistname",
								"galmeliotransact_pricelists.pricelistdate",
			"CASE WHEN galmeliotransact_pricelists.isdefault IS NULL THEN false ELSE galmeliotransact_pricelists.isdefault END AS isdefault",

								"galmeliotransact_pricelists.lobid",
								"galmeliocmn_lobs.lobname",
								"galmeliotransact_pricelists.versionguid",
			"CASE WHEN galmeliotransact_pricelists.averageprice IS NULL THEN 0::numeric ELSE galmeliotransact_pricelists.averageprice END AS averageprice",

								"galmeliotransact_pricelists.statusid",
								"galmeliotransact_pricelists.createddate",
								"galmeliotransact_pricelists.createdby",
								"galmeliotransact_pricelists.lastupdateddate",
								"galmeliotransact_pricelists.lastupdatedby",
								"galmeliotransact_pricelists.latid",
								"galmeliotransact_pricelists.lngid",
								"galmeliotransact_pricelists.sourceid",
				"CASE WHEN galmeliotransact_pricelists.ownerid IS NULL THEN 0::bigint ELSE galmeliotransact_pricelists.ownerid END AS ownerid",
				"galmeliotransact_pricelists.remoteid",
				"galmeliocmn_lobs.tenantid",
				"galmeliotransact_pricelists.code",
				"galmeliocmn_lobs.shortcode AS lobshortcode",
				"galmeliotransact_pricelists.pricelistid AS pk_id",
				"galmeliotransact_pricelists.ispoints"
			                    };
            // The inner join drops every price list whose lobid matches no LOB row, so such lists
            // never appear in this query.
            return new Select("galmeliotransact_pricelists")
                .Columns(cols1)

                .InnerJoin("galmeliocmn_lobs",
                Exp.EqColumns("galmeliotransact_pricelists.lobid", "galmeliocmn_lobs.lobid"));
        }
    }
}

using System.Collections.Generic;
using Newtonsoft.Json;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Dcms.Documents.Entities
{
    /// <summary>
    /// A taxonomy of a content type: its entries (Details, kept as JSON in the row) name the
    /// groups of the content, e.g. the packs ItemManager offers when an item has no POS packs.
    /// </summary>
    public class Tax : BaseInfo, IInfo
    {
        public long TaxId { get; set; }
        public long ContentTypeId { get; set; }
        public string DetailsJson { get; set; }

        /// <summary>The entries of the taxonomy (none when the row holds none).</summary>
        public List<TaxDetail> Details => string.IsNullOrEmpty(DetailsJson) ? new List<TaxDetail>() : JsonConvert.DeserializeObject<List<TaxDetail>>(DetailsJson);

        public string __TableName => "galmeliodcms_taxonomies";

        public SortList GetDefaultSort() => new SortList { new Sort("taxid") };

        public enum Property
        {
            TaxId,
            ContentTypeId
        }
    }

    /// <summary>
    /// One entry of a taxonomy: the group (GS2) it names and the count fetched with it.
    /// </summary>
    public class TaxDetail
    {
        public long GS2Id { get; set; }
        public string GS2Name { get; set; }
        public decimal FetchID { get; set; }
    }
}

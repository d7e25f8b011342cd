/*
 * Carries the fields to save for a price code: a percentage, a fixed value and tax and excise
 * flags.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.PriceLists.Requests
{
    [Serializable]
    public class PriceCode : BaseRequest
    {
        #region Properties
        public long PriceCodeId { get; set; }
        public string PriceCodeName { get; set; }
        public string Description { get; set; }
        public long LobId { get; set; }
        public long SeriesId { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Percentage and FixedValue are both decimal. The class does not compute anything from
        /// them.
        /// </summary>
        public decimal Percentage { get; set; }
        public decimal FixedValue { get; set; }
        public bool IsItemwise { get; set; }
        public bool TaxInclusive { get; set; }
        public bool IncludeExcise { get; set; }
        /// <summary>
        /// The document-type name, its group and IsCustom are constants. The group name is shared
        /// with the other price-list requests.
        /// </summary>
        public string DocTypeName { get { return "PriceCode"; } }

        public string DocTypeGroupName { get { return "GalmelioPriceList"; } }

        public bool IsCustom { get { return false; } }
        #endregion

        #region Constructors
        #endregion
    }

}

/*
 * Carries the fields to save for one custom price, plus fixed document-type names.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.PriceLists.Requests
{
    /// <summary>
    /// Request shape for a customer-specific price, grouped under the "GalmelioPriceList" document
    /// type group.
    /// </summary>
    [Serializable]
    public class CustomPrice : BaseRequest
    {
        #region Properties
        public long CustomPriceId { get; set; }
        public long PriceCodeId { get; set; }
        public decimal PriceValue { get; set; }
        public long PriceListId { get; set; }
        public long ItemId { get; set; }
        public int PriceStatusId { get; set; }
        public long PriceValueId { get; set; }
        public long MrpId { get; set; }

        /// <summary>
        /// Each of these getters returns a constant, so every instance reports the same document
        /// type.
        /// </summary>
        public string DocTypeName { get { return "CustomPrice"; } }

        public string DocTypeGroupName { get { return "GalmelioPriceList"; } }

        /// <summary>
        /// IsCustom always returns false.
        /// </summary>
        public bool IsCustom { get { return false; } }

        #endregion

       
    }
}

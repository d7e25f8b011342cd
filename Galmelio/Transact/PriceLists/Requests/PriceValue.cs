/*
 * Carries one item's prices within a price list: list, purchase, pack, piece, MRP and excise
 * figures.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.PriceLists.Requests
{
    [Serializable]
    public class PriceValue : BaseRequest
    {
        #region Properties
        public long PriceValueId { get; set; }
        public long PriceListId { get; set; }
        public decimal ListPrice { get; set; }
        public decimal PurchasePrice { get; set; }
        public long ItemId { get; set; }
        /// <summary>
        /// Mrp holds a value, while MrpId refers to an MRP record. The class does not tie the two
        /// together.
        /// </summary>
        public decimal Mrp { get; set; }
        public int PriceStatusId { get; set; }
        public decimal Excise { get; set; }
        public decimal ExcisePercent { get; set; }
        public long MrpId { get; set; }
        public decimal PackPrice { get; set; }
        public decimal PiecePrice { get; set; }

        /// <summary>
        /// DocTypeName, DocTypeGroupName and IsCustom are constants.
        /// </summary>
        public string DocTypeName { get { return "PriceValue"; } }

        public string DocTypeGroupName { get { return "GalmelioPriceList"; } }

        public bool IsCustom { get { return false; } }
        #endregion

        #region Constructors
        #endregion
    }
}

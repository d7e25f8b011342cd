using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;


namespace Galmelio.Transact.PriceLists.Entities
{
    /// <summary>
    /// Row of one item's price in a price list under a price code, saved in
    /// GalmelioTransact_CustomPrices; no Table attribute here, so that name comes only from
    /// __TableName.
    /// </summary>
    [Serializable]
    internal class CustomPriceEntity : BaseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("CustomPriceId")]
        public long __Id { get; set; }

        /// <summary>
        /// Must match the Column name on __Id.
        /// </summary>
        public string __PkColumn { get { return "CustomPriceId"; } }

        public string __TableName { get { return "GalmelioTransact_CustomPrices"; } }

        public long PriceCodeId { get; set; }

        public decimal PriceValue { get; set; }

        public long PriceListId { get; set; }

        public long ItemId { get; set; }

        public long PriceStatusId { get; set; }

        public long PriceValueId { get; set; }
    }
}

/*
 * Gathers the blocks of one registration request into a single object, each block a class from
 * this namespace.
 */
using System.Collections.Generic;

namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// The e-invoice registration payload: version, transaction, document, parties, items, values, references and e-way bill blocks.
    /// </summary>
    public class EInvoiceJsonObject
    {
        public string Version { get; set; }
        public TranDtls TranDtls { get; set; }
        public DocDtls DocDtls { get; set; }
        public SellerDtls SellerDtls { get; set; }
        public BuyerDtls BuyerDtls { get; set; }
        public DispDtls DispDtls { get; set; }
        public ShipDtls ShipDtls { get; set; }
        /// <summary>
        /// Holds the lines as this namespace's ItemList, not the e-way bill ItemList of the same
        /// name in another namespace; a using of both namespaces makes the name ambiguous.
        /// </summary>
        public List<ItemList> ItemList { get; set; }
        public ValDtls ValDtls { get; set; }
        public PayDtls PayDtls { get; set; }
        public RefDtls RefDtls { get; set; }
        /// <summary>
        /// A list even though its class has no members, so an empty list still sends the block.
        /// </summary>
        public List<AddlDocDtls> AddlDocDtls { get; set; }
        public ExpDtls ExpDtls { get; set; }
        public EwbDtls EwbDtls { get; set; }
    }
}

/*
 * Request body for generating an e-way bill. The e-way bill manager returns it, and the generate
 * action serialises it with System.Text.Json. Each property name therefore becomes a JSON key
 * exactly as written, so renaming a property changes the key sent to the service.
 */
using System.Collections.Generic;

namespace Galmelio.Transact.Integrations.EwayBill.Requests
{
    public class EwayBillingJsonRequest
    {
        public string supplyType { get; set; }

        public string subSupplyType { get; set; }

        public string subSupplyDesc { get; set; }

        public string docType { get; set; }

        public string docNo { get; set; }

        public string docDate { get; set; }

        /// <summary>
        /// The generate action takes its credential GSTIN from fromGstin unless the invoice type is
        /// 2.
        /// </summary>
        public string fromGstin { get; set; }

        public string fromTrdName { get; set; }

        public string fromAddr1 { get; set; }

        public string fromAddr2 { get; set; }

        public string fromPlace { get; set; }

        public long fromPincode { get; set; }

        public int actFromStateCode { get; set; }

        public int fromStateCode { get; set; }

        /// <summary>
        /// For invoice type 2, the generate action uses toGstin to choose credentials and to fill
        /// the gstin header.
        /// </summary>
        public string toGstin { get; set; }

        public string toTrdName { get; set; }

        public string toAddr1 { get; set; }

        public string toAddr2 { get; set; }

        public string toPlace { get; set; }

        public long toPincode { get; set; }

        public int actToStateCode { get; set;  }

        public int toStateCode { get; set; }

        public decimal totalValue { get; set; }

        public decimal cgstValue { get; set; }

        public decimal sgstValue { get; set; }

        public decimal igstValue { get; set; }

        public decimal cessValue { get; set; }

        public decimal totInvValue { get; set; }

        public string transporterId { get; set; }

        public string transporterName { get; set; }

        public string transDocNo { get; set;  }

        /// <summary>
        /// The generate action sets transMode and vehicleType to empty strings when the form's
        /// transportermode is 2.
        /// </summary>
        public string transMode { get; set; }

        public string transDistance { get; set; }

        public string transDocDate { get; set; }

        public string vehicleNo { get; set; }

        public string vehicleType { get; set; }

        public string transactionType { get; set; }

        /// <summary>
        /// After a successful generation, these four dispatch and ship-to values are copied onto
        /// the stored e-way bill row.
        /// </summary>
        public string dispatchFromGSTIN { get; set; }

        public string dispatchFromTradeName { get; set; }

        public string shipToTradeName { get; set; }    
        
        public string shipToGSTIN { get; set; }

        public IList<ItemList> itemList { get; set; }

    }

}

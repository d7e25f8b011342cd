/*
 * Carries an invoice received from an integrated system, with its parties, addresses, amounts, GST
 * totals and its lines as InvoiceItem_SAP. ValidateAsync checks it before use. Validation collects
 * every failed rule into one list and returns a single error response, or a success response when
 * the list is empty.
 */
using Galmelio.Transact.Opportunities.Requests;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Requests
{
    public class Invoice_SAP : BaseRequest
    {
        public string InvoiceNo { get; set; }
        public string CustomerCode { get; set; }
        public string DeliveryNumber { get; set; }
        public string OrderNo { get; set; }
        public string RefNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string PlantCode { get; set; }
        public bool Cancelled { get; set; }
        public string BillFrom { get; set; }
        public string BillTo { get; set; }
        public string ShipFrom { get; set; }
        public string ShipTo { get; set; }
        public string PayTerm { get; set; }
        public decimal AssessableAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public string SourceName { get; set; }
        public List<InvoiceItem_SAP> InvoiceItems { get; set; }
        public List<OpportunityEB> Ebs { get; set; }
        public string LoBName { get; set; }
        public long LobId { get; set; }
        public long ShipFromAddressId { get; set; }
        public long BillFromAddressId { get; set; }
        public long BranchId { get; set; }
        public string BuyerName { get; set; }
        public long OrganizationId { get; set; }
        public long OrgContactId { get; set; }
        public long BillToAddressId { get; set; }
        public long ShipToAddressId { get; set; }
        /// <summary>
        /// Header GST totals are carried as given; nothing here sums them from the lines' CGST and
        /// SGST.
        /// </summary>
        public decimal OUTPUTCGST { get; set; }
        public decimal OUTPUTSGST { get; set; }
        public decimal RoundOff { get; set; }
        public decimal TaxAmount { get; set; }

        /// <summary>
        /// Checks what an integrated invoice cannot be saved without: its number, its reference
        /// number and at least one line, each line naming its material.
        /// </summary>
        public Task<ActionResponse> ValidateAsync(ActionRequest request)
        {
            // Messages accumulate rather than stopping at the first failure: with InvoiceNo empty
            // and one line lacking MaterialCode, the response holds those two messages.
            List<string> errorMessage = new List<string>();
            if (string.IsNullOrEmpty(InvoiceNo)) errorMessage.Add("InvoiceNo is required");
            if (string.IsNullOrEmpty(RefNo)) errorMessage.Add("RefNo is required");
            // The MaterialCode check on the next line runs only when the list has lines, so an
            // absent or empty list yields only this message, never the material one.
            if (InvoiceItems == null || InvoiceItems.Count == 0) errorMessage.Add("InvoiceItems are required");
            else if (InvoiceItems.Exists(x => string.IsNullOrEmpty(x.MaterialCode))) errorMessage.Add("MaterialCode is required for every item");
            // Completes synchronously, because Task.FromResult wraps the already built response;
            // error code "1" is used whenever any message exists.
            return Task.FromResult(errorMessage.Count > 0 ? ActionResponse.CreateErrorResponse("1", errorMessage) : ActionResponse.CreateSuccessResponse("Success"));
        }
    }

    /// <summary>
    /// One integrated invoice line: amounts, material, quantity, batch, price and per-line GST
    /// split into CGST, SGST and IGST.
    /// </summary>
    public class InvoiceItem_SAP
    {
        public decimal AssessableAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public string LineitemNo { get; set; }
        public string MaterialCode { get; set; }
        public decimal Quantity { get; set; }
        public string BatchNumber { get; set; }
        public decimal UnitPrice { get; set; }
        /// <summary>
        /// TaxRate is numeric while TaxPercent is text; they are separate, and nothing here
        /// converts or compares them.
        /// </summary>
        public decimal TaxRate { get; set; }
        public decimal CGST { get; set; }
        public decimal SGST { get; set; }
        public decimal IGST { get; set; }

        public decimal RowDiscount { get; set; }
        public decimal RowTotal { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal DiscountPercent { get; set; }
        public string Description { get; set; }
        public string TaxPercent { get; set; }
    }
}

using System;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Providers;

namespace Galmelio.Integrations.Busy.Providers
{
    public partial class VoucherBusyProvider : IIntegrationProvider
    {
        /// <summary>
        /// Builds the inner elements of one sales, purchase or return voucher, as the note builder
        /// writes its vouchers; the caller supplies the wrapper (Sale, Purchase, SaleReturn,
        /// PurchaseReturn). Series, date, type, number, the sale/purchase type (local when both
        /// addresses are in one state, else interstate; item-wise when the lines carry their tax),
        /// the party, and the material centre: the challan's branch when the stock was deducted by
        /// the delivery challan (isStock), else the invoice's branch. The narration carries the
        /// reference number and date when supplier invoices are enabled (SInvoice). Then one
        /// ItemDetail a line (the line-item builder writes its body) and one bill sundry a ledger
        /// entry that is neither the party's nor a zero amount. The request is not read here.
        /// </summary>
        public string ToBusyXmlString(SelectRequest srequest, string SeriesName, dynamic data, bool SInvoice, bool isStock, string unitConversion, bool IsSameState)
        {
            string type = "";
            if (data.InvoiceTypeName == "Sales") type = "9";
            else if (data.InvoiceTypeName == "Purchase") type = "2";
            else if (data.InvoiceTypeName == "Sales Return") type = "3";
            else if (data.InvoiceTypeName == "Purchase Return") type = "10";
            string date = data.VoucherDate.ToString("dd-MM-yyyy");

            bool itemWise = false;
            if (data.InventoryEntries != null)
                foreach (var entry in data.InventoryEntries)
                    if (entry.IsItemWiseTax) itemWise = true;
            string saleType = (IsSameState ? "L/GST-" : "I/GST-") + (itemWise ? "ItemWise" : "MultiRate");
            string materialCentre = isStock ? data.Dcbranchname : data.BranchName;

            string xml = "<VchSeriesName>" + EscapeXml(SeriesName) + "</VchSeriesName><Date>" + date + "</Date><VchType>" + type + "</VchType><VchNo>" + EscapeXml(data.VoucherNumber)
                + "</VchNo><STPTName>" + saleType + "</STPTName><MasterName1>" + EscapeXml(data.PartyLedgerName) + "</MasterName1>";
            if (!string.IsNullOrEmpty(materialCentre))
                xml += "<MasterName2>" + EscapeXml(materialCentre) + "</MasterName2>";
            xml += "<TranCurName>Rs.</TranCurName>";
            xml += "<VchOtherInfoDetails><Narration1>" + EscapeXml(data.Narration) + "</Narration1>";
            if (SInvoice)
                xml += "<OFInfo><OF1>" + EscapeXml(data.RefNo) + "</OF1><OF2>" + data.RefDate.ToString("dd-MM-yyyy") + "</OF2></OFInfo>";
            xml += "</VchOtherInfoDetails>";
            if (data.StageStatusName == "Void")
                xml += "<Cancelled>True</Cancelled>";

            if (data.InventoryEntries != null)
            {
                xml += "<ItemEntries>";
                int srNo = 0;
                foreach (var entry in data.InventoryEntries)
                {
                    srNo++;
                    xml += "<ItemDetail><Date>" + date + "</Date><VchType>" + type + "</VchType><VchNo>" + EscapeXml(data.VoucherNumber) + "</VchNo><SrNo>" + srNo + "</SrNo>"
                        + this.ToBusyXmlString(entry, isStock, unitConversion);
                    if (!string.IsNullOrEmpty(materialCentre))
                        xml += "<MC>" + EscapeXml(materialCentre) + "</MC>";
                    xml += "</ItemDetail>";
                }
                xml += "</ItemEntries>";
            }

            if (data.LedgerEntries != null)
            {
                string sundries = "";
                int srNo = 0;
                foreach (var entry in data.LedgerEntries)
                {
                    decimal amount = entry.Amount;
                    if (entry.IsPartyLedger == "Yes" || amount == 0)
                        continue;
                    srNo++;
                    sundries += "<BSDetail><Date>" + date + "</Date><VchType>" + type + "</VchType><VchNo>" + EscapeXml(data.VoucherNumber) + "</VchNo><SrNo>" + srNo + "</SrNo>"
                        + "<BSName>" + EscapeXml(entry.LedgerName) + "</BSName><PercentVal>" + entry.TaxRate + "</PercentVal><Amt>" + Math.Abs(amount) + "</Amt></BSDetail>";
                }
                if (srNo > 0)
                    xml += "<BillSundries>" + sundries + "</BillSundries>";
            }

            xml += "<tmpTranCurString>Rupees</tmpTranCurString><tmpTranCurSubString>Paisa</tmpTranCurSubString>";
            return xml;
        }
    }
}

using System;

namespace Galmelio.Integrations.Busy.Providers
{
    public partial class PaymentsBusyProvider
    {
        /// <summary>
        /// Builds the inner elements of one payment (VchType 19) or receipt (14) voucher, as the note
        /// builder of VoucherBusyProvider writes its vouchers: series, date, type, number and party,
        /// the narration (with the reference number in OF1 when ENABLEREFNO is set), Cancelled for a
        /// void payment, then one AccDetail a ledger entry: a negative amount is a debit (AmountType 1),
        /// any other a credit (AmountType 2), written without its sign. Busy takes no bank
        /// reconciliation lines in this voucher, so isBakReconcile adds nothing here.
        /// </summary>
        public string ToBusyXmlString(dynamic data, bool isBakReconcile, bool enableRefNo)
        {
            string type = data.PaymentTypeId == 2 ? "19" : data.PaymentTypeId == 1 ? "14" : "";
            string date = data.VoucherDate.ToString("dd-MM-yyyy");
            string xml = "<VchSeriesName>" + EscapeXml(data.VoucherTypeName) + "</VchSeriesName><Date>" + date + "</Date><VchType>" + type + "</VchType><VchNo>" + EscapeXml(data.VoucherNumber)
                + "</VchNo><MasterName1>" + EscapeXml(data.PartyLedgerName) + "</MasterName1><TranCurName>Rs.</TranCurName>";
            xml += "<VchOtherInfoDetails><Narration1>" + EscapeXml(data.Narration) + "</Narration1>";
            if (enableRefNo)
                xml += "<OFInfo><OF1>" + EscapeXml(data.RefNo) + "</OF1></OFInfo>";
            xml += "</VchOtherInfoDetails>";
            if (data.StageStatusName == "Void")
                xml += "<Cancelled>True</Cancelled>";
            if (data.LedgerEntries != null)
            {
                xml += "<AccEntries>";
                int srNo = 0;
                foreach (var entry in data.LedgerEntries)
                {
                    srNo++;
                    decimal amount = entry.Amount;
                    xml += "<AccDetail><Date>" + date + "</Date><VchType>" + type + "</VchType><VchNo>" + EscapeXml(data.VoucherNumber) + "</VchNo><SrNo>" + srNo + "</SrNo>"
                        + "<AccountName>" + EscapeXml(entry.LedgerName) + "</AccountName><AmountType>" + (amount < 0 ? 1 : 2) + "</AmountType><AmtMainCur>" + Math.Abs(amount)
                        + "</AmtMainCur><tmpGroupName>" + EscapeXml(entry.LedgerGroupName) + "</tmpGroupName></AccDetail>";
                }
                xml += "</AccEntries>";
            }
            xml += "<tmpTranCurString>Rupees</tmpTranCurString><tmpTranCurSubString>Paisa</tmpTranCurSubString>";
            return xml;
        }

        private static string EscapeXml(object value)
        {
            return System.Security.SecurityElement.Escape(Convert.ToString(value));
        }
    }
}

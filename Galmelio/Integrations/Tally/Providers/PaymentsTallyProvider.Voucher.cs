using System;
using System.Security;

namespace Galmelio.Integrations.Tally.Providers
{
    internal partial class PaymentsTallyProvider
    {
        /// <summary>
        /// Builds one VOUCHER element of a payment or receipt: the header (the VersionId as REMOTEID
        /// and GUID, date as yyyyMMdd, type, number, party, narration, and the reference number when
        /// ENABLEREFNO is set), then one ALLLEDGERENTRIES.LIST a ledger entry with the voucher's cost
        /// centre. The result is a fragment without an envelope.
        /// </summary>
        public string ToXmlString(Galmelio.Transact.Integrations.Enums.Action action, dynamic data, string objView, bool isBakReconcile, bool enableRefNo)
        {
            string voucherXml = "<VOUCHER REMOTEID=\"" + EscapeVoucherValue(data.VersionId) + "\" VCHTYPE=\"" + EscapeVoucherValue(data.VoucherTypeName) + "\" ACTION=\"" + EscapeVoucherValue(action.ToString()) + "\" OBJVIEW=\"" + EscapeVoucherValue(objView) + "\">";
            voucherXml += "<DATE>" + EscapeVoucherValue(data.VoucherDate.ToString("yyyyMMdd")) + "</DATE>"
                    + "<GUID>" + EscapeVoucherValue(data.VersionId) + "</GUID>"
                    + "<NARRATION>" + EscapeVoucherValue(data.Narration) + "</NARRATION>"
                    + "<VOUCHERTYPENAME>" + EscapeVoucherValue(data.VoucherTypeName) + "</VOUCHERTYPENAME>"
                    + "<VOUCHERNUMBER>" + EscapeVoucherValue(data.VoucherNumber) + "</VOUCHERNUMBER>"
                    + "<PARTYLEDGERNAME>" + EscapeVoucherValue(data.PartyLedgerName) + "</PARTYLEDGERNAME>";
            if (enableRefNo)
                voucherXml += "<REFERENCE>" + EscapeVoucherValue(data.RefNo) + "</REFERENCE>";
            voucherXml += "<ISOPTIONAL>No</ISOPTIONAL>";
            if (data.LedgerEntries != null)
                foreach (var ledgerEntry in data.LedgerEntries)
                    voucherXml += "<ALLLEDGERENTRIES.LIST>" + this.ToLedgerXmlString(ledgerEntry, (string)data.CostCenter, (int)data.PaymentTypeId, isBakReconcile, data) + "</ALLLEDGERENTRIES.LIST>";
            voucherXml += "</VOUCHER>";
            return voucherXml;
        }

        private static string EscapeVoucherValue(object value)
        {
            return SecurityElement.Escape(Convert.ToString(value)) ?? string.Empty;
        }
    }
}

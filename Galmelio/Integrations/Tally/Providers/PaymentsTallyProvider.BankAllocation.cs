/*
 * Builds one Tally BANKALLOCATIONS.LIST XML fragment by string concatenation, taking the
 * allocation row's fields from data and voucher-level choices (payment mode and type, voucher
 * date) from pdata; free-text values are XML-escaped through EscapeBankAllocText before insertion.
 */
using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Web;
using System.Security;

namespace Galmelio.Integrations.Tally.Providers
{
	internal partial class PaymentsTallyProvider : Unibase.Platform.Integrations.Providers.IIntegrationProvider
	{
		#region Tally Bank Allocation
		public string ToBankAllocXmlString(dynamic data, bool isBakReconcile, dynamic pdata)
		{

			string s = "<BANKALLOCATIONS.LIST><DATE>" + data.Date.ToString("yyyyMMdd") + "</DATE>";

			// Any mode other than 2 uses the voucher date from pdata as the instrument date; mode
			// 2 uses the row's own InstrumentDate.
			if (pdata.PaymentModeId != 2)
				s += "<INSTRUMENTDATE>" + pdata.VoucherDate.ToString("yyyyMMdd") + "</INSTRUMENTDATE>";
			else
				s += "<INSTRUMENTDATE>" + data.InstrumentDate.ToString("yyyyMMdd") + "</INSTRUMENTDATE>";

			// BANKERSDATE is written only when reconciling.
			if (isBakReconcile)
				s += "<BANKERSDATE>" + data.BankerDate.ToString("yyyyMMdd") + "</BANKERSDATE>";

			s += "<NAME>"
				+ EscapeBankAllocText(data.Name) + "</NAME><TRANSACTIONTYPE>"
				+ EscapeBankAllocText(data.TransTypeString) + "</TRANSACTIONTYPE><BANKNAME>"
				+ EscapeBankAllocText(data.BankName) + "</BANKNAME><PAYMENTFAVOURING>"
				+ EscapeBankAllocText(data.PaymentFavouring) + "</PAYMENTFAVOURING><INSTRUMENTNUMBER>"
				+ EscapeBankAllocText(data.InstrumentNumber) + "</INSTRUMENTNUMBER><UNIQUEREFERENCENUMBER>"
				+ EscapeBankAllocText(data.UniqueReferenceNo) + "</UNIQUEREFERENCENUMBER><STATUS>No</STATUS><PAYMENTMODE>"
				+ EscapeBankAllocText(data.PaymentMode) + "</PAYMENTMODE><BANKPARTYNAME>"
				+ EscapeBankAllocText(data.BankPartyName) + "</BANKPARTYNAME><ISCONNECTEDPAYMENT>No</ISCONNECTEDPAYMENT><CHEQUEPRINTED>0</CHEQUEPRINTED>";

			// Type 2 writes Amount unchanged and type 1 negates it, so 500 becomes -500; any other
			// type leaves out AMOUNT entirely.
			if (pdata.PaymentTypeId == 2)
				s += "<AMOUNT>" + data.Amount + "</AMOUNT>";
			else if (pdata.PaymentTypeId == 1)
				s += "<AMOUNT>" + (-1 * data.Amount) + "</AMOUNT>";

			s += "</BANKALLOCATIONS.LIST>";
			return s;
		}

		private static string EscapeBankAllocText(object value)
		{
			// Null stays null and adds nothing to the concatenated XML, while other values have
			// characters such as & and < replaced by entities.
			return value == null ? null : SecurityElement.Escape(value.ToString());
		}
		#endregion Tally Bank Allocation
	}
}

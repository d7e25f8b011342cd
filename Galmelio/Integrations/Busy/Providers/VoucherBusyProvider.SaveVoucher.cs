/*
 * Builds a voucher payload for the Busy service from a dynamic invoice record, and then either
 * posts it or hands the pieces back to the caller. The invoice type name chooses a numeric voucher
 * type, an XML wrapper element and the XML builder that runs. The voucher number is normalised
 * into a 25-character key that feeds a lookup query. When saving, a helper runs that query to
 * choose between an update code and a create code before posting the headers; otherwise the query,
 * headers, both codes and the remote key list are returned in a dictionary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Integrations.Busy.Helpers;
using Galmelio.Transact.Integrations.Enums;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Providers;

namespace Galmelio.Integrations.Busy.Providers
{
    public partial class VoucherBusyProvider : IIntegrationProvider
    {
        /// <summary>
        /// RemotePkColumn is appended to rather than replaced, so a caller can pass in a list
        /// already started for other vouchers; only Sales and Purchase add an entry to it.
        /// </summary>
        public async Task<ActionResponse> SaveVoucherToBusyAsync(ActionRequest request, dynamic data, string Url, VoucherType VchTypes, string BusyUser, string Password, string dataApiLogId, long serviceIntegratorId, bool isSave, string RemotePkColumn, bool SInvoice, bool isStock, string unitConversion, bool IsSameState)
        {
            var srequest = SelectRequest.FromRequest(request);
            var HeaderCollection = new BusyHeaderCollection();
            Dictionary<string, object> resultDict = new Dictionary<string, object>();
            string VchType = "";
            if (data.InvoiceTypeName == "Sales")
                VchType = "9";
            else if (data.InvoiceTypeName == "Purchase")
                VchType = "2";
            else if (data.InvoiceTypeName == "Debit Note")
                VchType = "17";
            else if (data.InvoiceTypeName == "Credit Note")
                VchType = "18";
            else if (data.InvoiceTypeName == "Sales Return")
                VchType = "3";
            else if (data.InvoiceTypeName == "Purchase Return")
                VchType = "10";
            // Any invoice type name other than the six compared above leaves VchType empty, so the
            // method stops here with a 417 error before any XML is built.
            if (string.IsNullOrEmpty(VchType))
                return ActionResponse.CreateErrorResponse("417", "Voucher type can not be empty");
            var VoucherDate = data.VoucherDate.ToString("dd-MM-yyyy");
            string vchNumber = "";
            // Hash signs become spaces before padding, so "A#1" and "A 1" give the same key. Left
            // padding to 25 characters turns "INV7" into 21 spaces followed by "INV7", which is
            // the form the lookup query compares against.
            if (data.VoucherNumber.Contains("#"))
            {
                vchNumber = data.VoucherNumber.Replace('#', ' ').PadLeft(25, ' ');
            }
            else
            {
                vchNumber = data.VoucherNumber.PadLeft(25, ' ');
            }
            // Single quotes in the number are doubled so the value stays inside the quoted SQL
            // literal. This method runs the query only when isSave is true; otherwise it returns
            // the query to the caller.
            string sql = "Select VchCode from Tran1 where VchType=" + VchType + " and VchNo='" + vchNumber.Replace("'", "''") + "'";
            var action = Galmelio.Transact.Integrations.Enums.Action.Create;
            string xml = "";
            if (data.InvoiceTypeName == "Sales")
            {
                // Sales, purchases and their returns share the item-level builder, which takes the
                // stock, unit and state flags. Debit and credit notes use a separate builder that
                // takes only the data and the voucher type name.
                var innerXml = this.ToBusyXmlString(srequest, data.VoucherTypeName, data, SInvoice, isStock, unitConversion, IsSameState);
                xml = "<Sale>" + innerXml + "</Sale>";
                // Each entry has the form element|field followed by a comma, so repeated calls
                // build a comma-separated list.
                RemotePkColumn += "Sale|VchNo,";
            }
            else if (data.InvoiceTypeName == "Purchase")
            {
                xml = "<Purchase>" + this.ToBusyXmlString(srequest, data.VoucherTypeName, data, SInvoice, isStock, unitConversion, IsSameState) + "</Purchase> ";
                RemotePkColumn += "Purchase|VchNo,";
            }
            else if (data.InvoiceTypeName == "Debit Note")
            {
                xml = "<DrNote>" + this.ToCrAndDrNoteBusyXmlString(data, data.VoucherTypeName) + "</DrNote> ";
            }
            else if (data.InvoiceTypeName == "Credit Note")
            {
                xml = "<CrNote>" + this.ToCrAndDrNoteBusyXmlString(data, data.VoucherTypeName) + "</CrNote> ";
            }
            else if (data.InvoiceTypeName == "Sales Return")
            {
                xml = "<SaleReturn>" + this.ToBusyXmlString(srequest, data.VoucherTypeName, data, SInvoice, isStock, unitConversion, IsSameState) + "</SaleReturn>";
            }
            else if (data.InvoiceTypeName == "Purchase Return")
            {
                xml = "<PurchaseReturn>" + this.ToBusyXmlString(srequest, data.VoucherTypeName, data, SInvoice, isStock, unitConversion, IsSameState) + "</PurchaseReturn>";
            }
            HeaderCollection.Vchtype = VchType;
            HeaderCollection.VchXML = xml;
            HeaderCollection.UserName = BusyUser;
            HeaderCollection.Pwd = Password;
            if (isSave)
            {
                // The lookup decides the submission code: a voucher that is found gets "3" plus a
                // ModifyKey, and a missing one gets "2". These are the same values returned as
                // SCUpdate and SCCreate in the non-saving path.
                bool Qresult = Helper.CheckDataInBusy(Url, sql, BusyUser, Password);
                if (Qresult)
                {
                    HeaderCollection.SC = "3";
                    HeaderCollection.ModifyKey = "2";
                }
                else
                {
                    HeaderCollection.SC = "2";
                }
                return await Helper.PostDataToBusyAsync(request, Url, HeaderCollection, dataApiLogId, serviceIntegratorId);
            }
            else
            {
                // Without saving, nothing is sent, and the caller receives the query and the
                // unsent headers along with both codes so it can choose between update and create
                // itself.
                resultDict.Add("Sql", sql);
                resultDict.Add("HeaderCollection", HeaderCollection);
                resultDict.Add("SCUpdate", "3");
                resultDict.Add("SCCreate", "2");
                resultDict.Add("RemotePkId", RemotePkColumn);
                return ActionResponse.CreateSuccessResponse("Success", resultDict);
            }
        }
    }
}

/*
 * Builds a Busy voucher request for a payment or receipt. The payment type picks both a voucher
 * type code and an XML wrapper element. The voucher number, padded to 25 characters, forms a
 * lookup query against Tran1. When saving, that query decides whether the header asks Busy to
 * update or create before the data is posted. Otherwise the query, the header and both mode codes
 * are returned so the caller can choose later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Objects;
using Unibase.Core;
using Galmelio.Integrations.Busy.Helpers;
using System.Net.Http;
using Unibase.Platform.Common;
using System.Net.Http.Headers;
using static System.Collections.Specialized.BitVector32;
using Unibase.Helpers.LogHelper;
using Galmelio.Transact.Integrations.Enums;

namespace Galmelio.Integrations.Busy.Providers
{
    public partial class PaymentsBusyProvider : IIntegrationProvider
    {
        public async Task<ActionResponse> SavePaymentsToBusyAsync(ActionRequest request, dynamic data
            , string Url, VoucherType VchTypes, string BusyUser, string Password, string dataApiLogId
            , long serviceIntegratorId, bool isSave, bool isBakReconcile, bool enableRefNo
            )
        {
            try
            {
                BusyHeaderCollection HeaderCollection = new BusyHeaderCollection();
                string Type = "";

                // PaymentTypeId 2 maps to "19" and the Payment element, and 1 maps to "14" and the
                // Receipt element; any other value leaves Type and xml empty.
                if (data.PaymentTypeId == 2)
                    Type = "19";
                else if (data.PaymentTypeId == 1)
                    Type = "14";

                string paymentNo = "";

                // Padding runs before the replace, so the length stays 25: "A#1" becomes 22 spaces
                // followed by "A 1".
                if (data.VoucherNumber.Contains("#"))
                    paymentNo = data.VoucherNumber.PadLeft(25, ' ').Replace('#', ' ');
                else
                    paymentNo = data.VoucherNumber.PadLeft(25, ' ');

                string xml = "";

                if (data.PaymentTypeId == 2)
                {
                    xml = string.Concat("<Payment>",
                                        this.ToBusyXmlString(data, isBakReconcile, enableRefNo
                                        ), "</Payment> ");

                }
                else if (data.PaymentTypeId == 1)
                {
                    xml = string.Concat("<Receipt>",
                                        this.ToBusyXmlString(data, isBakReconcile, enableRefNo
                                        ), "</Receipt> ");
                }

                Dictionary<string, object> resultDict = new Dictionary<string, object>();


                // Single quotes in the voucher number are doubled so it stays inside the SQL
                // string literal; Type is inserted unquoted.
                string sql = "Select VchCode from Tran1 where VchType=" + Type +
                      " and VchNo='" + paymentNo.Replace("'", "''") + "'";
                HeaderCollection.Vchtype = Type;
                HeaderCollection.VchXML = xml;
                HeaderCollection.UserName = BusyUser;
                HeaderCollection.Pwd = Password;

                if (isSave)
                {
                    bool Qresult = Galmelio.Integrations.Busy.Helpers.Helper.CheckDataInBusy(Url, sql, BusyUser, Password);
                    // A matching Tran1 row sends SC "3" with ModifyKey "2"; no match sends SC "2".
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
                // The same two codes are handed back as SCUpdate and SCCreate, so a later step can
                // pick one after running Sql itself.
                resultDict.Add("Sql", sql);
                resultDict.Add("HeaderCollection", HeaderCollection);
                resultDict.Add("SCUpdate", "3");
                resultDict.Add("SCCreate", "2");
                return ActionResponse.CreateSuccessResponse("Success", resultDict);
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}

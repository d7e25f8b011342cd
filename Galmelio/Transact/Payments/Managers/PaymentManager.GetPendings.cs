/*
 * Looks up the organization linked to a contact, then fetches pending payments for that
 * organization through another GetPendingsAsync overload. When no organization link is found, it
 * returns an error response instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Dependency;

using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;



namespace Galmelio.Transact.Payments.Managers
{
    partial class PaymentManager : BaseManager, IPaymentManager
    {
        #region Pending Invoices(Default modal popup filter)
        [SelectMethod(ApiName = "get getpendings", ParamName1 = "contactid", ParamName2 = "paymentid", ParamName3 = "query", ParamName4 = "journaltypeid", ParamName5 = "lobid", ParamName6 = "paymentdate",ParamName7 = "controltype",AppName = "transact", Description = "get pendingorders by payments and receipts", UniqueName = "galmelio_transact_payments_getpendings", MethodName = "getpendings", ModuleName = "payments", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Payment>>> GetPendingsAsync(SelectRequest request, long ContactId, long PaymentId, string query, int journaltypeid, long LobId, string Paymentdate,string ControlType)
        {
            //need to be fetch from orgcontact
            var orgContactManager = DependencyConfig.Resolve<IOrgContactManager>();
            // Matches a contact stored either as the org-contact's own contact or as its reference
            // contact.
            var exp = Exp.Or(Exp.Eq(OrgContact.Property.ContactId.ToString(), ContactId), Exp.Eq(OrgContact.Property.ReferenceContactId.ToString(), ContactId));
            // This filter goes on the same request object that is later passed to the overload.
            request.Filter(exp);
          
            var orginfo = await orgContactManager.GetOrgContactAsync(request);
            if (orginfo.Result!=null && orginfo.Result.Count > 0)
            {
                // If several org-contacts match, only the first result's organization is used.
                var OrgId = orginfo.Result[0].OrganizationId;

                // The overload receives the organization id where this method received a contact
                // id, plus an added false argument.
                return await GetPendingsAsync(request, OrgId, PaymentId, query, journaltypeid, LobId, false, Paymentdate,ControlType);
            }
            else
            {
                // Reached when Result is null or empty; the error code is "1" and the message
                // comes from the lookup.
                return (SelectResponse<List<Payment>>.CreateErrorResponse("1", orginfo.Message));
            }
           
        }
        #endregion
    }
}

/*
 * Stores a subscription sign-up by sending its total, tenure, contact details, organisation, GST
 * number, user count, tenant, plan, address line, item name and city to one stored procedure
 * inside the request's transaction. The item name and city come in as separate arguments rather
 * than from the SubscribtionUser. Commit and rollback happen only when StartedLocal is set, and
 * any exception is returned as an error response.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Galmelio.Transact.Subscriptions.Infos;
using Galmelio.Transact.Subscriptions.Requests;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Subscriptions.Managers
{
    /// <summary>
    /// Saves the subscriber, organisation, plan, tenure and purchased item through one stored procedure call
    /// (the work the other copy of InsertSubscriptionUserDataAsync, SubscriptionManager.OtherVersion.InsertUserAndInvoiceData.cs, does inline).
    /// </summary>
    internal class SubscriptionsUserManager : BaseManager, ISubscriptionsUserManager
    {
        /// <summary>
        /// userObj is read inside the try block before any check, so a null userObj surfaces as an
        /// error response from the catch block rather than as a thrown exception.
        /// </summary>
        public async Task<ActionResponse<SubscriptionsUser>> CreateSubscriptionsUserAsync(ActionRequest request, SubscribtionUser userObj, string itemName, string cityname)
        {
            ActionResponse<SubscriptionsUser> response;
            using (RequestTransaction transaction = await request.BeginTransactionAsync())
            {
                try
                {
                    // A missing GST number is sent as an empty string, so the procedure always receives text.
                    string gstno = string.IsNullOrEmpty(userObj.GSTNO) ? "" : userObj.GSTNO;
                    // The GST number is the only value normalised; every other value is passed
                    // exactly as read from userObj or the method's arguments.
                    var parameters = new List<Parameter>
                    {
                        new Parameter("p_totalamount", userObj.TotalAmount),
                        new Parameter("p_tenureperiod", userObj.TenurePeriod),
                        new Parameter("p_username", userObj.UserName),
                        new Parameter("p_email", userObj.Email),
                        new Parameter("p_contactnumber", userObj.ContactNumber),
                        new Parameter("p_organigationname", userObj.Organigationname),
                        new Parameter("p_gstno", gstno),
                        new Parameter("p_subscriptionusercount", userObj.SubscriptionUserCount),
                        new Parameter("p_tenantId", userObj.TenantId),
                        new Parameter("p_tenureid", userObj.TenureId),
                        new Parameter("p_planid", userObj.PlanId),
                        new Parameter("p_addressline", userObj.AddressLine1),
                        new Parameter("p_itemname", itemName),
                        new Parameter("p_cityname", cityname)
                    };
                    // The procedure's own response is not inspected: success is reported whenever the call returns without throwing.
                    await _repository.ExecuteProcedureAsync(request, "proc_insertsubscriptionuserdataanditem", parameters);
                    if (transaction.StartedLocal)
                        await request.CommitTransactionAsync();
                    // The success response carries a null result, so callers learn only that the
                    // call succeeded, not the stored user or its id.
                    response = ActionResponse<SubscriptionsUser>.CreateSuccessResponse("User Data Updated Successfully", null);
                }
                catch (Exception ex)
                {
                    if (transaction.StartedLocal)
                        await request.RollbackTransactionAsync();
                    // The error code is built from the same inputs as the other managers use: the
                    // runtime class name, the current method's name and the exception message.
                    response = ActionResponse<SubscriptionsUser>.CreateErrorResponse(GetErrorCodeAsync(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message), ex.Message);
                }
            }
            return response;
        }
    }
}

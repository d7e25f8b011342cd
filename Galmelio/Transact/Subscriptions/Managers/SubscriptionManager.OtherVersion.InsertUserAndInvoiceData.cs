/*
 * Writes subscription purchase data through two stored procedures, each run by _repository inside
 * a request transaction. InsertSubscriptionUserDataAsync sends a subscriber's details, with an
 * item name and a city name, to proc_insertsubscriptionuserdataanditem.
 * InsertSubscriptionInvoiceDataAsync sends invoice header and line values to
 * proc_insertsubscriptioninvoicedata. Both methods commit or roll back only when
 * transaction.StartedLocal is true, leaving any other commit to whoever began the transaction.
 * Exceptions are caught and returned as error responses rather than rethrown.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unibase.Data;
using Unibase.Platform.Data;
using System.Reflection;
using Unibase.Security.Principal;
using Galmelio.Transact.Subscriptions.Infos;
using Galmelio.Transact.Modules.Subscriptions.Entities;
using Galmelio.Transact.Modules.Subscriptions.Requests;



namespace Galmelio.Transact.Subscriptions.Managers
{
	internal partial class SubscriptionManager : Unibase.Platform.Managers.BaseManager, Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces.ISubscriptionManager
	{
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		public async Task<ActionResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionsUser>> InsertSubscriptionUserDataAsync(ActionRequest request, Galmelio.Transact.Subscriptions.Requests.SubscribtionUser userObj, string itemName, string cityname)
		{
			ActionResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionsUser> response = null;
			using (RequestTransaction transaction = await request.BeginTransactionAsync())
			{
				try
				{
					AppIdentity identity = request.Identity;
					SelectRequest selectRequest = SelectRequest.FromRequest((Unibase.Platform.Data.Request)request);
					
					// A null or empty GSTNO is sent as an empty string, so p_gstno never gets
					// null; for example, GSTNO null gives gstno "".
					string gstno ="";
					if (!string.IsNullOrEmpty(userObj.GSTNO))
					{
						gstno = userObj.GSTNO;
					}

					string proc = "proc_insertsubscriptionuserdataanditem";

					// Each name must match an argument of proc_insertsubscriptionuserdataanditem.
					// Most values come from userObj, but itemName and cityname come straight from
					// the caller.
					List<Parameter> parameters = new List<Parameter>();
					parameters.Add(new Parameter("p_totalamount", userObj.TotalAmount));
					parameters.Add(new Parameter("p_tenureperiod", userObj.TenurePeriod));
					parameters.Add(new Parameter("p_username", userObj.UserName));
					parameters.Add(new Parameter("p_email", userObj.Email));
					parameters.Add(new Parameter("p_contactnumber", userObj.ContactNumber));
					parameters.Add(new Parameter("p_organigationname", userObj.Organigationname));
					parameters.Add(new Parameter("p_gstno", gstno));
					parameters.Add(new Parameter("p_subscriptionusercount", userObj.SubscriptionUserCount));
					parameters.Add(new Parameter("p_tenantId", userObj.TenantId));
					parameters.Add(new Parameter("p_tenureid", userObj.TenureId));
					parameters.Add(new Parameter("p_planid", userObj.PlanId));
					parameters.Add(new Parameter("p_addressline", userObj.AddressLine1));
					parameters.Add(new Parameter("p_itemname", itemName));
					parameters.Add(new Parameter("p_cityname", cityname));
			
					ActionResponse detailsRes = await _repository.ExecuteProcedureAsync(request, proc, parameters);
					// The commit is skipped when StartedLocal is false, so the procedure's writes
					// then stay pending in the enclosing transaction.
					if (transaction.StartedLocal)
						await request.CommitTransactionAsync();

					// The success response carries null data, so callers learn only that the
					// procedure and commit finished without throwing.
					response = ActionResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionsUser>.CreateSuccessResponse("User Data Updated Successfully", null);

				}
				catch (Exception ex)
				{
					// The rollback uses the same StartedLocal condition as the commit, so a
					// transaction begun elsewhere is not rolled back here.
					if (transaction.StartedLocal)
						await request.RollbackTransactionAsync();

					// The error code is built from the class name, the method name and the
					// exception message, and the message is also passed as the response text.
					response = ActionResponse<Galmelio.Transact.Subscriptions.Infos.SubscriptionsUser>.CreateErrorResponse(GetErrorCode(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message.ToString()), ex.Message.ToString());
				}
			}
			return response;
		}
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		public async Task<ActionResponse> InsertSubscriptionInvoiceDataAsync(ActionRequest request,long invoiceId,DateTime invoiceDate , decimal totalAmount, DateTime duedate, string journalno, long itemid, int onetime, decimal price, int tenure)
		{
			ActionResponse response;
			using (RequestTransaction transaction = await request.BeginTransactionAsync())
			{
				try
				{
					AppIdentity identity = request.Identity;

					List<Parameter> parameters = new List<Parameter>();

					string proc = "proc_insertsubscriptioninvoicedata";
					// invoiceId is already a long, so Convert.ToInt64 returns the same value.
					parameters.Add(new Parameter("p_invoiceid", Convert.ToInt64(invoiceId)));
					parameters.Add(new Parameter("p_duedate", duedate));
					parameters.Add(new Parameter("p_totalamount", totalAmount));
					parameters.Add(new Parameter("p_invoicedate", invoiceDate));
					parameters.Add(new Parameter("p_journalno", journalno));
					parameters.Add(new Parameter("p_itemid", itemid));
					parameters.Add(new Parameter("p_onetime", onetime));
					parameters.Add(new Parameter("p_price", price));
					parameters.Add(new Parameter("p_tenure", tenure));

					// Both date arguments go to the procedure as given, with no check that duedate
					// falls after invoiceDate.
					ActionResponse detailsRes = await _repository.ExecuteProcedureAsync(request, proc, parameters);
					response = detailsRes;
					if (transaction.StartedLocal)
						await request.CommitTransactionAsync();

					// Callers get this fixed message with null data whenever no exception occurs.
					response = ActionResponse.CreateSuccessResponse("Invoice Data Updated Successfully", null);


				}
				catch (Exception ex)
				{
					if (transaction.StartedLocal)
						await request.RollbackTransactionAsync();

					// Failures from the procedure or the commit end here and become an error
					// response, so the caller must check the response instead of catching
					// exceptions.
					response = ActionResponse.CreateErrorResponse(GetErrorCode(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message.ToString()), ex.Message.ToString());
				}
			}
			return response;
		}

	}
}

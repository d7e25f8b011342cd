/*
 * Applies manually entered leave balances to employees' leave records and logs each change. When
 * the request holds a "ManualBalance" JSON array, each entry with a nonzero new balance overwrites
 * the first matching leave row's available and balance values. Only if that save succeeds is a
 * balance log row inserted with the old and new values. When the request holds "remoteid", only a
 * log row is written, built from the posted user, leave type and available leaves. Both branches
 * can run for one request, and the response echoes the request object with a primary key value.
 */
using Galmelio.HRMS.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using System.Threading.Tasks;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using System.Collections.Generic;
using System;
using System.Dynamic;
using Unibase.Core.Helpers;
using Galmelio.HRMS.Leaves.Requests;

namespace Galmelio.HRMS.Providers.ActionProviders
{
	public class EmployeeManualBalanceActionProvider : BaseFormActionProvider,IFormActionProvider
    {
		public string ControllerClass => this.GetType().AssemblyQualifiedName;

		public string FormActionName => "Manual Balance";

		public string Description => "Employee Manual Balance Update";
		public UniqueKey UniqueId => Resources.Actions.ManualBalance;
		public List<UniqueKey> AppliedApps => new List<UniqueKey>();
		public int ActionType => 2;

		public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
		{
			
			var idValue = providerObject.IdValue;
			var requestObject = providerObject.RequestObject;
			var docParameter = providerObject.DocParametersList;
			long pkValue = providerObject.DefaultPKValue;

			var leaveManager = DependencyConfig.Resolve<ILeaveManager>();
			// The request object must be a dictionary holding "DocParameters" and "RequestObj"; a
			// missing key throws, and a non-dictionary "RequestObj" leaves dictrequest null, which
			// fails at the ContainsKey check.
			var dict = (requestObject as IDictionary<string, dynamic>);
			var docParameters = (List<DocParameter>)dict["DocParameters"];
			var dictrequest = (dict["RequestObj"] as IDictionary<string, object>);
			
			var lrequest = SelectRequest.FromRequest(request);

			if (dictrequest.ContainsKey("ManualBalance"))
			{
				// Changing type to Object leaves the string as it is, so manbatch is simply the
				// value's text, parsed as a JSON list.
				var manbatch = Convert.ChangeType(dictrequest["ManualBalance"].ToString(), typeof(Object)).ToString();
				List<EmployeeManualBlance> employeeManualBlances = JsonHelper.DeserializeJson<List<EmployeeManualBlance>>(manbatch);

				foreach (EmployeeManualBlance employeeManualBlance in employeeManualBlances)
				{
					// Entries with a NewBalance of 0 are skipped, so this path never sets a
					// balance to zero.
					if(employeeManualBlance.NewBalance!=0)
					{
						var userleave = await leaveManager.GetEmployeeLeavesAsync(lrequest, employeeManualBlance.EmployeeId, employeeManualBlance.LeaveTypeId);
						// Employees with no leave row for the leave type are skipped without
						// error.
						if (userleave.Result.Count == 0)
						{
							continue;
						}
						var leaveId = Convert.ToInt64(userleave.Result[0]["userleaveid"].ToString());
						var userId = Convert.ToInt64(userleave.Result[0]["userid"].ToString());
						var leavetypeId = Convert.ToInt64(userleave.Result[0]["leavetypeid"].ToString());
						// The stored balance is read before the update so the log keeps the old
						// value; for example, 5 stored and NewBalance 8 logs existingbalance 5 and
						// newbalance 8.
						var avleaves = Convert.ToDecimal(userleave.Result[0]["availableleaves"].ToString());
						var obj = new Dictionary<string, object>();

                        obj.Add("availableleaves", employeeManualBlance.NewBalance);
						obj.Add("balanceleaves", employeeManualBlance.NewBalance);
						obj.Add("reason", employeeManualBlance.Reason);


						ActionResponse objParent = new ActionResponse();
						EntityOptions entityParent = new EntityOptions()
						{
							Id = leaveId,
							IsIdentity = true,
							IsNewEntity = false,
							TableName = "galmeliohrms_userleaves",
							PkColumn = "userleaveid",
							IsExcludeFromAudit = false,
						};
						

						// Updates the existing row found above by its id rather than inserting a
						// new one.
						var actionResultParent = await BaseManager._repository.SaveAsync(request, entityParent, obj);

						// A failed update writes no log row and does not stop the loop.
						if (actionResultParent.Status == ResponseStatus.Success)
						{
							var entityPortal = new EntityOptions();
							var dictPortal = new Dictionary<string, object>();
							entityPortal.Id = 0;
							entityPortal.IsNewEntity = true;
							dictPortal.Add("__IsNewEntity", true);
							dictPortal.Add("__Id", 0);
							entityPortal.IsIdentity = true;
							entityPortal.PkColumn = "leavebalancelogid ";
							entityPortal.TableName = "galmeliohrms_userleavebalancelog";
							dictPortal.Add("statusid", 1);
							dictPortal.Add("userid", userId);
							dictPortal.Add("leavetypeid", leavetypeId);
							dictPortal.Add("existingbalance", avleaves);
							dictPortal.Add("newbalance", employeeManualBlance.NewBalance);
							var actionResultChild = await BaseManager._repository.SaveAsync(request,entityPortal, dictPortal);
						}

						// pkValue ends as the leave row id of the last processed entry, or keeps
						// DefaultPKValue if none was processed.
						pkValue = leaveId;
					}
				}
			}

			if (dictrequest.ContainsKey("remoteid"))
			{

				// Despite its name, leaveId holds the posted leave type id and is passed as the
				// leave type to the lookup.
				var leaveId = Convert.ToInt64(dictrequest["leavetypeid"].ToString());
				var userId = Convert.ToInt64(dictrequest["userid"].ToString());
				var availableleaves = Convert.ToDecimal(dictrequest["availableleaves"].ToString());

				// Builds a fresh select request that copies only the caller's identity from
				// lrequest.
				var requestLeave = new SelectRequest(null) { Identity = lrequest.Identity };
				var userleave = await leaveManager.GetEmployeeLeavesAsync(requestLeave, userId, leaveId);
				// This branch writes only the log row and does not change the leave row; with no
				// matching row nothing is written.
				if (userleave.Result.Count > 0)
				{
					var avleaves = Convert.ToDecimal(userleave.Result[0]["availableleaves"].ToString());


					var entityPortal = new EntityOptions();
					var dictPortal = new Dictionary<string, object>();
					entityPortal.Id = 0;
					entityPortal.IsNewEntity = true;
					dictPortal.Add("__IsNewEntity", true);
					dictPortal.Add("__Id", 0);
					entityPortal.IsIdentity = true;
					entityPortal.PkColumn = "leavebalancelogid ";
					entityPortal.TableName = "galmeliohrms_userleavebalancelog";
					dictPortal.Add("statusid", 1);
					dictPortal.Add("userid", userId);
					dictPortal.Add("leavetypeid", leaveId);
					dictPortal.Add("existingbalance", avleaves);
					dictPortal.Add("newbalance", availableleaves);
					var actionResultPortal = await BaseManager._repository.SaveAsync(request,entityPortal, dictPortal);

				}

			}


			var newFeedObj = new FormActionResponse()
			{
				Obj = requestObject as ExpandoObject,
				PkValue = pkValue
			};



			return Unibase.Platform.Data.ActionResponse<FormActionResponse>.CreateSuccessResponse("success", newFeedObj);
		}
	}
}

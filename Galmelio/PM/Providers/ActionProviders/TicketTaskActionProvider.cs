/*
 * When the submitted form values include "taskid", sets that task's row in
 * unibasecommunications_tasks to the submitted "ticketid". It then returns the form values
 * unchanged as a success response. The overload taking a FormActionProviderObject unpacks its
 * fields and calls the main ExecuteAsync, so both entry points follow the same path.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.PM.Providers.ActionProviders
{
	internal class TicketTaskActionProvider : BaseFormActionProvider, IFormActionProvider
	{
		public string ControllerClass => "Galmelio.PM.Objects.Providers.ActionProviders.TicketTaskActionProvider";

		public string FormActionName => "TicketTask";

		public string Description => "TicketTask ActionProvider";

		public UniqueKey UniqueId => Resources.Actions.TicketTask;

		public int ActionType => 1;

		public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
			object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
		{
			SelectRequest sReq = SelectRequest.FromRequest(request);
			IDictionary<string, dynamic> varsList = obj;
			await Task.Delay(0);

			if (varsList.ContainsKey("taskid"))
            {
				// Both values go through ToString and then Int64, so a value like "42" becomes
				// 42L. Text that is not a number throws FormatException. A missing "ticketid" key
				// throws KeyNotFoundException.
				dynamic __intaskid = Convert.ChangeType(varsList["taskid"].ToString(), Type.GetType("System.Int64"));
				dynamic __inticketid = Convert.ChangeType(varsList["ticketid"].ToString(), Type.GetType("System.Int64"));

				// The update is scoped by taskid, so only rows with that id get the new ticketid.
				dynamic __ = await _repository.ExecuteAsync(request, new Update("unibasecommunications_tasks").Value("ticketid", __inticketid).Where(Exp.Eq("taskid", __intaskid)));
            }

			var outData = new FormActionResponse();
			outData.Obj = varsList as ExpandoObject;
			// The response carries the caller's defaultPKValue, not the task id.
			outData.PkValue = defaultPKValue;
			return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", outData);
		}
		public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
			FormActionProviderObject providerObject)
		{
			return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
		}

		public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Resources.Actions.Tasks };
	}
}

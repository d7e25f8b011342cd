/*
 * Runs as a form pre-action that records which case is active in a hall. The public ExecuteAsync
 * unpacks the provider object and passes it to the private overload. That overload reads caseid
 * and hallid from the submitted record and writes activecaseid on the galmeliosm_hall row. It then
 * returns the record with the default key as a success response.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Providers;
using Galmelio.CRM;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Managers;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Unibase.Platform;
using Microsoft.Extensions.DependencyInjection;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Common.Enums;

namespace Galmelio.CRM.Contacts.ActionProviders
{
	public class SessionCasesPreActionProvider : BaseFormActionProvider, IFormActionProvider
	{
		public string ControllerClass
		{
			get
			{
				return this.GetType().AssemblyQualifiedName;
			}
		}

		public string FormActionName
		{
			get
			{
				return "SessionCases";
			}
		}

		public string Description
		{
			get
			{
				return "SessionCases";
			}
		}

		public UniqueKey UniqueId
		{
			get
			{
				return Actions.SessionCases;
			}
		}

		public int ActionType
		{
			get
			{
				// Pre Action 1
				return 1;
			}
		}


		private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
		{
			IDictionary<string, object> dictObj = obj as ExpandoObject;
			SelectRequest srequest = SelectRequest.FromRequest(request);

			// Both keys must be present and non-null. A missing key throws from the dictionary
			// indexer, a null value throws on ToString, and a non-numeric string makes the
			// Convert.ToInt64 calls below throw.
			var __caseId = dictObj["caseid"].ToString();
			var __hallId = dictObj["hallid"].ToString();

			var _hallId = Convert.ToInt64(__hallId);
			var _caseId = Convert.ToInt64(__caseId);


			// Clears the hall's active case first, so a caseid of 0 leaves the hall with no active
			// case.
			if (_hallId != 0)
			{
				var _updateQ = new Update("galmeliosm_hall").Value("activecaseid", 0).Where(Exp.Eq("hallid", Convert.ToInt64(_hallId)));
				var userResult = await BaseManager._repository.ExecuteAsync(request, entity: _updateQ);
			}


			if (_caseId != 0)
			{
				Update _updateQ;
				// Example: hallid 5 and caseid 12 first clear hall 5 to 0, then set its
				// activecaseid to 12.
				_updateQ = new Update("galmeliosm_hall").Value("activecaseid", _caseId).Where(Exp.Eq("hallid", Convert.ToInt64(_hallId)));
				var userResult = await BaseManager._repository.ExecuteAsync(request, entity: _updateQ);
			}
			FormActionResponse Returnresponse = new FormActionResponse();
			// The submitted record goes back unchanged, with the provider's default key as
			// PkValue.
			Returnresponse.Obj = dictObj as ExpandoObject;
			Returnresponse.PkValue = defaultPKValue;
			return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
		}

		public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
		{
			return await this.ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
		}

		public List<UniqueKey> AppliedApps
		{
			get
			{
				return new List<UniqueKey> { Actions.Employees };
			}
		}
	}
}

/*
 * Fills a form's tag control with the available lobs before the form is shown. ExecuteAsync builds
 * a select request from the incoming action request and loads lobs through the resolved
 * ILobManager. When there are lobs, it writes them as a JSON array into the request object's
 * "TagControl" entry. It then returns that object as a success response.
 */
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Dependency;

namespace Galmelio.CRM.Contacts.ActionProviders
{
	public class LobsAssigntoPreActionProvider : BaseFormActionProvider, IFormActionProvider
	{
		public string ControllerClass => GetType().AssemblyQualifiedName;
		public string FormActionName => "LobsAssignto";
		public string Description => "LobsAssignto FormAction";
		public UniqueKey UniqueId => Actions.LobsAssignto;
		public int ActionType => (int)FormActionType.Execute;
		public List<UniqueKey> AppliedApps => new List<UniqueKey>();

		public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
		{
			return null;
		}

		public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
		{
			object IdValue = providerObject.IdValue;
			ExpandoObject obj = providerObject.RequestObject;
			List<DocParameter> docParametersList = providerObject.DocParametersList;
			long defaultPKValue = providerObject.DefaultPKValue;
			// ExpandoObject implements IDictionary<string, object>, so writes through dictObj
			// change the same object returned below.
			var dictObj = (IDictionary<string, object>)obj;
			string LobJson = string.Empty;

			SelectRequest srequest = SelectRequest.FromRequest(request);
			var LobManager = DependencyConfig.Resolve<ILobManager>();
			var Lobinfo =await LobManager.GetLobsAsync(srequest);
			// With no lobs, TagControl is left as it came in rather than set to an empty array.
			if (Lobinfo.Result.Count > 0)
			{
				// Each lob becomes {"val":0,"key":<TagGroupId>,"msg":[]}, because the empty char
				// array serializes as an empty JSON array.
				var dict = Lobinfo.Result.Select(s => new { val = 0, key = s.TagGroupId, msg = new char[] { } }).ToArray();
				LobJson = JsonSerializer.Serialize(dict);
				dictObj["TagControl"] = LobJson;
			}



			// PkValue passes the incoming default key through unchanged.
			FormActionResponse Returnresponse = new FormActionResponse
			{
				Obj = dictObj as ExpandoObject,
				PkValue = defaultPKValue
			};

			return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
		}


	}
}

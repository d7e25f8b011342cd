/*
 * Saves the member list of a project team as a save-type form action. The main ExecuteAsync takes
 * the project-team doc parameter from the request object and uses its __Id to tell a new team from
 * an existing one. It then rebuilds the team's members through ITaskManager: existing members are
 * deleted first, then each pipe-separated id in "memberids" is saved as a TeamMember. The overload
 * taking a FormActionProviderObject unpacks it and forwards to the main method.
 */
using Galmelio.PM.Managers;
using Galmelio.PM.Requests;
using System;
using System.Collections.Generic;
using Unibase.Dependency;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.PM.Providers.ActionProviders
{
	internal class ProjectTeamActionProvider : BaseFormActionProvider, IFormActionProvider
	{
		public string ControllerClass => $"Galmelio.PM.Objects.Providers.ActionProviders.{nameof(ProjectTeamActionProvider)}";

		public string FormActionName => "Project Team";

		public string Description => "ProjectTeam ActionProvider";

		public UniqueKey UniqueId => Resources.Actions.ProjectTeam;

		public int ActionType => (int)Unibase.Platform.Forms.Providers.FormActionTypes.SaveAction;

		public async Task<ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue,
			ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
		{
			var selectRequest = SelectRequest.FromRequest(request);
			IDictionary<string, dynamic> jsonObj = obj;
			List<DocParameter> docParameters = jsonObj["DocParameters"];
			// The list searched comes from the object's "DocParameters" entry, not from
			// docParametersList, and the doc type is matched case-insensitively by lowering it.
			var docParameter = docParameters.Find(x => x.DocType.ToLower() == "galmeliopm_projectteams");
			IDictionary<string, object> docParameterObj = docParameter.Parameters;

			var primaryKeyColumn = "";
			dynamic primaryKeyValue = 0;
			bool isNew = false;
			var __Id = Convert.ChangeType(docParameterObj["__Id"], Type.GetType(docParameter.Pk_DatatypeUniqueKey));
			primaryKeyColumn = docParameter.PrimaryKeyColumn;

			// An __Id of 0 marks a new team: "0" gives a new record, while "17" gives an existing
			// team keyed 17.
			if (Convert.ToInt64(__Id) == 0)
			{
				isNew = true;
				// For a new team the key is read from the "projectteamid" parameter and converted
				// to the type named by Pk_DatatypeUniqueKey.
				primaryKeyValue = Convert.ChangeType(((IDictionary<string, object>)docParameter.Parameters)["projectteamid"].ToString(), Type.GetType(docParameter.Pk_DatatypeUniqueKey));
			}
			else
			{
				isNew = false;
				primaryKeyValue = Convert.ToInt64(__Id);
			}

			long projectTeamId = 0;
			var taskManager = DependencyConfig.Resolve<ITaskManager>();

			// Split never returns an empty array, so this check is always true; an empty
			// "memberids" yields one empty entry, which is skipped below.
			var teamMemberRequestIdsArray = docParameterObj["memberids"].ToString().ToLower().Split('|');
			if (teamMemberRequestIdsArray.Length > 0)
			{
				if (!Convert.ToBoolean(isNew))
				{
					// Deleting before re-adding makes the stored members match memberids exactly,
					// so ids dropped from the list are removed.
					await taskManager.DeleteTeamMembersAsync(request, primaryKeyValue);
				}
				// For "12|7|" the entries are "12", "7" and "", so two members are saved.
				foreach (var item in teamMemberRequestIdsArray)
				{
					if (string.IsNullOrWhiteSpace(item))
					{
						continue;
					}
					var add = new TeamMember()
					{
						ProjectTeamId = primaryKeyValue,
						TeamMemberId = projectTeamId,
						MemberId = Convert.ToInt64(item),
					};
					// Saves are awaited one at a time, in list order.
					await taskManager.SaveTeamMemberAsync(request, add);
				}
			}
			var returnObj = new FormActionResponse();
			returnObj.Obj = jsonObj as ExpandoObject;
			// The reported key is defaultPKValue as passed in, not primaryKeyValue.
			returnObj.PkValue = defaultPKValue;
			return ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>.CreateSuccessResponse("Success", returnObj);
		}
		public async Task<ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
		{
			return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
		}
		public List<UniqueKey> AppliedApps =>
			new List<UniqueKey>() { Resources.Actions.ProjectTeam };
	}
}

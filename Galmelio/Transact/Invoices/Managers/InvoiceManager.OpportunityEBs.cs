/*
 * Handles opportunity EB records for invoices and orders: saving, deleting and reading them by id
 * or order, listing EB contacts from the CRM organization and contact tables, and deciding whether
 * the sales pipeline is enabled for an invoice. Saves go through the repository and then reread
 * the stored row through GetOpportunityEBByIdAsync, so callers get the view shape rather than the
 * entity. GetContactEbsAsync narrows the caller's filter and passes it to GetEBsAsync, which adds
 * the app, stage-status and join conditions before running raw SQL. Several methods add conditions
 * to the filter of the request they receive, so that request keeps them afterwards.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Opportunities.Infos;
using Galmelio.Transact.Orders.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Invoices.Managers
{
	internal partial class InvoiceManager : BaseManager, IInvoiceManager
	{
		public async Task<ActionResponse> SaveOpportunityEBAsync(ActionRequest request, Opportunities.Requests.OpportunityEB OppEBRequest)
		{
			SelectRequest srequest = SelectRequest.FromRequest(request); ;
			bool isNew = false;
			OpportunityEBEntity entity = null;
			// An EBId of zero means create; a nonzero id the repository cannot find also falls
			// through to a new entity, and the requested id is not carried over.
			if (OppEBRequest.EBId != 0)
				entity = await _repository.GetAsync<OpportunityEBEntity>(srequest, OppEBRequest.EBId);

			if (entity == null)
			{
				entity = new OpportunityEBEntity();
				entity.__IsNewEntity = true;
			}
			else
			{
				// The flag and __Id mark the loaded entity as the existing row to be saved under
				// the requested id.
				entity.__IsNewEntity = false;
				entity.__Id = OppEBRequest.EBId;
			}
			// The installed app id comes from the linked invoice; with InvoiceId 0 it stays 0 and
			// InstalledAppid is saved as 0.
			long SaleInstalledAppId = 0;
			if (OppEBRequest.InvoiceId != 0)
			{
				var SalesreturnInvoiceInfo = await GetInvoiceAsync(srequest, OppEBRequest.InvoiceId);
				SaleInstalledAppId = SalesreturnInvoiceInfo.Result.InstalledAppId;
			}
			entity.EBContactId = OppEBRequest.EBContactId;
			entity.Volume = OppEBRequest.Volume;
			entity.ItemId = OppEBRequest.ItemId;
			entity.OrderId = OppEBRequest.OrderId;
			entity.InvoiceId = OppEBRequest.InvoiceId;
			entity.FillType = OppEBRequest.FillType;
			entity.Notes = OppEBRequest.Notes;
			entity.InstalledAppid = SaleInstalledAppId;			

			var result = await _repository.SaveAsync(request, entity);

			if (result.Status == ResponseStatus.Success)
			{
				entity = result.Result;
				// Rereads through the view query so the response carries an OpportunityEB, not the
				// entity; this also adds the id condition to srequest's filter.
				var Ebinfo = await GetOpportunityEBByIdAsync(srequest, entity.__Id);

				if(OppEBRequest.OrderId != 0 && OppEBRequest.InvoiceId == 0 && OppEBRequest.IsDefault == true)
				{
					IOrderManager ordermanager = DependencyConfig.Resolve<IOrderManager>();
					var orderinfo = await ordermanager.GetOrderAsync(srequest, OppEBRequest.OrderId);
				}

				return ActionResponse.CreateSuccessResponse($"EB Saved Successfuly", Ebinfo.Result);
			}
			else
			{
				// The repository's code is passed on so callers can tell why the save failed.
				return ActionResponse.CreateErrorResponse(result.Code, "EB Save Failed");
			}
		}

		public async Task<ActionResponse> DeleteEBAsync(ActionRequest aRequest, long Ebid)
		{
			IOrderManager ordermanager = DependencyConfig.Resolve<IOrderManager>();
			SelectRequest sRequest = SelectRequest.FromRequest(aRequest);
			// An id of 0 skips the delete and still reports success.
			if (Ebid != 0)
			{
				var res = await _repository.DeleteAsync<OpportunityEBEntity>(aRequest, Ebid);
				// Only Fail counts as an error; any other status falls through to the success
				// response.
				if (res.Status == ResponseStatus.Fail)
				{
					return ActionResponse.CreateErrorResponse("1", "EB deletion Failed.");
				}
			}

			return ActionResponse.CreateSuccessResponse("EB removed successfully.", null);
		}

		public async Task<SelectResponse<OpportunityEB>> GetOpportunityEBByIdAsync(SelectRequest request, long Id)
		{
			// Adds the EBId condition to whatever filter the request already holds and writes it
			// back, so the caller's request keeps the narrowed filter.
			Exp exp = request.Filter();
			exp &= Exp.Eq(OpportunityEB.Property.EBId.ToString(), Id);
			request.Filter(exp);
			return await base.GetSingleAsync<OpportunityEB>(request);
		}

		public async Task<SelectResponse<List<OpportunityEB>>> GetEBsAsync(SelectRequest srequest)
		{
			// The copy is used for the app lookup and the query, while the filter conditions are
			// read from srequest, including any added by GetContactEbsAsync.
			SelectRequest request = SelectRequest.FromRequest(srequest);
			var appUniqueName = "Galmelio_Platform_Crm_EBs_App_EBs";
			IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
			var InstalledAppInfo = await appManager.GetInstalledAppAsync(request, appUniqueName);
			if (InstalledAppInfo != null && InstalledAppInfo.Result != null)
			{
				Exp exp = srequest.Filter();
				exp &= Exp.Eq("galmeliocrm_organizations.installedappid", InstalledAppInfo.Result.InstalledAppId);
				// Rows whose stage status has reference status 4 are left out.
				exp &= !Exp.Eq("unibase_stagestatus.refstatusid", 4);
				// Organizations are matched to contacts on organizationid equal to contactid, so
				// an organization is listed only when a contact shares its id.
				Exp onexpression = Exp.EqColumns("galmeliocrm_organizations.organizationid", "galmeliocrm_contacts.contactid");
				Select select = new Select("galmeliocrm_organizations")
										.Columns("galmeliocrm_organizations.organizationid", "galmeliocrm_contacts.contactname")
										.InnerJoin("galmeliocrm_contacts", onexpression)
										.InnerJoin("unibase_stages", Exp.EqColumns("galmeliocrm_organizations.stageid", "unibase_stages.stageid"))
										.InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stages.stagestatusid", "unibase_stagestatus.stagestatusid"))
										.Where(exp);

				var dt = await GetDataTableAsync(request, select, select.GetParameters(SqlDialect.Default()));

				if (dt != null)
				{
					if (dt.Rows.Count > 0)
					{
						var info = new List<OpportunityEB>();
						for (int i = 0; i < dt.Rows.Count; i++)
						{
							var dr = dt.Rows[i];
							var eB = new OpportunityEB();
							// Column 0 is the organization id and column 1 the contact name, in
							// the order given to Columns.
							eB.OrganizationId = Convert.ToInt64(dr[0].ToString());
							eB.ContactName = dr[1].ToString();

							info.Add(eB);
						}

						return new SelectResponse<List<OpportunityEB>> { Result = info };
					}
					else
					{
						// An empty table and a null table give the same error.
						return SelectResponse<List<OpportunityEB>>.CreateErrorResponse("1", "Ebs does not exist");
					}
				}
				else
				{
					return SelectResponse<List<OpportunityEB>>.CreateErrorResponse("1", "Ebs does not exist");
				}
			}
			else
			{
				return SelectResponse<List<OpportunityEB>>.CreateErrorResponse("1", "App doesn't exists with the given Unique key");
			}
		}

		[SelectMethodAttribute(ApiName = "getcontactebs", AppName = "crm", Description = "getcontactebs", UniqueName = "unibase_crm_getcontactebs", MethodName = "getcontactebs", ModuleName = "contacts", PackageName = "galmelio", ParamName1 = "term", ParamName2 = "authtoken")]
		public async Task<SelectResponse<List<Option>>> GetContactEbsAsync(SelectRequest srequest, string term, string authtoken)
		{
			var exp = srequest.Filter();
			// The text undefined is treated like no term, so no Like condition is added.
			if (!string.IsNullOrEmpty(term) && term != "undefined")
			{
				exp &= Exp.Like("galmeliocrm_contacts.ContactName", term);
			}
			// Only organizations with status 1 are listed.
			exp &= Exp.Eq("galmeliocrm_organizations.statusid", 1);
			srequest.Filter(exp);
			var list = await GetEBsAsync(srequest);
			List<Option> options = new List<Option>();
			if (list.Result != null && list.Result.Count > 0)
			{
				options = list.Result.Select(obj => new Option(obj.ContactName, obj.ContactName, obj.OrganizationId.ToString())).ToList();
				// An NA option with value -1 is appended after the matches, so 3 matches give 4
				// options and TotalRecords 4.
				options.Add(new Option("NA", "NA", "-1"));
			}
			else
			{
				// Any error from GetEBsAsync, including a missing app, becomes this single
				// placeholder with value 0; the error itself is not passed on.
				options.Add(new Option("No item found", "No item found", "0"));
			}
			SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>> { Result = options, TotalRecords = options.Count };
			return responseResult;
		}

		public async Task<SelectResponse<List<OpportunityEB>>> GetOpportunityEBsByOrderIdAsync(SelectRequest srequest, long OrderId)
		{
			Exp filter = srequest.Filter();
			// The order condition is added to the caller's filter, which keeps it afterwards.
			filter &= Exp.Eq(OpportunityEB.Property.OrderId.ToString(), OrderId);
			srequest.Filter(filter);
			return await base.GetListAsync<OpportunityEB>(srequest);
		}
		[SelectMethodAttribute(ApiName = "checkisenablesalespipeline", ParamName1 = "invoicetype", ParamName2 = "lobid", ParamName3 = "organizationid", AppName = "transact", Description = "CheckIsEnableSalesPipeline", UniqueName = "galmelio_transact_invoices_CheckIsEnableSalesPipeline", MethodName = "CheckIsEnableSalesPipeline", ModuleName = "invoice", PackageName = "galmelio")]
		public async Task<SelectResponse<bool>> CheckIsEnableSalesPipelineAsync(SelectRequest srequest, Enums.InvoiceType InvoiceType, long LobId, long OrganizationId)
		{
			bool IsEnableSalesPipeline = false;
			ILobManager lobManager = DependencyConfig.Resolve<ILobManager>();
			IOrganizationManager orgManager = DependencyConfig.Resolve<IOrganizationManager>();
			SyncSetting syncsettingInfo = new SyncSetting();
			// The sync-setting query is filtered on a fixed source name, and the parameter list
			// supplies that same value.
			var s = syncsettingInfo.GetQuery().Where("sourcename", "Mobil_L360");
			var parameters = new List<Parameter> { new Parameter("sourcename", "Mobil_L360") };
			var dt = await GetDataTableAsync(srequest, s, parameters);
			// The pipeline is considered only when such a sync setting exists and the invoice is a
			// service invoice; otherwise the result stays false.
			if (dt.Rows.Count != 0 && InvoiceType == Enums.InvoiceType.ServiceInvoice)
			{
				var lobinfo = await lobManager.GetLobAsync(srequest, LobId);
				var  isILContact = await orgManager.IsCustomerisIndustrialAsync(srequest, OrganizationId);
				// Requires the LOB name to equal a fixed name exactly, case included, and the
				// organization to be industrial; & evaluates both sides, which are already
				// awaited.
				if(lobinfo.Result.LobName == "MOBIL" & isILContact)	IsEnableSalesPipeline = true;
			}
						
			// TotalRecords is always 1 for the single flag.
			SelectResponse<bool> responseResult = new SelectResponse<bool> { Result = IsEnableSalesPipeline, TotalRecords = 1 };
			return responseResult;
		}
	}
}

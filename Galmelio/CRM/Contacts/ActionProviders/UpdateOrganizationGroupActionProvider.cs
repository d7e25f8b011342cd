/*
 * Assigns an organization to an organization group and stage, and gives its contact row a global
 * code if it lacks one. The private ExecuteAsync reads four required fields from the form object.
 * It loads the organization and, when GlobalCIN is empty, draws a code from the group's contact
 * series settings and writes it to galmeliocrm_contacts. It then updates the organization's group
 * and stage and the contact's app id and CIN. The shown code opens no transaction, so an earlier
 * write stays in place if a later step throws.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;

namespace Galmelio.CRM.Contacts.ActionProviders;

/// <summary>
/// Registered for the Customers app with action type 1; callers go through the public ExecuteAsync,
/// which forwards to the private overload.
/// </summary>
public class UpdateOrganizationGroupActionProvider : BaseFormActionProvider, IFormActionProvider
{
    #region Properties

    public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.Customers };

    public string ControllerClass => GetType().AssemblyQualifiedName;

    public string FormActionName => "Update Organization Group";

    public string Description => "Update Organization Group";

    public UniqueKey UniqueId => Actions.UpdateOrganizationGroup;

    public int ActionType => 1;

    #endregion Properties

    #region Constructors

    #endregion Constructors

    #region Private Methods

    /// <summary>
    /// The target organization comes from the organizationid field of obj, not from IdValue or
    /// defaultPKValue.
    /// </summary>
    private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue,
                                        ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
    {
        IDictionary<string, object> dictObj = obj;
        SelectRequest srequest = SelectRequest.FromRequest(request);
        IAppManager appManager = DependencyConfig.Resolve<IAppManager>();

        long organizationgroupid = 0;
        long organizationid = 0;
        long NewStageId = 0;
        string CIN = "";
        // Fields are checked in order: organizationgroupid, organizationid, stageid, cin, and the
        // first missing key returns error "1" before anything is written. A key that is present
        // but null or non-numeric becomes an empty or invalid string, so Convert.ToInt64 throws
        // instead of returning an error response.
        if (dictObj.ContainsKey("organizationgroupid")) { organizationgroupid = Convert.ToInt64(Convert.ToString(dictObj["organizationgroupid"])); }
        else { return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "OrganizationGroupId not found"); }
        if (dictObj.ContainsKey("organizationid")) { organizationid = Convert.ToInt64(Convert.ToString(dictObj["organizationid"])); }
        else { return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "OrganizationId not found"); }
        if (dictObj.ContainsKey("stageid")) { NewStageId = Convert.ToInt64(Convert.ToString(dictObj["stageid"])); }
        else { return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "NewStageId not found"); }
        if (dictObj.ContainsKey("cin")) { CIN = Convert.ToString(dictObj["cin"]); }
        else { return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "CIN not found");}

        IOrganizationManager organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
        // Only a null Result is treated as a missing organization; the Status of this response is
        // not checked.
        var organizationInfo = await organizationManager.GetOrganizationAsync(srequest, organizationid);
        if (organizationInfo.Result == null)
        {
            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Organization not found");
        }

        // The global code is assigned only once; an organization that already has GlobalCIN skips
        // the whole series branch.
        if (string.IsNullOrEmpty(organizationInfo.Result.GlobalCIN))
        {
            //Update Global Code
            Select seriessql = new Select("galmeliocrm_contactseriessettings").AllColumns().Where("appinstalledappid", organizationgroupid).OrderBy("createddate", false);
            var seriespara = new List<Parameter>();
            seriespara.Add(new Parameter("appinstalledappid", organizationgroupid));

            var datatable = await _dbContext.GetTableAsync(GetConnectionAsync(request), seriessql.ToString(), InstructionType.Sql, seriespara);
            // Returning here leaves both tables untouched, because no write has happened yet.
            if (datatable.Rows.Count == 0)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Series Not Configured ");
            }

            var groupglobalseriesid = datatable.Rows[0]["contactglobalseriesid"];
            string GlobalCode = "";

            // A contactglobalseriesid of 0 means no global series, so code generation is skipped
            // and the method goes on to the group and stage updates.
            if (Convert.ToInt64(groupglobalseriesid) != 0)
            {
                ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                GenerateSeries globalsettingseriesrequest = new GenerateSeries
                {
                    SeriesId = Convert.ToInt64(groupglobalseriesid),                   
                    TransactionDate = DateTime.Now,
                    TableName = "galmeliocrm_contacts",
                    SeriesColumnName ="globalcin"                    
                };
                // The series is asked to produce a code for the globalcin column of
                // galmeliocrm_contacts, which is the column written next.
                var globalSeriesCode = await seriesManager.GenerateSeriesCodeAsync(request, globalsettingseriesrequest);
                // A generation failure returns the series manager's message before any row is
                // changed.
                if (globalSeriesCode.Status == ResponseStatus.Error)
                {                    
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", globalSeriesCode.Message);
                }
                GlobalCode = globalSeriesCode.Result.SeriesCode;
                // The contact row is matched by contactid equal to organizationid, so an
                // organization and its contact share one key.
                var globalcinupdate = new Update("galmeliocrm_contacts")
                        .Value("globalcin", GlobalCode).Value("cin", CIN)
                        .Value("installedappid", organizationgroupid)
                        .Value("lastupdateddate", DateTime.UtcNow)
                        .Value("lastupdatedby", request.Identity.UserId)
                        .Where(Exp.Eq("contactid", organizationid));
                await _repository.ExecuteAsync(request, globalcinupdate);

            }
        }


        // installedappid and organizationgroupid both receive the group id.
        var update = new Update("galmeliocrm_organizations")
                           .Value("installedappid", organizationgroupid).Value("organizationgroupid", organizationgroupid)
                           .Value("stageid", NewStageId)
                           .Value("lastupdateddate", DateTime.UtcNow)
                           .Value("lastupdatedby", request.Identity.UserId)
                           .Where(Exp.Eq("organizationid", organizationid));
        await _repository.ExecuteAsync(request, update);


        // This also runs when the global-code update already set cin and installedappid, and it
        // covers organizations whose GlobalCIN was already filled.
        update = new Update("galmeliocrm_contacts")
                           .Value("installedappid", organizationgroupid).Value("cin", CIN).Where(Exp.Eq("contactid", organizationid));
        await _repository.ExecuteAsync(request, update);

        IDocTypeManager docTypeManager = DependencyConfig.Resolve<IDocTypeManager>();
        List<string> usercolumns = new List<string>();
        var doctypeinfos = await docTypeManager.GetDocTypeByTableAsync(srequest, "galmeliocrm_groupchangelogs");
        // When no doc type maps to galmeliocrm_groupchangelogs, id 0 is passed instead of
        // dereferencing a null Result.
        var docpropertiesinfo = await docTypeManager.GetDocPropertyByDocTypeIdAsync(srequest, doctypeinfos.Result == null ? 0 : doctypeinfos.Result.DocTypeId);

        // Collects the names of the change-log properties flagged IsContact.
        foreach (var docprop in docpropertiesinfo.Result)
        {
            if (docprop.IsContact)
            {
                usercolumns.Add(docprop.DocPropertyName);
            }
        }      

        FormActionResponse Returnresponse = new FormActionResponse();
        Returnresponse.Obj = null;
        // The response carries no object, only the organization id as its key.
        Returnresponse.PkValue = organizationid;


        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
    }

    #endregion Private Methods

    #region Public Methods

    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
    }

    #endregion Public Methods
}

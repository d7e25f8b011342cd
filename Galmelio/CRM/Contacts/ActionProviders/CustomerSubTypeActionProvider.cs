/*
 * Saves customer qualification matrix rows for a record; the rows arrive as a JSON list in
 * RequestObj's CustomerSubType entry, and each one is saved through the contact manager with the
 * leads app's installed app id stamped on it. The matrix doc parameter supplies the record's key
 * and matrix id; when that key is 0, any existing entries for the matrix id are deleted first, so
 * the list replaces them. The public ExecuteAsync only unpacks the provider object into the
 * private overload, and the response returns the incoming object with the default primary key.
 */
namespace Galmelio.CRM.Contacts.ActionProviders;


using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using global::Galmelio.CRM.Providers;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using global::Galmelio.CRM.Contacts.Infos;
using global::Galmelio.CRM.Contacts.Managers;
using global::Galmelio.CRM.Contacts.Requests;
using System.Dynamic;
using System.Xml;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Keys;
using System.Net.Mail;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Apps.Infos;


public class CustomerSubTypeActionProvider : BaseFormActionProvider, IFormActionProvider
{
	public string ControllerClass => this.GetType().AssemblyQualifiedName;
	public string FormActionName => "Customer SubType";
	public string Description => "Save Customer SubType Details";
	public UniqueKey UniqueId => Actions.CustomerSubTypes;
	public int ActionType => 2;

	async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
	{
		var dictObj = obj as IDictionary<string, object>;
		// Expects a "galmeliocrm_customerqualificationmatrix" doc parameter; if none is found,
		// reading its Parameters throws.
		List<DocParameter> docParameters = (List<DocParameter>)dictObj["DocParameters"];
		// DocType is lowercased before the comparison, so the match ignores case; the first
		// matching parameter is used.
		var customerqlymatrixInfo = docParameters.Find(x => x.DocType.ToLower() == "galmeliocrm_customerqualificationmatrix");
		IDictionary<string, object> parameters = customerqlymatrixInfo.Parameters;
    var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
    string CustomerQualificationMatrixId = parameters["customerqualificationmatrixid"].ToString();
		IContactManager _contactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
		var srequest = SelectRequest.FromRequest(request);
		IAppManager appmanager = DependencyConfig.Resolve<IAppManager>();
		// Every saved row records the InstalledAppId of the app found here under the leads app
		// key.
		var LeadInstalledApp = await appmanager.GetInstalledAppAsync(srequest, "Galmelio_Platform_Crm_Leads_App_Leads");
		long installedappid = LeadInstalledApp.Result.InstalledAppId;
		long customerqualifificationid = 0;

		// The __Id value is converted to the type named by Pk_DatatypeUniqueKey and then read as a
		// long, so a value of 0 marks a record that is not yet saved.
		object pkValue = Convert.ChangeType(parameters["__Id"], Type.GetType(customerqlymatrixInfo.Pk_DatatypeUniqueKey));
		bool IsNewEntity;

		if (Convert.ToInt64(pkValue) == 0)
		{
			IsNewEntity = true;
      
      // Existing rows for this matrix id are deleted only when the lookup returns at least one; a
      // count of 0 skips the delete.
      var customerqualification = await _contactManager.GetCustomerQualificationMatrixAsync(srequest, Convert.ToInt64(CustomerQualificationMatrixId));

      if(customerqualification.Result.Count>0)
      {
        var customermatrixinfo = await _contactManager.DeleteCustomerQualificationMatrixAsync(request, Convert.ToInt64(CustomerQualificationMatrixId));
      }
		}
    else
    {
      IsNewEntity = false;
    }

		// New entities save with id 0 so each row gets a fresh key; otherwise the first row reuses the
		// existing key and the rest get fresh keys.
		if (Convert.ToBoolean(IsNewEntity))
		{
			customerqualifificationid = 0;
		}
		else
		{
			customerqualifificationid = Convert.ToInt64(pkValue);
		}
		// Without a CustomerSubType entry nothing is saved, yet the action still returns success.
		if(requestObj.ContainsKey("CustomerSubType"))
		{
		 string CustomerSubType = requestObj["CustomerSubType"].ToString();
 		 // The entry must be a JSON array; each element contributes only its subtype, type, lead
 		 // and description values, and the key and app id are set here.
 		 List<CustomerQualificationMatrix> CustomerSubTypeReq = JsonHelper.DeserializeJson<List<CustomerQualificationMatrix>>(CustomerSubType);

      foreach(var CustomerQlyMatrix in CustomerSubTypeReq)
			{
        var requestCustomerQualificationMatrix = new CustomerQualificationMatrix() { 
                                                   CustomerQualificationMatrixId = customerqualifificationid ,
                                                   CustomerSubTypeId = CustomerQlyMatrix.CustomerSubTypeId,
                                                   CustomerTypeId = CustomerQlyMatrix.CustomerTypeId,
                                                   LeadId = CustomerQlyMatrix.LeadId,
                                                   Description=CustomerQlyMatrix.Description,
                                                   InstalledappId=Convert.ToInt64(installedappid)
        };
        await _contactManager.SaveCustomerQualificationAsync(request, requestCustomerQualificationMatrix);
        // For an existing record with key 42 and three rows, the first row saves with 42 and the
        // next two with 0.
        customerqualifificationid = 0;
			}
		
		}
		// The response carries the incoming object and the default primary key rather than any
		// saved matrix id.
		FormActionResponse Returnresponse = new FormActionResponse();
		Returnresponse.Obj = dictObj as ExpandoObject;
		Returnresponse.PkValue = defaultPKValue;
		return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);

	}

	/// <summary>
	/// Passes the provider object's id, request object, doc parameter list and default key to the
	/// private overload and returns its result unchanged.
	/// </summary>
	public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
  => await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);

	public List<UniqueKey> AppliedApps => new List<UniqueKey>() { };
}

/*
 * Runs as a form post action that reads the currency, organization and contact ids from the
 * submitted RequestObj. When the organization type is 1, it moves the currency onto the
 * organization's row in galmeliocrm_contacts and zeroes it on the contact's row. When a currency
 * is given, it then looks up the currency name in unibase_currency, finds a tag with that name
 * through the tag manager, and links that tag to the organization id. The submitted object comes
 * back with the default primary key, unless saving the tag item reports errors.
 */
namespace Galmelio.CRM.Contacts.ActionProviders;

using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using global::Galmelio.CRM.Contacts.Managers;
using global::Galmelio.CRM.Contacts.Infos;
using global::Galmelio.CRM.Contacts.Requests;
using global::Galmelio.CRM.Providers;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using System.Dynamic;
using System.Xml;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Keys;
using System.Net.Mail;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Infos;
using System.Linq;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Security;
using Galmelio.CRM.Contacts;
using System.Text.Json.Nodes;
using Newtonsoft.Json;

public class CustomerCurrencyTagPostActionProvider : BaseFormActionProvider, IFormActionProvider
{
	public string ControllerClass => this.GetType().AssemblyQualifiedName;
	public string FormActionName => "Customer Currency Tag";
	public string Description => "Customer Currency Tag";
	public UniqueKey UniqueId => Actions.CustomerCurrencyTagPostActionProvider;
	public int ActionType => 2;
	public List<UniqueKey> AppliedApps => new List<UniqueKey>()
			{
				Actions.CustomerCurrencyTagPostActionProvider
			};
	public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
	{
		var srequest = SelectRequest.FromRequest(request);
		dynamic obj = providerObject.RequestObject;
		List<DocParameter> docParametersList = providerObject.DocParametersList;
		long defaultPKValue = providerObject.DefaultPKValue;
		var dictObj = obj as IDictionary<string, object>;

		// Each id is read through ToString and then Convert.ToInt64, so a missing key throws and a
		// non-numeric value raises a FormatException; for example, a currencyid of "5" gives 5.
		long currencyid = Convert.ToInt64((dictObj["RequestObj"] as IDictionary<string, object>)["currencyid"].ToString());
		long orgid = Convert.ToInt64((dictObj["RequestObj"] as IDictionary<string, object>)["organizationid"].ToString());
		long contactid = Convert.ToInt64((dictObj["RequestObj"] as IDictionary<string, object>)["contactid"].ToString());
		ITagManager _tagmanager = DependencyConfig.Resolve<ITagManager>();
		IDbContext dbcon = DependencyConfig.Resolve<IDbContext>();
		// Only organization type 1 moves the currency between rows; other types go straight to
		// tagging.
		if (Convert.ToInt64((dictObj["RequestObj"] as IDictionary<string, object>)["organizationtypeid"].ToString()) == 1)
		{
			if (currencyid != 0)
			{

				// The currency is first written to the row whose contactid equals the organization
				// id, then cleared on the contact's own row, so after both updates the currency
				// sits only on the organization; each statement gets its connection from
				// GetConnectionAsync.
				string querycon = "update galmeliocrm_contacts set currencyid=" + currencyid.ToString() + " where contactid=" + orgid.ToString();
				await dbcon.ExecuteAsync(GetConnectionAsync(request), querycon, InstructionType.Text, null);

				string curencyquery = "update galmeliocrm_contacts set currencyid=" + 0.ToString() + " where contactid=" + contactid.ToString();
				await dbcon.ExecuteAsync(GetConnectionAsync(request), curencyquery, InstructionType.Text, null);
			}



		}

		// Tagging runs for any organization type whenever the currency id is non-zero.
		if (currencyid != 0)
		{
			string curencyname = "";
			var currencyselect = new Select().AllColumns()
												.From("unibase_currency")
												.Where("currencyid", currencyid);
			List<Parameter> currencyparameters = new List<Parameter>();
			currencyparameters.Add(new Parameter("@currencyid", currencyid));
			var dt = await GetDataTableAsync(srequest, currencyselect, currencyparameters);
			// If no currency row matches, the name stays empty and the tag lookup is still made
			// with it.
			if (dt.Rows.Count > 0)
			{
				curencyname = dt.Rows[0]["currencyname"].ToString();
			}

			string tagname = curencyname;
			var TagDetails = await _tagmanager.GetTagAsync(srequest, tagname);
			// With no matching tag nothing is linked and the action still succeeds; the tag item
			// copies the found tag's ids and name and sets RefId to the organization id, not the
			// contact id.
			if(TagDetails.Result!=null){
				
				var tagItemsReq = new TagItem();
				tagItemsReq.TagItemId = TagDetails.Result.TagItemId;
				tagItemsReq.TagId = TagDetails.Result.TagId;
				tagItemsReq.TagNames = TagDetails.Result.TagName;
				tagItemsReq.RefId = orgid;
				var SaveTagResult = await _tagmanager.SaveTagItemAsync(request, tagItemsReq);
				// Any non-null Errors value ends the action with error code "1" and the save
				// result's message.
				if (SaveTagResult.Errors != null)
				{
					return ActionResponse<FormActionResponse>.CreateErrorResponse("1", SaveTagResult.Message);
				}
			}
		}

		// The response hands back the incoming object and the default primary key, not any id from
		// the updates or the tag save.
		FormActionResponse returnresponse = new FormActionResponse();
		returnresponse.Obj = dictObj as ExpandoObject;
		returnresponse.PkValue = defaultPKValue;
		return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponse);

	}


}

/*
 * Runs as a form action when a target definition is saved. It reads the submitted target fields
 * and derives the allow-other-contacts flag from the target provider. It then compares the
 * submitted settings with the stored definition. When any compared setting differs, it deletes the
 * contact target rows and the target-versus-achievement rows for that definition. In every
 * successful path it returns the request object with the derived flag written back, paired with
 * the default primary key value; the target manager supplies both lookups.
 */
namespace Galmelio.TM.Targets.ActionProviders;

using System.Threading.Tasks;
using Unibase.Platform.Objects;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using System.Dynamic;
using Unibase.Dependency;
using System;
using System.Collections.Generic;
using Unibase.Data;
using Galmelio.TM.Targets.Managers;
using Unibase.Platform.Keys;

public class DeleteContactTargetActionProvider : BaseFormActionProvider, IFormActionProvider
{
    #region Constructor and Member Variables
    // The provider's name, key and action type, as DeleteContactTargetActionProvider.OtherVersion.cs gives
    // them (that file stays out: its ExecuteAsync is another version, over a storage library nothing defines).
    public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.DeleteContactTargetActionProvider"; } }

    public string FormActionName { get { return "DeleteContactTarget"; } }

    public string Description { get { return "Targets"; } }

    public UniqueKey UniqueId { get { return Resources.Actions.DeleteContactTarget; } }

    public int ActionType { get { return 1; } }

    /// <summary>
    /// A new list is built on every read, so a caller that changes it does not affect later reads.
    /// </summary>
    public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Resources.Actions.DeleteContactTarget }; } }
    #endregion Constructor and Member Variables

    #region IFormActionProvider Implementation

    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        // The manager is resolved from the dependency container on each call, and both the
        // provider and definition lookups go through it.
        var targetManager = DependencyConfig.Resolve<ITargetManager>();
        #region get the Proceed value
        var targetDefinitionId = providerObject.IdValue;
        dynamic requestObject = providerObject.RequestObject;
        List<DocParameter> docParametersList = providerObject.DocParametersList;
        long defaultPKValue = providerObject.DefaultPKValue;
        #endregion get the Proceed value

        #region Update the Target Data 
        // The dynamic request object is treated as a dictionary so fields can be read and written
        // by name; the indexer throws if a key is missing, and a null value fails at ToString.
        IDictionary<string, object> projRequestObject = requestObject;

        var docObj = SelectRequest.FromRequest(request);

        // Each field is taken in its string form, and ChangeType to object leaves it a string, so
        // the numeric and date parsing happens later; the definition id is parsed at once and
        // throws FormatException if it is not numeric.
        var targetdefinitionidValue = Convert.ChangeType(projRequestObject["targetdefinitionid"].ToString(), typeof(object));
        var targetdefinitionid = Convert.ToInt64(targetdefinitionidValue);
        var targetdefinitionname = Convert.ChangeType(projRequestObject["targetdefinitionname"].ToString(), typeof(object));
        var lobid = Convert.ChangeType(projRequestObject["lobid"].ToString(), typeof(object));
        var providerid = Convert.ChangeType(projRequestObject["providerid"].ToString(), typeof(object));
        var tagparentid = Convert.ChangeType(projRequestObject["tagparentid"].ToString(), typeof(object));
        var allowothercontacts = Convert.ChangeType(projRequestObject["allowothercontacts"].ToString(), typeof(object));
        var contacttagparentid = Convert.ChangeType(projRequestObject["contacttagparentid"].ToString(), typeof(object));
        var tenuretypeid = Convert.ChangeType(projRequestObject["tenuretypeid"].ToString(), typeof(object));
        var breakuptenureid = Convert.ChangeType(projRequestObject["breakuptenureid"].ToString(), typeof(object));
        var fromdate = Convert.ChangeType(projRequestObject["fromdate"].ToString(), typeof(object));
        var todate = Convert.ChangeType(projRequestObject["todate"].ToString(), typeof(object));

        if (providerid != "0" || providerid != null)
        {
            var providerId = Convert.ToInt64(providerid);
            var providerResponse = await targetManager.GetTargetProviderAsync(docObj, providerId);

            if (providerResponse.Result != null)
            {
                // A provider with either customer unique id gets flag 2 and any other found
                // provider gets 1; if no provider comes back, the submitted string is kept.
                var providerUniqueId = providerResponse.Result.UniqueId;

                // value and volume targets for customers allow other contacts
                if (providerUniqueId == "Galmelio_TM_SalesTargetByValueforCustomer" || providerUniqueId == "Galmelio_TM_SalesTargetByVolumeforCustomer")
                {
                    allowothercontacts = 2;
                }
                else
                {
                    allowothercontacts = 1;
                }
            }
        }

        var _db = DependencyConfig.Resolve<IDbContext>();
        var response = new FormActionResponse();
        // A zero id means there is no stored definition to compare against, so control falls
        // through to the success response at the end.
        if (targetdefinitionid != 0)
        {
            var targetResponse = await targetManager.GetTargetDefinitionAsync(docObj, targetdefinitionid);

            if (targetResponse.Result != null)
            {
                var lobId = Convert.ToInt64(lobid);
                var providerId = Convert.ToInt64(providerid);
                var tagParentId = Convert.ToInt64(tagparentid);
                // Convert accepts either the boxed int set above or the original string; the dates
                // below are parsed with the current culture.
                var allowOtherContacts = Convert.ToInt32(allowothercontacts);
                var contactTagParentId = Convert.ToInt64(contacttagparentid);
                var tenureTypeId = Convert.ToInt32(tenuretypeid);
                var breakupTenureId = Convert.ToInt32(breakuptenureid);
                var fromDate = Convert.ToDateTime(fromdate);
                var toDate = Convert.ToDateTime(todate);
                // Stored dates are converted the same way, so the comparison below is DateTime
                // equality and includes the time of day.
                var existingFromDate = Convert.ToDateTime(targetResponse.Result.FromDate);
                var existingToDate = Convert.ToDateTime(targetResponse.Result.ToDate);

                if (targetResponse.Result.TargetDefinitionId != 0)
                {
                    // when the target settings changed, clear the contact targets and achievements
                    if (Convert.ToInt64(lobId) != targetResponse.Result.LobId
                        || Convert.ToInt64(providerId) != targetResponse.Result.ProviderId
                        || Convert.ToInt64(tagParentId) != targetResponse.Result.TagParentId
                        || Convert.ToInt32(tenureTypeId) != targetResponse.Result.TenureTypeId
                        || Convert.ToInt64(breakupTenureId) != targetResponse.Result.BreakupTenureId
                        || fromDate != existingFromDate
                        || toDate != existingToDate
                        || allowOtherContacts != targetResponse.Result.AllowOtherContacts)
                    {
                        string deleteContactTagsQuery = $"delete from galmeliotm_contacttargets where targetdefinitionid='" + targetdefinitionid + "'";
                        // This call resolves to a three-argument ExecuteAsync overload, not this
                        // method. Its response is kept but not inspected, so the save goes on
                        // either way.
                        var contactTagQueryResponse = await ExecuteAsync(docObj, deleteContactTagsQuery, null);

                        // Achievement rows for the same definition are removed after the contact
                        // targets.
                        string deleteServTargetQuery = $"delete from galmeliotm_targetsvsachieve where targetdefinitionid='" + targetdefinitionid + "'";
                        var targetTagQueryResponse = await ExecuteAsync(docObj, deleteServTargetQuery, null);
                    }
                }

                #region Saving parameters
                // The derived flag is written back, so when a provider was found the saved record
                // carries 1 or 2 in place of the submitted value.
                projRequestObject["allowothercontacts"] = allowothercontacts;
                // The "as" cast yields null if the request object is not an ExpandoObject.
                response.Obj = projRequestObject as ExpandoObject;
                response.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", response);
                #endregion Saving parameters
            }
            else
            {
                // This is reached when the id is nonzero but no definition is found, and nothing
                // is deleted.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Faild");
            }
        }

        // This is reached only when the definition id is zero: the flag is still written back, but
        // no comparison or deletion takes place.
        projRequestObject["allowothercontacts"] = allowothercontacts;
        response.Obj = projRequestObject as ExpandoObject;
        response.PkValue = defaultPKValue;
        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response);

        #endregion Update the Target Data 
    }
    #endregion IFormActionProvider Implementation
}

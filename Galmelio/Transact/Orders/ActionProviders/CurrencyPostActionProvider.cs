/*
 * Runs after a currency form is posted and mirrors the currency as a system tag under a shared
 * "Currency" parent tag. ExecuteAsync reads the currency name from the posted data and looks up
 * the currency row's versionguid to use as the tag's remote id. It makes sure the parent tag
 * exists, then saves the child tag, reusing the id of an existing tag with the same remote id.
 * After saving, it writes the remote id directly onto the tag row and turns empty or "0" currency
 * symbols into null. A failed form lookup or save returns an error response at once; otherwise the
 * posted object and key come back in a success response.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Dynamic;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Dependency;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Enums;
using Unibase.Platform.Managers;
using Unibase.Data.Sql;
using System.Web;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Orders.ActionProviders
{
    /// <summary>
    /// Registered as a form action with ActionType 2, and both UniqueId and AppliedApps point at
    /// Actions.CurrencyPostActionProvider.
    /// </summary>
    public class CurrencyPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return "Galmelio.Transact.Providers.Inventory.ActionProviders.CurrencyPostActionProvider"; } }
        public string FormActionName { get { return "CurrencyPostActionProvider"; } }
        public string Description { get { return "CurrencyPostActionProvider"; } }
        public UniqueKey UniqueId { get { return Actions.CurrencyPostActionProvider; } }
        public int ActionType { get { return 2; } }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var requestObj = providerObject.RequestObject;
            var id = providerObject.DefaultPKValue;
            var o = requestObj as IDictionary<string, object>;
            // The posted dictionary must hold a "RequestObj" entry that is itself a dictionary,
            // because the field names below are read from it.
            var recObj = o["RequestObj"] as IDictionary<string, object>;
            string name = "";

            // currencyname wins when both keys exist; for example, with only
            // currencyid_currencyname set to "Euro", name becomes "Euro".
            if(recObj.ContainsKey("currencyname"))
            {
                name = recObj["currencyname"].ToString();
            }
            else if(recObj.ContainsKey("currencyid_currencyname"))
            {
                name = recObj["currencyid_currencyname"].ToString();
            }

            // An empty name or "0" skips all tag work, and the action still reports success with
            // the posted object.
            if (!string.IsNullOrEmpty(name) && name != "0")
            {
                string remoteID = "";
                var _formMgr = DependencyConfig.Resolve<IFormManager>();
                var _tagMgr = DependencyConfig.Resolve<ITagManager>();
                var req = SelectRequest.FromRequest(request);

                long formId = 0;

                long tagCategoryId = 0;
                string name1 = "Currency";

                var tagCatgrgoyObject = await _tagMgr.GetTagCategoryByUniqueIdsAsync(req, "Galmelio_Platform_Crm_Crm_TagCategory_Organizations");

                // Only the first returned category is used, and with no result the category id
                // stays 0.
                if (tagCatgrgoyObject.Result != null)
                {
                    tagCategoryId = tagCatgrgoyObject.Result[0].TagCategoryId;
                }

                // The generic tag-creation form is needed so the parent tag can be saved through
                // SaveDynFormAsync.
                var response = await _formMgr.GetFormAsync(req, "Unibase_Platform_Cmn_Tags_App_CreateTagForm");

                if (response.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Currency Form Not Exists");
                }
                formId = response.Result.FormId;

                long pkValue = providerObject.DefaultPKValue;

                var con = GetConnectionAsync(request);
                // The currency row's versionguid is what links the tag to the currency; for
                // example, DefaultPKValue 5 selects the versionguid of currencyid 5.
                var selQry = new Select().From("unibase_currency").Columns("versionguid").Where("currencyid", pkValue);
                remoteID = await _dbContext.ExecuteScalarAsync<string>(con, selQry.ToString(), Unibase.Data.Enums.InstructionType.Sql, selQry.GetParameters(SqlDialect.Default()));

                var tagObject = await _tagMgr.GetTagAsync(req, name1);
                    
                // The parent "Currency" tag is created only when missing. After a successful save
                // it is fetched again, so its TagId, ParentRootId and TagCategoryId are set for
                // the child tag below.
                if(tagObject.Result == null)
                {
                    dynamic tagg = new ExpandoObject();
                    tagg.tagname = name1;
                    tagg.taggroupid = 0;
                    tagg.tagid = 0;
                    tagg.displaytext = name1;
                    tagg.tagcategoryid = tagCategoryId;
                    tagg.tagshowtypeid = 2;
                    tagg.parentid = 0;
                    tagg.ismultiple = false;
                    tagg.isrequired = false;
                    // The parent tag carries no remote id, so currency lookups never match it.
                    tagg.remoteid = "";
                    tagg.tagtypeid = 1;
                    tagg.parenttagcategoryid = 0;
                    tagg.description = name1;

                    var res = await _formMgr.SaveDynFormAsync(request, formId, tagg);
                    if (res.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", res.Message);
                    }
                    else
                    {
                        tagObject = await _tagMgr.GetTagAsync(req, name1);
                    }
                }

                // Without a version guid the filter is skipped, so the lookup below can return an
                // unrelated tag and its result is not used.
                if (!string.IsNullOrEmpty(remoteID))
                {
                    req.Filter(Exp.Eq("remoteid", remoteID));
                }

                var tagsObject = await _tagMgr.GetTagsAsync(req);

                // The child tag takes its ParentId, ParentRootId and ParentTagCategoryId from the
                // "Currency" tag, while its own category is the one found above.
                Unibase.Platform.Forms.Requests.Tag tag = new Unibase.Platform.Forms.Requests.Tag();
                tag.TagId = 0;
                tag.TagName = name;
                tag.DisplayText = name;
                tag.TagCategoryId = tagCategoryId;
                tag.ParentTagCategoryId = tagObject.Result.TagCategoryId;
                tag.TagShowTypeId = TagShowType.SingleValue;
                tag.TagTypeId = TagType.System;
                tag.TagGroupId = 0;
                tag.IsRequired = false;
                tag.IsMultiple = false;
                tag.ParentId = tagObject.Result.TagId;
                tag.ParentRootId = tagObject.Result.ParentRootId;
                tag.RemoteId = remoteID;

                // With a remote id and at least one match, the first match's TagId replaces 0, so
                // the save is made with that tag's id rather than 0.
                if (!string.IsNullOrEmpty(remoteID) && tagsObject.Result != null && tagsObject.Result.Count > 0)
                {
                    tag.TagId = tagsObject.Result[0].TagId;
                }

                var saveResponse = await _tagMgr.SaveTagAsync(request, tag);

                if (saveResponse.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", saveResponse.Message);
                }

                // The remote id is written onto the saved tag's row by a separate update keyed on
                // the TagId the save returned.
                Dictionary<string, object> tagObj = new Dictionary<string, object>();
                tagObj.Add("remoteid", remoteID);
                var updateQry = new Update("unibasecmn_tags").Values(tagObj).Where(Exp.Eq("tagid", saveResponse.Result.TagId));

                var relationResponse = await _repository.ExecuteAsync(request, updateQry);

                if (relationResponse.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", relationResponse.Message);
                }

                // Runs over the whole currency table, not just this row, turning blank or "0"
                // symbols into null. Its result is not checked.
                var updateQry1 = "update unibase_currency set currencysymbol = null where currencysymbol = '' or currencysymbol = '0'";

                await _dbContext.ExecuteAsync(GetConnectionAsync(request), updateQry1);
            }

            // Reached both when tag work was skipped and when it finished, and the response echoes
            // the posted object and primary key.
            FormActionResponse formResponse = new FormActionResponse();
            formResponse.Obj = requestObj;
            formResponse.PkValue = id;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formResponse);
        }

        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Actions.CurrencyPostActionProvider }; } }
    }

}

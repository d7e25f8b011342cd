/*
 * Validates a support setting before it is saved: each id in the pipe-separated "tagids" field
 * must not already belong to another setting. For each tag it filters settings by a LIKE match on
 * TagIds, then confirms an exact token match. The first conflict returns an error naming the tag
 * text and the owning setting. Otherwise the submitted object is passed back unchanged, with the
 * default primary key.
 */
using Galmelio.Support.Infos;
using Galmelio.Support.Managers;
using System.Dynamic;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Support.Providers.ActionProviders;

/// <summary>
/// This can be associate with form action
/// </summary>
public class SupportSettingTagPreActionProvider : BaseFormActionProvider, IFormActionProvider
{
    public new string ControllerClass => "Galmelio.Support.Providers.ActionProviders.SupportSettingTagPreActionProvider";
    public new string FormActionName => "SupportSetting Tag";
    public new string Description => "SupportSetting Tag PreActionProvider";

    public new UniqueKey UniqueId
    {
        get { return Actions.SupportSettingTagPre; }
    }
    public new int ActionType => 1;

    public new async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        object IdValue = providerObject.IdValue;
        ExpandoObject obj = providerObject.RequestObject as ExpandoObject;
        List<DocParameter> docParametersList = providerObject.DocParametersList;
        var defaultPKValue = providerObject.DefaultPKValue;
        var srequest = SelectRequest.FromRequest(request);
        IDictionary<string, object> dictObj = obj;
        ISupportManager supportmanager = Unibase.Dependency.DependencyConfig.Resolve<ISupportManager>();
        // The indexer needs both "tagids" and "settingid" keys in the request object.
        // Convert.ToInt64 throws if settingid is not numeric.
        var tagids = dictObj["tagids"].ToString();
        var supportsettingid = Convert.ToInt64(dictObj["settingid"].ToString());
        // An empty value or "0" means no tags, so the check is skipped.
        if (tagids != "" && tagids != "0")
        {
            string[] tagidss = tagids.ToString().Split('|');
            for (int i = 0; i < tagidss.Length; i++)
            {
                // The %id% pattern also matches longer ids, so the Find below splits TagIds and
                // compares exact tokens. For example, "3" LIKE-matches "13|7", but the split gives
                // ["13","7"], so no conflict is found.
                var tagid = "%" + tagidss[i] + "%";
                Exp supexp = Exp.Like(Setting.Property.TagIds.ToString(), tagid);
                srequest.Filter(supexp);

                var supsettinginfo = await supportmanager.GetSettingAsync(srequest);
                // The setting being edited is excluded by comparing SettingId, so re-saving its
                // own tags is allowed; a null TagIds is treated as empty.
                var assigned = supsettinginfo.Result?.Find(s => supportsettingid != s.SettingId && Array.IndexOf((s.TagIds ?? "").Split('|'), tagidss[i]) >= 0);
                if (assigned != null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("", assigned.Tagids_Text + " Tag has been assigned to " + assigned.SettingName);
                }
            }
        }
        // On success the request object is returned as-is, so the save continues with the
        // submitted values.
        FormActionResponse returnresponce = new FormActionResponse();
        returnresponce.Obj = dictObj as ExpandoObject;
        returnresponce.PkValue = defaultPKValue;
        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponce);
    }

    public new List<UniqueKey> AppliedApps
    {
        get
        {
            return new List<UniqueKey>
            {
               Actions.SupportSettingTagPre
            };
        }
    }
}

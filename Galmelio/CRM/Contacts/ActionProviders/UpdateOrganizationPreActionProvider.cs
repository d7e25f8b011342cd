/*
 * Prepares an organization's update form before it is saved, by changing the submitted dynamic
 * form object and its document parameters in place. From the chosen stage it sets doc types, then
 * moves account and document fields out of the form and folds several score fields into one
 * comma-separated tag value. It replaces the organization's tag items for the kind and nature
 * groups, and generates an organization reference when the stored organization has no business
 * email. When the stage is the "account" stage it copies account values into organization fields
 * and resets a tag item. It then sets a default status when the stage changes, and returns the
 * changed object and list.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.GPS;
using Unibase.Platform.Keys;
using Unibase.Platform.Membership.Entities;
using Unibase.Platform.Membership.Infos;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Membership.Requests;
using Unibase.Platform.Objects;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Tag = Unibase.Platform.Forms.Infos.Tag;
using TagItem = Unibase.Platform.Forms.Requests.TagItem;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public partial class UpdateOrganizationPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Assembly-qualified name of the runtime type, so a subclass reports its own type rather
        /// than this one.
        /// </summary>
        public string ControllerClass { get { return this.GetType().AssemblyQualifiedName; } }
        public string FormActionName { get { return "UpdateOrganizationPre"; } }
        public string Description { get { return "Update Organization PreActionProvider"; } }
        public UniqueKey UniqueId { get { return Actions.UpdateOrganization; } }
        public int ActionType { get { return (int)Unibase.Platform.Forms.Providers.ActionType.Process; } }

        /// <summary>
        /// Every manager below is built from the same request for this one call, so no state is
        /// kept between calls. The form's keys are read with the dictionary indexer in several
        /// places, so "stageid", "contactid" and the organization fields indexed further down must
        /// be present, or the indexer throws.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            // The same ExpandoObject is seen through two dictionary views. A key removed through
            // the IDictionary<string, object> casts below is therefore gone from dictObj as well.
            var dictObj = (IDictionary<string, dynamic>)obj;
            #region Update Stage By Choice
            var req = new SelectRequest()
            {
                TakeAll = true,
                AppId = Actions.Customers
            };
            var contactManager = new ContactManager(request);
            var formManager = new FormManager(request);
            var doctypeManager = new DocTypeManager(request);
            var seriesManager = new SeriesManager(request);
            var membershipManager = new MembershipManager(request);
            var appManager = new AppManager(request);
            var stageManager = new StageManager(request);
            var tagManager = new TagManager(request);

            // Single throws unless exactly one stage of the Customers app is titled "account", in
            // any letter case.
            var customerStage = (await stageManager.SelectAsync(req)).Data.Where(x => x.StageName.ToString().ToLower() == "account").Single();

            // Only a stage other than the account stage changes the doc type here. The account
            // stage is handled further down.
            if (dictObj["stageid"] != null && customerStage.StageId.ToString() != dictObj["stageid"].ToString())
            {
                var req3 = new SelectRequest()
                {
                    TakeAll = true,
                    AppId = Actions.Customers
                };
                // The submitted stage id must match exactly one stage, or Single throws. Stages
                // titled anything but "potential" or "prospect" leave the doc types as they were.
                var applicationStage = (await stageManager.SelectAsync(req3)).Data.Where(x => x.StageId.ToString() == dictObj["stageid"].ToString()).Single();
                if (applicationStage.StageName.ToString().ToLower() == "potential")
                {
                    // Every document parameter gets the same fixed doc type id.
                    docParametersList.ForEach(x => x.DocTypeId = 2201);
                }
                else if (applicationStage.StageName.ToString().ToLower() == "prospect")
                {
                    docParametersList.ForEach(x => x.DocTypeId = 2202);
                }
            }
            #endregion

            #region accounts update
            // Each listed key that is present is removed from the form object. The ExpandoObject
            // dictionary compares keys with exact case, so "Aadhaar" only matches a key written
            // exactly that way.
            string[] documents = new[] { "Aadhaar", "PAN", "WebsiteName", "WebsiteURL", "LinkedInName", "LinkedInURL", "ProfilePhotoURL", "FacebookName", "FacebookURL", "TwitterName", "TwitterURL", "YouTubeName", "YouTubeURL", "InstagramName", "InstagramURL", "BinChannelEnabled" };
            // The four account values are captured before their keys are removed. In the
            // account-stage branch they are copied into the organization fields.
            object AccountNameValue = dictObj.ContainsKey("accountname") ? dictObj["accountname"] : null;
            object AccountNumberValue = dictObj.ContainsKey("accountnumber") ? dictObj["accountnumber"] : null;
            object AccountEmailValue = dictObj.ContainsKey("email") ? dictObj["email"] : null;
            object AccountMobileValue = dictObj.ContainsKey("mobilenumber") ? dictObj["mobilenumber"] : null;
            if (dictObj.ContainsKey("accountname"))
                ((IDictionary<string, object>)obj).Remove("accountname");
            if (dictObj.ContainsKey("accountnumber"))
                ((IDictionary<string, object>)obj).Remove("accountnumber");
            if (dictObj.ContainsKey("email"))
                ((IDictionary<string, object>)obj).Remove("email");
            if (dictObj.ContainsKey("mobilenumber"))
                ((IDictionary<string, object>)obj).Remove("mobilenumber");
            foreach (string doc in documents)
            {
                object DocValue = dictObj.ContainsKey(doc) ? dictObj[doc] : null;
                if (dictObj.ContainsKey(doc))
                {
                    ((IDictionary<string, object>)obj).Remove(doc);
                }
            }
            #endregion

            #region Update
            // Maps one target key to the source keys whose values are merged into it. For example,
            // OrganizationRelationshipScore "5" and OrganizationKamGrade "A", with the other two
            // absent, give OrganizationTags = "5,A", and both source keys are removed.
            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>() {
            { "OrganizationTags",new List<string>() {  "OrganizationRelationshipScore","OrganizationKamGrade", "OrganizationAvailedservices","OrganizationMinAccepted" } }};
            string SelectedTags = "";
            foreach (KeyValuePair<string, List<string>> pair in dic)
            {
                // Reset for each target key, so values from one entry never leak into the next.
                SelectedTags = "";
                foreach (var tag in pair.Value)
                {
                    if (dictObj.ContainsKey(tag))
                    {
                        // A comma is added only once something non-empty has been collected. So a
                        // first value of "" followed by "A" yields "A", not ",A".
                        if (!string.IsNullOrEmpty(SelectedTags))
                            SelectedTags += "," + dictObj[tag];
                        else
                            SelectedTags = dictObj[tag] + "";
                        ((IDictionary<string, Object>)obj).Remove(tag);
                    }
                }
                // When none of the source keys were present, no target key is written at all.
                if (!string.IsNullOrEmpty(SelectedTags))
                    dictObj[pair.Key] = SelectedTags;
            }

            //Kind Of Organization,Nature Of Organisation
            object orgtypeValue = dictObj.ContainsKey("orgtype") ? dictObj["orgtype"] : null;
            // The tag group work runs only when an orgtype value was submitted.
            if (orgtypeValue != null && orgtypeValue != "")
            {
                int[] typeArray = { 2, 21 };
                // Only the first 20 tag groups of the Customers app are fetched. They are then
                // narrowed to group ids 2 and 21.
                var groups = (await tagManager.SelectTagGroupAsync(new SelectRequest() { Take = 20, Skip = 0, TakeAll = false, AppId = Actions.Customers })).Data.FindAll(x => typeArray.Contains((int)x.GroupId));
                foreach (TagGroup group in groups)
                {
                    // Group work happens only when orgtype is exactly one of these two titles.
                    string[] groupNames = new[] { "Channel Partner", "Orgnanization Tags" };
                    if (group.GroupName == "Kind Of Organization" & groupNames.Contains(orgtypeValue.ToString()))
                    {
                        var groupId1 = group.GroupId;
                        // Takes the Masters tags filtered by this group's id, and keeps those
                        // whose TagId equals the group's ParentRootId. The one whose title equals
                        // orgtype is then applied.
                        var tag = (await tagManager.SelectTagAsync(new SelectRequest() { Take = 20, Skip = 0, TakeAll = false, AppId = Actions.Masters }.Filter(new { ParentRootId = group.GroupId.ToString() }))).Data.FindAll(x => x.TagId == group.ParentRootId);
                        foreach (Tag tag1 in tag)
                        {
                            if (tag1.TagTitle == orgtypeValue.ToString())
                            {
                                var req31 = new SelectRequest()
                                {
                                    TakeAll = true,
                                    AppId = Actions.Customers,
                                }.Filter(new { ParentRootId = Convert.ToInt64(IdValue) });
                                // The organization's existing tag items are narrowed to this
                                // group. Each is then deleted by a filter on its TagId before the
                                // new item is added.
                                var tagitems = (await tagManager.SelectTagItemAsync(req31)).Data.Where(x => x.ParentRootId == groupId1).ToList();
                                foreach (var tagitem in tagitems)
                                {
                                    req31 = new SelectRequest()
                                    {
                                        TakeAll = true,
                                        AppId = Actions.Customers,
                                    }.Filter(new { TagId = tagitem.TagId });
                                    var tagType = (await tagManager.DeleteTagItemAsync(req31));
                                }
                                // The new item links the matched tag to this organization through
                                // TagItemURN and to the default primary key through EntityURN.
                                TagItem item = new TagItem()
                                {
                                    TagTiemId = 0,
                                    TagId = tag1.TagId,
                                    EntityURN = defaultPKValue,
                                    ParentRootId = groupId1,
                                    TagItemURN = Convert.ToInt64(IdValue)
                                };
                                var req32 = new SelectRequest()
                                {
                                    TakeAll = true,
                                    AppId = Actions.Masters,
                                }.Filter(new { ParentRootId = Convert.ToInt64(IdValue) });
                                // Looks for Masters tags in this group for the organization. When
                                // there are none, a popular copy of the matched tag, with the same
                                // title and short code, is inserted under the group.
                                var tags = (await tagManager.SelectAsync(req32)).Data.Where(x => x.ParentRootId == groupId1).ToList();
                                var requestTags = new Unibase.Platform.Forms.Requests.Tag()
                                {
                                    TagId = 0,
                                    TagTitle = tag1.TagTitle,
                                    IsPopular = true,
                                    ParentRootId = groupId1,
                                    ShortCode = tag1.ShortCode
                                };
                                if (!tags.Any())
                                {
                                    TagItem titem = new TagItem()
                                    {
                                        TagTiemId = 0,
                                        TagId = tag1.TagId,
                                        EntityURN = defaultPKValue,
                                        ParentRootId = groupId1,
                                        TagItemURN = Convert.ToInt64(IdValue)
                                    };
                                    var response1 = await tagManager.InsertAsync(requestTags, ClassCounter.Counter);
                                }
                                // Added after the deletes above, so the earlier items of this
                                // group for the organization have already been deleted.
                                var response = await tagManager.AddTagItemAsync(item, ClassCounter.Counter);
                            }
                        }
                    }
                    // Same sequence as the kind group, except that tags are kept when their own
                    // ParentRootId equals the group's ParentRootId.
                    if (group.GroupName == "Nature Of Organisation" & groupNames.Contains(orgtypeValue.ToString()))
                    {
                        var groupId = group.GroupId;
                        var tag = (await tagManager.SelectTagAsync(new SelectRequest() { Take = 20, Skip = 0, TakeAll = false, AppId = Actions.Masters }.Filter(new { ParentRootId = group.GroupId.ToString() }))).Data.FindAll(x => x.ParentRootId == group.ParentRootId);
                        foreach (Tag tag1 in tag)
                        {
                            if (tag1.TagTitle == orgtypeValue.ToString())
                            {
                                var req31 = new SelectRequest()
                                {
                                    TakeAll = true,
                                    AppId = Actions.Customers,
                                }.Filter(new { ParentRootId = Convert.ToInt64(IdValue) });
                                var tagitems = (await tagManager.SelectTagItemAsync(req31)).Data.Where(x => x.ParentRootId == groupId).ToList();
                                foreach (var tagitem in tagitems)
                                {
                                    req31 = new SelectRequest()
                                    {
                                        TakeAll = true,
                                        AppId = Actions.Customers,
                                    }.Filter(new { TagId = tagitem.TagId });
                                    var response1 = await tagManager.DeleteTagItemAsync(req31);
                                }
                                TagItem item = new TagItem()
                                {
                                    TagTiemId = 0,
                                    TagId = tag1.TagId,
                                    EntityURN = defaultPKValue,
                                    ParentRootId = groupId,
                                    TagItemURN = Convert.ToInt64(IdValue)
                                };
                                var req32 = new SelectRequest()
                                {
                                    TakeAll = true,
                                    AppId = Actions.Masters,
                                }.Filter(new { ParentRootId = Convert.ToInt64(IdValue) });
                                var tags = (await tagManager.SelectAsync(req32)).Data.Where(x => x.ParentRootId == groupId).ToList();
                                var mtag = new Unibase.Platform.Forms.Requests.Tag()
                                {
                                    TagId = 0,
                                    TagTitle = tag1.TagTitle,
                                    IsPopular = true,
                                    ParentRootId = groupId,
                                    ShortCode = tag1.ShortCode
                                };
                                if (!tags.Any())
                                {
                                    TagItem item1 = new TagItem()
                                    {
                                        TagTiemId = 0,
                                        TagId = tag1.TagId,
                                        EntityURN = defaultPKValue,
                                        ParentRootId = groupId,
                                        TagItemURN = Convert.ToInt64(IdValue)
                                    };
                                    var response1 = await tagManager.InsertAsync(mtag, ClassCounter.Counter);
                                }
                                var response = await tagManager.AddTagItemAsync(item, ClassCounter.Counter);
                            }
                        }
                    }
                }
            }
            #region About
            // contactid is required, and must convert to a long through its string form.
            var contactId = Convert.ToInt64(dictObj["contactid"].ToString());
            var organizationId = Convert.ToInt64(IdValue);
            var contact = await contactManager.SelectAsync(new SelectRequest().Filter(new { ContactId = contactId }));
            string orgType = "";
            // Doc types of class 20, with an explicit column list. They are matched by Title
            // against orgtype further down.
            var docTypes = await doctypeManager.SelectAsync(new SelectRequest()
            .Filter(new
                {
                    ClassId = 20,
                    Columns = "DocTypeId, Title, PrimaryFormId, PrimaryFormIdr, SecondaryFormId, SecondaryFormIdr, ClassId, IsPopular, StatusId, StatusIdr, EntityURN, Remarks, TenantId, CreatedById, CreatedById$DIR, CreatedDateTime, ModifiedById, ModifiedById$DIR, ModifiedDateTime, PrimaryFormIdrr"
                }
            ));
            string seriesValue = "";
            //Getting Generated Value
            #region Generate Series Value
            var getOrg = await contactManager.SelectAsync(new SelectRequest()
            {
                AppId = Actions.Customers,
            }.Filter(new { OrganizationId = organizationId }));
            // A new reference is generated when the organization row is missing or its business
            // email is empty. It is written to "organizationreference", which replaces any
            // submitted value.
            if (getOrg.Data.Count() == 0 || string.IsNullOrEmpty(getOrg.Data[0].BusinessEmail))
            {
                GenerateSeries generate1 = new GenerateSeries()
                {
                    SeriesRequest = new SeriesRequest()
                    {
                        TableURN = Convert.ToInt64(HiddenKeys.Sequence.Organizations),
                        SeriesValue = ""
                    },
                    TableURN = Convert.ToInt64(HiddenKeys.Sequence.Organizations),
                    ColumnURN = 3137
                };
                // Generated from the organizations sequence for column 3137. Only the generated
                // number is kept.
                var test = await seriesManager.GenerateAsync(generate1);
                seriesValue = test.Result.GeneratedNumber.ToString();
                dictObj["organizationreference"] = seriesValue;
            }
            #endregion

            // A missing or null stageid filters with 0. Single throws unless the returned stages
            // contain exactly one titled "account".
            var selectContactsStage = (await stageManager.SelectAsync(new SelectRequest()
            {
                AppId = Actions.Customers
            }.Filter(new
                {
                    StageId = dictObj.ContainsKey("stageid") ? (dictObj["stageid"] == null ? 0 : Convert.ToInt64(dictObj["stageid"])) : 0
                }
            ))).Data.Where(x => x.StageName.ToString().ToLower() == "account").Single();

            // This branch runs only when the submitted stage is the account stage found above and
            // an orgtype key is present.
            if (dictObj["stageid"] != null && dictObj.ContainsKey("orgtype") && selectContactsStage.StageId.ToString() == dictObj["stageid"].ToString())
            {
                // Looks for this organization's existing tag item under the Customers root. If one
                // is found, it is deleted before a fresh one is added.
                var response = await tagManager.SelectTagItemAsync(new SelectRequest() { TakeAll = true, AppId = Actions.Masters }.Filter(new { ParentRootId = Actions.Customers, TagItemURN = organizationId }));
                var selectResult = response.Data.Find(x => x.ParentRootId == Actions.Customers && x.TagItemURN == organizationId);
                if (getOrg.Data != null)
                {
                    orgType = dictObj.ContainsKey("orgtype") ? dictObj["orgtype"].ToString() : "";
                }
                // The doc type whose title equals orgtype wins. Otherwise "Account Diary" is used,
                // and if neither exists the document parameters keep their current doc type.
                var id = docTypes.Data.Find(x => x.Title == orgType);
                if (id != null)
                {
                    docParametersList.ForEach(x => x.DocTypeId = id.DocTypeId);
                }
                else
                {
                    var id1 = docTypes.Data.Find(x => x.Title == "Account Diary");
                    if (id1 != null)
                    {
                        docParametersList.ForEach(x => x.DocTypeId = id1.DocTypeId);
                    }
                }
                if (selectResult != null)
                {
                    TagItem tagItem1 = new TagItem()
                    {
                        EntityURN = 2070,
                        ParentRootId = 0,
                        TagId = 1,
                        TagItemURN = organizationId,
                        TagTiemId = selectResult.TagTiemId
                    };
                    // Removes the earlier item by its own TagTiemId. Passing that same id in
                    // tagItem1 points the delete at that one row.
                    var removeTagItem = await tagManager.DeleteTagItemAsync(new SelectRequest().Filter(new { TagTiemId = selectResult.TagTiemId }), tagItem1, ClassCounter.Counter);
                }
                // Re-adds the item with fixed values (EntityURN 2070, ParentRootId 0, TagId 1) and
                // the organization id, so it is added whether or not an older item was deleted.
                TagItem tagItem = new TagItem();
                tagItem.EntityURN = 2070;
                tagItem.ParentRootId = 0;
                tagItem.TagId = 1;
                tagItem.TagItemURN = organizationId;
                var addTagItem = await tagManager.AddTagItemAsync(tagItem, ClassCounter.Counter);

                //Add Account Name as Full Name
                if (AccountNameValue != null && AccountNameValue.ToString() != "")
                {
                    // The account name fills the full name unless the full name already holds a
                    // different non-empty value. For example, accountname "Acme" with full name ""
                    // gives "Acme", while full name "Beta" stays "Beta".
                    if (dictObj["organizationfullname"] != null && dictObj["organizationfullname"].ToString() != "" && dictObj["organizationfullname"].ToString() != AccountNameValue.ToString())
                    { }
                    else
                        dictObj["organizationfullname"] = AccountNameValue.ToString();
                }

                //Add Account Number as Phone Number
                if (AccountNumberValue != null && AccountNumberValue.ToString() != "")
                {
                    // Same rule: the account number fills the organization phone number only when
                    // that field is null, empty or already equal to it.
                    if (dictObj["organizationphonenumber"] != null && dictObj["organizationphonenumber"].ToString() != "" && dictObj["organizationphonenumber"].ToString() != AccountNumberValue.ToString())
                    { }
                    else
                        dictObj["organizationphonenumber"] = AccountNumberValue.ToString();
                }
                //Add Account Alternate Number as Phone Alternate Number
                if (AccountMobileValue != null && AccountMobileValue.ToString() != "")
                {
                    // The submitted mobile number fills the alternate phone number under the same
                    // rule.
                    if (dictObj["organizationalternatephonenumber"] != null && dictObj["organizationalternatephonenumber"].ToString() != "" && dictObj["organizationalternatephonenumber"].ToString() != AccountMobileValue.ToString())
                    { }
                    else
                        dictObj["organizationalternatephonenumber"] = AccountMobileValue.ToString();
                }
                //Add Account Email as Business Email
                if (AccountEmailValue != null && AccountEmailValue.ToString() != "")
                {
                    // The account email fills the business email under the same rule.
                    if (dictObj["businessemail"] != null && dictObj["businessemail"].ToString() != "" && dictObj["businessemail"].ToString() != AccountEmailValue.ToString())
                    { }
                    else
                        dictObj["businessemail"] = AccountEmailValue.ToString();
                }
                selectContactsStage = (await stageManager.SelectAsync(new SelectRequest()
                {
                    AppId = Actions.Customers
                }.Filter(new
                    {
                        StageId = dictObj.ContainsKey("stageid") ? (dictObj["stageid"] == null ? 0 : Convert.ToInt64(dictObj["stageid"])) : 0
                    }
                ))).Data.Where(x => x.StageName.ToString().ToLower() == "account").Single();
            }
            #endregion
            #endregion
            #region Update Stage By Status
            // Reads the stored organization again, so the submitted stage can be compared with the
            // saved one.
            var uReq1 = new SelectRequest()
            {
                AppId = Actions.Customers
            }.Filter(new { OrganizationId = organizationId });
            var uOrg = await contactManager.SelectAsync(uReq1);
            // The status is reset only when a non-empty stageid is submitted.
            if (dictObj.ContainsKey("stageid") && !String.IsNullOrEmpty(dictObj["stageid"]))
            {
                // Data[0] assumes the organization row exists. The status changes only when the
                // submitted stage differs from the stored one.
                if (uOrg.Data[0].StageId != Convert.ToInt64(dictObj["stageid"]))
                {
                    // Reads the new stage's title and its default status, and writes both into the
                    // form. Moving to a stage "Prospect" whose default status is "New" gives the
                    // remark "Automatically Updated To New While Moving To Prospect".
                    var uStage = await contactManager.SelectStageAsync(new SelectRequest().Filter(new { StageId = Convert.ToInt64(dictObj["stageid"].ToString()) }));
                    var status = await contactManager.SelectStageStatusAsync(new SelectRequest().Filter(new { StageId = Convert.ToInt64(dictObj["stageid"].ToString()), IsDefault = true }));

                    // Data[0] requires the stage to have at least one default status.
                    dictObj["statusid"] = status.Data[0].StatusId;
                    dictObj["orgstatusremarks"] = $"Automatically Updated To {status.Data[0].Title} While Moving To {uStage.Data[0].StageName}";
                }
            }
            #endregion
            // Returns the same object and list that came in, now changed, rather than copies.
            var formResponse = new FormActionResponse()
            {
                DocParameterList = docParametersList,
                DynamicForm = obj
            };
            var actionResponse = new ActionResponse<FormActionResponse>() { Result = formResponse };
            return actionResponse;
        }
        /// <summary>
        /// Entry point for the form engine. It unpacks the provider object and passes its parts to
        /// the private overload.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await this.ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
        /// <summary>
        /// Builds a new list on each read. The provider applies to the Customers app only.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.Customers };
    }
}

/*
 * Prepares submitted contact form data before a contact update by editing the request's dictionary
 * in place and returning it as the success result. When the first entry of the "navigationtag"
 * JSON carries an IsPortabilityProvider key, the tag, its ticket group and the support setting are
 * looked up. Those ids are written back into that JSON, and an existing contact found by phone and
 * email fills the contact fields; otherwise branch, role, city and address are required. Without
 * that key the support setting id is read straight from the navigation entry. A user id is then
 * resolved, falling back to a membership lookup by email and then phone, and the contact name,
 * number, email, app and contact type are filled in.
 */
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Dynamic;
using Unibase.Platform.Security;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using System.Text.Json;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Support.Enums;
using Galmelio.Support.Infos;
using Galmelio.Support.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Dependency;
using Unibase.Platform.Membership.Managers;

namespace Galmelio.Support.Providers.ActionProviders
{
    /// <summary>
    /// A provider that prepares contact details before a contact is updated.
    /// </summary>
    public class UpdateContactPreActionProvider: BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// The string is this class's own namespace and type name.
        /// </summary>
        public string ControllerClass { get { return "Galmelio.Support.Providers.ActionProviders.UpdateContactPreActionProvider"; } }
        public string FormActionName { get { return "Update Contact"; } }
        public string Description { get { return "This is used to update contact"; } }

        public Unibase.Platform.Keys.UniqueKey UniqueId
        {
            get { return Actions.UpdateContact; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        /// <summary>
        /// The request object is used as a string-keyed dictionary, and the indexer throws if keys
        /// such as "navigationtag", "userid" or "roleid" are absent. Each validation failure
        /// returns an error response with an empty first argument instead of throwing.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var responseObject = new FormActionResponse();
            var idValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var expando = obj as IDictionary<string, object>;
            var selectrequest = SelectRequest.FromRequest(request as Request);
            var tagmanager = Unibase.Dependency.DependencyConfig.Resolve<ITagManager>();
            var supportmanager = DependencyConfig.Resolve<ISupportManager>();
            // "navigationtag" holds JSON text for a list, and only its first element is used, so
            // an empty list throws on the index.
            var navigationTagDetails = JsonHelper.DeserializeJson(expando["navigationtag"].ToString(), typeof(List<object>)) as List<object>;
            var navigationdata= (ExpandoObject)JsonHelper.DeserializeJson(navigationTagDetails[0].ToString(), typeof(ExpandoObject));
            var singledata = navigationdata as IDictionary<string, object>;
            long supportSettingId = 0;
            // Only the key's presence is tested; its value is never read.
            if (singledata.ContainsKey("IsPortabilityProvider"))
            {
                dynamic tagname = ((dynamic)singledata["TagName"]).ToString();

                dynamic tagresponse = await tagmanager.GetTagAsync(selectrequest, tagname);
                long tagId = 0;
                // A missing tag stops the action, and the message asks the user to pick the tag
                // name rather than its display name.
                if (tagresponse.Result != null)
                {
                    tagId = tagresponse.Result.TagId;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Please Select TagName not Display Name");
                }

                // The tag's item record links it to a ticket group through RefId, and without one
                // the action stops.
                var tagItemtag = await tagmanager.GetTagItemTagIdAsync(selectrequest, tagId);
                if (tagItemtag.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Please Create Ticket Group for this Tag to get Issues");
                }

                var GetTicketGroupResponse = await supportmanager.GetTicketGroupAsync(selectrequest, tagItemtag.Result.RefId);
                var TicketGroupId = GetTicketGroupResponse.Result.TicketGroupId;
                supportSettingId = GetTicketGroupResponse.Result.SupportSettingId;
                // The edited entry is serialized back as a one-element list and replaces the
                // "navigationtag" string, so the saved data carries SupportSettingId, TagId and
                // TicketGroupId.
                singledata["SupportSettingId"] = supportSettingId;

                singledata["TagId"] = tagId;
                singledata["TicketGroupId"] = TicketGroupId;
                var lstnavigationTagDetails = new List<object>();
                lstnavigationTagDetails.Add(singledata);
                var final_navigationdata = JsonSerializer.Serialize(lstnavigationTagDetails);
                expando["navigationtag"] = final_navigationdata;

                var emailaddress = expando["emailaddress"].ToString();
                var phonenumber = expando["phonenumber"].ToString();
                var contactmanager = DependencyConfig.Resolve<IContactManager>();

                // For a matching contact, userid and organizationid both take the contact id.
                // Branch, role, city and address are set to "0" or empty placeholders, so the
                // required-field checks below are skipped.
                var existcontact = await contactmanager.GetContactByPhoneEmailAsync(selectrequest, phonenumber, emailaddress);
                if (existcontact.Result != null)
                {
                    var userid = existcontact.Result.ContactId;
                    expando["userid"] = userid;
                    expando["organizationid"] = userid;
                    expando["unibaseid"] = existcontact.Result.UnibaseId;
                    expando["branchid"] = "0";
                    expando["roleid"] = "0";
                    expando["cityid"] = "0";
                    expando["addressname"] = "";
                    expando["zipcode"] = "";
                    expando["addressline1"] = "";
                    expando["addressline2"] = "";
                }
                else
                {
                    // With no contact found, a non-empty message is returned as an error, while an
                    // empty message lets the form continue as a new contact.
                    if (existcontact.Message != "")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", existcontact.Message);
                    }
                }

                // A new contact needs branch, role, city and address name, checked in that order
                // with the first failure returned. For example, branchid "3" with roleid "0" gives
                // "Role Name is Required".
                if (existcontact.Result == null)
                {
                    if (expando["branchid"].ToString()=="0")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Branch Name is Required");
                    } else if (expando["roleid"].ToString() == "0")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Role Name is Required");
                    }
                    else if (expando["cityid"].ToString() == "0")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", "City Name is Required");
                    }
                    else if (expando["addressname"].ToString() == "")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Address Name is Required");
                    }
                }


            } else
            {
                // The stored value goes through its string form and is parsed as Int64, so "12"
                // becomes 12 and non-numeric text throws.
                supportSettingId = Convert.ToInt64(Convert.ChangeType(((dynamic)singledata["SupportSettingId"]).ToString(), typeof(object)).ToString());
            }
            // The support setting provides OrgTypeId, which sets the organization type in both
            // branches below.
            var response = await supportmanager.GetSupportSettingAsync(selectrequest, supportSettingId);
            var userIdNew = expando["userid"].ToString();
            // A userid of "0" means the form names no user, so a membership user is searched by
            // email first and then by phone.
            if(userIdNew == "0")
            {
                var emailaddress2 = expando["emailaddress"].ToString();
                var phonenumber2 = expando["phonenumber"].ToString();
                var contactmanager2 = DependencyConfig.Resolve<IContactManager>();
                var membershipManager = DependencyConfig.Resolve<IMembershipManager>();
                var existcontactResult = await membershipManager.GetUserByPhoneorMailAsync(selectrequest, emailaddress2);
                if (existcontactResult.Result == null)
                {
                    existcontactResult = await membershipManager.GetUserByPhoneorMailAsync(selectrequest, phonenumber2);
                }
                
                if (existcontactResult.Result != null)
                {
                    var finduserid = existcontactResult.Result.UserId;
                    userIdNew =  finduserid.ToString();
                }
            }
            // A non-zero id is used directly as a contact id to load the contact and its default
            // phone number and email.
            if(userIdNew != "0")
            {
                var contactmanager2 = DependencyConfig.Resolve<IContactManager>();
                var organizationmanager2 = DependencyConfig.Resolve<IOrganizationManager>();
                var getcontactresult = await contactmanager2.GetContactAsync(selectrequest, Convert.ToInt64(userIdNew));
                var getcontact_resultt = getcontactresult;
                var getcontactnumberforall = await contactmanager2.getdefautcontactnumberAsync(selectrequest, Convert.ToInt64(userIdNew));
                var getcontact_numberresultt = getcontactnumberforall;
                var getemailresultt = await contactmanager2.getdefautcontactemailAsync(selectrequest, Convert.ToInt64(userIdNew));

                expando["contactid"] = userIdNew.ToString();
                if (getcontact_resultt.Result != null)
                {
                    expando["contactname"] = getcontact_resultt.Result.ContactName;
                }
                if (getcontact_numberresultt.Result != null)
                {
                    expando["contactnumberid"] = getcontact_numberresultt.Result.ContactNumberId;
                    // The submitted phone number is replaced by the contact's default number.
                    expando["phonenumber"] = getcontact_numberresultt.Result.PhoneNumber;
                }
                // An email id of 0 is treated as no email, and the key is left unset.
                if (getemailresultt.Result != null && getemailresultt.Result.ContactEmailId != 0)
                {
                    expando["contactemailid"] = getemailresultt.Result.ContactEmailId;
                }
                // When no contact is found, the null nullable boxes to null, so the ?? gives 0.
                expando["con_installedappid"] = (object)getcontact_resultt.Result?.InstalledAppId ?? 0;
                // Restricted users are sent as an organization owned by the user itself, with the
                // type taken from the support setting; everyone else is sent as a customer.
                if (getcontact_resultt.Result?.IsRestrictedUser == true)
                {
                    expando["organizationtypeid"] = Convert.ToInt32(response.Result.OrgTypeId);
                    expando["organizationid"] = userIdNew.ToString();
                    expando["contact_type"] = (int)SendOrganizationType.Organization;
                }
                else { expando["contact_type"] = (int)SendOrganizationType.Customer; }

            }
            else
            {
                // With no user found, userIdNew is still "0", so organizationid becomes "0" and
                // contact_type 0, and unibaseid gets "0" only if not already set.
                expando["con_installedappid"] = 0;
                expando["contact_type"] = 0;
                expando["organizationtypeid"] = Convert.ToInt32(response.Result.OrgTypeId);
                expando["organizationid"] = userIdNew.ToString();
                if(!expando.ContainsKey("unibaseid"))
                {
                    expando["unibaseid"] = "0";
                }

            }

            // Without a role, the user-role link field is dropped, which includes every case where
            // an existing contact was matched earlier.
            if (expando["roleid"].ToString() == "0")
            {
                expando.Remove("userrole_userid");
            }
            // The returned object is the same dictionary that was edited, with the default primary
            // key value attached.
            responseObject.Obj = expando as ExpandoObject;
            responseObject.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", responseObject);
        }
        /// <summary>
        /// A new list holding only the UpdateContact key, the same key as UniqueId, is built on
        /// each read.
        /// </summary>
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps
        {
            get
            {
                return new List<Unibase.Platform.Keys.UniqueKey>() { Actions.UpdateContact};
            }
        }

    }
}

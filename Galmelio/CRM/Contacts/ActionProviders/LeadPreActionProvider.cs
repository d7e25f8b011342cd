/*
 * Checks and fills in a lead form before it is saved, returning the first error it meets and
 * otherwise the adjusted values with the default primary key. The checks run in a fixed order.
 * Paired fields must differ, and the contact number and email must not already belong to another
 * lead. City names are resolved to ids and the lead type is derived. Then the OTP and name rules
 * are enforced, and integration submissions get a stage, branch, city and designation. Cities are
 * required for any given address, and the organization email is checked for duplicates last.
 */
using Galmelio.CRM.Leads.Enums;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Leads.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class LeadPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "LeadPreAction";

        public string Description => "Duplicate Names Validation";

        public UniqueKey UniqueId => Actions.LeadPreAction;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.LeadPreAction };

        public int ActionType => (int)UniqueEventType.PreActionProvider;
        /// <summary>
        /// Every field read with the indexer must be present in the submitted object, because a
        /// missing key throws. Only cityname, cityname2, otp, isverified, isintegration, city_name
        /// and designation_name are tested with ContainsKey first.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            IDictionary<string, object> dictObj = obj;
            var srequest = SelectRequest.FromRequest(request);
            string leadid = dictObj["leadid"].ToString();
            string email1 = dictObj["organizationemail"].ToString();
            string email2 = dictObj["email"].ToString();
            string phonenumber1 = dictObj["phonenumber"].ToString();
            string phonenumber2 = dictObj["contactnumbers"].ToString();
            // Addresses are upper-cased, so the equality check below ignores case: "12 Main St"
            // and "12 MAIN ST" count as the same. Emails and phone numbers are compared exactly.
            string address1 = dictObj["addressname1"].ToString().ToUpper();
            string address2 = dictObj["addressname2"].ToString().ToUpper();
            string mesage = "";
            // Each pair is compared only when both sides are filled, so leaving one blank skips
            // that check.
            if (!string.IsNullOrEmpty(address2) && !string.IsNullOrEmpty(address1))
            {
                if (address2 == address1)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Enter Different Address");
                }
            }
            if (!string.IsNullOrEmpty(email1) && !string.IsNullOrEmpty(email2))
            {
                if (email2 == email1)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Enter Different Emails");
                }
            }
            if (!string.IsNullOrEmpty(phonenumber1) && !string.IsNullOrEmpty(phonenumber2))
            {
                if (phonenumber1 == phonenumber2)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Enter Different Mobile Numbers");
                }
            }
            // When contactnumbers is filled, the text becomes select * from galmeliocrm_leads
            // where ((contactnumbers = @contactnumbers )  ) and leadid!= @leadid. The query runs
            // only in that case.
            string newsql = "select * from galmeliocrm_leads where ";
            if (!string.IsNullOrEmpty(phonenumber2))
            {
                newsql = newsql + "(";
            }
            if (!string.IsNullOrEmpty(phonenumber2))
            {
                newsql = newsql + "(contactnumbers = @contactnumbers )  ";
            }
            if (!string.IsNullOrEmpty(phonenumber2))
            {
                newsql = newsql + ")";
            }
            // Excluding the current leadid keeps an edited lead from matching its own stored row.
            newsql = newsql + " and leadid!= @leadid";
            
            if (!string.IsNullOrEmpty(phonenumber2))
            {
                List<Parameter> phoneparameters = new List<Parameter>();
                phoneparameters.Add(new Parameter("contactnumbers", phonenumber2));
                // leadid must parse as a whole number here, or Convert.ToInt64 throws
                // FormatException.
                phoneparameters.Add(new Parameter("leadid", Convert.ToInt64(leadid)));
                DataTable executedata = await _dbContext.GetTableAsync(GetConnection(request), newsql, InstructionType.Sql, phoneparameters);
                // Only the first matching row is read, and the save is rejected when that row's
                // contactnumbers value is non-empty.
                if (executedata != null && executedata.Rows.Count > 0)
                {
                    object contactnumbers = executedata.Rows[0]["contactnumbers"];
                    if (!string.IsNullOrEmpty(contactnumbers.ToString()))
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Mobile Number Or Phone Number Already Exists");
                }
            }


            if (!string.IsNullOrEmpty(email2))
            {
                // Applies the same duplicate rule to the personal email, reusing newsql for a
                // fresh statement and the same exclusion of the current lead.
                newsql = "select * from galmeliocrm_leads where  email=@email  and leadid!= @leadid";
                List<Parameter> emailparameters = new List<Parameter>();
                emailparameters.Add(new Parameter("email", email2));
                emailparameters.Add(new Parameter("leadid", Convert.ToInt64(leadid)));
                DataTable executedata = await _dbContext.GetTableAsync(GetConnection(request), newsql, InstructionType.Sql, emailparameters);
                if (executedata != null && executedata.Rows.Count > 0)
                {
                    object email = executedata.Rows[0]["email"];
                    if (!string.IsNullOrEmpty(email.ToString()))
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Email Already Exists");
                }
            }

            if (dictObj.ContainsKey("cityname"))
            {
                string cityname = dictObj["cityname"].ToString();
                if (!string.IsNullOrEmpty(cityname))
                {
                    // Both sides are lower-cased, so "Springfield" matches a stored "SPRINGFIELD".
                    // The first match's cityid is written to cityid1, and when nothing matches,
                    // cityid1 keeps whatever the form sent.
                    string sql = "select * from galmeliocrm_cities where lower(cityname)=@cityname";
                    List<Parameter> cityparameters = new List<Parameter>();
                    cityparameters.Add(new Parameter("cityname", cityname.ToLower()));
                    DataTable citydata = await _dbContext.GetTableAsync(GetConnection(request), sql, InstructionType.Sql, cityparameters);
                    if (citydata != null && citydata.Rows.Count > 0)
                    {
                        object cityid = citydata.Rows[0]["cityid"];
                        dictObj["cityid1"] = cityid;
                    }
                }
            }
            // Same case-insensitive lookup for the second address, writing its result to cityid2
            // instead.
            if (dictObj.ContainsKey("cityname2"))
            {
                string cityname = dictObj["cityname2"].ToString();
                if (!string.IsNullOrEmpty(cityname))
                {
                    string sql = "select * from galmeliocrm_cities where lower(cityname)=@cityname";
                    List<Parameter> cityparameters = new List<Parameter>();
                    cityparameters.Add(new Parameter("cityname", cityname.ToLower()));
                    DataTable citydata = await _dbContext.GetTableAsync(GetConnection(request), sql, InstructionType.Sql, cityparameters);
                    if (citydata != null && citydata.Rows.Count > 0)
                    {
                        object cityid = citydata.Rows[0]["cityid"];
                        dictObj["cityid2"] = cityid;
                    }
                }
            }

            //Lead Type
                if (!string.IsNullOrEmpty(dictObj["organizationname"].ToString()) && !string.IsNullOrEmpty(dictObj["contactpersonname"].ToString()))
                {
                    // Both names filled gives B2BandB2C, and only organizationname filled gives
                    // B2B. Anything else, including both names empty, gives B2C; the both-empty
                    // case is rejected further down.
                    dictObj["leadtype"] = (int)LeadType.B2BandB2C;
                }
                else if (!string.IsNullOrEmpty(dictObj["organizationname"].ToString()))
                {
                    dictObj["leadtype"] = (int)LeadType.B2B;
                    // Forcing isverified to false here also feeds the OTP check below: a B2B lead
                    // that carries a non-empty otp is then always refused.
                    dictObj["isverified"] = false;
                }
                else
                {
                    dictObj["leadtype"] = (int)LeadType.B2C;
                }

            if (dictObj.ContainsKey("otp") && dictObj.ContainsKey("isverified"))
            {
                // When otp is filled, isverified must read as true or false, because
                // Convert.ToBoolean throws on other text.
                if (!string.IsNullOrEmpty(dictObj["otp"].ToString()) && !Convert.ToBoolean(dictObj["isverified"].ToString()))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Otp Not Verified ");
                }
            }

            //To Check Organization Name Or Contact Person Name Should Be Required
            var OrganizationName = dictObj["organizationname"].ToString();
            var ContactPersonName = dictObj["contactpersonname"].ToString();
            // At least one of the two names is required; this runs after the lead type has already
            // been set.
            if (string.IsNullOrEmpty(OrganizationName) && string.IsNullOrEmpty(ContactPersonName))
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "OrganizationName or ContactPersonName Is Required");
            }
            // Assining Lead To Un Assigned Stage
            if (dictObj.ContainsKey("isintegration"))
            {
                // Only the presence of isintegration matters, not its value. The installed leads
                // app is found by name, and its "Un Assigned" stage, when found, becomes the
                // lead's stageid.
                IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
                var LeadInfo = await appManager.GetInstalledAppAsync(srequest, "Galmelio_Platform_Crm_Leads_App_Leads");
                if (LeadInfo != null)
                {
                    IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
                    var stageInfo = await stageManager.GetStageAsync(srequest, LeadInfo.Result.InstalledAppId, "Un Assigned");
                    if (stageInfo.Result != null)
                    {
                        dictObj["stageid"] = stageInfo.Result.StageId;
                    }
                }
                // A branchid of 0 falls back to the default branch of the calling user's contact
                // record. With no such contact, the save fails.
                long branchid = Convert.ToInt64(dictObj["branchid"].ToString());
                if (branchid == 0)
                {
                    IContactManager ContactManager = DependencyConfig.Resolve<IContactManager>();
                    var ContacInfo = await ContactManager.GetContactAsync(srequest, srequest.Identity.UserId);
                    if (ContacInfo.Result != null)
                    {
                        dictObj["branchid"] = ContacInfo.Result.DefaultBranchId;
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Branch Does Not Exist");
                    }

                }

                if (dictObj.ContainsKey("city_name") && dictObj.ContainsKey("designation_name"))
                {
                    string City_Name = dictObj["city_name"].ToString();
                    string DesignationName = dictObj["designation_name"].ToString();

                    // These lookups match names exactly, unlike the lower-cased ones above. A city
                    // found here replaces any cityid1 set earlier from cityname.
                    Select Addresscity = new Select().AllColumns().From("galmeliocrm_cities").Where("cityname", City_Name);
                    List<Parameter> Addressparameters = new List<Parameter>();
                    Addressparameters.Add(new Parameter("cityname", City_Name));
                    var conaddressdt = await GetDataTableAsync(srequest, Addresscity, Addressparameters);

                    Select DesignationData = new Select().AllColumns().From("galmeliocrm_designations").Where("designationname", DesignationName);
                    List<Parameter> Designationparameters = new List<Parameter>();
                    Designationparameters.Add(new Parameter("designationname", DesignationName));
                    var Desig = await GetDataTableAsync(srequest, DesignationData, Designationparameters);
                    // Only the first row of each result is used, and no match leaves cityid1 or
                    // designationid as they were.
                    if (conaddressdt.Rows.Count >= 1)
                    {
                        object CityId = conaddressdt.Rows[0]["cityid"];
                        dictObj["cityid1"] = CityId;
                    }
                    if (Desig.Rows.Count >= 1)
                    {
                        object DesignId = Desig.Rows[0]["designationid"];
                        dictObj["designationid"] = DesignId;
                    }
                }
            }
            // A filled address needs a non-zero city id, either sent by the form or resolved
            // above, and the value must parse as a number.
            if (!string.IsNullOrEmpty(address1))
            {
                string _cityId = dictObj["cityid1"].ToString();
                if (Convert.ToInt64(_cityId) == 0)
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "City1 Is Required");
            }
            if (!string.IsNullOrEmpty(address2))
            {
                string _cityId = dictObj["cityid2"].ToString();
                if (Convert.ToInt64(_cityId) == 0)
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "City2 Is Required");
            }
            
            if (!string.IsNullOrEmpty(email1))
            {
                // The organization email duplicate check runs last, after every other field has
                // been derived, and uses the same exclusion of the current lead.
                newsql = "select * from galmeliocrm_leads where  organizationemail=@organizationemail  and leadid!= @leadid";
                List<Parameter> orgemailparameters = new List<Parameter>();
                orgemailparameters.Add(new Parameter("organizationemail", email1));
                orgemailparameters.Add(new Parameter("leadid", Convert.ToInt64(leadid)));
                DataTable executedata = await _dbContext.GetTableAsync(GetConnection(request), newsql, InstructionType.Sql, orgemailparameters);
                if (executedata != null && executedata.Rows.Count > 0)
                {
                    object email = executedata.Rows[0]["organizationemail"];
                    if (!string.IsNullOrEmpty(email.ToString()))
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Organization Email Already Exists");
                }
            }
            var Returnresponse = new FormActionResponse();
            // The same object goes back for the save, now carrying any derived leadtype,
            // isverified, city, stage, branch and designation values.
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
    }
}

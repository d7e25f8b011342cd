/*
 * Checks a returning visitor in by mobile number when a pre-invite form is submitted. ExecuteAsync
 * adds timestamps to the posted form fields and parses the Captureimage JSON list. For each entry
 * it looks up the visitor by the form's mobile number. The first lookup that finds a visitor
 * decides the outcome: status 1 or 2 is rejected, status 3 updates that visitor's row with the
 * CheckIn stage and can store one carried item, and any other status is an error. The remaining
 * properties are fixed metadata for the form-action framework.
 */
using System.Collections.Generic;
using System;
using System.Dynamic;
using System.Data.Common;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Newtonsoft.Json;
using Galmelio.CRM.Visitors.Managers;
using System.Linq;
using Unibase.Dependency;
using Unibase.Platform.Forms.Providers;
using Newtonsoft.Json.Linq;
using Unibase.Platform.Keys;
using Unibase.Platform.Apps.Managers;
using Galmelio.CRM.Entities;
using Unibase.Core.Helpers;

namespace Galmelio.CRM.Visitors.ActionProviders
{
    public class UpdateVisitorPreInvitePreAction : BaseFormActionProvider,IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.CRM.Visitors.ActionProviders.UpdateVisitorPreInvitePreAction"; }
        }

        public string FormActionName
        {
            get
            {
                return "UpdateVisitorPreInviteForm";
            }
        }

        public string Description
        {
            get
            {
                return "Update Visitor Pre Invite PreAction";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.UpdateVisitorPreInvite;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            var jObject = providerObject.RequestObject;
            FormActionResponse fformObj = new FormActionResponse();
            long visitorId = providerObject.DefaultPKValue;
            var _stageManager = DependencyConfig.Resolve<IStageManager>();
          
            var _visitorManager = DependencyConfig.Resolve<IVisitorManager>();
        
            // Later reads and writes go through this dictionary view of the request object, so the
            // keys added below are made on the form data itself.
            IDictionary<string, dynamic> dictionary = jObject;
            object visitoritems=dictionary.ContainsKey("VisitorItems") ? dictionary["VisitorItems"] : null;
            // Add throws if the key is already present, so the posted form must not carry
            // lastupdateddate or checkindate.
            dictionary.Add("lastupdateddate", DateTime.Now);
            dictionary.Add("checkindate", DateTime.Now);
            // The Captureimage field is required. Its text must be a JSON array of objects, and
            // each object must have an image field.
            var base64Data = dictionary["Captureimage"].ToString();
            var visitor = JsonHelper.DeserializeJson<List<ExpandoObject>>(base64Data);
            for (int i = 0; i < visitor.Count; i++)
            {
                var visitorEntry = visitor[i];
                IDictionary<string, dynamic> dictionary2 = visitorEntry as IDictionary<string, dynamic>;

                // Only the image changes from one entry to the next. The mobile number, ids and
                // purpose below come from the outer form, so each iteration repeats the same
                // lookup.
                var image = Convert.ChangeType(dictionary2["image"].ToString(), typeof(string)).ToString();
                var mobile = dictionary["mobilenumber"].ToString();
                // Convert.ChangeType to long throws FormatException when the field text is not a
                // whole number, for example "abc". That aborts the action before any lookup.
                var employeeId = Convert.ChangeType(dictionary["employeeid"].ToString(), typeof(long));
                var cityId = Convert.ChangeType(dictionary["cityid"].ToString(), typeof(long));
                var visitorNumber = Convert.ChangeType(dictionary["visitornumberid"].ToString(), typeof(long));
                var purposeOfVisit = Convert.ChangeType(dictionary["purposeofvisit"].ToString(), typeof(long));
                long VisitorId = 0;
                var VisitorByMobile = await _visitorManager.VisitorsbyMobileNumberAsync(sRequest,mobile);
                int refStatusId = 0;
                string statusName = "";
                // When no visitor matches the mobile number, the loop goes on to the next entry.
                // Every branch inside this block returns.
                if (VisitorByMobile.Result != null)
                {
                    refStatusId = VisitorByMobile.Result.RefStatusId;
                    VisitorId = VisitorByMobile.Result.VisitorId;
                    // Only status 3 reaches the update. Statuses 1 and 2 are reported as an
                    // existing visitor, and any other value falls to the not-found error.
                    if (refStatusId == 1 || refStatusId == 2)
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Visitor Already Exists");
                    else if (refStatusId == 3)
                    {
                        var agreementStatus = VisitorByMobile.Result.Agreement;
                        VisitorByMobile.Result.Agreement = agreementStatus;
                        dictionary["agreement"] = true;
                        dictionary["visitorid"] = VisitorId;
                        dictionary["visitoremailid"] = VisitorByMobile.Result.VisitorEmailId;
                        dictionary["visitornumberid"] = VisitorByMobile.Result.VisitorNumberId;
                        var userName = VisitorByMobile.Result.FullName;
                        var objUser = new Select("unibasecmn_users").AllColumns().Where("username", userName);
                        List<Parameter> lstparam = new List<Parameter>();
                        lstparam.Add(new Parameter("@username", userName));
                        var result = await GetDataTableAsync(sRequest, objUser, lstparam);
                        statusName = "CheckIn";
                        var installedAppId = VisitorByMobile.Result.Installedappid;
                        // The new stage id is the stage named CheckIn for the visitor's own
                        // installed app. A missing stage makes the Result access throw.
                        var resultObj = await _stageManager.GetStageByStageStatusAsync(sRequest, installedAppId, statusName);
                        var stagedetails = resultObj.Result.StageId;
                        var cDate = DateTime.Now;
                        // The agreement column keeps the visitor's stored agreement value, not the
                        // true written into the form dictionary above. typeofvisitor is always
                        // written as 1.
                        Dictionary<string, object> updatevisitor = new Dictionary<string, object>();
                        updatevisitor.Add("employeeid", employeeId);
                        updatevisitor.Add("checkindate", DateTime.Now);
                        updatevisitor.Add("photourl", image);
                        updatevisitor.Add("cityid", cityId);
                        updatevisitor.Add("typeofvisitor", 1);
                        updatevisitor.Add("stageid", stagedetails);
                        updatevisitor.Add("agreement", agreementStatus);
                        updatevisitor.Add("purposeofvisit", purposeOfVisit);
                        updatevisitor.Add("lastupdateddate", DateTime.Now);
                        // The item is inserted before the visitor row is updated. If the update
                        // then fails, the item row has already been saved.
                        if (dictionary.ContainsKey("VisitorItems"))
                        {
                            var visitorItemsJson = dictionary["VisitorItems"].ToString();
                            var visitoritemobj = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(visitorItemsJson);
                            // Only the first element of the VisitorItems list is saved, so the
                            // list must contain at least one entry with all four fields.
                            var itemname = visitoritemobj[0]["visitoritemname"].ToString();
                            var serialNumber = visitoritemobj[0]["serialnumber"].ToString();
                            // Convert.ToInt64 on the text throws FormatException for a non-integer
                            // quantity such as "2.5".
                            var quantity = Convert.ToInt64(visitoritemobj[0]["quantity"].ToString());
                            var brandName = visitoritemobj[0]["brand"].ToString();
                            // IsNewEntity with an identity key and Id 0 makes SaveAsync insert a
                            // new row whose visitoritemid comes from the database.
                            var entityOptions = new EntityOptions { IsIdentity = true, IsNewEntity = true, TableName = "galmeliocrm_visitoritems", PkColumn = "visitoritemid", IsExcludeFromAudit = false, Id = 0 };

                            dynamic obVisitorItems = new Dictionary<string, object>();
                            obVisitorItems.Add("visitorid", VisitorId);
                            obVisitorItems.Add("visitoritemname", itemname);
                            obVisitorItems.Add("quantity", quantity);
                            obVisitorItems.Add("brand", brandName);
                            obVisitorItems.Add("serialnumber", serialNumber);
                            var objVisitorItem = await Unibase.Platform.Managers.BaseManager._repository.SaveAsync(request, entityOptions, obVisitorItems);
                        }
                        // The update is filtered on the visitorid returned by the mobile lookup,
                        // so it changes only that visitor's row.
                        var updateVisitorInfo = new Unibase.Data.Sql.Update("galmeliocrm_visitors").Values(updatevisitor).Where(Unibase.Data.Expressions.Exp.Eq("visitorid", VisitorId));
                        await Unibase.Platform.Managers.BaseManager._repository.ExecuteAsync(request, updateVisitorInfo);

                        fformObj = new FormActionResponse();
                        fformObj.Obj = null;
                        fformObj.PkValue = 0;
                        // The success response carries no object and a PkValue of 0, because the
                        // action updates an existing visitor rather than creating one.
                        return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", fformObj);
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "No visitor information found");
                    }
                }
            }

            // This error is returned when the Captureimage list is empty or when no lookup
            // returned a visitor.
            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "No visitor information found");
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // The applied key is UpdateVisitorBeenHere, which differs from the
                // UpdateVisitorPreInvite key returned by UniqueId.
                return new List<UniqueKey> { Actions.UpdateVisitorBeenHere };
            }
        }
    }
}

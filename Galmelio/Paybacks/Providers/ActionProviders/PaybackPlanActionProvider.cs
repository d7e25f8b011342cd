/*
 * Handles the Paybacks form action when a coupon plan is saved. It first picks a workflow stage
 * for the plan and writes that stage id onto the coupon plan row. The stage is the one named in
 * the request or, when no name is sent, a stage called "Active", or else the first stage from the
 * flagged stage list. When the plan item's __Id is zero, it then inserts a plan item row and, for
 * a non-zero tag, one plan contact row per tagged item. Last, it sums the percentages in the
 * coupon incentives JSON and returns a 417 error if they exceed 100. Otherwise it returns the
 * request object with the default primary key.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System.Linq;
using Unibase.Platform.Forms.Managers;
using System.Collections;
using Newtonsoft.Json;
using System;
using Galmelio.CRM;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
   /// <summary>
   /// All the work is done in ExecuteAsync; the properties below only identify the provider and the
   /// action it belongs to.
   /// </summary>
   public class PaybackPlanActionProvider : BaseFormActionProvider, IFormActionProvider
   {        
        public string ControllerClass => "Galmelio.Paybacks.Providers.ActionProviders.PaybackPlanActionProvider";

        public string FormActionName => "Paybacks";

        public string Description => "Paybacks Action Provider";

        public UniqueKey UniqueId => Actions.PayBacks;

        public int ActionType => 2;
      #region "Public Methods"

        /// <summary>
        /// Reads its input from providerObject.RequestObject, which must be a dictionary holding
        /// DocParameters and RequestObj. DocParameters is a list of DocParameter with a
        /// galmeliopaybacks_couponplans entry. RequestObj holds the submitted field values, which
        /// must include itemid and tagid.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,FormActionProviderObject providerObject)
        {
            dynamic IdValue = providerObject.IdValue;
            var RequestObject = providerObject.RequestObject;
            var DocParametersList = providerObject.DocParametersList;
            long DefaultPKValue = providerObject.DefaultPKValue;
            var select = SelectRequest.FromRequest(request);
            var collRequestObj = RequestObject as IDictionary<string, dynamic>;
            List<DocParameter> lstDocParams;
            lstDocParams = collRequestObj["DocParameters"];
            dynamic Stage = "";
            dynamic ParentParameters = "";
            string ParentPrimaryKeyColumn = "";
            dynamic ParentDefaultPkValue = 0;
            dynamic WfStageId = 0;
            // The coupon plan entry supplies the table name, primary key column, key value and key
            // datatype used by the stage update below.
            var DocParamObj_Parent = lstDocParams.Find(x => x.DocType == "galmeliopaybacks_couponplans");

            var lstContainers = collRequestObj["RequestObj"] as System.Collections.Generic.IDictionary<string, object>;

            var installedAppM = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();

            // Stage handling runs only when RequestObj is a dictionary; the later steps read the
            // same dictionary again, under the name couponIncentivesData.
            if (lstContainers != null)
            {
               
                var getApps = await installedAppM.GetInstalledAppsAsync(select);

                // The installed coupon plans app is found by its unique id, and its InstalledAppId
                // scopes every stage lookup below.
                var installedApp = getApps.Result.Find(x => x.UniqueId == "Galmelio_Paybacks_Coupons_CouponPlans_App_CouponPlans");
                var getInstalledApp = await installedAppM.GetInstalledAppAsync(select, installedApp.InstalledAppId);

                var WorkFlowManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IStageManager>();

                //Stage Details Start
                if (lstContainers.ContainsKey("stagename"))
                {
                    // A null or empty stage name, or a name with no matching stage, leaves
                    // WfStageId at 0, and that 0 is still written to the plan.
                    if (lstContainers["stagename"] != null && lstContainers["stagename"].ToString() != "")
                    {
                        Stage = await WorkFlowManager.GetStageAsync(select, getInstalledApp.Result.InstalledAppId, lstContainers["stagename"].ToString());

                        if (Stage.Result != null)
                        {

                            // Only an existing stageid key in the request is overwritten; the key
                            // is never added.
                            if(lstContainers.ContainsKey("stageid"))
                            lstContainers["stageid"] = Stage.Result.StageId;

                            // WfStageId is taken from the found stage, whether or not the request
                            // has a stageid key.
                            WfStageId = Stage.Result.StageId;
                        }
                    }
                }
                else
                {
                    // Without a stage name, two lists are fetched: one with the true flag, whose
                    // first entry is the default, and the full list, which is searched by name.
                    Stage = await WorkFlowManager.GetStagesAsync(select, getInstalledApp.Result.InstalledAppId, true);

                    var GetStage = await WorkFlowManager.GetStagesAsync(select, getInstalledApp.Result.InstalledAppId);
                    foreach (var stage in GetStage.Result)
                    {
                        if (stage.StageName == "Active")
                        {
                            // The stage named "Active" overrides the id of the first stage
                            // returned with the true flag; if several stages share that name, the
                            // last one wins. If the true-flag call returns no stages, only
                            // WfStageId is set.
                            if (Stage.Result.Count > 0)
                            Stage.Result[0].StageId = stage.StageId;
                            WfStageId = stage.StageId;
                        }
                    }

                    // Example: the flagged call returns a stage with id 5 and the full list has
                    // Active with id 9. The loop rewrites the first entry to 9, so stageid and
                    // WfStageId both end as 9; with no Active stage they end as 5.
                    if (Stage.Result.Count > 0)
                    {
                        if (lstContainers.ContainsKey("stageid"))
                        lstContainers["stageid"] = Stage.Result[0].StageId;

                        // WfStageId is taken from the first stage, whether or not the request
                        // has a stageid key.
                        WfStageId = Stage.Result[0].StageId;
                    }
                }
                //Stage Details End

                /*We should not use ID and __Id columns, as they hold either Planid or itemid, rather we should use Primary key only, to fetch the pk column value*/

                var update = new Update(DocParamObj_Parent.DocType);
                dynamic fields = new Dictionary<string, dynamic>();

                ParentParameters = (IDictionary<string, object>)DocParamObj_Parent.Parameters;
                ParentPrimaryKeyColumn = DocParamObj_Parent.PrimaryKeyColumn;
                // The plan's key is read from its parameters by PrimaryKeyColumn, turned to a
                // string, then converted to the type Type.GetType resolves from
                // Pk_DatatypeUniqueKey. This gives the Where clause a value of the column's own
                // type.
                ParentDefaultPkValue = Convert.ChangeType(((IDictionary<string, object>)DocParamObj_Parent.Parameters)[ParentPrimaryKeyColumn].ToString(), Type.GetType(DocParamObj_Parent.Pk_DatatypeUniqueKey));
                fields.Add("stageid", WfStageId);
                // Sets stageid only on the coupon plan row whose primary key equals that value.
                update.Values(fields).Where(Exp.Eq(ParentPrimaryKeyColumn, ParentDefaultPkValue));
                var result = await BaseManager._repository.ExecuteAsync(request, update);
            }
            
            var docTypeM = Unibase.Dependency.DependencyConfig.Resolve<IDocTypeManager>();
            var DocTypes = await docTypeM.GetDocTypesAsync(select);

            // The same coupon plan entry is looked up again, so this part works whether or not the
            // stage block ran.
            var lstItemCategory = lstDocParams.Find(x => x.DocType == "galmeliopaybacks_couponplans");
            dynamic PlanItemParameters = (IDictionary<string, object>)lstItemCategory.Parameters;
            string PlanPrimaryKeyColumn = lstItemCategory.PrimaryKeyColumn;
            dynamic PlanPkValue = Convert.ChangeType(((IDictionary<string, object>)lstItemCategory.Parameters)[PlanPrimaryKeyColumn].ToString(), Type.GetType(lstItemCategory.Pk_DatatypeUniqueKey));

            //value should be converted according to datatype otherwise exception will be thrown
            dynamic PKValueItem = Convert.ChangeType(PlanItemParameters["__Id"], Type.GetType(lstItemCategory.Pk_DatatypeUniqueKey));
            // CouponPlanId is the plan key as a long, stored as the plan reference on the item and
            // contact rows.
            long CouponPlanId = Convert.ToInt64(PlanPkValue);

            var couponIncentivesData = collRequestObj["RequestObj"] as IDictionary<string, object>;
            // itemid and tagid are read as strings and parsed to long; a tagid of 0 later skips
            // the contact rows.
            var ItemId = Convert.ToInt64(couponIncentivesData["itemid"].ToString());
            var TagId = Convert.ToInt64(couponIncentivesData["tagid"].ToString());

            bool IsNewEntity;
            // An __Id of 0 marks an unsaved plan item. Any other value skips every insert and the
            // percentage check, going straight to the success response.
            if (Convert.ToInt64(PKValueItem) == 0)
            {
                IsNewEntity = true;
            }
            else
            {
                IsNewEntity = false;
            }
            if (IsNewEntity)
            {

                // Insert options for galmeliopaybacks_couponplanitems, with planitemid as an
                // identity key and auditing left on.
                var entityOptions = new EntityOptions
                {
                    Id = 0,
                    IsIdentity = true,
                    IsNewEntity = IsNewEntity,
                    TableName = "galmeliopaybacks_couponplanitems",
                    PkColumn = "planitemid",
                    IsExcludeFromAudit = false
                };

                dynamic values = new Dictionary<string, dynamic>();

                values.Add("planitemid", 0); //0 because, it has been identity, will be generated automatically
                values.Add("couponplanid", CouponPlanId);
                values.Add("itemid", ItemId);
                values.Add("tagid", TagId);
                values.Add("__Id", 0);
                values.Add("__IsNewEntity", IsNewEntity);
                values.Add("statusid", 0);

                var saveResult = await BaseManager._repository.SaveAsync(request, entityOptions, values);

                dynamic contactValues = new Dictionary<string, dynamic>();

                var PlanContactDocParameters = DocTypes.Result.Find(x => x.DocTypeName == "galmeliopaybacks_couponplancontacts");
                var PlanContactPkProperty = await docTypeM.GetDocPropertyByDocTypeIdAsync(select, PlanContactDocParameters.DocTypeId);
                var PlanContactPk = PlanContactPkProperty.Result.Find(x => x.DocPropertyName == "plancontactid");

                if (TagId != 0)
                {
                    var tagManager = Unibase.Dependency.DependencyConfig.Resolve<ITagManager>();
                    var getTags = await tagManager.GetTagItemsByTagIdAsync(select, TagId);

                    // Each tagged item becomes one plan contact row, with its RefId stored as
                    // contactid; a tag with no items inserts nothing.
                    foreach (var tag in getTags.Result)
                    {

                        var contactEntityOptions = new EntityOptions
                        {
                            Id = 0,
                            IsIdentity = true,
                            IsNewEntity = IsNewEntity,
                            TableName = "galmeliopaybacks_couponplancontacts",
                            PkColumn = "plancontactid",
                            IsExcludeFromAudit = false
                        };

                        contactValues.Add("plancontactid", 0); //0 because, it has been identity, will be generated automatically
                        contactValues.Add("couponplanid", CouponPlanId);
                        contactValues.Add("tagid", TagId);
                        contactValues.Add("contactid", tag.RefId);
                        contactValues.Add("__Id", 0);
                        contactValues.Add("__IsNewEntity", IsNewEntity);
                        contactValues.Add("statusid", 0);

                        var contactResult = await BaseManager._repository.SaveAsync(request, contactEntityOptions, contactValues);
                        // The one dictionary is reused for every tagged item, so it is cleared
                        // after each save; without this, the next Add would throw on a duplicate
                        // key.
                        contactValues.Clear();
                    }
                  
                }

                // The incentive check runs only for a new item, and only after the item and
                // contact saves above.
                if (couponIncentivesData.ContainsKey("couponincentives"))
                {
                    var contactIncentives = couponIncentivesData["couponincentives"].ToString();
                    double totalPercentage = 0;
                    if (contactIncentives.Length > 0)
                    {
                        // The text is parsed as a JSON list of objects only if it contains
                        // "percentage". Each object must then have a percentage key, and empty
                        // values are skipped.
                        if (contactIncentives.Contains("percentage"))
                        {
                            var DeSerializedValue = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(contactIncentives);
                            if (DeSerializedValue.Count > 0)
                            {
                                for (int i = 0; i < DeSerializedValue.Count; i++)
                                {
                                    var percnt_deserializaed = DeSerializedValue[i]["percentage"].ToString();
                                    if (percnt_deserializaed != "")
                                    {
                                        var percnt = double.Parse(percnt_deserializaed);
                                        totalPercentage += percnt;
                                    }
                                }
                            }
                        }
                    }
                    // Example: percentages 60, "" and 50 sum to 110, which returns the error; a
                    // total of exactly 100 passes.
                    if(totalPercentage > 100)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417","Percentage cannot be not greater than 100.");
                    }
                    
                }
            }

            // The response carries the request object, including any stageid overwrite made above,
            // with DefaultPKValue as the key.
            var formActionResponse = new FormActionResponse()
            {
                Obj = RequestObject as ExpandoObject,
                PkValue = DefaultPKValue,
            };

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formActionResponse);

        }
        /// <summary>
        /// A new list holding only Actions.PayBacks is built on each read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.PayBacks };
        #endregion
    }
}

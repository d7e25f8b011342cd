/*
 * Runs as the "Lob" form action after a line-of-business record is submitted. It reads the stored
 * lob id from the document parameters. When the submitted form's own lobid is zero, it seeds two
 * default branch settings, one for sales orders and one for purchase orders, by loading each
 * settings form through the form manager and saving a dynamic record to it. Whether or not seeding
 * happens, it then returns the incoming request object and the default primary key as a success
 * response.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Constants;
using Unibase.Platform.Forms.Requests;

namespace Galmelio.CRM.Companies.ActionProviders
{
    /// <summary>
    /// The properties only return constant values, and ExecuteAsync holds all the behaviour.
    /// </summary>
    public class LobActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Unibase.CRM.Providers.ActionProviders.LobActionProvider";
            }
        }
        public string FormActionName
        {
            get
            {
                return "Lob";
            }
        }
        public string Description
        {
            get
            {
                return "Lob ActionProvider";
            }
        }
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.Lob;
            }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }
        /// <summary>
        /// Expects providerObject.RequestObject to be dictionary-backed and to hold "RequestObj" as
        /// an ExpandoObject and "DocParameters" as a List&lt;DocParameter&gt;; the casts below
        /// throw if either key is missing or holds another type.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            var srequest = SelectRequest.FromRequest(request);


            IDictionary<string, object> dictObj = obj;
            dynamic req = (ExpandoObject)dictObj["RequestObj"];
            IDictionary<string, object> req1 = req;
            var docParameters = (List<DocParameter>)dictObj["DocParameters"];

            // Find returns null when no galmeliocmn_lobs parameter is present, and the next line
            // then throws.
            var lobinfo = (DocParameter)docParameters.Find(x => x.DocType == "galmeliocmn_lobs");

            // LobId comes from the saved document parameter rather than the submitted form, so the
            // seeded settings are linked to the stored lob record.
            long LobId = Convert.ToInt64(lobinfo.Parameters["lobid"]);
            string VersionGuid = lobinfo.Parameters["versionguid"].ToString();

            // The submitted lobid goes through a string and is converted to Int64; zero selects
            // the seeding branch, and any other value skips straight to the response.
            dynamic Form_LobId = Convert.ChangeType(Convert.ToString(req1["lobid"]), System.Type.GetType("System.Int64"));

            IFormManager _formmanager = DependencyConfig.Resolve<IFormManager>();
            if (Form_LobId == 0)
            {
                var UpdateGuids = new string[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
                // These arrays are parallel and are all indexed by the loop counter, so they must
                // keep the same length as UniqueIds: index 0 gives the sales order setting with
                // "DC First" and index 1 the purchase order setting with "GRN First".
                var SettingNames = new string[] { "Galmelio_Extension_Transact_Orders_Setting_SalesOrder", "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder" };
                var UniqueIds = new string[] { "Galmelio_Transact_Lob_BranchSettings_Form_SalesOrder_CreateForm", "Galmelio_Transact_Lob_BranchSettings_Form_PurchaseOrder_CreateForm" };
                var OrderTypeIds = new int[] { (int)ExtensionOrderType.SalesOrder, (int)ExtensionOrderType.PurchaseOrder };
                var SettingValues = new string[] { "DC First", "GRN First" };

                // Stays 0 when the caller's identity carries no branchid setting.
                long branchid = Convert.ToInt64(0);
                if (srequest.Identity.GetSetting("branchid") != null)
                {
                    branchid = Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue);
                }
                for (var s = 0; s < UniqueIds.Length; s++)
                {
                    // A fresh ExpandoObject on each pass keeps the sales and purchase records from
                    // sharing field values.
                    dynamic expando = new ExpandoObject();
                    expando.branchids = branchid;
                    expando.lobid = LobId;
                    expando.ordertypeid = OrderTypeIds[s];
                    expando.settingname = SettingNames[s];
                    expando.settingvalue = SettingValues[s];
                    expando.compositepricetype = "None";
                    expando.deviationquantity = 0d;
                    expando.autocreate = false;
                    expando.branchsettingid = 0;
                    expando.calculatetax = true;

                    var FormInfo = await _formmanager.GetFormAsync(srequest, UniqueIds[s]);
                    
                    // A settings form that is not found is skipped without error, and the save
                    // result is not inspected, so a failed save still ends in the success response
                    // below.
                    if (FormInfo != null)
                    {
                        var res = await _formmanager.SaveDynFormAsync(request, FormInfo.Result.FormId, expando);

                    }
                }
                       
            }



            #region FormActionResponse - This object is for setting response

            // This object we are setting PK value in that response
            FormActionResponse formAction_res = new FormActionResponse();

            // This object we are only for send back data to calling controller.
            formAction_res.Obj = dictObj as ExpandoObject;
            // The primary key returned is the default value passed in, unchanged by this action.
            formAction_res.PkValue = defaultPKValue;

            #endregion

            #region ActionResponse - This response we send back to action caller.
            // data we are sending back to controller



            return ActionResponse<FormActionResponse>.
                     CreateSuccessResponse("Lob Saved Successfully",
                                           formAction_res);

            #endregion
        }

        # region AppliedApps

        /// <summary>
        /// Builds a new empty list on every read.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>();
            }
        }

        #endregion

    }
}

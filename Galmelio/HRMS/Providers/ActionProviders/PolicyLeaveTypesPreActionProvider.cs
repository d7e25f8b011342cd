/*
 * Before a policy leave type form is processed, copies the leave type currently stored for the
 * submitted policy type into the form object. The form-level ExecuteAsync unpacks the provider
 * object and forwards its parts to the detailed overload. That overload reads policytypeid and
 * selects matching rows from galmeliohrms_policyleavetypes. If a row exists, it adds the first
 * row's leavetypeid as oldleavetypeid. The same object is returned together with the default key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Platform.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Dependency;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using static Galmelio.HRMS.Resources;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    class PolicyLeaveTypesPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "Policy Leave Types Pre Action";

        public string Description => "Policy Leave Types Pre  ActionProvider";

        public UniqueKey UniqueId => Actions.PolicyLeaveTypesPre;

         public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList,  long defaultPKValue)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            //Assigning ExpandoObject into dictionary. If any change occurs in dictionary those changes will apply to ExpandoObject
           IDictionary<string, dynamic> dictObj = obj;

            
            // policytypeid must be present and numeric; a value of 0 skips the lookup and returns
            // the object unchanged.
            long policytypeid =  Convert.ToInt64(dictObj["policytypeid"].ToString());
                    if (policytypeid != 0)
                    {
                      Exp whereclause3 = Exp.Eq("policytypeid", policytypeid);
                        
                        // The select is parameterized: ToString gives the SQL text and
                        // GetParameters the bound values for the default dialect, and both are
                        // passed to GetDataTableAsync.
                        var Select_sql3 = new Select().AllColumns().From("galmeliohrms_policyleavetypes").Where(whereclause3);
                        var Sql3 = Select_sql3.ToString();
                        var param3 = Select_sql3.GetParameters(SqlDialect.Default());

                        var dt = await GetDataTableAsync(srequest, Sql3, param3);
                     if (dt.Rows.Count > 0)
                     {
                          // Only the first row is read, so if several rows share the policy type,
                          // the row order from the query decides which leavetypeid is kept.
                          long oldleavetypeid = Convert.ToInt64(dt.Rows[0]["leavetypeid"].ToString());


                          // An oldleavetypeid already in the object is kept rather than
                          // overwritten by the stored value.
                          if (!dictObj.ContainsKey("oldleavetypeid"))
                          {
                              dictObj["oldleavetypeid"] = oldleavetypeid;
                          }

                     }
                      
                    }


            FormActionResponse Returnresponse = new FormActionResponse();
            // The cast yields the same ExpandoObject that came in, now carrying any added
            // oldleavetypeid.
            Returnresponse.Obj = (object)dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);

        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Passes IdValue, RequestObject, DocParametersList and DefaultPKValue from the
            // provider object straight into the detailed overload.
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList,providerObject.DefaultPKValue);
        }
        
        /// <summary>
        /// Unlike the LOP provider's empty list, this action lists its own key as its applied app.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.PolicyLeaveTypesPre };
    }

    
    
}

/*
 * Guards a customer's stage change before it is applied. OnChangingAsync loads the target stage by
 * the new id and requires the organization found by the version guid. Only for target stages whose
 * reference status is 3 does it find the organization's manager through a SQL join, blocking the
 * change when that employee's reference status is 5 or 6. Each failed lookup returns an error
 * response, and otherwise the result is success; OnChangedAsync returns null, so nothing runs
 * after the change.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Managers;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class CustomerStagePreActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Unibase.Platform.Providers.ActionProviders.CustomerStagePreAction";

        public string FormActionName => "CustomerStagePreAction";

        public string Description => "CustomerStagePreAction";
        public int ActionType => 1;

        public UniqueKey UniqueId => Actions.CustomerStagePre;

        public Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }

        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;

            // A single select request built from the action request is reused for every manager
            // call below.
            var srequest = (SelectRequest)SelectRequest.FromRequest(request);

            var _stagemanager = DependencyConfig.Resolve<IStageManager>();
            IOrganizationManager _organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            IContactManager _EmployeeManager = DependencyConfig.Resolve<IContactManager>();

            // The stage is read by obj.NewId, the stage being moved to; a missing stage ends with
            // "Stage Not Found" before any other lookup runs.
            var stageInfo = await _stagemanager.GetStageAsync(srequest, obj.NewId);
            
            if(stageInfo.Result!=null)
            {
                int refStatusId = stageInfo.Result.RefStatusId;
                var stagename =  stageInfo.Result.StageName;

                var organizationInfo = await _organizationManager.GetOrganizationByGuidAsync(srequest, Versionguid);
                long OrganizationId = 0;
                if (organizationInfo.Result == null)
                {
                    return ActionResponse.CreateErrorResponse("1", "Organization not found");
                }

                // The employee check runs only for this stage status; any other target stage
                // passes once both the stage and the organization exist.
                if (refStatusId == 3)
                {
                    //Check Status  in employee
                    var select = new Select()
               .From("galmeliocrm_managers m")
               .InnerJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "m.contactaddressid"))
                      .InnerJoin("galmeliocrm_organizations org", Exp.EqColumns("org.organizationid", "ca.contactid"))
               .InnerJoin("galmeliocrm_employees emp", Exp.EqColumns("emp.employeeid", "m.employeeid"))
                   .Where("org.organizationid", organizationInfo.Result.OrganizationId)
               .Columns("m.employeeid");

                    string Sql = select.ToString();

                    // ExecuteScalarAsync reads a single value, so when several managers match,
                    // only one employee id is checked; the db context and the connection come from
                    // the base provider.
                    long EmployeeId = await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(request), Sql, InstructionType.Text, select.GetParameters(SqlDialect.Default()));



                   var EmployeeInfo = await _EmployeeManager.GetEmployeeAsync(srequest, EmployeeId);

                    if (EmployeeInfo.Result != null)
                    {
                        int RefStatusId = EmployeeInfo.Result.RefStatusId;

                        // Employee status 5 or 6 rejects the move, and the error message appends
                        // that employee's stage name.
                        if (RefStatusId == 5 || RefStatusId == 6)
                        {
                            return ActionResponse.CreateErrorResponse("1", "Customer cannot be moved to Confirm stage because the salesperson stage :" + EmployeeInfo.Result.StageName);
                        }
                    }
                    else
                    {
                        return ActionResponse.CreateErrorResponse("1", "Manager Not Found");
                    }

                }
            }
            else
            {
                return ActionResponse.CreateErrorResponse("1", "Stage Not Found");
            }
            return ActionResponse.CreateSuccessResponse("Success");
        }
    }

}

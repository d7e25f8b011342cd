/*
 * Blocks an employee's stage change when the target stage is the one the error message calls
 * Relieved (RefStatusId 5) and the employee still has open work. OnChangingAsync loads the target
 * stage by the new id and the employee by the version guid. It then runs six scalar SQL queries
 * keyed on the employee id: cheque, cash and other-mode payment amounts, reporting employees,
 * managed customers and active trips. Any positive result adds a reason to one combined error.
 * OnChangedAsync does no work.
 */
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System.Collections.Generic;
using System.Linq;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Exposes the stage pre-action through the action-provider properties below, and does its
    /// database work through _dbContext and GetConnectionAsync from BaseDocPropertyActionProvider.
    /// </summary>
    public class EmployeeStagePreAction : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        #region [IActionProvider Members]

        public string ControllerClass => "Unibase.Platform.Providers.ActionProviders.EmployeeStagePreAction";

        public string FormActionName => "EmployeeStagePreAction";
        public string Description => "EmployeeStagePreAction";
        public int ActionType => 1;

        public UniqueKey UniqueId => Actions.EmployeeStagePre;

        #endregion

        #region [IDocPropertyActionProvider Members]

        public Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }

       
        /// <summary>
        /// Returns an error for a missing stage or employee or for any blocker, and success
        /// otherwise, including every target stage whose RefStatusId is not 5.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            // Versionguid identifies the employee record. Only NewId, the target stage, is used
            // for the lookup; OldId is read but not used.
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;

            
            // The same SelectRequest is passed to every manager call so each lookup runs in the
            // caller's request context.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IStageManager _stagemanager = DependencyConfig.Resolve<IStageManager>();
            IOrganizationManager _organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            IContactManager _EmployeeManager = DependencyConfig.Resolve<IContactManager>();

            // An unknown target stage id skips all checks and falls to the "Stage Not Found" error
            // in the else branch.
            var stageInfo = await _stagemanager.GetStageAsync(srequest, obj.NewId);
            if (stageInfo.Result != null)
            {
                var EmpInfo = await _EmployeeManager.GetEmployeeByGuidAsync(srequest, Versionguid);
                if (EmpInfo.Result == null)
                {
                    return ActionResponse.CreateErrorResponse("1", "Employee not found");
                }
                // EmployeeId, not the guid, is the key spliced into every query below, matched
                // against createdby, managerid or employeeid.
                long EmployeeId = EmpInfo.Result.EmployeeId;
                // Only a move into a stage with RefStatusId 5 runs the blocker queries; every
                // other target stage goes straight to success.
                if (stageInfo.Result.RefStatusId == 5)
                {
                    // Cheque total: for each payment-mode 2 journal line, takes the debit when
                    // credit is 0 or less and the credit when debit is 0 or less, so a line with 100
                    // debit and 0 credit counts as 100.
                    string chequesql = "select sum(CASE WHEN galmeliotransact_journalentries.credit <= 0::numeric THEN galmeliotransact_journalentries.debit " +
                    " WHEN galmeliotransact_journalentries.debit <= 0::numeric THEN galmeliotransact_journalentries.credit ELSE 0.00 " +
                    " END ) as ChequePaymentAmount from GalmelioTransact_Payments p " +
                    " inner join   GalmelioTransact_Journals j on p." + "PaymentId" + "=j." + "JournalId" + "" +
                    " inner join unibase_Stages s on p." + "StageId" + "=s." + "StageId" + "" +
                    " and lower (s.stagename) not in('confirmed') left outer join unibase_StageStatus ss on " +
                    " s.StageStatusId=ss.StageStatusId and lower ( ss.stagestatusname ) in ('draft','active') inner join " +
                    " galmeliotransact_journalentries on p.paymentid=galmeliotransact_journalentries.journalid and galmeliotransact_journalentries.paymentmodeid=2 " +
                    " and  p.createdby=" + EmployeeId.ToString();
                    // Each query opens its connection through its own GetConnectionAsync call, and
                    // the queries run one after another.
                    var chequeAmount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), chequesql);
                    // Sums cash lines (payment mode 1) with the same debit-or-credit rule as the
                    // cheque query, and also skips journals whose TotalAmount is 0.
                    string cashsql = "select sum(CASE WHEN galmeliotransact_journalentries.credit <= 0::numeric THEN galmeliotransact_journalentries.debit " +
                    " WHEN galmeliotransact_journalentries.debit <= 0::numeric THEN galmeliotransact_journalentries.credit ELSE 0.00 " +
                    " END )  as CashPaymentAmount from GalmelioTransact_Payments p inner join GalmelioTransact_Journals j " +
                    " on p." + "PaymentId" + "=j." + "JournalId" + "" + 
                    " inner join unibase_Stages s on p." + "StageId" + "=s." + "StageId" + "" + 
                    " and lower (s.stagename) not in('confirmed') left outer join unibase_StageStatus ss on " +
                    "s.StageStatusId=ss.StageStatusId and lower ( ss.stagestatusname ) in ('draft','active') inner join  galmeliotransact_journalentries on p.paymentid=galmeliotransact_journalentries.journalid and galmeliotransact_journalentries.paymentmodeid=1 where j.TotalAmount!=0 and " +
                    "p.createdby=" + EmployeeId.ToString();
                    var cashAmount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), cashsql);
                    // Reads the payment amount of payments in any mode other than 1 or 2 with a
                    // nonzero journal total. Unlike the two queries above, it takes
                    // p.paymentamount directly rather than summing journal lines.
                    string pmntsql = "select p.paymentamount  as OtherPaymentAmount from GalmelioTransact_Payments p " +
                    " inner join GalmelioTransact_Journals j on p." + "PaymentId" + "=j." + "JournalId" + "" + " " +
                    "inner join unibase_Stages s on p." + "StageId" + "=s." + "StageId" + " and lower (s.stagename) not in('confirmed') " +
                    "left join unibase_StageStatus ss on s.StageStatusId=ss.StageStatusId and lower ( ss.stagestatusname ) in ('draft','active') " +
                    "where j.TotalAmount!=0 and p.paymentmodeid  not in (1,2) and p.createdby = " + EmployeeId.ToString();
                    var pmntAmount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), pmntsql);

                    // Counts employees whose manager is this employee and whose own stage status
                    // does not have RefStatusId 5.
                    string empsql = "select count(emp.employeeid) empcount from galmeliocrm_employees emp inner join galmeliocrm_employees m on m.employeeid=emp.managerid inner join unibase_stages s on s.stageid =emp.stageid  inner join unibase_stagestatus ss on ss.stagestatusid=s.stagestatusid " +
                    "where ss.refstatusid != 5 and emp.managerid =" + EmployeeId.ToString();
                    var empCount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), empsql);

                    // Counts organizations reached through manager, then contact address, then
                    // organization, where this employee is the manager and the organization's
                    // stage status RefStatusId is neither 4 nor 6.
                    string custsql = "select count(galmeliocrm_organizations.organizationid) as customercount " +
                                     "from galmeliocrm_managers inner join galmeliocrm_contactaddress " +
                                     "on  galmeliocrm_contactaddress.contactaddressid = galmeliocrm_managers.contactaddressid " +
                                     "inner join galmeliocrm_organizations on galmeliocrm_organizations.organizationid = galmeliocrm_contactaddress.contactid " +
                                     "inner join unibase_stages s on s.stageid = galmeliocrm_organizations.stageid " +
                                     "inner join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid " +
                                     "where ss.refstatusid  not in (4, 6) and galmeliocrm_managers.employeeid=" + EmployeeId.ToString();
                    var custAmount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), custsql);

                    // Counts route definitions assigned to this employee whose status id is 1.
                    string tripsql = "select count(routedefinitionid) as tripcount from galmeliocrm_routedefinition  rd left join galmeliocrm_employees e on rd.employeeid =e.employeeid " +
                    "inner join unibase_status s on s.statusid=rd.statusid where s.statusid=1 and rd.employeeid=" + EmployeeId.ToString();
                    var TripCount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), tripsql);

                    // Collects every blocker instead of stopping at the first one, so the user
                    // sees all reasons together.
                    var errors = new List<string>();
                    if (chequeAmount > 0) errors.Add("Cheques exist");
                    if (cashAmount > 0) errors.Add("Cash exists");
                    if (pmntAmount > 0) errors.Add("Pending payments exist");
                    if (empCount > 0) errors.Add("Employees exist");
                    if (custAmount > 0) errors.Add("Customers exist");
                    if (TripCount > 0) errors.Add("Trips exist");

                    // For example, cheques 0, cash 50 and employees 2 give "Cannot move employee
                    // to Relieved. Cash exists, Employees exist."
                    if (errors.Any())
                    {
                        return ActionResponse.CreateErrorResponse("1", $"Cannot move employee to Relieved. {string.Join(", ", errors)}.");
                    }
                }

            }
            else
            {
                return ActionResponse.CreateErrorResponse("1", "Stage Not Found");
            }
            return ActionResponse.CreateSuccessResponse("Success");
        }
        #endregion
    }
}

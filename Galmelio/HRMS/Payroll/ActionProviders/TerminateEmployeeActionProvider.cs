/*
 * Settles a terminated employee's pay run entry. It reads values from the request's RequestObj and
 * a JSON list of salary components, then deletes, updates or inserts component rows and adjusts
 * the employee's net pay. ExecuteAsync first applies held notice pay, then removes discarded
 * terminate components, then handles each sent earning component. It finds existing rows through
 * IPayRollManager lookups and writes through raw SQL or repository saves. A single local netpay
 * value is changed by every step and stored only once, after all components are processed.
 */
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Requests;
using Unibase.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using static Unibase.Platform.Managers.BaseManager;
using Request = Unibase.Platform.Data.Request;
using System.Linq;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Unibase.Data.Attributes;


namespace Galmelio.Hrms.Payroll.ActionProviders
{
    /// <summary>
    /// Form action provider keyed to Actions.TerminateEmployee. Its identifying properties return
    /// fixed values, and the work is done in ExecuteAsync.
    /// </summary>
    public class TerminateEmployeeActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass
        {
            get { return "Galmelio.Hrms.ActionProviders.TerminateEmployee"; }
        }

        public string FormActionName
        {
            get { return nameof(Actions.TerminateEmployee); }
        }

        public string Description
        {
            get { return nameof(Actions.TerminateEmployee); }
        }

        /// <summary>
        /// The same key is listed in AppliedApps, so the action applies to its own key.
        /// </summary>
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.TerminateEmployee;
            }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey> { Actions.TerminateEmployee }; }
        }

        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj,
           List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        /// <summary>
        /// Expects obj to hold a RequestObj dictionary with payrunemployeeid, netpay,
        /// terminateemployee, receivableamount, noticepaytypeid and isholdnoticepay, plus payrunid.
        /// All of them are read by the dictionary indexer and parsed before the first delete. A
        /// missing key or unparsable text therefore fails before any row is written.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var connection = GetConnection(request);

            IDictionary<string, object> dictObj = obj;
            IDictionary<string, object> requestObj =
                dictObj["RequestObj"] as IDictionary<string, object>;

            var sRequest = SelectRequest.FromRequest(request);
            // Each value is turned into text and then parsed, so the JSON may send a number or a
            // numeric string. For example, both 42 and "42" give 42.
            var payrunId = System.Convert.ToInt64(System.Convert.ChangeType(requestObj["payrunid"].ToString(), typeof(long)));
            var payrunEmloyeeId = System.Convert.ToInt64(System.Convert.ChangeType(requestObj["payrunemployeeid"].ToString(), typeof(long)));
            var netpay = System.Convert.ToDecimal(System.Convert.ChangeType(requestObj["netpay"].ToString(), typeof(decimal)));

            await Task.Delay(0);

            IPayRollManager payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            var EarningEntriesObj = requestObj["terminateemployee"].ToString();
            // terminateemployee arrives as a JSON string and is deserialized into DeleteComponents
            // and EarningComponents. Both lists are read through Count below, so each must be
            // present, even if empty.
            TerminateEmployeeSalaryObject? terminate = (TerminateEmployeeSalaryObject?)System.Convert.ChangeType(JsonHelper.DeserializeJson(EarningEntriesObj, typeof(TerminateEmployeeSalaryObject)), typeof(TerminateEmployeeSalaryObject));
            List<Galmelio.Hrms.Payroll.Requests.payrun>? deletecomponents = terminate.DeleteComponents;
            List<Galmelio.Hrms.Payroll.Requests.payrun>? deserializeJEntriesObj = terminate.EarningComponents;

            var receivableamount = System.Convert.ToDecimal(System.Convert.ChangeType(requestObj["receivableamount"].ToString(), typeof(decimal)));
            var noticepaytypeid = System.Convert.ToInt32(System.Convert.ChangeType(requestObj["noticepaytypeid"].ToString(), typeof(int)));
            var isholdnoticepay = System.Convert.ToBoolean(System.Convert.ChangeType(requestObj["isholdnoticepay"].ToString(), typeof(bool)));

            var payrunempinfo = await payrollManager.GetEmployeeTerminateSalaryComponentsAsync(sRequest, payrunEmloyeeId);
            var noticepayinfo = await payrollManager.GetPayrunEmployeeAsync(sRequest , payrunEmloyeeId);
            // When notice pay is held, receivableamount moves netpay. noticepaytypeid 1 adds it
            // and any other id subtracts it. For example, netpay 5000 with a receivable of 800
            // becomes 5800 for type 1, or 4200 otherwise.
            if (isholdnoticepay)
            {
                if (noticepaytypeid == 1)
                {
                    netpay = netpay + receivableamount;
                }
                else
                {
                    netpay = netpay - receivableamount;
                }
            }
            // Each discarded component is deleted, and its amount is taken back out of netpay.
            // Type 1 subtracts the amount and any other type adds it back.
            if (deletecomponents.Count > 0)
            {
                for (var i = 0; i < deletecomponents.Count; i++)
                {
                    Galmelio.Hrms.Payroll.Requests.payrun? delete = deletecomponents[i];
                    var salarycomponentid = System.Convert.ToInt64(delete.SalaryComponentId);
                    var componenttypeid = System.Convert.ToInt32(delete.ComponentTypeId);
                    var amount = System.Convert.ToDecimal(delete.Amount);
                    // Only rows flagged isterminate for this pay run employee and this salary
                    // component are removed.
                    string delete_empdata = "delete from galmeliopayroll_payrunemployeesalarycomponents where isterminate=true and payrunemployeeid=" + payrunEmloyeeId.ToString() + " and salarycomponentid=" + salarycomponentid.ToString() + "";
                    var res = await ExecuteAsync(sRequest, delete_empdata);
                    if (componenttypeid == 1)
                    {
                        netpay = netpay - amount;
                    }
                    else
                    {
                        netpay = netpay + amount;
                    }
                }
            }
            // Taken once before the loop. Each component's filter is built from it plus that
            // component's salarycomponentid, then set on sRequest so the lookup below returns only
            // that component.
            var baseFilter = sRequest.Filter();
            for (var i=0;i<deserializeJEntriesObj.Count;i++)
            {
                Galmelio.Hrms.Payroll.Requests.payrun? data = deserializeJEntriesObj[i];
                IDictionary<string, object> EarningsData = data as IDictionary<string, object>;

                // The component's own PayRunEmployeeId is used for the lookup and insert. The
                // final netpay update uses payrunemployeeid from RequestObj.
                var payrunemployeeid = System.Convert.ToInt64(data.PayRunEmployeeId);
                var salaryComponentid = System.Convert.ToInt64(data.SalaryComponentId);
                var amount = System.Convert.ToDecimal(data.Amount);
                var isadded = System.Convert.ToBoolean(data.IsActive);
                var componenttypeid = System.Convert.ToInt32(data.ComponentTypeId);
                // EarningName is needed below to recognise Gratuity, so a component without it
                // throws here.
                var EarningName = data.EarningName.ToString();

                List<PayRunEmployeeSalaryComponents>? updatelist = payrunempinfo.Result;
                IEnumerable<decimal> filterdata = updatelist.Where(x=> x.SalaryComponentId== salaryComponentid).Select(x => x.Amount);

                var exp = baseFilter;
                exp &=
                       Exp.Eq(
                           Galmelio.Hrms.Payroll.Infos.SalaryComponents.Property.SalaryComponentId.ToString(),
                           salaryComponentid);
                sRequest.Filter(exp);

                var salarycompinfo = await payrollManager.GetPayRunEmployeeSalaryComponentsAsync(sRequest, payrunemployeeid);
                bool isidentity = false;
                long payrunempsalarycomponentid = 0;
                // An existing row is updated in place, and only its first returned match is used.
                // netpay swaps that row's stored amount for the sent amount, unless EarningTypeId
                // is 35. In that case the amount is rewritten but netpay is not changed.
                if (salarycompinfo.Result != null && salarycompinfo.Result.Count > 0)
                {
                    payrunempsalarycomponentid = salarycompinfo.Result[0].PayRunEmpSalaryComponentId;
                    var earingtypeid = salarycompinfo.Result[0].EarningTypeId;
                    if (earingtypeid != 35)
                    {
                        var newamount = salarycompinfo.Result[0].Amount;
                        // Type 1 adds the sent amount and removes the stored one. Any other type
                        // does the reverse. For example, netpay 1000 with a sent amount of 300 and
                        // a stored amount of 200 gives 1100 for type 1, or 900 otherwise.
                        if (componenttypeid == 1)
                        {
                            netpay = netpay + amount;
                            netpay = netpay - newamount;
                        }
                        else
                        {
                            netpay = netpay - amount;
                            netpay = netpay + newamount;
                        }
                    }
                    // Matches the found row's id together with the component id, so only that
                    // row's amount changes. Its other columns keep their values.
                    string updatePt = " update galmeliopayroll_payrunemployeesalarycomponents set amount = " + amount.ToString() + " where payrunempsalarycomponentid = " + payrunempsalarycomponentid.ToString() + " and salarycomponentid =" + salaryComponentid.ToString() + "";
                    var res = await _dbContext.ExecuteAsync(connection, updatePt, InstructionType.Sql);
                }
                else
                {
                    // No row exists for this component, so a new terminate row is inserted with an
                    // identity key and Id 0. The sent amount moves netpay by component type,
                    // unless EarningName is exactly "Gratuity". The comparison is case-sensitive,
                    // and a Gratuity row is stored without touching netpay.
                    isidentity = true;
                    payrunempsalarycomponentid = 0;
                    string name = EarningName;
                    if (!name.Equals("Gratuity"))
                    {
                        // Type 1 raises netpay by the amount and any other type lowers it. This
                        // matches the sign used when updating an existing row.
                        if (componenttypeid == 1)
                        {
                            netpay = netpay + amount;
                        }
                        else
                        {
                            netpay = netpay - amount;
                        }
                    }
                    EntityOptions? options = new EntityOptions();
                    options = new EntityOptions
                    {
                        IsIdentity = isidentity,
                        IsNewEntity = true,
                        TableName = "galmeliopayroll_payrunemployeesalarycomponents",
                        PkColumn = "payrunempsalarycomponentid",
                        IsExcludeFromAudit = false,
                        Id = payrunempsalarycomponentid
                    };
                    // Column values for the new row: statusid 1, isterminate true, baseamount
                    // equal to the sent amount, and isadded taken from the component's IsActive.
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict.Add("statusid", 1);
                    dict.Add("payrunemployeeid", payrunemployeeid);
                    dict.Add("salarycomponentid", salaryComponentid);
                    dict.Add("amount", amount);
                    dict.Add("isadded", isadded);
                    dict.Add("isterminate", true);
                    dict.Add("baseamount", amount);
                    dict.Add("salarycomponenttypeid", componenttypeid);
                    var response = await _repository.SaveAsync(request, options, dict);
                }
            }
            // Netpay is written once after the components, so held notice pay and deleted
            // components are stored also when no earning component is sent.
            Dictionary<string, object> empdict = new Dictionary<string, object>();
            empdict.Add("netpay", netpay);

            // Stores the accumulated netpay on the pay run employee row that matches
            // payrunemployeeid from RequestObj. Because this runs after the loop, it includes
            // every notice pay, delete, update and insert adjustment made above.
            var updatesql = new Update("public.galmeliopayroll_payrunemployees")
                .Values(empdict)
                .Where(Exp.Eq("payrunemployeeid", payrunEmloyeeId));
            var res1 = await _repository.ExecuteAsync(request, updatesql);

            // The response returns the incoming object unchanged, together with the provider's
            // DefaultPKValue as the primary key value.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj =
                                            dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;


            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }
    }
}

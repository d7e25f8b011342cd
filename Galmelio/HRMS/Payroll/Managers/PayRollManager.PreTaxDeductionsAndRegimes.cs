/*
 * Works out payroll figures for the HRMS service: the statutory pre-tax deductions (EPF, ESI, PT)
 * for a salary template, and an employee's regime record, TDS declarations and new-regime tax
 * summary. Every public method carries a SelectMethod attribute naming its API and reads through
 * the shared SelectRequest. The deductions method loads the statutory component settings and
 * narrows the request filter to component type 2. It then asks a calculation helper for each
 * active statutory type and pairs each amount with its matching salary component. The regime and
 * TDS lookups each run one query and return the rows as a JSON string, while the new-regime method
 * gathers salary and declaration figures into a TaxSlabObject and passes it to the tax-amount
 * calculation.
 */
using Payroll.Enums;
using Galmelio.Hrms.Payroll.Enums;
using Galmelio.Hrms.Payroll.Infos;
using SalaryComponents = Galmelio.Hrms.Payroll.Infos.SalaryComponents;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Galmelio.Hrms.Payroll.Requests;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
namespace Galmelio.Hrms.Payroll.Managers
{
    internal partial class PayRollManager : BaseManager, IPayRollManager
    {


        /// <summary>
        /// Builds one deduction entry per active statutory type that has a matching salary
        /// component, keyed by SettingTypeId. Amounts come from the EPF, ESI and PT helpers. When
        /// no statutory settings load or no component matches, the response still reports success,
        /// with a null list.
        /// </summary>
        [SelectMethod(ApiName = "calculatesalarytemplatepretaxdeductions", AppName = "hrms", Description = "Calculate Salary Template Pre Tax Deductions", UniqueName = "galmelio_hrm_payroll_calculatesalarytemplatepretaxdeductions", MethodName = "calculatesalarytemplatepretaxdeductions", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "ctc", ParamName2 = "basic")]
        public async Task<SelectResponse<List<Infos.SalaryComponents>>> CalculateSalaryTemplatePreTaxDeductionsAsync(SelectRequest srequest, decimal CTC, decimal basic)
        {
            // Stays null until the first entry is added, so callers must allow a null Result as
            // well as an empty one.
            List<SalaryComponents> statutorytypes = null;
            decimal restrictedsalary = 15000;
            decimal epfamount = 0;
            decimal esi_amount = 0;
            decimal pt_amount = 0;

            // If no statutory settings come back, the request filter is left unchanged and the
            // method skips straight to the success response.
            SelectResponse<List<StatutoryComponents>> payrollResult = await this.GetStatutoryComponentsDetailsAsync(srequest);
            if (payrollResult.Result != null)
            {
                //Filter      
                Exp filter = srequest.Filter();
                // ANDs onto whatever filter the caller already set and stores it back on srequest.
                // The same request object, now carrying this filter, is then passed to the EPF,
                // ESI and PT helpers below.
                filter &= Exp.Eq(Infos.SalaryComponents.Property.ComponentTypeId.ToString(), 2);
                srequest.Filter(filter);

                SelectResponse<List<SalaryComponents>> SalaryComponentDetails = await this.GetSalaryComponentsAsync(srequest);

                // Sorting by StatutoryTypeId makes the output order follow the type ids, not the
                // order in which settings were stored.
                foreach (StatutoryComponents component in payrollResult.Result.OrderBy(x => x.StatutoryTypeId).ToList())
                {
                    // Only settings with StatusId 1 are processed; any other status is skipped
                    // without an entry.
                    if (component.StatusId == 1)
                    {
                        if (component.StatutoryTypeId == (int)StatutoryType.EPF)   //EPF 
                        {
                            decimal percent = Convert.ToDecimal(0.12);

                            // EPF is worked out from basic alone, and its TotalShare is used as
                            // the amount. If the helper returns no result, the amount stays 0 but
                            // the entry is still added.
                            SelectResponse<StatutoryComponents> epfinfo = await GetEPFCalculationAsync(srequest, basic);
                            if (epfinfo.Result != null)
                            {
                                epfamount = epfinfo.Result.TotalShare;
                            }
                            if (SalaryComponentDetails.Result != null && SalaryComponentDetails.Result.Any(x => x.SettingTypeId == (int)StatutoryType.EPF))
                            {
                                statutorytypes = new List<SalaryComponents>();
                                // ComponentTypeId is fixed at 3 here, whereas the ESI and PT
                                // entries copy theirs from the matching salary component.
                                statutorytypes.Add(new SalaryComponents
                                {
                                    PaySlipName = StatutoryType.EPF.ToString(),
                                    SalaryComponentId = SalaryComponentDetails.Result.Where(x => x.SettingTypeId == (int)StatutoryType.EPF).FirstOrDefault().SalaryComponentId,
                                    Amount = epfamount,
                                    ComponentTypeId=3
                                });
                            }
                        }
                    
                        else if (component.StatutoryTypeId == (int)StatutoryType.ESI)   //ESI 
                        {
                            // ESI needs both CTC and basic. A null result leaves esi_amount at 0,
                            // and a zero-amount entry is still added when the ESI component
                            // exists.
                            SelectResponse<SalaryComponents> info = await GetESICalculationAsync(srequest, CTC, basic);
                            if (info.Result != null)
                            {
                                esi_amount = info.Result.Amount;
                            }
                            if (SalaryComponentDetails.Result != null && SalaryComponentDetails.Result.Any(x => x.SettingTypeId == (int)StatutoryType.ESI))
                            {
                                // The list is created here if ESI is the first type to produce an
                                // entry.
                                if (statutorytypes == null)
                                    statutorytypes = new List<SalaryComponents>();
                                statutorytypes.Add(new SalaryComponents
                                {
                                    PaySlipName = StatutoryType.ESI.ToString(),
                                    SalaryComponentId = SalaryComponentDetails.Result.Where(x => x.SettingTypeId == (int)StatutoryType.ESI).FirstOrDefault().SalaryComponentId,
                                    Amount = esi_amount,
                                    ComponentTypeId= SalaryComponentDetails.Result.Where(x => x.SettingTypeId == (int)StatutoryType.ESI).FirstOrDefault().ComponentTypeId
                                });
                            }
                        }
                    
                        else if (component.StatutoryTypeId == (int)StatutoryType.PT)   //PT 
                        { 
                       
                            // PT depends on CTC only.
                            SelectResponse<decimal> info =   await GetPTCalculationAsync(srequest, CTC);
                            // Only a positive result replaces the default. A zero or negative
                            // result leaves pt_amount at 0, and the entry is still written with
                            // that 0.
                            if (info.Result > 0)
                            {
                                pt_amount = info.Result;
                            }
                            // The PT entry is added only when salary components were loaded and
                            // one of them is the PT setting component.
                            if (SalaryComponentDetails.Result != null && SalaryComponentDetails.Result.Any(x => x.SettingTypeId == (int)StatutoryType.PT))
                            {
                                if (statutorytypes == null)
                                    statutorytypes = new List<SalaryComponents>();
                                statutorytypes.Add(new SalaryComponents
                                {
                                    PaySlipName = StatutoryType.PT.ToString(),
                                    SalaryComponentId = SalaryComponentDetails.Result.Where(x => x.SettingTypeId == (int)StatutoryType.PT).FirstOrDefault().SalaryComponentId,
                                    Amount = pt_amount,
                                    ComponentTypeId = SalaryComponentDetails.Result.Where(x => x.SettingTypeId == (int)StatutoryType.PT).FirstOrDefault().ComponentTypeId
                                });
                            }

                        }

                    }
                }
            }
            // The count argument is passed as 0 rather than the number of entries in the list.
            return SelectResponse<List<SalaryComponents>>.CreateSuccessResponse("Sucessfully", statutorytypes, 0);
        }
        
        /// <summary>
        /// Returns every column of the employee's regime rows, serialized into a JSON string in
        /// Result. When nothing matches, it returns null instead of a response object, so callers
        /// must check for null before reading Result.
        /// </summary>
        [SelectMethod(ApiName = "getregimedetailsbyemployeeid", AppName = "hrms", Description = "getregimedetailsbyemployeeid", UniqueName = "galmelio_hrm_payroll_getregimedetailsbyemployeeid", MethodName = "getregimedetailsbyemployeeid", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "employeeid")]
        public async Task<SelectResponse> GetRegimeDetailsByEmployeeIdAsync(SelectRequest srequest, long employeeId)      
        {
           Select select = new Select("galmeliopayroll_regime").AllColumns().Where("employeeid", employeeId);
            // Turning the Select into parameters keeps employeeId as a bound value rather than
            // text placed in the SQL.
            List<Parameter> param = select.GetParameters(SqlDialect.Default());
            var dt = await GetDataTableAsync(srequest, select, param);

            if (dt.Rows.Count > 0)
            {
                // The DataTable is first converted into one dictionary per row and then serialized
                // with System.Text.Json, so Result holds a JSON array as text rather than typed
                // objects.
                List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);
                string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
                return new SelectResponse { Result = json };
            }
            return null;
        }
        
        /// <summary>
        /// Returns the employee's TDS declarations with the fiscal year name attached. It follows
        /// the regime lookup's pattern of a JSON string on success and null when no rows match.
        /// </summary>
        [SelectMethod(ApiName = "gettdsdetailsbyemployeeid", AppName = "hrms", Description = "gettdsdetailsbyemployeeid", UniqueName = "galmelio_hrm_payroll_gettdsdetailsbyemployeeid", MethodName = "gettdsdetailsbyemployeeid", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "employeeid")]
        public async Task<SelectResponse> GetTdsDetailsByEmployeeIdAsync(SelectRequest srequest, long employeeId)      
        {
        
            // fiscalyearid is qualified with the TDS table because the joined fiscal-year table
            // has a column of the same name. The left join keeps declarations with no matching
            // year, and their fiscalyearname comes back null.
            Select select = new Select("galmeliopayroll_tds").
            Columns("tdsid,tdsname,selfoccupied,prinicipalpaid,interestpaid,galmeliopayroll_tds.fiscalyearid,lendername,lenderpan,othersources," +
            "savingsdeposit,fixeddeposit,nationalsavingscertificate,fiscalyearname").
                LeftOuterJoin("galmeliotransact_fiscalyears", Exp.EqColumns("galmeliotransact_fiscalyears.fiscalyearid", "galmeliopayroll_tds.fiscalyearid")).Where("employeeid", employeeId);
            // Parameters are taken from the built Select using the default dialect, the same as in
            // the regime lookup.
            List<Parameter> param = select.GetParameters(SqlDialect.Default());

            var dt = await GetDataTableAsync(srequest, select, param);

            if (dt.Rows.Count > 0)
            {
                List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);
                string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
                return new SelectResponse { Result = json };
            }
            return null;
        }

        /// <summary>
        /// Gathers the employee's monthly salary components and TDS investment rows into one
        /// TaxSlabObject. It runs the tax calculation on that object and returns rental income,
        /// other income and the resulting tax totals.
        /// </summary>
        [SelectMethod(ApiName = "employeenewregimedetails", AppName = "hrms", Description = "employeenewregimedetails", UniqueName = "galmelio_hrm_payroll_employeenewregimedetails", MethodName = "employeenewregimedetails", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "employeeid")]
        public async Task<SelectResponse<InvestmentsJsonObject>> GetEmployeeNewRegimeDetailsAsync(SelectRequest srequest, long employeeId) 
        {
            // months, interestPaid, cAmount and dAmount are never reassigned below, so the tax
            // object receives each of them as 0.
            decimal totalearningsamount = 0;
            int months = 0;
            decimal basicAmount = 0;
            decimal hra = 0;
            decimal interestPaid = 0;
            decimal letOutProperty = 0;
            decimal epf = 0;
            decimal cAmount = 0;
            decimal dAmount = 0;
            decimal savingsDeposit = 0;
            decimal otherSources = 0;
            decimal fixedDeposit = 0;
            decimal nationalSavingsCertificate = 0;
            decimal fixedAllowance = 0;
            string  rentalPeriodFromDate="";
            string rentalPeriodLastDate = "";
            // months is the difference between the two dates' month numbers and ignores years and
            // days: month 4 to month 9 gives 5. The filter is on the left-joined inv.employeeid,
            // so a TDS row with no investment row has a null employeeid and is excluded.
            Select select = new Select("galmeliopayroll_tds tds").
                Columns($"inv.tdstypeid,tds.savingsdeposit,inv.annualrent,inv.netincome,inv.municipaltaxes,inv.netannual,inv.standarddeduction,inv.principalpaid,inv.interestpaid,inv.lendername," +
                $"inv.lenderpan,inv.repayinghomeloan,inv.tdsinvestmentid,inv.investmentid, tds.othersources,tds.nationalsavingscertificate, tds.fixeddeposit ," +
                $"inv.rentalperiodfromdate,rentalperiodlastdate,extract(month from inv.rentalperiodlastdate) - extract(month from inv.rentalperiodfromdate)  as months")
                .LeftOuterJoin("galmeliopayroll_tdsinvestments inv", Exp.EqColumns($"inv.tdsid", $"tds.tdsid"))
                .LeftOuterJoin("galmeliopayroll_tdssubinvestments sinv", Exp.EqColumns($"sinv.tdssubinvestmentid", $"inv.investmentid"))
                .LeftOuterJoin("galmeliopayroll_tdssubinvestments subinv", Exp.EqColumns($"subinv.tdssubinvestmentid", $"inv.subinvestmentid"))
                .Where($"inv.employeeid", employeeId);            
            // employeeId is bound as a parameter, as in the lookups above.
            List<Parameter> param = select.GetParameters(SqlDialect.Default());
            var dt = await GetDataTableAsync(srequest, select, param);

            // The lists are created before any rows are read, so the response always carries
            // non-null RentalIncomeDtls, OtherIncome and TotalTax lists, even when the employee
            // has no rows.
            InvestmentsJsonObject InvestmentsJsonObject = new InvestmentsJsonObject();
            _InvestmentsJsonObject TaxSlabObjectsDetails = new _InvestmentsJsonObject();
            InvestmentsJsonObject.RentalIncomeDtls = new List<RentalIncomeDtls>();
            InvestmentsJsonObject.OtherIncome = new List<TdsObject>();
            TaxSlabObjectsDetails.TaxSlabObjects = new List<TaxSlabObject>();
            InvestmentsJsonObject.TotalTax = new List<TotalTaxObject>();


            // With no rows, every figure stays 0 and the tax calculation below still runs on an
            // all-zero slab object.
            if (dt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    // Salary components are fetched again for every investment row. Because the
                    // employee is the same each time, basic, HRA, EPF and fixed allowance are
                    // overwritten with the same values, while totalearningsamount keeps growing
                    // with each row.
                    SelectResponse<List<EmployeeSalaryComponents>> empsalaryinfo = await GetEmployeeSalaryComponentDetailsByEmployeeIdAsync(srequest, employeeId);
                    if (empsalaryinfo != null)
                    {
                        foreach (EmployeeSalaryComponents employeesalarycomp in empsalaryinfo.Result)
                        {
                            totalearningsamount = totalearningsamount + employeesalarycomp.AmountMonthly;  
                            // ComponentTypeId 1 marks earnings, and EarningTypeId picks which
                            // earning: 1 for basic, 2 for HRA and 32 for fixed allowance. If
                            // several components match one pair, the last one read wins.
                            if (employeesalarycomp.ComponentTypeId == 1 && employeesalarycomp.EarningTypeId==1)
                            {
                                basicAmount = employeesalarycomp.AmountMonthly;
                            }
                            if (employeesalarycomp.ComponentTypeId == 1 && employeesalarycomp.EarningTypeId == 2)
                            {
                                hra = employeesalarycomp.AmountMonthly;
                            }
                            if (employeesalarycomp.ComponentTypeId == 1 && employeesalarycomp.EarningTypeId == 3)
                            {
                               decimal dA = employeesalarycomp.AmountMonthly ;
                            }
                            // ComponentTypeId 2 with EarningTypeId 1 supplies the EPF figure.
                            if (employeesalarycomp.ComponentTypeId == 2 && employeesalarycomp.EarningTypeId == 1)
                            {
                              epf = employeesalarycomp.AmountMonthly ;
                            }
                            if (employeesalarycomp.ComponentTypeId == 1 && employeesalarycomp.EarningTypeId == 32)
                            {
                                fixedAllowance = employeesalarycomp.AmountMonthly;
                            }
                        }
                    }
                    // tdstypeid sorts each investment row: 1 carries a rental period, and 2
                    // carries let-out property details. Rows with other type ids only feed the
                    // deposit totals read at the end of the loop.
                    int tdsTypeId = Convert.ToInt32(dr["tdstypeid"]);
                    if (tdsTypeId == 1)
                    {
                        AddressDtls AddressDtls = new AddressDtls()
                        {
                            RentalPeriodFromDate = Convert.ToString(dr["rentalperiodfromdate"]),
                            RentalPeriodLastDate= Convert.ToString(dr["rentalperiodlastdate"]),
                            TDSInvestmentId=Convert.ToInt64(dr["tdsinvestmentid"]),
                            Months = Convert.ToInt32(dr["months"])

                        };
                        // Only the dates from the last type 1 row read are kept.
                        rentalPeriodFromDate = Convert.ToString(dr["rentalperiodfromdate"]);
                        rentalPeriodLastDate = Convert.ToString(dr["rentalperiodlastdate"]);
                    }

                    // Each type 2 row adds a full rental-income entry to the response. netincome
                    // overwrites letOutProperty, so the net income from the last type 2 row is the
                    // one passed to the tax calculation.
                    if (tdsTypeId == 2)
                    {
                        Requests.RentalIncomeDtls RentalIncomeDtls = new Requests.RentalIncomeDtls()
                        {
                            AnnualRent = Convert.ToDecimal(dr["annualrent"]),
                            MunicipalTaxes = Convert.ToDecimal(dr["municipaltaxes"]),
                            NetAnnual = Convert.ToDecimal(dr["netannual"]),
                            StandardDeduction = Convert.ToDecimal(dr["standarddeduction"]),
                            PrincipalPaid = Convert.ToDecimal(dr["principalpaid"]),
                            InterestPaid = Convert.ToDecimal(dr["interestpaid"]),
                            LenderName = Convert.ToString(dr["lendername"]),
                            LenderPan = Convert.ToString(dr["lenderpan"]),
                            TDSInvestmentId = Convert.ToInt64(dr["tdsinvestmentid"])
                        };
                        letOutProperty = Convert.ToDecimal(dr["netincome"]);
                        InvestmentsJsonObject.RentalIncomeDtls.Add(RentalIncomeDtls);
                    }
                    // The same type 2 rows also supply other income entries. The deposit and
                    // other-source totals are the declaration's, repeated on every row.
                    if (tdsTypeId == 2)
                    {
                        // Only SavingsDeposit is set on each other-income entry; the other figures
                        // are carried in the slab object instead.
                        Requests.TdsObject OtherIncome = new Requests.TdsObject()
                        {
                            SavingsDeposit = Convert.ToDecimal(dr["savingsdeposit"]),
                            
                        };
                        InvestmentsJsonObject.OtherIncome.Add(OtherIncome);
                    }
                    // These four are read from every row, whatever its type. The values from the
                    // last row end up in the tax object.
                    savingsDeposit = Convert.ToDecimal(dr["savingsdeposit"]);
                    otherSources = Convert.ToDecimal(dr["othersources"]);
                    fixedDeposit = Convert.ToDecimal(dr["fixeddeposit"]);
                    nationalSavingsCertificate = Convert.ToDecimal(dr["nationalsavingscertificate"]);
                }
            }
                // TravelAllowance, UniformAllowance, AnnualRent, PrincipalPaid and
                // OtherInvestment_Examptions are fixed at 0, and UrbanizationType is left empty,
                // so the tax calculation sees no values for them.
                TaxSlabObject taxSlabObjects = new TaxSlabObject()
                {
                    BasicAmount = basicAmount,
                    HRA = hra,
                    DA = hra,
                    FixedAllowance = fixedAllowance,
                    TravelAllowance = 0,
                    UniformAllowance = 0,
                    AnnualRent = 0,
                    EPF = epf,
                    SavingsDeposit = savingsDeposit,
                    FixedDeposit = fixedDeposit,
                    InterestPaid =interestPaid,
                    NationalSavingsCertificate= nationalSavingsCertificate,
                    OtherSources = otherSources,
                    OtherInvestment_Examptions=0,
                    UrbanizationType ="",
                    Months = months,
                    PrincipalPaid = 0,
                    LetOutProperty = letOutProperty,
                    CAmount = cAmount,
                    DAmount = dAmount,
                    

                };
            // The slab object is also kept in TaxSlabObjectsDetails, which is not part of the
            // returned response.
            TaxSlabObjectsDetails.TaxSlabObjects.Add(taxSlabObjects);
           // The tax helper works from the slab object, and only its TotalTax, Surcharge and Cess
           // are copied into the single TotalTaxObject added to the response.
           SelectResponse<TaxSlabObject> emptaxinfo = await GetTdsTaxAmountAsync(srequest, taxSlabObjects, true);
            TotalTaxObject totalTax = new TotalTaxObject()
            {
                totalTax = emptaxinfo.Result.TotalTax,
                surcharge = emptaxinfo.Result.Surcharge,
                cess = emptaxinfo.Result.Cess
            };
            InvestmentsJsonObject.TotalTax.Add(totalTax);

            // The response always reports success and carries the rental entries, the other-income
            // entries and the one total-tax entry.
            return SelectResponse<InvestmentsJsonObject>.CreateSuccessResponse("success", InvestmentsJsonObject);

        }
    }
}

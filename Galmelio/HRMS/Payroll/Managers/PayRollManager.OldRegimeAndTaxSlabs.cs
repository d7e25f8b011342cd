/*
 * Computes an employee's TDS tax from declared investments and salary, along with the slab,
 * surcharge and cess arithmetic behind it. GetEmployeeOldRegimeDetailsAsync runs one joined query
 * over the TDS, investment and sub-investment tables. It sorts each row by tdstypeid into house
 * rent, let-out, section C, section D and other investment lists, then gathers their amounts,
 * monthly salary components and annual CTC into a TaxSlabObject. GetTdsTaxAmountAsync turns that
 * object into slab tax, surcharge and 4% cess for either regime, taking the surcharge from
 * GetTdSurcharge, which passes a CTC band to GetTdsMarginalRelief. Two lookups fetch one
 * TDSInvestments record by name.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Hrms.Payroll.Entities;
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Requests;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Select = Unibase.Data.Sql.Select;
using Galmelio.HRMS.Payroll;
using System;
using Galmelio.Hrms.Payroll.Infos.TDS;

namespace Galmelio.Hrms.Payroll.Managers
{
    

    internal partial class PayRollManager : BaseManager, IPayRollManager
    {
        // GetEmployeeOldRegimeDetailsAsync
        [SelectMethod(
               ModuleName = "payroll",
               AppName = "hrms",
               PackageName = "galmelio",
               UniqueName = "galmelio_hrm_payroll_getemployeeeoldregimedetails",
               ApiName = "getemployeeeoldregimedetails",
               MethodName = "employeeoldregimedetails",
               Description = "getemployeeeoldregimedetails",
               ParamName1 = "employeeid")]
        public async Task<SelectResponse<InvestmentsJsonObject>> GetEmployeeOldRegimeDetailsAsync(SelectRequest srequest, long employeeId)
        {
            // These accumulators feed the slab object. Each stays zero when the query returns no
            // rows, and the salary ones stay zero then too, because salary components are only
            // read inside the row loop.
            int months = 0;
            decimal basicAmount = default;
            decimal hra = default;
            string urbanizationType = "";
            decimal interestPaid = default;
            decimal letOutProperty = default;
            decimal epf = default;
            decimal cAmount = default;
            decimal dAmount = default;
            decimal savingsDeposit = default;
            decimal otherSources = default;
            decimal fixedDeposit = default;
            decimal nationalSavingsCertificate = default;
            decimal otherInvestment_Examptions = default;
            decimal fixedAllowance = default;
            decimal principalPaid = default;
            decimal uniformAllowance = default;
            decimal travelAllowance = default;
            decimal anualRent = default;
            // Rows come from the TDS header joined to its investments and to two lookups on the
            // sub-investment table: sinv resolves inv.investmentid and subinv resolves
            // inv.subinvestmentid. The CASE turns urbanizationtype '1' into Metro and '2' into
            // Non-Metro, and gives null for anything else. The months column subtracts only the
            // month parts of the two rental dates; for example, month 4 to month 9 gives 5.
            var select = new Select("galmeliopayroll_tds tds")
              .Columns(
                "case when urbanizationtype='1' then 'Metro' " +
                    "when urbanizationtype='2' then 'Non-Metro' " +
                    "end as urbanizationtypename," +
                "tds.savingsdeposit," +
                "tds.nationalsavingscertificate, tds.fixeddeposit, tds.othersources ," +
                "inv.netincome, "+
                "inv.rentalperiodfromdate," +
                "inv.rentalperiodlastdate," +
                "inv.amount," +
                "inv.address," +
                "inv.landlordname," +
                "inv.landlordpan," +
                "inv.urbanizationtype," +
                "inv.lendername," +
                "inv.lenderpan," +
                "inv.annualrent," +
                "inv.municipaltaxes," +
                "inv.netannual," +
                "inv.standarddeduction," +
                "tds.prinicipalpaid," +
                "tds.interestpaid," +
                "inv.principalpaid," +
                "inv.tdstypeid," +
                "sinv.dinvestmentisparent," +
                "sinv.isparent," +
                "sinv.otherinvestmentisparent," +
                "subinv.tdsinvestmentname as subinvestmentname," +
                "sinv.tdsinvestmentname,"+
                "inv.amount,"+
                "subinv.maxlimit,"+
                "inv.tdsinvestmentid,"+
                "inv.investmentid,"+
                "inv.subinvestmentid," +
                "inv.totalrent," +
                "inv.tdsid," +
                "inv.employeeid,"+
                "extract(month from inv.rentalperiodlastdate) - extract(month from inv.rentalperiodfromdate)  as months" )                
                .LeftOuterJoin("galmeliopayroll_tdsinvestments inv",
                    Exp.EqColumns("inv.tdsid", "tds.tdsid"))
                    .LeftOuterJoin("galmeliopayroll_tdssubinvestments sinv",
                     Exp.EqColumns("sinv.tdssubinvestmentid", "inv.investmentid"))
                     .LeftOuterJoin("galmeliopayroll_tdssubinvestments subinv",
                     Exp.EqColumns("subinv.tdssubinvestmentid", "inv.subinvestmentid"));
            // Filtering on a column of the left-joined investments table drops TDS rows that have
            // no investments for this employee, so an employee without investments yields an empty
            // table.
            select.Where("inv.employeeid", employeeId);

            var param = select.GetParameters(SqlDialect.Default());
            var dt = await GetDataTableAsync(srequest, select, param);


            // The lists are created up front so the response carries empty lists rather than nulls
            // when no rows match.
            InvestmentsJsonObject InvestmentsJsonObject = new InvestmentsJsonObject();
            _InvestmentsJsonObject _InvestmentsJsonObject = new _InvestmentsJsonObject();
            InvestmentsJsonObject.CInvesmentsDtls = new List<CInvestmentsDtls>();
            InvestmentsJsonObject.AddressDtls = new List<AddressDtls>();
            InvestmentsJsonObject.RentalIncomeDtls = new List<RentalIncomeDtls>();
            InvestmentsJsonObject.DInvesmentsDtls = new List<DInvestmentsDtls>();
            InvestmentsJsonObject.OtherInvesmentsDtls = new List<OtherInvestmentsDtls>();
            _InvestmentsJsonObject.TaxSlabObjects = new List<TaxSlabObject>();
            InvestmentsJsonObject.OtherIncome = new List<TdsObject>();
            InvestmentsJsonObject.TotalTax = new List<TotalTaxObject>();

            // With no rows the loop is skipped and every amount stays zero, so the tax computed
            // below comes out as zero: salary of zero less the 50000 standard deduction is
            // negative.
            if (dt.Rows.Count > 0)
            {
                // The TDS-level principal, interest and other income are read from the first row
                // only. Every row of the join repeats them.
                principalPaid =  Convert.ToDecimal(dt.Rows[0]["prinicipalpaid"]);

                interestPaid = Convert.ToDecimal(dt.Rows[0]["interestpaid"]);

                savingsDeposit = Convert.ToDecimal(dt.Rows[0]["savingsdeposit"]);
                otherSources = Convert.ToDecimal(dt.Rows[0]["othersources"]);
                fixedDeposit = Convert.ToDecimal(dt.Rows[0]["fixeddeposit"]);
                nationalSavingsCertificate = Convert.ToDecimal(dt.Rows[0]["nationalsavingscertificate"]);

                foreach (DataRow dr in dt.Rows)
                {
                    // Salary components are fetched again for every row. Each matching pair of
                    // ComponentTypeId and EarningTypeId overwrites its variable, so the last
                    // matching item of the last fetch supplies the monthly amount.
                    var empsalaryinfo = await GetEmployeeSalaryComponentDetailsByEmployeeIdAsync(srequest, employeeId);

                    if (empsalaryinfo != null)
                    {
                        foreach (var item in empsalaryinfo.Result)
                        {
                            // The pairs map as follows: (1,1) to basic, (1,2) to HRA, (1,12) to
                            // uniform, (2,1) to EPF, (1,32) to fixed allowance and (1,11) to
                            // travel allowance. The values stay monthly here and are annualized in
                            // GetTdsTaxAmountAsync.
                            if (item.ComponentTypeId == 1 && item.EarningTypeId == 1)
                            {
                                basicAmount = item.AmountMonthly;
                            }
                            if (item.ComponentTypeId == 1 && item.EarningTypeId == 2)
                            {
                                hra = item.AmountMonthly;
                            }
                            if (item.ComponentTypeId == 1 && item.EarningTypeId == 12)
                            {
                                uniformAllowance = item.AmountMonthly;
                            }
                            if (item.ComponentTypeId == 1 && item.EarningTypeId == 3)
                            {
                                var da = item.AmountMonthly;
                            }
                            if (item.ComponentTypeId == 2 && item.EarningTypeId == 1)
                            {
                                epf = item.AmountMonthly;
                            }
                            if (item.ComponentTypeId == 1 && item.EarningTypeId == 32)
                            {
                                fixedAllowance = item.AmountMonthly;
                            }
                            if (item.ComponentTypeId == 1 && item.EarningTypeId == 11)
                            {
                                travelAllowance = item.AmountMonthly;
                            }

                        }
                    }


                    // tdstypeid picks the bucket. A row with any other value adds to no list but
                    // still updates months. A null tdstypeid makes Convert.ToInt32 throw, since
                    // Convert cannot turn DBNull into a number.
                    var tdsTypeId = Convert.ToInt32(dr["tdstypeid"]);

                    if (tdsTypeId == 1)// To fetch House Rent Data
                    {
                        var AddressDtls = new AddressDtls
                        {
                            RentalPeriodFromDate = Convert.ToString(dr["rentalperiodfromdate"]),
                            RentalPeriodLastDate = Convert.ToString(dr["rentalperiodlastdate"]),
                            Amount = Convert.ToDecimal(dr["amount"]),
                            Address = Convert.ToString(dr["address"]),
                            LandLordName = Convert.ToString(dr["landlordname"]),
                            LandLordPan = Convert.ToString(dr["landlordpan"]),
                            UrbanizationType = Convert.ToString(dr["urbanizationtypename"]),
                            TotalRent = Convert.ToDecimal(dr["totalrent"]),
                            TDSInvestmentId = Convert.ToInt64(dr["tdsinvestmentid"]),
                            Months = Convert.ToInt32(dr["months"]),
                        };
                        // The rent used for the HRA exemption is the totalrent of the last house
                        // rent row; earlier rows are listed but not added together.
                        anualRent = Convert.ToDecimal(dr["totalrent"]);
                        DateTime RentalPeriodFromDate = Convert.ToDateTime(dr["rentalperiodfromdate"]);
                        DateTime RentalPeriodLastDate = Convert.ToDateTime(dr["rentalperiodlastdate"]);

                        months =(RentalPeriodFromDate.Year - RentalPeriodFromDate.Year) *12 + (RentalPeriodLastDate.Month - RentalPeriodLastDate.Month);
                        InvestmentsJsonObject.AddressDtls.Add(AddressDtls);
                    }
                    if (tdsTypeId == 2)// To fetch Let out rental Income Data
                    {
                        // InterestPaid here reads the TDS-level interestpaid column, the only
                        // column of that name in the query, while PrincipalPaid reads
                        // inv.principalpaid.
                        var RentalIncomeDtls = new RentalIncomeDtls
                        {
                            AnnualRent = Convert.ToDecimal(dr["annualrent"]),
                            MunicipalTaxes = Convert.ToDecimal(dr["municipaltaxes"]),
                            NetAnnual = Convert.ToDecimal(dr["netannual"]),
                            StandardDeduction = Convert.ToDecimal(dr["standarddeduction"]),
                            PrincipalPaid = Convert.ToDecimal(dr["principalpaid"]),
                            InterestPaid = Convert.ToDecimal(dr["interestpaid"]),
                            LenderName = Convert.ToString(dr["lendername"]),
                            LenderPan = Convert.ToString(dr["lenderpan"]),
                            TDSInvestmentId =  Convert.ToInt64(dr["tdsinvestmentid"])
                        };
                        // Like the rent, the let-out income keeps only the last type 2 row's
                        // netincome.
                        letOutProperty = Convert.ToDecimal(dr["netincome"]);
                        InvestmentsJsonObject.RentalIncomeDtls.Add(RentalIncomeDtls);
                    }
                    if (tdsTypeId == 3)// To fetch Section80 C data From Investmnents
                    {
                        // Section C amounts are summed over all type 3 rows, so rows of 30000 and
                        // 20000 give 50000. The 150000 cap is applied later, after EPF and
                        // principal are added.
                        cAmount = cAmount + Convert.ToDecimal(dr["amount"]);
                        var CInvestmentDtls = new CInvestmentsDtls
                        {
                            InvestmentId = Convert.ToInt64(dr["investmentid"]),
                            SubInvestmentId = Convert.ToInt64(dr["subinvestmentid"]),
                            Amount = Convert.ToDecimal(dr["amount"]),
                            SubInvestmentName = Convert.ToString(dr["subinvestmentname"]),
                            TDSInvestmentId =  Convert.ToInt64(dr["tdsinvestmentid"])
                        };
                        InvestmentsJsonObject.CInvesmentsDtls.Add(CInvestmentDtls);
                    }

                    if (tdsTypeId == 4)// To fetch Section35d data From Investmnents
                    {
                        // Section D amounts are summed the same way over all type 4 rows and
                        // capped at 100000 later.
                        dAmount = dAmount + Convert.ToDecimal(dr["amount"]);
                        var DInvestmentDtls = new DInvestmentsDtls
                        {
                            InvestmentId = Convert.ToInt64(dr["investmentid"]),
                            SubInvestmentId = Convert.ToInt64(dr["subinvestmentid"]),
                            Amount = Convert.ToDecimal(dr["amount"]),
                            MaxLimit = Convert.ToDecimal(dr["maxlimit"]),
                            SubInvestmentName = Convert.ToString(dr["subinvestmentname"]),
                            TDSInvestmentId = Convert.ToInt64(dr["tdsinvestmentid"])
                        };
                        InvestmentsJsonObject.DInvesmentsDtls.Add(DInvestmentDtls);
                    }
                    if (tdsTypeId == 5)// To fetch Other Investments data From Investmnents
                    {
                        var OtherInvestmentDtls = new OtherInvestmentsDtls
                        {
                            InvestmentId = Convert.ToInt64(dr["investmentid"]),
                            SubInvestmentId = Convert.ToInt64(dr["subinvestmentid"]),
                            Amount = Convert.ToDecimal(dr["amount"]),
                            MaxLimit = Convert.ToDecimal(dr["maxlimit"]),
                            SubInvestmentName = Convert.ToString(dr["subinvestmentname"]),
                            TDSInvestmentId = Convert.ToInt64(dr["tdsinvestmentid"])
                        };
                        // Other investment exemptions keep only the last type 5 row's amount, and
                        // no cap is applied to them later.
                        otherInvestment_Examptions = Convert.ToDecimal(dr["amount"]);
                        InvestmentsJsonObject.OtherInvesmentsDtls.Add(OtherInvestmentDtls);
                    }

                    // The other income list gets an entry for each type 2 (let-out) row.
                    if (tdsTypeId == 2)//// To fetch Other Income Data
                    {
                        // The type 2 row's TDS-level values replace those read from the first row.
                        // Only SavingsDeposit is copied into the other income entry.
                        savingsDeposit = Convert.ToDecimal(dr["savingsdeposit"]);
                        otherSources = Convert.ToDecimal(dr["othersources"]);
                        fixedDeposit = Convert.ToDecimal(dr["fixeddeposit"]);
                        nationalSavingsCertificate = Convert.ToDecimal(dr["nationalsavingscertificate"]);

                        var OtherIncome = new TdsObject
                        {
                            SavingsDeposit = Convert.ToDecimal(dr["savingsdeposit"])
                        };
                        InvestmentsJsonObject.OtherIncome.Add(OtherIncome);
                    }
                    // After the loop, months holds the last row's value, whatever its type, and
                    // urbanizationType the last house rent row's value.
                    months = Convert.ToInt32(dr["months"]);
                    if (tdsTypeId == 1)
                    {
                        urbanizationType = Convert.ToString(dr["urbanizationtypename"]);
                    }
                }
       
            }
            // AnnualCTC is stored on the slab object for the caller. GetTdsTaxAmountAsync does not
            // read it; the surcharge step fetches the salary again by EmployeeId.
            var salaryinfo = await GetEmployeeSalaryByEmployeeIdAsync(srequest, employeeId);
            decimal salary = salaryinfo.Result.AnnualCTC; 

            // Salary components go in as monthly values, while rent, let-out, other income and
            // investment figures go in as annual totals. GetTdsTaxAmountAsync multiplies only the
            // salary fields.
            var TaxSlabObject = new TaxSlabObject
            {
                BasicAmount = basicAmount,
                HRA = hra,
                DA = hra,
                FixedAllowance = fixedAllowance,
                TravelAllowance = travelAllowance,
                UniformAllowance = uniformAllowance,
                AnnualRent = anualRent,
                EPF = epf,
                SavingsDeposit = savingsDeposit,
                FixedDeposit = fixedDeposit,
                InterestPaid = interestPaid,
                NationalSavingsCertificate = nationalSavingsCertificate,
                OtherSources = otherSources,
                OtherInvestment_Examptions = otherInvestment_Examptions,
                UrbanizationType = urbanizationType,
                Months = months,
                PrincipalPaid = principalPaid,
                LetOutProperty = letOutProperty,
                CAmount = cAmount,
                DAmount = dAmount,
                EmployeeId = employeeId,
                AnnualCTC = salary
            };
            _InvestmentsJsonObject.TaxSlabObjects.Add(TaxSlabObject);
            
            // Employee details are always computed under the old regime: passing false turns on
            // the HRA exemption and the capped deductions.
            var emptaxinfo = await GetTdsTaxAmountAsync( srequest, TaxSlabObject, false);
            // TotalTax is the full payable amount, with surcharge and cess already included; the
            // other two fields are its parts.
            var totalTax = new TotalTaxObject
            {
                totalTax = emptaxinfo.Result.TotalTax,
                surcharge = emptaxinfo.Result.Surcharge,
                cess = emptaxinfo.Result.Cess
            };
            InvestmentsJsonObject.TotalTax.Add(totalTax);
            return SelectResponse<InvestmentsJsonObject>.CreateSuccessResponse("success", InvestmentsJsonObject, 0);
        }

     

        /// <summary>
        /// Turns a slab object into payable tax for either regime. Salary is annualized, then the
        /// HRA exemption (old regime only) and a fixed 50000 standard deduction are taken off and
        /// other income is added. The old regime also subtracts capped deductions and rounds to 10
        /// before its slabs. Slab tax, an optional surcharge and a 4% cess on both make up the
        /// total, and the returned object carries only those three figures.
        /// </summary>
        public async Task<SelectResponse<TaxSlabObject>> GetTdsTaxAmountAsync(SelectRequest srequest, TaxSlabObject taxSlabObjects , bool isNewtaxSlab)
        {
            decimal ActualRent = default;
            decimal TaxableIncomeunderPreviousemployment = default;

            // Basic and fixed allowance are multiplied by 12, while HRA, DA, travel, uniform and
            // EPF are multiplied by 11. For example, basic 30000 gives 360000 and HRA 10000 gives
            // 110000.
            decimal basicAmount = taxSlabObjects.BasicAmount * 12;
            decimal hra = taxSlabObjects.HRA * 11;
            decimal da = taxSlabObjects.DA * 11;
            decimal fixedAllowance = taxSlabObjects.FixedAllowance * 12;
            decimal travelAllowance = taxSlabObjects.TravelAllowance *11 ;
            decimal uniformAllowance = taxSlabObjects.UniformAllowance * 11;
            decimal anualRent = taxSlabObjects.AnnualRent;
            decimal letOutProperty = taxSlabObjects.LetOutProperty;
            decimal otherSources = taxSlabObjects.OtherSources;
            decimal interestPaid = taxSlabObjects.InterestPaid;
            decimal savingsDeposit = taxSlabObjects.SavingsDeposit;
            decimal fixedDeposit = taxSlabObjects.FixedDeposit;
            decimal otherInvestment_Examptions = taxSlabObjects.OtherInvestment_Examptions;
            decimal epf = taxSlabObjects.EPF * 11;
            decimal nationalSavingsCertificate = taxSlabObjects.NationalSavingsCertificate;
            decimal principalPaid= taxSlabObjects.PrincipalPaid;
            decimal cAmount = taxSlabObjects.CAmount;
            decimal dAmount = taxSlabObjects.DAmount;
            // Example: basic 360000 + HRA 110000 + fixed 240000 + travel 11000 + uniform 0 =
            // 721000.
            decimal totalEarningsAmount = basicAmount + hra + fixedAllowance + travelAllowance + uniformAllowance;
            int months = taxSlabObjects.Months;


            // The HRA exemption is the least of annual HRA, 50% (Metro) or 40% (any other value,
            // including empty) of annual basic, and rent less 10% of basic. Example: HRA 110000,
            // rent 240000 in a Metro city, basic 360000: min(110000, 180000, 204000) = 110000.
            decimal section10AAmount;
            if (taxSlabObjects.UrbanizationType == "Metro")
            {
                section10AAmount = (basicAmount * 50) / 100;
            }
            else
            {
                section10AAmount = (basicAmount * 40) / 100;
            }
            decimal basic10 = (basicAmount * 10) / 100;

            // With no rent, ActualRent stays 0 and the minimum below is 0 whenever HRA and basic
            // are non-negative, so nothing is exempted.
            if (anualRent != 0)
            {
                ActualRent = anualRent - basic10;
            }
            decimal exemptUndersection10amount = default;
            // The new regime leaves the exemption at 0, so its salary income is the full earnings.
            if (!isNewtaxSlab)
            {
                 exemptUndersection10amount = Math.Min(Math.Min(hra, section10AAmount), ActualRent);
            }

            decimal totalAfterExemption = totalEarningsAmount - exemptUndersection10amount;
            decimal grossTotal = totalAfterExemption + TaxableIncomeunderPreviousemployment;
            decimal totalUnderSection16 = 50000; //fixed value
            // Continuing the example: 721000 - 110000 = 611000, and after the fixed 50000 standard
            // deduction the result is 561000. The deduction applies under both regimes.
            decimal incomeChargeableUndertheHeadSalaries = grossTotal - totalUnderSection16;
            // Interest paid is subtracted from other income, while principal paid goes to section
            // C. Example: savings 10000 + fixed deposit 20000 with nothing else gives 30000, so
            // grossTotalIncome is 561000 + 30000 = 591000.
            decimal otherIncome_ = letOutProperty + savingsDeposit + nationalSavingsCertificate + fixedDeposit + otherSources - interestPaid;
            decimal grossTotalIncome = incomeChargeableUndertheHeadSalaries + otherIncome_;
            decimal TotalTaxonincome = default, Taxslab1 = default, Taxslab2 = default, Taxslab3 = default, Taxslab4 = default, Taxslab5 = default,
                remainingamountslab1 = default, remainingamountslab2 = default, remainingamountslab3 = default, remainingamountslab4 = default;
            decimal totalIncomeRoundBy10Rupees = default;
            if (!isNewtaxSlab)
            {
                // Section C combines declared amounts with annual EPF and principal paid before
                // the 150000 cap. Section D is capped at 100000, and other exemptions are added
                // uncapped. Example: 50000 + EPF 19800 + principal 0 = 69800; adding D of 25000
                // gives deductions of 94800.
                cAmount = cAmount + epf + principalPaid;
                if (cAmount > 150000)
                {
                    cAmount = 150000;
                }
                if (dAmount > 100000)
                {
                    dAmount = 100000;
                }
                decimal totalDeductionUnderIVA = cAmount + dAmount + otherInvestment_Examptions;
                // Math.Round on decimal rounds halves to even, so 12345 becomes 12340 and 12355
                // becomes 12360. Continuing: 591000 - 94800 = 496200, which stays 496200.
                totalIncomeRoundBy10Rupees = Math.Round((grossTotalIncome - totalDeductionUnderIVA) / 10) * 10;

                // Zero or negative taxable income leaves TotalTaxonincome at 0.
                if (totalIncomeRoundBy10Rupees > 0)
                {
                    // Old-regime slabs: nothing up to 250000, 5% of the next 250000 (at most
                    // 12500), 20% of the next 500000 (at most 100000), and 30% above that.
                    // Example: 800000 gives 12500 + 20% of 300000 = 72500 in total, and 496200
                    // gives 5% of 246200 = 12310.
                    if (totalIncomeRoundBy10Rupees > 250000)
                    {
                        remainingamountslab1 = totalIncomeRoundBy10Rupees - 250000;
                        Taxslab1 = remainingamountslab1 > 250000 ? 12500 : remainingamountslab1 * 5 / 100; //Fixed Value 12500
                    }
                    else
                    {
                        Taxslab1 = 0;
                    }
                    // At or below 250000, remainingamountslab1 stays 0, so this remainder and the
                    // next go negative and add no tax.
                    remainingamountslab2 = remainingamountslab1 - 250000;
                    if (remainingamountslab2 > 500000)
                    {
                        Taxslab2 = 100000; //Fixed Value 100000
                    }
                    else if (remainingamountslab2 > 0)
                    {
                        Taxslab2 = remainingamountslab2 * 20 / 100;
                    }
                    remainingamountslab3 = remainingamountslab2 - 500000;
                    if (remainingamountslab3 > 0)
                    {
                        Taxslab3 = remainingamountslab3 * 30 / 100;
                    }
                    TotalTaxonincome = Taxslab1 + Taxslab2 + Taxslab3;
                }
            }
            else
            {
                // The new regime applies no deductions and no rounding, and its slabs use
                // grossTotalIncome directly. At or below 300000 every remainder stays 0 and the
                // tax is 0.
                if(grossTotalIncome > 0)
                {
                    if (grossTotalIncome > 300000)
                    {
                        remainingamountslab1 = grossTotalIncome - 300000;
                        // The first 300000 is nil. Each following full 300000 slab adds a fixed
                        // amount at its rate: 15000 at 5%, 30000 at 10%, 45000 at 15% and 60000 at
                        // 20%. The remainder above them is taxed at 30%.
                        Taxslab1 = 0; //Nil slab
                    }
                    else
                    {
                        Taxslab1 = 0;
                    }

                    // Example: 1000000 leaves 700000 after the nil slab, 400000 after the 5% slab
                    // (15000) and 100000 after the 10% slab (30000). The 15% slab then takes 15000
                    // and nothing reaches 20%, for a total of 60000.
                    if (remainingamountslab1 > 300000)
                    {
                        remainingamountslab2 = remainingamountslab1 - 300000;
                        Taxslab2 = 15000;
                    }
                    else
                    {
                        Taxslab2 = remainingamountslab1 * 5 / 100;
                    }

                    if (remainingamountslab2 > 300000)
                    {
                        remainingamountslab3 = remainingamountslab2 - 300000;
                        Taxslab3 = 30000;
                    }
                    else
                    {
                        Taxslab3 = remainingamountslab2 * 10 / 100;
                    }

                    if (remainingamountslab3 > 300000)
                    {
                        remainingamountslab4 = remainingamountslab3 - 300000;
                        Taxslab4 = 45000;
                    }
                    else
                    {
                        Taxslab4 = remainingamountslab3 * 15 / 100;
                    }
                    if (remainingamountslab4 > 0)
                    {
                        // Example: a remainder of 1600000 here gives 60000 + 30% of 1300000 =
                        // 450000.
                        Taxslab5 = remainingamountslab4 > 300000 ? 60000 + (remainingamountslab4 - 300000) * 30 / 100 : remainingamountslab4 * 20 / 100;
                    }
                }
                TotalTaxonincome = Taxslab1 + Taxslab2 + Taxslab3 + Taxslab4 + Taxslab5;

            }

            
            decimal surcharge = default;
            // The surcharge is only looked up when the taxable income of the chosen regime is
            // above 5000000: the rounded income for the old regime, grossTotalIncome for the new.
            if ((isNewtaxSlab ? grossTotalIncome : totalIncomeRoundBy10Rupees) > 5000000)
            {
                 // The surcharge is computed from the slab tax before cess. Its band is chosen
                 // from the employee's annual CTC, not from the income tested here.
                 surcharge = await GetTdSurcharge(srequest, taxSlabObjects.EmployeeId, TotalTaxonincome);
            }
            
           
            // Cess is 4% of slab tax plus surcharge. Example: tax 12310 with no surcharge gives
            // cess 492.4 and payable 12802.4.
            decimal cess = (TotalTaxonincome + surcharge) * 4 / 100;
            decimal TaxPayable = TotalTaxonincome + cess + surcharge;
            // Only the three totals are set; every other field on the returned slab object keeps
            // its default.
            var TaxSlabObject = new TaxSlabObject
            {
                Surcharge = surcharge,
                TotalTax = TaxPayable,
                Cess = cess,
            };
            return SelectResponse<TaxSlabObject>.CreateSuccessResponse("success", TaxSlabObject, 0);
        }

        /// <summary>
        /// Fetches the annual CTC, chooses a rate band from it, and hands the band's start,
        /// threshold tax and percentage to GetTdsMarginalRelief. Every bound is strict, so a CTC at
        /// or below 5000000, or exactly 10000000, 20000000 or 50000000, matches no band and the
        /// surcharge is 0.
        /// </summary>
        public async Task<decimal> GetTdSurcharge(SelectRequest srequest, long employeeId, decimal totalTaxamount)
        {
            decimal surcharge = default;
            var salaryinfo = await GetEmployeeSalaryByEmployeeIdAsync(srequest, employeeId);
            decimal salary = salaryinfo.Result.AnnualCTC;
            decimal grossincome = salary;
            // Bands: 10% above 5000000 and below 10000000, starting at 5000000; 15% above 10000000
            // and below 20000000, 25% above 20000000 and below 50000000, and 37% above 50000000,
            // all three starting at 10000000.
            if (grossincome > 5000000 && grossincome < 10000000)
            {
                decimal StanderedAmount = 5000000;
                decimal TaxonThresholds = 1312500; //Fixed
                int Percentage = 10;
                surcharge = GetTdsMarginalRelief(srequest, grossincome, totalTaxamount, StanderedAmount, TaxonThresholds, Percentage);
            }
            else if (grossincome > 10000000 && grossincome < 20000000)
            {
                decimal StanderedAmount = 10000000;
                decimal TaxonThresholds = 7687031; //Fixed
                int Percentage = 15;
                surcharge = GetTdsMarginalRelief(srequest, grossincome, totalTaxamount, StanderedAmount, TaxonThresholds, Percentage);
            }
            else if (grossincome > 20000000 && grossincome < 50000000)
            {
                decimal StanderedAmount = 10000000;
                decimal TaxonThresholds = 23144531;//Fixed
                int Percentage = 25;
                surcharge = GetTdsMarginalRelief(srequest, grossincome, totalTaxamount, StanderedAmount, TaxonThresholds, Percentage);
            }
            else if (grossincome > 50000000)
            {
                decimal StanderedAmount = 10000000;
                decimal TaxonThresholds = 3093750; //Fixed
                int Percentage = 37;
                surcharge = GetTdsMarginalRelief(srequest, grossincome, totalTaxamount, StanderedAmount, TaxonThresholds, Percentage);
            }
            return surcharge;
        }
        /// <summary>
        /// Returns the given percentage of the tax, reduced by however far tax plus surcharge
        /// exceeds the threshold tax plus the income above the band start. Income is the gross
        /// figure less a fixed 50000, the same standard deduction used in the slab calculation.
        /// </summary>
        public decimal GetTdsMarginalRelief(SelectRequest srequest, decimal grossincome, decimal totalTaxamount, decimal standeredAmount, decimal taxonThresholds, int percentage)
        {
            decimal surcharge = default;

            decimal incomechargeabletheHeadSalaries = grossincome - 50000; //standard Deduction
            decimal percentageInPrice = (totalTaxamount * percentage) / 100;
            decimal totalAmount = percentageInPrice + totalTaxamount;
            // Example in the 10% band: CTC 5100000 gives income 5050000, which is 50000 above the
            // start. Tax 1300000 gives 130000 at 10% and 1430000 in all; 1430000 - 1312500 - 50000
            // = 67500 > 0, so the surcharge is 130000 - 67500 = 62500. Tax 1200000 gives -42500,
            // so the full 120000 applies.
            decimal taxablecondition = totalAmount - taxonThresholds - (incomechargeabletheHeadSalaries - standeredAmount);
            if (taxablecondition > 0)
            {
                surcharge = percentageInPrice - taxablecondition;
            }
            else
            {
                surcharge = percentageInPrice;
            }

            return surcharge;
        }



        // GetTdsInvestmentDetailsAsync get using TdsInvestmentName
        [SelectMethod(
               ModuleName = "payroll",
               AppName = "hrms",
               PackageName = "galmelio",
               UniqueName = "galmelio_hrm_payroll_tdsinvestmentdetails",
               ApiName = "tdsinvestmentdetails",
               MethodName = "tdsinvestmentdetails",
               Description = "tdsinvestmentdetails",
               ParamName1 = "tdsinvestmentname")]
        public async Task<SelectResponse<TDSInvestments>> GetTdsInvestmentDetailsAsync(SelectRequest srequest, string tdsInvestmentName)
        {
            // The name and a false DInvestmentIsParent flag are ANDed onto the request's existing
            // filter, and the combined expression is set back on srequest before the single-record
            // fetch.
            var exp = srequest.Filter();
            exp &= Exp.Eq(TDSInvestments.Property.TdsInvestmentName.ToString(), tdsInvestmentName);
            exp &= Exp.Eq(TDSInvestments.Property.DInvestmentIsParent.ToString(), false);
            srequest.Filter(exp);
            return await GetSingleAsync<TDSInvestments>(srequest);
        }
        [SelectMethod(
              ModuleName = "payroll",
              AppName = "hrms",
              PackageName = "galmelio",
              UniqueName = "galmelio_hrm_payroll_getotherinvestmentmaxlimit",
              ApiName = "getotherinvestmentmaxlimit",
              MethodName = "getotherinvestmentmaxlimit",
              Description = "getotherinvestmentmaxlimit",
              ParamName1 = "otherinvestmentname")]
        public async Task<SelectResponse<TDSInvestments>> getOtherInvestmentMaxLimitAsync(SelectRequest srequest, string otherInvestmentName)
        {
            // This is the same lookup as GetTdsInvestmentDetailsAsync, except that the name comes
            // from otherInvestmentName and the flag tested is OtherInvestmentIsParent.
            var exp = srequest.Filter();
            exp &= Exp.Eq(TDSInvestments.Property.TdsInvestmentName.ToString(), otherInvestmentName);
            exp &= Exp.Eq(TDSInvestments.Property.OtherInvestmentIsParent.ToString(), false);
            srequest.Filter(exp);
            return await GetSingleAsync<TDSInvestments>(srequest);
        }

        [ActionMethod(
            ModuleName = "payroll",
            AppName = "hrms",
            PackageName = "galmelio",
            UniqueName = "galmelio_hrm_payroll_refreshmasterdata",
            ApiName = "refreshmasterdata",
            MethodName = "refreshmasterdata",
            Description = "refreshmasterdata")]
        public async Task<ActionResponse> RefreshMasterDataAsync(ActionRequest request)
        {
            // Completes at once and returns an empty ActionResponse; no data is read or changed.
            await Task.CompletedTask;
            return new ActionResponse();
        }


    }
    }

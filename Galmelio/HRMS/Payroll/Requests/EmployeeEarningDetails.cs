/*
 * Declares request and data-transfer shapes for payroll. They cover salary lines grouped into
 * earnings, deductions and reimbursements, pay-run component rows, income tax inputs, and lists of
 * rent, investment and other-income declarations with tax totals. No type here declares methods of
 * its own; values only pass between callers. The container types (EmployeeSalaryObject,
 * TerminateEmployeeSalaryObject, InvestmentsJsonObject and _InvestmentsJsonObject) nest the row
 * types in lists. None of those lists is created here, so each stays null until a caller or
 * deserializer assigns it.
 */
using System;
using System.Collections.Generic;

namespace Galmelio.Hrms.Payroll.Requests
{
    /// <summary>
    /// [Serializable] marks this type for runtime serialization, and it is the only type in this
    /// file with the attribute. Every amount field below is a string, so callers must parse it
    /// before arithmetic, and an empty or non-numeric string gives no number.
    /// </summary>
    [Serializable]
    public class EarningTypes
    {
        public long EarningTypeId { get; set; }
        public int ComponentTypeId { get; set; }

        public string EarningTypeName { get; set; }
        public string AnnualCTC { get; set; }
        public string Basic { get; set; }
        public string HouseRentAllowance { get; set; }
        public string ConveyanceAllowance { get; set; }
        public string DearnessAllowance { get; set; }
        public string Bonus { get; set; }
        public string Commission { get; set; }
        public string ChildrenEducationAllowance { get; set; }
        public string HospitalExpenditureAllowance { get; set; }
        public string TransportAllowance { get; set; }
        public string HelperAllowance { get; set; }
        public string TravellingAllowance { get; set; }
        public string UniformAllowance { get; set; }
        public string DailyAllowance { get; set; }
        public string CityCompensatoryAllowance { get; set; }
        public string OvertimeAllowance { get; set; }
        public string TelephoneAllowance { get; set; }
        public string FixedMedicalAllowance { get; set; }
        public string ProjectAllowance { get; set; }
        public string FoodAllowance { get; set; }
        public string HolidayAllowance { get; set; }
        public string EntertainmentAllowance { get; set; }
        public string CustomAllowance { get; set; }
        public string FoodCoupon { get; set; }
        public string GiftCoupon { get; set; }
        public string ResearchAllowance { get; set; }
        public string BooksandPeriodicalsAllowance { get; set; }
        public string FuelAllowance { get; set; }
        public string DriverAllowance { get; set; }
        public string LeaveEncashment { get; set; }
        public string VehicleMaintenanceAllowance { get; set; }
        public string TelephoneandInternetAllowance { get; set; }
        public string FixedAllowance { get; set; }
        public string HostelExpenditureAllowance { get; set; }
        public string LeaveTravelAllowance { get; set; }
    }

    /// <summary>
    /// All three lists hold SalaryItemDetails, so one row shape serves earnings, deductions and
    /// reimbursements alike. Each list is null until assigned, so iterate only after a null check.
    /// </summary>
    public class EmployeeSalaryObject
    {
        public List<SalaryItemDetails> Earnings { get; set; }
        public List<SalaryItemDetails> Deductions { get; set; }
        public List<SalaryItemDetails> Reimbursements { get; set; }
    }

   /// <summary>
   /// Holds annual and monthly amounts side by side. Nothing in this type derives one from the
   /// other or keeps them in step.
   /// </summary>
   public class SalaryItemDetails
   {
	    public long TemplateItemId{ get; set; }
        public decimal AnnualCTC { get; set; }

        public long EarningTypeId { get; set; }
        public long DeductionPlanId { get; set; }
  	    public decimal AmountAnnually{ get; set; }
   	    public decimal AmountMonthly{ get; set; }
   	    public decimal CalculationAmont{ get; set; }
   	    /// <summary>
   	    /// This is a numeric code, with its display name carried alongside in CalculationTypeName;
   	    /// nothing here checks that the two agree.
   	    /// </summary>
   	    public int CalculationType{ get; set; }
  	    public string CalculationTypeName{ get; set; }
  	    public string EarningTypeName{ get; set; }
	    public long TemplateId{ get; set; }
  	    public long SalaryComponentId{ get; set; }
  	    public long ReimbursementTypeId{ get; set; }
  	    public long EmployeeSalaryDetailSubComponentId{ get; set; }
  	    public string TemplateName{ get; set; }
  	    public long EmployeeSalaryDetailId { get; set; }
        public int ReviseCalculationType { get; set; }
  	    public int ComponentTypeId { get; set; }
  	    /// <summary>
  	    /// The percentage is a decimal, so a fractional revision such as 7.5 is held as such.
  	    /// </summary>
  	    public decimal RevisePercentage { get; set; }
  	    /// <summary>
  	    /// DateTime is a value type, so when unset these two hold DateTime.MinValue rather than
  	    /// null, and a null check cannot tell a missing date from a real one.
  	    /// </summary>
  	    public DateTime PayoutMonth { get; set; }
  	    public DateTime ReviseSalaryEffectiveFrom { get; set; }

   }

    /// <summary>
    /// One component row of a pay run, keyed by PayRunId and PayRunEmployeeId. When unset, Amount
    /// is zero and IsActive is false.
    /// </summary>
    public class payrun
    {
        public long PayRunId { get; set; }

        public long PayRunEmployeeId { get; set; }

        public int ComponentTypeId { get; set; }

        public string EarningName { get; set; }

        public long SalaryComponentId { get; set; }

        public decimal Amount { get; set; }

        public bool IsActive { get; set; }

    }
    /// <summary>
    /// Carries two separate lists of payrun rows, EarningComponents and DeleteComponents. Both
    /// default to null.
    /// </summary>
    public class TerminateEmployeeSalaryObject
    {
        public List<payrun> EarningComponents { get; set; }
        public List<payrun> DeleteComponents { get; set; }
    }

    /// <summary>
    /// Derives from Unibase.Platform.Data.BaseRequest, so it carries whatever that base class
    /// defines as well as the figures below. Age is a string, so any numeric comparison on it needs
    /// parsing first.
    /// </summary>
    public class IncomeTaxObject : Unibase.Platform.Data.BaseRequest
    {
        public decimal GrossPay { get; set; }
        public decimal OtherExemptions { get; set; }
        public decimal InterestOnHousingLoan { get; set; }
        public decimal CInvestments { get; set; }
        public decimal CCDInvestments { get; set; }

        public decimal CCD1Binvestments { get; set; }
        public decimal DInvestments { get; set; }
        public decimal EInvestments { get; set; }
        public decimal EEAInvestments { get; set; }
        public decimal EEBInvestments { get; set; }

        public decimal GInvestments { get; set; }
        public decimal InterestFromSavings { get; set; }
        public decimal RentalIncome { get; set; }
        public decimal MunicipalTax { get; set; }
        public decimal IpoHousingLoanInterest { get; set; }

        public decimal OtherIncome { get; set; }
        public string Age { get; set; }

    }
    public class AddressDtls
    {
       /// <summary>
       /// The rental period dates are strings, not DateTime, so their format is whatever the sender
       /// supplied. Months is held on its own and is not computed from these dates here.
       /// </summary>
       public string RentalPeriodFromDate { get; set; }

       public string RentalPeriodLastDate { get; set; }

       public decimal TotalRent { get; set; }

       public string Address { get; set; }

       public string LandLordName { get; set; }

       public string UrbanizationType { get; set; }

       public string LandLordPan { get; set; }

       public decimal Amount { get; set; }

       public long TDSInvestmentId { get; set; }

       public int Months { get; set; }
        
    }

    public class RentalIncomeDtls
    {
        public long InvestmentId { get; set; }
        public decimal AnnualRent { get; set; }

        public decimal MunicipalTaxes { get; set; }

        public decimal NetAnnual { get; set; }

        public decimal StandardDeduction { get; set; }

        public bool RepayingHomeLoan { get; set; }

        public decimal PrincipalPaid { get; set; }

        public decimal InterestPaid { get; set; }

        public string LenderName { get; set; }

        public string LenderPan { get; set; }

        public long TDSInvestmentId { get; set; }

    }

    public class CInvestmentsDtls
    {
        public long InvestmentId { get; set; }

        public long SubInvestmentId { get; set; }

        public decimal Amount { get; set; }

        public string SubInvestmentName { get; set; }

        public long TDSInvestmentId { get; set; }

    }

    public class DInvestmentsDtls
    {
        public long InvestmentId { get; set; }

        public long SubInvestmentId { get; set; }

        public decimal Amount { get; set; }

        public decimal MaxLimit { get; set; }

        public string SubInvestmentName { get; set; }

        public long TDSInvestmentId { get; set; }

    }

    public class OtherInvestmentsDtls
    {
        public long InvestmentId { get; set; }

        public long SubInvestmentId { get; set; }

        public decimal Amount { get; set; }

        public decimal MaxLimit { get; set; }

        public string SubInvestmentName { get; set; }

        public long TDSInvestmentId { get; set; }

    }

    public class TdsObject
    {
        public decimal OtherSources { get; set; }

        public decimal SavingsDeposit { get; set; }

        public decimal FixedDeposit { get; set; }

        public decimal NationalSavingsCertificate { get; set; }

        /// <summary>
        /// Spelled TdsInvestmentId here but TDSInvestmentId in the other row types. The two names
        /// differ in case, which matters wherever names are matched case-sensitively.
        /// </summary>
        public long TdsInvestmentId { get; set; }
    }

    public class TotalTaxObject
    {
        /// <summary>
        /// These property names are lowercase, unlike most types here, so under case-sensitive
        /// binding they match only lowercase member names.
        /// </summary>
        public decimal totalTax { get; set; }
        public decimal surcharge { get; set; }
        public decimal cess { get; set; }
    }

    /// <summary>
    /// Aggregates every declaration list for one investment record. CInvesmentsDtls,
    /// DInvesmentsDtls and OtherInvesmentsDtls are spelled differently from their element types,
    /// and a name-based serializer reads and writes these property names as they stand, so renaming
    /// one changes the serialized shape.
    /// </summary>
    public class InvestmentsJsonObject
    {
        public List<AddressDtls> AddressDtls { get; set; }
        public List<RentalIncomeDtls> RentalIncomeDtls { get; set; }
        public List<CInvestmentsDtls> CInvesmentsDtls { get; set; }
        public List<DInvestmentsDtls> DInvesmentsDtls { get; set; }

        public List<OtherInvestmentsDtls> OtherInvesmentsDtls { get; set; }

        /// <summary>
        /// OtherIncome holds TdsObject rows, so the property name does not match its element type's
        /// name.
        /// </summary>
        public List<TdsObject> OtherIncome { get; set; }

        /// <summary>
        /// TotalTax is a list, so it can hold several totals; nothing here picks which one applies.
        /// </summary>
        public List<TotalTaxObject> TotalTax { get; set; }
    }

    /// <summary>
    /// A flat set of per-employee figures that mixes salary components, rent, interest and
    /// investment amounts with the tax figures TotalTax, Surcharge and Cess. All amounts are
    /// decimal, and UrbanizationType is a string.
    /// </summary>
    public class TaxSlabObject
    {
        public decimal BasicAmount { get; set; }
        public decimal HRA { get; set; }
        public decimal DA { get; set; }
        public decimal FixedAllowance { get; set; }
        public decimal UniformAllowance { get; set; }
        public decimal TravelAllowance { get; set; }
        public string UrbanizationType { get; set; }
        public decimal EPF { get; set; }
        public decimal AnnualRent { get; set; }
        public decimal totalearningsamount { get; set; }
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// months and Months are two separate properties that differ only in case, so setting one
        /// leaves the other at zero.
        /// </summary>
        public int months { get; set; }
        public decimal TotalTax { get; set; }
        public decimal LetOutProperty { get; set; }
        public decimal SavingsDeposit { get; set; }
        public decimal FixedDeposit { get; set; }
        public decimal NationalSavingsCertificate { get; set; }
        public decimal OtherSources { get; set; }
        public decimal InterestPaid { get; set; }
        public decimal OtherInvestment_Examptions { get; set; }
        public int Months { get; set; }
        public decimal PrincipalPaid { get; set; }
        public decimal CAmount { get; set; }
        public decimal DAmount { get; set; }
        public long EmployeeId { get; set; }
        public decimal AnnualCTC { get; set; }

        public decimal Surcharge { get; set; }
        public decimal Cess { get; set; }
       
    }

    /// <summary>
    /// Wraps a list of TaxSlabObject rows; like the other containers here, the list is null until
    /// assigned.
    /// </summary>
    public class _InvestmentsJsonObject
    {
        public List<TaxSlabObject> TaxSlabObjects { get; set; }
    }

}

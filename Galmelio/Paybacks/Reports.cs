/*
 * Defines the report keys of the Paybacks module, each a UniqueKey of type UniqueType.Report whose
 * app segment equals its final string. Reports is not a static class, but it holds only static
 * fields, so the keys are read through the type name. Coupon_MReport and MReport are separate keys
 * with different strings.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Paybacks;
public class Reports
{
    /// <summary>
    /// Shares the name "Schemes" with AppKey.Schemes and Apps.Schemes; only the UniqueType tells
    /// these three apart.
    /// </summary>
    public static UniqueKey Schemes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Schemes", UniqueType.Report, "Schemes");
    public static UniqueKey Coupon_MReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Coupon_MReport", UniqueType.Report, "Coupon_MReport");
    public static UniqueKey MReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "MReport", UniqueType.Report, "MReport");
    public static UniqueKey CouponPackage = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponPackage", UniqueType.Report, "CouponPackage");
    public static UniqueKey CouponPlans = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponPlans", UniqueType.Report, "CouponPlans");
    public static UniqueKey CouponSerialNumber = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponSerialNumber", UniqueType.Report, "CouponSerialNumber");
    public static UniqueKey CouponGenerations = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponGenerations", UniqueType.Report, "CouponGenerations");
    public static UniqueKey CouponSubmissions = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponSubmissions", UniqueType.Report, "CouponSubmissions");
}

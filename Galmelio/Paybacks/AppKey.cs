/*
 * Defines one UniqueKey of type UniqueType.App for each of nine Paybacks apps: coupons, schemes,
 * coupon packages, plans, groups, serial numbers, generations, submissions and requests. Unlike
 * the action keys, these do not use KeyParameters.App. Each key passes its own name as both the
 * app segment and the final string, so a rename must change both together. Apps holds a matching
 * UniqueType.Icon key for each of the same nine names.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Paybacks;
public static class AppKey
{
    public static UniqueKey Coupons = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Coupons", UniqueType.App, "Coupons");
    public static UniqueKey Schemes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Schemes", UniqueType.App, "Schemes");
    public static UniqueKey CouponPackage = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponPackage", UniqueType.App, "CouponPackage");
    public static UniqueKey CouponPlans = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponPlans", UniqueType.App, "CouponPlans");
    public static UniqueKey CouponGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponGroups", UniqueType.App, "CouponGroups");
    public static UniqueKey CouponSerialNumber = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponSerialNumber", UniqueType.App, "CouponSerialNumber");
    public static UniqueKey CouponGenerations = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponGenerations", UniqueType.App, "CouponGenerations");
    public static UniqueKey CouponSubmissions = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponSubmissions", UniqueType.App, "CouponSubmissions");
    public static UniqueKey CouponRequests = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponRequests", UniqueType.App, "CouponRequests");
}

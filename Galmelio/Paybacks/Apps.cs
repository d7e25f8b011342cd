/*
 * Provides the icon keys for the Paybacks apps, one UniqueKey of type UniqueType.Icon per app. The
 * nine names and app segments are the same as in AppKey, so an app key and its icon key differ
 * only in UniqueType, and keeping both lists in step lets code pair them by name. Each key uses
 * its own name as the app segment rather than KeyParameters.App.
 */
using Unibase.Platform.Keys;
namespace Galmelio.Paybacks;
public static class Apps
{
    /// <summary>
    /// The app segment "Coupons" is a literal here, so it stays the same even if KeyParameters.App
    /// is changed.
    /// </summary>
    public static UniqueKey Coupons = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Coupons", UniqueType.Icon, "Coupons");
    public static UniqueKey Schemes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Schemes", UniqueType.Icon, "Schemes");
    public static UniqueKey CouponGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponGroups", UniqueType.Icon, "CouponGroups");
    public static UniqueKey CouponPackage = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponPackage", UniqueType.Icon, "CouponPackage");
    public static UniqueKey CouponPlans = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponPlans", UniqueType.Icon, "CouponPlans");
    public static UniqueKey CouponSerialNumber = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponSerialNumber", UniqueType.Icon, "CouponSerialNumber");
    public static UniqueKey CouponGenerations = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponGenerations", UniqueType.Icon, "CouponGenerations");
    public static UniqueKey CouponSubmissions = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponSubmissions", UniqueType.Icon, "CouponSubmissions");
    public static UniqueKey CouponRequests = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponRequests", UniqueType.Icon, "CouponRequests");
}

/*
 * Defines the role-setting keys of the Paybacks module, each a UniqueKey of type
 * UniqueType.RoleSetting whose final string names a permission. The app segment is not uniform:
 * some keys use KeyParameters.App, others a literal such as "CreateReport", "Report" or
 * "CouponPackage". Two keys with the same final string but different app segments are therefore
 * distinct. Report permissions cover create, view, update, delete, manage, administrate,
 * duplicate, edit and export, report-group permissions cover create through administrate, and the
 * rest each grant viewing of one app.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Paybacks;
public static class RoleSettings
{
    public static UniqueKey CreateReport= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module,"CreateReport", UniqueType.RoleSetting, "CreateReport");
    /// <summary>
    /// The app segment here is "Report", not "ViewReport", unlike the create, update and delete
    /// report keys around it, which repeat their own name.
    /// </summary>
    public static UniqueKey ViewReport= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Report", UniqueType.RoleSetting, "ViewReport");
    public static UniqueKey UpdateReport= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module,"UpdateReport", UniqueType.RoleSetting, "UpdateReport");
    public static UniqueKey DeleteReport= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module,"DeleteReport", UniqueType.RoleSetting, "DeleteReport");
    /// <summary>
    /// The manage, administrate, duplicate, edit and export report keys take KeyParameters.App, the
    /// same app segment the action keys use.
    /// </summary>
    public static UniqueKey ManageReport= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "ManageReport");
    public static UniqueKey AdministrateReport= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "AdministrateReport");
    public static UniqueKey DuplicateReport= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module,KeyParameters.App, UniqueType.RoleSetting, "DuplicateReport");
    public static UniqueKey EditReport= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "EditReport");
    public static UniqueKey ExportReport= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "ExportReport");
    /// <summary>
    /// Uses the app segment "CouponPackage", matching the app segment of AppKey.CouponPackage.
    /// </summary>
    public static UniqueKey ViewCouponPackage= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module,"CouponPackage", UniqueType.RoleSetting, "ViewCouponPackage");
    public static UniqueKey CreateReportGroup= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "CreateReportGroup");
    public static UniqueKey ViewReportGroup= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "ViewReportGroup");
    public static UniqueKey UpdateReportGroup= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "UpdateReportGroup");
    public static UniqueKey DeleteReportGroup= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "DeleteReportGroup");
    public static UniqueKey ManageReportGroup= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "ManageReportGroup");
    public static UniqueKey AdministrateReportGroup= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, "AdministrateReportGroup");
    public static UniqueKey ViewCouponSerialNumber= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module,"CouponSerialNumber", UniqueType.RoleSetting, "ViewCouponSerialNumber");
    public static UniqueKey ViewCouponSubmissions= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "CouponSubmissions", UniqueType.RoleSetting, "ViewCouponSubmissions");
    /// <summary>
    /// The literal "Coupons" equals the current KeyParameters.App, so this key shares its app
    /// segment with the keys built from that field. It will not follow the field if the field is
    /// changed.
    /// </summary>
    public static UniqueKey ViewCoupons= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module,"Coupons", UniqueType.RoleSetting, "ViewCoupons");
}

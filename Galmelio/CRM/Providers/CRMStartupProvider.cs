/*
 * Registers two static event handlers at startup and answers them by reading CRM records through
 * resolved managers. When an identity is created, the user's contact record drives a chain of
 * lookups: installed app, branch and company details, currency, navigation, theme, layout and
 * first-login state. Each value is stored on the identity with AddSetting. Every async manager
 * call is blocked on synchronously because both handlers are plain synchronous delegates. One
 * SelectRequest built from the identity is reused for the reads, and Initialize must run before
 * identities are created for any of this to happen.
 */
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Configurations;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Membership.Infos;
using User = Unibase.Platform.Membership.Infos.User;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Themes.Managers;
using Unibase.Security;
using Unibase.Security.Principal;
using System;
using System.Threading.Tasks;

namespace Galmelio.CRM.Providers
{
    /// <summary>
    /// The startup pipeline picks this class up through IStartupProvider; its only work is wiring
    /// the two events in Initialize.
    /// </summary>
    public class CrmStartupProvider : IStartupProvider
    {
        public void Initialize()
        {
            // Both events are static, so each call to Initialize adds another subscription and the
            // handlers then run once per call.
            AppIdentity.OnIdentityCreated += AppIdentity_OnIdentityCreated;
            User.OnUserLoginCount += UserLoginCount;
        }

        /// <summary>
        /// Answers the login-count event by delegating to the contact manager and copying only
        /// TotalRecords into a fresh response. Any error text goes back through the ref parameter
        /// instead of the response.
        /// </summary>
        SelectResponse UserLoginCount(SelectRequest request, ref string Error)
        {
            IContactManager _contactManager = DependencyConfig.Resolve<IContactManager>();
            var result = _contactManager.GetCurrentInternalUserLoginCount(request).GetAwaiter().GetResult();
            // The ref parameter arrives with the caller's value, so it is cleared first; otherwise
            // a stale message would survive a successful call.
            Error = null;
            if (result.Status == ResponseStatus.Error) { Error = result.Message; }
            return new SelectResponse()
            {
                TotalRecords = result.TotalRecords,
            };
        }

        /// <summary>
        /// Intentionally empty: all registration happens in Initialize.
        /// </summary>
        public async Task InitializeAsync()
        {
        }

        /// <summary>
        /// Runs once per created identity and enriches it with settings read by the rest of the
        /// application.
        /// </summary>
        private void AppIdentity_OnIdentityCreated(AppIdentity identity)
        {
            try
            {

                // Carries the new identity so every lookup below runs in that user's context; the
                // same request object is passed to nearly every read.
                var sreq = new SelectRequest() { Identity = identity };
                var _companyManager = DependencyConfig.Resolve<ICompanyManager>();
                var _contactManager = DependencyConfig.Resolve<IContactManager>();
                var _identityManager = DependencyConfig.Resolve<IIdentityManager>();

                var usercontact = _contactManager.GetContactAsync(sreq, identity.UserId).GetAwaiter().GetResult();
                // Without a contact for the user, no settings are added at all.
                if (usercontact.Result != null)
                {
                    var usercont = usercontact.Result;
                    var empcont = _contactManager.GetEmployeeAsync(sreq, identity.UserId).GetAwaiter().GetResult();
                    // Picks installedappid in priority order: the employee record's app, else the
                    // contact's own app when nonzero, else the app looked up by name. For example,
                    // a user with no employee record and a contact InstalledAppId of 0 gets the
                    // named app's id.
                    if (empcont.Result != null)
                    {
                        identity.AddSetting("installedappid", empcont.Result.InstalledAppId);
                    }
                    else
                    {
                        if (usercont.InstalledAppId == 0)
                        {
                            var _appManager = DependencyConfig.Resolve<IAppManager>();
                            var appname = "Galmelio_Platform_CRM_PhoneBook_App_PhoneBook";
                            var instAppId = _appManager.GetInstalledAppAsync(sreq, appname).GetAwaiter().GetResult();
                            // A null Result from the name lookup throws here and jumps to the
                            // catch, so none of the later settings are added.
                            identity.AddSetting("installedappid", instAppId.Result.InstalledAppId);
                        }
                        else
                            identity.AddSetting("installedappid", usercont.InstalledAppId);
                    }

                    // These two settings are added even when the branch lookup below finds
                    // nothing.
                    identity.AddSetting("branchid", usercont.DefaultBranchId);
                    identity.AddSetting("isrestricteduser", usercont.IsRestrictedUser);
                    // All company, address, currency, navigation and environment settings depend
                    // on finding this branch; without it they are simply absent.
                    var branchtask = _companyManager.GetBranchAsync(sreq, usercont.DefaultBranchId).GetAwaiter().GetResult();
                    if (branchtask.Result != null)
                    {
                        // The multi-currency setting is keyed by the company version GUID, while
                        // the GSTIN lookup just below uses the plain CompanyId.
                        var multiCurrency = _companyManager.GetCurrencybyCompanyId(sreq, branchtask.Result.CompanyVersionGuId, "Galmelio_Crm_Company_Setting_MultiCurrency").GetAwaiter().GetResult();
                        var gstin = _companyManager.GetGstnobyCompanyId(sreq, branchtask.Result.CompanyId).GetAwaiter().GetResult();

                        identity.AddSetting("companyid", branchtask.Result.CompanyId);
                        identity.AddSetting("companyname", branchtask.Result.CompanyName);
                        identity.AddSetting("companyshortcode", branchtask.Result.CompanyShortCode);
                        identity.AddSetting("gstinno", gstin.Result);
                        identity.AddSetting("cityname", branchtask.Result.CityName);
                        identity.AddSetting("cityid", branchtask.Result.CityId);
                        identity.AddSetting("addressline1", branchtask.Result.AddressLine1);
                        identity.AddSetting("branchname", branchtask.Result.BranchName);
                        identity.AddSetting("branchcode", branchtask.Result.ShortCode);
                        identity.AddSetting("branchpincode", branchtask.Result.ZipCode);
                        identity.AddSetting("imageurl", branchtask.Result.ImageUrl);
                        identity.AddSetting("basecurrencyid", branchtask.Result.CurrencyId);
                        identity.AddSetting("roundoff", branchtask.Result.RoundOff);
                        identity.AddSetting("currencyname", branchtask.Result.CurrencyName);
                        identity.AddSetting("currencyshortcode", branchtask.Result.CurrencyShortCode);
                        var _themeManager = DependencyConfig.Resolve<IThemeManager>();
                        var navigation = _themeManager.GetNavigationAsync(sreq, branchtask.Result.CompanyId).GetAwaiter().GetResult();
                        identity.AddSetting("navigationid", navigation);
                        var environment = ConfigurationRegistry.GetEnvironment();
                        identity.AddSetting("Environment", environment);
                        identity.AddSetting("ismulticurrencyenable", multiCurrency.Result);
                    }
                    // Declared dynamic so it can hold the user contact, a role or the company
                    // contact in turn; the theme fields below are resolved at run time against
                    // whichever object it ends up as.
                    dynamic themeObj = usercontact.Result;
                    var layoutSetting = (dynamic)null;
                    var isUserRole = false;
                    long userDefaultThemeId = 0;
                    // A nonzero ThemeId on the user's own contact wins outright. Otherwise the
                    // newest role with a nonzero ThemeId is used, and failing that the company's
                    // contact record.
                    if (usercont.ThemeId == 0)
                    {
                        Exp exp = sreq.Filter();
                        // Role id 0 is excluded, and the newest role comes first, so index 0 is
                        // the most recently updated role. This filter and sort are the roles read's
                        // own: the later reads (the company contact) keep sreq's.
                        exp &= !Exp.Eq(UserRole.Property.RoleId.ToString(), 0);
                        var rolesreq = SelectRequest.FromRequest(sreq);
                        rolesreq.Filter(exp);
                        rolesreq.SortBy(new SortList() { new Sort("lastupdateddate", SortOrder.Desc) });
                        var roles = _identityManager.GetUserRolesAsync(rolesreq, identity.UserId).GetAwaiter().GetResult();
                        if (roles.Result != null && roles.Result.Count > 0)
                        {
                            var role = _identityManager.GetRoleAsync(sreq, roles.Result[0].RoleId).GetAwaiter().GetResult();
                            if (role.Result != null && role.Result.ThemeId != 0)
                            {
                                themeObj = role.Result;
                            }
                        }

                        // ThemeId is still zero here when no role qualified; the company fallback
                        // needs the branch to know the CompanyId. A null company contact leaves
                        // themeObj null, and the member reads below then throw into the catch.
                        if (themeObj.ThemeId == 0 && branchtask.Result != null)
                        {
                            var usercompany = _contactManager.GetContactAsync(sreq, branchtask.Result.CompanyId).GetAwaiter().GetResult();
                            themeObj = usercompany.Result;
                            // IsUserRole is set true only on this company-contact fallback path.
                            isUserRole = true;

                        }
                    }
                    // These defaults reach the theme object unchanged when LayoutId is zero: no
                    // common setting, structure off and a default palette of 0.
                    var isStructEnable = false;
                    if (themeObj.LayoutId != 0)
                    {
                        var themeManager = DependencyConfig.Resolve<IThemeManager>();
                        var layoutSettingTask = themeManager.GetLayoutSettingByLayoutIdAsync(sreq, themeObj.LayoutId).GetAwaiter().GetResult();
                        var commonLayout = layoutSettingTask.Result;
                        if (commonLayout != null)
                        {
                            // Only these three fields of the layout setting are copied into the
                            // theme, so nothing else of that record is exposed through it.
                            layoutSetting = new
                            {
                                SettingValue = commonLayout.SettingValue,
                                LogoImageUrl = commonLayout.LogoImageUrl,
                                IsOverrideLogo = commonLayout.IsOverrideLogo
                            };
                        }

                        var themelayout = themeManager.GetLayoutByLayoutIdAsync(sreq, themeObj.LayoutId).GetAwaiter().GetResult();
                        if (themelayout.Result != null)
                        {
                            isStructEnable = themelayout.Result.IsStructEnable;
                        }

                        // The palette is read only when both a layout and a display mode are set.
                        // A display mode without a layout leaves UserDefaultThemeId at 0.
                        if (themeObj.DisplayModeId != 0)
                        {
                            var display = themeManager.GetDisplayModeAsync(sreq, themeObj.DisplayModeId).GetAwaiter().GetResult();
                            if (display.Result != null)
                            {
                                userDefaultThemeId = display.Result.PaletteId;
                            }
                        }
                    }

                    // Flattens the chosen source into one snapshot with fixed property names.
                    // Every themeObj member read here must exist on whichever type was selected,
                    // or the dynamic binding throws.
                    var theme = new
                    {
                        LayoutIndex = themeObj.LayoutIndex,
                        LayoutName = themeObj.LayoutName,
                        DetailsViewIndex = themeObj.DetailsViewIndex,
                        BackgroundImageId = themeObj.BackgroundImageId,
                        Thumbnail = themeObj.Thumbnail,
                        PrimaryColor = themeObj.PrimaryColor,
                        SecondaryColor = themeObj.SecondaryColor,
                        HighlightColor = themeObj.HighlightColor,
                        HighlightTextColor = themeObj.HighlightTextColor,
                        PrimaryTextColor = themeObj.PrimaryTextColor,
                        SecondaryTextColor = themeObj.SecondaryTextColor,
                        TransparentPrimaryColor = themeObj.TransparentPrimaryColor,
                        DisplayModeId = themeObj.DisplayModeId,
                        LayoutId = themeObj.LayoutId,
                        DetailsViewId = themeObj.DetailsViewId,
                        ThemeId = themeObj.ThemeId,
                        IsUserRole = isUserRole,
                        LayoutCommonSetting = layoutSetting,
                        IsStructEnable = isStructEnable,
                        UserDefaultThemeId = userDefaultThemeId,
                    };
                    // The snapshot is stored as a single setting rather than one key per field.
                    identity.AddSetting("themeobj", theme);

                    //First time login
                    var isLogInFirstTime = false;
                    // A zero UserId skips the login lookup, so the flag stays false.
                    if (identity.UserId != 0)
                    {
                        var _identityMgr = DependencyConfig.Resolve<IIdentityManager>();
                        var userLogin = _identityMgr.UserLoginsAsync(sreq, identity.UserId).GetAwaiter().GetResult();
                        if (userLogin.Result != null)
                        {
                            var countIE = userLogin.Result;
                            // An empty login list marks the first login; a null result leaves the
                            // flag false.
                            if (countIE.Count == 0)
                            {
                                isLogInFirstTime = true;
                            }
                        }
                    }
                    // Stored for every user with a contact, whichever branch was taken above.
                    identity.AddSetting("IsLogInFirstTime", isLogInFirstTime);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookups ends the handler here without rethrowing.
                // Identity creation carries on with whatever settings were added before the
                // failure.
                var Error = ex;
            }
        }
    }
}

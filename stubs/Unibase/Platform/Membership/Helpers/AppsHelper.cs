using System.Collections.Generic;
using Unibase.Data;

namespace Unibase.Platform.Membership.Helpers
{
    /// <summary>Stand-in (Unibase platform): the user's app settings.</summary>
    public static class AppsHelper
    {
        /// <summary>The login name of the user's default manager: the user's DefaultManager setting
        /// (unibase_settings, refguid the user's identifier); null when it has none.</summary>
        public static string GetUserDefaultManager(string identifier) =>
            Db.ScalarAsync(null, "SELECT settingvalue FROM unibase_settings WHERE lower(settingname) = 'defaultmanager' AND refguid = @refguid AND coalesce(statusid, 1) = 1 ORDER BY settingid DESC LIMIT 1",
                new List<Parameter> { new Parameter("refguid", identifier) }).GetAwaiter().GetResult() as string;
    }
}

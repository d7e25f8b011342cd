/*
 * Adds a "Checkin" setting to every identity the application creates. Initialize subscribes a
 * handler to AppIdentity.OnIdentityCreated. The handler fetches the user's login details for the
 * current UTC time and stores the first record's CheckIn value, or an empty string if there is
 * none. Any exception is swallowed, so identity creation goes ahead without the setting.
 */
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Security;
using Unibase.Security.Principal;
using Galmelio.HRMS.Managers;
using Unibase.Platform.Apps.Managers;

namespace Galmelio.HRMS.Providers
{
    public class HrmsStartupProvider : IStartupProvider
    {

        public void Initialize()
        {
            // Calling Initialize more than once subscribes the handler again, and each creation
            // then runs the lookup once per subscription.
            AppIdentity.OnIdentityCreated += AppIdentity_OnIdentityCreated;



        }
        public async Task InitializeAsync()
        {
        }
        private void AppIdentity_OnIdentityCreated(AppIdentity identity)
        {
            try
            {
                    var request = new SelectRequest();
                    request.Identity = identity;

                    var _attendenceManager = DependencyConfig.Resolve<IAttendenceManager>();

                    // Blocks on the async call because the event handler is synchronous.
                    var resultloginDetails = _attendenceManager.getLoginDetailsAsync(request, identity.UserId, DateTime.UtcNow).GetAwaiter().GetResult();
                    if (!string.IsNullOrEmpty(resultloginDetails.ToString()))
                    {
                        var Result = resultloginDetails.Result.Count;
                        object checkin = "";
                        if (Result != 0)
                        {
                            checkin = resultloginDetails.Result[0].CheckIn;
                        }
                        // An empty string stands in when the user has no login record.
                        identity.AddSetting("Checkin", checkin);
                    }
            }
            catch (Exception)
            {
            }
        }
    }
}

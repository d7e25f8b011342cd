/*
 * Hooks identity creation so that each new identity asks the resolved contact manager for a value
 * keyed by its user ID, and stores any non-empty result as its "sapcin" setting.
 */
using System;
using Unibase.Dependency;
using Unibase.Platform.Data;
using CALBETRA.Managers;
using System.Data;

namespace Galmelio.CALBETRA.Providers
{
    public class CalbetraStartupProvider : IStartupProvider
    {
        public void Initialize()
        {
            AppIdentity.OnIdentityCreated += AppIdentity_OnIdentityCreated;
        }

        private void AppIdentity_OnIdentityCreated(AppIdentity identity)
        {
            // Any exception from the resolve or lookup is caught and discarded, so identity
            // creation goes on without the setting.
            try
            {
                SelectRequest request = new SelectRequest((IDbTransaction)null) { Identity = identity };
                var contactmangaer = DependencyConfig.Resolve<IContactManager>();
                var sapcin = contactmangaer.GetSapCin(request, identity.UserId);

                if (!string.IsNullOrEmpty(sapcin))
                {
                    identity.AddSetting("sapcin",sapcin);
                }
            }
            catch(Exception ex)
            {

            }
        }
    }
}

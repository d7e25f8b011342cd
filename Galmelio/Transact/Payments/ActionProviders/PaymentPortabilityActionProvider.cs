/*
 * Describes one form action through fixed values: controller class name, action name, description,
 * action type, its own key and the app keys it applies to.
 */
using System.Collections.Generic;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using AppActions = Galmelio.Transact.Actions;

namespace Galmelio.Transact.Payments.ActionProviders
{
    internal partial class PaymentPortabilityActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Payments.PaymentPortabilityActionProvider";
        public string FormActionName => "PaymentPortability";
        public string Description => "PaymentPortability ActionProvider";

        public int ActionType => 1;

        /// <summary>
        /// Its own key is the pre-action key, not the app key listed in AppliedApps.
        /// </summary>
        public UniqueKey UniqueId => AppActions.PaymentPortabilityPreAction;

        public List<UniqueKey> AppliedApps
        {
            // Each read builds a new one-item list, so a caller's changes never carry into later
            // reads.
            get { return new List<UniqueKey>() { AppActions.PaymentPortability }; }
        }
    }
}

/*
 * Describes the DcItem form action as a service-type provider. Each property returns fixed
 * metadata, and the same Actions.DcItemControl key is used both as the action's own identifier and
 * as the only app it applies to.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Templates.Infos;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Companies.Infos;
using Unibase.Data;
using Galmelio.Transact.Inventory.Requests;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    internal partial class DcItemActionProvider: BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.DcItemActionProvider";
        public string FormActionName => "DcItem";
        public string Description => "DcItem ActionProvider";
        public UniqueKey UniqueId => Actions.DcItemControl;
        /// <summary>
        /// Exposed as the enum's underlying int value rather than as the enum itself.
        /// </summary>
        public int ActionType => (int)Unibase.Platform.Forms.Providers.ActionTypes.Service;
        /// <summary>
        /// Expression-bodied, so every read builds a new list, and changes a caller makes to it are
        /// not kept.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.DcItemControl };
    }
}

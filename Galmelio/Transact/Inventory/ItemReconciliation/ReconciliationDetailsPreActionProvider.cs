namespace Galmelio.Transact.Inventory.ItemReconciliation
{
    using Galmelio.Transact.Inventory.Managers;
    using Microsoft.CSharp.RuntimeBinder;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Threading.Tasks;
    using Unibase.Dependency;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Keys;
    using Unibase.Platform.Objects;

    /// <summary>
    /// The reconciliation details pre action provider class.
    /// </summary>
    internal class ReconciliationDetailsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Gets the controller class.
        /// </summary>
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.ReconcilationItemPreActionProvider";

        /// <summary>
        /// Gets the form action.
        /// </summary>
        public string FormActionName => "ReconciliationDetails";

        /// <summary>
        /// Gets the desc.
        /// </summary>
        public string Description => "ReconciliationItem Details Pre ActionProvider";

        /// <summary>
        /// Gets the unique id.
        /// </summary>
        public UniqueKey UniqueId => Actions.ReconciliationDetails;

        /// <summary>
        /// Gets the action type.
        /// </summary>
        public int ActionType => 1;

        /// <summary>
        /// Gets the applied apps.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

        /// <summary>
        /// The execute async method.
        /// </summary>
        /// <param name="request">Represents the request<see cref="ActionRequest"/>.</param>
        /// <param name="providerObject">Represents the provider object<see cref="FormActionProviderObject"/>.</param>
        /// <returns>The <see cref="Task{ActionResponse{FormActionResponse}}"/>.</returns>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            ExpandoObject requestObject = providerObject.RequestObject;
            long keyValue = providerObject.DefaultPKValue;
            var selectReq = SelectRequest.FromRequest(request);
            // The same expando is read here through IDictionary and later returned, so the
            // response carries the submitted form object itself rather than a rebuilt one.
            IDictionary<string, dynamic> FormObj = requestObject;
            // Both fields must be present in the form; a missing key throws from the dictionary
            // indexer, and a null value throws on ToString.
            var itemid = Convert.ToInt64(FormObj["itemid"].ToString());
            // Convert.ToBoolean accepts only "True" or "False" in any case; values such as "1" or
            // "yes" throw a FormatException.
            var isrec = Convert.ToBoolean(FormObj["isreconcil"].ToString());
            IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();
            dynamic items = await itemManager.GetReconciliationDetailsAsync(selectReq, itemid, isrec);
            // Any non-null Result counts as existing details and rejects the entry; Result is
            // bound at run time, so a returned object without it fails with a
            // RuntimeBinderException.
            if (items.Result != null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Item Already Exists");
            }
            FormActionResponse faction = new FormActionResponse();
            faction.Obj = FormObj as ExpandoObject;
            // The default key value is passed through unchanged so the save step keeps the same
            // key.
            faction.PkValue = keyValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", faction);
        }
    }
}

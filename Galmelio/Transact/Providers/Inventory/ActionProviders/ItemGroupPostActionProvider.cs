/*
 * Runs after an item group form is saved. It reads the submitted tariffgroupid from the request
 * payload and asks the item manager for the item groups under that value. When any exist, it marks
 * the galmeliotransact_itemgroups row whose itemgroupid equals that same value as having children,
 * stamping the current user and UTC time. The request object and the default primary key are then
 * returned in a success response, whether or not the update ran.
 */
namespace Galmelio.Transact.Providers.Inventory.ActionProviders
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using System.Linq;
    using System.Threading.Tasks;
    using Galmelio.Transact.Inventory.Managers;
    using Unibase.Data;
    using Unibase.Data.Expressions;
    using Unibase.Data.Sql;
    using Unibase.Dependency;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Forms.Requests;
    using Unibase.Platform.Keys;
    using Unibase.Platform.Managers;

    #region ItemGroupPostActionProvider
    public class ItemGroupPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public override string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.Inventory.ActionProviders.ItemGroupPostActionProvider";
            }
        }

        public override string FormActionName
        {
            get
            {
                return "ItemGroupPostAction";
            }
        }

        public override string Description
        {
            get
            {
                return "ItemGroup Post Action";
            }
        }

        public override UniqueKey UniqueId =>Actions.ItemGroupPreAction;
        
        public override int ActionType => 2;

        public override List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.ItemGroupPreAction };
       

        public async override Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var id = providerObject.IdValue;
            var requestobj = providerObject.RequestObject as ExpandoObject;

            var docparameterslist = providerObject.DocParametersList as List<DocParameter>;

            var defaultpkval = providerObject.DefaultPKValue;

            //get data from request data 
            var reqObj = requestobj as IDictionary<string, object>;
            var dbcontext = DependencyConfig.Resolve<IDbContext>();
            // The submitted form fields sit under the "RequestObj" key of the request object, and
            // a non-dictionary entry becomes null here, so the next indexer call throws
            // NullReferenceException.
            var dataobject = reqObj["RequestObj"] as IDictionary<string, object>;

            IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();
            // The value is kept as a string and converted with Convert.ToInt64 below, so a
            // non-numeric value throws FormatException before any query or update.
            dynamic itemgroupid = dataobject["tariffgroupid"].ToString();
           
            SelectRequest selectRequest = SelectRequest.FromRequest((Request)request);
            var itemgroups = await itemManager.GetItemGroupsByTarrifGroupAsync(selectRequest, Convert.ToInt64(itemgroupid));
            // The zero check runs only after the lookup, so "0" still queries but never updates;
            // for example, "15" with two matching groups sets haschild on row 15.
            if (itemgroups.Result.Count > 0 && Convert.ToInt64(itemgroupid) != 0)
            {
              await BaseManager._repository.ExecuteAsync(request, new Update("galmeliotransact_itemgroups").Values(new Dictionary<string, object>()
            {
                {"lastupdatedby",((Request)request).Identity.UserId },
                {"lastupdateddate",DateTime.UtcNow },
                {"haschild",true }
            }).Where(Exp.Eq("itemgroupid", Convert.ToInt64(itemgroupid))));
            }
            // Obj is the incoming request object rather than the updated row, so callers get the
            // form data back as it was submitted.
            var formActionresponse = new FormActionResponse();
            formActionresponse.Obj = reqObj as ExpandoObject;
            formActionresponse.PkValue = defaultpkval;
            return  ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionresponse);

        }
    }
    #endregion
}

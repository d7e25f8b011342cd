/*
 * Moves a stock item, found by serial number, to a branch found by short code, as a form action.
 * Execute reads two fields from the submitted object, checks them in turn, looks up the stock and
 * branch through resolved managers, and then writes the new branch id and audit columns to the
 * stocks table in one Update. Each check that fails returns an error response with code "417", and
 * success returns a message with no payload.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Inventory.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    internal class UpdateSnoBranchPreActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.UpdateSnoBranchPreActionProvider";
        public string FormActionName => "Update SnoBranch Portability";
        public string Description => "Update SnoBranch";
        public UniqueKey UniqueId => Actions.UpdateSnoBranchControl;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.UpdateSnoBranchControl };

        /// <summary>
        /// Async manager calls are awaited synchronously with GetAwaiter().GetResult(), so this
        /// method blocks until each lookup finishes.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            IDbContext _context = DependencyConfig.Resolve<IDbContext>();
            IDictionary<string, dynamic> parameters = obj;
            var response = new ActionResponse<ExpandoObject>();


            IDcManager DcManager = DependencyConfig.Resolve<IDcManager>();
            ICompanyManager CompanyManager = DependencyConfig.Resolve<ICompanyManager>();

            var sreq = SelectRequest.FromRequest(request);

            // The dictionary indexer throws if the key is absent, and ?. only turns a null value
            // into a null string.
            string serialnunber = parameters["serialno_serialno"]?.ToString();
            string currentwarehouseid = parameters["currentwarehouseid_branchshortcode"]?.ToString();

            var stockr = DcManager.GetStockbySerialNoAsync(sreq, serialnunber, 0, 0).GetAwaiter().GetResult();
            

            // Checks run in order: serial number, then branch code, then whether the stock exists.
            // The first one that fails decides the error.
            if (string.IsNullOrEmpty(serialnunber))
            {
                return ActionResponse<ExpandoObject>.CreateErrorResponse("417", "Serial Number required");
            }
            else if (string.IsNullOrEmpty(currentwarehouseid))
            {
                return ActionResponse<ExpandoObject>.CreateErrorResponse("417", "Branch required");
            }
            else if (stockr.Result == null)
            {
                return ActionResponse<ExpandoObject>.CreateErrorResponse("417", "Serial Number not found");
            }

            // Only stocks whose StockStatusId is 5 or 9 are updated. Any other status goes to the
            // error branch below.
            if (stockr.Result.StockStatusId == 5 || stockr.Result.StockStatusId == 9)
            {
                var branchr = CompanyManager.GetBranchbyCodeAsync(sreq, currentwarehouseid).GetAwaiter().GetResult();
                if (branchr.Result == null)
                {
                    return ActionResponse<ExpandoObject>.CreateErrorResponse("417", "Branch not found");
                }
                // The stored warehouse value is the BranchId from the branch record, not the short
                // code the user sent. The updater's UserId and a UTC timestamp are written with
                // it.
                Dictionary<string, object> parsActions = new Dictionary<string, object>
                {
                    { "lastupdatedby", request.Identity.UserId },
                    { "lastupdateddate", DateTime.UtcNow },
                    { "CurrentWarehouseId", branchr.Result.BranchId },
                };
                // Filtering on stockid limits the update to the single row that was found by
                // serial number.
                var qry = new Update("galmeliotransact_stocks").Values(parsActions).
                    Where(Exp.Eq("stockid", stockr.Result.StockId));
                var res = _repository.Execute(request, qry);
            }
            else
            {
                return ActionResponse<ExpandoObject>.CreateErrorResponse("417", "Serial Number is not  Allocated/Transfer");
            }
            // This is reached only after the update has run for an eligible stock.
            return ActionResponse<ExpandoObject>.CreateSuccessResponse("Branch Updated Successfully", null);

        }
    }
}

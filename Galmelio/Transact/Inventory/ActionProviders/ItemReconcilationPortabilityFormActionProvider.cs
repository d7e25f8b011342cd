/*
 * Fills in an item reconciliation form row before it is used. It reads the reference number,
 * branch, item, line of business, price and reconciliation date from the request object. It
 * rejects dates that fall before the line of business's invoice lock date. It then finds the
 * reconciliation header by reference number, creating one when none exists. It writes the header
 * id, available quantities, any existing detail id and, when the price is zero, the latest list
 * price back into the same row dictionary. That row is returned as the form response together with
 * the provider object's default primary key.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.PriceLists.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    /// <summary>
    /// Form action provider whose metadata properties identify it to the forms framework, while
    /// ExecuteAsync does all the work.
    /// </summary>
    class ItemReconcilationPortabilityFormActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Inventory.ActionProviders.ItemReconcilationPortabilityFormProvider";
            }
        }
        public string FormActionName
        {
            get
            {
                return "ItemReconcilationPortabilityForm";
            }
        }

        public string Description
        {
            get
            {
                return "ItemReconcilationPortabilityForm ActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.ItemReconciliationPortabilityform;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns an error response at the first failed check, so later values are written to the
        /// row only when every earlier step passed.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            dynamic obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            var req = SelectRequest.FromRequest(request);
            var row = obj as IDictionary<string, object>;
            // Each of these keys must be present and non-null in the row. Otherwise the indexer or
            // ToString throws, and a non-numeric value makes the conversions throw
            // FormatException.
            var itemrefno = row["refno"].ToString();
            var branchid = Convert.ToInt64(row["branchid"].ToString());
            var itemid = Convert.ToInt64(row["itemid"].ToString());
            var lobid = Convert.ToInt64(row["lobid"].ToString());
            var price = Convert.ToDecimal(row["price"].ToString());

            var lobmgr = DependencyConfig.Resolve<ILobManager>();
            var lobinfo = await lobmgr.GetLobAsync(req, lobid);
            //Temporary block of code to check if reconcillation is happening on a valid date.
            var recdate = Convert.ToDateTime(row["recdate"].ToString());
            // A minimum or year-1901 date counts as "no date" and is replaced by the current UTC
            // time. For example, 1901-01-01 becomes now before the lock comparison.
            if (recdate == DateTime.MinValue || recdate.Year == 1901)
            {
                recdate = DateTime.UtcNow;
            }
            if (lobinfo.Result != null)
            {
                var invoiceLockDate = lobinfo.Result.InvoiceLockDate;
                // A minimum lock date means no lock is set. Otherwise any reconciliation date
                // strictly earlier than the lock date is refused, and a date equal to it passes.
                if (invoiceLockDate != DateTime.MinValue && recdate < invoiceLockDate)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Reconcil Locked ");
                }
            }

            var appmgr = DependencyConfig.Resolve<IAppManager>();
            var stagemgr = DependencyConfig.Resolve<IStageManager>();
            var itemrecinstapp = await appmgr.GetInstalledAppAsync(req, AppConsts.GALMELIO_EXTENSION_TRANSACT_ITEMRECONCILIATION_APP_ITEMRECONCILIATION);
            long itemrecid = 0;


            var itemmgr = DependencyConfig.Resolve<IItemManager>();
            // With this filter, the lookup below returns the header whose RefNo matches the row. A
            // null result means no header exists yet for this reference.
            req.Filter(Exp.Eq(ItemReconcilation.Property.RefNo.ToString(), itemrefno));
            var itemRecInfo = await itemmgr.GetItemReconcilationAsync(req, "");
            if (itemRecInfo.Result == null)
            {
                List<string> addOnColumns = new List<string>();
                var docTypeMgr = DependencyConfig.Resolve<IDocTypeManager>();
                var doctype = await docTypeMgr.GetDocTypeByTableAsync(req, TableConsts.TABLE_GALMELIOTRANSACT_ITEMSRECS);
                // When the doc type is not found, id 0 is used for the property lookup.
                // props.Result is then expected to be a non-null list.
                var props = await docTypeMgr.GetDocPropertyByDocTypeIdAsync(req, doctype.Result == null ? 0 : doctype.Result.DocTypeId);
                // Only properties flagged as contacts become user columns on the insert options.
                var contacts = props.Result.FindAll(s => s.IsContact).ToList();
                if (contacts.Count > 0)
                {
                    foreach (var con in contacts)
                    {
                        addOnColumns.Add(con.DocPropertyName);
                    }
                }
                // Inserts a new identity row into the item reconciliation table. The generated key
                // is read back from the save result.
                var opt = new EntityOptions()
                {
                    Id = 0,
                    IsIdentity = true,
                    IsNewEntity = true,
                    TableName = TableConsts.TABLE_GALMELIOTRANSACT_ITEMSRECS,
                    PkColumn = "itemrecId",
                    IsExcludeFromAudit = false,
                    UserColumns = addOnColumns
                };
                // The new header stores only status New, lob, branch, refno and a fresh version
                // GUID.
                var eobj = new Dictionary<string, object>();
                int sid = (int)ItemRecStatus.New;
                eobj.Add("statusid", sid);
                eobj.Add("lobid", lobid);
                eobj.Add("branchid", branchid);
                eobj.Add("refno", itemrefno);
                eobj.Add("versionguid", Guid.NewGuid());
                //get first stage of the item reconcilation
                if (itemrecinstapp.Result != null)
                {
                    var initialStage = await stagemgr.GetFirstStageAsync(req, itemrecinstapp.Result.InstalledAppId, (int)TransactionType.ItemReconciliation);
                    if (initialStage.Result != null)
                    {
                        // The stage id goes onto the form row, not into eobj, so it is not part of
                        // the header values saved below.
                        row["stageid"] = initialStage.Result.StageId;
                    }
                }
                var responseFromDb = await _repository.SaveAsync(request, opt, eobj);
                if (responseFromDb.Status == ResponseStatus.Failure)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", responseFromDb.Message);
                }
                var resultObject = responseFromDb.Result as Dictionary<string, object>;
                // The save result's "_Id" entry holds the generated itemrecId.
                itemrecid = Convert.ToInt64(resultObject["_Id"]);
            }

            else
            {
                if (itemrecinstapp.Result != null)
                {
                    //First stage is Resecudule
                    var reschuduleStage = await stagemgr.GetFirstStageAsync(req, itemrecinstapp.Result.InstalledAppId, (int)ItemRecStatus.Resecudule);
                    // Editing is blocked only when the existing header's current stage equals the
                    // stage found with the Resecudule status value. If no such stage is found, the
                    // header is reused.
                    if (reschuduleStage.Result != null && reschuduleStage.Result.StageId == itemRecInfo.Result.StageId)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "The Record Is In Reconcil Stage,You Can Not Modify");
                    }
                }
                itemrecid = itemRecInfo.Result.ItemRecId;
            }
            // Both branches leave itemrecid set, either newly generated or taken from the existing
            // header.
            row["itemrecid"] = itemrecid;

            // Looks up availability for this item at this branch. The good and damaged quantities
            // are copied onto the row.
            var GetItemAvail_RecInfo = await itemmgr.GetItemAvailability_RecAsync(req, itemid, branchid);
            if (GetItemAvail_RecInfo.Status == ResponseStatus.Failure)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", GetItemAvail_RecInfo.Message);
            }
            row["avalqty"] = GetItemAvail_RecInfo.Result.Quantity;
            row["avaldmgqty"] = GetItemAvail_RecInfo.Result.AvailDamagedQty; ;

            var GetItemRecDel = await itemmgr.GetItemRecDetailsAsync(req, itemrecid, itemid);
            if (GetItemRecDel.Status == ResponseStatus.Failure)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", GetItemRecDel.Message);
            }

            // Only the first detail's id is used. When the list is empty, the row keeps whatever
            // itemrecdetailid it already had.
            if (GetItemRecDel.Result.Count > 0)
            {
                row["itemrecdetailid"] = GetItemRecDel.Result[0].ItemRecDetailId;
            }



            // Only a zero price is replaced. For example, price 0 with a first latest-price entry
            // of 12.50 leaves row["price"] = 12.50, while price 8 is kept as sent.
            if (price == 0)
            {
                //get pricelist Details for this item
                var plistmgr = DependencyConfig.Resolve<IPriceListManager>();
                var plistInfo = await plistmgr.GetLatestPricesAsync(req, itemid.ToString(), lobid, 0, 2);
                if (plistInfo.Result.Count > 0)
                {
                    row["price"] = plistInfo.Result[0].ListPrice;
                }
            }
            FormActionResponse resp = new FormActionResponse();
            // The response carries the same row object that was modified above.
            resp.Obj = row as System.Dynamic.ExpandoObject;
            resp.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", resp);
        }

        /// <summary>
        /// Builds a new list on each call, holding the same key that UniqueId returns.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.ItemReconciliationPortabilityform };
            }
        }

    }
}

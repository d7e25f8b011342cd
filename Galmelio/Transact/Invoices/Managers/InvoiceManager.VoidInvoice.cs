/*
 * Voids an invoice and unwinds what hangs off it, all inside one transaction. It first checks the
 * journal allocations tied to the invoice. Depending on the invoice type, it either deletes those
 * allocations or refuses with the list of adjusting journal numbers. It also refuses when other
 * invoices reference this one. It then deletes the invoice's items, terms, journal entries,
 * journal items and tax allocations, voids any linked DC, zeroes the invoice totals and moves it
 * to a void stage, marks the journal void, and has the order manager recompute invoiced and
 * delivered quantities. The same Id serves as invoice id and journal id throughout, and commit or
 * rollback happens only when this call opened the transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Data.Common;
using System.Data;


using Unibase;
using Unibase.Core;
using Unibase.Platform;
using Unibase.Platform.Objects;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Dependency;

using System.Web;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Orders.Entities;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;


namespace Galmelio.Transact.Invoices.Managers
{
    #region A InvoiceManager class

    internal partial class InvoiceManager : BaseManager, IInvoiceManager, IManager
    {

        #region Void Invoice , Get Single Method

        /// <summary>
        /// Entry point for the "voidinvoice" action, with Id bound from the invoiceid parameter.
        /// Failures come back as responses carrying code "1" or the failing call's message, and
        /// success returns a plain success message. The queries use Id both as the invoice key and
        /// as the journalid column, so an invoice and its journal are expected to share an id.
        /// </summary>
        [ActionMethod(MethodName = "voidinvoice", ModuleName = "invoices", PackageName = "galmelio", AppName = "transact", UniqueName = "galmelio_transact_invoice_VoidInvoice", ApiName = "Void Invoice", ParamName1 = "invoiceid", Description = "Void Invoice")]
        public async Task<ActionResponse<Invoice>> VoidInvoiceAsync(ActionRequest request, long Id)
        {
            // StartedLocal tells whether this call opened the transaction. Every exit below
            // commits or rolls back only in that case, leaving an outer caller's transaction for
            // that caller to finish.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    // One select request bound to the same transaction is reused for every read.
                    // Later reads therefore see the rows this method has already deleted or
                    // updated.
                    SelectRequest sRequest = new SelectRequest(request.Transaction);
                    sRequest.Identity = request.Identity;
                    // Each collaborating manager is resolved from the dependency container on
                    // every call, so none of them is held between calls.
                    IVoucherManager jurManager = DependencyConfig.Resolve<IVoucherManager>();
                    IOrderManager ordManager = DependencyConfig.Resolve<IOrderManager>();
                    IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
                    IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();

                    string sql = "";

                    // First check: find allocations whose RefAllocId points at one of this
                    // journal's own allocations, meaning another entry was adjusted against this
                    // document. The subquery covers every allocation id of this journal.
                    var sub1 = new Select("GalmelioTransact_JournalAllocs").Columns("JournalAllocId").Where(Exp.Eq("journalid", Id));
                    var exp = Exp.InQuery("RefAllocId", sub1);

                    sRequest.Filter(exp);

                    var _journalAllocInfo = await jurManager.GetJournalAllocsAsync(sRequest);
                    // Nothing points at this journal's allocations, so a second search looks at
                    // the allocations this journal itself made against other documents.
                    if (_journalAllocInfo.Result.Count == 0)
                    {
                        // Takes this journal's allocations that reference another allocation,
                        // meaning a non-zero RefAllocId, and gathers the RefAllocId values they
                        // point at.
                        var exp1 = Exp.Eq("journalid", Id) & !Exp.Eq("RefAllocId", 0);
                        var sub2 = new Select("GalmelioTransact_JournalAllocs").Columns("RefAllocId").Where(exp1);
                        // Matches allocations pointing at those same targets, excluding
                        // alloctypeid 1. Together with exp3, the result is limited to this
                        // journal's own rows. Example: journal 50 holds A (ref 0, type 1) and B
                        // (ref 900, type 2). The subquery yields {900}, B matches, and A is
                        // excluded.
                        var exp2 = Exp.InQuery("RefAllocId", sub2) & !Exp.Eq("alloctypeid", 1);


                        var exp3 = Exp.Eq("journalid", Id);
                        exp3 = exp3 & !Exp.Eq("alloctypeid", 1);

                        var exp4 = exp2 & exp3;

                        sRequest.Filter(exp4);

                        _journalAllocInfo = await jurManager.GetJournalAllocsAsync(sRequest);
                    }


                    // Collects the journal numbers of adjusting entries for the error message, for
                    // example "J1,J2" after trimming the trailing comma.
                    string jlist = "";

                    if (_journalAllocInfo.Result.Count > 0)
                    {

                        // The invoice is loaded to decide how to treat the allocations found. If
                        // it is not found, neither branch runs and voiding continues.
                        SelectResponse<Invoice> _salesinfo = await GetInvoiceAsync(sRequest, Id);
                        if (_salesinfo.Result != null)
                        {
                            // Type 3 is the type the app switch below maps to the sales return
                            // app. For that type, the allocations are removed instead of blocking
                            // the void.
                            if (_salesinfo.Result.InvoiceTypeId == 3)
                            {
                                foreach (JournalAlloc journalAlloc in _journalAllocInfo.Result)
                                {
                                    // Allocations with no journal entry id are skipped. For the
                                    // rest, the entry id is what gets passed to
                                    // DeleteJournalAllocAsync.
                                    if (journalAlloc.JournalEntryId != 0)
                                    {
                                        var invJournalAllocsResult = await jurManager.DeleteJournalAllocAsync(request, journalAlloc.JournalEntryId);

                                        if (invJournalAllocsResult.Status == ResponseStatus.Failure)
                                        {
                                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                            return new ActionResponse<Invoice>() { Code = "1", Message = invJournalAllocsResult.Message };
                                        }

                                    }
                                }

                            }
                            else
                            {
                                // For any other invoice type, existing adjustments stop the void.
                                // The transaction is rolled back and the message names every
                                // adjusting journal.
                                foreach (JournalAlloc journalAlloc in _journalAllocInfo.Result)
                                {

                                    jlist += journalAlloc.JournalNo + ",";
                                }
                                jlist = jlist.TrimEnd(',');
                                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                return ActionResponse<Invoice>.CreateErrorResponse("1", "The connected Invoice is Adjusted with " + jlist + " Please check the Adjusted entry");
                            }
                        }
                    }

                    // Invoices with InvoiceStatusId 6 are filtered out of the referencing-invoice
                    // lookup. Any remaining invoice that references this one blocks the void.
                    sRequest.Filter(!Exp.Eq(Invoice.Property.InvoiceStatusId.ToString(), 6));
                    SelectResponse<List<Invoice>> returnlist = await GetInvoicesByRefInvoiceIdAsync(sRequest, Id);
                    if (returnlist.Result != null)
                    {
                        if (returnlist.Result.Count > 0)
                            return ActionResponse<Invoice>.CreateErrorResponse("1", "This Invoice can't be voided as Invoice Return exist");
                    }


                    // This snapshot is taken before any child rows are deleted. It supplies
                    // InvoiceTypeId, RefInvoiceId, DcId and OrderId to the later steps.
                    SelectResponse<Invoice> invoiceInfo = await GetInvoiceAsync(sRequest, Id);


                    SelectResponse<List<InvoiceItem>> items = await GetInvoiceItemsAsync(sRequest, Id);

                    // Items are deleted one by one. The first failure rolls back and returns the
                    // repository's message.
                    foreach (InvoiceItem item in items.Result)
                    {
                        var invItemResult = await _repository.DeleteAsync<InvoiceItemEntity>(request, item.InvoiceItemId);

                        if (invItemResult.Status == ResponseStatus.Failure)
                        {
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return new ActionResponse<Invoice>() { Code = "1", Message = invItemResult.Message };
                        }

                        // Types 3 and 4 are the ones the switch maps to the sales and purchase
                        // return apps. For these, the item with the same ItemId on the referenced
                        // invoice is looked up. RefreshReturnQuantityAsync then receives that
                        // item's id and the quantity of the deleted return line.
                        if (invoiceInfo.Result.InvoiceTypeId == 3 || invoiceInfo.Result.InvoiceTypeId == 4)
                        {
                            SelectResponse<InvoiceItem> returnitem = await GetInvoiceItemAsync(sRequest, invoiceInfo.Result.RefInvoiceId, item.ItemId);
                            if (returnitem != null && returnitem.Result != null)
                            {
                                await RefreshReturnQuantityAsync(sRequest, returnitem.Result.InvoiceItemId, item.Quantity);
                            }

                        }
                    }

                    // A DcId of 0 means no DC is linked, and this whole block is skipped.
                    if (invoiceInfo.Result.DcId != 0)
                    {
                        SelectResponse<Dc> DcInfo = await _dcManager.GetDcAsync(sRequest, invoiceInfo.Result.DcId);
                        if (DcInfo.Result != null)
                        {
                            // Loads the stages of the DC's installed app so the stage named
                            // exactly "Void" can be found. The first such stage in the returned
                            // order is used, so the app is expected to define at least one.
                            SelectResponse<List<Stage>> StageInfo = await _stageManager.GetStagesAsync(sRequest, DcInfo.Result.DcInstallAppId);

                            List<long> VoidStageId = StageInfo.Result.Where(x => x.StageName == "Void").Select(x => x.StageId).ToList();

                            ChangeStage Obj = new ChangeStage();
                            Obj.VersionGuid = DcInfo.Result.VersionGuid;
                            Obj.StageId = VoidStageId[0];
                            Obj.InstalledAppId = DcInfo.Result.DcInstallAppId;
                            Obj.OldStageId = DcInfo.Result.DcStageId;

                            // The DC is voided through its manager first. A failure there rolls
                            // back and stops the void of the invoice.
                            var dcVoidResult = await _dcManager.VoidDCAsync(request, invoiceInfo.Result.DcId, true);
                            if (dcVoidResult.Status == ResponseStatus.Failure)
                            {
                                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                return ActionResponse<Invoice>.CreateErrorResponse("1", dcVoidResult.Message.ToString());
                            }

                            // Afterwards the DC row is moved to the void stage directly, stamped
                            // with the current user and UTC time.
                            Dictionary<string, object> _values = new Dictionary<string, object>() {
                                        { "lastupdatedby", request.Identity.UserId },
                                        { "lastupdateddate", DateTime.UtcNow },
                                        { "stageid", VoidStageId[0] }
                                    };

                            Update _dcresult = new Update("galmeliotransact_dcs").Values(_values).Where(Exp.Eq("dcid", invoiceInfo.Result.DcId));

                            ActionResponse dcresult = await _repository.ExecuteAsync(request, _dcresult);

                        }
                    }

                    // Payment terms of the invoice are deleted next, and any failure rolls back.
                    SelectResponse<List<InvoiceTerm>> terms = await GetInvoiceTermsByInvoiceAsync(sRequest, Id);

                    foreach (InvoiceTerm term in terms.Result)
                    {
                        var invTermResult = await _repository.DeleteAsync<InvoiceTermEntity>(request, term.InvoiceTermId);

                        if (invTermResult.Status == ResponseStatus.Failure)
                        {
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return new ActionResponse<Invoice>() { };
                        }
                    }

                    // Journal entries are read for Id as a journal id. Each entry is emptied and
                    // deleted in child-first order: tax allocations, then journal items, then the
                    // entry itself.
                    SelectResponse<List<JournalEntry>> entries = await jurManager.GetJournalEntriesAsync(sRequest, Id);

                    foreach (JournalEntry entry in entries.Result)
                    {
                        // The joins tie each journal item to its entry and journal. The entry id
                        // is a long taken from the loaded entry and is appended to the query text.
                        string jitsql = @"SELECT  je.journalentryid,journalitemid,orderqty from GalmelioTransact_JournalItems ji inner join GalmelioTransact_JournalEntries je on ji.journalentryid = je.journalentryid inner join GalmelioTransact_Journals j on j.journalid = je.journalid where je.journalentryid = " + entry.JournalEntryId;

                        DataTable jitresult = await GetDataTableAsync(sRequest, jitsql);

                        if (jitresult != null)
                        {
                            if (jitresult.Rows.Count > 0)
                            {
                                foreach (DataRow Jtitem in jitresult.Rows)
                                {
                                    long JournalItemId = Convert.ToInt64(Jtitem["journalitemid"]);

                                    if (JournalItemId > 0)
                                    {
                                        // Tax allocations are matched on invoiceitemid equal to
                                        // the journal item id, so a journal item shares its id
                                        // with the invoice item it stands for.
                                        string invoicetaxallocssql = @"select itaxalloc.invoicetaxallocid,itaxalloc.invoiceitemid from galmeliotransact_invoicetaxallocs itaxalloc where itaxalloc.invoiceitemid = " + JournalItemId;

                                        DataTable invoicetaxallocresult = await GetDataTableAsync(sRequest, invoicetaxallocssql);

                                        if (invoicetaxallocresult != null)
                                        {
                                            if (invoicetaxallocresult.Rows.Count > 0)
                                            {
                                                foreach (DataRow InvoiceTaxAllocs in invoicetaxallocresult.Rows)
                                                {
                                                    long InvoiceTaxAllocId = Convert.ToInt64(InvoiceTaxAllocs["invoicetaxallocid"]);

                                                    // Rows with a non-positive id are skipped. Each
                                                    // delete failure rolls back and returns the
                                                    // repository message.
                                                    if (InvoiceTaxAllocId > 0)
                                                    {
                                                        var InvoiceTaxAllocResul = await _repository.DeleteAsync<InvoiceTaxAllocEntity>(request, InvoiceTaxAllocId);

                                                        if (InvoiceTaxAllocResul.Status == ResponseStatus.Failure)
                                                        {
                                                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                                            return new ActionResponse<Invoice>() { Code = "1", Message = InvoiceTaxAllocResul.Message };
                                                        }
                                                    }

                                                }
                                            }



                                        }

                                        // The journal item is deleted only after its tax
                                        // allocations are gone.
                                        var resul = await _repository.DeleteAsync<JournalItemEntity>(request, JournalItemId);

                                        if (resul.Status == ResponseStatus.Failure)
                                        {
                                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                            return new ActionResponse<Invoice>() { Code = "1", Message = resul.Message };
                                        }
                                    }
                                }

                            }
                        }



                        // The entry is deleted once all of its items have been handled.
                        var jurEntryResult = await _repository.DeleteAsync<JournalEntryEntity>(request, entry.JournalEntryId);

                        if (jurEntryResult.Status == ResponseStatus.Failure)
                        {
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return new ActionResponse<Invoice>() { Message = jurEntryResult.Message };
                        }
                    }

                    string appUniqueName = "";

                    // The invoice is read again after the deletions. Its type chooses the
                    // installed app whose void stage it will move to.
                    SelectResponse<Invoice> invoiceinfo = await GetInvoiceAsync(sRequest, Id);

                    Dictionary<string, object> dict = new Dictionary<string, object>();

                    // Each known type maps to one app name, and any unlisted type falls back to
                    // the sales invoice app.
                    switch (invoiceinfo.Result.InvoiceTypeId)
                    {
                        case 1:
                            appUniqueName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                            break;
                        case 2:
                            appUniqueName = "Galmelio_Extension_Transact_PurchaseInvoice_App_PurchaseInvoice";
                            break;
                        case 3:
                            appUniqueName = "Galmelio_Extension_Transact_SalesReturn_App_SalesReturn";
                            break;
                        case 4:
                            appUniqueName = "Galmelio_Extension_Transact_PurchaseReturn_App_PurchaseReturn";
                            break;
                        case 7:
                            appUniqueName = "Galmelio_Extension_Transact_CreditNote_App_CreditNote";
                            break;
                        case 6:
                            appUniqueName = "Galmelio_Extension_Transact_DebitNotes_App_DebitNotes";
                            break;
                        default:
                            appUniqueName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                            break;
                    }


                    IAppManager appManager = DependencyConfig.Resolve<IAppManager>();

                    var InstalledAppInfo = await appManager.GetInstalledAppAsync(sRequest, appUniqueName);

                    // All monetary totals are zeroed and SignedPath is cleared, so a voided
                    // invoice carries no amounts or signature.
                    if (invoiceinfo.Result != null)
                    {

                        dict.Add("AssessableAdjustment", 0);
                        dict.Add("AssessableAmount", 0);
                        dict.Add("TaxAmount", 0);
                        dict.Add("TaxAdjustment", 0);
                        dict.Add("DiscountAmount", 0);
                        dict.Add("AfterTaxDiscount", 0);
                        dict.Add("PaidAmount", 0);
                        dict.Add("ExpenseAmount", 0);
                        dict.Add("ExciseTotal", 0);
                        dict.Add("Adjustment", 0);
                        dict.Add("AfterTaxExpense", 0);
                        dict.Add("SignedPath", "");


                        // StageId is added only when the app is installed and has a first stage of
                        // the Void object type. Otherwise the invoice keeps its current stage.
                        if (InstalledAppInfo.Result != null)
                        {

                            var stageManager = _stageManager;

                            var stageInfo = await stageManager.GetFirstStageAsync(sRequest, InstalledAppInfo.Result.InstalledAppId, ObjectType.Void);

                            if (stageInfo.Result != null)
                            {
                                dict.Add("StageId", stageInfo.Result.StageId);
                            }
                        }

                        // Every value in dict is written in a single update keyed by invoiceid.
                        Update sq = new Update("GalmelioTransact_Invoices").Values(dict).Where(Exp.Eq("invoiceid", Id));
                        ActionResponse result = await _repository.ExecuteAsync(request, sq);

                        if (result.Status == ResponseStatus.Failure)
                        {
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return ActionResponse<Invoice>.CreateErrorResponse("1", "Error when updating invoice.");
                        }
                    }

                    // The journal row with the same id as the invoice gets a zero total,
                    // JournalStatusId 3 and statusid 2. A null save result counts as failure.
                    JournalEntity jurEntity = await _repository.GetAsync<JournalEntity>(sRequest, Id);

                    if (jurEntity != null)
                    {
                        jurEntity.TotalAmount = 0;
                        jurEntity.JournalStatusId = 3;
                        jurEntity.statusid = 2;

                        var jurResult = await _repository.SaveAsync(request, jurEntity);
                        if (jurResult == null)
                        {
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return ActionResponse<Invoice>.CreateErrorResponse("1", "Error when updating journal.");
                        }

                    }

                    if (invoiceInfo != null)
                    {
                        // When the invoice came from an order, the order manager recalculates
                        // invoiced and then delivered quantities. This runs inside the same
                        // transaction, so it reads the deletions and the DC void made above.
                        if (invoiceInfo.Result.OrderId != 0)
                        {
                            var refreshInvoicedQty = await ordManager.UpdateInvoicedQtyAsync(request, invoiceInfo.Result.OrderId);
                            if (refreshInvoicedQty.Status == ResponseStatus.Failure)
                            {
                                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                return new ActionResponse<Invoice>() { Code = "1", Message = refreshInvoicedQty.Message };
                            }

                            var refreshDcdQty = await ordManager.Update_DeliveredQtyAsync(request, invoiceInfo.Result.OrderId);
                            if (refreshDcdQty.Status == ResponseStatus.Failure)
                            {
                                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                return new ActionResponse<Invoice>() { Code = "1", Message = refreshDcdQty.Message };
                            }
                        }
                    }
                    // Changes are committed only when this call opened the transaction. Otherwise
                    // the caller's transaction decides the outcome.
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse<Invoice>.CreateSuccessResponse("Invoice voided successfully.");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        #endregion

    }

    #endregion
}

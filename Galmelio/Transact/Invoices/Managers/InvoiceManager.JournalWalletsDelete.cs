/*
 * Returns a contact's journal allocations that still have an open balance and can be set against
 * an invoice, plus any allocations already saved on the invoice given by InvoiceId. The caller's
 * filter is narrowed by the journal types allowed for Invoicetype, then by contact, category,
 * date, invoice stage status and an open balance, and the rows are fetched through
 * IVoucherManager. When InvoiceId is nonzero, that invoice's own saved allocations are loaded and
 * matched to the open rows through RefAllocId, so its earlier share counts as available again.
 * Unmatched saved rows are added afterwards, rows with a zero amount are dropped, and the result
 * is ordered by journal date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Galmelio.CRM.Companies.Infos;
using Galmelio.Transact;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Payments.Managers;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
    {
        #region Journal/Invoice
        /// <summary>
        /// InvoiceDate must be in yyyy-MM-dd form. Invoicetype selects the allowed journal types; a
        /// value outside 1, 2, 3, 4, 6 and 7 adds no journal-type restriction at all.
        /// </summary>
        public async Task<SelectResponse<List<JournalAlloc>>> GetJournalWallets_DeleteAsync(SelectRequest srequest, string InvoiceDate, long InvoiceId, long ContactId, int Invoicetype)
        {
            var walletlist1 = new List<JournalAlloc>();
            // Conditions are ANDed onto whatever filter the caller already placed on srequest, so
            // the caller can narrow the result further.
            Exp mexp = srequest.Filter();
            
            var journalManager = DependencyConfig.Resolve<IVoucherManager>();
            var ActionRequest = new ActionRequest() { Identity = srequest.Identity };
                       

            // The journal type ids are looked up by SystemName from this list, so a name missing
            // from the list just adds no id to the IN clause.
            var journaltypeList = await journalManager.GetJournalTypesAsync(srequest);
            if (Invoicetype == 1) // Receipts
            {

                // Type 1 allows the same three types as 4 and 6 plus Journals.
                var journaltypes = new[] { JournalTypes.SalesReturn.ToString(), JournalTypes.Journals.ToString(), JournalTypes.CreditNote.ToString(),
                                         JournalTypes.Purchases.ToString() };
                var jtypes = journaltypeList.Result.Where(m => journaltypes.Contains(m.SystemName)).Select(m => m.JournalTypeId).ToList();
                mexp &= Exp.In(Accounting.Infos.JournalAlloc.Property.JournalTypeId.ToString(), jtypes);
            }
            else if (Invoicetype == 2)
            {
                // Types 2, 3 and 7 allow the same three journal types, each listed in a different
                // order.
                var journaltypes = new[] { JournalTypes.PurchaseReturn.ToString(), JournalTypes.DebitNote.ToString(),
                                       JournalTypes.Sales.ToString() };
                var jtypes = journaltypeList.Result.Where(m => journaltypes.Contains(m.SystemName)).Select(m => m.JournalTypeId).ToList();
                mexp &= Exp.In(Accounting.Infos.JournalAlloc.Property.JournalTypeId.ToString(), jtypes);
            }
            else if(Invoicetype == 3)
            {
                var journaltypes = new[] { JournalTypes.Sales.ToString(),JournalTypes.PurchaseReturn .ToString() ,JournalTypes.DebitNote.ToString(),};
                var jtypes = journaltypeList.Result.Where(m => journaltypes.Contains(m.SystemName)).Select(m => m.JournalTypeId).ToList();
                mexp &= Exp.In(Accounting.Infos.JournalAlloc.Property.JournalTypeId.ToString(), jtypes);
            }
            else if (Invoicetype == 4)
            {
                var journaltypes = new[] { JournalTypes.SalesReturn.ToString(), JournalTypes.CreditNote.ToString(),
                                         JournalTypes.Purchases.ToString() };
                var jtypes = journaltypeList.Result.Where(m => journaltypes.Contains(m.SystemName)).Select(m => m.JournalTypeId).ToList();
                mexp &= Exp.In(Accounting.Infos.JournalAlloc.Property.JournalTypeId.ToString(), jtypes);
            }
            else if (Invoicetype == 7)
            {
                var selRequest = new SelectRequest() { Identity = srequest.Identity };
                var pmanager = DependencyConfig.Resolve<IPaymentManager>();
                // The current branch comes from the caller's "branchid" identity setting; the
                // branch's VersionGuid is the key for the per-branch setting read next.
                var branchinfo = await pmanager.GetBranchAsync(srequest,Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue));
                var settingInfo = await pmanager.GetSettingByNameAndRefGuidAsync(selRequest, "GalmelioTransact_Receipts_ShowPortalGroupWise", branchinfo.Result.VersionGuid);
                if (settingInfo.Result != null)
                {
                    
                    // With the setting set to "1", allocations from any branch of the current
                    // branch's company are allowed, through a subquery of branch ids joined on
                    // CompanyId. Otherwise, and when the setting is absent, no branch filter is
                    // added here.
                    if (settingInfo.Result.SettingValue == "1")
                    {
                        Exp onexpression = Exp.EqColumns("p1.CompanyId", "p2.CompanyId");
                        var select = new Select("Galmelio_Branches p1")
            .Columns("p1.BranchId")
            .InnerJoin("Galmelio_Branches p2", Exp.EqColumns("p1.CompanyId", "p2.CompanyId"))
            .Where(Exp.Eq("p2.BranchId", Convert.ToInt64(selRequest.Identity.GetSetting("branchid").SettingValue)));
                        mexp &= Exp.InQuery(Accounting.Infos.JournalAlloc.Property.BranchId.ToString(), select);
                    }
                }
                var journaltypes = new[] { JournalTypes.Sales.ToString(), JournalTypes.PurchaseReturn.ToString(), JournalTypes.DebitNote.ToString() };
                var jtypes = journaltypeList.Result.Where(m => journaltypes.Contains(m.SystemName)).Select(m => m.JournalTypeId).ToList();
                mexp &= Exp.In(Accounting.Infos.JournalAlloc.Property.JournalTypeId.ToString(), jtypes);
            }
            else if (Invoicetype == 6)
            {
                var journaltypes = new[] { JournalTypes.SalesReturn.ToString(), JournalTypes.CreditNote.ToString(),
                                         JournalTypes.Purchases.ToString() };
                var jtypes = journaltypeList.Result.Where(m => journaltypes.Contains(m.SystemName)).Select(m => m.JournalTypeId).ToList();
                mexp &= Exp.In(Accounting.Infos.JournalAlloc.Property.JournalTypeId.ToString(), jtypes);
            }

            // Keeps only allocations whose TotalAmount exceeds AdjustedAmount; clearance and
            // discount are not part of this test and are subtracted later.
            mexp &= Exp.GtColumns(nameof(Accounting.Infos.JournalAlloc.TotalAmount), nameof(Accounting.Infos.JournalAlloc.AdjustedAmount));

            //Show Only Les/Equal to Current parging dates
            var dateFormat = "yyyy-MM-dd";
            // ParseExact throws a FormatException for any other layout, so a bad date fails the
            // whole call before any query runs.
            var paydate = DateTime.ParseExact(InvoiceDate, dateFormat, CultureInfo.InvariantCulture);
            
            
            

            mexp &= Exp.Eq(Accounting.Infos.JournalAlloc.Property.ContactId.ToString(), ContactId);
            // Customer / Vendor wise
            int[] types = { 3, 1};
            mexp &= Exp.In(Accounting.Infos.JournalAlloc.Property.CategoryId.ToString(), types);

            // JournalDate must be on or before the invoice date, so allocations dated after the
            // invoice are left out.
            mexp &= Exp.Le(Accounting.Infos.JournalAlloc.Property.JournalDate.ToString(), paydate);
            // Invoice stauts

            // Check sub Query
            int[] invstatus = { 3, 5, 4 };
            // The subquery selects invoice ids whose stage maps to a stage status with refstatusid
            // 3, 5 or 4.
            var e = Exp.In("ellano_stagestatus.refstatusid", invstatus);
            var q = new Select("galmeliotransact_invoices")
                .Columns("invoiceid")
                .InnerJoin("ellano_stages", Exp.EqColumns("galmeliotransact_invoices.stageid", "ellano_stages.stageid"))
                .InnerJoin("ellano_stagestatus", Exp.EqColumns("ellano_stagestatus.stagestatusid", "ellano_stages.stagestatusid"))
                .Where(e);
            // JournalId is matched against those invoice ids, which limits the rows to journals
            // that belong to invoices in one of those stages.
            mexp &= Exp.In(Accounting.Infos.JournalAlloc.Property.JournalId.ToString(), q);

            // The invoice being edited is left out so that its own allocations do not come back as
            // wallets to set against itself.
            if (InvoiceId != 0)
                mexp &= !Exp.Eq(Accounting.Infos.JournalAlloc.Property.JournalId.ToString(), InvoiceId);

            var sl = new SortList
            {
                new Sort(Accounting.Infos.JournalAlloc.Property.JournalDate.ToString(),Unibase.Data.Enums.SortOrder.ASC)
            };

            // A fresh request is built so that only mexp and the date sort go to the query, not
            // any paging or sorting on srequest.
            var SRequest = new SelectRequest() { Identity = srequest.Identity };
            SRequest.Filter(mexp);
            SRequest.SortBy(sl);
            var walletlist = await journalManager.GetJournalAllocsAsync(SRequest);

            if (walletlist.Result != null)
            {
                var jlist = new SelectResponse<List<JournalAlloc>>();

                if (InvoiceId != 0)
                {
                    // The wallet filter is discarded so that this second query matches only the
                    // edited invoice's own rows with CategoryId 2.
                    mexp = null;
                    mexp &= Exp.Eq(Accounting.Infos.JournalAlloc.Property.JournalId.ToString(), InvoiceId);
                    mexp &= Exp.Eq(Accounting.Infos.JournalAlloc.Property.CategoryId.ToString(), 2);

                    SRequest = new SelectRequest() { Identity = srequest.Identity };
                    SRequest.Filter(mexp);
                    SRequest.SortBy(sl);

                    // When InvoiceId is zero this query does not run, and jlist stays the empty
                    // response built above.
                    jlist = await journalManager.GetJournalAllocsAsync(SRequest);
                }

                foreach (var wallet in walletlist.Result)
                {
                    var alloc = new JournalAlloc();
                    var JournalAlloc = new JournalAlloc();
                    if (jlist.Result != null)
                        alloc = jlist.Result.Where(m => m.RefAllocId == wallet.JournalAllocId).FirstOrDefault();
                    if (alloc == null)
                        alloc = new JournalAlloc();
                    if (alloc.JournalAllocId != 0)
                    {

                        JournalAlloc.JournalAllocId = alloc.JournalAllocId;
                        JournalAlloc.RefNo = alloc.RefJournalNo;
                        JournalAlloc.JournalDate = alloc.RefJournalDate;
                        JournalAlloc.RefAllocId = alloc.RefAllocId;
                        JournalAlloc.CurrentAmount = alloc.TotalAmount;
                        JournalAlloc.JournalId = alloc.JournalId;
                        JournalAlloc.JournalNo = alloc.RefJournalNo;
                        // The amount this invoice already took is added back. For example, with
                        // total 1000, adjusted 600 (200 of it by this invoice) and clearance 0,
                        // the result is 1000 - (600 + 0 - 200) = 600.
                        JournalAlloc.TotalAmount = wallet.TotalAmount - (wallet.AdjustedAmount + wallet.ClearanceAmount - alloc.TotalAmount);
                        JournalAlloc.JournalTypeName = wallet.JournalTypeName;
                    }
                    else
                    {
                        // JournalAllocId 0 marks a new allocation, and RefAllocId keeps the wallet
                        // it will draw from. The amount is the open balance; for example, 1000 -
                        // (300 + 50 + 20) = 630.
                        JournalAlloc.JournalAllocId = 0;
                        JournalAlloc.JournalId = wallet.JournalId;
                        JournalAlloc.JournalNo = wallet.JournalNo;
                        JournalAlloc.JournalDate = wallet.JournalDate;
                        // JournalRefNo is preferred, and RefNo is used when it is null or empty.
                        JournalAlloc.RefNo = string.IsNullOrEmpty(wallet.JournalRefNo) ? wallet.RefNo : wallet.JournalRefNo;
                        JournalAlloc.TotalAmount = (wallet.TotalAmount - (wallet.AdjustedAmount + wallet.ClearanceAmount + wallet.DiscountAmount));
                        JournalAlloc.AdjustedAmount = wallet.AdjustedAmount;
                        JournalAlloc.ClearanceAmount = wallet.ClearanceAmount;
                        JournalAlloc.DiscountAmount = wallet.DiscountAmount;
                        JournalAlloc.AllocTypeId = wallet.AllocTypeId;
                        JournalAlloc.RefAllocId = wallet.JournalAllocId;
                        JournalAlloc.JournalTypeName = wallet.JournalTypeName;
                    }

                    if (JournalAlloc.JournalId != 0)
                    {
                        var invoiceinfo = await GetInvoiceAsync(srequest, JournalAlloc.JournalId);
                        if (invoiceinfo.Result != null)
                        {
                            JournalAlloc.LobName = invoiceinfo.Result.LobName;
                        }
                    }


                    //If Sales Invoice check Invoice Status is Complete
                    if (!(Invoicetype != 7 && Invoicetype != 6 && Invoicetype != 3) || Invoicetype == 4)
                    {
                        if (JournalAlloc.JournalId != 0)
                        {
                            var invoiceinfo = await GetInvoiceAsync(srequest, JournalAlloc.JournalId);
                            if (invoiceinfo.Result != null)
                            {
                                if (invoiceinfo.Result.InvoiceStatusId == 3
                            || invoiceinfo.Result.InvoiceStatusId == 4)
                                {
                                    walletlist1.Add(JournalAlloc);
                                }
                            }
                        }
                    }
                    else
                    {
                        // For every other Invoicetype the row is kept without checking invoice
                        // status.
                        walletlist1.Add(JournalAlloc);
                    }
                }

                // Saved Sales Invoice


                if (jlist.Result != null)
                {
                    // Saved rows that matched a wallet above already carry their own
                    // JournalAllocId and are skipped. New rows carry 0, so they never hide a saved
                    // row. What remains are saved rows whose wallet was filtered out or dropped by
                    // the status check.
                    var remaininglist = jlist.Result.Where(old => !walletlist1.Any(added => added.JournalAllocId == old.JournalAllocId));

                    foreach (var alloc in remaininglist)
                    {
                        var JournalAlloc = new JournalAlloc();
                        // The referenced allocation supplies the original total and the journal
                        // type name.
                        var rjalloc = await journalManager.GetJournalAllocAsync(srequest, alloc.RefAllocId);
                        JournalAlloc.JournalAllocId = alloc.JournalAllocId;
                        JournalAlloc.RefNo = alloc.RefJournalNo;
                        JournalAlloc.JournalDate = alloc.RefJournalDate;
                        JournalAlloc.RefAllocId = alloc.RefAllocId;
                        JournalAlloc.CurrentAmount = alloc.TotalAmount;
                        JournalAlloc.JournalId = alloc.JournalId;
                        JournalAlloc.JournalNo = alloc.RefJournalNo;
                        // The referenced total is reduced by this saved row's adjusted and
                        // clearance amounts. For example, with a referenced total of 500 and a
                        // saved row showing 300 adjusted and 0 clearance, the row gets 500 - (300
                        // + 0) = 200.
                        JournalAlloc.TotalAmount = (rjalloc.Result.TotalAmount - (alloc.AdjustedAmount + alloc.ClearanceAmount));
                        JournalAlloc.JournalTypeName = rjalloc.Result.JournalTypeName;
                        if (JournalAlloc.JournalId != 0)
                        {
                            var invoiceinfo = await GetInvoiceAsync(srequest, JournalAlloc.JournalId);
                            if (invoiceinfo.Result != null)
                            {
                                JournalAlloc.LobName = invoiceinfo.Result.LobName;
                            }
                        }
                        walletlist1.Add(JournalAlloc);
                    }
                }

            }
            if (walletlist1.Count > 0)
            {
                // Rows that come to exactly zero are removed, while negative amounts stay. The
                // rows are then sorted by journal date, because saved rows were appended after the
                // date-ordered wallets.
                walletlist1 = walletlist1.Where(m => m.TotalAmount != 0).OrderBy(p => p.JournalDate).ToList();
            }

            // An empty list is returned, never null, when nothing matched or the wallet query
            // returned no result.
            var res = new SelectResponse<List<JournalAlloc>>() { Result = walletlist1 };
            return res;
        }
        #endregion

    }
}

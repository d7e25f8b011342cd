/*
 * Spreads a landing-cost amount over the lines of one purchase invoice and stores one row per line
 * in galmeliotransact_productlandingcost, as a form action that runs inside a request transaction.
 * ExecuteAsync reads the landing-cost doc parameters and loads the linked voucher journal to get
 * the voucher total. It also sums the landing cost already recorded for that voucher and for the
 * purchase invoice. On an edit it works out the purchase invoice's new share and rejects any
 * result above the voucher total. It then shares the amount out in proportion to each qualifying
 * line's row total, inserts or updates a row per line, and commits only if it opened the
 * transaction itself.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Helpers;
using System.Data;
using Unibase.Dependency;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Data.Expressions;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Inventory.Enums;

namespace Galmelio.Transact.Vouchers.ActionProviders
{
    /// <summary>
    /// The property getters only give the action's identity; the work is in ExecuteAsync, which
    /// uses the inherited GetDataTableAsync for its SQL reads.
    /// </summary>
    public class VoucherProductLandingCostPost : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.Vouchers.VoucherProductionLandingCost";
            }
        }

        public string FormActionName
        {
            get
            {
                return "Voucher ProductionLanding Cost";
            }
        }

        public string Description
        {
            get
            {
                return "Voucher ProductionLanding Cost ActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.VoucherProductionLandingCost; }
        }

        public int ActionType
        {
            get { return 2; }
        }

        /// <summary>
        /// Expects RequestObject to hold a RequestObj dictionary and a DocParameters list that has
        /// an entry of doc type galmeliotransact_productlandingcost. Each error exit returns code 2
        /// with a message, and the success response carries the caller's DefaultPKValue rather than
        /// any saved row id.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            // Every read and save below runs in this transaction. Commit and rollback are issued
            // only when StartedLocal shows that this call began it, so a transaction opened by an
            // outer caller is left for that caller to finish.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                IInvoiceManager InvoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
                Galmelio.Transact.Accounting.Managers.IVoucherManager VouchersManager = DependencyConfig.Resolve<Galmelio.Transact.Accounting.Managers.IVoucherManager>();
                SelectRequest srequest = SelectRequest.FromRequest(request);

                IDictionary<string,object> dictObj = obj;

                IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;

                var journalEntries = new List<JournalEntry>();

                List<DocParameter> docParameters = (dynamic)dictObj["DocParameters"];


                // Find returns null when no entry has this doc type, and the lines below read its
                // Parameters directly, so that entry must be present.
                var PurchaseInvoiceInfo = docParameters.Find(x => x.DocType == "galmeliotransact_productlandingcost");

                object journalparameters = new Dictionary<string, object>();

                journalparameters = PurchaseInvoiceInfo.Parameters;
                string pkColumnName = PurchaseInvoiceInfo.PrimaryKeyColumn;
                // A nonzero __Id marks an edit of an existing landing-cost entry and zero marks a
                // new one. That choice decides where TotalAmount comes from and whether the edit
                // checks below run.
                object __Id = Convert.ToInt64(PurchaseInvoiceInfo.Parameters["__Id"].ToString());

                decimal TotalAmount = 0;
                // refjournalid names the purchase invoice whose lines receive the cost, while
                // invoiceid names the voucher journal whose total caps it; both are used under
                // these column names in every query below.
                long PurchaseInvoiceId = Convert.ToInt64(PurchaseInvoiceInfo.Parameters["refjournalid"].ToString());

                long InvoiceId = Convert.ToInt64(PurchaseInvoiceInfo.Parameters["invoiceid"].ToString());
                decimal VoucherAmount = 0;

                // The voucher's TotalAmount is the ceiling for all landing cost booked against it;
                // if no journal comes back, VoucherAmount stays 0.
                SelectResponse<Galmelio.Transact.Accounting.Infos.Journal> voucherinfo = await VouchersManager.GetJournalAsync(srequest, InvoiceId);

                if (voucherinfo.Result != null)
                {
                    VoucherAmount = voucherinfo.Result.TotalAmount;
                }


                // On an edit without newamount, TotalAmount stays 0 here.
                if (Convert.ToInt64(__Id) != 0)
                {
                    if (requestObj.ContainsKey("newamount"))
                    {
                        TotalAmount = Convert.ToDecimal(requestObj["newamount"].ToString());
                    }
                }
                else
                {
                    // A new entry takes its amount from the amount doc parameter.
                    TotalAmount = Convert.ToDecimal(PurchaseInvoiceInfo.Parameters["amount"].ToString());
                }



                decimal totalLandingcostAmount = 0;

                // A roundoff setting of 0 falls back to 2 places. The value sets both the
                // numeric(18,n) casts in SQL and the rounding of each line's share, so summed and
                // computed amounts use the same scale.
                int decimals = srequest.Identity.GetSetting<int>("roundoff");
                decimals = (decimals == 0) ? 2 : decimals;
                // Sums amount plus rounddifference over every purchase invoice tied to this
                // voucher; this is the voucher-wide figure that an edit must keep at or under
                // VoucherAmount.
                Select selectTPLCQ = new Select()
                    .Columns("sum((amount+rounddifference)::numeric(18," + decimals + ")) as totalproductlandingcostamount" + ",sum(perunitcost::numeric(18," + decimals + ")) as totalperunitcost")
                     .From("galmeliotransact_productlandingcost")
                     .Where("invoiceid", InvoiceId);
                List<Parameter> PLandingcost = new List<Parameter>();

                PLandingcost.Add(new Parameter("invoiceid", InvoiceId));

                DataTable PLandingcostData = await GetDataTableAsync(srequest, selectTPLCQ, PLandingcost);

                if (PLandingcostData != null)
                {
                    if (PLandingcostData.Rows.Count > 0)
                    {
                        totalLandingcostAmount = Convert.ToDecimal(PLandingcostData.Rows[0]["totalproductlandingcostamount"]);

                    }
                }

                // The same sum narrowed to this purchase invoice, giving the share it already
                // carries before this save.
                Select selectQ = new Select()
                  .Columns("sum((amount+rounddifference)::numeric(18," + decimals + ")) as productlandingcostamount" + ",sum(perunitcost::numeric(18," + decimals + ")) as perunitcost")
                   .From("galmeliotransact_productlandingcost")
                   .Where("refjournalid", PurchaseInvoiceId)
                   .Where("invoiceid", InvoiceId);
                List<Parameter> Landingcost = new List<Parameter>();
                Landingcost.Add(new Parameter("refjournalid", PurchaseInvoiceId));
                Landingcost.Add(new Parameter("invoiceid", InvoiceId));
                DataTable LandingcostData = await GetDataTableAsync(srequest, selectQ, Landingcost);
                if (LandingcostData != null)
                {
                    if (LandingcostData.Rows.Count > 0)
                    {
                        decimal oldLandingcostAmount = Convert.ToDecimal(LandingcostData.Rows[0]["productlandingcostamount"]);

                        if (Convert.ToInt64(__Id) != 0)
                        {
                            if (requestObj.ContainsKey("newamount"))
                            {
                                // The voucher-wide total after the edit is the current total with
                                // this invoice's old share swapped for the new amount. For
                                // example, a voucher total of 80, an old share of 30 and a new
                                // amount of 50 give 80 + 20 = 100, which passes only if
                                // VoucherAmount is at least 100.
                                var CurrentAmt = Convert.ToDecimal(requestObj["newamount"].ToString()) - oldLandingcostAmount;
                                var _newAmt = totalLandingcostAmount + CurrentAmt;

                                if (_newAmt > 0)
                                {
                                    if (_newAmt > VoucherAmount)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("2" , $" Product landing cost " + $" amount can not be greater than voucher amount.");
                                    }
                                }

                                TotalAmount = Convert.ToDecimal(requestObj["newamount"].ToString());
                            }

                            decimal NewcostAmount;
                            // In this branch oldLandingcostAmount ends up equal to TotalAmount.
                            // For example, old 40 and new 60 give NewcostAmount 20 and a result of
                            // 60, which the check below compares with the voucher total.
                            if (TotalAmount >= oldLandingcostAmount)
                            {
                                if (oldLandingcostAmount > TotalAmount)
                                {
                                    var Amt = Convert.ToDecimal(PurchaseInvoiceInfo.Parameters["amount"].ToString());
                                    var DAmt = TotalAmount - Amt;
                                    if (DAmt > 0)
                                    {
                                        TotalAmount = TotalAmount + DAmt;
                                    }
                                }

                                NewcostAmount = TotalAmount - oldLandingcostAmount;
                                oldLandingcostAmount = oldLandingcostAmount + NewcostAmount;
                            }
                            else
                            {
                                if (oldLandingcostAmount > TotalAmount)
                                {
                                    // When the amount is lowered, NewcostAmount is the reduction,
                                    // and the existing share is read again with the same filters
                                    // as before to get PurchaseLandingcostAmount.
                                    NewcostAmount = oldLandingcostAmount - TotalAmount;

                                    var _oldCostAmount = oldLandingcostAmount;

                                    decimal PurchaseLandingcostAmount = 0;
                                    Select selectQL = new Select()
                                     .Columns("sum((amount+rounddifference)::numeric(18," + decimals + ")) as productlandingcostamount" + ",sum(perunitcost::numeric(18," + decimals + ")) as perunitcost")
                                     .From("galmeliotransact_productlandingcost")
                                     .Where("invoiceid", InvoiceId)
                                     .Where("refjournalid", PurchaseInvoiceId);
                                    List<Parameter> LandingcostL = new List<Parameter>();
                                    LandingcostL.Add(new Parameter("invoiceid", InvoiceId));
                                    LandingcostL.Add(new Parameter("refjournalid", PurchaseInvoiceId));
                                    DataTable LandingcostDataL = await GetDataTableAsync(srequest, selectQL, LandingcostL);
                                    if (LandingcostDataL != null)
                                    {
                                        if (LandingcostDataL.Rows.Count > 0)
                                        {
                                            PurchaseLandingcostAmount = Convert.ToDecimal(LandingcostDataL.Rows[0]["productlandingcostamount"]);
                                        }
                                    }

                                    decimal DiffCostAmount = 0;
                                    // When the old share used the whole voucher, take voucher 100,
                                    // old 100 and new 70: NewcostAmount is 30, the difference is
                                    // |100 - 70| = 30, and the result is 100 - 30 = 70.
                                    if (VoucherAmount == _oldCostAmount)
                                    {
                                        oldLandingcostAmount = oldLandingcostAmount - NewcostAmount;

                                        DiffCostAmount = PurchaseLandingcostAmount - TotalAmount;
                                        if (DiffCostAmount < 0)
                                        {
                                            DiffCostAmount = -1 * DiffCostAmount;
                                        }



                                        if (PurchaseLandingcostAmount > TotalAmount)
                                        {
                                            oldLandingcostAmount = _oldCostAmount - DiffCostAmount;
                                        }
                                        else
                                        {
                                            oldLandingcostAmount = _oldCostAmount + DiffCostAmount;
                                        }
                                    }
                                    else
                                    {
                                        // Take old 40 with a re-read share of 40 and new 25:
                                        // NewcostAmount is 15, DiffCostAmount is 40 - (15 + 40) =
                                        // -15, and the result is 40 + (-15) = 25.
                                        DiffCostAmount = oldLandingcostAmount - (NewcostAmount + PurchaseLandingcostAmount);
                                        oldLandingcostAmount = oldLandingcostAmount + DiffCostAmount;
                                    }
                                }
                            }
                        }
                        // Runs for new and edited entries alike. It compares the voucher total
                        // with this purchase invoice's share as worked out above; for a new entry
                        // that is the share already stored. A locally started transaction is
                        // rolled back before the error returns.
                        if (VoucherAmount < oldLandingcostAmount)
                        {
                            if (requestTrans.StartedLocal)
                                await request.RollbackTransactionAsync();
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("2" , $" Product landing cost " + $" amount can not be greater than voucher amount.");
                        }
                    }
                }

                // This id comes from the form and is used for a line only when no stored row
                // matches that line. It is cleared after each save, so any later unmatched lines
                // are inserted.
                long ProductLandCostId = Convert.ToInt64(PurchaseInvoiceInfo.Parameters["productlandingcostid"].ToString());

                var PurchaseInfo = await InvoiceManager.GetInvoiceAsync(srequest, PurchaseInvoiceId);
                if (PurchaseInfo.Result != null)
                {
                    var jassessableamount = PurchaseInfo.Result.AssessableAmount;
                }
                decimal SumRowTotal = 0;

                var InventoryTypeIds = new int[] { (int)InventoryType.FixedAssets,
                    (int)InventoryType.Expense, (int)InventoryType.Item
            };

                SelectRequest sr1 = srequest;
                Exp exp = sr1.Filter();

                // Lines whose inventory type is FixedAssets, Expense or Item are filtered out, so
                // only the remaining lines share the cost and make up SumRowTotal.
                exp &= !Exp.In( Galmelio.Transact.Invoices.Infos.InvoiceItem.Property.InventoryTypeId.ToString() , InventoryTypeIds);
                sr1.Filter(exp);

                var Items = await InvoiceManager.GetInvoiceItemsAsync(sr1, PurchaseInvoiceId);

                if (Items.Result != null)
                    SumRowTotal = Convert.ToDecimal(Items.Result.Sum(l => l.RowTotal));
                decimal PerItemLandingCost;
                PerItemLandingCost = 0;
                foreach (var item in Items.Result)
                {
                    // Each line's share is TotalAmount weighted by its row total and rounded away
                    // from zero. For example, 100 spread over row totals 30 and 70 gives 30.00 and
                    // 70.00, and a line of quantity 4 with a share of 30.00 gets a per-unit cost
                    // of 7.50.
                    decimal ProductLandingCost = RoundHelper.AwayFromZero((TotalAmount * item.RowTotal / SumRowTotal), decimals);
                    decimal PerUnitLandingCost = RoundHelper.AwayFromZero((ProductLandingCost / item.Quantity), decimals);

                    PerItemLandingCost = PerItemLandingCost + ProductLandingCost;
                    decimal Roundingdifference = 0;
                    // Rounding drift goes onto the last line as rounddifference. With 100 over
                    // three equal lines, each share is 33.33, the running total is 99.99 and the
                    // last line gets 0.01. When the amount equals the voucher total only a
                    // positive shortfall is kept; otherwise any difference is stored, including a
                    // negative one.
                    if (TotalAmount == VoucherAmount)
                    {
                        if (item == Items.Result.Last())
                        {
                            var DifferenceAmount = TotalAmount - PerItemLandingCost;
                            if (DifferenceAmount > 0)
                            {
                                Roundingdifference = DifferenceAmount;
                            }
                        }

                    }
                    else
                    {
                        if (item == Items.Result.Last())
                        {
                            var DifferenceAmount = TotalAmount - PerItemLandingCost;
                            Roundingdifference = DifferenceAmount;
                        }
                    }

                    // Looks up a stored row for this voucher, purchase invoice and line, so a
                    // repeat run updates that row instead of adding a second one.
                    Select selectSQL = new Select()
                          .Columns("productlandingcostid,refjournalid,journalitemid,(amount+rounddifference) as amount,perunitcost,invoiceid")
                           .From("galmeliotransact_productlandingcost")
                           .Where("invoiceid", InvoiceId)
                           .Where("refjournalid", PurchaseInvoiceId)
                           .Where("journalitemid", item.InvoiceItemId);
                    List<Parameter> oldLandingcost = new List<Parameter>();
                    oldLandingcost.Add(new Parameter("invoiceid", InvoiceId));
                    oldLandingcost.Add(new Parameter("refjournalid", PurchaseInvoiceId));
                    oldLandingcost.Add(new Parameter("journalitemid", item.InvoiceItemId));
                    DataTable OldLandingcostData = await GetDataTableAsync(srequest, selectSQL, oldLandingcost);

                    if (OldLandingcostData != null)
                    {
                        if (OldLandingcostData.Rows.Count > 0)
                        {
                            ProductLandCostId = Convert.ToInt64(OldLandingcostData.Rows[0]["productlandingcostid"]);
                        }
                    }

                    EntityOptions options = new EntityOptions();

                    Dictionary<string, object> dic = new Dictionary<string, object>();

                    // A nonzero id saves over that row and a zero id saves a new one. The choice
                    // is marked both in EntityOptions and in the __IsNewEntity and __Id keys of
                    // the saved values.
                    if (ProductLandCostId != 0)
                    {
                        options.Id = ProductLandCostId;
                        options.IsNewEntity = false;
                        dic.Add("__IsNewEntity", false);
                        dic.Add("__Id", ProductLandCostId);
                        options.IsIdentity = false;

                    }
                    else
                    {
                        options.IsNewEntity = true;
                        options.IsIdentity = true;
                        options.Id = ProductLandCostId;
                        dic.Add("__IsNewEntity", true);
                        dic.Add("__Id", 0);
                    }
                    options.PkColumn = "productlandingcostid";
                    options.TableName = "galmeliotransact_productlandingcost";
                    int status = 1;
                    dic.Add("statusid", status);



                    dic.Add("refjournalid", PurchaseInvoiceId);
                    dic.Add("invoiceid", InvoiceId);


                    dic.Add("perunitcost", PerUnitLandingCost);

                    // The stored amount is the rounded share alone; the sums above add
                    // rounddifference back to get each line's full cost.
                    dic.Add("amount", ProductLandingCost);
                    dic.Add("journalitemid", item.InvoiceItemId);
                    dic.Add("rounddifference", Roundingdifference);

                    string guid = Guid.NewGuid().ToString();

                    // Each save writes a fresh versionguid.
                    dic.Add("versionguid", guid);

                    var result = await BaseManager._repository.SaveAsync(request, options, dic);

                    var data = result.Result as Dictionary<string, object>;
                    // A failed save on any line rolls back a locally started transaction, so the
                    // rows saved for earlier lines are discarded along with it.
                    if (result.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("2" , $" Product landing cost " + $" not saved sucessfully.");
                    }

                    // Cleared so that the next line's id comes only from its own lookup, or stays
                    // 0 for an insert.
                    ProductLandCostId = 0;
                }

                FormActionResponse returnresponse = new FormActionResponse();

                returnresponse.Obj = null;
                returnresponse.PkValue = defaultPKValue;

                // Commits only here, after every line has been saved.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);

            }
        }

        /// <summary>
        /// No applications are listed; each read returns a new empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>();
            }
        }
    }
}

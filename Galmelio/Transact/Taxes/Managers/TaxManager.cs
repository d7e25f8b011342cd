/*
 * Reads tax groups, taxes, codes, slabs and branch-wise ledgers through the base manager's list
 * and single-row helpers, each lookup first adding its condition to the SelectRequest it is handed
 * through Filter. GetTaxAmountAsync builds on these lookups: it loads the group and its taxes,
 * keeps those in force on the tax date, computes each tax on a plain or compound base, and swaps
 * in a branch ledger where the tax asks for one. GetTaxPercentagesAsync does the same ledger swap
 * but returns rates rather than amounts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Taxes.Enums;
using Galmelio.Transact.Taxes.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Data.Schema;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Tax = Galmelio.Transact.Taxes.Infos.Tax;

namespace Galmelio.Transact.Taxes.Managers
{
    /// <summary>
    /// Looks up tax groups, codes, rates, slabs and branch-wise ledgers, and splits an amount into its taxes.
    /// </summary>
    internal class TaxManager : BaseManager, ITaxManager
    {
        #region TaxGroup
        /// <summary>
        /// Returns the groups that match whatever filters the request already holds; no condition
        /// is added here.
        /// </summary>
        public async Task<SelectResponse<List<TaxGroup>>> GetTaxGroupAsync(SelectRequest request)
        {
            return await GetListAsync<TaxGroup>(request);
        }

        /// <summary>
        /// An empty term lists every tax code. Otherwise the name is matched anywhere by a LIKE
        /// pattern, so any % or _ in the term also acts as a wildcard.
        /// </summary>
        public async Task<SelectResponse<List<Option>>> GetTaxCodesAsync(SelectRequest request, string term, string authtoken)
        {
            var select = new Select(DbSeries.TaxCode.__TableName).Columns(DbSeries.TaxCode.TaxCodeId, DbSeries.TaxCode.TaxCodeName);
            if (!string.IsNullOrEmpty(term))
                select.Where(Exp.Like(DbSeries.TaxCode.TaxCodeName, "%" + term + "%"));
            var dt = await GetDataTableAsync(request, select);
            var options = new List<Option>();
            foreach (DataRow dr in dt.Rows)
                options.Add(new Option(dr[1].ToString(), dr[1].ToString(), dr[0].ToString()));
            return SelectResponse<List<Option>>.CreateSuccessResponse("", options);
        }

        /// <summary>
        /// Worked example with two 9% percent taxes in a plain group: exclusive amount 100 gives 9
        /// and 9; inclusive amount 118 gives factor 1.18, assessable 100, and again 9 and 9. In a
        /// compound group of 10% then 5% on an exclusive 100, the second tax is 5% of 110, that is
        /// 5.5.
        /// </summary>
        public async Task<SelectResponse<List<AmountTax>>> GetTaxAmountAsync(SelectRequest srequest, long TaxGroupId, decimal Amount, decimal ItemQuantity, bool TaxInclusive, bool isExcise, DateTime TaxDate, long BranchId)
        {
            var amountTaxes = new List<AmountTax>();
            // An unknown group is not an error: the caller gets a success response with an empty
            // list.
            var group = (await GetTaxGroupAsync(srequest, TaxGroupId)).Result;
            if (group == null)
                return SelectResponse<List<AmountTax>>.CreateSuccessResponse("", amountTaxes);
            // Only the group's active taxes whose period holds the tax date apply, in their display order.
            var taxes = (await GetTaxesAsync(srequest, TaxGroupId)).Result
                .Where(t => t.StatusId == (int)RowStatus.Active
                    && (t.FromDate == DateTime.MinValue || t.FromDate.Date <= TaxDate.Date)
                    && (t.ToDate == DateTime.MinValue || t.ToDate.Date >= TaxDate.Date))
                .OrderBy(t => t.DisplayIndex).ToList();
            bool compound = group.TaxTypeId == (int)TaxType.Compound;

            // Flat taxes are per quantity; percent taxes are on the assessable amount (on the running total in a compound group).
            decimal flat = taxes.Where(t => t.TaxRateTypeId == (int)TaxRateType.Flat).Sum(t => t.AmountPercent * ItemQuantity);
            decimal assessable = Amount;
            if (TaxInclusive)
            {
                var percents = taxes.Where(t => t.TaxRateTypeId != (int)TaxRateType.Flat).Select(t => t.AmountPercent / 100m).ToList();
                // Compound rates multiply, e.g. 10% and 5% give 1.1 × 1.05 = 1.155; plain rates
                // add, e.g. 9% and 9% give 1.18.
                decimal factor = compound ? percents.Aggregate(1m, (f, p) => f * (1 + p)) : 1 + percents.Sum();
                // Flat taxes come off first because they do not scale with the base, e.g. amount
                // 124 with flat 6 and two plain 9% taxes gives (124 - 6) / 1.18 = 100.
                assessable = (Amount - flat) / factor;
            }
            // runningBase starts at the assessable amount and grows only in a compound group.
            decimal runningBase = assessable;
            foreach (var tax in taxes)
            {
                // No rounding is applied here, so amounts keep full decimal precision.
                decimal taxAmount = tax.TaxRateTypeId == (int)TaxRateType.Flat
                    ? tax.AmountPercent * ItemQuantity
                    : (compound ? runningBase : assessable) * tax.AmountPercent / 100m;
                long accountId = tax.LedgerId;
                // A branch ledger replaces the tax's own ledger only when a row exists for this
                // tax and BranchId; otherwise LedgerId stays.
                if (tax.IsBranchWiseLedger)
                {
                    var branchLedger = (await GetBranchWiseLedgerAsync(srequest, tax.TaxId, BranchId)).Result;
                    if (branchLedger != null)
                        accountId = branchLedger.LedgerId;
                }
                amountTaxes.Add(new AmountTax
                {
                    AccountId = accountId,
                    TaxCodeId = tax.TaxCodeId,
                    TaxCodeName = tax.TaxCodeName,
                    Rate = tax.AmountPercent,
                    AccountName = tax.LedgerName,
                    TaxAmount = taxAmount,
                    AssessableAmount = compound ? runningBase : assessable,
                    Description = tax.TaxCodeName
                });
                // The base grows only after the tax is recorded, so each tax's base includes the
                // earlier taxes but not its own amount.
                if (compound)
                    runningBase += taxAmount;
            }
            return SelectResponse<List<AmountTax>>.CreateSuccessResponse("", amountTaxes);
        }

        /// <summary>
        /// Finds the group through the item's taxgroupid column. An item with no row, or with a
        /// null tax group, yields a success response with a null result.
        /// </summary>
        public async Task<SelectResponse<TaxGroup>> GetTaxGroupAsync(SelectRequest srequest, InvoiceApplyType applyType, long ItemId, long FromAddressId, long ToAddressId, bool isCform)
        {
            // The item names its tax group.
            var select = new Select("galmeliotransact_items").Columns("taxgroupid").Where(Exp.Eq("itemid", ItemId));
            var dt = await GetDataTableAsync(srequest, select);
            if (dt.Rows.Count == 0 || dt.Rows[0][0] == DBNull.Value)
                return SelectResponse<TaxGroup>.CreateSuccessResponse("", null);
            return await GetTaxGroupAsync(srequest, Convert.ToInt64(dt.Rows[0][0]));
        }

        /// <summary>
        /// Unlike GetTaxAmountAsync, this returns every tax of the group whatever its status or
        /// dates, in the order the list lookup gives.
        /// </summary>
        public async Task<SelectResponse<List<TaxGroupPercent>>> GetTaxPercentagesAsync(SelectRequest srequest, long taxgroupid, long branchid)
        {
            var percents = new List<TaxGroupPercent>();
            foreach (var tax in (await GetTaxesAsync(srequest, taxgroupid)).Result)
            {
                long ledgerId = tax.LedgerId;
                if (tax.IsBranchWiseLedger)
                {
                    var branchLedger = (await GetBranchWiseLedgerAsync(srequest, tax.TaxId, branchid)).Result;
                    if (branchLedger != null)
                        ledgerId = branchLedger.LedgerId;
                }
                percents.Add(new TaxGroupPercent
                {
                    TaxGroupId = tax.TaxGroupId,
                    TaxGroupName = tax.TaxGroupName,
                    TaxCodeId = tax.TaxCodeId,
                    TaxCodeName = tax.TaxCodeName,
                    Percentage = tax.AmountPercent,
                    LedgerId = ledgerId
                });
            }
            return SelectResponse<List<TaxGroupPercent>>.CreateSuccessResponse("", percents);
        }

        public async Task<SelectResponse<List<Tax>>> GetTaxesAsync(SelectRequest request, long TaxGroupId)
        {
            request.Filter(Exp.Eq(Tax.Property.TaxGroupId, TaxGroupId));
            return await GetListAsync<Tax>(request);
        }

        /// <summary>
        /// TaxGroupIds is a comma-separated list, turned into ids by Ids.
        /// </summary>
        public async Task<SelectResponse<List<Tax>>> GetTaxesAsync(SelectRequest request, string TaxGroupIds)
        {
            request.Filter(Exp.In(Tax.Property.TaxGroupId, Ids(TaxGroupIds)));
            return await GetListAsync<Tax>(request);
        }

        /// <summary>
        /// Both conditions must hold, so this finds the code's tax within that one group only.
        /// </summary>
        public async Task<SelectResponse<Tax>> GetTaxAsync(SelectRequest request, long TaxCodeId, long TaxGroupId)
        {
            request.Filter(Exp.Eq(Tax.Property.TaxCodeId, TaxCodeId) & Exp.Eq(Tax.Property.TaxGroupId, TaxGroupId));
            return await GetSingleAsync<Tax>(request);
        }

        public async Task<SelectResponse<TaxGroup>> GetTaxGroupAsync(SelectRequest request, long TaxGroupId)
        {
            request.Filter(Exp.Eq(TaxGroup.Property.TaxGroupId, TaxGroupId));
            return await GetSingleAsync<TaxGroup>(request);
        }

        public async Task<SelectResponse<List<TaxGroup>>> GetTaxGroupsAsync(SelectRequest request, string TaxGroupIds)
        {
            request.Filter(Exp.In(TaxGroup.Property.TaxGroupId, Ids(TaxGroupIds)));
            return await GetListAsync<TaxGroup>(request);
        }

        public async Task<SelectResponse<TaxGroup>> GetTaxGroupByNameAsync(SelectRequest request, string TaxGroupName)
        {
            request.Filter(Exp.EqCaseInSensitive(TaxGroup.Property.TaxGroupName, TaxGroupName));
            return await GetSingleAsync<TaxGroup>(request);
        }

        /// <summary>
        /// Pairs a tax with a branch; GetTaxAmountAsync and GetTaxPercentagesAsync treat a null
        /// result as keeping the tax's default ledger.
        /// </summary>
        public async Task<SelectResponse<BranchWiseLedger>> GetBranchWiseLedgerAsync(SelectRequest request, long TaxId, long BranchId)
        {
            request.Filter(Exp.Eq(BranchWiseLedger.Property.TaxId, TaxId) & Exp.Eq(BranchWiseLedger.Property.BranchId, BranchId));
            return await GetSingleAsync<BranchWiseLedger>(request);
        }
        #endregion

        public async Task<SelectResponse<TaxCode>> GetTaxeCodeByNameAsync(SelectRequest request, string TaxCodeName)
        {
            request.Filter(Exp.EqCaseInSensitive(TaxCode.Property.TaxCodeName, TaxCodeName));
            return await GetSingleAsync<TaxCode>(request);
        }

        public async Task<SelectResponse<List<BranchWiseLedger>>> GetBranchWiseLedgersAsync(SelectRequest request, long TaxId)
        {
            request.Filter(Exp.Eq(BranchWiseLedger.Property.TaxId, TaxId));
            return await GetListAsync<BranchWiseLedger>(request);
        }

        public async Task<SelectResponse<Tax>> GetTaxAsync(SelectRequest request, long TaxId)
        {
            request.Filter(Exp.Eq(Tax.Property.TaxId, TaxId));
            return await GetSingleAsync<Tax>(request);
        }

        public async Task<SelectResponse<Tax>> GetTDSEnableTaxAsync(SelectRequest request, long TaxCodeId)
        {
            request.Filter(Exp.Eq(Tax.Property.TaxCodeId, TaxCodeId) & Exp.Eq(Tax.Property.TDSApplicable, true));
            return await GetSingleAsync<Tax>(request);
        }

        public async Task<SelectResponse<TaxSlab>> GetTaxeSlabByNameAsync(SelectRequest request, string TaxSlabsName)
        {
            request.Filter(Exp.EqCaseInSensitive(TaxSlab.Property.TaxSlabsName, TaxSlabsName));
            return await GetSingleAsync<TaxSlab>(request);
        }

        /// <summary>
        /// Splits on commas, trims entries and drops empty ones, so null or "" gives an empty array
        /// and "1, 2,,3" gives 1, 2, 3; a piece that is not a whole number makes long.Parse throw
        /// FormatException.
        /// </summary>
        private static long[] Ids(string ids) =>
            (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(long.Parse).ToArray();
    }
}

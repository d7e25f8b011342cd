/*
 * Declares the asynchronous contract for tax groups, tax codes, taxes, slabs and branch-wise
 * ledgers, including computing tax amounts. Each read takes a SelectRequest and returns a
 * SelectResponse. The Tax and BranchWiseLedger aliases bind those names to the Infos types, even
 * though the Requests namespace is also imported. Several lookups are overloaded on long versus
 * string ids, or on the number of long ids.
 */
using Unibase.Platform.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform;
using Unibase.Platform.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Taxes.Enums;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Taxes.Requests;
using Tax = Galmelio.Transact.Taxes.Infos.Tax;
using BranchWiseLedger = Galmelio.Transact.Taxes.Infos.BranchWiseLedger;
using System;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Invoices.Infos;

namespace Galmelio.Transact.Taxes.Managers
{
    public interface ITaxManager : IManager
    {
        #region TaxGroup                        
        /// <summary>
        /// This parameterless overload returns a list, while the two GetTaxGroupAsync overloads
        /// below each return a single TaxGroup.
        /// </summary>
        Task<SelectResponse<List<TaxGroup>>> GetTaxGroupAsync(SelectRequest request);

        Task<SelectResponse<List<Option>>> GetTaxCodesAsync(SelectRequest request, string term, string authtoken);

        /// <summary>
        /// Takes an amount, a quantity, inclusive and excise flags, a DateTime and a branch, and
        /// returns the result as a list of AmountTax.
        /// </summary>
        Task<SelectResponse<List<AmountTax>>> GetTaxAmountAsync(SelectRequest srequest, long TaxGroupId, decimal Amount, decimal ItemQuantity, bool TaxInclusive, bool isExcise, DateTime TaxDate, long BranchId);

        /// <summary>
        /// Resolves the group from an apply type, an item, the From and To address ids and the
        /// isCform flag, rather than from a group id.
        /// </summary>
        Task<SelectResponse<TaxGroup>> GetTaxGroupAsync(SelectRequest srequest, InvoiceApplyType applyType, long ItemId, long FromAddressId, long ToAddressId, bool isCform);

        Task<SelectResponse<List<TaxGroupPercent>>> GetTaxPercentagesAsync(SelectRequest srequest, long taxgroupid, long branchid);

        Task<SelectResponse<List<Tax>>> GetTaxesAsync(SelectRequest request, long TaxGroupId);

        /// <summary>
        /// Takes the group ids as one string, unlike the long TaxGroupId overload above.
        /// </summary>
        Task<SelectResponse<List<Tax>>> GetTaxesAsync(SelectRequest request, string TaxGroupIds);

        /// <summary>
        /// Two longs select this TaxCodeId and TaxGroupId form. A single long binds the GetTaxAsync
        /// overload by TaxId below.
        /// </summary>
        Task<SelectResponse<Tax>> GetTaxAsync(SelectRequest request, long TaxCodeId, long TaxGroupId);

        Task<SelectResponse<TaxGroup>> GetTaxGroupAsync(SelectRequest request, long TaxGroupId);

        Task<SelectResponse<List<TaxGroup>>> GetTaxGroupsAsync(SelectRequest request, string TaxGroupIds);

        Task<SelectResponse<TaxGroup>> GetTaxGroupByNameAsync(SelectRequest request, string TaxGroupName);

        Task<SelectResponse<BranchWiseLedger>> GetBranchWiseLedgerAsync(SelectRequest request, long TaxId, long BranchId);
        #endregion

        Task<SelectResponse<TaxCode>> GetTaxeCodeByNameAsync(SelectRequest request, string TaxCodeName);

        Task<SelectResponse<List<BranchWiseLedger>>> GetBranchWiseLedgersAsync(SelectRequest request, long TaxId);

        Task<SelectResponse<Tax>> GetTaxAsync(SelectRequest request, long TaxId);

        Task<SelectResponse<Tax>> GetTDSEnableTaxAsync(SelectRequest request, long TaxCodeId);

        Task<SelectResponse<TaxSlab>> GetTaxeSlabByNameAsync(SelectRequest request, string TaxSlabsName);
    }
}

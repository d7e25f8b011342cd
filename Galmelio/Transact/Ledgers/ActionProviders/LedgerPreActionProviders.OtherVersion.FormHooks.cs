/*
 * Supplies form lifecycle hooks for ledger records. The create hooks pass straight through to the
 * base provider. An update is first checked for its stock locations on three entity types and,
 * once saved, is handed to the voucher manager to post an entry. The delete and fetch hooks only
 * report success with an empty message.
 */
using Galmelio.Transact.Accounting.Execptions;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.CRM.Models;
using System;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.EnumManager;
using Unibase.Platform.BizProcess.Manager;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Objects;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    public partial class LedgerPreActionProviders : BaseFormActionProvider, IFormActionProvider
    {
        public async Task<ActionResponse<FormActionResponse>> BeforeFormCreation(AuthPrincipal principal, FormActionRequest request)
        {
            return await base.BeforeFormCreation(principal, request);
        }

        public async Task<ActionResponse<FormActionResponse>> AfterFormCreate(AuthPrincipal principal, FormActionRequest request)
        {
            return await base.AfterFormCreate(principal, request);
        }

        /// <summary>
        /// Only purchase order, contact and invoice entities are checked. If their source and
        /// destination stock locations are equal, the update is aborted with a LedgerException
        /// rather than a failure response, so the base hook never runs for them.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> BeforeFormUpdate(AuthPrincipal principal, FormActionRequest request)
        {
            if (request.FormData.EntityType == (int)EnumLedgerEntityType.PurchaseOrder
                || request.FormData.EntityType == (int)EnumLedgerEntityType.Contacts
                || request.FormData.EntityType == (int)EnumLedgerEntityType.Invoice)
            {
                if (request.FormData.FromStockLocationId == request.FormData.ToStockLocationId)
                {
                    throw new LedgerException("You can't seelct same source and distination warehouse");
                }
            }
            return await base.BeforeFormUpdate(principal, request);
        }

        public async Task<ActionResponse<FormActionResponse>> AfterFormUpdate(AuthPrincipal principal, FormActionRequest request)
        {
            // The voucher manager is resolved from the class factory on each call. Its PostEntry
            // result, keyed by record id and entity type, becomes this hook's response, and the
            // base AfterFormUpdate is not called.
            IVoucherManager manager = MFClassFactory.Instance.GetClassInstance<IVoucherManager>();
            return await manager.PostEntry(principal, request.FormData.RecordId, request.FormData.EntityType);
        }

        /// <summary>
        /// No base call is made here or in the hooks below. Each one completes synchronously with a
        /// success response.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> BeforeFormDelete(AuthPrincipal principal, FormActionRequest request)
        {
            return GetResponse(ResponseStatus.Success, "");
        }

        public async Task<ActionResponse<FormActionResponse>> AfterFormDelete(AuthPrincipal principal, FormActionRequest request)
        {
            return GetResponse(ResponseStatus.Success, "");
        }

        public async Task<ActionResponse<FormActionResponse>> BeforeFormFetch(AuthPrincipal principal, FormActionRequest request)
        {
            return GetResponse(ResponseStatus.Success, "");
        }

        public async Task<ActionResponse<FormActionResponse>> AfterFormFetch(AuthPrincipal principal, FormActionRequest request)
        {
            return GetResponse(ResponseStatus.Success, "");
        }

        public async Task<ActionResponse<FormActionResponse>> BeforeFormFetchForUpdate(AuthPrincipal principal, FormActionRequest request)
        {
            return GetResponse(ResponseStatus.Success, "");
        }
    }
}

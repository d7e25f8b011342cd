using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Managers
{
    /// <summary>
    /// What the auto invoice (DcManager.InvoiceAndGrn.cs) reads and calls: the challan-type flows of an app, the
    /// challans of some types in a date range, and the invoice of one challan.
    /// </summary>
    internal partial class DcManager
    {
        /// <summary>The flows of the given action within the installed app.</summary>
        public async Task<SelectResponse<List<DcTypeFlow>>> GetDcTypeFlowListAsync(SelectRequest request, DCFlowAction flowAction, long InstalledAppId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(DcTypeFlow.Property.FlowActionId.ToString(), (int)flowAction);
            exp &= Exp.Eq(DcTypeFlow.Property.InstalledAppId.ToString(), InstalledAppId);
            request.Filter(exp);
            return await GetListAsync<DcTypeFlow>(request);
        }

        /// <summary>The challans of the given types dated from FromDate to ToDate.</summary>
        public async Task<SelectResponse<List<Dc>>> GetDCInfosByDcTypeAsync(SelectRequest request, DateTime FromDate, DateTime ToDate, List<long> DcTypeIds)
        {
            if (DcTypeIds == null || DcTypeIds.Count == 0)
                return SelectResponse<List<Dc>>.CreateSuccessResponse("Success", new List<Dc>());
            Exp exp = request.Filter();
            exp &= Exp.In(Dc.Property.DcTypeId.ToString(), DcTypeIds.Cast<object>().ToArray());
            exp &= Exp.Ge(Dc.Property.DcDate.ToString(), FromDate);
            exp &= Exp.Le(Dc.Property.DcDate.ToString(), ToDate);
            request.Filter(exp);
            return await GetListAsync<Dc>(request);
        }

        /// <summary>
        /// Invoices a challan through the invoice manager: the sales invoice of the challan's order,
        /// then the invoice is linked to the challan.
        /// </summary>
        public async Task<ActionResponse<Dc>> SaveInvoiceAsync(ActionRequest request, Dc DcInfo)
        {
            IInvoiceManager invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            var invoice = await invoiceManager.CreateInvoiceFromOrderAsync(request, new Galmelio.Transact.Invoices.Requests.Invoice { OrderId = DcInfo.OrderId });
            if (invoice == null || invoice.Result == null)
                return ActionResponse<Dc>.CreateErrorResponse("1", invoice == null ? "Invoice not created" : invoice.Message);
            // InvoiceManager's UpdateConnectedDcAsync takes the challan first, then the invoice.
            await invoiceManager.UpdateConnectedDcAsync(request, DcInfo.DcId, invoice.Result.InvoiceId);
            DcInfo.InvoiceId = invoice.Result.InvoiceId;
            return ActionResponse<Dc>.CreateSuccessResponse("Invoice Created", DcInfo);
        }
    }
}

/*
 * Provides the payslip print action for a single record. It resolves the payroll manager, asks it
 * for the payslip HTML of the record named by the request's PkId, and returns a successful
 * response unchanged.
 */
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Enums;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Providers;
using Unibase.Platform.Templates.Requests;

namespace Galmelio.HRMS.Payroll.PrintProviders
{
    internal class PaySlipPrintProvider : BaseManager, IPrintProvider
    {
        public string ProviderName => "PaySlipPrintProvider";

        public UniqueKey UniqueKey => Hrms.Actions.PaySlipPrint;

        public async Task<SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>> GetHtmlAsync(SelectRequest sRequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
        {
            // Resolved on each call from DependencyConfig, so it relies on the IPayRollManager
            // registration in PayrollDependencyProvider.
            var payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            var PrintInfo = await payrollManager.GetPaySlipHtmlAsync(sRequest, obj.PkId);
            if (PrintInfo.Status == ResponseStatus.Success)
            {
                return PrintInfo;
            }
            // Any status other than Success becomes an error response with code 417 that carries
            // the manager's message.
            return SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>.CreateErrorResponse("417", PrintInfo.Message.ToString());
        }

        public PrintProviderType ProviderType => PrintProviderType.Record;
    }
}

/*
 * Declares asynchronous lookups of payment terms and their items, plus deletion of a single item
 * by id.
 */
namespace Galmelio.Transact.Accounting.Managers
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Infos;
    using Unibase.Platform;
    using Unibase.Platform.Data;
    using Unibase.Data;
    using Unibase.Platform.Managers;
    using Unibase.Core.Helpers.AutoComplete;

    public interface IPaymentTermManager : IManager
    {

        Task<ActionResponse> DeletePaymentTermItemAsync(ActionRequest request, long Id);

        /// <summary>
        /// This overload takes OrganizationId and LobId, while the one below takes a single
        /// paymenttermid.
        /// </summary>
        Task<SelectResponse<PaymentTerm>> GetPaymentTermAsync(SelectRequest srequest, long OrganizationId, long LobId);
        Task<SelectResponse<PaymentTerm>> GetPaymentTermAsync(SelectRequest srequest, long paymenttermid);

        Task<SelectResponse<PaymentTerm>> GetPaymentTermByNameAsync(SelectRequest srequest, string name);

        Task<SelectResponse<List<PaymentTermItem>>> GetPaymentTermItemsAsync(SelectRequest srequest, long PaymentTermId);

        /// <summary>
        /// Looks up one item by its term id and a day count.
        /// </summary>
        Task<SelectResponse<PaymentTermItem>> GetPaymentTermItemAsync(SelectRequest srequest, long PaymentTermId, int Days);

        /// <summary>
        /// Has the same parameter list as the two-long GetPaymentTermAsync, under another name.
        /// </summary>
        Task<SelectResponse<PaymentTerm>> GetPaymentTermByOrgAsync(SelectRequest srequest, long OrganizationId, long LobId);

        Task<SelectResponse<PaymentTerm>> GetDefaultPaymentTermAsync(SelectRequest srequest);
    }
}

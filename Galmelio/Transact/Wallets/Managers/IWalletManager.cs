/*
 * Declares the asynchronous operations for saving, reading and updating wallets, wallet payouts
 * and payout requests. Writes take an ActionRequest plus request models from the Requests
 * namespace and return ActionResponse results. Reads take a SelectRequest and return
 * SelectResponse results, wrapping a list where several wallets can match. The interface declares
 * no shared state and no required order of calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.Transact.Wallets.Infos;

namespace Galmelio.Transact.Wallets.Managers
{
    public interface IWalletManager : IManager
    {
        Task<ActionResponse<Wallet>> SaveWalletAsync(ActionRequest request, Requests.Wallet obj,bool isHidden);
        /// <summary>
        /// This overload finds one wallet by reference guid and contact, while the next one finds
        /// it by numeric id.
        /// </summary>
        Task<SelectResponse<Wallet>> GetWalletAsync(SelectRequest Req, string RefGuid, long ContactId);
        Task<SelectResponse<Wallet>> GetWalletAsync(SelectRequest Req, long Id);
        Task<SelectResponse<Wallet>> GetWalletByRefidAsync(SelectRequest Req, long Id);
        Task<SelectResponse<List<Wallet>>> GetWalletsAsync(SelectRequest Req, string RefGuid);
        Task<SelectResponse<Wallet>> GetWalletbyrefguidAsync(SelectRequest Req, String Guid);
        Task<ActionResponse<WalletPayout>> DeleteWalletPayOutsByOfferAsync(ActionRequest request, long OfferId, long ContactId);
        Task<ActionResponse<WalletPayout>> SavePayoutAsync(ActionRequest request, Requests.WalletPayout obj);
        /// <summary>
        /// Takes one wallet request together with a list of payout requests, but returns a single
        /// payout response.
        /// </summary>
        Task<ActionResponse<WalletPayout>> SaveWalletPayoutsAsync(ActionRequest request, Requests.Wallet obj, List<Requests.WalletPayout> obj1);
        Task<ActionResponse<WalletPayoutRequest>> SaveWalletPayoutRequestAsync(ActionRequest request, Requests.WalletPayoutRequest obj);
        Task<SelectResponse<WalletPayoutRequest>> GetPayoutRequestAsync(SelectRequest Req, DateTime PayoutRequestDate, long ContactId, int RequestType);
        Task<SelectResponse<Wallet>> GetCouponWalletByContactIdAsync(SelectRequest Req, long ContactId);
        Task<ActionResponse<Wallet>> UpdateWalletStatusAsync(ActionRequest request, long WalletId , int StatusId);
        Task<SelectResponse<List<Wallet>>> GetWalletsByRefguidAndContactIdAsync(SelectRequest Req, String RefGuid, long contactid);
        /// <summary>
        /// Unlike the other writes, this returns an untyped ActionResponse, so callers get no saved
        /// entity back.
        /// </summary>
        Task<ActionResponse> UpdatePayoutRequestFromSPRAsync(ActionRequest request, string SubmissionNo, string PaymentType, string VoucherNo, string refno);
    }
}

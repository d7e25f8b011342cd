/*
 * Declares the async contract of a scheme manager, split across partial files, for coupon
 * generation batches and per-contact loyalty points. Reads take a SelectRequest and return a
 * SelectResponse, while writes take an ActionRequest and return an ActionResponse that is typed
 * where a saved record comes back. The Coupon and LoyaltyAudits aliases bind those names to the
 * Paybacks info types.
 */
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

using Newtonsoft.Json;
using Galmelio.Paybacks.Infos;
using Galmelio.Paybacks.Requests;
using Coupon = Galmelio.Paybacks.Infos.Coupon;
using LoyaltyAudits = Galmelio.Paybacks.Infos.LoyaltyAudits;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using System;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Galmelio.Paybacks.Managers
{
    public partial interface ISchemeManager : IManager
    {
        #region Coupon Generations

        Task<SelectResponse<CouponGeneration>> GetCouponGenerationAsync(SelectRequest request, long CouponGenerationId);
        Task<SelectResponse<CouponGeneration>> GetCouponGenerationbyVersionguidAsync(SelectRequest request, string VersionGuid);
        /// <summary>
        /// Takes the offers, the stock serial numbers and a generation date together, and the
        /// response carries no typed payload.
        /// </summary>
        Task<ActionResponse> GenerateCouponsAsync(ActionRequest request, List<CouponOffer> offers, List<Stock> SerialNos, DateTime GenerationDate);
        Task<SelectResponse<Coupon>> GetCouponAsync(SelectRequest request, string CouponNo);
        /// <summary>
        /// The one generation batch the filter keeps, and every coupon (all columns) of a batch.
        /// </summary>
        Task<SelectResponse<CouponGeneration>> GetCouponGenSingleAsync(SelectRequest request, Unibase.Data.Expressions.Exp filter);
        Task<SelectResponse<List<Coupon>>> GetCouponAllGenIdAsync(SelectRequest request, Unibase.Data.Expressions.Exp filter);

        #endregion

        #region Loyalty Points
        Task<SelectResponse<LoyaltyPoints>> GetLoyaltyPointsAsync(SelectRequest srequest, long ContactId);
        /// <summary>
        /// Save and Update both return the resulting LoyaltyPoints record, but only Update also
        /// takes a transaction type id.
        /// </summary>
        Task<ActionResponse<LoyaltyPoints>> SaveLoyaltyPointsAsync(ActionRequest arequest, long ContactId, decimal Points);
        Task<ActionResponse<LoyaltyPoints>> UpdateLoyaltyPointsAsync(ActionRequest arequest, long ContactId, decimal Points, int TransactionTypeId);
        Task<ActionResponse> SaveLoyaltyWalletTransactionsAsync(ActionRequest request, LoyaltyWalletTransactions loyaltyWalletreq);

        /// <summary>
        /// Both audit lookups take the same contact and stock ids and return the same type.
        /// </summary>
        Task<SelectResponse<LoyaltyAudits>> GetLoyaltyAuditAsync(SelectRequest srequest,long ContactId,long StockId);
        Task<SelectResponse<LoyaltyAudits>> GetLoyaltyAuditByContactIdAndStockIdAsync(SelectRequest srequest,long ContactId,long StockId);

        #endregion

    }
}

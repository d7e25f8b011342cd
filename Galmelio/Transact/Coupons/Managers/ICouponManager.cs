using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Managers;
using Unibase.Data;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Coupons.Managers
{
    /// <summary>
    /// Defines the coupon manager related operations.
    /// </summary>
    public interface ICouponManager : IManager
    {


        /// <summary>
        /// Get Discount settings for web.
        /// </summary>
        /// <param name="request">A request parameters to select the records.</param>  
        /// <param name="BranchId">Defines One Galmelio branch in a class.</param> 
        /// <param name="SettingName">Defines discount setting name.</param>
        /// <param name="CouponTypeId">Defines coupon type used to distinguish discounts and coupons.</param>
        /// <returns>Returns discount's settings list.</returns>
        Task<SelectResponse<Json>> GetCouponSettingAsync(SelectRequest request, long BranchId, long LobId, string SettingName, int CouponTypeId);

        /// <summary>
        /// Delete a Coupon
        /// </summary>
        /// <param name="request">A request parameters to get the settings value.</param>        
        /// <param name="Id">Id of the coupon.</param>
        /// <returns>Deleted Coupon status.</returns>
        Task<ActionResponse> DeleteCouponAsync(ActionRequest request, long Id);

        /// <summary>
        /// Get Coupons and adjusted redeemed coupons
        /// </summary>
        /// <param name="request">A request parameters to get Purchase settings value</param>
        /// <param name="CouponId">a record id of coupon</param>
        /// <returns>Coupons and their Redeemed amounts</returns>
        Task<SelectResponse<Json>> GetAdjustedRedeemedCouponsAsync(SelectRequest request, long CouponId);

        /// <summary>
        /// gets coupon details from database based on coupon id
        /// </summary>
        /// <param name="request">request json with query to filter records</param>
        /// <param name="CouponId">coupon id to gets coupon's details</param>
        /// <returns>returns coupon infos model</returns>
        Task<SelectResponse<Json>> GetCouponAsync(SelectRequest request, long CouponId);

    }
}

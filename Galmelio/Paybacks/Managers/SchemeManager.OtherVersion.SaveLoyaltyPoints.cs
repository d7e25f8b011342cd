/*
 * Returns a contact's loyalty points record, creating it first if none exists. An existing record
 * is returned unchanged, so the requested points only apply when a new row is inserted; the row is
 * then read back and returned.
 */
using Galmelio.Paybacks.Infos;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Extensions;
using Unibase.Platform.Managers;

namespace Galmelio.Paybacks.Managers
{
    internal partial class SchemeManager : BaseManager, ISchemeManager
    {
        public async Task<ActionResponse<LoyaltyPoints>> SaveLoyaltyPointsAsync(ActionRequest arequest, long ContactId, decimal Points)
        {
            var request = SelectRequest.FromRequest(arequest);
            // Looking the record up first is what decides between returning it and inserting a new
            // one.
            var req = await GetLoyaltyPointsAsync(request, ContactId);
            var Rp = req.Result;
            if (Rp == null)
            {
                EntityOptions options = new EntityOptions
                {
                    Id = 0,
                    IsIdentity = true,
                    IsNewEntity = true,
                    TableName = "GalmelioPaybacks_LoyaltyPoints",
                    PkColumn = "loyaltypointid",
                    IsExcludeFromAudit = false
                };
                // Column names map to values, and the "__Id" and "__IsNewEntity" keys carry the
                // options' id 0 and new-entity flag alongside the columns.
                dynamic entity = new Dictionary<string, object>();
                entity.Add("loyaltypointid", 0);
                entity.Add("contactid", ContactId);
                entity.Add("billingdate", DateTime.UtcNow);
                entity.Add("year", DateTime.UtcNow.Year);
                entity.Add("points", Points);
                entity.Add("__Id", options.Id);
                entity.Add("__IsNewEntity", options.IsNewEntity);
                entity.Add("statusid", 0);
                await _repository.SaveAsync(arequest, options, entity);
                // The row is read back so the response carries the stored record, with the
                // identity-assigned key rather than the 0 that was sent.
                req = await GetLoyaltyPointsAsync(request, ContactId);
                Rp = req.Result;
            }
            // Success is reported both when the record already existed and when it was just
            // created.
            return ActionResponse<LoyaltyPoints>.CreateSuccessResponse("Loyalty Points Saved Successfully", Rp);
        }
    }
}

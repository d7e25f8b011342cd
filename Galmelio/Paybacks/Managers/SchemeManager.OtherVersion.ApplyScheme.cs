/*
 * Applies a coupon scheme template to a set of coupon tag entries, and fetches scheme details for
 * a single coupon reference. Both methods read the end user id and access id of the current call.
 * They pass these to the coupon-redeemable repository inside the request object. ApplyScheme sends
 * one Update for the whole list, not one per entry.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Paybacks.Infos;
using Galmelio.Transact.Wallets.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Unibase.Core.Managers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Sql.Functions;
using Unibase.Helpers;
using Unibase.Helpers.JsonHelper;
using Unibase.Platform.Core.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Managers.Helpers;
using Unibase.Platform.Objects;
using Unibase.Platform.Repositories;
using Newtonsoft.Json;
using Unibase.Data.Helpers;

namespace Galmelio.Paybacks.Managers
{
    internal partial class SchemeManager : BaseManager, ISchemeManager
    {
        /// <summary>
        /// The end user id must parse as a long, or long.Parse throws before any repository work is
        /// done.
        /// </summary>
        public async Task<ActionResponse> ApplyScheme(List<CouponUI> info, long templateId)
        {
            long endUserId = long.Parse(this.GetEndUserId());
            string accessId = this.GetAccessId();
            var itemRepo = this.GetRepository<ICouponRedeemableRepository>();
            if (itemRepo != null)
            {
                // Only the first entry's time window, valid days and all-days flag are logged,
                // even when several entries are sent.
                var et = info.FirstOrDefault();

                if (et != null)
                {
                    var additionalinfo = new
                    {
                        Ismultiple = info.Count > 1,
                        fromTime = et.fromTime,
                        toTime = et.toTime,
                        validDays = et.validDays,
                        checkAllDays = et.checkAllDays
                    };

                    var _action = "Created"; var _comments = "";

                    // With three entries, the action becomes "Created Multiple" and Ismultiple is
                    // true.
                    if (info.Count > 1)
                    {
                        _action = "Created Multiple";
                        _comments = "Contains: " + info.Count + " Tags";
                    }

                    // Each entry's CouponRefTagInfo.TagId is joined into one delimited value, so
                    // all tags get the new template in a single update.
                    var itemResponse = await itemRepo.Update(new UpdateRequest(endUserId, accessId) { ActionId = (int)ActionType.ApplyScheme, Comments = JsonConvert.SerializeObject(additionalinfo), Action = _action, }, new CouponRedeemableInfo() { NewTemplateId = templateId, CouponRefTagIds = info.GetPropertyDelimitedValues("CouponRefTagInfo", "TagId") });
                    return itemResponse;
                }
            }
            // An empty list also ends up here, because et is null and no update is sent.
            return new ActionResponse("Repository not found");
        }



        public async Task<ActionResponse> FetchSchemeDetailsScheme(long CouponRefId)
        {
            // An id of zero or below is rejected before the user id is parsed or the repository is
            // called.
            if (CouponRefId < 1)
            {
                return new ActionResponse(Resources.Web.INVALIDDATA);
            }
            else
            {

                long endUserId = long.Parse(GetEndUserId());
                string accessId = GetAccessId();

                var _repository = this.GetRepository<ICouponRedeemableRepository>();
                var itemResponse = await _repository.Select(new SelectRequest(endUserId, accessId), CouponRefId);

                return itemResponse;
            }

        }

    }
}

/*
 * Checks scanned coupons before loyalty points are granted, creates a contact's loyalty wallet row
 * when none exists, records wallet transactions and loyalty audits, refreshes coupon data through
 * a stored procedure, and re-saves the draft coupons of a coupon generation. Every insert follows
 * one pattern: EntityOptions name the table and key, a column dictionary carries "__Id" 0 and
 * "__IsNewEntity" true, and request.DisableEventLog is set true around _repository.SaveAsync and
 * set false afterwards. The audit lookups add equality conditions to the filter already on the
 * SelectRequest and fetch a single row. SaveLoyaltyAuditAsync runs the tag-and-serial lookup
 * before inserting and stops if a row is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Unibase.Platform;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

using MSFUNDSInfo = Galmelio.Paybacks.Infos;
using MSFUNDSInfos = Galmelio.Paybacks.Infos;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.Paybacks.Requests;
using System.Data.Common;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;
using MSFUNDSRequest = Galmelio.Paybacks.Requests;
using Unibase.Platform.Reminders.Managers;
using Unibase.Dependency;
using Newtonsoft.Json.Linq;
using Galmelio.CRM.Contacts.Enums;
using MSFUNDSRequests = Galmelio.Paybacks.Requests;
using Galmelio.Paybacks.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Infos;
using System.Runtime.CompilerServices;

namespace Galmelio.Paybacks.Managers
{
    internal partial class SchemeManager : BaseManager, ISchemeManager
    {

        /// <summary>
        /// Runs its checks in a fixed order and returns the first failure: any coupon past its
        /// validity date, then any coupon already loyalty-scanned, then any coupon at stage id 0 or
        /// "In-Active", then an empty list, then any stage other than "UnRedeemed" or "Redeemed".
        /// An empty list passes the first three checks and reaches the empty check. One "Redeemed"
        /// coupon that is not scanned and has a future validity date returns success. An
        /// "In-Active" coupon returns "SerialNo Not Delivered" and not "Invalid/duplicate", because
        /// the draft check comes first.
        /// </summary>
        private ActionResponse _validateloyaltycoupon1(List<MSFUNDSInfos.Coupon> actcpninfo)
        {
            // Only the date parts are compared against today's UTC date, so a coupon still passes
            // on its validity date itself.
            var validdatecpn = actcpninfo.Where(x => x.ValidityDate.Date < DateTime.UtcNow.Date).FirstOrDefault();
            if (validdatecpn != null) {
                return ActionResponse.CreateErrorResponse("417", "Coupon Expired");
            
            }
            // This list is built here but is only checked at the end, after the other checks.
            var invalidcpn = actcpninfo.Where(x => x.StageName != "UnRedeemed" && x.StageName != "Redeemed").ToList();
            if (actcpninfo.Count != 0)
            {
                // If any coupon is scanned, the message quotes Ref1 of the first coupon in the
                // list, which need not be the scanned one.
                if (actcpninfo.Where(x=>x.LoyaltyScanned).Count()>0)
                {
                    return ActionResponse.CreateErrorResponse("417", "Loyalty Points already redeemed for this Serial No: "+ actcpninfo[0].Ref1);
                }
            }
            // A stage id of 0 or the "In-Active" stage name both count as not yet delivered.
            var draftcpn = actcpninfo.Where(x => x.StageId==0 ||x.StageName=="In-Active").ToList();
            if (draftcpn != null)
            {
                if (draftcpn.Count > 0)
                    return ActionResponse.CreateErrorResponse("417", "SerialNo Not Delivered");
            }
            if (actcpninfo.Count == 0) return ActionResponse.CreateErrorResponse("417", "Invalid/duplicate Serial No");
            if (invalidcpn.Count>0)
            {
                return ActionResponse.CreateErrorResponse("417", "Invalid/duplicate Serial No");
            }
            
            return ActionResponse.CreateSuccessResponse("success");
        }
        /// <summary>
        /// Looks up the contact's wallet row and inserts one with zero points and statusid 1 if
        /// none is found. It returns ContactId when a wallet already exists or the insert succeeds,
        /// and 0 when the insert fails. The value returned is the contact id, not a loyaltypointid.
        /// </summary>
        private async Task<long> GetOrCraeteLoyalyWalletAsync(ActionRequest request, long ContactId)
        {
            // Wallet rows are excluded from the audit trail, unlike the transaction and audit rows
            // saved below.
            EntityOptions options = new EntityOptions()
            {
                Id = 0,
                IsIdentity = true,
                IsNewEntity = true,
                TableName = "galmeliopaybacks_loyaltypoints",
                PkColumn = "loyaltypointid ",
                IsExcludeFromAudit = true
            };

            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            var loyaltypointswallet = await GetLoyaltyPointsAsync(selectRequest,ContactId);
            if (loyaltypointswallet.Result is null)
            {
                Dictionary<string, object> _loyaltyPoints = new Dictionary<string, object>
            {
                { "__Id", 0 },
                { "__IsNewEntity", true },
                { "contactid", ContactId },
                { "points", 0m },
                { "statusid", 1 },
            };
                request.DisableEventLog = true;
                ActionResponse response = await _repository.SaveAsync(request, options, _loyaltyPoints);
                request.DisableEventLog = false;
                // A CompareTo result other than zero means the save did not end with Success.
                if (response.Status.CompareTo(ResponseStatus.Success) != 0)
                {
                    return 0;
                }
            }
            return ContactId;

        }

        /// <summary>
        /// Maps each field of the request object onto a column of the wallet transactions table,
        /// with statusid fixed at 1, and inserts one new row. The caller supplies loyaltypointid
        /// and transactiontypeid. On failure the repository's message is replaced by a fixed error
        /// text.
        /// </summary>
        public async Task<ActionResponse> SaveLoyaltyWalletTransactionsAsync(ActionRequest request, LoyaltyWalletTransactions loyaltyWalletreq)
        {
            EntityOptions options = new EntityOptions()
            {
                Id = 0,
                IsIdentity = true,
                IsNewEntity = true,
                TableName = "galmeliopaybacks_loyaltywallettransactions",
                PkColumn = "loyaltytransactionid",
                IsExcludeFromAudit = false
            };
            Dictionary<string, object> loyaltywallettransactions = new Dictionary<string, object>();
            loyaltywallettransactions.Add("contactid",loyaltyWalletreq.ContactId);
            loyaltywallettransactions.Add("loyaltypointid", loyaltyWalletreq.LoyaltyPointId);
            loyaltywallettransactions.Add("__Id", 0);
            loyaltywallettransactions.Add("__IsNewEntity", true);
            loyaltywallettransactions.Add("points", loyaltyWalletreq.Points);
            loyaltywallettransactions.Add("couponno", loyaltyWalletreq.CouponNo);
            loyaltywallettransactions.Add("couponid", loyaltyWalletreq.CouponId);
            loyaltywallettransactions.Add("stockid", loyaltyWalletreq.StockId);
            loyaltywallettransactions.Add("serialno", loyaltyWalletreq.SerialNo);
            loyaltywallettransactions.Add("statusid", 1);
            loyaltywallettransactions.Add("transactiontypeid", loyaltyWalletreq.TransactiontypeId);
            loyaltywallettransactions.Add("itemid", loyaltyWalletreq.ItemId);
            loyaltywallettransactions.Add("itemname", loyaltyWalletreq.ItemName);
            loyaltywallettransactions.Add("orderid", loyaltyWalletreq.OrderId);
            // The event log is turned off only for this save. IsExcludeFromAudit is false, so the
            // row is still audited.
            request.DisableEventLog = true;
            ActionResponse response = await _repository.SaveAsync(request, options, loyaltywallettransactions);
            request.DisableEventLog = false;
            if (response.Status == ResponseStatus.Success)
            {
                return ActionResponse.CreateSuccessResponse("success");
            }
            else
            {
                return ActionResponse.CreateErrorResponse("417", "Transaction Log saved failed");
            }
        }

        /// <summary>
        /// Rejects a second audit for the same contact tag and serial number. It then gathers
        /// display data: the creator's name comes from the contact of the calling user's UserId,
        /// the vehicle segment from the first tag item linked to ItemId, and "bascin" from the CIN
        /// of the customer contact. Together with the request's own fields, these form the inserted
        /// row.
        /// </summary>
        private async Task<ActionResponse> SaveLoyaltyAuditAsync(ActionRequest request, LoyaltyAudits loyaltyAudits)
        {
            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            // Serial number is a string, so this call uses the overload that filters on Serialno,
            // not the one that filters on StockId.
            var auditinfo = await GetLoyaltyAuditAsync(selectRequest, loyaltyAudits.ContactTagId, loyaltyAudits.SerialNo);
            if (auditinfo.Result is not null)
            {
                return ActionResponse.CreateErrorResponse("417", "Loyalty already Exist");
            }

            EntityOptions options = new EntityOptions()
            {
                Id = 0,
                IsIdentity = true,
                IsNewEntity = true,
                TableName = "galmeliopaybacks_loyaltyaudits",
                PkColumn = "loyaltyauditid ",
                IsExcludeFromAudit = false
            };

            ITagManager _tagManager = DependencyConfig.Resolve<ITagManager>();
            IContactManager _contactManager = DependencyConfig.Resolve<IContactManager>();
            // The creator is looked up as a contact by the identity's UserId, so the user id must
            // also be a contact id.
            long userid = request.Identity.UserId;
            var contactinfo = await _contactManager.GetContactAsync(selectRequest, userid);
            var custcontactinfo = await _contactManager.GetContactAsync(selectRequest, loyaltyAudits.ContactId);
            var vehiclesegmentinfo = await _tagManager.GetTagItemsByRefIdAsync(selectRequest, loyaltyAudits.ItemId);
            var createdbyname = contactinfo.Result.ContactName;
            // Only the first tag item returned for the item is used as the segment.
            var vehiclesegment = vehiclesegmentinfo.Result.FirstOrDefault().TagName;
            Dictionary<string, object> _loyaltyAudits = new Dictionary<string, object>
            {
                { "__Id", 0 },
                { "__IsNewEntity", true },
                { "contactid", loyaltyAudits.ContactId },
                { "contactname", loyaltyAudits.ContactName },
                { "stockid", loyaltyAudits.StockId },
                { "serialno", loyaltyAudits.SerialNo },
                { "statusid", 1 },
                { "itemid", loyaltyAudits.ItemId },
                { "itemname", loyaltyAudits.ItemName },
                { "contacttag",loyaltyAudits.ContactTag},
                { "contacttagid",loyaltyAudits.ContactTagId},
                { "cityname",loyaltyAudits.CityName},
                { "statename",loyaltyAudits.StateName},
                { "vehiclesegment", vehiclesegment },
                { "createdbyname", createdbyname },
                { "bascin",custcontactinfo.Result.CIN },
                { "sku", loyaltyAudits.SKU },
                { "sapcin",loyaltyAudits.SAPCIN },

            };
            request.DisableEventLog = true;
            ActionResponse response = await _repository.SaveAsync(request, options, _loyaltyAudits);
            request.DisableEventLog = false;
            if (response.Status == ResponseStatus.Success)
            {
                // On success the repository's own message is passed back to the caller.
                return ActionResponse.CreateSuccessResponse(response.Message);
            }
            else
            {
                // The failure text joins the repository message with the serial, tag and contact
                // name so the failing row can be identified.
                return ActionResponse.CreateErrorResponse("417", response.Message+"-loyalty audits saved failed for Serialno: "+loyaltyAudits.SerialNo+", Tag: "+ loyaltyAudits.ContactTag + ", ContactName: "+loyaltyAudits.ContactName);
            }

        }

        /// <summary>
        /// Adds ContactTagId and StockId conditions with AND to any filter the caller already set,
        /// stores the combined filter back on srequest, and returns a single matching audit.
        /// </summary>
        public async Task<SelectResponse<MSFUNDSInfos.LoyaltyAudits>> GetLoyaltyAuditAsync(SelectRequest srequest, long ContactTagId, long StockId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(MSFUNDSInfos.LoyaltyAudits.Property.ContactTagId.ToString(), ContactTagId);
            exp &= Exp.Eq(MSFUNDSInfos.LoyaltyAudits.Property.StockId.ToString(), StockId);
            srequest.Filter(exp);
            return await base.GetSingleAsync<MSFUNDSInfos.LoyaltyAudits>(srequest);
        }
        /// <summary>
        /// Same as the StockId overload, except the second condition matches the audit's Serialno
        /// column.
        /// </summary>
        public async Task<SelectResponse<MSFUNDSInfos.LoyaltyAudits>> GetLoyaltyAuditAsync(SelectRequest srequest, long ContactTagId, string Serialno)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(MSFUNDSInfos.LoyaltyAudits.Property.ContactTagId.ToString(), ContactTagId);
            exp &= Exp.Eq(MSFUNDSInfos.LoyaltyAudits.Property.Serialno.ToString(), Serialno);
            srequest.Filter(exp);
            return await base.GetSingleAsync<MSFUNDSInfos.LoyaltyAudits>(srequest);
        }
        /// <summary>
        /// Matches on ContactId instead of ContactTagId, together with StockId, and keeps any
        /// existing filter on the request.
        /// </summary>
        public async Task<SelectResponse<MSFUNDSInfos.LoyaltyAudits>> GetLoyaltyAuditByContactIdAndStockIdAsync(SelectRequest srequest, long ContactId, long StockId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(MSFUNDSInfos.LoyaltyAudits.Property.ContactId.ToString(), ContactId);
            exp &= Exp.Eq(MSFUNDSInfos.LoyaltyAudits.Property.StockId.ToString(), StockId);
            srequest.Filter(exp);
            return await base.GetSingleAsync<MSFUNDSInfos.LoyaltyAudits>(srequest);
        }

        [ActionMethod(
            AppName = "paybacks",
            PackageName = "galmelio",
            ModuleName = "coupons",
            MethodName = "refreshcoupondata",
            UniqueName = "galmelio_paybacks_RefreshCouponData",
            ApiName = "RefreshCouponData",
            Description = "to refresh coupon data")]
        public async Task<ActionResponse> RefreshCouponDataAsync(ActionRequest request)
        {
            // The queued work gets a fresh request that carries only the caller's Identity, so no
            // data or parameters from the incoming request reach the procedure.
            var newactionRequest = new ActionRequest()
            {
                Identity = request.Identity,

            };
            IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();
            await _reminderManager.RunUnibaseTaskAsync(newactionRequest,"Delivered Serial Nos", () => RefreshCouponData_SPAsync(newactionRequest), true, 0);
            // The result of RunUnibaseTaskAsync is not inspected, so this success message does not
            // report whether the procedure succeeded.
            return ActionResponse.CreateSuccessResponse("Executed Procedure.");
        }

        /// <summary>
        /// Runs sp_refreshcoupondata with one parameter named "defaultparam" and returns the
        /// repository's response unchanged.
        /// </summary>
        public async Task<ActionResponse> RefreshCouponData_SPAsync(ActionRequest request)
        {
            List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
            string procedure = "sp_refreshcoupondata";
            parameters.Add(new Unibase.Data.Parameter("defaultparam", ""));
            var result = await _repository.ExecuteProcedureAsync(request, procedure, parameters);
            return result;
        }

        /// <summary>
        /// Applies the same checks, in the same order and with the same messages, as
        /// _validateloyaltycoupon1. Any change to the rules has to be made in both methods.
        /// </summary>
        public async Task<ActionResponse> _validateloyaltycouponAsync(List<MSFUNDSInfos.Coupon> actcpninfo)
        {
            
            var validdatecpn = actcpninfo.Where(x => x.ValidityDate.Date < DateTime.UtcNow.Date).FirstOrDefault();
            // Task.Delay(0) returns an already completed task, so the method carries on
            // synchronously.
            await Task.Delay(0);

            if (validdatecpn != null)
            {
                return ActionResponse.CreateErrorResponse("417", "Coupon Expired");

            }
            var invalidcpn = actcpninfo.Where(x => x.StageName != "UnRedeemed" && x.StageName != "Redeemed").ToList();
            if (actcpninfo.Count != 0)
            {
                if (actcpninfo.Where(x => x.LoyaltyScanned).Count() > 0)
                {
                    return ActionResponse.CreateErrorResponse("417", "Loyalty Points already redeemed for this Serial No: " + actcpninfo[0].Ref1);
                }
            }
            var draftcpn = actcpninfo.Where(x => x.StageId == 0 || x.StageName == "In-Active").ToList();
            if (draftcpn != null)
            {
                if (draftcpn.Count > 0)
                    return ActionResponse.CreateErrorResponse("417", "SerialNo Not Delivered");
            }
            if (actcpninfo.Count == 0) return ActionResponse.CreateErrorResponse("417", "Invalid/duplicate Serial No");
            if (invalidcpn.Count > 0)
            {
                return ActionResponse.CreateErrorResponse("417", "Invalid/duplicate Serial No");
            }

            return ActionResponse.CreateSuccessResponse("success");
        }

        [ActionMethod(
            AppName = "paybacks",
            PackageName = "galmelio",
            ModuleName = "coupons",
            MethodName = "resavecoupongeneration",
            UniqueName = "galmelio_paybacks_coupons_resavecoupongeneration",
            ApiName = "resave coupongeneration",
            Description = "save coupon generation",
            ParamName1 = "coupongenerationid")]
        public async Task<ActionResponse> ReSaveCouponGeneration(ActionRequest request, long CouponGeneratonId)
        {
            IContactProductManager _contactProductManager = DependencyConfig.Resolve<IContactProductManager>();
            ISchemeManager _schemeManager = DependencyConfig.Resolve<ISchemeManager>();

            SelectRequest selectRequest = SelectRequest.FromRequest(request);

            var cgenfilter = Exp.Eq(MSFUNDSInfo.CouponGeneration.Property.CouponGenerationId.ToString(), CouponGeneratonId);
            var cgenres = await _schemeManager.GetCouponGenSingleAsync(selectRequest, cgenfilter);
            if (cgenres.Result == null)
            {
                return ActionResponse.CreateErrorResponse("417", $"Coupon generation having id {CouponGeneratonId} does not exist");
            }

            var couponfilter = Exp.Eq(MSFUNDSInfo.Coupon.Property.CouponGenerationId.ToString(), CouponGeneratonId);
            var couponres = await _schemeManager.GetCouponAllGenIdAsync(selectRequest, couponfilter);
            List<MSFUNDSInfo.Coupon> coupons = couponres.Result;

            ActionRequest newdata = new ActionRequest()
            {
                Identity = request.Identity,

            };

            long DraftStageId = SchemeStageTypes.Draft.ToLong();
            // The draft stage id comes from the stage registered for the BizForge Draft workflow
            // type. If no such stage is found, it falls back to DataManagementStageTypes.Draft.
            var DraftStage = await _dataManager.GetStageByWorkFlowTypeAsync(selectRequest, ((Int32)BizForgeStageTypes.Draft));
            if (DraftStage is not null)
            {
                DraftStageId = DraftStage.StageId;
            }
            else
            {
                DraftStageId = DataManagementStageTypes.Draft.ToLong();
            }

            var tempstageid = DraftStageId.ToString();

            // Stage ids are compared as strings. The first draft coupon found is the template for
            // every update below.
            var couponinfo = coupons.Where(x => x.StageId.ToString() == tempstageid).FirstOrDefault();
            if (couponinfo is not null)
            {
                // Each value is stored as a string in the request data that base.UpdateAsync
                // reads. Numbers and dates are turned into text with ToString.
                newdata.Data["stageid"] = couponinfo.StageId.ToString();
                newdata.Data["cpngenid"] = couponinfo.CouponGenerationId.ToString();
                newdata.Data["voucherid"] = couponinfo.VoucherId.ToString();
                newdata.Data["voucherserieid"] = couponinfo.VoucherSerieId.ToString();
                newdata.Data["securitycode"] = couponinfo.SecurityCode;
                newdata.Data["validitydate"] = couponinfo.ValidityDate.ToString();
                newdata.Data["mrp"] = couponinfo.Mrp.ToString();
                newdata.Data["cpindex"] = couponinfo.CouponIndex.ToString();
                newdata.Data["__isdraft"] = "true";

                newdata.Data["bizloyaltypoints"] = couponinfo.BizLoyaltyPoints.ToString();
                newdata.Data["retailerpoints"] = couponinfo.RetailerPoints.ToString();
                newdata.Data["mechanicpoints"] = couponinfo.MechanicPoints.ToString();
                newdata.Data["consumerpoints"] = couponinfo.ConsumerPoints.ToString();

                newdata.Data["custom1"] = couponinfo.Custom1;
                newdata.Data["custom2"] = couponinfo.Custom2;
                newdata.Data["custom3"] = couponinfo.Custom3;
                newdata.Data["custom4"] = couponinfo.Custom4;
                newdata.Data["custom5"] = couponinfo.Custom5;
                newdata.Data["multiql"] = couponinfo.Multiql.ToString();
                newdata.Data["multiftc"] = couponinfo.MultiFTC.ToString();
                newdata.Data["multiscratch"] = couponinfo.Multiscratch.ToString();



                // Every draft coupon receives the template's values, including its security code,
                // validity date and cpindex.
                List<MSFUNDSInfo.Coupon> tmpcoupons = coupons.Where(x => x.StageId.ToString() == tempstageid).ToList();
                newdata.DisableEventLog = true;
                foreach (var cpn in tmpcoupons)
                {
                    // Parameter names the coupon that base.UpdateAsync changes, while Data stays
                    // the same for every coupon in the loop.
                    newdata.Parameter = cpn.CouponId.ToString();

                    // The loop goes on to the next coupon whatever UpdateAsync returns.
                    ActionResponse response = await base.UpdateAsync(newdata);

                    // The length check of at least nine characters runs first, so Substring(0, 2)
                    // always has two characters to read.
                    if ((cpn.Ref1.Length >= 9) && (cpn.Ref1.Substring(0, 2) == "#E"))
                    {
                        long serialnextindex = (cpn.CouponIndex + 1);

                        // D10 pads with zeros to ten digits: a CouponIndex of 41 gives
                        // "0000000042".
                        var serialno = serialnextindex.ToString("D10");

                        var requestupdateserial = new ActionRequest()
                        {
                            Identity = request.Identity,
                            Data = {
                                    { "serialno", serialno },

                                }
                        };
                        // The serial update is keyed by the coupon's GenerationId, not by
                        // CouponGenerationId.
                        await _contactProductManager.UpdateSerialNoAsync(requestupdateserial, cpn.GenerationId);
                    }

                }
                // The event log is turned back on only after every draft coupon has been
                // processed.
                newdata.DisableEventLog = false;
            }

            return ActionResponse.CreateSuccessResponse("Coupons Regenerated Sucessfully");

        }

    }
}

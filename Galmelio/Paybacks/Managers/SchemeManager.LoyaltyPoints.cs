/*
 * Handles a product serial-number scan for a selected contact and credits that contact's loyalty
 * points. It also reads and adjusts the contact's point balance. LoyaltyPointsAsync resolves the
 * contact and its organization, checks the organization's stage, status and tag, and validates the
 * coupons tied to the serial. It then records an audit, marks the tag-matching coupon as
 * loyalty-scanned in two coupon tables, adds the coupon's points through UpdateLoyaltyPointsAsync
 * and writes a wallet transaction. These steps share one request transaction, which the success
 * paths commit when this call opened it. GetLoyaltyPointsAsync is the shared balance lookup that
 * SaveLoyaltyPointsAsync and UpdateLoyaltyPointsAsync read through before writing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.Paybacks.Infos;
using Galmelio.Paybacks.Managers;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.Paybacks.Requests;
using Coupon = Galmelio.Paybacks.Infos.Coupon;
using LoyaltyAudits = Galmelio.Paybacks.Requests.LoyaltyAudits;
using System.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Dependency;
using Galmelio.CRM.Contacts.Infos;
using System.Dynamic;
using System.Linq;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Automation.Managers;

namespace Galmelio.Paybacks.Managers
{
	internal partial class SchemeManager : BaseManager, ISchemeManager, IManager
    {
        #region LoyaltyPoints

        #region On Select Contact

        /// <summary>
        /// Exposed as a platform action. Only the first element of obj is read, and it must carry
        /// "Value" (the contact id) and "IsScannedCoupon" keys, because the dictionary indexer
        /// throws on a missing key.
        /// </summary>
        [ActionMethod(ApiName = "Loyalty Points"
           , UniqueName = "galmelio_paybacks_coupons_loyaltypoints", AppName = "paybacks", PackageName = "galmelio", ModuleName = "coupons",
           MethodName = "loyaltypoints", Description = "Scan SerialNo",HasIdValue = true)]
        public async Task<ActionResponse> LoyaltyPointsAsync(ActionRequest request, string serialno, List<ExpandoObject> obj)
        {
            // An empty selection is rejected before any transaction is opened, so nothing needs
            // undoing here.
            if (obj.Count == 0)
            {
                return ActionResponse.CreateErrorResponse("417", "Please select contact");

            }

            // The audit record is filled step by step from the organization, tag and coupon data,
            // then saved once the coupons pass validation.
            LoyaltyAudits loyaltyAuditsreq = new LoyaltyAudits();
            // StartedLocal tells whether this call opened the transaction. Commit and rollback
            // happen only in that case, so an outer caller's transaction is left for that caller
            // to finish.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest sRequest = SelectRequest.FromRequest(request);
                string[] _data = new string[obj.Count];
                ExpandoObject data = obj[0];
                var contact = (IDictionary<string, Object>)data;
                // The id goes through a string before conversion. For example, "1042" becomes
                // 1042, while a non-numeric value throws a FormatException.
                long contactid = Convert.ToInt64(Convert.ToString(contact["Value"]));
                bool IsScannedCoupon = Convert.ToBoolean(Convert.ToString(contact["IsScannedCoupon"]));
                // For a restricted user, the selected contact is replaced by the organization
                // linked to the logged-in user when such a link is found. Otherwise the selected
                // id is kept.
                if (request.Identity.IsRestrictedUser)
                {
                    IOrgContactManager org1manager = DependencyConfig.Resolve<IOrgContactManager>();
                    SelectResponse<OrgContact> org1info = await org1manager.GetOrgContactAsync(sRequest, request.Identity.UserId);
                    if (org1info.Result != null)
                        contactid = org1info.Result.OrgId;
                }

                IOrganizationManager orgmanager = DependencyConfig.Resolve<IOrganizationManager>();
                // The same id is used as the organization key, so every later lookup by contactid
                // refers to this organization.
                SelectResponse<Organization> orginfo = await orgmanager.GetOrganizationAsync(sRequest, contactid);
                var organizationinfo = orginfo.Result;
               
                string SAPCIN = "";

                if (organizationinfo == null)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse("417", "Contact Not Found");
                }
                // Only a confirmed organization needs an SAP CIN. ToUpper makes the stage
                // comparison case-insensitive. Any other stage leaves SAPCIN as an empty string in
                // the audit.
                if (organizationinfo.StageStatusName.ToUpper() == "CONFIRMED")
                {
                    DataTable _dt = new DataTable();
                    // Only the sapcin column is selected, and only the first returned row is used.
                    // A null table or zero rows both stop the scan with the same message.
                    var select = new Select("sprlcrm_contactdetails").Columns("sapcin").Where(Exp.Eq("contactid", contactid));
                    var _parameters = new List<Parameter>();
                    _parameters.Add(new Parameter("contactid", contactid));

                    _dt = await GetDataTableAsync(sRequest, select, _parameters);
                    if (_dt == null)
                    {
                        return ActionResponse.CreateErrorResponse("417", "Contact doesn't exist SAP CIN");
                    }
                    else if (_dt.Rows.Count != 0)
                    {
                        SAPCIN = _dt.Rows[0]["sapcin"].ToString();
                    }
                    else
                    {
                        return ActionResponse.CreateErrorResponse("417", "Contact doesn't exist SAP CIN");
                    }
                }

                long orgid = organizationinfo.OrganizationId;
                loyaltyAuditsreq.ContactName = organizationinfo.OrganizationName;
                loyaltyAuditsreq.SerialNo = serialno;
                loyaltyAuditsreq.ContactId = contactid;
                // Get contact tag
                var orgselect = new Select().AllColumns().From("UnibaseCmn_TagItems").Where("refid", orgid);
                List<Parameter> tagparameters = new List<Parameter>();
                tagparameters.Add(new Parameter("@refid", orgid));
                // The tag link is looked up by refid equal to the organization id. When several
                // tags are linked, only the first row's tagid is used.
                DataTable tagitemdt = await GetDataTableAsync(sRequest, orgselect, tagparameters);
                long tagid = 0;
                if (tagitemdt != null)
                {
                    if (tagitemdt.Rows.Count != 0)
                    {
                        tagid = Convert.ToInt64(tagitemdt.Rows[0]["tagid"].ToString());

                        ITagManager tagManager = DependencyConfig.Resolve<ITagManager>();
                        SelectResponse<Unibase.Platform.Forms.Infos.Tag> tagdt = await tagManager.GetTagAsync(sRequest, tagid);
                        if (tagdt.Result != null)
                        {
                            // TagName is copied onto the organization because it later picks the
                            // coupon whose Ref3 matches. If no tag row or tag is found, TagName
                            // keeps whatever the organization already held.
                            organizationinfo.TagName = tagdt.Result.TagName;
                            loyaltyAuditsreq.ContactTag = tagdt.Result.TagName;
                            loyaltyAuditsreq.ContactTagId = tagdt.Result.TagId;
                        }
                    }
                }
                if (organizationinfo != null)
                {
                    // An organization with StatusId 2 is refused with "Contact Deactivated", and
                    // the transaction is rolled back when opened here.
                    if (organizationinfo.StatusId == 2)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse("417", "Contact Deactivated");
                    }
                }
                if (contactid == 0)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse("417", "Please select contact");
                }
                List<Parameter> parameters = new List<Parameter>();

                long loyaltypointid = 0;
                // The wallet is fetched or created before coupon checks, so a points row exists
                // for the balance update further down.
                loyaltypointid = await GetOrCraeteLoyalyWalletAsync(request, contactid);
                // coupon validation

                SelectResponse<List<Coupon>> actcpninfo1 = await GetCouponSerialNoAsync(sRequest, serialno);
                //for expired
                var actcpninfo = actcpninfo1.Result;
                // A coupon counts as expired when its validity date falls before today's UTC date.
                // A coupon valid until yesterday fails, while one valid until today passes. One
                // expired coupon among several rejects the whole scan.
                var validdatecpn = actcpninfo.Where(x => x.ValidityDate.Date < DateTime.UtcNow.Date).FirstOrDefault();
                if (validdatecpn != null)
                {
                    return ActionResponse.CreateErrorResponse("417", "Coupon Expired");
                }
                //for un redemption
                List<Coupon> unredeemedcpn = actcpninfo.Where(x => x.StageName != "Redeemed" && x.StageName != "UnRedeemed").ToList();
                // Every coupon for the serial must be in stage "Redeemed" or "UnRedeemed". Any
                // other stage on any of them rejects the scan.
                if (unredeemedcpn.Count != 0) return ActionResponse.CreateErrorResponse("417", "Unauthenticate Coupon");

                if (actcpninfo != null)
                {
                    if (actcpninfo.Count > 0)
                    {
                        //assign values to loyalty auditdata
                        loyaltyAuditsreq.StockId = actcpninfo.Where(x => x.Ref1 == serialno).FirstOrDefault().RefId1;
                        // The audit's stock, item and name come from the first coupon whose Ref1
                        // equals the scanned serial. If none matches, FirstOrDefault yields null
                        // and the property access throws.
                        loyaltyAuditsreq.ItemId = actcpninfo.Where(x => x.Ref1 == serialno).FirstOrDefault().ItemId;
                        loyaltyAuditsreq.ItemName = actcpninfo.Where(x => x.Ref1 == serialno).FirstOrDefault().ItemName;
                        loyaltyAuditsreq.CityName = organizationinfo.CityName;
                        loyaltyAuditsreq.StateName = organizationinfo.StateName;
                        loyaltyAuditsreq.SAPCIN = SAPCIN;
                        // splitting SKU

                        string[] _item = (loyaltyAuditsreq.ItemName).Split('-');
                        // The item name is split on '-' with spaces removed. For example, "AB 12 -
                        // Face Cream" gives SKU "AB12" and ItemName "FaceCream". A name without a
                        // hyphen throws at _item[1], and any text after a second hyphen is
                        // dropped.
                        loyaltyAuditsreq.SKU = _item[0].Replace(" ", "");
                        loyaltyAuditsreq.ItemName = _item[1].Replace(" ", "");
                        // record loyalty audit
                        ActionResponse loyaltyres = await SaveLoyaltyAuditAsync(request, loyaltyAuditsreq);
                        // A failed audit save is only written to the error log. The scan still
                        // goes on to credit points.
                        if (loyaltyres.Status == ResponseStatus.Error)
                        {
                            IRuleManager rulemanager = DependencyConfig.Resolve<IRuleManager>();
                            await rulemanager.SaveErrorLogAsync(request, null, loyaltyres.Message, "LoyaltyAudits", "", 0);
                        }
                   
                        // Points come only from a coupon whose Ref3 equals the organization's tag
                        // name. With no such coupon, the audit is committed and success is
                        // returned without any points.
                        Coupon info = actcpninfo.Where(x => x.Ref3 == organizationinfo.TagName).FirstOrDefault();
                        if (info != null)
                        {
                           
                            //Update Activated Coupon
                            ActionResponse validationres = await _validateloyaltycouponAsync(actcpninfo.Where(x => x.Ref3 == organizationinfo.TagName).ToList());
                            // Validation runs over all coupons matching the tag, not just the one
                            // chosen as info. Its message is passed back unchanged.
                            if (validationres.Status == ResponseStatus.Error)
                            {
                                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                return ActionResponse.CreateErrorResponse("417", validationres.Message);
                            }

                            // Both coupon tables receive the same values, keyed by couponid, so
                            // the loyaltyscanned flag stays in step between them.
                            Update couponUpdate = new Update("galmeliopaybacks_coupons");
                            Update couponactiveUpdate = new Update("galmeliopaybacks_coupons_active");
                            var couponparameters = new Dictionary<string, object>();
                            couponparameters.Add("loyaltyscanned", true);
                            couponparameters.Add("couponid", info.CouponId);

                            couponUpdate.Values(couponparameters).Where(Exp.Eq("couponid", info.CouponId));
                            var cpnUpdateResponse = await _repository.ExecuteAsync(request, couponUpdate);
                            // The active-table update runs only after the main table succeeds. A
                            // failure in either one rolls back both, since they share the
                            // transaction.
                            if (cpnUpdateResponse.Status == ResponseStatus.Success)
                            {
                                couponactiveUpdate.Values(couponparameters).Where(Exp.Eq("couponid", info.CouponId));
                                var cpnactUpdateResponse = await _repository.ExecuteAsync(request, couponactiveUpdate);
                                if (cpnactUpdateResponse.Status != ResponseStatus.Success)
                                {
                                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                    return ActionResponse.CreateErrorResponse("417", "Failed to update coupon");
                                }
                            }
                            else
                            {
                                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                return ActionResponse.CreateErrorResponse("417", "Failed to update coupon");
                            }




                            // fetch loyayltypoints
                            var dt = await GetLoyaltyPointsAsync(sRequest, contactid);
                            // The wallet id is re-read from the current balance row so that the
                            // wallet transaction points at it. If nothing is found, the id from
                            // the earlier wallet call is kept.
                            if (dt.Result != null)
                            {
                                loyaltypointid = dt.Result.LoyaltyPointId;
                            }
                            // Adds the coupon's points to the stored balance. For example, a
                            // balance of 120 and a coupon worth 10 store 130. A result below zero
                            // would return an error and roll back.
                            var loyaltyresponse = await UpdateLoyaltyPointsAsync(request, contactid, info.LoyaltyPoints, 1);
                            if (loyaltyresponse.Status == ResponseStatus.Success)
                            {
                                // Save in wallet History
                                LoyaltyWalletTransactions transactionsreq = new LoyaltyWalletTransactions();
                                transactionsreq.ContactId = contactid;
                                transactionsreq.Points = info.LoyaltyPoints;
                                transactionsreq.CouponId = info.CouponId;
                                transactionsreq.CouponNo = info.CouponNo;
                                transactionsreq.SerialNo = info.Ref1;
                                transactionsreq.StockId = info.RefId1;
                                transactionsreq.ItemId = info.ItemId;
                                transactionsreq.ItemName = info.ItemName;
                                // Transaction type 1 matches the type passed to the balance update
                                // above, tying the history entry to this credit.
                                transactionsreq.TransactiontypeId = 1;
                                transactionsreq.LoyaltyPointId = loyaltypointid;
                                var response = await SaveLoyaltyWalletTransactionsAsync(request, transactionsreq);

                                if (response.Status == ResponseStatus.Success)
                                {
                                    // The commit happens only after the balance and the wallet
                                    // history both succeed. Zero-point and non-zero coupons return
                                    // the same message.
                                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                                    if (info.LoyaltyPoints == 0)
                                    {
                                        return ActionResponse.CreateSuccessResponse("Congratulations for using the genuine DRALALOR products", null);
                                    }
                                    else
                                    {
                                        return ActionResponse.CreateSuccessResponse("Congratulations for using the genuine DRALALOR products", null);
                                    }
                                }
                                else
                                {
                                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                    return ActionResponse.CreateErrorResponse("417", "Scanning failed");
                                }
                            }
                            else
                            {
                                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                return ActionResponse.CreateErrorResponse("417", loyaltyresponse.Message);
                            }
                        }
                        else
                        {
                            // This is the path where no coupon matches the tag. The audit and
                            // wallet creation are committed, but no coupon is flagged and no
                            // points are credited.
                            if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                            return ActionResponse.CreateSuccessResponse("Congratulations for using the genuine DRALALOR products", null);

                        }
                    }
                    else
                    {
                        // The serial has no coupons at all, so nothing past the wallet lookup is
                        // kept.
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse("417", "SerialNo not found");
                    }
                }
                else
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse("417", "SerialNo not found");
                }

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
            }
            return ActionResponse.CreateSuccessResponse("Congratulations for using the genuine DRALALOR products", null);
        }
        #endregion

        /// <summary>
        /// Exposed as a platform select taking contactid. It is also the lookup used by the save
        /// and update methods below.
        /// </summary>
        [SelectMethod(ApiName = "Get Loyalty Points", ParamName1 = "contactid", UniqueName = "galmelio_paybacks_getloyaltypointsbycontactid", AppName = "paybacks", PackageName = "galmelio", ModuleName = "coupons",
        MethodName = "getloyaltypointsbycontactid", Description = "get loyalty points by contactid")]
        public async Task<SelectResponse<LoyaltyPoints>> GetLoyaltyPointsAsync(SelectRequest srequest, long contactid)
        {
            // Rows with year 0 or the current local year qualify. For a contact with both, which
            // row comes back is left to GetSingleAsync.
            long[] LoyaltyYears = new long[] { 0, DateTime.Now.Year };
            // Any filter already on the request is kept and joined with AND to the contact and
            // year conditions.
            var exp = srequest.Filter();
            exp &= Exp.Eq(LoyaltyPoints.Property.ContactId.ToString(), contactid);
            exp &= Exp.In(LoyaltyPoints.Property.Year.ToString(), LoyaltyYears);
            srequest.Filter(exp);
            return await GetSingleAsync<LoyaltyPoints>(srequest);


        }
        /// <summary>
        /// Works as an upsert. It creates a points row holding Points when the contact has none, or
        /// adds Points to the existing balance. The success response carries no data in either
        /// case.
        /// </summary>
        public async Task<ActionResponse<LoyaltyPoints>> SaveLoyaltyPointsAsync(ActionRequest arequest, long ContactId, decimal Points)
        {

            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            SelectResponse<LoyaltyPoints> LoyaltyPointsInfo = await GetLoyaltyPointsAsync(srequest, ContactId);
            if (LoyaltyPointsInfo.Result == null)
            {
                LoyaltyPoints prp = new LoyaltyPoints();
                prp.ContactId = ContactId;
                // A new row is stamped with the all-time year value from LoyaltyPointRes, not the
                // current year.
                prp.Year = Convert.ToInt32(LoyaltyPointRes.Alltime);
                prp.Points = Points;
                var _Ouput = await ObjectManager.SaveObjectAsync(arequest, LoyaltyPointsInfo.Schema.Entity, prp.Properties, false);
                return ActionResponse<LoyaltyPoints>.CreateSuccessResponse("Loyalty Points Saved Successfully", null);
            }
            else
            {
                // A fresh object is built with the found row's id, name and year, so the save
                // targets that row. For example, a stored 40 plus Points 15 saves 55.
                LoyaltyPoints prp = new LoyaltyPoints();
                prp.ContactId = LoyaltyPointsInfo.Result.ContactId;
                prp.Name = LoyaltyPointsInfo.Result.Name;

                if (LoyaltyPointsInfo.Result.Points == null)
                {
                    prp.Points = LoyaltyPointsInfo.Result.Points + Points;
                }
                else
                {
                    prp.Points = Convert.ToDecimal(LoyaltyPointsInfo.Result.Points) + Points;
                }
                // Setting Properties.Id is what makes SaveObjectAsync treat this as the existing
                // record rather than a new one.
                prp.Properties.Id = LoyaltyPointsInfo.Result.LoyaltyPointId;
                prp.LoyaltyPointId = LoyaltyPointsInfo.Result.LoyaltyPointId;
                prp.Year = LoyaltyPointsInfo.Result.Year;
                var _Ouput = await ObjectManager.SaveObjectAsync(arequest, LoyaltyPointsInfo.Schema.Entity, prp.Properties, false);

                return ActionResponse<LoyaltyPoints>.CreateSuccessResponse("Loyalty Points Updated Successfully", null);
            }

        }


        /// <summary>
        /// Points is a signed change to the current balance. For example, a balance of 30 with
        /// Points -50 gives -20, which is refused before any write. A contact with no row starts
        /// from 0.
        /// </summary>
        public async Task<ActionResponse<LoyaltyPoints>> UpdateLoyaltyPointsAsync(ActionRequest arequest, long ContactId, decimal Points, int TransactionTypeId)
        {

            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            SelectResponse<LoyaltyPoints> LoyaltyPointsInfo = await GetLoyaltyPointsAsync(srequest, ContactId);

            decimal LoyaltyPoints = 0;
            if (LoyaltyPointsInfo.Result != null)
            {
                LoyaltyPoints = LoyaltyPointsInfo.Result.Points;
            }
            decimal points = LoyaltyPoints + Points;
            if (points < 0)
            {
                return ActionResponse<LoyaltyPoints>.CreateErrorResponse("1", "Loyalty Points should not be negative");
            }
            // The update filters on contactid alone, so it writes the new total to each points row
            // of that contact, whatever its year.
            Update updateQry = new Update("galmeliopaybacks_loyaltypoints")
              .Value("points", points)
              .Where(Exp.Eq("contactid", ContactId));
            await _repository.ExecuteAsync(arequest, updateQry);
            // The row is re-read after the write, so the response carries the stored balance
            // rather than the computed value.
            LoyaltyPointsInfo = await GetLoyaltyPointsAsync(srequest, ContactId);
            return ActionResponse<LoyaltyPoints>.CreateSuccessResponse("Loyalty Points Updated Successfully", LoyaltyPointsInfo.Result);
        }
        #endregion
    }
}

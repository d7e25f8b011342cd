/*
 * Turns a list of offers and a list of stock serial numbers into one staged coupon for each pair.
 * For each offer, it first spreads the offer's random lucky values over positions in the serial
 * list. Then, for each serial, it draws a coupon number from the active series of the coupon
 * form's installed app and fills in the number's placeholders from the item and the branch. Each
 * finished INSERT statement is stored as text in a temp table, and a stored procedure is called
 * once per offer. A second method lists active coupons by RefId1.
 */
using System;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using System.Collections.Generic;
using Unibase.Platform.Series.Requests;
using System.Linq;
using Galmelio.Paybacks.Managers;
using Galmelio.Paybacks.Infos;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Dependency;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Apps.Managers;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Companies.Infos;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.Payments.Managers;

using Unibase.Data.Enums;
using Unibase.Data;

using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Enums;
using Galmelio.Paybacks.Enums;

using Galmelio.Transact.Inventory.Infos;

namespace Galmelio.Paybacks.Managers
{
    internal partial class SchemeManager : BaseManager, ISchemeManager
    {
        /// <summary>
        /// Loops offers, then serials. It returns an error response on the first failure, ending
        /// all remaining work, and returns success only after every offer's procedure has run.
        /// </summary>
        public async Task<ActionResponse> GenerateCouponsAsync(ActionRequest request, List<CouponOffer> offers, List<Stock> SerialNos, DateTime GenerationDate)
        {
            SelectRequest _SelectRequest = SelectRequest.FromRequest(request);
            IFormManager _formManager = DependencyConfig.Resolve<IFormManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();

            #region Get Form Id
            // The form's installed app id identifies the coupon app. It picks the series used for
            // coupon numbers and is written to each coupon's installedappId column.
            SelectResponse<Form> form = await _formManager.GetFormAsync(_SelectRequest, "Galmelio_Paybacks_Apps_Coupons_CreateCoupon");
            long InstalledAppId = form.Result.FormInstalledAppId;
            long FormId = form.Result.FormId;
            long StageId = 0;
            // If the coupon app has no first stage for argument 2, CouponStageId stays 0 and 0 is
            // written to the stageid column.
            SelectResponse<Stage> CouponstageInfo = await _stageManager.GetFirstStageAsync(_SelectRequest, InstalledAppId, 2);
            long CouponStageId = 0;
            if (CouponstageInfo.Result != null)
                CouponStageId = CouponstageInfo.Result.StageId;

            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();
            SelectResponse<InstalledApp> serialNumberAppinfo = await _appManager.GetInstalledAppAsync(_SelectRequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            if (serialNumberAppinfo.Result != null)
            {
                stageinfo = await _stageManager.GetFirstStageAsync(_SelectRequest, serialNumberAppinfo.Result.InstalledAppId, 1);
                StageId = stageinfo.Result.StageId;
            }

            #endregion
            ICompanyManager companyManager = DependencyConfig.Resolve<ICompanyManager>();
            // The branch comes from the caller's "branchid" identity setting. It is used only to
            // fill the {{BRCODE}} and {{BRNAME}} placeholders.
            SelectResponse<Branch> branch = await companyManager.GetBranchAsync(_SelectRequest, Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue));

            int TotalgenCount = 0;
            if (offers.Count > 0 && SerialNos.Count > 0)
            {
                TotalgenCount = offers.Count * SerialNos.Count;
            }

            int CouponCount = 0;
            foreach (var offer in offers)
            {
                // Maps a position in SerialNos to the lucky value that the coupon at that position
                // receives.
                List<KeyValuePair<int, decimal>> luckycoupons = new List<KeyValuePair<int, decimal>>();
                decimal LoyaltyPoints = offer.Points;
                bool isloyalty = false;
                // A coupon counts as loyalty only when the offer carries positive points.
                if (offer.Points > 0) { isloyalty = true; }
                int lineno = 0;
                if (offer.Randomvalues != null)
                {
                    foreach (var luckycoupon in offer.Randomvalues)
                    {
                        // Each range claims a share of the serial positions, and lineno keeps
                        // running across ranges, so the slots follow one another. With 200
                        // serials, a 5% range of value 100 and then a 10% range of value 50 give
                        // positions 0 to 9 the value 100, positions 10 to 29 the value 50, and the
                        // rest no slot.
                        var slab = Convert.ToInt32(SerialNos.Count * luckycoupon.Percentage / 100);
                        var slabvalue = luckycoupon.Value;

                        for (int i = 0; i < slab; i++)
                        {
                            luckycoupons.Add(new KeyValuePair<int, decimal>(lineno, slabvalue));
                            lineno += 1;
                        }
                    }
                }
                int SNoCount = 0;
                long partitionid = 0;
                IPartitionManager partitionManager = DependencyConfig.Resolve<IPartitionManager>();
                // The partition is looked up by the current UTC time once per offer. partitionid
                // stays 0 when no partition matches.
                SelectResponse<Partition> partResult = await partitionManager.GetPartitionByPartitionDateAsync(_SelectRequest, DateTime.UtcNow);
                if (partResult.Result != null)
                {
                    partitionid = partResult.Result.PartitionId;
                }

                // This empty list is passed to every temp-table insert for this offer.
                List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
                foreach (var SerialNo in SerialNos)
                {
                    #region Generate Coupon No
                    // The active series is fetched again for every serial, and a missing series
                    // stops the whole run with code 417.
                    SelectResponse<Series> seriesinfo = await _seriesManager.GetActiveSeriesAsync(_SelectRequest, InstalledAppId);
                    if (seriesinfo.Result == null)
                    {
                        return ActionResponse.CreateErrorResponse("417", "Coupoon active Series not found");
                    }
                    string coupnno = "";
                    // The generator is given the coupons table and its CouponNo column along with
                    // the local transaction time.
                    GenerateSeries _generateReq = new GenerateSeries
                    {
                        SeriesId = seriesinfo.Result.SeriesId,
                        TransactionDate = DateTime.Now,
                        TableName = "Galmeliopaybacks_coupons",
                        SeriesColumnName = "CouponNo"
                    };
                    var SerialCode = await _seriesManager.GenerateSeriesCodeAsync(request, _generateReq);
                    if (SerialCode.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse.CreateErrorResponse("417", SerialCode.Message);
                    }
                    coupnno = SerialCode.Result.SeriesCode;
                    CouponCount += 1;


                    #endregion

                    #region Generate Coupon
                    IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
                    SelectResponse<Transact.Inventory.Infos.Item> iteminfo = await _itemManager.GetItemAsync(_SelectRequest, SerialNo.ItemId);
                    // "0" is kept when the item is not found or has no sellable countries.
                    string CountryIds = "0";
                    if (iteminfo.Result != null)
                    {
                        if (!String.IsNullOrEmpty(iteminfo.Result.SellableCountries))
                        {
                            CountryIds = iteminfo.Result.SellableCountries;
                        }
                        // {{PCODE}} becomes the first two characters of the item's product name,
                        // and only when the item was found.
                        if (coupnno.Contains("{{PCODE}}"))
                        {
                            coupnno = coupnno.Replace("{{PCODE}}", iteminfo.Result.ProductName.Substring(0, 2));
                        }
                    }
                    // If either branch placeholder is present, both are replaced: {{BRCODE}} by
                    // the first three characters of the short code and {{BRNAME}} by the first
                    // character of the branch name. A short code under three characters stops the
                    // run with code 401. If no branch was found, the placeholders stay in the
                    // number.
                    if (coupnno.Contains("{{BRCODE}}") || coupnno.Contains("{{BRNAME}}"))
                    {
                        if (branch.Result != null)
                        {
                            if (branch.Result.ShortCode.Length < 3) { return ActionResponse.CreateErrorResponse("401", "Branch Short Code should contain atleast 3 letters"); }
                            coupnno = coupnno.Replace("{{BRCODE}}", branch.Result.ShortCode.Substring(0, 3));
                            coupnno = coupnno.Replace("{{BRNAME}}", branch.Result.BranchName.Substring(0, 1));
                        }
                    }
                    long couponid = 0;
                    // SNoCount is this serial's position within the current offer. FirstOrDefault
                    // yields 0 when the position has no lucky slot.
                    decimal luckyvalue = luckycoupons.Where(val => val.Key == SNoCount).Select(val => val.Value).FirstOrDefault();
                    // For example, a base of 100, a discount of 20, a lucky value of 50 and an
                    // incentive of 10 give 180.
                    decimal couponvalue = offer.Basevalue + offer.Discount + luckyvalue + offer.SpecialIncentive;
                    SNoCount += 1;
                    Guid CpnUin = Guid.NewGuid();
                    // Produces "UIN#" followed by the 32 hex digits of a fresh GUID, with its
                    // hyphens removed.
                    string UIN = "UIN#" + CpnUin.ToString().Replace("-", "");
                    string guid = System.Guid.NewGuid().ToString();
                    // Text values go through EscapeSqlLiteral, and numbers use ToString. The
                    // coupon is written with status 2, the expiry and generation dates as
                    // yyyy-MM-dd, and the loyalty flag as bool text.
                    string sql = @"INSERT INTO galmeliopaybacks_coupons(couponno,couponvalue,itemid,itemname,planid,planname,couponname,statusid,ref1,refid1,ref2 ,refid2,ref3,refid3,validitydate,couponpoints,basevalue,discountvalue,luckycouponvalue,incentivevalue,coupondate,discountcontacttags,spdiscountcontacttags,appliedcountries,couponuin,partitionid,createdby,lastupdatedby,createddate,lastupdateddate,installedappId,versionguid,stageid,loyaltypoints,isloyalty) values('" + EscapeSqlLiteral(coupnno) + "'," + couponvalue.ToString() + "," + SerialNo.ItemId.ToString() + ",'" + EscapeSqlLiteral(SerialNo.SKU) + " - " + EscapeSqlLiteral(SerialNo.ItemName) + "'," + offer.PlanId.ToString() + ",'" + EscapeSqlLiteral(offer.PlanName) + "','" + EscapeSqlLiteral(offer.PlanName) + "',2, '" + EscapeSqlLiteral(SerialNo.SerialNo) + "'," + SerialNo.StockId.ToString() + ",'" + EscapeSqlLiteral(SerialNo.CurrentParentName) + "'," + SerialNo.CurrentParentId.ToString() + ",'" + EscapeSqlLiteral(offer.ContactGroup) + "'," + offer.IncludedTags.ToString() + ",'" + offer.ExpireDate.ToString("yyyy-MM-dd") + "', " + offer.Basevalue.ToString() + " ," + offer.Basevalue.ToString() + "," + offer.Discount.ToString() + "," + luckyvalue.ToString() + "," + offer.SpecialIncentive.ToString() + ",'" + GenerationDate.ToString("yyyy-MM-dd") + "','" + EscapeSqlLiteral(offer.DiscountContactTags) + "','" + EscapeSqlLiteral(offer.SPDiscountContactTags) + "','" + EscapeSqlLiteral(CountryIds) + "','" + UIN + "'," + partitionid.ToString() + " ," + request.Identity.UserId.ToString() + "," + request.Identity.UserId.ToString() + ",current_date,current_date," + InstalledAppId.ToString() + ",'" + guid + "'," + CouponStageId.ToString() + "," + LoyaltyPoints.ToString() + "," + isloyalty.ToString() + ")";
                    // The INSERT is not run here. Its quotes are doubled again so the whole
                    // statement can be stored as the description text, keyed by the serial's RefId
                    // and StockId.
                    string sql1 = "insert into galmeliopaybacks_coupons_temp(refid,refid1,description) values(" + SerialNo.RefId.ToString() + "," + SerialNo.StockId.ToString() + ",'" + sql.Replace("'", "''") + "')";

                    IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
                    string res = await _dbContext.ExecuteScalarAsync<string>(GetConnectionAsync(_SelectRequest),
                    sql1, InstructionType.Sql, parameters);

                    #endregion
                }
                // Runs once per offer, after every serial of that offer is staged, and passes the
                // first serial's RefId. A failed procedure stops the run with code 1.
                parameters = new List<Unibase.Data.Parameter>();
                string procedure = "Sp_Coupon_GenerateCoupons";
                parameters.Add(new Unibase.Data.Parameter("v_refid", SerialNos[0].RefId));
                var prresult = await _repository.ExecuteProcedureAsync(request, procedure, parameters);
                if (prresult.Status == ResponseStatus.Failure)
                {
                    return ActionResponse.CreateErrorResponse("1", prresult.Message);
                }
            }
            return ActionResponse.CreateSuccessResponse("coupons generated successfully");
        }
        /// <summary>
        /// ANDs an equality on RefId1 into whatever filter the request already carries. The
        /// request's filter is changed in place before the list is fetched.
        /// </summary>
        public async Task<SelectResponse<List<ActiveCoupon>>> GetCouponsByRefId1Async(SelectRequest request, long RefId1)
        {
            Unibase.Data.Expressions.Exp exp = request.Filter();
            exp &= Unibase.Data.Expressions.Exp.Eq((ActiveCoupon.Property.RefId1).ToString(), RefId1);
            request.Filter(exp);
            var result = await GetListAsync<ActiveCoupon>(request);
            return result;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. A null input
        /// returns null, which string concatenation then treats as empty.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}

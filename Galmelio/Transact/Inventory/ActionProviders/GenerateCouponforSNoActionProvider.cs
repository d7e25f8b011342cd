/*
 * When a Dc's property changes, this provider finds its serial-numbered stock and queues
 * background coupon generation for it. OnChangedAsync loads the Dc by version guid, along with its
 * items, the coupon form and the first stage of the serial numbers app. It keeps only items whose
 * product has serial numbers enabled with series type 3, and stock with status 7 and stock type 1.
 * For each such item it fetches the coupon offers valid on the Dc date and passes
 * GenerateCouponsAsync to the reminder manager as a background task. GenerateCouponsAsync assigns
 * lucky values by percentage, updates each stock row, draws a coupon number from the active series
 * and saves one coupon per serial number and offer through the dynamic form.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Reminders.Managers;
using Unibase.Platform.Apps.Infos;
using System.Web;



namespace Galmelio.Transact.Inventory.ActionProviders
{
    /// <summary>
    /// Action provider whose metadata properties return fixed values, with the work done in
    /// OnChangedAsync.
    /// </summary>
    public class GenerateCouponforSNoActionProvider :BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.Inventory.GenerateCouponforSNoActionProvider";
            }
        }
        public string FormActionName
        {
            get
            {
                return "Coupon Generation From SerialNos";
            }

        }

        public string Description
        {
            get
            {
                return "GenerateSerialNo";
            }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.GenerateCouponforSNo;
            }
        }
        /// <summary>
        /// Builds a new list on every access, holding the same key that UniqueId returns.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>()
        {
            Actions.GenerateCouponforSNo
        };

        /// <summary>
        /// No check runs before the change: the method returns null without awaiting anything.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
        /// <summary>
        /// These managers are resolved from the dependency container when the instance is created
        /// and are shared by both async methods.
        /// </summary>
        private IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
        private IOfferManager _offferManager = DependencyConfig.Resolve<IOfferManager>();
        private IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
        private IFormManager _formManager = DependencyConfig.Resolve<IFormManager>();
        private ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
        private IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
        private IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();

        /// <summary>
        /// Runs as a background task. It stops at the first failure, and updates and saves already
        /// made for earlier serial numbers are not undone here. InstalledAppId selects the active
        /// series, and a zero StageId or FormId skips the matching step.
        /// </summary>
        public async Task<ActionResponse> GenerateCouponsAsync(ActionRequest request, List<CouponOffer> offers, List<Stock> SerialNos, DcItem item, Dc dc, long StageId, long FormId, long InstalledAppId)
        {
            var srequest = new SelectRequest(request.Transaction);
            srequest.Identity = request.Identity;
            foreach (var offer in offers)
            {
                // Maps a serial number's position in SerialNos to its lucky value. For example,
                // with 10 serial numbers and Randomvalues of 30% at 50 then 10% at 200, keys 0 to
                // 2 get 50, key 3 gets 200, and serial numbers 4 to 9 get no entry. Slots are
                // filled in list order, so the first serial numbers receive the lucky values.
                Dictionary<int, decimal> dict = new Dictionary<int, decimal>();
                var cnt = 0;

                foreach (var val in offer.Randomvalues)
                {
                    var totalcoupons = Convert.ToInt32((SerialNos.Count * val.Percentage) / 100);
                    var SNovalue = val.Value;
                    for (int i = 0; i < totalcoupons; i++)
                    {
                        dict.Add(cnt, SNovalue);
                        cnt = cnt + 1;
                    }
                }

                // Position of the current serial number, used as the key into dict. It restarts at
                // 0 for each offer.
                int SNoCount = 0;
                foreach (var stock in SerialNos)
                {
                    // The active series is looked up again for every serial number. A null result
                    // ends the whole run with an error.
                    var SeriesGroupinfo = await _seriesManager.GetActiveSeriesAsync(srequest, InstalledAppId);
                    if (SeriesGroupinfo.Result == null)
                    {
                        return ActionResponse.CreateErrorResponse("1", "Active series not found.");
                    }
                    // The stock is set to status 1 before its coupon number is generated, so the
                    // row stays updated even if a later step fails.
                    var qry = new Update("galmeliotransact_stocks").Value("stockstatusid", 1).Where(Exp.Eq("stockid", stock.StockId));
                    var inresult = await Unibase.Platform.Managers.BaseManager._repository.ExecuteAsync(request, qry);


                    // StageId is 0 when no first stage was found, and then the stage column is
                    // left as it is.
                    if (StageId != 0)
                    {
                        var qry1 = new Update("galmeliotransact_stocks").Value("stageid", StageId).Where(Exp.Eq("stockid", stock.StockId));
                        var inresult1 = await Unibase.Platform.Managers.BaseManager._repository.ExecuteAsync(request, qry1);
                    }

                    var couponid = 0L;

                    Series Seriesinfo = SeriesGroupinfo.Result;
                    GenerateSeries seriesData = new GenerateSeries()
                    {
                        SeriesId = Seriesinfo.SeriesId,
                        TransactionDate = DateTime.Now,
                        TableName = "galmeliotransact_stocks",
                        SeriesColumnName = "serialno",
                    };
                    // Draws the next code for the serialno column of the stocks table from the
                    // active series. Only an Exception status stops the run here.
                    var SeriesInfoRespose = await _seriesManager.GenerateSeriesCodeAsync(request, seriesData);
                    if (SeriesInfoRespose.Status == ResponseStatus.Exception)
                    {
                        return ActionResponse.CreateErrorResponse("1", SeriesInfoRespose.Message);
                    }

                    var couponno = SeriesInfoRespose.Result.SeriesCode;
                    // When the position has no slot in dict, FirstOrDefault gives 0, so that
                    // coupon gets no lucky amount.
                    var randomvalue = dict.Where(val => val.Key == SNoCount).Select(val => val.Value).FirstOrDefault();

                    // Example: base 100, discount 10, lucky 50 and incentive 5 give a coupon value
                    // of 165.
                    var couponvalue = offer.Basevalue + offer.Discount + randomvalue + offer.SpecialIncentive;

                    SNoCount = SNoCount + 1;
                    dynamic body = new ExpandoObject();
                    body.couponid = couponid;
                    body.couponno = couponno;
                    body.couponvalue = couponvalue;
                    body.itemid = stock.ItemId;
                    body.itemname = item.Sku + " - " + item.ItemName;
                    body.planid = offer.PlanId;
                    body.planname = offer.PlanName;
                    body.couponname = offer.PlanName;
                    body.statusid = 2;
                    body.ref1 = stock.SerialNo;
                    body.refid1 = stock.StockId;
                    body.ref2 = stock.CurrentParentName;
                    body.refid2 = stock.CurrentParentId;
                    body.ref3 = offer.ContactGroup;
                    body.refid3 = offer.IncludedTags;
                    // The coupon expires ExpireDays after the Dc date, not after the current date.
                    body.validitydate = dc.DcDate.AddDays((double)offer.ExpireDays);
                    body.couponpoints = offer.Basevalue;
                    body.stageid = 0;
                    body.basevalue = offer.Basevalue;
                    body.discountvalue = offer.Discount;
                    body.luckycouponvalue = randomvalue;
                    body.incentivevalue = offer.SpecialIncentive;
                    body.coupondate = dc.DcDate;
                    // With FormId 0 no coupon record is saved, but the stock updates and series
                    // codes above still take place.
                    if (FormId != 0)
                    {

                        // The save uses a new request that copies only Identity from the caller's
                        // request.
                        var _request = new ActionRequest();
                        _request.Identity = request.Identity;
                        var Result = await _formManager.SaveDynFormAsync(_request, FormId, body);
                        if (Result.Status == ResponseStatus.Exception)
                        {
                            return ActionResponse.CreateErrorResponse("1", Result.Message);
                        }

                    }
                }
            }
            return ActionResponse.CreateSuccessResponse("You will get notification once coupons generated");
        }
        /// <summary>
        /// Returns an error only when a qualifying item has no offers. Otherwise it returns the
        /// success message once all tasks are queued, before any coupon exists.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;
            var controlResult = new ActionResponse();
            IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();
            ActionRequest arequest = new ActionRequest();
            arequest.Identity = request.Identity;

            var srequest = new SelectRequest(request.Transaction);
            srequest.Identity = request.Identity;
            IStageManager stagemamager = DependencyConfig.Resolve<IStageManager>();

            // dcinfo.Result is used without a null check, so the guid must resolve to a Dc.
            var dcinfo = await _dcManager.GetDcByGuidAsync(srequest, Versionguid);
            var dciteminfo = await _dcManager.GetDcItembydcIdAsync(srequest, dcinfo.Result.DcId);
            var form = await _formManager.GetFormAsync(srequest, "Galmelio_Paybacks_Apps_Coupons_CreateCoupon");

            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            // Starts as an empty response, so that stageinfo.Result?.StageId ?? 0 gives 0 when the
            // serial numbers app is not installed.
            var stageinfo = new SelectResponse<Stage>();
            if (serialNumberAppinfo.Result != null)
            {
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, 1);
            }

            foreach (var item in dciteminfo.Result)
            {
                var productinfo = await _itemManager.GetProductAsync(srequest, item.ProductId);
                if (productinfo.Result != null)
                {
                    if (productinfo.Result.EnableSerialNo == true)
                    {
                        if (productinfo.Result.SeriesTypeId == 3)
                        {
                            // Fetches only stock with status 7 for this item. GenerateCouponsAsync
                            // later moves each selected stock to status 1.
                            srequest.Filter(Exp.Eq(Stock.Property.StockStatusId.ToString(), 7));
                            var SerialNoList = await _dcManager.GetStockbyDCitemAsync(srequest, item.DcItemId);
                            var SerialNos = SerialNoList.Result.Where(x => x.StockTypeId == 1).ToList();
                            if (SerialNos.Count > 0)
                            {
                                var offers = await _offferManager.GetCouponItemsAsync(srequest, item.ItemId, dcinfo.Result.DcDate);
                                // Returning here for an item without offers skips the remaining
                                // items, while tasks already queued for earlier items still run.
                                if (offers.Count > 0)
                                {
                                    
                                    // The reminder task is registered with InstalledAppId 0,
                                    // whereas the series lookup inside the task uses the form's
                                    // FormInstalledAppId.
                                    long InstalledAppId = 0L;
                                    // The task is started without being awaited, and
                                    // GenerateCouponsAsync's response never reaches this caller.
                                    // The lambda captures arequest, which carries only the
                                    // caller's identity.
                                    _reminderManager.RunUnibaseTaskAsync(arequest, "Coupons Genarated", async () => await GenerateCouponsAsync(arequest, offers, SerialNos, item, dcinfo.Result, stageinfo.Result?.StageId ?? 0, form.Result.FormId, form.Result.FormInstalledAppId), true, InstalledAppId);

                                }
                                else
                                {
                                    return ActionResponse.CreateErrorResponse("1", "Offers not found.");
                                }
                            }
                        }
                    }
                }
            }

            // This success response is also returned when no item qualified and nothing was
            // queued.
            return ActionResponse.CreateSuccessResponse("You will get notification once coupons generated");
        }

        /// <summary>
        /// Property bag that holds a coupon's name, number, value, serial number id, item and plan.
        /// </summary>
        public class GenerateCoupon
        {
            public string CouponName { get; set; }
            public string CouponNo { get; set; }
            public long CouponSerialnumberId { get; set; }
            public decimal CouponValue { get; set; }
            public long ItemId { get; set; }
            public long PlanId { get; set; }
        }
    }

}

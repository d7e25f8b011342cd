/*
 * Reads and writes coupon data through the base manager's query helpers and the platform's form,
 * app, stage and series managers. Three select methods each query one table, add an equality on a
 * key to the caller's filter, sort by that key descending and return JSON. The autocomplete method
 * instead loads a DataTable and filters its rows in memory by the term. Deletion runs two of those
 * selects inside a transaction and refuses to delete a coupon that has redemption rows. Generation
 * loops over every offer and serial number, updates each stock row, draws a series code and saves
 * one coupon per serial through a dynamic form.
 */
#region NameSpaces
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Transact.Coupons.Infos;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;

using Galmelio.Transact.Inventory.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
#endregion
namespace Galmelio.Transact.Coupons.Managers
{
    /// <summary>
    /// The class that manages operations related to coupon
    /// </summary>
    internal class CouponManager : BaseManager, ICouponManager
    {

 
        #region Select Methods
		/// <summary>
        /// To get coupons autocomplete
        /// </summary>
        /// <param name="request">Standard Select Request object</param>
        ///<param name="term">term to filter, if it is null returns all rows. </param>
		///<param name="authtoken">authtoken is input parameter for select method</param>
        /// <returns>List of coupons autocomplete</returns>
		[SelectMethod(AppName = "transact", ModuleName = "coupons", 
                    PackageName = "galmelio", MethodName = "getcouponsautcomplete", 
                    UniqueName = "galmelio_transact_coupons_getcouponsautocomplete", 
                    ApiName = "get coupons autocomplete", 
                    Description = "get coupons autocomplete", 
                    ParamName1 ="term", ParamName2 ="authtoken")]
		public async Task<SelectResponse<List<Option>>> GetCouponsAutoCompleteAsync(Unibase.Platform.Data.SelectRequest request, string term, string authtoken)
		{
            // Rows are narrowed by the term on the coupon name below; a null or empty term
            // returns every coupon apart from any filters already on the request.
            var select = new Select()
				.Columns("CouponId")
				.Columns("CouponName")
             	.From("GalmelioTransact_Coupons");

            // The query selects only CouponId and CouponName, so in the loop below column 0 is the
            // id and column 1 is the name.
            var dt = await GetDataTableAsync(request, select);
	        var tabledata = JsonHelper.ToJson(dt);
        	var json = System.Text.Json.JsonSerializer.Serialize(tabledata);

			string result = json;
			var options =new List<Option>();
    	    var model=new List<AutoCompleteProperty>();
    	    foreach (DataRow dr in dt.Rows)
    	    {
        	    // The term is matched as a case-insensitive substring of the name. For example,
        	    // "sum" keeps "Summer10" and drops "Winter5". A null or empty term keeps every
        	    // row.
        	    if (!string.IsNullOrEmpty(term) && dr[1].ToString().IndexOf(term, StringComparison.OrdinalIgnoreCase) < 0)
        	        continue;
        	    // The values are read by column position, so reordering the Columns calls above
        	    // would swap id and text.
        	    var autocompletes=new AutoCompleteProperty() { AutoCompleteIdColumn=dr[0].ToString(),AutoCompleteTextColumn=dr[1].ToString()};
        	    model.Add(autocompletes);
    	    }
    	    // Each option gets the name as its first two arguments and the id as the third.
    	    if(model.Count>0)
        		options = model.Select(row => new Option(row.AutoCompleteTextColumn ,row.AutoCompleteTextColumn, row.AutoCompleteIdColumn.ToString())).ToList();
			else
			{

				// When no row survives the filter, the list holds a single placeholder option with
				// empty strings. Callers therefore always receive at least one entry and must not
				// treat it as a real coupon.
				options.Add(new Option("No item found","",""));

			}

            var autoCompleteoption = new SelectResponse<List<Option>>
			 {
		            Result = options
			 };
        return autoCompleteoption;
			}

		/// <summary>
        /// To get setting rules
        /// </summary>
        /// <param name="request">Standard Select Request object</param>
        ///<param name="BranchId">BranchId is input parameter for select method</param>
        ///<param name="LobId">LobId is input parameter for select method</param>
        ///<param name="SettingName">SettingName is input parameter for select method</param>
        ///<param name="CouponTypeId">CouponTypeId is input parameter for select method</param>
        /// <returns>setting rules list</returns>
		public async Task<SelectResponse<Json>> GetCouponSettingAsync(Unibase.Platform.Data.SelectRequest request, long BranchId,long LobId,string SettingName,int CouponTypeId)
		{
		           
            var select = new Select()
				.AllColumns()
				.From("GalmelioTransact_CouponSettings");
            // Builds on any filter the caller already set and writes it back into the same request
            // at the Filter call below. A request reused for a later query keeps these conditions.
            var exp = request.Filter();
            // A LobId of zero means no line-of-business condition is added.
            if(LobId != 0)
            exp &= Exp.Eq("LobId", LobId);		
            // The setting name is always compared, unlike the two numeric arguments.
            exp &= Exp.Eq("SettingName", SettingName);
            // A CouponTypeId of zero skips the coupon type condition.
            if(CouponTypeId != 0)
            exp &= Exp.Eq("CouponTypeId", CouponTypeId);
            request.Filter(exp);
		    // The query text comes from the select built above, and the table name is left empty,
		    // so GetJsonAsync runs this text with the request's filter and sort.
		    var options = new SelectOptions
		    {
		        DefaultSort = "CouponSettingId",
		        Parameters = null,
		        Query = select.ToString(),
		        __TableName = ""
		    };
		    	// Sets the order so the highest CouponSettingId comes first.
		    	request.SortBy(new SortList
                {
                     new Sort("CouponSettingId", SortOrder.Desc)
                   });
		        var data = await GetJsonAsync(request,"", options);
		    return data;
        }

		/// <summary>
        /// To Get Adjusted Redeemed Coupons List
        /// </summary>
        /// <param name="request">Standard Select Request object</param>
        ///<param name="CouponId">CouponId is input parameter for select method</param>
        /// <returns>List of Adjusted Redeemed Coupons</returns>
		public async Task<SelectResponse<Json>> GetAdjustedRedeemedCouponsAsync(Unibase.Platform.Data.SelectRequest request, long CouponId)
		{
		           
            var select = new Select()
				.AllColumns()
				.From("GalmelioTransact_CouponsRedeemed");
            var exp = request.Filter();
            // DeleteCouponAsync treats any row returned for this coupon as an adjustment that
            // blocks deletion.
            exp &= Exp.Eq("CouponId", CouponId);
            request.Filter(exp);
		    var options = new SelectOptions
		    {
		        DefaultSort = "CouponRedeemId",
		        Parameters = null,
		        Query = select.ToString(),
		        __TableName = ""
		    };
		    	request.SortBy(new SortList
                {
                     new Sort("CouponRedeemId", SortOrder.Desc)
                   });
		        // The same request is shared with GetCouponAsync in DeleteCouponAsync. Its filter
		        // then already holds a CouponId condition when this call adds another one on the
		        // same id.
		        var data = await GetJsonAsync(request,"", options);
		    return data;
        }

		/// <summary>
        /// To Get Coupon Details
        /// </summary>
        /// <param name="request">Standard Select Request object</param>
        ///<param name="CouponId">CouponId is input parameter for select method</param>
        /// <returns>Coupon Details</returns>
		public async Task<SelectResponse<Json>> GetCouponAsync(Unibase.Platform.Data.SelectRequest request, long CouponId)
		{
		           
            var select = new Select()
				.AllColumns()
				.From("GalmelioTransact_Coupons");
            var exp = request.Filter();
            // Adds the key condition to whatever filter the request carries, so a shared request
            // accumulates conditions across calls.
            exp &= Exp.Eq("CouponId", CouponId);
            request.Filter(exp);
		    var options = new SelectOptions
		    {
		        DefaultSort = "CouponId",
		        Parameters = null,
		        Query = select.ToString(),
		        __TableName = ""
		    };
		    	request.SortBy(new SortList
                {
                     new Sort("CouponId", SortOrder.Desc)
                   });
		        var data = await GetJsonAsync(request,"", options);
		    return data;
        }

		#endregion

		#region Action Methods


		#region DeleteCoupons

        /// <summary>
        /// To delete Coupon information
        /// </summary>
        /// <param name="request">Standard Action Request object</param>
        /// <param name="Id">Numeric identifier of the Coupon object to be deleted</param>
        /// <returns>Success Response if the delete is successful; otherwise False</returns>
        [ActionMethod(AppName = "transact", ModuleName = "coupons", PackageName = "unibase", MethodName = "deletecoupon", UniqueName = "unibase_tarnsact_coupons_deletecoupon", ApiName = "delete coupon", Description = "delete coupon by couponid", ParamName1 = "couponid")]
        public async Task<ActionResponse> DeleteCouponAsync(Unibase.Platform.Data.ActionRequest request, long Id)
        {
        // Commit happens only when this call started the transaction. Under an outer transaction,
        // the caller decides whether the delete is kept.
        using (var requestTrans = await request.BeginTransactionAsync())
        {

			// One select request is reused for both lookups, so the CouponId conditions from the
			// first call stay in its filter for the second.
			var srequest = SelectRequest.FromRequest(request);
			var Couponinfo = await GetCouponAsync(srequest,Id);
			var data =await GetAdjustedRedeemedCouponsAsync(srequest,Id);	

			// An empty string means no redemption rows came back. Any row leads to the 417 error
			// before anything is deleted.
			if (data.Result.Data !="") 
		      {
				var couponreddemInfo = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);
				if(couponreddemInfo.Count >0){
		  		// Returning here leaves the using block without reaching the commit.
		  		return ActionResponse.CreateErrorResponse("417", "This Coupon is already adjusted and cannot be deleted");
		  		}
		      }
		    // The delete runs only when the coupon lookup returned data. The success response
		    // below is returned either way.
		    if(Couponinfo.Result.Data != null){
		        string __TableName = "GalmelioTransact_Coupons";
		        string __PkColumn = "CouponId";
		        // The table and key names are fixed strings; only the id travels as the @PkId
		        // parameter.
		        string sql = "DELETE FROM " + __TableName + " WHERE " + __PkColumn + "=@PkId";
		        var parameters = new List<Parameter> {new Parameter("@PkId", Id)};
		        var connection =  GetConnectionAsync(request);
		        var returnvalue = await _dbContext.ExecuteAsync(connection,sql, InstructionType.Sql, parameters);
		    }
		    // The commit is skipped when an outer caller owns the transaction.
		    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
        }
		    return ActionResponse.CreateSuccessResponse("Coupon deleted successfully");

		}
		#endregion




		/// <summary>
        /// To Generate Coupons
        /// </summary>
        /// <param name="request">Standard Action Request object</param>
        /// <param name="offers">Coupon offers to generate coupons for</param>
        /// <param name="SerialNos">Stock serial numbers that receive coupons</param>
        /// <param name="GenerationDate">Date of the generated coupons</param>
        /// <returns>Generates Coupons Based on CouponsOffer Details</returns>
        public async Task<ActionResponse> GenerateCouponsAsync(ActionRequest request,List<CouponOffer> offers,List<Stock> SerialNos,DateTime GenerationDate)
        {
                    // The select request is shared by the form, app, stage and series lookups
                    // below.
                    var srequest = SelectRequest.FromRequest(request);
                    var dynManager = DependencyConfig.Resolve<IFormManager>();


                         // The form is found by unique name. Its installed-app id selects the
                         // active series, and its form id is the target of each save.
                         var Coupon_Form = await dynManager.GetFormAsync(srequest,"Galmelio_Paybacks_Apps_Coupons_CreateCoupon");
                         long CouponForm = Coupon_Form.Result.FormInstalledAppId;
                         long CouponFormId = Coupon_Form.Result.FormId;

                        // A stageId left at zero means stock rows keep their stage; it becomes
                        // non-zero only when the serial numbers app is installed.
                        long stageId =0;
                        var appmanager = DependencyConfig.Resolve<IAppManager>();
                        var stagemanager = DependencyConfig.Resolve<IStageManager>();         
                        SelectResponse<Stage> stage =new SelectResponse<Stage>();       
                        var installedapp = await appmanager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
                        if(installedapp.Result != null)
                        {
                           // Takes the first stage of that installed app; its id is written to
                           // every stock row below.
                           stage = await stagemanager.GetFirstStageAsync(srequest,installedapp.Result.InstalledAppId,1);
                           stageId = stage.Result.StageId;  
                        }


                                var seq = DependencyConfig.Resolve<ISeriesManager>(); 



                            foreach (var offer in offers)
                            {

                                // Maps a serial's position within this offer to its lucky value.
                                // Positions without a key get no lucky value.
                                var dictionary = new Dictionary<int, decimal>();
                                var Key = 0;
                                
                                foreach(var rValues in offer.Randomvalues)
                                {
                                   // The slot count is this value's percentage of the serial
                                   // count. For example, 40 serials at 25% give 10 slots. Keys run
                                   // on across values, so the first value takes positions 0 to 9
                                   // and the next value starts at 10.
                                   var noofCodes=Convert.ToInt32((SerialNos.Count*rValues.Percentage)/100);
                                   var value =rValues.Value;
                                   for(int i=0;i<noofCodes;i++)
                                   {
                                    // Keys are consecutive integers, so Add never meets a
                                    // duplicate. If the percentages total more than 100, the extra
                                    // keys are never reached.
                                    dictionary.Add(Key, value);
                                    Key ++;
                                   }
                                   
                                }
                                // The position restarts for each offer, so every offer hands out
                                // its lucky values from the first serial again.
                                var SNoCount =0;
                                foreach(var Serial in SerialNos)
                                {

                                    // Every serial is given stock status 1, and this update is
                                    // repeated once per offer.
                                    var Updatestocks = new Update("galmeliotransact_stocks")
                                    .Value("stockstatusid", 1)
                                    .Where(Exp.Eq("stockid", Serial.StockId));
                                    var stockUpdateRes = await _repository.ExecuteAsync(request,Updatestocks);
                                    // The stage update is a separate statement, run only when a
                                    // first stage was found.
                                    if(stageId != 0)
                                    {
                                    var Stagestocks = new Update("galmeliotransact_stocks")
                                    .Value("stageid", stageId)
                                    .Where(Exp.Eq("stockid", Serial.StockId));
                                     var stockStageRes = await _repository.ExecuteAsync(request,Stagestocks);
                                    }

                                    long CouponId=0;

                                    //******************Coupon sequence generation***************
                                    //    <summary> getting series code for requested series id from server</summary>
                                    var activeseries = await seq.GetActiveSeriesAsync(srequest,CouponForm);
                                    var GetSeriesId = activeseries.Result.SeriesId;	
                                    // A fresh code is drawn for each coupon, dated today rather
                                    // than GenerationDate.
                                    var seqResponse =await seq.GenerateSeriesCodeAsync(request, new GenerateSeries { SeriesId = GetSeriesId, TransactionDate = DateTime.Today,TableName="Galmeliopaybacks_coupons",SeriesColumnName="couponno" });
                                    // A series error stops generation at once. Later serials and
                                    // offers are not processed, and work already done in this call
                                    // is not undone here.
                                    if (seqResponse.Status == ResponseStatus.Error)
                                        return ActionResponse.CreateErrorResponse("1", seqResponse.Message);
                        
                                    var SeriesCode = seqResponse.Result.SeriesCode;
                                    //******************Coupon sequence generation***************

                                     var randomCouponValue =0m;
                                     // Looks up the lucky value by this serial's position. A
                                     // missing key yields the default 0m; for example, position 12
                                     // with only 10 keys gets no lucky value.
                                     randomCouponValue = dictionary.Where(val => val.Key == SNoCount).Select(val => val.Value).FirstOrDefault();
                                     SNoCount++;

                                        dynamic exobj = new ExpandoObject();
                                        exobj.couponid = CouponId;
                                        exobj.couponno = SeriesCode;
                                        // The coupon value is the sum of four parts. For example,
                                        // base 100, discount 20, lucky 50 and incentive 10 give
                                        // 180.
                                        exobj.couponvalue = offer.Basevalue + offer.Discount + randomCouponValue + offer.SpecialIncentive;
                                        exobj.itemid =Serial.ItemId;
                                        exobj.itemname =Serial.SKU + " - " + Serial.ItemName;
                                        exobj.planid =offer.PlanId;
                                        exobj.planname =offer.PlanName;
                                        exobj.couponname =offer.PlanName;
                                        exobj.statusid = 2;
                                        exobj.ref1 = Serial.SerialNo;
                                        exobj.refid1 = Serial.StockId;
                                        exobj.ref2 = Serial.CurrentParentName;
                                        exobj.refid2 = Serial.CurrentParentId;
                                        exobj.ref3 = offer.ContactGroup;
                                        exobj.refid3 =offer.IncludedTags;
                                        // Validity runs ExpireDays from the generation date, not
                                        // from today.
                                        exobj.validitydate =GenerationDate.AddDays(offer.ExpireDays);
                                        exobj.couponpoints =offer.Basevalue;
                                        exobj.stageid =0;
                                        exobj.basevalue =offer.Basevalue;
                                        exobj.discountvalue =offer.Discount;
                                        exobj.luckycouponvalue =randomCouponValue;
                                        exobj.incentivevalue =offer.SpecialIncentive;
                                        exobj.coupondate = GenerationDate;
                                         // With no form id the record is built but never saved,
                                         // and the loop still reports success.
                                         if(CouponFormId != 0){
                                            // The save gets a new request that carries only the
                                            // caller's identity.
                                            var request1 = new ActionRequest { Identity = request.Identity };

                           var dyndata = await dynManager.SaveDynFormAsync(request1, CouponFormId, exobj);
                           var dynjson = dyndata;
                                        }

                                }
                            }
                    // Reached only when no series call failed. The message does not say how many
                    // coupons were saved.
                    return  ActionResponse.CreateSuccessResponse("coupons generated successfully");
		}	
		#endregion





    }
}

/*
 * Redeems a scanned coupon for a contact inside one database transaction. It first works out the
 * contact, either from the first JSON tag or from the restricted user's own organization contact,
 * and rejects contacts that are not confirmed or are deactivated. It then loads the coupon from
 * the active table, or falls back to the coupon table, validates it, and adds incentive and
 * discount values when the contact's tags match the coupon's tag lists. Next it creates or updates
 * the contact's payout request, enforces country limits, marks the coupon redeemed in both coupon
 * tables and saves a wallet entry with one payout line. After commit it reloads the active coupon
 * and returns it; rollback and commit run only when StartedLocal is set, so a caller that owns the
 * transaction ends it itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Unibase.Data;
using Newtonsoft.Json;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Infos;
using Galmelio.Paybacks.Infos;
using Unibase.Platform.Managers;
using Unibase.Data.Enums;
using Newtonsoft.Json.Linq;
using Unibase.Platform.Objects.Infos;
using Galmelio.CRM.Tasks;
 
using Galmelio.Paybacks.Managers;
using Unibase.Platform.Notifications.Email.AppSmtps.Managers;
 
using Unibase.Platform.Entities.Workflow.Procedures.Managers;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Numerator.Infos;
using Unibase.Platform.Notifications.Sms;
using Unibase.Platform.Notifications.Sms.AppSmss.Managers;      
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM;
using Unibase.Platform.Objects.Managers;
using System.Data;
using Galmelio.CRM.Managers;
using Galmelio.Transact.Wallets.Managers;
using Galmelio.Transact.Wallets.Infos;
using Galmelio.Transact.Wallets.Requests;
using Galmelio.Transact.Payments.Enums;
using Unibase.Platform.Entities.Workflow.Managers;
using Unibase.Platform.Entities.Workflow.Infos;
using Unibase.Platform.Forms.Infos.Sections;
using Galmelio.Paybacks.Requests;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Paybacks.Infos.Customers.Enums;

namespace Galmelio.Paybacks.Managers
{
    public partial interface ISchemeManager
    {
        /// <summary>
        /// Redeems couponno for the contact described by the first tags entry, which must be a JSON
        /// object carrying Value and IsScannedCoupon.
        /// </summary>
        Task<ActionResponse> ScanCouponAsync(RequestTransaction request , List<string> tags, string couponno);
    }

    internal partial class SchemeManager : BaseManager, ISchemeManager
    {

        /// <summary>
        /// Every step shares the one SelectRequest built from request, so filters set on it late in
        /// the method carry into the final reload.
        /// </summary>
        public async Task<ActionResponse> ScanCouponAsync(RequestTransaction request, List<string> obj, string couponno)
        {
            // An empty list is rejected before any transaction is opened, so nothing needs rolling
            // back here.
            if (obj.Count == 0)
            {
                return ActionResponse.CreateErrorResponse("417", "Please select contact");
            }
            // Holds the success payload; it stays a bare object if the reloaded coupon is not
            // found.
            object guid = new object();
            using (var transaction = await request.BeginTransactionAsync())
            {
            Galmelio.Paybacks.Infos.ActiveCoupon actcpninfo;
            SelectRequest sel = SelectRequest.FromRequest(request);
            string[] param = new string[obj.Count];
            // Only the first entry is read. For {"Value":"1520","IsScannedCoupon":"true"}, orgid
            // becomes 1520 and isscannedcoupon becomes true; a non-numeric Value makes
            // Convert.ToInt64 throw.
            dynamic tag = JObject.Parse(obj[0]);
            var orgid = Convert.ToInt64(tag["Value"].ToString());
            var isscannedcoupon = Convert.ToBoolean(tag["IsScannedCoupon"].ToString());
            // For restricted users, the tag's Value is overridden by the OrgId of the user's own
            // contact when one is found.
            if (request.Identity.IsRestrictedUser){
                var resolve = DependencyConfig.Resolve<IOrgContactManager>();
                var contactInfo = await resolve.GetOrgContactAsync(sel, request.Identity.UserId);
                if(contactInfo.Result != null)
                      orgid = contactInfo.Result.OrgId;
            }
            var res = DependencyConfig.Resolve<IOrganizationManager>();
            var result = await res.GetOrganizationByIdAsync(sel, orgid);
            // When no organization is found the stage and status checks are skipped, and only the
            // orgid zero check below still applies.
            if (result.Result != null)
            {
                var organization = result.Result;
                // The comparison is upper-cased, so "Confirmed" and "confirmed" both pass.
                if(organization.StageStatusName.ToUpper() != "CONFIRMED"){
                      if(transaction.StartedLocal)
                            await request.RollbackTransactionAsync();
                      return ActionResponse.CreateErrorResponse("417", "Contact not confirmed");
                }
                // An organization with StatusId 2 is refused with the deactivated message.
                if(organization.StatusId == 2){
                      if(transaction.StartedLocal)
                            await request.RollbackTransactionAsync();
                      return ActionResponse.CreateErrorResponse("417", "Contact Deactivated");
                }
            }
            // Catches a tag Value of 0 that no restricted-user lookup replaced.
            if(orgid == 0)
            {
                if(transaction.StartedLocal)
                    await request.RollbackTransactionAsync();
                return ActionResponse.CreateErrorResponse("417", "Please select contact");
            }
            
            List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();

                // The active-coupon table is tried first; the plain coupon table is only a
                // fallback.
                var res10 = await GetActiveCouponByCouponNoAsync(sel, couponno);
                actcpninfo = res10.Result;
                if (actcpninfo == null)
                {
                    var res11 = await GetCouponByCouponNoAsync(sel, couponno);
                    var cpninfo = res11.Result;
                    if(cpninfo == null)
                    {
                        if(transaction.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse("", "Invalid Coupon");
                    }
                    // The JSON round trip copies same-named properties from the coupon record into
                    // an ActiveCoupon; any property that has no counterpart keeps its default
                    // value.
                    actcpninfo = JsonConvert.DeserializeObject<Galmelio.Paybacks.Infos.ActiveCoupon>(JsonConvert.SerializeObject(cpninfo));
                } 
                long cpnid = actcpninfo.CouponId;
               
                // validatecouponAsync decides redeemability, and its error response is handed back
                // unchanged.
                var valid = await validatecouponAsync(actcpninfo);
                if(valid.Status == ResponseStatus.Error){
                    if(transaction.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return valid;
                }

                var resolveb = DependencyConfig.Resolve<Unibase.Platform.Forms.Managers.ITagManager>();
                SelectResponse<List<TagItem>> selresponse1 = new SelectResponse<List<TagItem>>();
                // Loads the tags attached to the contact; these drive the incentive and discount
                // matching below.
                selresponse1 = await resolveb.GetTagItemsByRefIdAsync(sel, orgid);
                                
                
                // A contact with no tags cannot redeem any coupon.
                if(selresponse1.Result.Count==0){

                  return ActionResponse.CreateErrorResponse("417", "Contact Tag not found");

                }

              // The base value plus the lucky value form the starting total, for example 10 + 5 =
              // 15.
              var TotalValue = actcpninfo.Basevalue + actcpninfo.LuckyCouponValue;
              decimal incentive = 0;
              decimal discount = 0;
              if(actcpninfo!= null)
              {
                  // A comma is appended to each tag list before the substring test below, which
                  // checks each contact tag name against the whole list string.
                  actcpninfo.SpDiscountContactTags = actcpninfo.SpDiscountContactTags + ",";
                  actcpninfo.DiscountContactTags = actcpninfo.DiscountContactTags + ",";
              if(!String.IsNullOrEmpty(actcpninfo.SpDiscountContactTags) && actcpninfo.IncentiveValue > 0){
                    // If any contact tag appears in the special list, the incentive is added. For
                    // example, tag "Gold" in "Gold,Silver," with IncentiveValue 3 raises 15 to 18.
                    if(selresponse1.Result.Exists(x=>actcpninfo.SpDiscountContactTags.Contains(x.TagName))){
                        incentive = actcpninfo.IncentiveValue;
                        TotalValue = TotalValue + actcpninfo.IncentiveValue;
                    }
              }
              if(!String.IsNullOrEmpty(actcpninfo.DiscountContactTags) && actcpninfo.DiscountValue > 0){
                    // A matching discount tag also adds to TotalValue rather than reducing it.
                    // Continuing the example, a discount of 2 raises 18 to 20.
                    if(selresponse1.Result.Exists(x=>actcpninfo.DiscountContactTags.Contains(x.TagName))){
                        discount = actcpninfo.DiscountValue;
                        TotalValue = TotalValue + actcpninfo.DiscountValue;
                    }
              }
            }
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            var formmanager= DependencyConfig.Resolve<IFormManager>();
            var seriesmanager = DependencyConfig.Resolve<ISeriesManager>();
            var _walletmanager = DependencyConfig.Resolve<IWalletManager>();
            var appmanager = DependencyConfig.Resolve<IAppManager>();
            var _stagemanager = DependencyConfig.Resolve<IStageManager>();
            var _itemmanager = DependencyConfig.Resolve<IItemManager>();
            var form = await formmanager.GetFormAsync(sel, "Galmelio_Paybacks_Apps_Coupons_CreateCoupon");
            // Reads the contact's wallet whose refguid is '0'; the wallet saved at the end uses
            // RefGuid "0" as well, so later scans find the same record.
            string walletquery = "select c.contactname,w.walletid,w.walletvalue as walletvalue,w.consumedvalue as consumedvalue from galmeliotransact_wallets w inner join galmeliocrm_contacts c on w.contactid=c.contactid where  w.refguid ='0' and w.contactid=@contactid";
            parameters.Add(new Unibase.Data.Parameter("@contactid", orgid));
            var wallet = await _dbContext.GetTableAsync(GetConnectionAsync(sel),walletquery,InstructionType.Text,parameters);
            long walletid =0;
            decimal walletvalue = 0;
            decimal consumedwalletvalue =0;
            // With no wallet row, walletid and both amounts stay 0 and the save further down
            // receives a wallet id of 0.
            if(wallet != null && wallet.Rows.Count > 0){
                walletid = Convert.ToInt64(wallet.Rows[0]["walletid"]);
                walletvalue = Convert.ToDecimal(wallet.Rows[0]["walletvalue"]);
                consumedwalletvalue = Convert.ToDecimal(wallet.Rows[0]["consumedvalue"]);
            }

               var installedappresp = await appmanager.GetInstalledAppAsync(sel, "Galmelio_Paybacks_Coupons_Coupons_App_Coupons");
            string stagename = "Redeemed";
            // Looks up the coupon app's Redeemed stage; if it is missing, the coupon is written
            // with stage id 0 and an empty stage name.
            var stageresp = await _stagemanager.GetStageByStageStatusAsync(sel,installedappresp.Result.InstalledAppId,stagename);
            dynamic stageid = 0;
            string geostage ="";
            if(stageresp.Result != null){
            stageid = stageresp.Result.StageId;
            geostage = stageresp.Result.StageName;
            }
            List<Galmelio.Transact.Wallets.Requests.WalletPayout> walletpayoutlist = new List<Galmelio.Transact.Wallets.Requests.WalletPayout>();
            decimal MKPoints = 0;
            decimal MFPoints = 0;
            decimal PlanPoints=0;
            string systemnotes="";
            if(actcpninfo != null)
            {
            
              var paymentapp1 = await appmanager.GetInstalledAppAsync(sel, "Galmelio_Extension_Transact_PayoutRequest_App_PayoutRequest");

                  // The payout request app must be installed, otherwise the redemption is aborted.
                  if(paymentapp1.Result == null)
                  {
                        if(transaction.StartedLocal)
                              await request.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse("", "Payout Request App Not Found...");
                  }
                  var paymentapp = await appmanager.GetInstalledAppAsync(sel, paymentapp1.Result.InstalledAppId);
                        
                  var ss = "authenticaddedtowallet";
                  var authenticogeostage = await _stagemanager.GetStageByStageStatusAsync(sel,paymentapp.Result.InstalledAppId,ss);
                  // Fetches an existing payout request for this contact; the payout id, if any,
                  // links the wallet payout line to it.
                  dynamic existingPayout = await _walletmanager.GetPayoutRequestAsync(sel,DateTime.UtcNow,orgid,1);
                  long payoutrequestid = 0;
                  // Formatting DateTime.UtcNow as yyyy/MM/dd and parsing it back drops the time
                  // part. A new request's value is the wallet balance plus TotalValue.
                  var wpquest = new Galmelio.Transact.Wallets.Requests.WalletPayoutRequest(){ WalletId =walletid,ContactId=orgid,PayoutRequestDate = Convert.ToDateTime(DateTime.UtcNow.ToString("yyyy/MM/dd")),WalletValue =walletvalue+TotalValue,RequestType = PaymentRequestType.TaskPoints};
                  if(authenticogeostage.Result != null)
                        wpquest.StageId = authenticogeostage.Result.StageId;
                  // An existing request with a non-zero id is updated, and its stored value grows
                  // by this coupon's total, for example 40 + 20 = 60. A request whose id is 0 is
                  // left unsaved, and payoutrequestid stays 0.
                  if(existingPayout.Result != null){
                  if(existingPayout.Result.PayoutRequestId != 0){
                        wpquest.PayoutRequestId=existingPayout.Result.PayoutRequestId;
                        payoutrequestid = Convert.ToInt64(existingPayout.Result.PayoutRequestId);
                        wpquest.WalletValue = TotalValue+Convert.ToDecimal(existingPayout.Result.WalletValue);

                        // This flag is set on the shared request, so it also applies to every
                        // later save that uses the same request.
                        request.DisableEventLog = true;
                        var resp = await _walletmanager.SaveWalletPayoutRequestAsync(request,wpquest);
                  }
                  }else{
                        // With no existing request, a new one is saved, and its generated id is
                        // kept for the payout line.
                        wpquest.PayoutRequestId =0;
                        var resp = await _walletmanager.SaveWalletPayoutRequestAsync(request,wpquest);
                        var respo = resp.Result;
                        if(respo != null){
                              payoutrequestid = Convert.ToInt64(respo.PayoutRequestId);
                        }
                  }
                // An empty list or "0" means the coupon has no country limit.
                if(!string.IsNullOrEmpty(actcpninfo.appliedcountries) && actcpninfo.appliedcountries != "0"){
                        Exp sss = Exp.EqColumns("galmeliocrm_contacts.defaultaddressid","galmeliocrm_contactaddress.contactaddressid");
                        Exp naturala = Exp.EqColumns("galmeliocrm_contactaddress.stateid","galmeliocrm_states.stateid");
                        Exp naturalb = Exp.EqColumns("galmeliocrm_countries.countryid","galmeliocrm_states.countryid");
                        var ww = Exp.Eq("galmeliocrm_contacts.contactid",orgid);
                        // Resolves the contact's country through default address, then state, then
                        // country.
                        var query = new Unibase.Data.Sql.Select().Columns("galmeliocrm_countries.countryid","galmeliocrm_countries.countryname")
                              .From("galmeliocrm_contacts").InnerJoin("galmeliocrm_contactaddress",sss).InnerJoin("galmeliocrm_states",naturala).InnerJoin("galmeliocrm_countries",naturalb).Where(ww);
                        List<Unibase.Data.Parameter> paramscheck = new List<Unibase.Data.Parameter>();
                        paramscheck.Add(new Unibase.Data.Parameter("@galmeliocrm_contacts.contactid",orgid));
            var datatable = await GetDataTableAsync(sel,query,paramscheck);
                    // If the contact has no address chain, the query returns no row and the
                    // country check is skipped.
                    if(datatable != null && datatable.Rows.Count > 0){
                        string countryid = datatable.Rows[0]["countryid"].ToString();
                        string countryname = datatable.Rows[0]["countryname"].ToString();
                        // Country ids are compared as trimmed strings. For example, "1, 4" accepts
                        // country id 4 and rejects 7.
                        if(!actcpninfo.appliedcountries.Split(',').Select(x => x.Trim()).Contains(countryid)){
                              if(transaction.StartedLocal)
                                    await request.RollbackTransactionAsync();
                              return ActionResponse.CreateErrorResponse("417", "Scanned coupon is not valid for "+countryname);
                        }
                  }
                  }
          
            // The same column set is written to both coupon tables so the two records agree after
            // redemption.
            var cpnupdate = new Update("galmeliopaybacks_coupons");
            var cpnupdateint = new Update("galmeliopaybacks_coupons_active");
            var columns = new Dictionary<string, object>();
            columns.Add("appliedcontactid", orgid);
            columns.Add("redeemedby", request.Identity.UserId);
            columns.Add("isredeemed", true);
            columns.Add("stageid", stageid);
            columns.Add("stagename",geostage);
            columns.Add("statusid",1);
            columns.Add("couponid",cpnid);
            columns.Add("payoutdate",DateTime.UtcNow);
            columns.Add("couponvalue",TotalValue);
            columns.Add("redeemeddate",DateTime.UtcNow);
            columns.Add("incentivevalue",incentive);
            columns.Add("discountvalue",discount);
            columns.Add("lastupdatedby",request.Identity.UserId);
            columns.Add("lastupdateddate",DateTime.UtcNow);
            
            // Records whether the coupon came from a scan, taken from the tag's IsScannedCoupon
            // flag.
            columns.Add("isscannedcoupon",isscannedcoupon);
            cpnupdate.Values(columns)
            .Where(Exp.Eq("couponid", cpnid));
              
               // The main coupon table is updated first; the active table is touched only if that
               // update succeeds, and a failure in either rolls back.
               var pointsres =  await BaseManager._repository.ExecuteAsync(request,cpnupdate);
            if(pointsres.Status == ResponseStatus.Success){
                cpnupdateint.Values(columns)
            .Where(Exp.Eq("couponid", cpnid));
               var aa =  await BaseManager._repository.ExecuteAsync(request,cpnupdateint);
               if(aa.Status != ResponseStatus.Success){
                    if(transaction.StartedLocal)
                        await request.RollbackTransactionAsync();
                     return ActionResponse.CreateErrorResponse("417", "Failed to update coupon");
               }
            }else{
                  if(transaction.StartedLocal)
                        await request.RollbackTransactionAsync();
                  return ActionResponse.CreateErrorResponse("417", "Failed to update coupon");
            }
            // The whole total is booked under MFPoints. An ItemDivision of 1 copies it to MKPoints
            // and 2 copies it to PlanPoints; any other value, or a missing item, leaves both at 0.
            MFPoints = TotalValue;
            var sub = await _itemmanager.GetItemAsync(sel,Convert.ToInt64(actcpninfo.ItemId)); 
            if(sub.Result != null)
            {
                    if (sub.Result.ItemDivision == 1)
                    {    
                        MKPoints = MFPoints;
                    }      
                    if (sub.Result.ItemDivision == 2)
                    {
                        PlanPoints = MFPoints;
                    }  
            }
            // The previous filter is replaced, not combined, by a RefId filter on the coupon's
            // item.
            var filterList1 =  sel.Filter();
            filterList1 =  Exp.Eq(TagItem.Property.RefId.ToString(), Convert.ToInt64(actcpninfo.ItemId));
            sel.Filter(filterList1);

                systemnotes = "";
                // The item's tag names are joined with commas into the wallet's system notes; no
                // result leaves them empty.
                SelectResponse<List<TagItem>> selresponse2 = await GetListAsync<TagItem>(sel);
                
                if(selresponse2.Result!=null)
                {
                    
                List<string> tagnames = selresponse2.Result.Select(x => x.TagName).ToList();
                systemnotes = string.Join(",", tagnames);
                }

          // Builds one payout line for this coupon, with the coupon id carried in InvoiceItemId
          // and the payout request id linking it to the request saved above.
          Galmelio.Transact.Wallets.Requests.WalletPayout pp =  new Galmelio.Transact.Wallets.Requests.WalletPayout()
                        {
                            WalletId   = walletid,
                            WalletValue = TotalValue,
                            ItemId = actcpninfo.ItemId,
                            PlanId = actcpninfo.Planid,
                            InvoiceItemId = cpnid, 
                            ManufacturingTotalPoints = MKPoints, 
                            MarketingTotalPoints = PlanPoints, 
                            Notes ="couponno:"+ actcpninfo.CouponNo,
                            PayoutDate = DateTime.UtcNow,  
                            PayoutRequestId = payoutrequestid,
                            BaseValue = actcpninfo.Basevalue,
                            IncentiveValue = incentive,
                            LuckyCouponValue = actcpninfo.LuckyCouponValue,
                            DiscountValue= discount
                        };  

                        walletpayoutlist.Add(pp);

            // The new wallet balance is the old balance plus MFPoints; ConsumedValue is carried
            // over unchanged.
            Galmelio.Transact.Wallets.Requests.Wallet walletinfo = new Galmelio.Transact.Wallets.Requests.Wallet()
                        {
                            WalletId   = walletid,
                            ContactId = orgid,
                            WalletValue = walletvalue + MFPoints,
                            WalletTypeId = 10,
                            AppliedTypeId = 1,
                            ConsumedValue  = consumedwalletvalue,
                            IsSystemGenerated  = false, 
                            LedgerId = orgid,  
                            LobId = 1, 
                            RefDate = DateTime.Now,  
                            WalletStatusId = 2,
                            SystemStatusId  = 1,
                            WalletDate = DateTime.Now.Date,
                            Description = "Coupon Submitted With Value:"+MFPoints.ToString()+" on "+DateTime.Now.ToString("yyyy/MM/dd"),
                            SystemNotes = systemnotes,   
                            RefGuid="0"       
                        }; 
            // The wallet and its payout line are saved together, so a failure rolls back the
            // coupon updates made above as well.
            var resdsf = await _walletmanager.SaveWalletPayoutsAsync(request,walletinfo,walletpayoutlist);
            if(resdsf.Status == ResponseStatus.Error){
                  if(transaction.StartedLocal)
                        await request.RollbackTransactionAsync();
                  return ActionResponse.CreateErrorResponse("417", "Failed to save wallet payout");
            }
            // The commit happens before the reload, so the returned coupon reflects the redeemed
            // state.
            if(transaction.StartedLocal)
            await request.CommitTransactionAsync();

                            // Adds a CouponNo condition to the filter that sel already carries
                            // from the item-tag lookup.
                            var scquery = sel.Filter();
                              scquery &= Exp.Eq(ActiveCoupon.Property.CouponNo.ToString(),couponno);
                              sel.Filter(scquery);
                                var s=  await GetSingleAsync<ActiveCoupon>(sel);

                                // Incentive and discount are set on the returned object from the
                                // values computed here, not from what the reload read.
                                if(s.Result != null)
                                {
                                    s.Result.IncentiveValue = incentive;
                                    s.Result.DiscountValue = discount;
                                    guid = s.Result;
                                }

            return ActionResponse.CreateSuccessResponse("Coupon Redemeed",guid);
             }
            }

              return ActionResponse.CreateSuccessResponse("Coupon Redemeed",guid);

        }
    }
}

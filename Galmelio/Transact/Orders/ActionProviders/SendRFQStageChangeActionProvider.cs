/*
 * When an indent moves to a stage whose reference status is 4, creates one purchase quotation per
 * supplier contact named in the indent's RFQ rows, by filling the dynamic quotation form and
 * saving it through the form manager. OnChangingAsync first resolves the quotation form and its
 * active series, failing early if either is missing. It then loads the target stage, the indent,
 * the aggregated RFQ contact ids and, for each contact, its RFQ items and organization details.
 * Any other target stage, a missing stage or indent, or RFQ data with no usable contact ids ends
 * in a plain success response.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Estimates.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Managers;

namespace Galmelio.Transact.Orders.ActionProviders
{
    internal class SendRFQStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Orders.SendRFQStageChangeActionProvider";
        public string FormActionName => "RFQStageChange";

        public string Description => " Add Quotation From RFQ";
        public int ActionType => 1;
        public UniqueKey UniqueId => Actions.RFQStageChange;
        public Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }

        /// <summary>
        /// Returns an error response for a missing form, series, RFQ data or organization, or for a
        /// failed save; otherwise returns a success response.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var VersionGuid = obj.Versionguid;
            var OldId = obj.OldId;
            var NewId = obj.NewId;
            int ContactId = 0;
            // One select request built from the action request is reused for every manager call
            // and data-table query below.
            var srequest = SelectRequest.FromRequest(request);
            List<EstimateItem> estimateitems = new List<EstimateItem>();
            var _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            var _ContactManager = DependencyConfig.Resolve<IContactManager>();
            var _stageManager = DependencyConfig.Resolve<IStageManager>();
            var _indentManager = DependencyConfig.Resolve<IOrderManager>();
            var _formManager = DependencyConfig.Resolve<IFormManager>();
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            // The form and series are checked before the stage is looked at, so a missing
            // quotation form or series rejects every stage change, not only the one that creates
            // quotations.
            var FormUniqueId = "Galmelio_Extension_Transact_PurchaseEstimate_App_PurchaseEstimate_CreatePurchaseEstimate";
            var formInfo = await _formManager.GetFormAsync(srequest, FormUniqueId);
            if (formInfo.Result == null)
            {
                return ActionResponse.CreateErrorResponse("1", "Quotation Form not found");
            }
            // Series are listed for the quotation form's installed app, and only the first one in
            // the list is used, for every quotation created below.
            var _SeriesInfo = await _seriesManager.GetActiveSeriesListAsync(srequest, 0, formInfo.Result.FormInstalledAppId);
            if (_SeriesInfo.Result == null || _SeriesInfo.Result.Count == 0)
            {
                return ActionResponse.CreateErrorResponse("1", "No Series Found");
            }
            var stageInfo = await _stageManager.GetStageAsync(srequest, NewId);
            if (stageInfo.Result != null)
            {
                int RefStatus = stageInfo.Result.RefStatusId;

                // Only a target stage with reference status 4 leads to quotation creation; any
                // other status goes straight to the final success response.
                if (RefStatus == 4)
                {
                    // The new quotations are placed in the stage returned by this call for the
                    // quotation form's app.
                    var stage = await _stageManager.GetFirstStageAsync(srequest, formInfo.Result.FormInstalledAppId, 1);

                    var IndentInfo = await _indentManager.GetPurchaseIndentAsync(srequest, VersionGuid);
                    if (IndentInfo.Result != null)
                    {
                        // string_agg folds the contact id of every RFQ row under the indent's
                        // items into one comma-joined string; with no RFQ rows the aggregate is
                        // null, which is reported as an error naming the target stage.
                        var select = new Select()
                           .Columns("string_agg(rfq.contactid,',') as contactids")
                           .From("galmeliotransact_purchaseindentrfq rfq")
                           .InnerJoin("galmeliotransact_purchaseindentitems pii", Exp.EqColumns("pii.purchaseindentitemid", "rfq.purchaseindentitemid"))
                           .Where("pii.purchaseindentid", IndentInfo.Result.PurchaseIndentId);
                        var ContactIds = await _dbContext.ExecuteScalarAsync<string>(GetConnectionAsync(request), select.ToString(), Unibase.Data.Enums.InstructionType.Sql, select.GetParameters(SqlDialect.Default()));
                        if (ContactIds == null)
                        {
                            return ActionResponse.CreateErrorResponse("1", "RFQ not exists, cannot move Indent to '" + stageInfo.Result.StageName + "' stage");
                        }
                        // A single contactid value may itself hold several ids joined by '|', so
                        // pipes become commas before splitting, and empty pieces and repeats are
                        // dropped. Example: "12,15|18,12" becomes "12,15,18,12" and then {12, 15,
                        // 18}, giving three quotations. If nothing remains, no quotation is made
                        // and the final success response is returned.
                        var DistinctContacts = ContactIds.Replace('|', ',').Split(',').Where(x => !string.IsNullOrEmpty(x)).Distinct().ToArray();
                        if (DistinctContacts.Length > 0)
                        {
                            // Int64.Parse throws on any piece that is not a whole number, so a
                            // malformed id ends the action with an exception rather than an error
                            // response.
                            Int64[] Distinct_Contacts = Array.ConvertAll(DistinctContacts, x => Int64.Parse(x));
                            foreach (var contactid in Distinct_Contacts)
                            {
                                // The list is shared across iterations and cleared for each
                                // contact, so that each quotation carries only that contact's RFQ
                                // items.
                                estimateitems.Clear();
                                // Rows are filtered by the indent id and by a LIKE on
                                // rfq.contactid with the contact id as the pattern, to fetch that
                                // contact's quantities and items.
                                var data = new Select()
                                .Columns("rfq.qty, pii.itemid")
                                .From("galmeliotransact_purchaseindentrfq rfq")
                                .InnerJoin("galmeliotransact_purchaseindentitems pii", Exp.EqColumns("pii.purchaseindentitemid", "rfq.purchaseindentitemid"))
                                .Where("pii.purchaseindentid", IndentInfo.Result.PurchaseIndentId)
                                .Where(Exp.Like("rfq.contactid", contactid.ToString()));
                                var Items = await GetDataTableAsync(srequest, data, data.GetParameters(SqlDialect.Default()));
                                EstimateItem estimateitem = new EstimateItem();
                                // With no matching rows the quotation is still saved, with an
                                // empty item list.
                                if (Items.Rows.Count > 0)
                                {
                                    for (int i = 0; i < Items.Rows.Count; i++)
                                    {
                                        // Column 0 is rfq.qty and column 1 is pii.itemid, matching
                                        // the order given in the Columns call.
                                        estimateitem = new EstimateItem
                                        {
                                            Quantity = Convert.ToDecimal(Items.Rows[i].ItemArray[0]),
                                            ItemId = Convert.ToInt64(Items.Rows[i].ItemArray[1])
                                        };
                                        estimateitems.Add(estimateitem);
                                    }
                                }

                                // Supplier details for the contact, such as addresses, currency,
                                // terms and template, come from the order manager for a
                                // PurchaseEstimate; a null result stops the whole action with that
                                // call's message.
                                var OrgInfo = await _indentManager.GetDetailsAsync(srequest, contactid, 0, Enums.OrderType.PurchaseEstimate, false);
                                if (OrgInfo.Result != null)
                                {
                                    // Keys are the quotation form's field names. estimateid and
                                    // estimateitemid are 0 and estimateno is empty, and every date
                                    // field is set to today's UTC date.
                                    IDictionary<string, object> expando = new ExpandoObject();
                                    expando.Add("indentid", IndentInfo.Result.PurchaseIndentId);
                                    expando.Add("organizationid", contactid);
                                    expando.Add("orgcontactid", OrgInfo.Result.OrgContactId);
                                    expando.Add("companyid", IndentInfo.Result.CompanyId);
                                    expando.Add("seriesid", _SeriesInfo.Result[0].SeriesId);
                                    expando.Add("lobid", OrgInfo.Result.LobId);
                                    expando.Add("salespersonid", OrgInfo.Result.SalesPersonId);
                                    expando.Add("billingaddressid", OrgInfo.Result.BillFromAddressId);
                                    expando.Add("shippingaddressid", OrgInfo.Result.ShipFromAddressId);
                                    expando.Add("branchid", OrgInfo.Result.BillingAddressId);
                                    expando.Add("shipfromaddressid", OrgInfo.Result.ShippingAddressId);
                                    expando.Add("consultantid", OrgInfo.Result.ConsultantId);
                                    expando.Add("paymenttermid", OrgInfo.Result.PaymentTermId);
                                    expando.Add("expecteddeliverydate", DateTime.UtcNow.Date);
                                    expando.Add("istaxinclusive", false);
                                    expando.Add("terms", OrgInfo.Result.Description);
                                    expando.Add("description", OrgInfo.Result.Description);
                                    expando.Add("currencyid", OrgInfo.Result.CurrencyId);
                                    expando.Add("conversionrate", OrgInfo.Result.ConversionRate);
                                    expando.Add("estimateno", "");
                                    expando.Add("estimateid", 0);
                                    expando.Add("estimateitemid", 0);
                                    expando.Add("estimatedate", DateTime.UtcNow.Date);
                                    expando.Add("estimatetypeid", 8);
                                    expando.Add("pricecodeid", OrgInfo.Result.PriceCodeId);
                                    expando.Add("taxamount", OrgInfo.Result.TaxAmount);
                                    expando.Add("discountamount", OrgInfo.Result.DiscountAmount);
                                    expando.Add("scrapdiscountamount", OrgInfo.Result.ScrapDiscountAmount);
                                    expando.Add("stageid", stage.Result.StageId);
                                    expando.Add("refno", OrgInfo.Result.RefNo);
                                    expando.Add("duedate", DateTime.UtcNow.Date);
                                    expando.Add("refdate", DateTime.UtcNow.Date);
                                    expando.Add("invoicedate", DateTime.UtcNow.Date);
                                    expando.Add("estimatestatusid", 0);
                                    expando.Add("estimatevaliddate", DateTime.UtcNow.Date);
                                    expando.Add("templateid", OrgInfo.Result.TemplateId);
                                    expando.Add("paymentmethodid", OrgInfo.Result.PaymentMethodId);
                                    // Items are passed as a JSON string serialized from the
                                    // EstimateItem list rather than as a list.
                                    expando.Add("EstimateItems", JsonSerializer.Serialize(estimateitems));
                                    // A failed save returns at once; quotations already saved for
                                    // earlier contacts in the loop are not undone here.
                                    var res = await _formManager.SaveDynFormAsync(request, formInfo.Result.FormId, expando as ExpandoObject);
                                    if (res.Status == ResponseStatus.Failure)
                                    {
                                        return ActionResponse.CreateErrorResponse("1", res.Message);
                                    }
                                }
                                else
                                {
                                    return ActionResponse.CreateErrorResponse("1", OrgInfo.Message);
                                }
                            }
                            // Reached only after a quotation has been saved for every distinct
                            // contact.
                            return ActionResponse.CreateSuccessResponse("Indent Stage Changed Successfully","");
                        }


                    }
                }

            }
            return ActionResponse.CreateSuccessResponse("1", "Stage Changed Successfully.");
        }

    }
}

/*
 * Copies an existing estimate into a new one by saving its header and lines through the matching
 * create form. It also supplies single-record lookups for estimates and estimate lines, a
 * discount-leverage check and a line total. Most lookups AND their condition onto the request's
 * current filter and write the result back with request.Filter(exp), so the SelectRequest passed
 * in stays narrowed afterwards. GetEstimateItemByParentIdAndItemIdAsync instead replaces the
 * filter outright. DuplicateEstimateAsync chains these lookups on one SelectRequest built from the
 * ActionRequest, and runs the form save inside the request's transaction.
 */
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Orders.Enums;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Managers;

namespace Galmelio.Transact.Estimates.Managers;

internal partial class EstimateManager
{
    /// <summary>
    /// Runs SELECT MAX(estimateItemIndex) over the estimate's lines and reads it as an int, so it
    /// gives the highest line index rather than a row count. For example, lines indexed 1, 2 and 5
    /// yield 5, not 3.
    /// </summary>
    public async Task<int> GetEstimateItemsCountAsync(SelectRequest srequest, long EstimateId)
    {
        var _selectQuery = new Unibase.Data.Sql.Select()
                    .SelectMax("estimateItemIndex")
                    .From(new[] { "galmeliotransact_estimateitems" })
                    .Where("estimateid", EstimateId);
        var _itemsMaxIndex = await _dbContext.ExecuteScalarAsync<int>(GetConnectionAsync(srequest), @_selectQuery.ToString(), Unibase.Data.Enums.InstructionType.Text, _selectQuery.GetParameters());
        return _itemsMaxIndex;
    }
    /// <summary>
    /// Loads the source estimate and its lines, then picks the create form by estimate type. It
    /// fills a field-name-to-value dictionary in the shape the form expects and saves it through
    /// SaveDynFormAsync. The new estimate is then read back by the id the save returns. Each
    /// failure returns an error response with code "1" before anything is committed.
    /// </summary>
    [ActionMethod(ModuleName = "estimate", UniqueName = "galmelio_transact_estimates_duplicateestimate", MethodName = "duplicateestimate", PackageName = "galmelio", AppName = "transact", Description = "duplicateestimate", ParamName1 = "estimateid", ApiName = "duplicateestimate")]
    public async Task<ActionResponse<Estimate>> DuplicateEstimateAsync(ActionRequest request, long EstimateId)
    {

        // The transaction is committed further down only when this call started it (StartedLocal);
        // when a caller already holds one, committing is left to that caller.
        using var requestTrans = await request.BeginTransactionAsync();
        SelectRequest srequest = SelectRequest.FromRequest(request);
       
        // Create Estimate
        var _formManager = Unibase.Dependency.DependencyConfig.Resolve<IFormManager>();
        // The sales estimate create form is the default; an EstimateTypeId of exactly 8 switches
        // to the purchase estimate form, and any other type keeps the sales form.
        string FormUniqueId = "Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate_CreateForm";
        var EstimateInfo = await GetEstimateAsync(srequest, EstimateId);

        if (EstimateInfo.Result == null)
        {
            return ActionResponse<Estimate>.CreateErrorResponse("1", "Estimate not Found");
        }
        if (EstimateInfo.Result.EstimateTypeId == 8)
        {
            FormUniqueId = "Galmelio_Extension_Transact_PurchaseEstimate_App_PurchaseEstimate_CreatePurchaseEstimate";
        }
        // The form's FormId is needed by SaveDynFormAsync, so a missing form stops the copy before
        // any data is written.
        SelectResponse<Unibase.Platform.Forms.Infos.Form> formInfo = await _formManager.GetFormAsync(srequest, FormUniqueId);
        if (formInfo.Result == null)
        {
            return ActionResponse<Estimate>.CreateErrorResponse("1", "Estimate Form not Found");
        }
        var EstimateItemsInfo = await _GetEstimateItemAsync(srequest, EstimateId);
        // Zeroing the line ids makes the form save the copied lines as new rows under the new
        // estimate instead of rewriting the source estimate's lines.
        EstimateItemsInfo.Result.ForEach(x => x.EstimateItemId = 0);
        string EstimateNo = "";

        // The keys are the form's field names, and SaveDynFormAsync receives this object cast back
        // to ExpandoObject. Header values come from the source estimate, but the identifying and
        // workflow fields (estimateno, estimateid, estimateitemid, stageid) are reset so the form
        // creates a fresh record.
        IDictionary<string, object> expando = new System.Dynamic.ExpandoObject();

        expando.Add("organizationid", EstimateInfo.Result.OrganizationId);
        expando.Add("orgcontactid", EstimateInfo.Result.OrgContactId);
        expando.Add("companyid", EstimateInfo.Result.CompanyId);
        expando.Add("seriesid", EstimateInfo.Result.SeriesId);
        expando.Add("lobid", EstimateInfo.Result.LobId);
        expando.Add("salespersonid", EstimateInfo.Result.SalesPersonId);
        expando.Add("billingaddressid", EstimateInfo.Result.BillingAddressId);
        expando.Add("shippingaddressid", EstimateInfo.Result.ShippingAddressId);
        expando.Add("branchid", EstimateInfo.Result.BranchId);
        expando.Add("shipfromaddressid", EstimateInfo.Result.ShipFromAddressId);
        expando.Add("consultantid", EstimateInfo.Result.ConsultantId);
        expando.Add("paymenttermid", EstimateInfo.Result.PaymentTermId);
        expando.Add("expecteddeliverydate", EstimateInfo.Result.ExpectedDeliveryDate);
        expando.Add("istaxinclusive", EstimateInfo.Result.IsTaxInclusive);

        expando.Add("terms", EstimateInfo.Result.Terms);
        expando.Add("description", EstimateInfo.Result.Description);
        expando.Add("currencyid", EstimateInfo.Result.CurrencyId);
        expando.Add("conversionrate", EstimateInfo.Result.ConversionRate);
        //ID
        expando.Add("estimateno", "");
        expando.Add("estimateid", 0);
        expando.Add("estimateitemid", 0);
        expando.Add("estimatedate", EstimateInfo.Result.EstimateDate);
        expando.Add("estimatetypeid", EstimateInfo.Result.EstimateTypeId);

        expando.Add("pricecodeid", EstimateInfo.Result.PriceCodeId);
        expando.Add("taxamount", EstimateInfo.Result.TaxAmount);
        expando.Add("discountamount", EstimateInfo.Result.DiscountAmount);
        expando.Add("scrapdiscountamount", EstimateInfo.Result.ScrapDiscountAmount);
        expando.Add("stageid", 0);
        expando.Add("refno", EstimateInfo.Result.RefNo);
        expando.Add("duedate", EstimateInfo.Result.DueDate);
        expando.Add("refdate", EstimateInfo.Result.RefDate);
        expando.Add("invoicedate", EstimateInfo.Result.InvoicedDate);

        // The new estimate's estimatestatusid is taken from the source's RefStatusId property, not
        // from a status field of the same name.
        expando.Add("estimatestatusid", EstimateInfo.Result.RefStatusId);
        expando.Add("estimatevaliddate", EstimateInfo.Result.EstimateValidDate);
        expando.Add("templateid", EstimateInfo.Result.TemplateId);
        expando.Add("paymentmethodid", EstimateInfo.Result.PaymentMethodId);

        // Lines go to the form as a single JSON string under "EstimateItems", already carrying
        // EstimateItemId 0 from the reset above.
        expando.Add("EstimateItems", JsonSerializer.Serialize(EstimateItemsInfo.Result));

        ActionResponse res = await _formManager.SaveDynFormAsync(request, formInfo.Result.FormId, expando as System.Dynamic.ExpandoObject);
        // Failure is detected by comparing the status's text with "Error"; any other status
        // continues as success.
        if (res.Status.ToString() == "Error")
        {
            return ActionResponse<Estimate>.CreateErrorResponse("1", res.Message);
        }
        // res.Result is taken to hold the new estimate's id and is converted to long to load the
        // saved copy, which becomes the response payload.
        var DupEstimateInfo = await GetEstimateAsync(srequest, Convert.ToInt64(res.Result));
        if (DupEstimateInfo.Result != null)
        {
            EstimateNo = DupEstimateInfo.Result.EstimateNo;
        }

        if (requestTrans.StartedLocal)
            await request.CommitTransactionAsync();

        return ActionResponse<Estimate>.CreateSuccessResponse("Duplicate Estimate Created Successfully", DupEstimateInfo.Result);
    }
    /// <summary>
    /// Unlike the other lookups, this sets a brand-new filter, so any filter already on the request
    /// is dropped; it returns the single line matching both ParentId and ItemId.
    /// </summary>
    public async Task<SelectResponse<EstimateItem>> GetEstimateItemByParentIdAndItemIdAsync(SelectRequest request, long ParentId, long ItemId)
    {
        Exp exp = Exp.Eq(EstimateItem.Property.ParentId.ToString(), ParentId);
        exp &= Exp.Eq(EstimateItem.Property.ItemId.ToString(), ItemId);
        request.Filter(exp);
        SelectResponse<EstimateItem> info = await GetSingleAsync<EstimateItem>(request);
        return info;
    }
    /// <summary>
    /// Adds RefOpportunityId equality to the existing filter and returns a single estimate for that
    /// opportunity.
    /// </summary>
    public async Task<SelectResponse<Estimate>> GetEstimateByOpportunityIdAsync(SelectRequest request, long RefOpportunityId)
    {
        Exp exp = request.Filter();
        exp &= Exp.Eq(Estimate.Property.RefOpportunityId.ToString(), RefOpportunityId);
        request.Filter(exp);
        SelectResponse<Estimate> info = await GetSingleAsync<Estimate>(request);
        return info;
    }
    /// <summary>
    /// Exposed as the "getestimate" select API; it narrows the request's current filter to the
    /// given EstimateId and returns one estimate.
    /// </summary>
    [SelectMethod(ModuleName = "estimates", UniqueName = "galmelio_transact_estimates_getestimatebyid", MethodName = "getestimate", PackageName = "galmelio", AppName = "transact", Description = "get estimate details by estimateid", ParamName1 = "id", ApiName = "getestimate")]
    public async Task<SelectResponse<Estimate>> GetEstimateAsync(SelectRequest request, long Id)
    {
        Exp exp = request.Filter();
        exp &= Exp.Eq(Estimate.Property.EstimateId.ToString(), Id);
        request.Filter(exp);
        SelectResponse<Estimate> info = await GetSingleAsync<Estimate>(request);
        return info;
    }
    /// <summary>
    /// Same lookup keyed on the EstimateNo text instead of the numeric id.
    /// </summary>
    public async Task<SelectResponse<Estimate>> GetEstimateAsync(SelectRequest request, string EstimateNo)
    {
        Exp exp = request.Filter();
        exp &= Exp.Eq(Estimate.Property.EstimateNo.ToString(), EstimateNo);
        request.Filter(exp);
        SelectResponse<Estimate> info = await GetSingleAsync<Estimate>(request);
        return info;
    }
    /// <summary>
    /// Exposed as the "getestimateitem" API; it returns one line by its EstimateItemId, combined
    /// with any filter already on the request.
    /// </summary>
    [SelectMethod(ModuleName = "estimates", UniqueName = "galmelio_transact_estimates_getestimateitem", MethodName = "getestimateitem", PackageName = "galmelio", AppName = "transact", Description = "get estimateitems details by estimateitemid", ParamName1 = "estimateitemid", ApiName = "getestimateitem")]
    public async Task<SelectResponse<EstimateItem>> GetEstimateItemAsync(SelectRequest request, long Id)
    {
        Exp exp = request.Filter();
        exp &= Exp.Eq(EstimateItem.Property.EstimateItemId.ToString(), Id);
        request.Filter(exp);
        return await GetSingleAsync<EstimateItem>(request);
    }
    /// <summary>
    /// Matches a line by estimate, item and exchange flag, compared as a bool. Price and discount
    /// filters are added only when non-zero, so zero means "any value". For example, UnitPrice 0
    /// with DiscountPercent 5 matches any price with a 5 percent discount.
    /// </summary>
    private async Task<SelectResponse<EstimateItem>> _GetEstimateItemAsync(SelectRequest request, long EstimateId, long ItemId, bool IsExchangeItem, decimal UnitPrice, decimal DiscountValue, decimal DiscountPercent)
    {

        Exp exp = request.Filter();
        bool isexchange = false;
        if (IsExchangeItem) isexchange = true;

        exp &= Exp.Eq(EstimateItem.Property.EstimateId.ToString(), EstimateId);
        exp &= Exp.Eq(EstimateItem.Property.ItemId.ToString(), ItemId);
        exp &= Exp.Eq(EstimateItem.Property.IsExchangeItem.ToString(), isexchange);

        if (UnitPrice != 0) exp &= Exp.Eq(EstimateItem.Property.UnitPrice.ToString(), UnitPrice);
        if (DiscountPercent != 0) exp &= Exp.Eq(EstimateItem.Property.DiscountPercent.ToString(), DiscountPercent);
        if (DiscountValue != 0) exp &= Exp.Eq(EstimateItem.Property.DiscountValue.ToString(), DiscountValue);
        request.Filter(exp);
        return await GetSingleAsync<EstimateItem>(request);
    }
    /// <summary>
    /// This variant compares the exchange flag as 0/1 and always requires exact matches on
    /// ItemSerialNoId and Quantity. ItemSerialNoId is compared with the StockJournalType argument.
    /// </summary>
    private async Task<SelectResponse<EstimateItem>> _GetEstimateItemAsync(SelectRequest request, long EstimateId, long ItemId, bool IsExchangeItem, int StockJournalType, decimal Quantity)
    {

        Exp exp = request.Filter();
        int isexchange = 0;
        if (IsExchangeItem) isexchange = 1;

        exp &= Exp.Eq(EstimateItem.Property.EstimateId.ToString(), EstimateId);
        exp &= Exp.Eq(EstimateItem.Property.ItemId.ToString(), ItemId);
        exp &= Exp.Eq(EstimateItem.Property.IsExchangeItem.ToString(), isexchange);
        exp &= Exp.Eq(EstimateItem.Property.ItemSerialNoId.ToString(), StockJournalType);
        exp &= Exp.Eq(EstimateItem.Property.Quantity.ToString(), Quantity);
        request.Filter(exp);
        return await GetSingleAsync<EstimateItem>(request);
    }


    /// <summary>
    /// Returns a three-element list in a fixed order: the updated notes string, whether every line
    /// is within the user's leverage, and the estimate type as OrderType. Callers must read the
    /// elements by position.
    /// </summary>
    public async Task<List<Object>> LevarageValidation(SelectRequest srequest, long EstimateId)
    {

        SelectResponse<Estimate> estimate = await GetEstimateAsync(srequest, EstimateId);
        string notes = estimate.Result.SystemNotes;
        var isApproved = true;
        List<Object> ArrayObj = new List<object>();
        // Enum.Parse on the numeric text of EstimateTypeId yields the OrderType with that
        // underlying value.
        OrderType orderTypeName = (OrderType)Enum.Parse(typeof(OrderType), estimate.Result.EstimateTypeId.ToString());
        long EmployeeId = srequest.Identity.UserId;

        var _employeeLeverageManager = Unibase.Dependency.DependencyConfig.Resolve<Automation.Managers.IEmployeeLeverageManager>();
        // Leverage is looked up for the calling user (Identity.UserId) and the estimate's line of
        // business; with no leverage record, every line passes and isApproved stays true.
        var LeveragePercentInfo = await _employeeLeverageManager.GetEmployeeLeverageAsync(srequest, EmployeeId, estimate.Result.LobId);

        object estimateparameters = new Dictionary<string, object>();

        //Leverage Validation
        Exp exp = srequest.Filter();
        exp &= Exp.Eq(EstimateItem.Property.EstimateId.ToString(), EstimateId);
        srequest.Filter(exp);
        var EstimateItems = await GetListAsync<EstimateItem>(srequest);
        if (LeveragePercentInfo.Result != null)
        {
            decimal LeveragePercent = LeveragePercentInfo.Result.LeveragePercent;
            // Lines with a zero or negative UnitPrice are left out before the division, and lines
            // flagged IsFoc are also exempt. A line is flagged when either its percent discount or
            // its value discount, converted to a percentage of UnitPrice, exceeds the leverage.
            // For example, leverage 10, UnitPrice 200 and DiscountValue 30 gives 15 percent, which
            // is flagged.
            List<EstimateItem> LeverageExceededItems = EstimateItems.Result.Where(x => x.UnitPrice > 0).ToList().FindAll(x => ((x.DiscountPercent > LeveragePercent) || ((x.DiscountValue / x.UnitPrice) * 100 > LeveragePercent)) && (!x.IsFoc));
            if (LeverageExceededItems.Count > 0)
            {
                isApproved = false;
                // The message is appended to the existing SystemNotes; when those were null, the
                // result is a string starting with a space.
                notes = notes + " Leverage percent exceed, some item have the discount of more than your approved leverage of " + LeveragePercent.ToString() + "%.";
            }
        }

        var _values = new Dictionary<string, object>();
        _values = new Dictionary<string, object> {
            {"notes", notes},
        };

        // Whenever notes is non-null, it is written to the estimate's notes column, even if no
        // line exceeded the leverage.
        if (notes != null)
        {
            var result = new Unibase.Data.Sql.Update("galmeliotransact_estimates")
                        .Values(_values)
                        .Where(Exp.Eq("estimateid", EstimateId));
            ActionRequest arequest = ActionRequest.FromRequest(srequest);
            var res = await _repository.ExecuteAsync(arequest, result);
        }
        ArrayObj.Add(notes);
        ArrayObj.Add(isApproved);
        ArrayObj.Add(orderTypeName);

        return ArrayObj;
    }
    /// <summary>
    /// The result is the line's Quantity times UnitPrice, rounded away from zero by RoundHelper
    /// using the request's settings. For example, 3 × 12.50 gives 37.50 before rounding.
    /// </summary>
    private async Task<decimal> _GetTotalAsync(SelectRequest srequest, long EstimateItemId, decimal TotalDiscount = 0, decimal TotalTax = 0, decimal AfterDiscountAmount = 0, decimal CalculatedUnitPrice = 0)
    {
        TotalDiscount = 0;
        TotalTax = 0;
        AfterDiscountAmount = 0;

        var iteminfo = await GetEstimateItemAsync(srequest, EstimateItemId);

        decimal rowTotal = iteminfo.Result.Quantity * iteminfo.Result.UnitPrice;


        return Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, rowTotal);
    }


}

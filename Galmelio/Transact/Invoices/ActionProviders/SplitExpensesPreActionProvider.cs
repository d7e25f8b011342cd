/*
 * Validates a split-expense form submission before it is saved. It totals the split item amounts,
 * combining submitted amounts with the stored items of the same split expense, and rejects the
 * request when that sum exceeds the split total. ExecuteAsync takes one of two paths, depending on
 * whether the payload carries a SplitItems list or a single item's fields. It queries
 * SplitExpenseItems and SplitExpenses through the base class's GetListAsync and GetSingleAsync,
 * then compares the two results. On success it hands the request object back with the provider's
 * default primary key value.
 */
using Galmelio.Transact.Invoices.Infos;
using System.Dynamic;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Invoices.ActionProviders;


public class SplitExpensesPreActionProvider : BaseFormActionProvider, IFormActionProvider
{
    public string ControllerClass
    {
        get { return "Galmelio.Transact.Providers.ActionProviders.Invoices.SplitExpensesPreActionProvider"; }
    }

    public string FormActionName
    {
        get { return "Split Expenses"; }
    }

    public string Description
    {
        get { return "Split Expenses PreAction Provider"; }
    }

    public UniqueKey UniqueId
    {
        get { return Actions.SplitExpenses; }
    }

    public int ActionType
    {
        get { return 1; }
    }

    /// <summary>
    /// Returns an error with code "1" only when the split total is strictly below the item sum, so
    /// an equal sum passes. Example: a split total of 100, submitted items of 30 and 40 and other
    /// stored items of 25 give 95 and succeed; stored items of 35 would give 105 and fail.
    /// </summary>
    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        await Task.Delay(0);

        SelectRequest srequest = SelectRequest.FromRequest(request);

        var IdValue = providerObject.IdValue;

        var obj = providerObject.RequestObject;

        var docParametersList = providerObject.DocParametersList;

        long defaultPKValue = providerObject.DefaultPKValue;

        // The request object is read as a string-keyed dictionary so that payload fields can be
        // probed with ContainsKey.
        IDictionary<string, dynamic> dictObj = obj as IDictionary<string, dynamic>;

        decimal splitItemsum = 0;
        decimal splittotal = 0;

        if (dictObj.ContainsKey("SplitItems"))
        {
            // The SplitItems value is turned into text and parsed as a JSON array of dynamic
            // objects.
            dynamic splitItemObj = dictObj["SplitItems"].ToString();

            dynamic splitItemList = JsonHelper.DeserializeJson<List<ExpandoObject>>(splitItemObj);

            var expenseItemResult = new SelectResponse<List<SplitExpenseItems>>();
            SelectResponse<SplitExpenses> expenseResult = new SelectResponse<SplitExpenses>();

            long splitExpensesId = 0;
            List<long> submittedItemIds = new List<long>();

            if (dictObj.ContainsKey("splittotal"))
            {
                // This submitted total is only a starting value; a stored SplitExpenses record
                // found below replaces it.
                splittotal = Convert.ToDecimal(dictObj["splittotal"].ToString());
            }


            if (splitItemList != null && splitItemList.Count > 0) // Split Items are Provided 
            {
                foreach (var item in splitItemList)
                {
                    IDictionary<string, dynamic> dictObjItem = item as IDictionary<string, dynamic>;

                    if (dictObjItem.ContainsKey("splitexpenseid"))
                    {
                        // Each item overwrites the id, so the last item carrying splitexpenseid
                        // decides which split expense is queried.
                        splitExpensesId = Convert.ToInt64(dictObjItem["splitexpenseid"].ToString());
                    }

                    if (dictObjItem.ContainsKey("splititemid"))
                    {
                        // Submitted ids are gathered so that their stored copies are excluded
                        // below and not counted twice.
                        submittedItemIds.Add(Convert.ToInt64(dictObjItem["splititemid"].ToString()));
                    }

                    decimal splititemamount = 0;
                    // An item without splititemamount contributes zero.
                    if (dictObjItem.ContainsKey("splititemamount"))
                    {
                        splititemamount = Convert.ToDecimal(dictObjItem["splititemamount"].ToString());
                    }
                    splitItemsum += Convert.ToDecimal(splititemamount);
                }

                // With no split expense id, only the submitted amounts and the submitted total are
                // compared.
                if (splitExpensesId != 0)
                {

                    var exp = srequest.Filter();
                    exp &= Exp.Eq(SplitExpenseItems.Property.SplitExpenseId.ToString(), splitExpensesId);
                    foreach (var submittedItemId in submittedItemIds)
                    {
                        // Each submitted id adds a not-equal condition, AND-ed onto the split
                        // expense match.
                        exp &= !Exp.Eq(SplitExpenseItems.Property.SplitItemId.ToString(), submittedItemId);
                    }

                    srequest.Filter(exp);

                    // Stored items are added on top of the submitted ones, leaving out the
                    // stored items whose ids were submitted.
                    expenseItemResult = await GetListAsync<SplitExpenseItems>(srequest);

                    if (expenseItemResult.Result != null)
                    {
                        decimal ItemSum = Convert.ToDecimal(expenseItemResult.Result.ToList().Select(c=>c.SplitItemAmount).Sum());

                        splitItemsum += ItemSum;
                    }

                    var exp_e = srequest.Filter();
                    exp_e &= Exp.Eq(SplitExpenses.Property.SplitExpenseId.ToString(), splitExpensesId);

                    srequest.Filter(exp_e);

                    expenseResult = await GetSingleAsync<SplitExpenses>(srequest);

                    if (expenseResult.Result != null)
                    {
                        splittotal = expenseResult.Result.SplitTotal;
                    }
                }
            }
        }
        else // No Split Items 
        {
            // Without SplitItems the payload must carry all three fields, because the dictionary
            // indexer throws when any of them is missing.
            long splitExpensesId = Convert.ToInt64(dictObj["splitexpenseid"].ToString());
            long splitItemId = Convert.ToInt64(dictObj["splititemid"].ToString());
            decimal splititemamount = Convert.ToDecimal(dictObj["splititemamount"].ToString());

            var exp = srequest.Filter();

            exp &= Exp.Eq(SplitExpenseItems.Property.SplitExpenseId.ToString(), splitExpensesId);

            // The submitted item is excluded from the stored sum because its new amount is added
            // in its place.
            exp &= !Exp.Eq(SplitExpenseItems.Property.SplitItemId.ToString(), splitItemId);

            srequest.Filter(exp);

            var expenseItemResult = await GetListAsync<SplitExpenseItems>(srequest);

            // If the list result is null, splitItemsum stays zero and the submitted amount is not
            // counted.
            if (expenseItemResult.Result != null)
            {
                decimal ItemSum = expenseItemResult.Result.ToList().Select(c => c.SplitItemAmount).Sum();

                splitItemsum = splititemamount + ItemSum;
            }

            var exp_e = srequest.Filter();

            exp_e &= Exp.Eq(SplitExpenses.Property.SplitExpenseId.ToString(), splitExpensesId);

            srequest.Filter(exp_e);

            var expenseResult = await GetSingleAsync<SplitExpenses>(srequest);

            // In this path the split total comes only from the stored record; if none is found it
            // stays zero, so any positive item sum fails.
            if (expenseResult.Result != null)
            {
                splittotal = expenseResult.Result.SplitTotal;
            }
        }

        if (splittotal < splitItemsum)
        {
            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Sum of Split Item's Total should not be Greater Than Split Total");
        }
        
        var formAction_res = new FormActionResponse();
        // The request object is returned unchanged so that the form continues with the submitted
        // values.
        formAction_res.Obj = dictObj as ExpandoObject;
        formAction_res.PkValue = defaultPKValue;
        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);        
    }

    public List<UniqueKey> AppliedApps
    {
        get
        {
            // A new list is built on each read, holding only Actions.SplitExpenses.
            List<UniqueKey> list = new List<UniqueKey>
            {
                Actions.SplitExpenses
            };
            return list;
        }
    }
}

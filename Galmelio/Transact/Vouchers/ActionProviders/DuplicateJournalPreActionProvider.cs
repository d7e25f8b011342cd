/*
 * Builds the form data for duplicating a journal from the incoming request object. Fields found in
 * the request are copied into a new expando object under names with a "duplicate" prefix, and then
 * the stored journal with the requested id is loaded through the voucher manager. When that lookup
 * returns a journal, the request fields are also copied under their plain names with the id and
 * number blanked. Branch, journal type and both ledger ids are taken from the stored journal. The
 * expando is returned as the success payload along with the provider's default primary key value.
 */
using Galmelio.Transact.Vouchers.ActionProviders;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Dependency;
using Galmelio.Transact.Accounting.Managers;
using Keys = Unibase.Platform.Keys;


namespace Galmelio.Transact.Vouchers.ActionProviders
{
    public class DuplicateJournalPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Vouchers.DuplicateJournalPreActionProvider";

        public string FormActionName => "Pre Duplicate Journal";

        public string Description => "Journal DuplicatePreActionProvider";

        public Keys::UniqueKey UniqueId => Actions.DuplicatePreActionProvider;

        public int ActionType => (int)BaseEnum.FormActions.Controller;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic idValue = providerObject.IdValue;
            dynamic requestObject = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultpkvalue = providerObject.DefaultPKValue;
            var voucherMgr = DependencyConfig.Resolve<IVoucherManager>();
            var selectRequest = SelectRequest.FromRequest(request);

            // The request object is read as a string-keyed dictionary, so the cast throws if its
            // runtime type does not implement that interface.
            var paypal = (IDictionary<string, dynamic>)requestObject;

            dynamic eo1 = new ExpandoObject();
            // Keys are written through the dictionary view of eo1, while eo1 itself is the object
            // that gets returned.
            var d1 = (IDictionary<string, object>)eo1;

            // Each key is copied only when it is present, so a missing field is left out of the
            // result rather than set to null.
            if (paypal.ContainsKey("journaldate")) d1["duplicatejournaldate"] = paypal["journaldate"];
            if (paypal.ContainsKey("refdate")) d1["duplicaterefdate"] = paypal["refdate"];
            if (paypal.ContainsKey("notes")) d1["duplicatenarration"] = paypal["notes"];
            if (paypal.ContainsKey("VoucherEntries")) d1["duplicatejournalentries"] = paypal["VoucherEntries"];
            if (paypal.ContainsKey("recurtypeid")) d1["duplicaterecurtypeid"] = paypal["recurtypeid"];
            if (paypal.ContainsKey("refno")) d1["duplicaterefno"] = paypal["refno"];
            if (paypal.ContainsKey("seriesid")) d1["duplicateseriesid"] = paypal["seriesid"];
            if (paypal.ContainsKey("isautorecurring")) d1["duplicateisautorecurring"] = paypal["isautorecurring"];
            if (paypal.ContainsKey("issingleaccount")) d1["duplicateissingleaccount"] = paypal["issingleaccount"];
            if (paypal.ContainsKey("journalid")) d1["duplicatejournalid"] = paypal["journalid"];
            // journalentryid keeps its own name here, while recurjournalid below is written under
            // both the prefixed and the plain name.
            if (paypal.ContainsKey("journalentryid")) d1["journalentryid"] = paypal["journalentryid"];
            if (paypal.ContainsKey("recurjournalid")) d1["duplicaterecurjournalid"] = paypal["recurjournalid"];
            if (paypal.ContainsKey("recurjournalid")) d1["recurjournalid"] = paypal["recurjournalid"];
            if (paypal.ContainsKey("totalamount")) d1["duplicatetotalamount"] = paypal["totalamount"];
            if (paypal.ContainsKey("isdefaultnarration")) d1["duplicateisdefaultnarration"] = paypal["isdefaultnarration"];
            // Unlike the guarded copies above, this read needs journalid to be present and its
            // text to parse as a 64-bit integer. For example, "42" becomes 42, but a missing key
            // or non-numeric text throws before anything is returned.
            var journalIdString = Convert.ToInt64(paypal["journalid"].ToString());
            var voucherEntries = await voucherMgr.GetJournalAsync(selectRequest, journalIdString);
            // If no stored journal is returned, the result holds only the prefixed fields.
            if (voucherEntries.Result != null)
            {
                // These reads are unguarded, so every key listed here must exist in the request or
                // the indexer throws.
                d1["journaldate"] = paypal["journaldate"];
                d1["seriesid"] = paypal["seriesid"];
                d1["totalamount"] = paypal["totalamount"];
                // A zero id and an empty number leave the plain-named fields without an existing
                // journal identity, while duplicatejournalid still holds the source id.
                d1["journalid"] = 0;
                d1["journalno"] = "";
                d1["refdate"] = paypal["refdate"];
                d1["notes"] = paypal["notes"];
                d1["VoucherEntries"] = paypal["VoucherEntries"];
                d1["recurtypeid"] = paypal["recurtypeid"];
                d1["refno"] = paypal["refno"];
                d1["isautorecurring"] = paypal["isautorecurring"];
                d1["journalentryid"] = paypal["journalentryid"];
                d1["issingleaccount"] = paypal["issingleaccount"];
                d1["isdefaultnarration"] = paypal["isdefaultnarration"];
                // These four values come from the stored journal, not from the request.
                d1["branchid"] = voucherEntries.Result.BranchId;
                d1["journaltypeid"] = voucherEntries.Result.JournalTypeId;
                d1["firstledgerid"] = voucherEntries.Result.FirstLedgerId;
                d1["secondledgerid"] = voucherEntries.Result.SecondLedgerId;


            }

            var output = new FormActionResponse();
            output.Obj = eo1 as ExpandoObject;
            // The primary key comes from the provider object's default value, not from the journal
            // id read above.
            output.PkValue = defaultpkvalue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", output);
        }

        public List<Keys::UniqueKey> AppliedApps => new List<Keys::UniqueKey>() { };
    }
}

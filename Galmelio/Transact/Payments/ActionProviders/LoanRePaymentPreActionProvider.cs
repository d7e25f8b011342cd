/*
 * Records a loan repayment as a two-entry journal for the calling user's contact. The method first
 * gathers its inputs: the contact, a "Current assets" ledger for that contact, the active series
 * of the vouchers app and the repayment fields from the form object. It then asks the voucher
 * manager for a journal under the form's code. If one comes back, that journal's header is reused.
 * Otherwise a new header is built from the form values, the branch setting and the "Journals"
 * journal type. Both branches save the same pair of entries and stop with an error response if the
 * save fails; on success the form object is returned unchanged.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Unibase.Dependency;
using System.Dynamic;
using Unibase.Platform.Forms.Requests;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Platform.Series.Infos;

namespace Galmelio.Transact.Payments.ActionProviders
{
    /// <summary>
    /// The form action is identified by Actions.LoanRePayment and is offered only to the Payments
    /// app, as AppliedApps lists.
    /// </summary>
    internal class LoanRePaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.Payments.LoanRePaymentActionProvider";
            }
        }

        public string FormActionName
        {
            get
            {
                return "LoanRePayment";
            }
        }

        public string Description
        {
            get
            {
                return "LoanRePayment PreActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.LoanRePayment;
            }
        }


        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.Payments };
            }
        }

        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            var defReq = SelectRequest.FromRequest(request);
            IDictionary<string, object> keyValuePairs = obj;
            return ActionResponse<ExpandoObject>.CreateSuccessResponse("Sucess");
        }
        
        /// <summary>
        /// The lookups must run before the journal is built, because debitAccount, contactId and
        /// series_id feed both the header and the entries.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            var req = SelectRequest.FromRequest(request);
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;

            var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            var ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            var contactManager = DependencyConfig.Resolve<IContactManager>();
            var appManager = DependencyConfig.Resolve<IAppManager>();
            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            
            // Each of these stays 0 when its lookup returns nothing. journal_id is never
            // reassigned, so every entry is built with JournalId 0.
            long debitAccount = 0;
            int journalType = 0;
            long journal_id = 0;
            long series_id = 0;


            // The contact comes from the calling user's id, not from the form.
            // conatctResponse.Result is used without a null check, so a user with no contact
            // throws here.
            var conatctResponse = await contactManager.GetContactAsync(req, req.Identity.UserId);
            var contact = conatctResponse.Result;
            string ledgername = contact.ContactName;
            long contactId = contact.ContactId;

            // This may create a ledger named after the contact, so data can be written before any
            // form value is read or checked.
            var ledresponse = await ledgerManager.GetorCreateLedgerAsync(req, ledgername, "Current assets", "EB", contactId);

            var appname = "Galmelio_Extension_Transact_Vouchers_App_Vouchers";
            // If the vouchers app is not installed, the series lookup is skipped, and both
            // series_id and the header's InstalledAppId stay 0.
            var appresponse = appManager.GetInstalledAppAsync(req, appname).Result;

            // Only the response is checked for null. A response whose Result is null would throw
            // on the next line.
            if (ledresponse != null)
            {
                debitAccount = ledresponse.Result.LedgerId;
            }

            if (appresponse.Result != null)
            {
                var ser = await seriesManager.GetActiveSeriesAsync(req, appresponse.Result.InstalledAppId);
                if (ser.Result != null)
                {
                    series_id = ser.Result.SeriesId;
                }
            }

            var defaultPKValue = providerObject.DefaultPKValue;

            // Each field is read with the indexer and then ToString. A missing key throws
            // KeyNotFoundException and a null value throws NullReferenceException. The date and
            // number conversions use the current culture.
            IDictionary<string, dynamic> keyValuePairs = obj;
            var paymentid = Convert.ToString(keyValuePairs["code"].ToString());
            var loanamount = Convert.ToDecimal(keyValuePairs["repaymentamount"].ToString());
            var repaymentdate = Convert.ToDateTime(keyValuePairs["repaymentdate"].ToString());
            var paymentmode = Convert.ToInt64(keyValuePairs["paymentmode"].ToString());
            var depositaccount = Convert.ToInt64(keyValuePairs["depositaccountid"].ToString());
            var chequenumber = Convert.ToString(keyValuePairs["referencenumber"].ToString());

            // The form's code is used as the journal number. Whether this lookup returns a journal
            // decides which branch below saves.
            dynamic jlRes = await voucherManager.GetJournalAsync(req, paymentid);

            var journalTypes = await voucherManager.GetJournalTypesAsync(req);
            // The branch id comes from the user's "branchid" setting and is 0 only when Settings
            // is null. A missing setting would throw on SettingValue.
            long branchId = req.Identity.Settings == null ? 0 : Convert.ToInt64(req.Identity.GetSetting("branchid").SettingValue);
            if (journalTypes.Result.Count > 0)
            {
                // Find returns null when no type is named exactly "Journals", and reading
                // JournalTypeId then throws. An empty list leaves journalType at 0.
                journalType = journalTypes.Result.Find(o => o.JournalTypeName == "Journals").JournalTypeId;
            }

            Journal journal = new Journal();
            List<JournalEntry> journal_entries = new List<JournalEntry>();

            if (jlRes.Result != null)
            {
                journal = new Journal();
                journal.JournalId = jlRes.Result.JournalId;
                journal.FirstLedgerId = jlRes.Result.FirstLedgerId;
                journal.SecondLedgerId = jlRes.Result.SecondLedgerId;
                journal.TotalAmount = jlRes.Result.TotalAmount;
                journal.ContactId = jlRes.Result.ContactId;
                journal.JournalDate = jlRes.Result.JournalDate;
                journal.JournalNo = jlRes.Result.JournalNo;
                journal.RefNo = jlRes.Result.RefNo;
                journal.InstalledAppId = appresponse.Result != null ? appresponse.Result.InstalledAppId : 0;
                journal.JournalStatusId = 2;
                journal.BranchId = jlRes.Result.BranchId;
                journal.JournalTypeId = jlRes.Result.JournalTypeId;
                // Only InstalledAppId, the status and SeriesId are replaced. The form's date,
                // amount, reference and branch are not applied to the header in this branch.
                journal.SeriesId = series_id;

                journal_entries = new List<JournalEntry>
                {
                    new JournalEntry
                    {
                        // The sign of the amount picks the sides. For example, 300 gives the
                        // deposit account Credit 300 and the contact ledger Debit 300, while -300
                        // swaps them. Only the deposit entry carries the ContactId.
                        CanInclude = true,
                        JournalId = journal_id,
                        Credit = loanamount >= 0 ? loanamount : 0,
                        Debit = loanamount < 0 ? -loanamount : 0,
                        JournalEntryId = 0,
                        LedgerId = depositaccount,
                        ContactId = contactId,
                    },

                    new JournalEntry
                    {
                        CanInclude = true,
                        JournalId = journal_id,
                        Credit = loanamount < 0 ? -loanamount : 0 ,
                        Debit = loanamount >= 0 ? loanamount : 0,
                        JournalEntryId = 0,
                        LedgerId = debitAccount,
                    }
                 };
                      
                // The save receives the original ActionRequest, not the SelectRequest built from
                // it. An error status returns the manager's message.
                var response = await voucherManager.SaveJournalAsync(request, journal, journal_entries);
                if (response.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("error", response.Message);
                }

            }
            else
            {
               
                // The new header takes the deposit account as its first ledger and the contact
                // ledger as its second. The signed amount is the total, the code is the journal
                // number and the reference number is RefNo.
                journal = new Journal();
                journal.JournalId = 0;
                journal.FirstLedgerId = depositaccount;
                journal.SecondLedgerId = debitAccount;
                journal.TotalAmount = loanamount;
                journal.ContactId = contactId;
                journal.JournalDate = repaymentdate;
                journal.JournalNo = paymentid;
                journal.RefNo = chequenumber;
                journal.InstalledAppId = appresponse.Result != null ? appresponse.Result.InstalledAppId : 0;
                journal.JournalStatusId = 2; 
                journal.BranchId = branchId;
                journal.JournalTypeId = journalType;
                journal.SeriesId = series_id;

                journal_entries = new List<JournalEntry>
                {
                    new JournalEntry
                    {
                        // These entries repeat the pair built in the reuse branch, so a change to
                        // the sides or ledgers has to be made in both places.
                        CanInclude = true,
                        JournalId = journal_id,
                        Credit = loanamount >= 0 ? loanamount : 0,
                        Debit = loanamount < 0 ? -loanamount : 0,
                        JournalEntryId = 0,
                        LedgerId = depositaccount,
                        ContactId = contactId
                    },

                    new JournalEntry
                    {
                        CanInclude = true,
                        JournalId = journal_id,
                        Credit = loanamount < 0 ? -loanamount : 0 ,
                        Debit = loanamount >= 0 ? loanamount : 0,
                        JournalEntryId = 0,
                        LedgerId = debitAccount,
                    }
                 };
                  var response = await voucherManager.SaveJournalAsync(request, journal, journal_entries);
                  if (response.Status == ResponseStatus.Error)
                  {
                      return ActionResponse<FormActionResponse>.CreateErrorResponse("error", response.Message);
                  }
            }

            // The incoming form object goes back unmodified, together with the DefaultPKValue
            // taken from the provider object.
            var formActionResponse = new FormActionResponse();
            formActionResponse.Obj = obj;
            formActionResponse.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formActionResponse);
        }
    }
}

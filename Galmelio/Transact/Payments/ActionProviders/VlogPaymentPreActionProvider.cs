/*
 * Runs as the pre-payment trigger for the payments app. It reads the payment id, form fields,
 * payment type and journal entries from the request parameters, and resolves managers from the
 * loaders. It sums the cheque amounts and normalizes each journal entry's payment mode and cheque
 * details, recording a validation code as it goes. It derives an adjustment label from the
 * allocation items, then returns a newly constructed FormActionResponse.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Requests;
using Galmelio.CRM.Loaders;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Payments.Requests;
using Unibase.Core;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Apps;
using Unibase.Platform.Apps.Enums;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Enums;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Templates.Managers;
using JournalEntry = Galmelio.Transact.Accounting.Infos.JournalEntry;
using RequestJournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;
using JournalAlloc = Galmelio.Transact.Accounting.Requests.JournalAlloc;

namespace Galmelio.Transact.Payments.ActionProviders
{
    /// <summary>
    ///     Vlog PaymentPreActionProvider
    /// </summary>
    public partial class VlogPaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        ///     Vlog PaymentPre ControllerClass
        /// </summary>
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Payments.VlogPaymentPreActionProvider";

        /// <summary>
        ///     Vlog PaymentPre FormActionName
        /// </summary>
        public string FormActionName => "VlogPaymentPre";

        /// <summary>
        ///     Vlog PaymentPre Description
        /// </summary>
        public string Description => "VlogPayment Pre ActionProvider";

        /// <summary>
        ///     Vlog PaymentPre UniqueId
        /// </summary>
        public UniqueKey UniqueId => Actions.VlogPaymentsPreAction;

        /// <summary>
        ///     Vlog PaymentPre ActionType
        /// </summary>
        public int ActionType => (int)FormActionType.Trigger;



        /// <summary>
        ///     Engine executor for PaymentPre Action Provider
        /// </summary>
        /// <param name="request"></param>
        /// <param name="providerObject"></param>
        /// <returns></returns>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // param is replaced at once by request.Parameters, so every later member access
            // (paymentId, FormData, PaymentType, JournalEntries, AllocationItems) is resolved at
            // runtime against that object.
            dynamic param = new ExpandoObject();
            param = request.Parameters;
            var paymentId = Convert.ToInt64(param.paymentId);
            var docParamList = new List<DocParameter>();
            var customerId = 0L;
            var vendorId = 0L;

            var paymentMgr = PaymentLoader.PaymentManager(request);
            var ledgerMgr = PaymentLoader.LedgerManager(request);
            var voucherMgr = PaymentLoader.VoucherManager(request);
            var contactMgr = ContactLoader.ContactManager(request);
            var orgContactMgr = ContactLoader.OrgContactManager(request);
            var stageMgr = AppLoader.StageManager(request);
            var appMgr = AppLoader.AppManager(request);
            var seriesMgr = SeriesLoader.SeriesManager(request);
            var templateMgr = TemplateLoader.Manager(request);
            var addMgr = PlaceLoader.AddressManager(request);

            SelectRequest forminput = new SelectRequest();
            // FormData must be a dictionary holding every key read below; the indexer throws
            // KeyNotFoundException for any absent key, while a null value converts to 0 or an
            // empty string.
            IDictionary<string, object> inputDict = param.FormData;
            var id = Convert.ToInt64(inputDict["PaymentId"]);
            var paymentName = inputDict["PaymentModeName"].ToStringOrEmpty();
            var formId = Convert.ToInt64(inputDict["FormId"]);
            var dataStatus = Convert.ToInt32(inputDict["DataStatus"]);
            var defaultCurrencyId = Convert.ToInt64(inputDict["DefaultCurrencyId"]);
            var transrefNumber = inputDict["TransRefNumber"].ToStringOrEmpty();
            var docCategoryId = Convert.ToInt64(inputDict["DocCategoryId"]);
            var view = Convert.ToInt32(inputDict["ViewFlag"]);
            // Enum.Parse is case-sensitive and throws ArgumentException when the name matches no
            // PaymentType member.
            var paymentTypeId = (PaymentType)Enum.Parse(typeof(PaymentType), param.PaymentType);
            var financialYears = await FinanceParamLoader.FetchFinancialYears(request);
            // The as cast gives null unless JournalEntries really is a List of request journal
            // entries, and FindAll would then fail on null.
            var journalEntryCollection = param.JournalEntries as List<RequestJournalEntry>;
            var result = journalEntryCollection.FindAll(x => x.PaymentModeId == (int)PaymentMode.Cheque);
            // Only cheque entries are summed, using the PaymentModeId values as received, before
            // they are re-derived from names below; for example, a cheque of 500 and cash of 200
            // give 500.
            decimal totalPaymentAmount = result.Sum(l => l.PaymentAmount);
            var additionalAmount = decimal.Zero;
            var paymentModeId = 0;
            // Validation code: 1 means no cheque number, 2 means bank id 0, 3 means empty branch
            // and 4 means a zero amount; a later entry overwrites the code set by an earlier one.
            int flag = 0;

            var journalEntries = param.JournalEntries as List<RequestJournalEntry>;
            // ToList forces the lambda to run once per entry, in order, and each entry is modified
            // in place and returned as the same object.
            journalEntries = journalEntries.Select(x =>
            {
                // The numeric mode is rebuilt from PaymentModeName, which must name a PaymentMode
                // member or Enum.Parse throws.
                x.PaymentModeId = (int)Enum.Parse(typeof(PaymentMode), x.PaymentModeName.ToString());
                x.PaymentAmount = x.PaymentAmount;
                // Every pass stores the same cheque total, and paymentModeId ends up holding the
                // last entry's mode.
                additionalAmount = Convert.ToDecimal(totalPaymentAmount);
                paymentModeId = x.PaymentModeId;

                // This check runs before the cheque checks, so a zero-amount cheque with missing
                // details ends with flag 1, 2 or 3 rather than 4.
                if (x.PaymentAmount == 0)
                {
                    flag = 4; //if amount is zero..
                }

                if (x.PaymentModeId == (int)PaymentMode.Cheque)
                {
                    x.ChequeDate = Convert.ToDateTime(x.ChequeDate);
                    if (x.ChequeDate.ToString() == "")
                    {
                        var cdate = System.DateTime.Now;
                        x.ChequeDate = Convert.ToDateTime(cdate);
                    }
                    x.ChequeNo = x.ChequeNo;
                    x.BankBranch = x.BankBranch;
                    // BankName is expected to hold a numeric bank id, not a display name.
                    x.BankId = Convert.ToInt64(x.BankName);

                    // Only the first failing detail is recorded; for example, a cheque with a
                    // number but BankId 0 sets flag 2 and its branch is not checked.
                    if (x.ChequeNo.ToString() == "")
                    {
                        flag = 1;
                    }
                    else if (x.BankId == 0)
                    {
                        flag = 2;
                    }
                    else if (x.BankBranch.ToString() == "")
                    {
                        flag = 3;
                    }
                }

                return x;

            }).ToList();

            // paymentModeId is overwritten with the numeric value of CreditNote, whatever the
            // entries held.
            paymentModeId = (int)Enum.Parse(typeof(PaymentMode), "CreditNote".ToString());
            var additionalAmounts = decimal.Zero;
            var jvtotals = decimal.Zero;

            // param refers to the request's parameter object, so the normalized entries are
            // written back onto the request.
            param.JournalEntries = journalEntries;

            var AllocationItems = param.AllocationItems as List<JournalAlloc>;
            // The label is MISSOUT ADJ when any allocation item has AllocTypeId 3, and empty
            // otherwise.
            var missOut = AllocationItems.FindAll(x => x.AllocTypeId == 3).FirstOrDefault() == null ? "" : "MISSOUT ADJ";
            var cash = new decimal();
            var bank = new decimal();
            var adjust = new decimal();

            // The returned response is a new default object whatever flag value was reached.
            var formActionResponse = new FormActionResponse();
            return new ActionResponse<FormActionResponse>(formActionResponse);
        }

        /// <summary>
        ///     AppLink
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>
        {
            Actions.Payments,
        };
    }
}

using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;
using JournalAlloc = Galmelio.Transact.Accounting.Requests.JournalAlloc;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Vouchers.ActionProviders
{
    /// <summary>
    /// Form action that, when the request object carries the "istallyintegration" key, matches the
    /// incoming journal to an existing one, resolves every entry's ledger by name, converts signed
    /// payment amounts into debit or credit, and writes the adjusted entries back into the same
    /// request object.
    /// </summary>
    public class JournalIntegrationActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Vouchers.JournalIntegrationActionProvider";
        public string FormActionName => "JournalIntegration";
        public string Description => "JournalIntegration ActionProvider";
        public UniqueKey UniqueId => Actions.JournalIntegration;
        public int ActionType => 1;
        /// <summary>
        /// The request object from providerObject is changed in place and returned as the response
        /// object, together with DefaultPKValue. Processing stops with a "417" error response when
        /// the party ledger or any entry ledger cannot be found by name.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic idValue = providerObject.IdValue;
            var gridParams = providerObject.RequestObject;
            var docParams = providerObject.DocParametersList;
            var pkValue = providerObject.DefaultPKValue;
            ILedgerManager ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            IContactManager contactManager = DependencyConfig.Resolve<IContactManager>();
            IVoucherManager voucherManager = DependencyConfig.Resolve<IVoucherManager>();

            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> expandObj = providerObject.RequestObject;
            List<JournalEntry> journalEntries = new List<JournalEntry>();
            // Without the integration key, nothing is changed and the request object is returned
            // as received. With it, the reads below expect "remoteid", "partyledgername",
            // "journaltypename" and "VoucherEntries" to be present.
            if (expandObj.ContainsKey("istallyintegration"))
            {
                var remoteId = expandObj["remoteid"].ToString();
                // When a journal already exists for this remote id, its id is placed under
                // "journalid". Otherwise that key keeps whatever value it already had.
                var voucherResult = await voucherManager.GetJournalByRemoteIdAsync(selectRequest,remoteId);
                if (voucherResult.Result != null)
                {
                    expandObj["journalid"] = voucherResult.Result.JournalId;
                }
                decimal totalAmount = 0;
                var partyLedgerName = expandObj["partyledgername"].ToString();
                bool isVoucherEntry = true;
                var journalTypeName = expandObj["journaltypename"].ToString();

                // The name is compared with the Voucher enum member's name, so any other type name
                // marks the entry as a non-voucher entry.
                if (journalTypeName != ((JournalApplyType)JournalApplyType.Voucher).ToString())
                {
                    isVoucherEntry = false;
                }

                expandObj["isvoucherentry"] = isVoucherEntry;

                // The party ledger is checked before the entries are parsed, so an unknown party
                // name fails before any entry lookup.
                var parytLedgerInfo = await ledgerManager.GetLedgerAsync(selectRequest, partyLedgerName);
                long ledgerId = 0;
                if (parytLedgerInfo.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", partyLedgerName + " Ledger Does Not exist.");
                }
                var voucherObject = expandObj["VoucherEntries"].ToString();

                journalEntries = JsonHelper.DeserializeJson<List<JournalEntry>>(voucherObject);
                if (journalEntries.Count > 0)
                {
                    // Ledgers are resolved one by one, and the first unknown ledger name ends the
                    // whole action. Entries updated before that point are discarded with the
                    // error.
                    foreach (var item in journalEntries)
                    {
                        var ledgerResult = await ledgerManager.GetLedgerAsync(selectRequest, item.LedgerName);
                        var ledgerInfo = ledgerResult.Result;
                        if (ledgerInfo == null)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", item.LedgerName + " Ledger Does Not exist.");
                        }
                        item.LedgerId = ledgerInfo.LedgerId;
                        item.ContactId = ledgerInfo.ContactId;
                        // A negative amount becomes a debit of its absolute value, is stored as
                        // positive, and is added to the total. For example, -250 gives Debit 250,
                        // PaymentAmount 250 and totalAmount +250. A non-negative amount such as
                        // 100 gives Credit 100 and Debit 0, and the total is unchanged.
                        if (item.PaymentAmount < 0)
                        {
                            item.Credit = 0;
                            item.Debit = item.PaymentAmount * -1;

                            item.PaymentAmount = item.PaymentAmount * -1;
                            totalAmount += item.PaymentAmount;
                        }
                        else
                        {
                            item.Credit = item.PaymentAmount;
                            item.Debit = 0;
                        }
                    }

                    // A single allocation credits the party ledger with the sum of the debit
                    // amounts only.
                    var journalAllocations = new List<JournalAlloc>();
                    var journalAlloc = new JournalAlloc
                    {
                        JournalAllocId = 0,
                        LedgerId = parytLedgerInfo.Result.LedgerId,
                        Debit = 0,
                        Credit = totalAmount,
                        AllocType = JournalAllocType.Ledger,
                        AllocTypeId = 1,
                        RefAllocId = 0
                    };
                    journalAllocations.Add(journalAlloc);
                    // The allocation is attached to the first entry posted to the party ledger. If
                    // no entry uses that ledger, the allocation is not stored anywhere.
                    var fjournal = journalEntries.Find(x => x.LedgerId == parytLedgerInfo.Result.LedgerId);
                    if (fjournal != null)
                    {
                        fjournal.JournalAllocations = journalAllocations;
                    }

                    // ledgerId is not reassigned after its declaration, so "firstledgerid"
                    // receives 0 here.
                    expandObj["firstledgerid"] = ledgerId;
                    expandObj["secondledgerid"] = parytLedgerInfo.Result.LedgerId;
                    expandObj["totalamount"] = totalAmount;

                }
                // The string is replaced with the adjusted entries, which now carry ledger ids,
                // contact ids, debit, credit and the allocation. This also runs when the parsed
                // list is empty.
                expandObj["VoucherEntries"] = System.Text.Json.JsonSerializer.Serialize(journalEntries);

            }

            var response = new FormActionResponse();
            // The "as" cast yields null when the request object is not an ExpandoObject.
            response.Obj = expandObj as ExpandoObject;
            response.PkValue = pkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", response);
        }

        /// <summary>
        /// Each read returns a new, empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}

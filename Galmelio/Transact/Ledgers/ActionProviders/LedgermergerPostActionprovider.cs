/*
 * Merges ledgers named in a form request. A JSON list of actual/duplicate ledger id pairs is read
 * from the request, and the pairs are handled one at a time in list order. For each pair whose two
 * ledgers both exist, every journal, allocation, entry and expense-setting reference is moved from
 * the duplicate id to the actual id. The old ids and names are then written to the merger table,
 * and the duplicate ledger row is deleted if the pair's flag asks for it. The incoming request
 * object is returned as a success response.
 */
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
  public partial class LedgermergerPostActionprovider : BaseFormActionProvider, IFormActionProvider
  {

    public string ControllerClass { get => "Galmelio.Transact.Providers.ActionProviders.Ledgers.LedgerMergerPostActionProvider"; }
    public string FormActionName { get => "LedgerMerger"; }
    public override string Description { get => "LedgerMerger Post ActionProvider"; }
    public override UniqueKey UniqueId { get => Actions.LedgerMergerPostAction; }
    public override int ActionType { get => 2; }
    public List<UniqueKey> AppliedApps { get => new List<UniqueKey> { Actions.LedgerMergerPostAction }; }
    /// <summary>
    /// Each database update is awaited before the next one starts, so a failure partway through
    /// leaves the updates that already ran for the current pair in place.
    /// </summary>
    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {

      var pkValue = providerObject.IdValue;
      var formObj = providerObject.RequestObject;
      var paramList = providerObject.DocParametersList;
      var defaultPKValue = providerObject.DefaultPKValue;
      IDictionary<string, dynamic> headerObj = formObj;
      var selectRequest = SelectRequest.FromRequest(request);
      //Childs
      IDictionary<string, dynamic> dicItem0 = headerObj["RequestObj"] as IDictionary<string, dynamic>;

      var ledgermerger = dicItem0["ledgermerger"].ToString();
      // Each list entry must carry actualledgerid, duplicateledgerid and isduplicateledger,
      // because the loop reads all three keys by name.
      var lstldgmergerMap = (List<ExpandoObject>)JsonHelper.DeserializeJson(ledgermerger, typeof(List<ExpandoObject>));
      for (int i = 0; i < lstldgmergerMap.Count; i++)
      {
        IDictionary<string, dynamic> item = lstldgmergerMap[i];
        // The ids arrive as strings and are parsed to long, so "105" becomes 105; a non-numeric
        // value throws FormatException.
        var ledgerid = Convert.ToInt64(item["actualledgerid"].ToString());
        var duplicateledgerid = Convert.ToInt64(item["duplicateledgerid"].ToString());
        var connectionInfo = GetConnectionAsync(request);
        // This value is compared case-sensitively to "true" further down, so only that exact
        // string triggers the delete.
        var isduplicateledger = Convert.ToString(item["isduplicateledger"].ToString());
        var paramsList = new List<Parameter>();
        var journalDA = DependencyConfig.Resolve<ILedgerManager>();

        // The names written to the merger table come from actualLedgerResult and
        // duplicateLedgerResult. The existence and contact checks use journalResult and
        // duplicatejournalResult.
        var duplicatejournalResult = await journalDA.GetLedgerAsync(selectRequest, duplicateledgerid);
        var journalResult = await journalDA.GetLedgerAsync(selectRequest, ledgerid);
        var actualLedgerResult = await journalDA.GetLedgerAsync(selectRequest, ledgerid);
        var duplicateLedgerResult = await journalDA.GetLedgerAsync(selectRequest, duplicateledgerid);

        // If either ledger is not found, the pair is skipped silently and the loop moves on to the
        // next pair.
        if (duplicatejournalResult.Result != null && journalResult.Result != null)
        {
          // Contacts are reassigned only when both ledgers have nonzero, different contacts. For
          // example, duplicate contact 7 and actual contact 9 set every journal with ContactId 7
          // to 9, whichever ledger those journals use.
          if (duplicatejournalResult.Result.ContactId != 0 && journalResult.Result.ContactId != 0 && duplicatejournalResult.Result.ContactId != journalResult.Result.ContactId)
          {
            var contactUpdate = new Update("Galmeliotransact_Journals").Value("ContactId", journalResult.Result.ContactId).Where(Exp.Eq("Galmeliotransact_Journals.ContactId", duplicatejournalResult.Result.ContactId));
            await _repository.ExecuteAsync(request, contactUpdate);
          }

          // Journals can reference a ledger in either the first or second position, so both
          // columns are repointed. With ledgerid 105 and duplicate 230, every 230 in either column
          // becomes 105.
          var firstLedgerUpdate = new Update("Galmeliotransact_Journals").Value("FirstLedgerId", ledgerid).Where(Exp.Eq("Galmeliotransact_Journals.FirstLedgerId", duplicateledgerid));
          await _repository.ExecuteAsync(request, firstLedgerUpdate);

          var secondLedgerUpdate = new Update("Galmeliotransact_Journals").Value("SecondLedgerId", ledgerid).Where(Exp.Eq("Galmeliotransact_Journals.SecondLedgerId", duplicateledgerid));
          await _repository.ExecuteAsync(request, secondLedgerUpdate);

          var journalAllocsUpdate = new Update("GalmelioTransact_JournalAllocs").Value("LedgerId", ledgerid).Where(Exp.Eq("GalmelioTransact_JournalAllocs.Ledgerid", duplicateledgerid));
          await _repository.ExecuteAsync(request, journalAllocsUpdate);

          var journalEntriesUpdate = new Update("GalmelioTransact_JournalEntries").Value("LedgerId", ledgerid).Where(Exp.Eq("GalmelioTransact_JournalEntries.Ledgerid", duplicateledgerid));
          await _repository.ExecuteAsync(request, journalEntriesUpdate);

          // Merger-table rows are matched by their duplicate or actual id, and the ids and names
          // are stamped into the Old columns. This keeps them on record even after the ledger row
          // is removed below.
          var oldDuplicateIdUpdate = new Update("GalmelioTransact_LedgerMerger").Value("OldDuplicateLedgerId", duplicateledgerid).Where(Exp.Eq("DuplicateLedgerId", duplicateledgerid));
          await _repository.ExecuteAsync(request, oldDuplicateIdUpdate);

          var oldDuplicateNameUpdate = new Update("GalmelioTransact_LedgerMerger").Value("OldDuplicateLedgerName", duplicateLedgerResult.Result.LedgerName).Where(Exp.Eq("DuplicateLedgerId", duplicateledgerid));
          await _repository.ExecuteAsync(request, oldDuplicateNameUpdate);

          var oldActualIdUpdate = new Update("GalmelioTransact_LedgerMerger").Value("OldActualLedgerId", ledgerid).Where(Exp.Eq("ActualLedgerId", ledgerid));
          await _repository.ExecuteAsync(request, oldActualIdUpdate);

          var oldActualNameUpdate = new Update("GalmelioTransact_LedgerMerger").Value("OldActualLedgerName", actualLedgerResult.Result.LedgerName).Where(Exp.Eq("ActualLedgerId", ledgerid));
          await _repository.ExecuteAsync(request, oldActualNameUpdate);

          var expLedgerSettingsUpdate = new Update("Galmelioexpense_ExpLedgerSettings").Value("LedgerId", ledgerid).Where(Exp.Eq("Galmelioexpense_ExpLedgerSettings.Ledgerid", duplicateledgerid));
          await _repository.ExecuteAsync(request, expLedgerSettingsUpdate);

          // The delete runs last, after every table shown here has stopped referencing the
          // duplicate id.
          if (isduplicateledger == "true")
          {
            var ledgerDelete = "delete from galmeliotransact_ledgers where ledgerid='" + duplicateledgerid + "'";
            await _dbContext.ExecuteAsync(connectionInfo, ledgerDelete, InstructionType.Sql, paramsList);
          }
        }

      }

      // The response echoes the caller's header object unchanged and returns the provider's
      // default primary key value.
      var obj = new FormActionResponse();

      obj.Obj = headerObj as ExpandoObject;
      obj.PkValue = defaultPKValue;

      return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", obj);
    }
  }
}

/*
 * Saves the tax lines of one tax group submitted from a form, then rebuilds each tax's
 * branch-to-ledger rows. The DocParameters entry supplies the tax group key, installedappid and
 * versionguid, and the RequestObj's "TaxControl" entry holds the tax lines as a JSON array. Before
 * the loop, journal entries for the group are fetched; if there are any, rate changes to existing
 * lines are refused. Each line is checked, turned into a column dictionary and saved through the
 * repository, and the resulting tax id drives deletes and saves in Galmelio_BranchWiseLedgers. The
 * first failed check returns an error at once, and later lines are not processed.
 */
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Taxes.Requests;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using System;

namespace Galmelio.Transact.Taxes.ActionProviders;

/// <summary>
/// Form action registered under Actions.TaxControl; ExecuteAsync does the work and the other
/// members describe the action.
/// </summary>
internal class TaxControlActionProvider : BaseFormActionProvider, IFormActionProvider
{
  public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.TaxControlActionProvider";

  public string FormActionName => "TaxControl";

  public string Description => "TaxControl ActionProvider";

  public UniqueKey UniqueId => Actions.TaxControl;

  public int ActionType => 2;

  /// <summary>
  /// Returns an error response at the first invalid line; otherwise it returns a success response
  /// carrying the unchanged request object and the provider's DefaultPKValue.
  /// </summary>
  public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
  {
    var dictObj = providerObject.IdValue;
    var dictExpObj = providerObject.RequestObject;
    var docParameter = providerObject.DocParametersList;
    long defaultPKValue = providerObject.DefaultPKValue;
    SelectRequest sRequest = SelectRequest.FromRequest(request);
    IDictionary<string, object> requestObj = dictExpObj;
    // Both "DocParameters" and "RequestObj" must be present in the request object, or the
    // dictionary lookups throw.
    dynamic docparams = requestObj["DocParameters"];
    dynamic reqobj = requestObj["RequestObj"];

    List<DocParameter> formParam = docparams;
    ExpandoObject expPgNumInfo = reqobj;
    var dictPageNumInfo = (IDictionary<string, object>)expPgNumInfo;
    // The "TaxControl" value is a JSON string that is deserialized into the list of tax lines
    // processed below.
    string requestObject = dictPageNumInfo["TaxControl"].ToString();
    var taxControlData = JsonHelper.DeserializeJson<List<Galmelio.Transact.Taxes.Requests.Tax>>(requestObject);
    // Find returns null when no parameter has this DocType, and taxParam is dereferenced on the
    // next line.
    DocParameter taxParam = formParam.Find(x => x.DocType == "galmeliotransact_taxgroups");

    var ptkey = taxParam.PrimaryKeyColumn;
    // The key is read as text and converted to the type named by Pk_DatatypeUniqueKey; for
    // example, "42" with "System.Int64" becomes 42L. This value is stored as TaxGroupId on every
    // saved line.
    dynamic defaultPrimaryKeyValue = System.Convert.ChangeType(((IDictionary<string, object>)taxParam.Parameters)[ptkey].ToString(), System.Type.GetType(taxParam.Pk_DatatypeUniqueKey));
    ITaxManager taxManager = DependencyConfig.Resolve<ITaxManager>();
    IVoucherManager voucherManager = DependencyConfig.Resolve<IVoucherManager>();
    bool Status = false;
    // Status becomes true when at least one journal entry uses this tax group, which locks the
    // rates of existing lines.
    dynamic count = await voucherManager.GetJournalEntriesByTaxGroupIdAsync(sRequest, defaultPrimaryKeyValue);
    if (count.Result.Count > 0)
    {
      Status = true;
    }

    foreach (var item in taxControlData)
    {
      
      bool isNewRecord = false;
      // A TaxId of 0 marks an insert, so the locked-rate check is skipped for new lines.
      if (item.TaxId == 0)
      {
        //this is a new record for Line Item                 
        isNewRecord = true;
      }
      else if (Status)
      {
        SelectResponse <Galmelio.Transact.Taxes.Infos.Tax> taxData = await taxManager.GetTaxAsync(sRequest, item.TaxId);
        if (taxData.Result != null)
        {
          // Rates are compared as decimals, so 5 and 5.00 count as equal and only a real change is
          // rejected.
          if (Convert.ToDecimal(taxData.Result.Rate) != Convert.ToDecimal(item.Rate))
          {
            return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Cannot modify Tax Rate, Since Transaction Exists With this Tax Group");
          }
        }
      }

      dynamic document = new Dictionary<string, object>();
      // The date order is checked before anything for this line is saved.
      if (Convert.ToDateTime(item._ToDate) < Convert.ToDateTime(item._FromDate))
      {
        return ActionResponse<FormActionResponse>.CreateErrorResponse("", "To Date must be greater than or equal to From Date");
      }

      // Imported lines carry tax code and ledger names, which are resolved to ids here; other
      // lines supply the ids directly in the else branch.
      if (item.IsPortabilityProvider)
      {
        ILedgerManager ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
        SelectResponse<TaxCode> taxCode = await taxManager.GetTaxeCodeByNameAsync(sRequest, item.TaxCodeName.Trim(' '));
        SelectResponse<Ledger> ledger = await ledgerManager.GetLedgerAsync(sRequest, item.LedgerName.Trim(' '));
        // The ledger is checked before the tax code, so a row where both names are unknown reports
        // the ledger error.
        if (ledger.Result != null)
        {
          document.Add("LedgerId", ledger.Result.LedgerId);
        }
        else
        {
          return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Ledger Doesnot Exist with the given LedgerName");
        }

        if (taxCode.Result != null)
        {
          // If this group already has a tax with the same code and the same rate, its TaxId is
          // reused so the save updates it. For example, existing 18 and imported 18 gives an
          // update, while imported 12 keeps the line's own TaxId.
          var existingTax = await taxManager.GetTaxAsync(sRequest, taxCode.Result.TaxCodeId, defaultPrimaryKeyValue);
          if (existingTax.Result != null)
          {
            if (Convert.ToDecimal(existingTax.Result.Rate) == Convert.ToDecimal(item.TaxRate))
            {
              isNewRecord = false;
              item.TaxId = existingTax.Result.TaxId;
            }
          }
        }

        // An unknown TaxCodeName stops the whole action with an error message.
        if (taxCode.Result == null)
        {
          return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Tax Code Doesnot Exist with the given TaxCodeName");
        }
        document.Add("TaxCodeId", taxCode.Result.TaxCodeId);
        // Imported lines take TaxRate for the stored Rate, which the rate check above also
        // uses.
        document.Add("Rate", Convert.ToDecimal(item.TaxRate));
        // The type text is lower-cased and trimmed; only "flat" maps to 2, and "percent" or any
        // other text maps to 1.
        if (item.TaxRateType.ToLower().TrimStart().TrimEnd() == "percent")
          item.TaxRateTypeId = 1;
        else if (item.TaxRateType.ToLower().TrimStart().TrimEnd() == "flat")
          item.TaxRateTypeId = 2;
        else
          item.TaxRateTypeId = 1;
      }
      else
      {
        document.Add("TaxCodeId", item.TaxCodeId);
        document.Add("LedgerId", item.LedgerId);
        document.Add("Rate", item.Rate);
      }

      // Id and IsNewEntity here mirror the "__Id" and "__IsNewEntity" values added to the document
      // below.
      EntityOptions entityOptions = new()
      {
        Id = item.TaxId,
        IsIdentity = true,
        IsNewEntity = isNewRecord,
        TableName = "galmeliotransact_taxes",
        PkColumn = "taxid",
        IsExcludeFromAudit = false
      };

      document.Add("TaxGroupId", defaultPrimaryKeyValue);
      document.Add("TaxRateTypeId", item.TaxRateTypeId);
      document.Add("DisplayPercent", item.DisplayPercent);
      document.Add("DisplayText", item.DisplayText);
      document.Add("ParentId", item.ParentId);
      document.Add("AmountPercent", item.AmountPercent);
      document.Add("TaxApplyon", item.TaxApplyon);
      document.Add("TaxStatusId", item.TaxStatusId);
      // DisplayIndex is always 0 and statusid is always 1 for saved lines.
      document.Add("DisplayIndex", 0);
      document.Add("ValidFrom", item.ValidFrom);
      document.Add("ValidTo", item.ValidTo);
      document.Add("installedappid", ((IDictionary<string, object>)taxParam.Parameters)["installedappid"]);
      document.Add("IsBranchWiseLedger", item.IsBranchWiseLedger);
      document.Add("tcspannoavail", item.TCSPANNoAvail);
      document.Add("statusid", 1);
      document.Add("fromdate", Convert.ToDateTime(item._FromDate));
      document.Add("todate", Convert.ToDateTime(item._ToDate));
      document.Add("__Id", item.TaxId);
      document.Add("versionguid", ((IDictionary<string, object>)taxParam.Parameters)["versionguid"]);
      document.Add("__IsNewEntity", isNewRecord);

      // The save result is read as a dictionary for "_Id" and "IsBranchWiseLedger" in the steps
      // that follow.
      var actionResponse = await _repository.SaveAsync(request, entityOptions, document);
      long taxId = item.TaxId;
      // A newly inserted tax takes its id from the save result, so the branch rows below can point
      // to it.
      if (taxId == 0)
      {
        taxId = System.Convert.ToInt64(actionResponse.Result["_Id"]);
      }

     
      //for deleting previous data. 
      var connectionInfo = GetConnectionAsync(request);
      
      // When the saved tax is not branch-wise, every branch ledger row for that tax is deleted.
      if (actionResponse.Result["IsBranchWiseLedger"] == false && taxId != 0)
      {
        //delete of branch_ledgers  based on Taxid
        var tableName = "Galmelio_BranchWiseLedgers";
        var columnName = "TaxId";
        var sqlDelete = $"DELETE FROM {tableName} WHERE {columnName}=@TaxId";
        var parameterList2 = new List<Parameter>();
        parameterList2.Add(new Parameter($"@{nameof(Galmelio.Transact.Taxes.Requests.Tax.TaxId)}", taxId));

        var recsDel2 = await BaseManager._dbContext.ExecuteAsync(connectionInfo, sqlDelete, Unibase.Data.Enums.InstructionType.SQLText, parameterList2);
      }

      // Only the first entry of BranchList decides whether branch mappings are rebuilt, so an
      // empty list or a list whose first BranchId is 0 skips the rebuild for every
      // branch.
      if (item.BranchList.Count > 0 && item.BranchList[0].BranchId != 0)
      {
        //Define dataTable
        var where = sRequest.Filter();
        where &= !Exp.In(nameof(Galmelio.Transact.Taxes.Requests.BranchWiseLedger.BranchId), item.BranchList);
        where &= Exp.Eq(nameof(Galmelio.Transact.Taxes.Requests.Tax.TaxId), System.Convert.ToInt64(taxId));

        // Selects this tax's branch rows whose BranchId is absent from the submitted BranchList;
        // these stale rows are removed next.
        var sqlQuery = new Select().AllColumns().From("Galmelio_BranchWiseLedgers").Where(where);
        var parameterList = new List<Parameter>();
        // The TaxId value and one BranchId_i parameter per list entry supply the values for the
        // filter built above.
        parameterList.Add(new Parameter($"{nameof(Galmelio.Transact.Taxes.Requests.Tax.TaxId)}", System.Convert.ToInt64(taxId)));

        for (var i = 0; i < item.BranchList.Count; i++) 
        {
          if (item.BranchList[i].BranchId.ToString() != "" || item.BranchList[i].BranchId.ToString() != "0")
          {
            parameterList.Add(new Parameter($"@{nameof(Galmelio.Transact.Taxes.Requests.BranchWiseLedger.BranchId)}_{i}", System.Convert.ToInt64(item.BranchList[i].BranchId)));
          }
        }

        var dataTable = await GetDataTableAsync(sRequest, sqlQuery, parameterList);

        // The converted rows are read by the lower-case column name "branchwiseledgerid".
        var jsResult = JsonHelper.ToJson(dataTable);

        var dbCxt = DependencyConfig.Resolve<IDbContext>();
        // Each stale row is deleted by its primary key with a separate statement.
        for (int i = 0; i < jsResult.Count; i++)
        {
            var ledgerTableName = "Galmelio_BranchWiseLedgers";
            var ledgerPkColumn = "BranchWiseLedgerId";
            var sqlDelete2 = $"DELETE FROM {ledgerTableName} WHERE {ledgerPkColumn}=@PkId";
            var parameterList3 = new List<Parameter>();
            parameterList3.Add(new Parameter($"@PkId", jsResult[i]["branchwiseledgerid"]));

            var recsDel3 = await dbCxt.ExecuteAsync(connectionInfo, sqlDelete2, Unibase.Data.Enums.InstructionType.SQLText, parameterList3);
        }


        //for branchwiseledger table save
        foreach (var bItem in item.BranchList)
        {

          //ledgers data save

          bool isNewRecordLedger = false;
          // BranchWiseLedgerId 0 inserts a new mapping; any other value updates that row.
          if (bItem.BranchWiseLedgerId == 0)
          {
            //this is a new record for Line Item                 
            isNewRecordLedger = true;
          }

          EntityOptions entityOptionsLedger = new()
          {
            Id = bItem.BranchWiseLedgerId,
            IsIdentity = true,
            IsNewEntity = isNewRecordLedger,
            TableName = "Galmelio_BranchWiseLedgers",
            PkColumn = "BranchWiseLedgerId",
            IsExcludeFromAudit = false
          };

          dynamic documentLedger = new Dictionary<string, object>();
          documentLedger.Add("LedgerId", bItem.LedgerId);
          documentLedger.Add("BranchId", bItem.BranchId);
          // taxId is used rather than the line's TaxId, so mappings for a just-inserted tax link
          // to its new id.
          documentLedger.Add("TaxId", taxId);
          documentLedger.Add("InstalledAppId", ((IDictionary<string, object>)taxParam.Parameters)["installedappid"]);
          documentLedger.Add("statusid", 1);

          documentLedger.Add("__Id", bItem.BranchWiseLedgerId);
          documentLedger.Add("__IsNewEntity", isNewRecordLedger);

          var actionResponseLedger = await _repository.SaveAsync(request, entityOptionsLedger, documentLedger);
        }
      }
    }

    // PkValue is the provider's default key, not the id of any saved tax line.
    FormActionResponse formActionResponse = new FormActionResponse();
    formActionResponse.Obj = requestObj as ExpandoObject;
    formActionResponse.PkValue = defaultPKValue;

    return ActionResponse<FormActionResponse>.CreateSuccessResponse($"Tax Group Saved Successfully", formActionResponse);
  }

  /// <summary>
  /// The action applies only to Actions.TaxControl.
  /// </summary>
  public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.TaxControl };
}

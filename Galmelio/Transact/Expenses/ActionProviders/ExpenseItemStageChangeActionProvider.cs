/*
 * Checks and applies the effects of moving an expense document from one stage to another, before
 * the move is saved. OnChangingAsync loads the document's expense items whose creator belongs to
 * the branch in the caller's settings. It compares the items' status ids with the new stage's
 * reference status and returns an error response for rejected items or for categories without
 * ledger settings. For new reference status 6 or 8 it gets or creates an employee ledger and sends
 * the qualifying items to the expense manager in one call. For reference status 5 it voids
 * journals tied to the expense and moves their vouchers to the voucher app's Void stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Expenses.Infos;
using Unibase.Platform.Data;
using Galmelio.Transact.Expenses.Managers.Interfaces;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Galmelio.Transact.Accounting.Managers;
using System.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data;
using Unibase.Platform.Managers;
using Unibase.Data.Enums;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Keys;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Platform.Forms.Providers;

namespace Galmelio.Transact.Expenses.ActionProviders
{
    /// <summary>
    /// Implements the document property action contract. GetDataTableAsync and GetConnectionAsync
    /// are called unqualified, so they come from BaseDocPropertyActionProvider.
    /// </summary>
    public class ExpenseItemStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {

        /// <summary>
        /// Fixed identity values for this provider. None of them depends on the request or on the
        /// document.
        /// </summary>
        public string ControllerClass =>"Galmelio.Transact.ActionProviders.Expenses.ExpenseItemStageChangePreActionProvider";

        public string FormActionName => "ExpenseItemStageChangePreActionProvider";

        public string Description => "ExpenseItemStageChangePreActionProvider";

        public int ActionType => 1;

        public UniqueKey UniqueId => Actions.ExpenseItemStageChangePreActionProvider;


        /// <summary>
        /// Runs before the stage change is stored. Every early return builds an error response, and
        /// the main branch ends in a success response. Dependencies are resolved on each call, so
        /// the type holds no state between calls.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
           
            // Versionguid selects the document's rows. OldId and NewId are the stage ids passed to
            // GetStageAsync below.
            string Versionguid = obj.Versionguid;
            long OldId= obj.OldId; 
            long NewId = obj.NewId;
            // Replaced only when ExpenseItemAmountAsync succeeds.
            ExpenseItem userdata = new ExpenseItem();

            var srequest = SelectRequest.FromRequest(request);
            IExpenseManager expenseManager = DependencyConfig.Resolve<IExpenseManager>();
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            ILedgerManager ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            // When the identity has no settings the branch id is 0, so only rows whose user branch
            // id is 0 match the query.
            var branchid = srequest.Identity.Settings == null ? (long)0 : srequest.Identity.GetSetting<long>("branchid");
            Select sql = new Select("galmelioexpense_expenses");

            // Each row is one expense item joined to its category, ledger setting and employee.
            // Items whose category has no ledger setting row are kept, so the checks that follow
            // can report them.
            sql.Columns("galmelioexpense_expenses.expenseid,galmelioexpense_expenses.code,galmeliotransact_ledgers.portalids,galmelioexpense_expenses.createdby,galmelioexpense_expenseitems.statusid,galmelioexpense_expenses.installedappid,galmelioexpense_expenses.versionguid,galmelioexpense_expenses.submitto,galmelioexpense_expenseitems.expenseitemid,galmelioexpense_expenseitems.expamount,galmeliotransact_ledgers.contactid,galmelioexpense_expensecategories.expensecategoryid,galmelioexpense_expensecategories.categoryname,coalesce(galmelioexpense_expledgersettings.ledgerid,0) as categoryledgerid,coalesce(galmelioexpense_expledgersettings.expledgersettingid,0) as expledgersettingid,galmeliotransact_ledgers.ledgername,galmeliocrm_employees.employeeid,galmeliotransact_ledgergroups.groupname,galmeliotransact_ledgergroups.ledgergroupid,galmeliotransact_ledgers.ledgername,galmeliotransact_ledgers.shortcode,coalesce(galmeliocrm_employees.firstname,'')||coalesce(galmeliocrm_employees.lastname,'') as employeename, galmeliocrm_contactaddress.aliasname as branchname, galmeliocrm_userbranches.branchid")
            .InnerJoin("galmelioexpense_expenseitems", Exp.EqColumns("galmelioexpense_expenses.expenseid", "galmelioexpense_expenseitems.expenseid"))
            .InnerJoin("galmelioexpense_expensecategories", Exp.EqColumns("galmelioexpense_expenseitems.expensecategoryid", "galmelioexpense_expensecategories.expensecategoryid"))
            .LeftOuterJoin("galmelioexpense_expledgersettings", Exp.EqColumns("galmelioexpense_expensecategories.expensecategoryid", "galmelioexpense_expledgersettings.expensecategoryid"))
            .LeftOuterJoin("galmeliotransact_ledgers", Exp.EqColumns("galmelioexpense_expledgersettings.ledgerid", "galmeliotransact_ledgers.ledgerid"))
            .LeftOuterJoin("galmeliocrm_employees", Exp.EqColumns("galmelioexpense_expenses.createdby", "galmeliocrm_employees.employeeid"))
            .LeftOuterJoin("galmeliotransact_ledgergroups", Exp.EqColumns("galmeliotransact_ledgers.ledgergroupid", "galmeliotransact_ledgergroups.ledgergroupid"))
            .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_ledgers.contactid", "galmeliocrm_contacts.contactid"))
            .LeftOuterJoin("galmeliocrm_userbranches", Exp.EqColumns("galmeliocrm_userbranches.userid", "galmeliocrm_employees.employeeid"))
            .LeftOuterJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliocrm_contactaddress.contactaddressid", "galmeliocrm_userbranches.branchid"))
            .Where("galmelioexpense_expenses.versionguid", Versionguid)
            .Where("galmeliocrm_userbranches.branchid", Convert.ToInt64(branchid));
            // One parameter per Where clause, each named with an @ prefix on the column path.
            var japaram = new List<Parameter>();
            japaram.Add(new Parameter("@galmelioexpense_expenses.versionguid", Versionguid));
            japaram.Add(new Parameter("@galmeliocrm_userbranches.branchid", Convert.ToInt64(branchid)));

            // An empty result means no item of this document belongs to a creator in the caller's
            // branch. That case goes to the error at the end of the method.
            var dt = await GetDataTableAsync(srequest, sql, japaram);

            // Most of these are overwritten once per row inside the loops below. After a loop ends
            // they hold the values of its last row, and later steps use those values.
            int StatusId = 0;
            long ExpenseCategoryId = 0;
            long categoryLedgerId = 0;
            string CategoryName = "";
            long expenseId = 0;
            string StageName="";
            long ledgerId = 0;
            string ledgerName = "";
            string ledgerGroupName = "";
            string shortCode = "";
            long ledgerGroupId = 0;
            long expLedgerSettingId = 0;
            string versionGuid = "";
            long employeeId = 0;
            long InstalledAppdId = 0;
            long installedappId =0;
            long voucherstageid = 0;
            long StageId = 0;
            long contactId=0;
            string code = "";
            decimal amount = 0;
            decimal claimAmount = 0;
            long contactBranchId = 0;
            long createdby = 0;
            DateTime FromDate = DateTime.Now;
            // Both stages are looked up before the row check. The new stage's RefStatusId chooses
            // the branch below, and the old stage's RefStatusId is copied into each item request.
            var newstageinfo = await stageManager.GetStageAsync(srequest, NewId);
            var oldstage = await stageManager.GetStageAsync(srequest, OldId);
            if (dt.Rows.Count > 0)
            {
                code = Convert.ToString(dt.Rows[0]["code"]);
                // Collects the statusid of every row. For statuses [3, 3, 2], hasStatusReject has
                // one entry and hasStatusApprove has two.
                var statusIds = new List<int>();
                for (int k = 0; k < dt.Rows.Count; k++)
                {
                    int id = Convert.ToInt32(dt.Rows[k]["statusid"]);
                    statusIds.Add(id);
                }
                var hasStatusReject = statusIds.Where(x => x == 2).ToList();
                var hasStatusApprove = statusIds.Where(x => x == 3).ToList();
                
                // A move to a stage with reference status 5 stops here if any item is rejected.
                // The response is an error response, which blocks the stage change.
                if (newstageinfo.Result.RefStatusId == 5 && hasStatusReject.Count > 0)
                {
                   
                    return ActionResponse.CreateErrorResponse("Error", "Some items are rejected");
                }
                else if (newstageinfo.Result.RefStatusId == 5 && hasStatusReject.Count == 0 && dt.Rows.Count == 0)
                {
                    var oldstageinfo = await stageManager.GetStageAsync(srequest, OldId);
                    return ActionResponse.CreateErrorResponse("Error","Please Add atleast one Item");
                }
                else if (newstageinfo.Result.RefStatusId == 3 && hasStatusApprove.Count == 0 && dt.Rows.Count == 0)
                {
                    var oldstageinfo = await stageManager.GetStageAsync(srequest, OldId);
                    return ActionResponse.CreateErrorResponse("Error", "Please Add atleast one Item");
                }
                else if (newstageinfo.Result?.RefStatusId == 6 || newstageinfo.Result?.RefStatusId==4 || newstageinfo.Result?.RefStatusId==5 
                    || (newstageinfo.Result?.RefStatusId == 8 && hasStatusApprove.Count>0) || hasStatusApprove.Count == 2 || (newstageinfo.Result?.RefStatusId == 8 && hasStatusApprove.Count == 0 ))
                {
                    
                    // For each item, reads the identifying columns and checks that its category
                    // has at least one ledger setting row. After the loop, expenseId, employeeId,
                    // ledgerName, contactId, installedappId and CategoryName hold the last row's
                    // values.
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        ExpenseCategoryId = Convert.ToInt64(dt.Rows[j]["expensecategoryid"]);
                        CategoryName = Convert.ToString(dt.Rows[j]["categoryname"]);
                        StatusId = Convert.ToInt32(dt.Rows[j]["statusid"]);
                        employeeId = Convert.ToInt64(dt.Rows[j]["createdby"]);
                        // ledgerName takes the employee's first and last name joined without a
                        // space. It is the name passed to the ledger lookup below.
                        ledgerName = Convert.ToString(dt.Rows[j]["employeename"]);
                        expenseId = Convert.ToInt64(dt.Rows[j]["expenseid"]);
                        expLedgerSettingId = Convert.ToInt64(dt.Rows[j]["expledgersettingid"]);
                        categoryLedgerId = Convert.ToInt64(dt.Rows[j]["categoryledgerid"]);
                        installedappId = Convert.ToInt64(dt.Rows[j]["installedappid"]);
                        contactId = Convert.ToInt64(dt.Rows[j]["employeeid"]);
                        contactBranchId = Convert.ToInt64(dt.Rows[j]["branchid"]);
                        code = Convert.ToString(dt.Rows[j]["code"]);

                        var japaram1 = new List<Parameter>();
                        // Uses an inner join, so a category with no ledger setting row yields an
                        // empty table.
                        Select sqlcategory = new Select("galmelioexpense_expensecategories")
                             .Columns("galmelioexpense_expensecategories.expensecategoryid,galmelioexpense_expensecategories.categoryname,coalesce(galmelioexpense_expledgersettings.expledgersettingid,0) as expledgersettingid,galmelioexpense_expledgersettings.ledgerid,galmelioexpense_expledgersettings.branchid")
                             .InnerJoin("galmelioexpense_expledgersettings", Exp.EqColumns("galmelioexpense_expensecategories.expensecategoryid", "galmelioexpense_expledgersettings.expensecategoryid"))
                             .Where("galmelioexpense_expensecategories.expensecategoryid", ExpenseCategoryId);
                        japaram1.Add(new Parameter("@galmelioexpense_expensecategories.expensecategoryid", ExpenseCategoryId));


                        var dt1 = await GetDataTableAsync(srequest, sqlcategory, japaram1);
                        if (dt1 != null)
                        {
                            if (dt1.Rows.Count == 0)
                            {
                                // A missing ledger setting blocks the change only for items with
                                // statusid 3. Items with other statuses pass, even when their
                                // category has no settings.
                                if (StatusId == 3)
                                {
                                    return ActionResponse.CreateErrorResponse("1", "Please configure the Ledger settings for " + CategoryName);
                                }
                            }
                        }
                    }
                    // Reads the items of the last row's expense together with their category
                    // ledger and current stage. Only ledger settings whose branch equals the
                    // caller's settings branch are kept, and the inner joins drop items that have
                    // no ledger or no stage.
                    var branchparam1 = new List<Parameter>();
                    Select sql1 = new Select("galmelioexpense_expenses");
                    sql1.Columns("coalesce(galmelioexpense_expledgersettings.branchid,0) as branchid , coalesce(galmeliotransact_ledgers.ledgerid,0) as ledgerid,galmelioexpense_expenseitems.expamount,galmelioexpense_expenses.seriesid,galmelioexpense_expenses.versionguid,galmelioexpense_expenseitems.claimamount,galmelioexpense_expenses.createdby,galmelioexpense_expenseitems.fromdate,galmelioexpense_expensecategories.expensecategoryid,galmelioexpense_expensecategories.categoryname,galmelioexpense_expenses.stageid,galmelioexpense_expenses.ispartial,unibase_stages.stagename")
                    .InnerJoin("galmelioexpense_expenseitems", Exp.EqColumns("galmelioexpense_expenses.expenseid", "galmelioexpense_expenseitems.expenseid"))
                    .InnerJoin("galmelioexpense_expensecategories", Exp.EqColumns("galmelioexpense_expenseitems.expensecategoryid", "galmelioexpense_expensecategories.expensecategoryid"))
                    .LeftOuterJoin("galmelioexpense_expledgersettings", Exp.EqColumns("galmelioexpense_expensecategories.expensecategoryid", "galmelioexpense_expledgersettings.expensecategoryid"))
                    .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_ledgers.ledgerid", "galmelioexpense_expledgersettings.ledgerid"))
                    .InnerJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "galmelioexpense_expenses.stageid"))
                    .Where("galmelioexpense_expenses.expenseid", expenseId)
                    .Where("galmelioexpense_expledgersettings.branchid", branchid);

                    branchparam1.Add(new Parameter("galmelioexpense_expenses.expenseid", expenseId));
                    branchparam1.Add(new Parameter("galmelioexpense_expledgersettings.branchid", branchid));
                    var dt2 = await GetDataTableAsync(srequest, sql1, branchparam1);
                    // No matching row here leads to the branch error below, which names the last
                    // category read in the loop.
                    if (dt2.Rows.Count > 0)
                    {

                        // ledgerId is still 0 at this point, so the ledger manager is always asked
                        // for a ledger under the employee's name and contact id. The returned
                        // group, short code and id fill the item requests.
                        if (ledgerId == 0)
                        {
                            var ledgerInfo = await ledgerManager.GetorCreateLedgerAsync(srequest, ledgerName, "Sundry Debtors", "EB", contactId);
                            if (ledgerInfo.Result != null)
                            {
                                ledgerGroupName = ledgerInfo.Result.LedgerGroupName;
                                shortCode = ledgerInfo.Result.ShortCode;
                                ledgerGroupId = ledgerInfo.Result.LedgerGroupId;
                                ledgerId = ledgerInfo.Result.LedgerId;
                            }

                        }
                        var ContactManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();

                        // The current user's contact default branch replaces the branch read from
                        // the first query. If no contact is found, contactBranchId keeps the last
                        // row's user branch id.
                        var ContactResult = await ContactManager.GetContactAsync(srequest, srequest.Identity.UserId);
                        if (ContactResult.Result != null)
                        {
                            contactBranchId = ContactResult.Result.DefaultBranchId; ;
                        }
                        // Collects one request per qualifying item, so all of them go to the
                        // expense manager in a single call.
                        List<Requests.ExpenseItem> expenseItemObjlist = new List<Requests.ExpenseItem>();
                        for (int q = 0; q < dt2.Rows.Count; q++)
                        {
                            long branchidd = Convert.ToInt64(dt2.Rows[q]["branchid"]);
                            StageId = Convert.ToInt64(dt2.Rows[q]["stageid"]);
                            StageName = Convert.ToString(dt2.Rows[q]["stagename"]);
                            amount = Convert.ToDecimal(dt2.Rows[q]["expamount"]);
                            claimAmount = Convert.ToDecimal(dt2.Rows[q]["claimamount"]);
                            createdby = Convert.ToInt64(dt2.Rows[q]["createdby"]);
                            long seriesId = Convert.ToInt64(dt2.Rows[q]["seriesid"]);
                            bool ispartial = Convert.ToBoolean(dt2.Rows[q]["ispartial"]);
                            string categoryname = Convert.ToString(dt2.Rows[q]["categoryname"]);
                            versionGuid = Convert.ToString(dt2.Rows[q]["versionguid"]);
                            // Items with a zero claim amount are skipped. Amounts are read as
                            // decimals and keep their fractional part.
                            if (branchidd == contactBranchId && claimAmount!=0)
                            {
                                // Item requests are built only for new reference status 6 or 8.
                                // For 4 or 5 the list stays empty and no amount call is made.
                                if (newstageinfo.Result?.RefStatusId == 6 || newstageinfo.Result?.RefStatusId==8)
                                {
                                    var expenseItemInfo = await expenseManager.ExpenseItemsByExpenseIdAsync(srequest, expenseId);

                                    // This row's category ledger from the second query, not the
                                    // first query's categoryledgerid.
                                    long CategoryLedgerId = Convert.ToInt64(dt2.Rows[q]["ledgerid"]);


                                    // Every request is stamped StatusId 3. It carries the created
                                    // ledger's id and group, and BranchId is contactBranchId,
                                    // which equals this row's branch because of the filter above.
                                    // EmployeeId comes from the last row of the first query, while
                                    // CreatedBy comes from this row.
                                    var expenseItemObj = new Requests.ExpenseItem
                                    {
                                        ExpenseId = expenseId,
                                        StatusId = 3,
                                        CategoryLedgerId = CategoryLedgerId,
                                        Code = code,
                                        InstalledAppId =installedappId,
                                        LedgerGroupId = ledgerGroupId,
                                        EmployeeId = employeeId,
                                        LedgerId = ledgerId,
                                        FromDate = Convert.ToDateTime(dt2.Rows[q]["fromdate"]),
                                        BranchId = contactBranchId ,
                                        ClaimAmount = claimAmount,
                                        ExpAmount = amount,
                                        SeriesId = seriesId,
                                        IsPartial = ispartial,
                                        CategoryName = categoryname,
                                        NewRefStatusId = (long)newstageinfo.Result.RefStatusId,
                                        RefStatusId = (long)oldstage.Result.RefStatusId,
                                        VersionGuid = versionGuid,
                                        CreatedBy = createdby
                                    };
                                    expenseItemObjlist.Add(expenseItemObj);


                                }

                            }

                        }
                       
                        if (expenseItemObjlist.Count != 0)
                        {
                            // Receives the original request rather than srequest. On a Failure
                            // status the change is blocked with code 417 and a series message.
                            var userDataAsync = await expenseManager.ExpenseItemAmountAsync(request, expenseItemObjlist);
                            if (userDataAsync.Status == ResponseStatus.Failure)
                            {
                                return ActionResponse.CreateErrorResponse("417", "Series Not Found");
                            }
                            userdata = userDataAsync.Result;
                        }

                        // Runs for reference status 5 whether or not item requests were sent,
                        // because the list above stays empty for that status.
                        if (newstageinfo.Result.RefStatusId == 5)
                        {
                            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
                            var connection = GetConnectionAsync(srequest);

                            // Looks up the installed voucher app by its unique name. If it is not
                            // installed, InstalledAppdId stays 0 and the stage list is read for id
                            // 0.
                            var appUniqueName = "Galmelio_Extension_Transact_Vouchers_App_Vouchers";

                            var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
                            if (InstalledAppInfo.Result != null)
                                InstalledAppdId = InstalledAppInfo.Result.InstalledAppId;
                            var stageInfo = await stageManager.GetStagesAsync(srequest, InstalledAppdId);
                            // Finds the first of the app's stages whose status name is exactly
                            // "Void". If there is none, voucherstageid stays 0 and the vouchers
                            // are set to stage 0.
                            Stage _stagevoiddata = stageInfo.Result.Find(o => o.StageStatusName.ToString() == "Void");

                            if (_stagevoiddata != null)
                            {
                                voucherstageid = _stagevoiddata.StageId;
                            }
                            string Voucherupdate = "";
                            long journalid = 0;
                            var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
                            // First pass: journals whose refid is the expense id written as text.
                            Select journalData = new Select("galmeliotransact_journals")
                                            .AllColumns()
                                            .Where("galmeliotransact_journals.refid", expenseId.ToString());

                            var Journaldatas = new List<Parameter>();
                            Journaldatas.Add(new Parameter("@galmeliotransact_journals.refid", expenseId.ToString()));
                            var _dbContexts = DependencyConfig.Resolve<IDbContext>();
                            List<Parameter> parameters = new List<Parameter>();
                            var det1 = await _dbContexts.GetTableAsync(GetConnectionAsync(srequest), journalData.ToString(), InstructionType.Sql, Journaldatas);
                            if (det1.Rows.Count > 0)
                            {

                                // Each journal found is voided through the voucher manager. Then
                                // the voucher whose voucherid equals the journal id is moved to
                                // the Void stage, with both ids written into the statement text.
                                foreach (DataRow dri in det1.Rows)
                                {
                                    journalid = Convert.ToInt64(dri["journalid"]);
                                    var userDataAsync = await voucherManager.VoidJournalAsync(request, journalid);
                                    parameters.Add(new Parameter("@voucherid", journalid));
                                    journalid = Convert.ToInt64(dri["journalid"]);
                                    userDataAsync = await voucherManager.VoidJournalAsync(request, journalid);

                                    Voucherupdate = "update galmeliotransact_vouchers set stageid=" + voucherstageid.ToString() + " where voucherid=" + journalid.ToString() + "";
                                    var sqlvoucher = await BaseManager._dbContext.ExecuteAsync(connection, Voucherupdate, Unibase.Data.Enums.InstructionType.Sql, parameters);
                                }
                            }
                            // Second pass: journals whose refid is the document's versionguid
                            // rather than the expense id, handled the same way.
                            journalData = new Select("galmeliotransact_journals")
                                            .AllColumns()
                                            .Where("galmeliotransact_journals.refid", obj.Versionguid.ToString());

                            Journaldatas = new List<Parameter>();
                            Journaldatas.Add(new Parameter("@galmeliotransact_journals.refid", obj.Versionguid.ToString()));
                            _dbContexts = DependencyConfig.Resolve<IDbContext>();
                            var det2 = await _dbContexts.GetTableAsync(GetConnectionAsync(srequest), journalData.ToString(), InstructionType.Sql, Journaldatas);
                            if (det2.Rows.Count > 0)
                            {

                                // The @voucherid parameter is added before journalid is read from
                                // the row. On the first row of this pass it therefore holds the
                                // last id of the first pass, or 0.
                                foreach (DataRow dri in det2.Rows)
                                {
                                    parameters.Add(new Parameter("@voucherid", journalid));
                                    journalid = Convert.ToInt64(dri["journalid"]);
                                    var userDataAsync = await voucherManager.VoidJournalAsync(request, journalid);

                                    Voucherupdate = "update galmeliotransact_vouchers set stageid=" + voucherstageid.ToString() + " where voucherid=" + journalid.ToString() + "";
                                    var sqlvoucher = await BaseManager._dbContext.ExecuteAsync(connection, Voucherupdate, Unibase.Data.Enums.InstructionType.Sql, parameters);
                                }
                            }
                        }

                    }
                    else
                    {
                        // Reached when the second query found no item with a ledger setting in the
                        // caller's branch. The message names the last category read from the first
                        // query.
                        return ActionResponse.CreateErrorResponse("1", "Related Branch Not Exists For Category " + CategoryName + " ");
                    }

                    // Returned after all branch work, including the case where no items qualified.
                    // The message is a fixed string; the amount result is not returned here.
                    return ActionResponse.CreateSuccessResponse("Success", "Stage Save Successfully");
                }

            }
            else
            {
                // Reached when the first query returned no rows. CategoryName is still empty at
                // this point.
                return ActionResponse.CreateErrorResponse("1", "Related Branch Not Exists For Category " + CategoryName + " ");
            }
            // Reached only when the status condition above is not met. userdata is then the empty
            // ExpenseItem created at the start.
            return ActionResponse.CreateSuccessResponse("Success", userdata);
        }
        /// <summary>
        /// Does no work after the change and always returns null.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
    }
}

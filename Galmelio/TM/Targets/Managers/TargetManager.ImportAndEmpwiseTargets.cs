/*
 * Imports per-contact targets from a spreadsheet file and serves the target grids and lists built
 * from them. The import reads an Excel, CSV or XML file into a DataTable and maps each column from
 * the fourth onward to a breakup tenure. It then resolves each row's contact and tag and saves one
 * contact target per numeric cell, all inside one transaction. The other methods read targets back
 * as a tag-by-tenure grid for one contact, save edited grid cells and then refresh
 * target-versus-achievement figures, or list customer or employee targets for the signed-in user.
 * Filters set on the shared SelectRequest, and the transaction opened from the ActionRequest,
 * reach every nested call made with that request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using Unibase.Platform.DataSources;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Core;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Objects;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.Files.Infos;
using Unibase.Dependency;
using Unibase.Data.Expressions;
using Unibase.Platform;
using Galmelio.TM.Targets.Infos;
using Galmelio.TM.Objects.Targets.Infos;
using Galmelio.TM.Objects.Targets.Requests;
using Galmelio.CRM.Contacts.Infos;
using System.Security.Cryptography.X509Certificates;
using Galmelio.CRM.Contacts.Managers;
using Newtonsoft.Json;

namespace Galmelio.TM.Targets.Managers
{
    internal partial class TargetManager : BaseManager, ITargetManager
    {
        /// <summary>
        /// Imports targets for one target definition. Columns 0 to 2 identify the row by tag, name
        /// and code. Each later column header must name a breakup tenure of the definition, and
        /// each cell under it holds a target value. Every cell is saved through
        /// SaveContactTargetAsync with the same request, so all saves share the transaction opened
        /// below. The first bad tenure, contact, tag or value ends the import with an error
        /// response.
        /// </summary>
        public async Task<ActionResponse<List<string>>> _ImportTargetsAsync(ActionRequest arequest, long TargetDefinitionId, Unibase.Core.Helpers.Files.Infos.File fileInfo)
        {
            IFileHelper _filehelper = DependencyConfig.Resolve<IFileHelper>();

            var srequest = SelectRequest.FromRequest(arequest);
            // StartedLocal is true only when this call opened the transaction. When a caller
            // already holds one, commit and rollback are left to that caller, so the import can
            // run inside a larger unit of work.
            using (var requestTrans = await arequest.BeginTransactionAsync())
            {
                // The definition decides which identity columns are read (AllowOtherContacts) and
                // which line of business tags are searched in (LobId).
                var targetDefinitionInfo = await GetTargetDefinitionAsync(srequest, TargetDefinitionId);

                if (fileInfo.Exists)
                {
                    DataTable targetdt = new DataTable();

                    string Pathoffile = fileInfo.FullName;

                    // The file is looked up again by its full path to get FileType, which is
                    // compared with the extension including its dot, such as ".xlsx".
                    Unibase.Core.Helpers.Files.Infos.File fileinfo = _filehelper.GetFileInfo(Pathoffile);

                    // A file of any other type leaves targetdt as the empty table created above,
                    // so the import ends with "No Records Found" instead of a type error.
                    if (fileinfo.FileType == ".xls" || fileinfo.FileType == ".xlsx")
                    {
                        targetdt = await ExcelHelper.ToDataTableAsync(Pathoffile, "");
                    }
                    else if (fileinfo.FileType == ".csv")
                    {
                        targetdt = await ExcelHelper.ConvertCSVtoDataTableAsync(Pathoffile);
                    }
                    else if (fileinfo.FileType == ".xml")
                    {
                        targetdt = await ExcelHelper.XmlToDataTableAsync(Pathoffile);
                    }

                    if (targetdt.Rows.Count > 0)
                    {

                        // Sized to the column count and indexed by column position, so
                        // BreakupTenures[c] in the row loop gives the tenure of column c. Slots 0
                        // to 2 stay 0 because those columns hold no targets.
                        int[] BreakupTenures = new int[targetdt.Columns.Count];

                        // j starts at 3 and advances once per pass of the loop below, so it always
                        // equals c when a tenure id is stored.
                        int j = 3;
                        string filter = "";

                        // Joins the tenure headers into one string. For headers Q1 and Q2 the loop
                        // gives "Q1   |Q2   |", TrimEnd gives "Q1   |Q2   ", and the replacement
                        // gives "Q1    , Q2   ".
                        for (int c = 3; c <= (targetdt.Columns.Count - 1); c++)
                        {
                            filter += targetdt.Columns[c].ColumnName.ToString() + "   |";
                        }
                        filter = filter.TrimEnd('|');
                        filter = filter.Replace("|", " , ");

                        for (int c = 3; c <= (targetdt.Columns.Count - 1); c++)
                        {
                            string tenureName = targetdt.Columns[c].ColumnName.ToString();
                            int breakupTenureId = 0;
                            // Each tenure header is resolved once, before any row is read. If the
                            // header matches no record, Result is null. A missing record or a
                            // record that comes back with id 0 stops the import.
                            var breakupTenureInfo = await GetBreakupTenureDateAsync(srequest, TargetDefinitionId, tenureName);
                            if (breakupTenureInfo.Result != null)
                            {
                                if (breakupTenureInfo.Result.BreakupTenureId != 0)
                                {
                                    breakupTenureId = breakupTenureInfo.Result.BreakupTenureId;
                                }
                                else
                                {
                                    return ActionResponse<List<string>>.CreateErrorResponse("417", "Please Enter Valid Breakup Tenure");
                                }
                            }
                            else
                            {
                                return ActionResponse<List<string>>.CreateErrorResponse("417", "Please Enter Valid Breakup Tenure");
                            }




                            BreakupTenures[j] = breakupTenureId;
                            j++;
                        }


                        // These hold the contact name, CIN and tag name of the last lookup, and
                        // contactInfo and tagsInfo hold its results. Both caches carry over from
                        // row to row.
                        string tempcontactname = "";
                        string tempcin = "";
                        string temptagname = "";

                        var contactInfo = new SelectResponse<Contact>();
                        var tagsInfo = new SelectResponse<List<Tag>>();


                        foreach (DataRow targetdtrow in targetdt.Rows)
                        {

                            string tagName = "";
                            string cin = "";
                            string contactName = "";
                            // A value of 1 reads the employee columns and 2 reads the contact
                            // columns. The header names must match exactly, or the DataRow indexer
                            // throws. For any other value all three strings stay empty, the same
                            // as the caches, so no contact lookup runs on the first row.
                            if (targetDefinitionInfo.Result.AllowOtherContacts == 1)
                            {
                                tagName = targetdtrow["Tag Name"].ToString();
                                contactName = targetdtrow["Employee Name"].ToString();
                                cin = targetdtrow["Employee Code"].ToString();
                                // Only trailing spaces are removed from the name. The CIN and tag
                                // name are used as read.
                                contactName = contactName.TrimEnd(' ');
                            }

                            if (targetDefinitionInfo.Result.AllowOtherContacts == 2)
                            {
                                tagName = targetdtrow["Tag Name"].ToString();
                                contactName = targetdtrow["Contact Name"].ToString();
                                cin = targetdtrow["CIN"].ToString();
                                contactName = contactName.TrimEnd(' ');
                            }

                            var contactManager = DependencyConfig.Resolve<IContactManager>();
                            // The contact is fetched again only when the name or CIN differs from
                            // the previous row. Rows for the same contact should sit next to each
                            // other, or each new run of rows repeats the lookups. The cache is
                            // keyed on both the name and the CIN.
                            if (tempcontactname != contactName || tempcin != cin)
                            {
                                tempcontactname = "";
                                tempcontactname = contactName;
                                tempcin = cin;
                                // The CIN is tried first. Only when no contact has that CIN is the
                                // name used, through the user-name lookup.
                                contactInfo = await contactManager.GetContactByCINAsync(srequest, cin);
                                if (contactInfo.Result == null)
                                    contactInfo = await contactManager.GetContactByUserNameAsync(srequest, contactName);
                            }

                            // contactInfo keeps the result of the last lookup. A row whose contact
                            // was not found stops the whole import, even after earlier rows were
                            // saved in this transaction.
                            if (contactInfo.Result != null)
                            {
                                // Each cell from column 3 onward becomes one contact target. For
                                // example, a row with tag T, contact C and the values 100 and 250
                                // under tenures Q1 and Q2 saves (C, T, Q1, 100) and (C, T, Q2,
                                // 250).
                                for (int c = 3; c <= (targetdt.Columns.Count - 1); c++)
                                {
                                    // An empty or text cell fails TryParse, so every target column
                                    // needs a number in every row. TryParse and Convert.ToDecimal
                                    // both parse with the current culture.
                                    bool isDecimal = decimal.TryParse(targetdtrow[c].ToString(), out _);
                                    if (isDecimal)
                                    {
                                        decimal targetValue = Convert.ToDecimal(targetdtrow[c].ToString());
                                        // The tag lookup sits inside the cell loop but runs only
                                        // when the name differs from the cached one. The name that
                                        // is searched for and cached is the one after the
                                        // character replacement below.
                                        if (temptagname != tagName)
                                        {
                                            temptagname = "";
                                            tagName = tagName.Replace("�", "–");
                                            temptagname = tagName;
                                            tagsInfo = await GetTagAsync(srequest, tagName, targetDefinitionInfo.Result.LobId);
                                        }

                                        // Only the first matching tag is used. Several tags with
                                        // the same name under the line of business cause no error.
                                        if (tagsInfo.Result.Count != 0)
                                        {

                                            var Creq = new Galmelio.TM.Objects.Targets.Requests.ContactTarget()
                                            {
                                                ContactId = contactInfo.Result.ContactId,
                                                TagId = tagsInfo.Result[0].TagId,
                                                BreakupTenureId = BreakupTenures[c],
                                                TargetDefinitionId = targetDefinitionInfo.Result.TargetDefinitionId,
                                                TargetValue = targetValue
                                            };

                                            // The save is made with arequest, so it joins the
                                            // transaction opened above. Its response is not
                                            // checked here.
                                            await SaveContactTargetAsync(arequest, Creq);
                                        }
                                        else
                                        {
                                            // The rollback runs only when this call owns the
                                            // transaction. The same pattern repeats in each error
                                            // branch below.
                                            if (requestTrans.StartedLocal)
                                                await arequest.RollbackTransactionAsync();
                                            return ActionResponse<List<string>>.CreateErrorResponse("417", "Please Enter Valid Tag");
                                        }

                                    }
                                    else
                                    {
                                        if (requestTrans.StartedLocal)
                                            await arequest.RollbackTransactionAsync();
                                        return ActionResponse<List<string>>.CreateErrorResponse("417", "Please Enter Valid Target Value");
                                    }



                                }
                            }
                            else
                            {
                                if (requestTrans.StartedLocal)
                                    await arequest.RollbackTransactionAsync();
                                return ActionResponse<List<string>>.CreateErrorResponse("417", "Please Enter Valid contact name");
                            }
                        }
                    }
                    else
                    {
                        if (requestTrans.StartedLocal)
                            await arequest.RollbackTransactionAsync();
                        return ActionResponse<List<string>>.CreateErrorResponse("417", "No Records Found");
                    }
                }
                else
                {
                    if (requestTrans.StartedLocal)
                        await arequest.RollbackTransactionAsync();
                    return ActionResponse<List<string>>.CreateErrorResponse("417", "Import file is empty or no file is selected for uploading");
                }
                // The commit is reached only after every row and cell has been saved. For example,
                // 10 rows with 4 tenure columns give 40 saves in one transaction.
                if (requestTrans.StartedLocal)
                    await arequest.CommitTransactionAsync();

                return ActionResponse<List<string>>.CreateSuccessResponse("Target Imported Successfully");
            }
        }



        /// <summary>
        /// Builds the edit grid for one contact under one target definition. It has one row per tag
        /// and, within each row, one cell per breakup tenure holding the saved target value or
        /// zero.
        /// </summary>
        [SelectMethod(ApiName = "getemptargetdetails", ParamName1 = "targetdefinitionid", ParamName2 = "Contactid",
            AppName = "tm", Description = "to get emp target details", UniqueName = "galmelio_tm_targets_getemptargetdetails",
            MethodName = "getemptargetdetails", ModuleName = "targets", PackageName = "galmelio")]
        public async Task<SelectResponse<ContactTargetDefinition>> GetEmpTargetDetailsAsync(SelectRequest srequest, long TargetDefinitionId, long ContactId)
        {
            var contactManager = DependencyConfig.Resolve<IContactManager>();
            var selectresponse = new SelectResponse<ContactTargetDefinition>();
            var targetDefinitionInfo = await GetTargetDefinitionAsync(srequest, TargetDefinitionId);
            // The filter is set on the shared srequest, so it applies to the provider and tag
            // lookups that follow. It excludes tags whose ParentId equals the definition's tag
            // parent.
            srequest.Filter(!Exp.Eq(Tag.Property.ParentId.ToString(), targetDefinitionInfo.Result.TagParentId));
            var targetProviderInfo = await GetTargetProviderAsync(srequest, targetDefinitionInfo.Result.ProviderId);

            var tagsdt = await GetTagsByParentAsync(srequest, targetProviderInfo.Result.TagCategoryId, targetProviderInfo.Result.TagCategoryId, targetDefinitionInfo.Result.TagParentId);

            // Clearing the filter keeps the tag condition out of the contact and tenure lookups,
            // which use the same srequest.
            srequest.Filter(null);
            var contactsInfo = await contactManager.GetContactAsync(srequest, ContactId);
            var breakupTenureDatesList = await GetBreakupTenureDatesAsync(srequest, TargetDefinitionId);

            var model = new ContactTargetDefinition
            {
                ContactList = new List<EditContactTargets>(),
                BreakupTenureName = new List<string>(),
                ContactName = contactsInfo.Result.ContactName,
                CIN = contactsInfo.Result.CIN,
                Contactid = contactsInfo.Result.ContactId,
                BreakupTenureid = targetDefinitionInfo.Result.BreakupTenureId,
                BreakupTenurelist = new List<Breakuptotals>()
            };
            if (tagsdt != null)
            {
                for (int i = 0; i < tagsdt.Rows.Count; i++)
                {

                    long employeeId = contactsInfo.Result.ContactId;

                    var contactTarget = new EditContactTargets();
                    var tagId = Convert.ToInt64(tagsdt.Rows[i]["TagId"]);
                    contactTarget.TagName = tagsdt.Rows[i]["TagName"].ToString();
                    contactTarget.TargetValues = new List<ContactTargets>();
                    contactTarget.TagId = tagId;
                    if (breakupTenureDatesList != null)
                    {
                        // Each tag gets one cell per tenure, in the order the tenure list returns
                        // them. BreakupTenureName below lists the same tenures in the same order,
                        // so cell j of every row falls under header j.
                        for (int j = 0; j < breakupTenureDatesList.Result.Count; j++)
                        {
                            var breakupTenureDates = breakupTenureDatesList.Result[j];
                            var breakupTenure = new Breakuptotals();
                            var contactTargets = new ContactTargets();
                            // Looks up the saved target for this tag, tenure, definition and
                            // contact.
                            var contactTargetInfo = await CheckContactTargetAsync(srequest,
                                tagId, breakupTenureDates.BreakupTenureId,
                                TargetDefinitionId, employeeId);
                            if (contactTargetInfo != null)
                            {
                                contactTargets.BreakupTenureName = breakupTenureDates.BreakupTenureName;
                                contactTargets.BreakupTenureId = breakupTenureDates.BreakupTenureId;
                                contactTargets.ContactTargetId = contactTargetInfo.Result.ContactTargetId;
                                contactTargets.TargetValue = contactTargetInfo.Result.TargetValue;

                            }
                            else
                            {
                                contactTargets.BreakupTenureName = breakupTenureDates.BreakupTenureName;
                                contactTargets.BreakupTenureId = breakupTenureDates.BreakupTenureId;
                                contactTargets.ContactTargetId = 0;
                                contactTargets.TargetValue = 0;
                            }
                            // BreakupTenurelist gets one entry per tag and tenure, not one per
                            // tenure. With 3 tags and 4 tenures it holds 12 entries, each the
                            // value of a single cell, while BreakupTenureName holds 4.
                            breakupTenure.BreakupTenureName = contactTargets.BreakupTenureName;
                            breakupTenure.totalValue = contactTargets.TargetValue;
                            model.BreakupTenurelist.Add(breakupTenure);
                            contactTarget.TargetValues.Add(contactTargets);
                        }

                    }
                    model.ContactList.Add(contactTarget);
                }
            }
            // The header names are added once per tenure, separately from the tag rows, so they
            // appear even when there are no tags.
            if (breakupTenureDatesList != null)
            {
                for (int j = 0; j < breakupTenureDatesList.Result.Count; j++)
                {
                    var breakupTenureDates = breakupTenureDatesList.Result[j];
                    model.BreakupTenureName.Add(breakupTenureDates.BreakupTenureName);
                }
            }
            selectresponse.Result = model;
            return selectresponse;
        }

        /// <summary>
        /// Saves edited grid cells in one transaction, then recomputes target-versus-achievement
        /// figures for the definition of the first cell.
        /// </summary>
        [ActionMethod(ApiName = "savecontacttargets", AppName = "tm", Description = "to save contact targets",
                UniqueName = "galmelio_tm_targets_savecontacttargetsfromgrid", MethodName = "savecontacttargets",
                ModuleName = "targets", PackageName = "galmelio")]
        public async Task<ActionResponse<Galmelio.TM.Targets.Infos.ContactTarget>> SaveContactTargetsFromGridAsync(ActionRequest arequest, List<Galmelio.TM.Objects.Targets.Requests.ContactTarget> model)
        {
            // result keeps only the response of the last save, and earlier responses are dropped.
            ActionResponse<Galmelio.TM.Targets.Infos.ContactTarget> result = null;
            using (var requestTrans = await arequest.BeginTransactionAsync())
            {
                // A null model throws in foreach. An empty model saves nothing, leaves result
                // null, skips the update and returns null.
                foreach (var item in model)
                {
                    // Each item is copied field by field into a new request object, so only these
                    // six fields reach SaveContactTargetAsync.
                    var ObjReq = new Galmelio.TM.Objects.Targets.Requests.ContactTarget()
                    {
                        ContactTargetId = item.ContactTargetId,
                        ContactId = item.ContactId,
                        BreakupTenureId = item.BreakupTenureId,
                        TagId = item.TagId,
                        TargetDefinitionId = item.TargetDefinitionId,
                        TargetValue = item.TargetValue
                    };
                    result = await SaveContactTargetAsync(arequest, ObjReq);
                }
                if (requestTrans.StartedLocal)
                    await arequest.CommitTransactionAsync();

            }
            // The update runs after the using block, outside the transaction. It uses the first
            // item's TargetDefinitionId for the whole batch, so a batch spanning several
            // definitions updates only the first one.
            if (result != null)
            {
                var targetdefinitionid = model[0].TargetDefinitionId;
                await UpdateTargetvsAchieveeAsync(arequest, targetdefinitionid);
            }
            return result;

        }


        /// <summary>
        /// Lists each customer contact linked to the signed-in user, with the definition's total
        /// target, the achieved value and the percentage achieved.
        /// </summary>
        [SelectMethod(ApiName = "getcustomertargetvsachive", ParamName1 = "authToken", ParamName2 = "targetdefinitionid",
            AppName = "tm", Description = "to get customer target and achive details", UniqueName = "galmelio_tm_targets_getcustomertargetvsachive",
            MethodName = "getcustomertargetvsachive", ModuleName = "targets", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Galmelio.TM.Targets.Infos.ContactTarget>>> GetcustomerwiseTargetVSAchiveAsync(SelectRequest srequest, string authToken, long TargetDefinitionId)
        {
            // The signed-in user's id is passed as the parent, together with the definition's
            // contact tag parent, to pick the contacts.
            long parentId = srequest.Identity.UserId;
            List<Galmelio.TM.Targets.Infos.ContactTarget> models = new List<Galmelio.TM.Targets.Infos.ContactTarget>();
            var targetDefinitionInfo = await GetTargetDefinitionAsync(srequest, TargetDefinitionId);

            var contactsInfo = await GetContactsbyTagParentIdAsync(srequest, targetDefinitionInfo.Result.ContactTagParentId, parentId, targetDefinitionInfo.Result.TargetDefinitionId);



            if (contactsInfo.Result != null)
            {
                for (int i = 0; i < contactsInfo.Result.Count; i++)
                {
                    Decimal totalTarget = 0;
                    Decimal achievedTarget = 0;
                    Decimal percentage = 0;
                    long contactId = Convert.ToInt64(contactsInfo.Result[i].ContactId);
                    string contactName = contactsInfo.Result[i].ContactName;
                    // When TargetDefinitionId is 0, each contact is still listed, with all three
                    // figures 0.
                    if (TargetDefinitionId != 0)
                    {
                        // The call that takes the definition gives the total target. The call with
                        // the contact id, definition id and false gives the value stored as
                        // achievedTarget.
                        totalTarget = await GetCustomerTargetAsync(srequest, targetDefinitionInfo.Result, contactId);
                        achievedTarget = await GetCustomerTargetAsync(srequest, contactId, TargetDefinitionId, false);
                        // For a target of 400 and 150 achieved, 150 / 400 × 100 gives 37.5. A zero
                        // target gives 0 instead of a division error. Math.Round on decimal rounds
                        // halves to even, so 12.345 becomes 12.34.
                        percentage = (totalTarget != 0) ? Math.Round((achievedTarget / totalTarget) * 100, 2) : 0;
                    }
                    models.Add(new Galmelio.TM.Targets.Infos.ContactTarget
                    {
                        EmployeeId = contactId.ToString(),
                        EmployeeName = contactName,
                        TargetValue = totalTarget,
                        AchievedTarget = achievedTarget,
                        Percentage = percentage
                    });
                }
            }
            var jsonData = JsonConvert.SerializeObject(models);
            var response = new SelectResponse<List<Galmelio.TM.Targets.Infos.ContactTarget>>() { Result = models };
            return response;
        }

        /// <summary>
        /// Builds a flat list of target entries forming the signed-in user's reporting tree for one
        /// definition. Each employee with reports appears twice: once with an EmployeeId ending in
        /// "p" and a total from the call with false, and once with the bare id and a total from the
        /// default call. Employees without reports appear once, under their manager.
        /// </summary>
        [SelectMethod(ApiName = "createempwisetarget", ParamName1 = "authToken", ParamName2 = "TargetDefinitionId",
            AppName = "tm", Description = "create emp wise target", UniqueName = "galmelio_tm_targets_createempwisetarget",
            MethodName = "createempwisetarget", ModuleName = "targets", PackageName = "galmelio")]
        public async Task<SelectResponse<List<EmployeesTarget>>> CreateEmpwiseTargetAsync(SelectRequest srequest, string authToken, long TargetDefinitionId)
        {
            long parentId = 0;
            Decimal totalTarget = 0;
            List<EmployeesTarget> models = new List<EmployeesTarget>();

            parentId = srequest.Identity.UserId;
            var targetDefinitionInfo = await GetTargetDefinitionAsync(srequest, TargetDefinitionId);
            if (targetDefinitionInfo.Result != null)
            {
                var currentUserInfo = await GetEmployeeAsync(srequest, parentId);
                if (currentUserInfo.Result != null)
                {
                    if (TargetDefinitionId != 0)
                    {
                        totalTarget = await GetEmployeeTargetAsync(srequest, parentId, TargetDefinitionId, false);
                    }
                    // The root entry has the "p" suffix and ParentId null. The entry after it uses
                    // the bare id, with ParentId set to the same employee's id.
                    models.Add(new EmployeesTarget
                    {
                        EmployeeId = currentUserInfo.Result.EmployeeId.ToString() + "p",
                        EmployeeName = currentUserInfo.Result.EmployeeName,
                        ParentId = null,
                        TargetValue = totalTarget
                    });

                    // This call runs even when TargetDefinitionId is 0.
                    totalTarget = await GetEmployeeTargetAsync(srequest, parentId, TargetDefinitionId);

                    models.Add(new EmployeesTarget
                    {
                        EmployeeId = currentUserInfo.Result.EmployeeId.ToString(),
                        EmployeeName = currentUserInfo.Result.EmployeeName,
                        ParentId = currentUserInfo.Result.EmployeeId,
                        TargetValue = totalTarget
                    });
                    // Returns the employees under the current user in the definition's line of
                    // business. Each row must hold employeeid, employeename and managerid, and
                    // Convert.ToInt64 throws when an id is DBNull.
                    var employeedt = await GetEmployeesAsync(srequest, parentId, targetDefinitionInfo.Result.LobId);



                    for (int i = 0; i < employeedt.Rows.Count; i++)
                    {
                        long employeeId = Convert.ToInt64(employeedt.Rows[i]["employeeid"]);
                        string employeeName = Convert.ToString(employeedt.Rows[i]["employeename"]);
                        long managerId = Convert.ToInt64(employeedt.Rows[i]["managerid"]);
                        // Rows with an empty name add no entry.
                        if (employeeName == "")
                        {

                        }
                        else
                        {
                            if (TargetDefinitionId != 0)
                            {
                                totalTarget = await GetEmployeeTargetAsync(srequest, employeeId, TargetDefinitionId);
                            }
                            // Whether this employee has reports decides whether they appear as a
                            // pair of entries or as a single leaf.
                            var employeesListInfo = await GetEmployeesAsync(srequest, employeeId);

                            if (employeesListInfo.Result.Count > 0)
                            {
                                // For an employee with reports, the total computed above is
                                // replaced by this call and the next one. Only a leaf keeps it.
                                totalTarget = await GetEmployeeTargetAsync(srequest, employeeId, TargetDefinitionId, false);
                                models.Add(new EmployeesTarget
                                {
                                    EmployeeId = Convert.ToString(employeedt.Rows[i]["employeeid"]) + "p",
                                    EmployeeName = employeeName,
                                    ParentId = managerId,
                                    TargetValue = totalTarget
                                });

                                totalTarget = await GetEmployeeTargetAsync(srequest, employeeId, TargetDefinitionId);
                                // ParentId here is the employee's own id. Employees reporting to
                                // this one carry the same number as their managerid, which becomes
                                // their ParentId.
                                models.Add(new EmployeesTarget
                                {
                                    EmployeeId = employeeId.ToString(),
                                    EmployeeName = employeeName,
                                    ParentId = employeeId,
                                    TargetValue = totalTarget
                                });

                            }
                            else
                            {
                                models.Add(new EmployeesTarget
                                {
                                    EmployeeId = employeeId.ToString(),
                                    EmployeeName = employeeName,
                                    ParentId = managerId,
                                    TargetValue = totalTarget
                                });
                            }
                        }
                    }
                    var jsonData = JsonConvert.SerializeObject(models);
                    var response = new SelectResponse<List<EmployeesTarget>>() { Result = models };
                    return response;
                }
                else
                {
                    // An unknown user or definition gives an error response with code "1" and no
                    // list.
                    var response = SelectResponse<List<EmployeesTarget>>.CreateErrorResponse("1", "User not Found");
                    return response;
                }
            }
            else
            {
                var response = SelectResponse<List<EmployeesTarget>>.CreateErrorResponse("1", "TargetDefinition not Found");
                return response;
            }
        }
    }
}

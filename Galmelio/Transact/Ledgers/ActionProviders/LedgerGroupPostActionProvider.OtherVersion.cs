/*
 * Runs as a post-operation action on a ledger group form: it handles saves and deletes. On a save
 * that carries a LedgerGroupName, it reloads the groups with that name, gives the group a
 * generated LG series code and writes back its hierarchy path and parent. It then either marks all
 * of the group's ledgers primary, or, for a non-primary group, checks the group against the six
 * default chart-of-account path templates. That check can reject the save with an HTML list of the
 * offending groups and ledgers. If the check passes and the group has a parent, a raw SQL batch
 * moves matching ledger and group rows from one approval status value to another. On a delete it
 * refuses while any ledger still points at the group.
 */
using Galmelio.CRM.Extensions;
using Galmelio.CRM.Forms.Entities;
using Galmelio.CRM.Forms.Managers;
using Galmelio.CRM.Forms.Requests;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Events;
using Galmelio.Transact.Accounting.Extensions;
using Galmelio.Transact.Forms.Enums;
using Galmelio.Transact.Forms.Providers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Helpers.JsonHelper;
using Unibase.Platform.Attributes;
using Unibase.Platform.Data;
using Unibase.Platform.Extensions;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Utils;
using Unibase.Platform.Generic;
using Unibase.Platform.Keys;
using Unibase.Platform.Partners.Managers;
using Unibase.Platform.Providers;
using Unibase.Platform.Series.Events;
using Unibase.Platform.Series.Requests;
using Unibase.Core;
using Unibase.Platform.Objects;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Enums;
using Unibase.Data;
using Unibase.Helpers.ExcelHelper;
using Microsoft.Extensions.Configuration;
using Unibase.Platform.Objects.Models;
using Unibase.Platform.Exceptions;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Managers.AccountingManagers;
using Galmelio.Transact.Accounting.Transact;
using Unibase.Core.Extensions;

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    /// <summary>
    /// Form action provider identified by Actions.LedgerGroupPostActionProvider. Its ExecuteAsync
    /// receives the transaction argument of a ledger group form operation and returns an
    /// ActionResponse. Code, Errors and Message are set only on the two rejection paths, both as
    /// BadRequest.
    /// </summary>
    public class LedgerGroupPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        /// <summary>
        /// Literal name reported to the form action framework; it is a fixed string and does not
        /// follow this class's namespace, so moving or renaming the class leaves it unchanged.
        /// </summary>
        public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.Ledgers.LedgerGroupPostActionProvider"; } }
        /// <summary>
        /// Display name and description carry the same text.
        /// </summary>
        public string FormActionName { get { return "Ledger Group Post Action Provider"; } }
        public string Description { get { return "Ledger Group Post Action Provider"; } }

        /// <summary>
        /// Identity of this provider; AppliedApps returns this same key.
        /// </summary>
        public UniqueKey UniqueId { get { return Actions.LedgerGroupPostActionProvider; } }

        /// <summary>
        /// Casts FormActionType.PostOperation to int, marking this provider as a post-operation
        /// action.
        /// </summary>
        public int ActionType { get { return (int)FormActionType.PostOperation; } }

        /// <summary>
        /// Reads three members of the dynamic TransactionArg: existingData, which is used only on
        /// delete; currentObj, which gates the save path; and docParams, which supplies the ledger
        /// group values actually processed. Returns early with BadRequest when the chart-of-account
        /// check or the delete guard fails, and otherwise returns the response it created.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Read only in the delete branch, where its LedgerGroupId selects the ledgers to look
            // for.
            var existingData = request.TransactionArg.As<dynamic>().existingData;

            // Used only as a gate in the condition below; the field values that drive the save
            // logic come from the ledger group document parameter's CurrentObject instead.
            var currentObj = request.TransactionArg.As<dynamic>().currentObj;

            // The as-cast yields null when docParams is not a List<DocParameter>, and the Find
            // call on the next line then throws.
            var docParams = request.TransactionArg.As<dynamic>().docParams as List<DocParameter>;

            // Null when no document parameter is a ledger group; it is only dereferenced inside
            // the branch that first confirms such a parameter exists, so in that case the save
            // logic is simply skipped.
            var ledgerGroup = docParams.Find(x => x.DocType == Constants.EntityName.LedgerGroup);
            // The opening <ul> is written now, but the list items and the closing </ul> are only
            // appended on the rejection path, where the whole string becomes part of
            // response.Message.
            var sb = new System.Text.StringBuilder();
            sb.Append("<ul>");
            // Every return path returns this one instance, and it is filled in only when a check
            // rejects the operation.
            var response = new ActionResponse<FormActionResponse>();

            // Save-side work runs only for a non-null current object that contains a
            // LedgerGroupName key, and only when the operation is not a delete; a delete skips
            // this block and reaches the guard near the end.
            if (currentObj != null && ((ExpandoObject)currentObj).AsDictionary().ContainsKey("LedgerGroupName") && request.OperationType != (int)DboOperation.Delete)
            {

                // Confirms that at least one ledger group parameter exists before the [0] index
                // below, which would throw on an empty result.
                if (docParams.Any(x =>
                {
                    return x.DocType == Galmelio.Transact.Ledgers.Constants.EntityName.LedgerGroup;
                }))
                {
                    // Takes the first ledger group document parameter; when several exist, only
                    // the first one's CurrentObject is used for everything that follows.
                    IDictionary<string, object> currentObj2 = (docParams.Where(x =>
                    {
                        return x.DocType == Galmelio.Transact.Ledgers.Constants.EntityName.LedgerGroup;
                    }).ToList())[0].CurrentObject.AsDictionary();
                    // An empty dictionary skips the whole save path, and the method returns the
                    // response with nothing set.
                    if (currentObj2.Count > 0)
                    {

                        // Declared here but assigned only on the path that passes the template
                        // check and reaches the SQL update.
                        Unibase.Data.ConnectionInfo connectionInfo;
                        List<Parameter> list;

                        // Loads every ledger group whose name equals the submitted
                        // LedgerGroupName, with each group's Ledgers expanded. This set is the
                        // only data that the hierarchy, template and error-list logic below
                        // inspects, so groups with other names never appear there.
                        var UpdatedLedgerGroups = await AppLedgerManager.SelectAsync<Galmelio.Transact.Accounting.Infos.LedgerGroup>(new SelectRequest()
                        {
                            Exp = AccountingConstants.EntityField.LedgerGroupName == currentObj2[Galmelio.Transact.Ledgers.Constants.EntityField.LedgerGroupName],
                            Expands = new List<Unibase.Data.Expressions.Expand> { AccountingConstants.EntityRelation.LedgerGroup_Ledgers.Expand() },
                            Select = new List<Unibase.Data.Expressions.Field> { AccountingConstants.EntityField.LedgerGroupId, AccountingConstants.EntityField.LedgerGroupName, AccountingConstants.EntityField.LedgerGroupCode, AccountingConstants.EntityField.HierarchyPath, AccountingConstants.EntityField.HierarchyParentId }

                        });

                        // Parsed from the submitted object, not from the query result; a missing
                        // key or a non-numeric value throws here, before any update runs.
                        long CurrentGroupId = long.Parse(currentObj2[Galmelio.Transact.Ledgers.Constants.EntityField.LedgerGroupId].ToString());
                        // Both lists hold values only from fetched groups whose id equals
                        // CurrentGroupId. When the name query did not return the current group,
                        // they are empty and the FirstOrDefault calls below yield null.
                        var hierarchyParentIds = UpdatedLedgerGroups.Entities.Where(x => x.LedgerGroupId == CurrentGroupId).Select(x => x.HierarchyParentId).ToList();
                        var hierarchypath = UpdatedLedgerGroups.Entities.Where(x => x.LedgerGroupId == CurrentGroupId).Select(x => x.HierarchyPath).ToList();

                        // Generates the group code from a series keyed by the ledger group
                        // parameter's DBO_ID, using prefix LG, the tenant id prefix and left
                        // padding to width 6. ledgerGroup is non-null here because the enclosing
                        // branch checked that a ledger group parameter exists.
                        var seriesResult = await SeriesManager.GenerateAsync(new GenerateSeries() { DocId = ledgerGroup.CurrentObject.AsDictionary()[Constants.EntityField.DBO_ID].ToString().ToLong(), Prefix = "LG", UseTenantIDPrefix = true, PadLeft = true, PadWidth = 6, IsRunning = true });
                        await LedgerManager.UpdateAsync<bool>(exp: Galmelio.Transact.Accounting.Entities.LedgerParentEntity.Columns.LedgerCode == seriesResult.Entity.GeneratedText, update: () => new Galmelio.Transact.Accounting.Entities.LedgerParentEntity() { LedgerCode = seriesResult.Entity.GeneratedText });

                        // Sets the generated code on the current group, and sets HierarchyPath and
                        // HierarchyParentId to the first matching fetched values, which are null
                        // when no fetched row matched CurrentGroupId.
                        await LedgerManager.UpdateAsync<bool>(exp: Galmelio.Transact.Accounting.Entities.LedgerGroup.Columns.LedgerGroupId == CurrentGroupId, update: () => new Galmelio.Transact.Accounting.Entities.LedgerGroup()
                        {
                            LedgerGroupCode = seriesResult.Entity.GeneratedText,
                            HierarchyPath = hierarchypath.FirstOrDefault(),
                            HierarchyParentId = hierarchyParentIds.FirstOrDefault()
                        });

                        // The unboxing cast needs IsPrimary to hold a bool; a null or a value of
                        // another type throws before either branch runs.
                        if ((bool)currentObj2[Galmelio.Transact.Ledgers.Constants.EntityField.IsPrimary] == true)
                        {
                            // Replaced by the reloaded entity when one is found.
                            Galmelio.Transact.Accounting.Entities.LedgerGroup parentEntity = new Galmelio.Transact.Accounting.Entities.LedgerGroup();
                            // Reloads the group by id through LedgerGroupManager; when no entity
                            // comes back, a primary group gets no ledger update.
                            var parentData = await LedgerGroupManager.SelectAsync(id: CurrentGroupId);
                            if (parentData.Entity != null)
                            {
                                // If the returned entity is not a LedgerGroup, the as-cast yields
                                // null and the next line throws.
                                parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;

                                // The id passes through int.Parse, so an id above int.MaxValue
                                // throws OverflowException even though the target is a long.
                                long groupID = int.Parse(parentEntity.LedgerGroupId.ToString());
                                // Every ledger assigned to this group is flagged primary and
                                // re-pointed at the reloaded group through an entity reference
                                // built from its key.
                                await LedgerManager.UpdateAsync<bool>(exp: Galmelio.Transact.Accounting.Entities.Ledger.Columns.LedgerGroupId == groupID, update: () => new Galmelio.Transact.Accounting.Entities.Ledger()
                                {
                                    IsPrimary = true,
                                    LedgerGroup = AccountingConstants.EntityManager.LedgerGroupManager.CreateEntityRef<Galmelio.Transact.Accounting.Entities.LedgerGroup>(key: parentData.Entity.PrimaryKey.UniqueId)
                                });
                            }

                        }

                        else if ((bool)currentObj2[Galmelio.Transact.Ledgers.Constants.EntityField.IsPrimary] == false)
                        {

                            // Parsed through int the same way as in the primary branch; the value
                            // comes from the submitted object and equals CurrentGroupId for any id
                            // within int range.
                            long groupID = int.Parse(currentObj2[Galmelio.Transact.Ledgers.Constants.EntityField.LedgerGroupId].ToString());
                            Galmelio.Transact.Accounting.Entities.LedgerGroup parentEntity = new Galmelio.Transact.Accounting.Entities.LedgerGroup();
                            // A missing group skips both the template check and the status update,
                            // and the response is left with nothing set.
                            var parentData = await LedgerGroupManager.SelectAsync(id: groupID);


                            if (parentData.Entity != null)
                            {
                                parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;

                                // groupList holds the rejection message and ledger holds the HTML
                                // items; both stay empty unless one of the six template blocks
                                // below finds ledgers under the current group.
                                string groupList = "";
                                string ledger = "";
                                // Each of these six strings is the comma-joined ids of the fetched
                                // groups whose HierarchyPath equals one template. For example,
                                // fetched groups 4 and 9 on the Equity template give equityPaths
                                // "4,9", while no matching group gives an empty string, and that
                                // block is then skipped.
                                var defaultPaths = string.Join(',', UpdatedLedgerGroups.Entities.Where(x => x.HierarchyPath == AccountingConstants.DefaultPathTemplates.Default.Template).Select(x => x.LedgerGroupId));
                                var equityPaths = string.Join(',', UpdatedLedgerGroups.Entities.Where(x => x.HierarchyPath == AccountingConstants.DefaultPathTemplates.Equity.Template).Select(x => x.LedgerGroupId));
                                var liabilitiesPaths = string.Join(',', UpdatedLedgerGroups.Entities.Where(x => x.HierarchyPath == AccountingConstants.DefaultPathTemplates.Liabilities.Template).Select(x => x.LedgerGroupId));
                                var assetPaths = string.Join(',', UpdatedLedgerGroups.Entities.Where(x => x.HierarchyPath == AccountingConstants.DefaultPathTemplates.Assets.Template).Select(x => x.LedgerGroupId));
                                var incomePaths = string.Join(',', UpdatedLedgerGroups.Entities.Where(x => x.HierarchyPath == AccountingConstants.DefaultPathTemplates.Income.Template).Select(x => x.LedgerGroupId));
                                var expensePaths = string.Join(',', UpdatedLedgerGroups.Entities.Where(x => x.HierarchyPath == AccountingConstants.DefaultPathTemplates.Expense.Template).Select(x => x.LedgerGroupId));
                                // Holds the current group's id only when the group has a parent
                                // and its path matches none of the six templates; otherwise it is
                                // empty. For example, current group 12 with parent 3 and a custom
                                // path gives "12". The same string is bound as @Result in the SQL
                                // update below.
                                var parentPath = string.Join(',', UpdatedLedgerGroups.Entities.Where(x => x.LedgerGroupId == CurrentGroupId &&
                                (x.HierarchyParentId != null && x.HierarchyPath != AccountingConstants.DefaultPathTemplates.Default.Template
                                && x.HierarchyPath != AccountingConstants.DefaultPathTemplates.Equity.Template &&
                                x.HierarchyPath != AccountingConstants.DefaultPathTemplates.Liabilities.Template &&
                                x.HierarchyPath != AccountingConstants.DefaultPathTemplates.Assets.Template &&
                                x.HierarchyPath != AccountingConstants.DefaultPathTemplates.Income.Template &&
                                x.HierarchyPath != AccountingConstants.DefaultPathTemplates.Expense.Template)).Select(x => x.LedgerGroupId));

                                // An empty parentPath skips all six template blocks, so groupList
                                // stays empty and the save cannot be rejected.
                                if (!string.IsNullOrEmpty(parentPath))
                                {
                                    if (!string.IsNullOrEmpty(defaultPaths))
                                    {
                                        // A plain substring test on the joined strings: with
                                        // parentPath "12" it succeeds for a list "1" or "12" and
                                        // fails for a list "4,12".
                                        if (parentPath.Contains(defaultPaths))
                                        {
                                            // The current group's ledgers as loaded by the name
                                            // query; with no ledgers the ForEach below never runs
                                            // and this block leaves groupList empty.
                                            var currentGroupLedgers = UpdatedLedgerGroups.Entities.Where(x => x.LedgerGroupId == CurrentGroupId).SelectMany(x => x.Ledgers);
                                            // The body does not depend on ledgerEntity, so each
                                            // pass assigns ledger and groupList again from the
                                            // same data.
                                            currentGroupLedgers.ToList().ForEach(ledgerEntity =>
                                            {
                                                // Any primary ledger in the group selects this
                                                // branch; otherwise the else branch runs if at least
                                                // one ledger is not primary.
                                                if (currentGroupLedgers.Any(x => x.IsPrimary == true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    // parentEntity was reloaded by the current group's
                                                    // id, so its LedgerGroupId equals CurrentGroupId.
                                                    // This call lists that group's child groups as code
                                                    // : name, passing <li> and </li> as delimiters, and
                                                    // the next statement appends the children's ledgers
                                                    // in the same form.
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                                                    .Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    // Setting groupList is what triggers the BadRequest
                                                    // return after the blocks; every branch sets the
                                                    // same text.
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";
                                                }
                                                else if (currentGroupLedgers.Any(x => x.IsPrimary != true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    // Reached only when no ledger in the group is
                                                    // primary, and it lists the child groups of
                                                    // CurrentGroupId. The groupList test lets every
                                                    // group through while groupList is empty, and
                                                    // afterwards excludes only a group whose code equals
                                                    // the message text.
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == CurrentGroupId && (x.LedgerGroupCode != groupList || groupList == "")).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                         .Where(x => x.HierarchyParentId == CurrentGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    // The same message as the primary branch, so both
                                                    // branches reject the save in the same way.
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";

                                                }
                                            });

                                        }
                                    }

                                    // Equity-template version of the same check. The blocks run in
                                    // sequence, so a later matching block overwrites the ledger
                                    // and groupList values left by an earlier one.
                                    if (!string.IsNullOrEmpty(equityPaths))
                                    {
                                        if (parentPath.Contains(equityPaths))
                                        {
                                            // Recomputed from the same fetched data as in the
                                            // default block, so it yields the same ledgers.
                                            var currentGroupLedgers = UpdatedLedgerGroups.Entities.Where(x => x.LedgerGroupId == CurrentGroupId).SelectMany(x => x.Ledgers);
                                            currentGroupLedgers.ToList().ForEach(ledgerEntity =>
                                            {
                                                if (currentGroupLedgers.Any(x => x.IsPrimary == true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                                   .Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";
                                                }
                                                else if (currentGroupLedgers.Any(x => x.IsPrimary != true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == CurrentGroupId && (x.LedgerGroupCode != groupList || groupList == "")).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                                       .Where(x => x.HierarchyParentId == CurrentGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";
                                                }
                                            });
                                        }
                                    }

                                    // Liabilities-template version of the same check; it runs
                                    // whether or not the earlier blocks matched.
                                    if (!string.IsNullOrEmpty(liabilitiesPaths))
                                    {
                                        if (parentPath.Contains(liabilitiesPaths))
                                        {
                                            var currentGroupLedgers = UpdatedLedgerGroups.Entities.Where(x => x.LedgerGroupId == CurrentGroupId).SelectMany(x => x.Ledgers);
                                            currentGroupLedgers.ToList().ForEach(ledgerEntity =>
                                            {
                                                if (currentGroupLedgers.Any(x => x.IsPrimary == true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                                   .Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";
                                                }
                                                else if (currentGroupLedgers.Any(x => x.IsPrimary != true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == CurrentGroupId && (x.LedgerGroupCode != groupList || groupList == "")).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                                       .Where(x => x.HierarchyParentId == CurrentGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";
                                                }
                                            });
                                        }
                                    }

                                    // Assets-template version of the same check, with the same
                                    // substring test on parentPath.
                                    if (!string.IsNullOrEmpty(assetPaths))
                                    {
                                        if (parentPath.Contains(assetPaths))
                                        {
                                            var currentGroupLedgers = UpdatedLedgerGroups.Entities.Where(x => x.LedgerGroupId == CurrentGroupId).SelectMany(x => x.Ledgers);
                                            currentGroupLedgers.ToList().ForEach(ledgerEntity =>
                                            {
                                                if (currentGroupLedgers.Any(x => x.IsPrimary == true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                                   .Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";
                                                }
                                                else if (currentGroupLedgers.Any(x => x.IsPrimary != true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == CurrentGroupId && (x.LedgerGroupCode != groupList || groupList == "")).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                                       .Where(x => x.HierarchyParentId == CurrentGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";
                                                }
                                            });
                                        }
                                    }

                                    // Income-template version of the same check.
                                    if (!string.IsNullOrEmpty(incomePaths))
                                    {
                                        if (parentPath.Contains(incomePaths))
                                        {
                                            var currentGroupLedgers = UpdatedLedgerGroups.Entities.Where(x => x.LedgerGroupId == CurrentGroupId).SelectMany(x => x.Ledgers);
                                            currentGroupLedgers.ToList().ForEach(ledgerEntity =>
                                            {
                                                if (currentGroupLedgers.Any(x => x.IsPrimary == true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                                   .Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";
                                                }
                                                else if (currentGroupLedgers.Any(x => x.IsPrimary != true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == CurrentGroupId && (x.LedgerGroupCode != groupList || groupList == "")).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                                       .Where(x => x.HierarchyParentId == CurrentGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";
                                                }
                                            });
                                        }
                                    }

                                    // Expense-template version, the last block; whatever ledger
                                    // and groupList hold after it decides whether the save is
                                    // rejected.
                                    if (!string.IsNullOrEmpty(expensePaths))
                                    {
                                        if (parentPath.Contains(expensePaths))
                                        {
                                            var currentGroupLedgers = UpdatedLedgerGroups.Entities.Where(x => x.LedgerGroupId == CurrentGroupId).SelectMany(x => x.Ledgers);
                                            currentGroupLedgers.ToList().ForEach(ledgerEntity =>
                                            {
                                                if (currentGroupLedgers.Any(x => x.IsPrimary == true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                                   .Where(x => x.HierarchyParentId == parentEntity.LedgerGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";
                                                }
                                                else if (currentGroupLedgers.Any(x => x.IsPrimary != true))
                                                {
                                                    parentEntity = parentData.Entity as Galmelio.Transact.Accounting.Entities.LedgerGroup;
                                                    ledger = UpdatedLedgerGroups.Entities.Where(x => x.HierarchyParentId == CurrentGroupId && (x.LedgerGroupCode != groupList || groupList == "")).Select(x => $"{x.LedgerGroupCode} : {x.LedgerGroupName}").ToList().ToDelimitedString("<li>", "</li>");
                                                    ledger = ledger + UpdatedLedgerGroups.Entities
                                       .Where(x => x.HierarchyParentId == CurrentGroupId).SelectMany(x => x.Ledgers.Select(y => $"{y.LedgerCode} : {y.LedgerName}")).ToList().ToDelimitedString("<li>", "</li>");
                                                    groupList = "The Chart of account combination is not correct as the Group and ledger doesn't belong to the same correct combination.";
                                                }
                                            });
                                        }
                                    }
                                }

                                // Rejection path: the items are closed with </ul> and placed after
                                // the message. Message therefore reads as the sentence followed by
                                // an HTML list, while Errors carries only the plain sentence, and
                                // none of the SQL below runs.
                                if (!string.IsNullOrEmpty(groupList))
                                {
                                    sb.Append(ledger);
                                    sb.Append("</ul>");
                                    response.Code = (int)HttpStatusCode.BadRequest;
                                    response.Errors = new List<string> { groupList };
                                    response.Message = groupList + sb.ToString();
                                    return response;
                                }

                                // The provider's ConnectionInfo is captured here and passed into
                                // the lambda below, which runs the raw SQL.
                                connectionInfo = ConnectionInfo;

                                // Runs a multi-statement SQL text one statement at a time: the
                                // text is split on ';', blank pieces are skipped, and each
                                // remaining piece runs with the same parameter array. The response
                                // is Code 200 with Success true whenever no statement throws.
                                Func<string, List<Parameter>, Unibase.Data.ConnectionInfo, Task<DboExecuteResponse>> executeNoQueryAsync = async (String sqlText, List<Parameter> parameters, Unibase.Data.ConnectionInfo connectionInfo) =>
                                {

                                    var splittedQueryText2 = sqlText.Split(";");

                                    int total = 0;

                                    foreach (var str in splittedQueryText2)
                                    {
                                        // Drops the empty text before the query's leading ';' and
                                        // the trailing whitespace after its final ';', so exactly
                                        // the two update statements run.
                                        if (string.IsNullOrWhiteSpace(str) is false)
                                        {
                                            total += await connectionInfo.Database.ExecuteNonQuery(str, parameters.ToArray());
                                        }

                                    }

                                    return new DboExecuteResponse() { Code = 200, Success = true };
                                };


                                // The status update runs only when the current group had a parent
                                // in the fetched data; a root group, or a group missing from the
                                // name query, skips it.
                                if (hierarchyParentIds.FirstOrDefault() != null)
                                {
                                    // @Result carries parentPath, which at this point is either
                                    // the current group's id or empty.
                                    list = new List<Parameter>
                                    {
                                       new Parameter("@TenantId",TenantId),
                                       new Parameter("@Result",parentPath),
                                       new Parameter("@GroupId",CurrentGroupId)
                                    };

                                    // Both statements change ApprovalStatus from 18000 to 9000 for
                                    // this tenant's rows whose LedgerGroupId matches @Result,
                                    // first in tnt_ledger and then in tnt_ledgergroup.
                                    string query = $@";update tnt_ledger set ApprovalStatus = 9000 where LedgerGroupId In (@Result) and TenantId = @TenantId and ApprovalStatus = 18000;
           update tnt_ledgergroup set ApprovalStatus = 9000 where LedgerGroupId In (@Result) and TenantId = @TenantId and ApprovalStatus = 18000;";

                                    var result2 = executeNoQueryAsync(query, list, connectionInfo).Result;
                                }

                            }
                        }

                    }
                }
            }

            // Delete guard; it runs on its own because the save block above excludes deletes.
            if (request.OperationType == (int)DboOperation.Delete)
            {
                // The id is taken from existingData, the stored record, and a null existingData or
                // LedgerGroupId makes this line throw.
                long ledgerGroupId = long.Parse(existingData.LedgerGroupId.ToString());
                // Queries ledgers whose LedgerGroupId equals the group being deleted; any such
                // ledger stops the delete below.
                var ledgers = await LedgerManager.SelectAsync<Galmelio.Transact.Accounting.Entities.LedgerParentEntity>(new SelectRequest()
                {
                    Exp = AccountingConstants.EntityField.LedgerGroupId == ledgerGroupId
                });

                // With no ledgers still assigned, the delete goes ahead and the response is
                // returned with nothing set.
                if (ledgers.Entities.Any())
                {
                    response.Code = (int)HttpStatusCode.BadRequest;
                    response.Errors = new List<string> { "Ledger Group cannot be deleted, Clear Association" };
                    response.Message = "Ledger Group cannot be deleted, Clear Association";
                    return response;
                }
            }

            // Reached after a save that passed or skipped the checks, or after an allowed delete;
            // no code or message has been set on the response here.
            return response;
        }


        /// <summary>
        /// Lists the apps this provider applies to, which here is only the provider's own key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.LedgerGroupPostActionProvider }; // Specfic to App
            }
        }
        /// <summary>
        /// A single Random instance shared by every RandomString call.
        /// </summary>
        private static Random random = new Random();
        /// <summary>
        /// Builds a string of the given length, each character drawn independently from 36
        /// characters: 26 uppercase letters and 10 digits. For example, length 4 gives something
        /// like "A7QZ". Length 0 gives an empty string, and a negative length makes
        /// Enumerable.Repeat throw ArgumentOutOfRangeException.
        /// </summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

    }
}

/*
 * Reports, for one contact under a target definition, the planned and achieved values per tag,
 * split by breakup period. It loads the definition, its provider, the breakup format and tenure
 * dates, the contact, and the tags under the definition's tag parent. It then reads the
 * definition's stage. Only when the stage is neither Draft nor Void does it walk the tags. For
 * each tag, it reads the per-period targets through GetTargetAsync and builds an SQL query that
 * sums Achieved1 to Achieved31 and unpivots them into one row per period. Both lists are aligned
 * to the breakup period count, with running totals.
 */
using Unibase.Platform.Data;
using Galmelio.TM.Targets.Managers;
using Unibase.Platform.Managers;
using Galmelio.TM.Targets.Infos;
using Galmelio.TM.Objects.Targets.Infos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unibase.Data.Expressions;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;

namespace Galmelio.TM.Targets.Managers
{
    internal partial class TargetManager : BaseManager, ITargetManager
    {
        [SelectMethod(ApiName = "gettagwisetargetdetails", ParamName1 = "targetdefinitionid", ParamName2 = "Contactid", AppName = "tm", Description = "to get tag wise target details", UniqueName = "galmelio_tm_targets_gettagwisetargetdetails", MethodName = "gettagwisetargetdetails", ModuleName = "targets", PackageName = "galmelio")]
        public async Task<SelectResponse<List<EmployeeTargets>>> GetTagwiseTargetDetailsAsync(SelectRequest srequest, long TargetDefinitionId, long ContactId)
        {
            var parentId = ContactId;
            // The contact manager is resolved from the dependency container, and the contact it
            // returns supplies the name copied onto every result item.
            IContactManager contactManager = DependencyConfig.Resolve<IContactManager>();
            var targetDefinitionInfo = await GetTargetDefinitionAsync(srequest, TargetDefinitionId);
            var targetProviderInfo = await GetTargetProviderAsync(srequest, targetDefinitionInfo.Result.ProviderId);
            List<EmployeeTargets> models = new List<EmployeeTargets>();
            var breakupFromat = await GetBreakupFormatAsync(srequest, TargetDefinitionId);
            var contactInfo = await contactManager.GetContactAsync(srequest, ContactId);
            // The returned table must have TagId, ParentTagId and TagName columns, which the tag
            // loop reads by name.
            var tagsdt = await GetTagsByParentAsync(srequest, targetDefinitionInfo.Result.LobId, targetProviderInfo.Result.TagCategoryId, targetDefinitionInfo.Result.TagParentId);
            var breakupDatesInfo = await GetBreakupTenureDatesAsync(srequest, TargetDefinitionId);
            // Formatting now as a short date and parsing it back keeps only today's date at
            // midnight in the current culture; for example, 10:30 on a given day becomes 00:00
            // that day.
            var currentDate = DateTime.Now.ToShortDateString();
            var date = Convert.ToDateTime(currentDate);
            var currentBreakupDates = await GetBreakupTenureDatesAsync(srequest, TargetDefinitionId);
            // Picks the breakup period whose range contains today, with both ends inclusive. If
            // several match, the first in list order wins; if none does, the result is null.
            var currentBreakupDate = breakupDatesInfo.Result.Where(d => d.FromDate <= date && d.Todate >= date).FirstOrDefault();
            if (currentBreakupDate != null)
            {
                // The match is appended to the second fetched list, not to breakupDatesInfo, so
                // the period loops below still run over the original count.
                currentBreakupDates.Result.Add(currentBreakupDate);
            }
            var stageResult = await GetStageStatusAsync(srequest, TargetDefinitionId);
            if (stageResult.Rows.Count > 0)
            {
                // Only the first column of the first stage row is compared, case-sensitively. An
                // empty stage table, a Draft or Void stage, or a null tag table all return an
                // empty list.
                if (stageResult.Rows[0][0].ToString() != "Draft" && stageResult.Rows[0][0].ToString() != "Void")
                {
                    if (tagsdt != null)
                    {
                        for (int i = 0; i < tagsdt.Rows.Count; i++)
                        {
                            var tagId = Convert.ToInt64(tagsdt.Rows[i]["TagId"]);
                            long? parentTagId = Convert.ToInt64(tagsdt.Rows[i]["ParentTagId"]);
                            // Tags directly under the definition's tag parent get a null ParentId
                            // so they appear at the top level. Deeper tags keep their parent tag
                            // id.
                            if (parentTagId == targetDefinitionInfo.Result.TagParentId)
                                parentTagId = null;
                            var tagtarget = await GetTargetAsync(srequest, targetDefinitionInfo.Result.TargetDefinitionId, tagId, ContactId);
                            // In the finished query, column1 and column2 are the default
                            // PostgreSQL names of the lateral VALUES pair, aliased to Achived (the
                            // summed value) and target (its AchievedN label).
                            string sql = "select column1 as Achived, column2 as target, * from(SELECT TargetDefinitionId,";
                            // AllowOtherContacts 1 groups and filters by SalespersonId, and 2 by
                            // contactid. The same column must appear in the outer select, the
                            // inner select and the group by, so these three blocks have to change
                            // together.
                            if (targetDefinitionInfo.Result.AllowOtherContacts == 1)
                            {
                                sql = sql + "SalespersonId,";
                            }
                            if (targetDefinitionInfo.Result.AllowOtherContacts == 2)
                            {
                                sql = sql + "contactid,";
                            }
                            sql = sql + "tagid, unpvt.* FROM ( SELECT TargetDefinitionId, ";
                            if (targetDefinitionInfo.Result.AllowOtherContacts == 1)
                            {
                                sql = sql + "SalespersonId,";
                            }
                            if (targetDefinitionInfo.Result.AllowOtherContacts == 2)
                            {
                                sql = sql + "contactid,";
                            }
                            // Each AchievedN column is summed over all rows sharing the
                            // definition, the tag and, when chosen, the contact column. This gives
                            // up to 31 period slots per group.
                            sql = sql + "tagid, sum(Achieved1) as Achieved1, sum(Achieved2) as Achieved2, sum(Achieved3) as Achieved3, sum(Achieved4) as Achieved4, sum(Achieved5) as Achieved5, sum(Achieved6) as Achieved6, sum(Achieved7) as Achieved7, sum(Achieved8) as Achieved8, sum(Achieved9) as Achieved9, sum(Achieved10) as Achieved10, sum(Achieved11) as Achieved11, sum(Achieved12) as Achieved12, sum(Achieved13) as Achieved13, sum(Achieved14) as Achieved14, sum(Achieved15) as Achieved15, sum(Achieved16) as Achieved16, sum(Achieved17) as Achieved17, sum(Achieved18) as Achieved18, sum(Achieved19) as Achieved19, sum(Achieved20) as Achieved20, sum(Achieved21) as Achieved21, sum(Achieved22) as Achieved22, sum(Achieved23) as Achieved23, sum(Achieved24) as Achieved24, sum(Achieved25) as Achieved25, sum(Achieved26) as Achieved26, sum(Achieved27) as Achieved27, sum(Achieved28) as Achieved28, sum(Achieved29) as Achieved29, sum(Achieved30) as Achieved30, sum(Achieved31) as Achieved31 FROM galmeliotm_targetsvsachieve group by TargetDefinitionId, ";
                            if (targetDefinitionInfo.Result.AllowOtherContacts == 1)
                            {
                                sql = sql + "SalespersonId,";
                            }
                            if (targetDefinitionInfo.Result.AllowOtherContacts == 2)
                            {
                                sql = sql + "contactid,";
                            }
                            string str1 = sql;
                            // The lateral VALUES list turns each aggregated row into 31 rows, each
                            // pairing one summed column with its label, such as (p.Achieved3,
                            // 'Achieved3').
                            string str2 = "tagid ) p cross join lateral( values ( p.Achieved1, 'Achieved1') , (p.Achieved2, 'Achieved2') , (p.Achieved3, 'Achieved3') , (p.Achieved4, 'Achieved4') ,(p.Achieved5, 'Achieved5'), (p.Achieved6, 'Achieved6'), (p.Achieved7, 'Achieved7') , (p.Achieved8, 'Achieved8') , (p.Achieved9, 'Achieved9') , (p.Achieved10, 'Achieved10') , (p.Achieved11, 'Achieved11') , (p.Achieved12, 'Achieved12') ,  (p.Achieved13, 'Achieved13') , (p.Achieved14, 'Achieved14') , (p.Achieved15, 'Achieved15') , (p.Achieved16, 'Achieved16') , (p.Achieved17, 'Achieved17') , (p.Achieved18, 'Achieved18') , (p.Achieved19, 'Achieved19') , (p.Achieved20, 'Achieved20') , (p.Achieved21, 'Achieved21') , (p.Achieved22, 'Achieved22') , (p.Achieved23, 'Achieved23') , (p.Achieved24, 'Achieved24') , (p.Achieved25, 'Achieved25') , (p.Achieved26, 'Achieved26') , (p.Achieved27, 'Achieved27') , (p.Achieved28, 'Achieved28') , (p.Achieved29, 'Achieved29') , (p.Achieved30, 'Achieved30') , (p.Achieved31, 'Achieved31') ) as unpvt where targetdefinitionid = ";
                            // The contact condition is only added for AllowOtherContacts 1 or 2;
                            // otherwise the WHERE clause filters on the definition and tag only.
                            sql = str1 + str2 + targetDefinitionInfo.Result.TargetDefinitionId.ToString() + " ";
                            if (targetDefinitionInfo.Result.AllowOtherContacts == 1)
                            {
                                sql = sql + " and salespersonid = " + ContactId.ToString() + " ";
                            }
                            if (targetDefinitionInfo.Result.AllowOtherContacts == 2)
                            {
                                sql = sql + " and contactid = " + ContactId.ToString() + " ";
                            }
                            // Rows whose summed achieved value is null are dropped; the period
                            // they belong to counts as 0 in AchivedList.
                            sql = sql + " and tagid = " + tagId.ToString() + " )t where column1 is not null ";
                            var achivedTargets = await GetDataTableAsync(srequest, sql);
                            var item = new EmployeeTargets();
                            item.Breakupdatalist = new List<decimal>();
                            if (tagtarget.Result != null)
                            {
                                // Period j takes the target row whose TargetNo is j+1, and periods
                                // without one get 0. For example, with four periods and TargetNo
                                // values 1, 2 and 4, the list is [v1, v2, 0, v4] and TotalT is
                                // their sum. When tagtarget.Result is null, Breakupdatalist stays
                                // empty.
                                for (int j = 0; j < breakupDatesInfo.Result.Count; j++)
                                {
                                    var priceDetailInfo = tagtarget.Result.Find(t => t.TargetNo == (j + 1));
                                    decimal targetValue = 0;
                                    if (priceDetailInfo != null)
                                    {
                                        targetValue = priceDetailInfo.TargetValue;
                                    }
                                    item.Breakupdatalist.Add(targetValue);
                                    item.TotalT = item.TotalT + targetValue;
                                }
                            }
                            item.AchivedList = new List<decimal>();
                            // When the query returns no rows, AchivedList stays empty instead of
                            // holding zeros, and TotalA keeps its initial value.
                            if (achivedTargets.Rows.Count > 0)
                            {
                                for (int j = 0; j < breakupDatesInfo.Result.Count; j++)
                                {
                                    // Period index j matches the label "Achieved" + (j+1); for
                                    // example, index 2 looks for "Achieved3". Periods past the
                                    // 31st never find a label and count as 0.
                                    var achiveTarget = achivedTargets.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(r["target"]) == "Achieved" + (j + 1).ToString());
                                    decimal achivedValue = 0;
                                    if (achiveTarget != null)
                                    {
                                        achivedValue = Convert.ToDecimal(achiveTarget["Achived"]);
                                    }
                                    item.AchivedList.Add(achivedValue);
                                    item.TotalA = item.TotalA + achivedValue;
                                }
                            }
                            item.TagId = tagId;
                            item.TagName = Convert.ToString(tagsdt.Rows[i]["TagName"]);
                            item.ParentId = parentTagId;
                            item.ContactName = contactInfo.Result.ContactName;
                            // The same breakup format object is attached to every item.
                            item.breakuplist = breakupFromat;
                            models.Add(item);
                        }
                    }
                }
            }
            var response = JsonConvert.SerializeObject(models);
            return new SelectResponse<List<EmployeeTargets>>()
            {
                Result = models
            };
        }
    }
}

/*
 * Assigns leads to staff in round-robin order, using the tag items linked to a zone rule as the
 * pool of staff, identified by each item's refid. When the request's document parameters include a
 * lead, its city is walked up through district, state and zone to reach the zone rules' tag items.
 * The staff member after the last assigned manager then becomes the lead's manager and a follower.
 * Otherwise, for a zone rule of rule type 1, all unassigned leads in that zone are spread over the
 * rule's tag items by one SQL update, preceded by a matching select whose rows drive the follower
 * inserts.
 */
#region

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Data;
using Unibase.Data.Enums;

#endregion

namespace Galmelio.Transact.Automation.ActionProviders
{
    /// <summary>
    ///     Class ZoneRuleConfigureActionProvider
    /// </summary>
    public class ZoneRuleConfigureActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Fully qualified class name reported for this provider; it is a fixed string and is not
        /// used inside this class.
        /// </summary>
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.ZoneRuleConfigureActionProvider";

        /// <summary>
        ///     Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string FormActionName => "ZoneRulesActionProvider";

        /// <summary>
        ///     Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description => "Zone Rules ActionProvider";

        /// <summary>
        ///     Gets the unique identifier.
        /// </summary>
        /// <value>The unique identifier.</value>
        public UniqueKey UniqueId => Actions.ZoneRules;

        /// <summary>
        ///     The action type.
        /// </summary>
        public int ActionType => 2;

        /// <summary>
        /// Chooses the lead branch when a lead document parameter is present and the zone-rule
        /// branch only otherwise, so one call never runs both. Every path, including those that
        /// change nothing, ends in the same success response.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPkValue = providerObject.DefaultPKValue;
            // The request object is read through its dictionary view, so "DocParameters" must be a
            // key holding a List of DocParameter.
            IDictionary<string, dynamic> dictObj = obj;
            var srequest = SelectRequest.FromRequest(request);

            var tagManager = DependencyConfig.Resolve<ITagManager>();
            IFollowerManager followermanager = DependencyConfig.Resolve<IFollowerManager>();
            List<DocParameter> docParameters = dictObj["DocParameters"];
            // Find returns null when no parameter has this doc type, and the later null checks
            // depend on that.
            var zonerules = docParameters.Find(x => x.DocType == "galmeliotransact_zonerules");
            var leadrules = docParameters.Find(x => x.DocType == "galmeliocrm_leads");
            if (leadrules != null)
            {
                
                // The lead branch does nothing unless cityid1 is present and converts to a
                // non-empty string; a value that is not numeric makes Convert.ToInt64 below throw
                // a FormatException.
                if (((IDictionary<string, object>)leadrules.Parameters).ContainsKey("cityid1") && !string.IsNullOrEmpty(((IDictionary<string, object>)leadrules.Parameters)["cityid1"]?.ToString()))
                {
                    // Collects the tag items of every zone rule for the zone that owns the lead's
                    // city, ordered by refid so the round-robin order is stable between calls.
                    var sql = @"select * from unibasecmn_tagitems where tagid in (select galmeliotransact_zonerules.tagid from galmeliocrm_cities inner join galmeliocrm_districts on galmeliocrm_districts.districtid = galmeliocrm_cities.districtid inner join galmeliocrm_states on galmeliocrm_states.stateid = galmeliocrm_districts.stateid inner join galmeliocrm_zones on galmeliocrm_zones.zoneid = galmeliocrm_states.zoneid inner join galmeliotransact_zonerules on galmeliotransact_zonerules.zoneid = galmeliocrm_zones.zoneid where galmeliocrm_cities.cityid="+Convert.ToInt64(((IDictionary<string, object>)leadrules.Parameters)["cityid1"].ToString()).ToString()+") order by refid asc";
                    List<Parameter> Parameters = new List<Parameter>();
                    srequest.SortBy(
                                new SortList
                                    {
                                        new Sort("refid")
                                    });
                    // The select is run through GetJsonAsync with an empty table name, so the rows
                    // come back as JSON text in Result.Data.
                    var jsonresult = await GetJsonAsync(srequest, "",
                                    new SelectOptions
                                    {
                                        DefaultSort = "refid",
                                        Parameters = Parameters,
                                        Query = sql,
                                        __TableName = "",
                                    });
                    // An empty result means the zone has no staff, and the lead is left untouched.
                    if(!string.IsNullOrEmpty(jsonresult.Result.Data.ToString()))
                    {
                        var serilizetagitems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TagItem>>(jsonresult.Result.Data.ToString());
                        // Looks at the most recently created lead that already has a manager,
                        // across all leads and not only those of this zone or city.
                        string leadqry = "select * from galmeliocrm_leads where managerid!=0 order by createddate desc limit 1";
                        
                        var leaddata = await _dbContext.GetTableAsync(GetConnectionAsync(request), leadqry,InstructionType.Sql);
                        TagItem persons = new TagItem();
                        if (leaddata.Rows.Count > 0)
                        {
                            // This takes the staff entry right after the last assigned manager,
                            // whose value is read from that lead's managerid. With refids 4, 7, 9
                            // and a last manager of 7, the pick is 9.
                            persons = serilizetagitems.SkipWhile(p => p.RefId != Convert.ToInt64(leaddata.Rows[0]["managerid"])).ElementAtOrDefault(1);
                            // ElementAtOrDefault(1) yields null when the last manager is the final
                            // entry or is not in this zone's list at all; with refids 4, 7, 9 and
                            // a last manager of 9 or of 5, the pick wraps to 4.
                            if (persons == null)
                            {
                                persons = serilizetagitems.FirstOrDefault();
                            }
                        }
                        else
                        {
                            // With no previously assigned lead, the round-robin starts at the
                            // lowest refid.
                            persons = serilizetagitems.FirstOrDefault();
                        }
                        // Null here only when the tag item list deserialized empty.
                        if (persons != null)
                        {
                            // The lead parameters must also hold leadid; the dictionary indexer
                            // throws when that key is missing.
                            var followwrdata = await followermanager.GetFollowerAsync(srequest,persons.RefId , Convert.ToInt64(((IDictionary<string, object>)leadrules.Parameters)["leadid"].ToString()));
                            if (followwrdata.Result == null)
                            {
                                // The follower is added before the manager update, so it is added
                                // even if that update changes no row.
                                await followermanager.AddFollowerAsync(request, new Unibase.Platform.Forms.Requests.Follower { UserId = persons.RefId, FollowId = Convert.ToInt64(((IDictionary<string, object>)leadrules.Parameters)["leadid"].ToString()) });
                            }
                            // The managerid=0 condition leaves a lead that already has a manager
                            // unchanged.
                            string upadteleadsql = "update galmeliocrm_leads set managerid=" + persons.RefId.ToString() + " where leadid=" + Convert.ToInt64(((IDictionary<string, object>)leadrules.Parameters)["leadid"].ToString()).ToString() + " and managerid=0";
                            await _dbContext.ExecuteAsync(GetConnectionAsync(request), upadteleadsql, InstructionType.Sql);
                        }
                    }
                }
            }
            else
            {
                if (zonerules != null)
                {
                    // ruletype is read without a ContainsKey check, so the key must exist; a null
                    // value converts to 0 and skips the branch.
                    if (Convert.ToInt64(((IDictionary<string, object>)zonerules.Parameters)["ruletype"]) == 1)
                    {
                        if (zonerules != null)
                        {
                            //1.assigin by round robin
                            if (((IDictionary<string, object>)zonerules.Parameters).ContainsKey("tagid") && ((IDictionary<string, object>)zonerules.Parameters).ContainsKey("zoneid"))
                            {
                                // Both keys are checked above, but their values still go through
                                // Convert.ToInt64, so a non-numeric value throws.
                                var tagid = Convert.ToInt64(((IDictionary<string, object>)zonerules.Parameters)["tagid"]);
                                var zoneid = Convert.ToInt64(((IDictionary<string, object>)zonerules.Parameters)["zoneid"]);
                                // The category lookup gates the assignment: the lead updates run
                                // only when a category with this name is returned.
                                SelectResponse<TagCategory> tagcategory = await tagManager.GetTagCategoryAsync(srequest, "Galmelio_Platform_Crm_Crm_TagCategory_Employees");
                                if (tagcategory.Result != null)
                                {
                                    // The SQL numbers the zone's unassigned leads from 0 by
                                    // createddate, divides by the staff count, and maps each lead
                                    // to staff position rownum + 1 - number * count. With 3 staff,
                                    // leads 0 to 5 get positions 1, 2, 3, 1, 2, 3 and join to the
                                    // tag items numbered by refid.
                                    long tagcategoryid = tagcategory.Result.TagCategoryId;
                                    
                                    //get all leads belongs to zone
                                    var sql = "update galmeliocrm_leads set managerid=x.refid from (select crntnumer, leadid, z.* from(select((rownum + 1) - (number * (select count(*) from unibasecmn_tagitems where tagid = " + tagid.ToString() + "))) as crntnumer,*from(select rownum / (select count(*) from unibasecmn_tagitems where tagid = " + tagid.ToString() + ") as number,*from(select(row_number() over(ORDER BY galmeliocrm_leads.createddate asc) - 1) as rownum, *from galmeliocrm_leads inner join galmeliocrm_cities on galmeliocrm_cities.cityid = galmeliocrm_leads.cityid1 inner join galmeliocrm_districts on galmeliocrm_districts.districtid = galmeliocrm_cities.districtid inner join galmeliocrm_states on galmeliocrm_states.stateid = galmeliocrm_districts.stateid inner join galmeliocrm_zones on galmeliocrm_zones.zoneid = galmeliocrm_states.zoneid where galmeliocrm_zones.zoneid = " + zoneid.ToString() + " and galmeliocrm_leads.managerid = 0 order by galmeliocrm_leads.createddate asc)t)t)t inner join(select row_number() over(ORDER BY unibasecmn_tagitems.refid) as rownum, tagid, refid from unibasecmn_tagitems where tagid = " + tagid.ToString() + " order by refid asc)z on z.rownum = t.crntnumer)x where x.leadid = galmeliocrm_leads.leadid and galmeliocrm_leads.managerid = 0";
                                    //2. assing followers
                                    IDbContext dbcon = DependencyConfig.Resolve<IDbContext>();
                                    // This is the same lead-to-staff mapping as the update above,
                                    // run as a select before the update, while the leads still have
                                    // managerid = 0, so that followers can be added for each pair.
                                    var sqlstr = "select crntnumer, leadid, z.* from(select((rownum + 1) - (number * (select count(*) from unibasecmn_tagitems where tagid = " + tagid.ToString() + "))) as crntnumer,*from(select rownum / (select count(*) from unibasecmn_tagitems where tagid = " + tagid.ToString() + ") as number,*from(select(row_number() over(ORDER BY galmeliocrm_leads.createddate asc) - 1) as rownum, *from galmeliocrm_leads inner join galmeliocrm_cities on galmeliocrm_cities.cityid = galmeliocrm_leads.cityid1 inner join galmeliocrm_districts on galmeliocrm_districts.districtid = galmeliocrm_cities.districtid inner join galmeliocrm_states on galmeliocrm_states.stateid = galmeliocrm_districts.stateid inner join galmeliocrm_zones on galmeliocrm_zones.zoneid = galmeliocrm_states.zoneid where galmeliocrm_zones.zoneid = " + zoneid.ToString() + " and galmeliocrm_leads.managerid = 0 order by galmeliocrm_leads.createddate asc)t)t)t inner join(select row_number() over(ORDER BY unibasecmn_tagitems.refid) as rownum, tagid, refid from unibasecmn_tagitems where tagid = " + tagid.ToString() + " order by refid asc)z on z.rownum = t.crntnumer";
                                    // Rows pair each lead id with the refid of its assigned staff
                                    // member; they are read before the update below sets managerid
                                    // and removes these leads from the select's filter.
                                    var strtotal =await _dbContext.GetTableAsync(GetConnectionAsync(request), sqlstr, InstructionType.Sql);
                                    // After this update the same leads no longer have managerid =
                                    // 0, so running this action again for the zone finds nothing
                                    // new to assign.
                                    await _dbContext.ExecuteAsync(GetConnectionAsync(request), sql, InstructionType.Sql);
                                    if (strtotal.Rows.Count > 0)
                                    {
                                        // One follower check per lead, each a separate call, so a
                                        // long list of leads means as many round trips.
                                        for (var i = 0; i < strtotal.Rows.Count; i++)
                                        {
                                            long userid = Convert.ToInt64(strtotal.Rows[i]["refid"].ToString());
                                            long folowid = Convert.ToInt64(strtotal.Rows[i]["leadid"].ToString());
                                            
                                            // Skipping existing follower pairs keeps reruns from
                                            // adding duplicate followers.
                                            SelectResponse<Unibase.Platform.Forms.Infos.Follower> followwrdata = await followermanager.GetFollowerAsync(srequest, userid, folowid);
                                            if (followwrdata.Result == null)
                                            {
                                                await followermanager.AddFollowerAsync(request, new Unibase.Platform.Forms.Requests.Follower { UserId =  userid, FollowId = folowid, });
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        
                    }

                }
            }
            // The response carries the request object back; the object itself is not modified by
            // either branch.
            var res = new FormActionResponse();
            res.Obj = dictObj as ExpandoObject;
            // PkValue is the provider's default key value, not a lead id.
            res.PkValue = defaultPkValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", res);
        }
        /// <summary>
        /// Lists the rule tag action as the one application this provider is applied to.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.Ruletag };
    }
}

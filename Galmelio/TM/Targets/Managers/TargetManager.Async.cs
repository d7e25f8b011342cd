/*
 * Writes two fixed lookup lists to storage through one action method, first 16 tenure types with
 * ids 1 to 16 and then 60 breakup tenures with ids 1 to 60. The method opens a transaction and
 * builds a select request that reuses that transaction for its id lookups. For each hard-coded
 * entity it looks up the id, sets __IsNewEntity from whether a row came back, and passes the
 * entity to the repository's SaveAsync. Because the ids are fixed, running it again finds the
 * earlier rows and saves them as existing entities rather than new ones. Event logging is turned
 * off on the request for both loops, and a success response with no data is returned at the end.
 */
namespace Galmelio.TM.Targets.Managers
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using System.Linq.Expressions;
	using System.Dynamic;
	using Newtonsoft.Json;


	using Unibase.Platform.Data;
	using Unibase.Platform.Objects;
	using Unibase.Platform.DataSources.Attributes;
	using Unibase.Platform.Managers;
	using Galmelio.TM.Targets.Entities;
	using Galmelio.TM.Targets.Infos;

	internal partial class TargetManager
	{
        #region Action Methods

        /// <summary>
        /// For calling from TenureType 
        /// </summary>
        [ActionMethod(ApiName = "refreshtenuretypes", AppName = "tm", Description = "to refresh tenuretypes", UniqueName = "galmelio_tm_targets_refreshtenuretypes", MethodName = "refreshtenuretypes", ModuleName = "targetgroups", PackageName = "galmelio")]
        public async Task<ActionResponse> RefreshTenureTypesAsync(ActionRequest arequest)
        {
            // BeginTransactionAsync either starts a transaction for this call or joins one already
            // on the request, and StartedLocal reports which happened. The commit calls in both
            // loops check that flag, so a caller that supplied its own transaction keeps control
            // of committing it. The using block disposes the handle whether the method returns or
            // an exception escapes from a lookup or save.
            using (var requestTrans = await arequest.BeginTransactionAsync(GetCodeInfo()))
            {
                // The lookup request is built from arequest.Transaction, so the id checks below
                // run inside the transaction used for the saves. It copies the caller's Identity,
                // so lookups are made as the same identity that makes the saves.
                var srequest = new SelectRequest(arequest.Transaction)
                {
                    Identity = arequest.Identity
                };
                // This is the fixed set of 16 tenure types. The ids are what tie each entry to a
                // stored row, so changing an id makes the loop treat that entry as a different
                // row. Adding an entry with a new id makes the next run save it as a new entity.
                var tenureTypes = new List<TenureTypeEntity>
                {
                    new TenureTypeEntity()
                    {
                        // The __IsNewEntity = true set in each initializer does not decide
                        // anything, because the loop below replaces it from the lookup result
                        // before every save.
                        __Id = 1L,
                        __IsNewEntity = true,
                        TenureTypeName = "Days"
                    },
                    new TenureTypeEntity()
                    {
                        __Id = 2L,
                        __IsNewEntity = true,
                        TenureTypeName = "Months"
                    },
                    new TenureTypeEntity()
                    {
                        __Id = 3L,
                        __IsNewEntity = true,
                        TenureTypeName = "Years"
                    },
                    new TenureTypeEntity()
                    {
                        __Id = 4L,
                        __IsNewEntity = true,
                        TenureTypeName = "Seconds"
                    },
                      new TenureTypeEntity()
                    {
                        __Id = 5L,
                        __IsNewEntity = true,
                        TenureTypeName = "Minutes"
                    },new TenureTypeEntity()
                    {
                        __Id = 6L,
                        __IsNewEntity = true,
                        TenureTypeName = "Hours"
                    },new TenureTypeEntity()
                    {
                        __Id = 7L,
                        __IsNewEntity = true,
                        TenureTypeName = "Week"
                    },
                      new TenureTypeEntity()
                    {
                        __Id = 8L,
                        __IsNewEntity = true,
                        TenureTypeName = "Quarter"
                    },new TenureTypeEntity()
                    {
                        __Id = 9L,
                        __IsNewEntity = true,
                        TenureTypeName = "BiAnnual"
                    },new TenureTypeEntity()
                    {
                        __Id = 10L,
                        __IsNewEntity = true,
                        TenureTypeName = "Annual"
                    },
                      new TenureTypeEntity()
                    {
                        __Id = 11L,
                        __IsNewEntity = true,
                        TenureTypeName = "Yearly"
                    },new TenureTypeEntity()
                    {
                        __Id = 12L,
                        __IsNewEntity = true,
                        TenureTypeName = "HalfYearly"
                    },new TenureTypeEntity()
                    {
                        __Id = 13L,
                        __IsNewEntity = true,
                        TenureTypeName = "Quarterly"
                    },
                      new TenureTypeEntity()
                    {
                        __Id = 14L,
                        __IsNewEntity = true,
                        TenureTypeName = "Monthly"
                    },new TenureTypeEntity()
                    {
                        __Id = 15L,
                        __IsNewEntity = true,
                        TenureTypeName = "Weekly"
                    },new TenureTypeEntity()
                    {
                        __Id = 16L,
                        __IsNewEntity = true,
                        TenureTypeName = "Daily"
                    }
                };
                // Turned off before the first save and turned back on only after both loops
                // finish, so none of the 76 saves in this method are event-logged. If a lookup or
                // save throws, the flag is not turned back on in this method.
                arequest.DisableEventLog = true;
                // Each entry is looked up, flagged and saved one at a time, in list order. One
                // entry's save finishes before the next entry's lookup starts.
                foreach (var tenureType in tenureTypes)
                {
                    // The lookup is by __Id alone, not by name. A stored row with id 2 counts as
                    // existing even if its TenureTypeName differs, and the save then writes
                    // "Months" onto it.
                    var tenureTypeInfo = await GetTenureTypeAsync(srequest, tenureType.__Id);
                    // A null Result means no row has this id yet. Example: on the first run, the
                    // lookup for id 3 returns null and "Years" is flagged new. On a later run the
                    // same lookup returns a row and it is flagged existing.
                    if (tenureTypeInfo.Result == null)
                    {
                        // Set explicitly rather than relying on the initializer value, so that
                        // this branch and the else branch fully decide the flag that SaveAsync
                        // receives.
                        tenureType.__IsNewEntity = true;
                    }
                    else
                    {
                        // A row with this id was found, so the entity is passed to SaveAsync as
                        // existing rather than as a new entity with a duplicate id.
                        tenureType.__IsNewEntity = false;
                    }
                    // The save goes through the action request, which carries the transaction and
                    // the event-log flag, not through srequest. The returned value is not read.
                    var ds = await _repository.SaveAsync<TenureTypeEntity>(arequest, tenureType);
                    // The commit runs after every save, not once after the loop, and only when
                    // this method opened the transaction itself. When the transaction came from
                    // the caller, nothing is committed here.
                    if (requestTrans.StartedLocal) await arequest.CommitTransactionAsync(GetCodeInfo());
                }
                // This is the fixed set of 60 breakup tenures, grouped by id. Ids 1 to 2 are
                // half-years, 3 to 6 are quarters, and 7 to 18 are months. Ids 19 to 22 are weeks,
                // 23 to 53 are days of the month (Day1 to Day31), and 54 to 60 are weekdays
                // starting with Sunday. These ids are separate from the tenure type ids above and
                // are looked up in their own table.
                var breakupTenures = new List<BreakupTenureEntity>
                {
                    new BreakupTenureEntity()
                    {
                        // As with the tenure types, this initial __IsNewEntity value is replaced
                        // in the loop. The __Id is what matches the entry to an existing row.
                        __Id = 1L,
                        __IsNewEntity = true,
                        BreakupTenureName = "HalfYear1"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 2L,
                        __IsNewEntity = true,
                        BreakupTenureName = "HalfYear2"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 3L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Quarter1"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 4L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Quarter2"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 5L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Quarter3"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 6L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Quarter4"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 7L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Jan"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 8L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Feb"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 9L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Mar"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 10L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Apr"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 11L,
                        __IsNewEntity = true,
                        BreakupTenureName = "May"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 12L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Jun"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 13L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Jul"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 14L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Aug"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 15L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Sep"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 16L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Oct"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 17L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Nov"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 18L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Dec"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 19L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Week1"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 20L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Week2"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 21L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Week3"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 22L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Week4"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 23L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day1"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 24L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day2"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 25L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day3"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 26L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day4"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 27L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day5"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 28L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day6"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 29L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day7"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 30L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day8"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 31L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day9"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 32L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day10"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 33L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day11"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 34L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day12"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 35L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day13"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 36L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day14"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 37L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day15"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 38L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day16"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 39L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day17"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 40L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day18"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 41L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day19"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 42L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day20"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 43L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day21"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 44L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day22"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 45L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day23"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 46L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day24"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 47L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day25"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 48L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day26"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 49L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day27"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 50L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day28"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 51L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day29"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 52L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day30"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 53L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Day31"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 54L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Sunday"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 55L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Monday"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 56L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Tuesday"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 57L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Wednesday"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 58L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Thursday"
                    },
                      new BreakupTenureEntity()
                    {
                        __Id = 59L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Friday"
                    },
                    new BreakupTenureEntity()
                    {
                        __Id = 60L,
                        __IsNewEntity = true,
                        BreakupTenureName = "Saturday"
                    }

                };
                // Runs only after every tenure type has been saved, and follows the same lookup,
                // flag, save and optional commit steps for each breakup tenure.
                foreach (var breakupTenure in breakupTenures)
                {
                    // The breakup tenure lookup also uses srequest, so it runs in the same
                    // transaction and as the same identity as the tenure type lookups. Like them,
                    // it matches on __Id only.
                    var breakupTenureTypeInfo = await GetBreakupTenureTypeAsync(srequest, breakupTenure.__Id);
                    // A null Result means no breakup tenure row has this id. Example: on a first
                    // run, id 54 is not found, so "Sunday" is flagged new. On a second run it is
                    // found and flagged existing.
                    if (breakupTenureTypeInfo.Result == null)
                    {
                        // The entity is passed to SaveAsync marked as new.
                        breakupTenure.__IsNewEntity = true;
                    }
                    else
                    {
                        // A row with this id already exists, so the entity is saved as existing.
                        // Its BreakupTenureName from the list is written onto that row.
                        breakupTenure.__IsNewEntity = false;
                    }
                    // As in the first loop, the save goes through arequest and its result is not
                    // used. Any exception here leaves the method before later entries are saved.
                    var ds = await _repository.SaveAsync<BreakupTenureEntity>(arequest, breakupTenure);
                    // When this method started the transaction, each breakup tenure save is
                    // committed before the next lookup. Otherwise committing is left to whoever
                    // owns the transaction.
                    if (requestTrans.StartedLocal)
                        await arequest.CommitTransactionAsync(GetCodeInfo());
                }

                // Event logging on the request is turned back on only after all 76 entries have
                // been looked up and saved.
                arequest.DisableEventLog = false;

                // The same success message and null data are returned whether entries were saved
                // as new or as existing. A failure in any lookup or save surfaces as an exception
                // rather than as a failure response from this line.
                return ActionResponse.CreateSuccessResponse("Tenure Types are Inserted Successfully", null);
            }
        }

        #endregion
    }
}

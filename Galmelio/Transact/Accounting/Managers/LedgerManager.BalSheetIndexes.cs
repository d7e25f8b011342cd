/*
 * Reorders balance sheet groups by writing a sequential index per balance sheet id, inside one
 * request transaction. Ids come as a JSON string list. Each id that has at least one group row
 * gets the next index, starting at 1. The transaction is committed or rolled back only when this
 * call started it, and any exception becomes an error response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Core;
using System.Data.Common;
using Unibase.Core.Helpers;

namespace Galmelio.Transact.Accounting.Managers
{
    internal partial class LedgerManager : BaseManager, ILedgerManager
    {
        public async Task<ActionResponse> UpdateBalSheetIndexesAsync(Unibase.Platform.Data.Request request, dynamic BalSheetIds)
        {
            using var transaction = await request.BeginTransactionAsync();
            try
            {
                SelectRequest sr = new SelectRequest(request.Transaction);
                sr.Identity = request.Identity;
                int index = 0;
                // BalSheetIds must carry an "Ids" entry whose text is a JSON array of strings.
                var Ids = Unibase.Core.Helpers.JsonHelper.DeserializeJson(BalSheetIds["Ids"].ToString(), typeof(List<string>));
                var connection= GetConnectionAsync(request);
                foreach (var id in Ids)
                {
                    // A non-numeric id throws here, which leads to the rollback path.
                    long balSheetId = long.Parse((string)id);
                    var query = "select * from galmeliotransact_balancesheetgroups where balsheetid=" + balSheetId;
                    var select = new Select().FromQuery(query).AllColumns();
                    var response = await GetDataTableAsync(sr, select, null);
                    if (response.Rows.Count > 0)
                    {
                        // Ids without rows use up no number: for ids [5, 9, 12] where 9 has no
                        // groups, 5 gets 1 and 12 gets 2.
                        index++;
                        // Every group row of that balance sheet receives the same index.
                        var updateQuery = "update galmeliotransact_balancesheetgroups set index=" + index.ToString() + " where balsheetid=" + balSheetId;
                        var result = await _dbContext.ExecuteAsync(connection, updateQuery, InstructionType.Text, null);
                    }
                }

                // When a caller owns an outer transaction, committing is left to that caller.
                if (transaction.StartedLocal)
                    await request.CommitTransactionAsync();

                return ActionResponse.CreateSuccessResponse("BalanceSheet indexes changed successfully");
            }
            catch (Exception ex)
            {
                if (transaction.StartedLocal)
                    await request.RollbackTransactionAsync();
                return ActionResponse.CreateErrorResponse("1", "Error in update." + ex.Message);
            }

        }


    }
}

/*
 * Records a ledger's chain of parent links. It saves one LedgerParentEntity for the given ledger,
 * looks up that parent's own parent rows, and repeats for each row with a nonzero parent id,
 * reusing the same LedgerId at every level. Each level opens a transaction on the shared request
 * and commits only when its scope reports that it started the transaction.
 */
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Platform.Data;
using Unibase.Core;
using Unibase.Core.Helpers;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Dynamic;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Accounting.Managers
{
    /// <summary>
    /// LedgerManager Class
    /// </summary>
    internal partial class LedgerManager : BaseManager, ILedgerManager
    {

        /// <summary>
        /// obj must hold the keys LedgerparentId, ParentId, LedgerId, __Id and LedgerName, or the
        /// lookups below throw. The ParentId argument is the id used to fetch the next level up.
        /// </summary>
        private async Task<ActionResponse<LedgerParent>> RecursiveLedgerParentsAsync(ActionRequest request, IDictionary<string, dynamic> obj, long ParentId)
        {
            // A zero ParentId marks the top of the chain, so nothing is saved and success is
            // returned at once.
            if (ParentId != 0)
            {
                using (var ts = await request.BeginTransactionAsync())
                {
                    var dynamicparams = obj;
                    var request1 = Unibase.Platform.Data.SelectRequest.FromRequest(request);
                    long LedgerparentId = Convert.ChangeType(dynamicparams["LedgerparentId"].ToString(), System.Type.GetType("System.Int64"));
                    long ParentId1 = Convert.ChangeType(dynamicparams["ParentId"].ToString(), System.Type.GetType("System.Int64"));
                    long LedgerId = Convert.ChangeType(dynamicparams["LedgerId"].ToString(), System.Type.GetType("System.Int64"));
                    long Id = Convert.ChangeType(dynamicparams["__Id"].ToString(), System.Type.GetType("System.Int64"));
                    var LedgerName = Convert.ChangeType(dynamicparams["LedgerName"].ToString(), System.Type.GetType("System.String"));
                    // LedgerparentId and __Id are forced to 0 and __IsNewEntity is set, so each
                    // call inserts a new row instead of updating the one named in obj.
                    var Ledger = new LedgerParentEntity()
                    {
                        LedgerparentId = 0,
                        ParentId = ParentId1,
                        LedgerId = LedgerId,
                        LedgerName = LedgerName,
                        __Id = 0,
                        __IsNewEntity = true
                    };

                    Ledger = (await _repository.SaveAsync(request, Ledger)).Result;
                    // The result is a JSON array whose rows give parentid and particulers for the
                    // next level. For example, ParentId 5 returning a row with parentid 3 recurses
                    // to save (LedgerId, 3), and a row with parentid 0 at that level ends the
                    // chain.
                    var ledgr = await GetLedgerChildAndParentsDataAsync(request1, ParentId);

                    if (ledgr.Result != null)
                    {
                        var DataTable = JsonHelper.DeserializeJson<List<ExpandoObject>>(ledgr.Result);
                        for (int i = 0; i < DataTable.Count; i++)
                        {
                            {
                                IDictionary<string, dynamic> objj = DataTable[i];
                                ParentId = Convert.ToInt64(objj["parentid"].ToString());

                                LedgerName = objj["particulers"].ToString();
                                if (ParentId != 0)
                                {
                                    dynamic ledgerparent = new ExpandoObject();
                                    ledgerparent.statusid = 1;
                                    ledgerparent.LedgerparentId = 0;
                                    ledgerparent.ParentId = ParentId;
                                    ledgerparent.LedgerId = LedgerId;
                                    ledgerparent.__Id = 0;
                                    ledgerparent.LedgerName = LedgerName;

                                    // Each nested call gets the same LedgerId, so every saved row
                                    // links the original ledger to one ancestor. The response it
                                    // returns is not examined.
                                    await RecursiveLedgerParentsAsync(request, ledgerparent, ParentId);
                                }
                            }
                        }
                    }
                    // A nested call that joins an outer transaction skips this, so the commit
                    // happens only in a call whose scope reports it started the transaction.
                    if (ts.StartedLocal)
                    {
                        await request.CommitTransactionAsync();
                    }
                }
            }
            // Returns the same message with no data, whether or not anything was saved.
            return ActionResponse<LedgerParent>.CreateSuccessResponse("Saved Successfully", null);

        }



    }
}

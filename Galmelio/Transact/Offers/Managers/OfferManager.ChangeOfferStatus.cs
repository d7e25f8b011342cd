/*
 * Reads an offer id and a status id from a dynamic payload, then loads the offer within a request
 * transaction. For status 1 or 2 it writes the new status and the id of a first stage to the offer
 * row in one SQL update. It then passes the same status to each of the offer's plans through
 * ChangeOfferPlanStatusAsync. It commits only if this call opened the transaction, and it returns
 * a success response with no Offer.
 */
using System;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Galmelio.Transact.Offers.Infos;

namespace Galmelio.Transact.Offers.Managers
{
    internal partial class OfferManager : BaseManager, IOfferManager
    {
        public async Task<ActionResponse<Offer>> ChangeOfferStatusAsync(ActionRequest request, dynamic obj)
        {
            dynamic data = obj;

            // Both ids go through ToString and Convert.ToInt64, so a value that is not a whole
            // number throws here, before any transaction is opened.
            var offerid = Convert.ToInt64(data["offerid"].ToString());

            var Statusid = Convert.ToInt64(data["Statusid"].ToString());

            string additionalInfo = "";

            // The commit below runs only when this call started the transaction, so when it is
            // nested inside an outer request transaction, committing is left to that outer owner.
            using (RequestTransaction transaction = await request.BeginTransactionAsync("changeofferstatusAsync"))
            {
                IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();

                IDbContext db = DependencyConfig.Resolve<IDbContext>();

                SelectRequest selectRequest = SelectRequest.FromRequest(request);

                dynamic result = await GetOffersAsync(selectRequest, offerid);

                // If no offer matches, nothing is written and the method still returns success.
                if (result.Result != null)
                {
                    // The requested status is set on the loaded object so the two checks below
                    // test it. For example, Statusid 2 runs only the second branch; any value
                    // other than 1 or 2 skips both row updates, but the plans below still receive
                    // it.
                    result.Result.StatusId = (int)Statusid;

                    IAppManager appManager = DependencyConfig.Resolve<IAppManager>();

                    string appcode = "Galmelio_Extension_Transact_Offers_App_Offers";

                    var installedApps = await appManager.GetInstalledAppAsync(selectRequest, appcode);

                    if (result.Result.StatusId == 1)
                    {
                        // The stage id is written in the same update as the status, so both
                        // columns change together for this offer.
                        dynamic firstStage = await stageManager.GetFirstStageAsync(selectRequest, result.Result.InstalledAppId, 2);

                        dynamic stageId = firstStage.Result.StageId;

                        dynamic update = new Update(TABLE_NAME_OFFERS).Value("statusid", 1).Value("stageid", stageId).Where(Exp.Eq("offerid", result.Result.OfferId));

                        dynamic sql = update.ToString();

                        dynamic parameters = update.GetParameters(SqlDialect.Default());

                        await db.ExecuteAsync(GetConnectionAsync(request), sql, InstructionType.Text, parameters);
                    }

                    if (result.Result.StatusId == 2)
                    {
                        // Same steps as the status 1 branch, but it asks for the first stage with
                        // 5 instead of 2.
                        dynamic firstStage = await stageManager.GetFirstStageAsync(selectRequest, result.Result.InstalledAppId, 5);

                        dynamic stageId = firstStage.Result.StageId;

                        dynamic update = new Update(TABLE_NAME_OFFERS).Value("statusid", 2).Value("stageid", stageId).Where(Exp.Eq("offerid", result.Result.OfferId));

                        dynamic sql = update.ToString();

                        dynamic parameters = update.GetParameters(SqlDialect.Default());

                        await db.ExecuteAsync(GetConnectionAsync(request), sql, InstructionType.Text, parameters);
                    }

                    // Plans are loaded whether or not a branch above updated the offer row.
                    dynamic planresults = await GetPlansAsync(selectRequest, offerid);

                    if (planresults.Result != null)
                    {
                        foreach (var planresult in planresults.Result)
                        {
                            // Each plan call gets the same request, so it runs inside this
                            // transaction, and Statusid is cast to RowStatus unchanged.
                            await ChangeOfferPlanStatusAsync(request, planresult.PlanId, (RowStatus)Statusid);
                        }
                    }
                }

                if (transaction.StartedLocal)
                {
                    await request.CommitTransactionAsync("changeofferstatusAsync");
                }
            }

            // additionalInfo is never changed, so the message is always an empty string.
            return ActionResponse<Offer>.CreateSuccessResponse(additionalInfo.ToString(), null);
        }

        private const string TABLE_NAME_OFFERS = "galmeliotransact_offers";
    }
}

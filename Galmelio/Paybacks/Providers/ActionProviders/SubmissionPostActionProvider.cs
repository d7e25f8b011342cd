/*
 * Runs after a coupon submission form is saved and turns the coupons scanned on it into
 * redemptions. It reads the saved submission's key from the submission doc parameter. Inside one
 * transaction, it marks each scanned coupon that no submission has claimed yet as redeemed and
 * adds up their values. It then generates a submission number if the request has none and writes
 * the number, total and stage back to the submission row. When any write fails, it rolls back only
 * a transaction it started itself and returns error 417; every other path returns success with the
 * incoming object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Paybacks.Managers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Galmelio.Paybacks.Enums;
using Unibase.Platform.Managers;


namespace Galmelio.Paybacks.Providers.ActionProviders
{
 	public class SubmissionPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// The zone is looked up once, when the type is first used, and it stamps lastsyncdate on
        /// each redeemed coupon.
        /// </summary>
        private static TimeZoneInfo INDIA_TIMEZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");

        #region Properties

        public string ControllerClass => typeof(SubmissionPostActionProvider).FullName;

        public string FormActionName => "SubmissionPostAction";

        public string Description => "Submission Post Action Provider";

        public UniqueKey UniqueId => Actions.Submission;

        public int ActionType => 2;

        /// <summary>
        /// Ties this provider only to the coupon submission app.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.CouponSubmission };
        #endregion

        #region Events

        /// <summary>
		/// Called after a coupon submission is saved: redeems the scanned coupons and updates the submission.
		/// </summary>
		/// <param name="request">The Request Object.</param>
		/// <param name="providerObject">The provider object holding the saved form data.</param>
		/// <returns>
		/// <para>ResponseStatus </para>
        /// <list type="bullet">
        /// <item>
        /// <term> <b>Success</b> - if the submission is processed</term> </item>
        /// <item> <term> <b>Error</b> - if an update fails.</term></item>
        /// </list>
		/// </returns>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // The request object and default key are only echoed back in the result; nothing below
            // changes them.
            ExpandoObject obj = providerObject.RequestObject;
            long pkValue = providerObject.DefaultPKValue;

            var selectBuilder = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> param = obj;
            
            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();

            object contactId = 0;
            object submissionid=0;
            dynamic couponid = 0;
            dynamic submissionno = "";
            object seriesId = 0;
            object stageId = 0;
            // The running total starts as the integer 0 held in a dynamic, so adding decimal
            // coupon values makes it a decimal. For example, coupons worth 50 and 25.5 give 75.5.
            dynamic submissiontotal = 0;

            // The form's request object has to carry a DocParameters list; the cast from dynamic
            // fails at run time if it holds something else.
            List<DocParameter> docParameters = param["DocParameters"];

            var appManager = DependencyConfig.Resolve<IAppManager>();
            // This installed submissions app is only used later, to find the stage the submission
            // moves to.
            SelectResponse<InstalledApp> appResponse = await appManager.GetInstalledAppAsync(selectBuilder, "Galmelio_Paybacks_Coupons_Submissions_App_Submissions");


            IDictionary<string, object> submissionData = new Dictionary<string, object>();

            var stageManager = DependencyConfig.Resolve<IStageManager>();
            // get Request Object of submissions 

            DocParameter submissionParameter = docParameters.Find(x => x.DocType == "galmeliopaybacks_submissions");
            // The request must include a doc parameter of type galmeliopaybacks_submissions,
            // because its Parameters are read here without a null check.
            submissionData = (IDictionary<string, object>)submissionParameter.Parameters;
            string pkName = submissionParameter.PrimaryKeyColumn;
            // The primary key value is read as text and converted to the CLR type named by
            // Pk_DatatypeUniqueKey. For example, "42" with System.Int64 gives 42L, which becomes
            // submissionKey below.
            submissionid =  Convert.ChangeType(((IDictionary<string, object>)submissionParameter.Parameters)[pkName].ToString(), Type.GetType(submissionParameter.Pk_DatatypeUniqueKey));
            // This value is replaced from RequestObj["contactid"] inside the branch below, and
            // that branch is the only place contactId is used.
            contactId =  Convert.ChangeType(submissionData["__Id"], Type.GetType(submissionParameter.Pk_DatatypeUniqueKey));
            long submissionKey = Convert.ToInt64(submissionid);
            
            dynamic submissionRequest = new Dictionary<string, object>();
            // Nothing is redeemed or updated unless RequestObj is a dictionary; otherwise the
            // method skips straight to the success response.
            if (param["RequestObj"] is IDictionary<string, object> RequestObj)
            {
                submissionno = Convert.ChangeType(RequestObj["submissionno"].ToString(), Type.GetType("System.String"));
                // seriesid and contactid go through their string form, so each must parse as a
                // 64-bit integer or ChangeType throws.
                seriesId = Convert.ChangeType(RequestObj["seriesid"].ToString(), Type.GetType("System.Int64"));
                contactId = Convert.ChangeType(RequestObj["contactid"].ToString(), Type.GetType("System.Int64"));
                // One timestamp is taken for the whole call, so every coupon updated in this run
                // gets the same lastsyncdate.
                DateTime istTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, INDIA_TIMEZONE);
                // Commit and rollback below happen only when StartedLocal is set. If a caller
                // already opened a transaction, that caller decides the outcome and the using
                // block only disposes the handle.
                using (var transactionobject = await request.BeginTransactionAsync())
                {
                    // A key of 0 means there is no saved submission row, so no coupon or
                    // submission write happens.
                    if (submissionKey != 0)
                    {
                        //get installed app for coupons
                        SelectResponse<InstalledApp> coupons_appResponse = await appManager.GetInstalledAppAsync(selectBuilder, "Galmelio_Paybacks_Coupons_Coupons_App_Coupons");
                        
                        //StageStatus Response
                        string stageStatus = "Redeemed";
                        // The Redeemed stage comes from the coupons app. If none is found, stageId
                        // stays 0 and is still written to each coupon.
                        SelectResponse<Stage> stageResponse = await stageManager.GetStageByStageStatusAsync(selectBuilder, coupons_appResponse.Result.InstalledAppId, stageStatus);

                        //StageId of the stage response
                        stageId = 0;
                        if (stageResponse.Result != null)
                            stageId = stageResponse.Result.StageId;
                        
                        //coupons
                        if (RequestObj["couponscancontol"] != null)
                        {
                            var scancontrol = RequestObj["couponscancontol"].ToString();
                            // The scan control holds a JSON array of objects, and every element
                            // must have a couponid.
                            List<ExpandoObject> parameterItems = JsonHelper.DeserializeJson<List<System.Dynamic.ExpandoObject>>(scancontrol);

                            for (int i = 0; i < parameterItems.Count; i++)
                            {
                                IDictionary<string, object> itemValues = new Dictionary<string, object>();

                                IDictionary<string, object> item = parameterItems[i];
                                couponid = Convert.ToDecimal(item["couponid"].ToString());
                                // Reads the coupon's current owner and value; the query's couponid
                                // filter is bound through the @couponid parameter.
                                dynamic couponQuery = new Select().Columns("submissionid", "couponvalue").From("galmeliopaybacks_coupons").Where("couponid", couponid);
                                List<Parameter> parameters = new List<Parameter>();
                                parameters.Add(new Parameter("@couponid", couponid));
                                var dataTable = await GetDataTableAsync(selectBuilder, couponQuery, parameters);
                                if (dataTable != null)
                                {
                                    if (dataTable.Rows.Count != 0)
                                    {
                                        dynamic couponSubmissionId = Convert.ToDecimal(dataTable.Rows[0]["submissionid"]);
                                        // A coupon already linked to a submission is skipped, and
                                        // so is an id with no row. Neither adds to the total nor
                                        // gets updated.
                                        if (couponSubmissionId == 0)
                                        {
                                            object storedCouponValue = dataTable.Rows[0]["couponvalue"];
                                            // A null coupon value counts as 0 toward the total.
                                            submissiontotal = submissiontotal + (storedCouponValue == DBNull.Value ? 0m : Convert.ToDecimal(storedCouponValue));

                                            //Update submission status to all the coupons scanned/selected in an transaction
                                            Update update = new Update("galmeliopaybacks_coupons");
                                            // itemValues is created fresh on every loop pass, so
                                            // these Adds never meet a key left over from the
                                            // previous coupon.
                                            itemValues.Add("submissionid", submissionKey);
                                            itemValues.Add("stageid", stageId);
                                            itemValues.Add("appliedcontactid", contactId);
                                            itemValues.Add("redeemedby", request.Identity.UserId);
                                            itemValues.Add("isredeemed", true);
                                            itemValues.Add("lastsyncdate", istTime);
                                            update.Values(itemValues).Where(Exp.Eq("couponid", couponid));

                                            // The first failed coupon update ends the loop. Coupon
                                            // updates made earlier in this call are undone only
                                            // when the transaction is local.
                                            ActionResponse updateResponse = await BaseManager._repository.ExecuteAsync(request, update);

                                            if (updateResponse.Status == ResponseStatus.Error)
                                            {
                                                if (transactionobject.StartedLocal)
                                                    await request.RollbackTransactionAsync();
                                                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Failed to update coupon");
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        #region SeriesGeneratorforVAS
                        // A number is generated only when the request's submissionno is the empty
                        // string; a supplied number is kept as it is.
                        if (submissionno == "")
                        {
                            // The series is drawn from the request's seriesid. It is dated with
                            // server local time, not the India time used above.
                            GenerateSeries generateSeries = new GenerateSeries()
                            {
                                SeriesId = Convert.ToInt64(seriesId),
                                TransactionDate = DateTime.Now,
                                TableName = "Galmeliopaybacks_coupons",
                                SeriesColumnName = "CouponNo"
                            };

                            ActionResponse<GeneratedSeries> generatedSeriesResponse = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                            if (generatedSeriesResponse.Status == ResponseStatus.Error)
                            {
                                if (transactionobject.StartedLocal)
                                    await request.RollbackTransactionAsync();
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", generatedSeriesResponse.Message);
                            }

                            // The generated code becomes the submission number saved below.
                            submissionno = generatedSeriesResponse.Result.SeriesCode;
                        }
                        #endregion //SeriesGeneratorforVAS

                        //StageStatus Response
                        string authenticstagestatus = Galmelio.Paybacks.Enums.CouponAnalysisStatus.authenticsucessfullygenerated.ToString();
                        // The stage is looked up in the submissions app by the enum member's name
                        // used as the status text.
                        SelectResponse<Stage> authenticgenaratedstageResponse = await stageManager.GetStageByStageStatusAsync(selectBuilder, appResponse.Result.InstalledAppId, authenticstagestatus);

                        // stageid is added only when that stage exists, so otherwise the
                        // submission keeps its current stage.
                        if (authenticgenaratedstageResponse.Result != null)
                            submissionRequest.Add("stageid", authenticgenaratedstageResponse.Result.StageId);
                        submissionRequest.Add("submissionno", submissionno);
                        submissionRequest.Add("submissiontotal", submissiontotal);
                        // IsNewEntity false with Id set to submissionKey makes SaveAsync update
                        // the existing submission row instead of inserting one.
                        var entityOptions = new EntityOptions
                        {
                            IsIdentity = true,
                            IsNewEntity = false,
                            TableName = "galmeliopaybacks_submissions",
                            PkColumn = "submissionid",
                            IsExcludeFromAudit = false,
                            Id = submissionKey
                        };

                        var response = await BaseManager._repository.SaveAsync(request, entityOptions, submissionRequest);
                        if (response.Status == ResponseStatus.Error)
                        {
                            if (transactionobject.StartedLocal)
                                await request.RollbackTransactionAsync();
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Failed to update submissionno");
                        }

                        // Commit comes only after the submission save succeeds, so the coupon
                        // redemptions and the submission update take effect together.
                        if (transactionobject.StartedLocal)
                            await request.CommitTransactionAsync();
                    }
                }
            }

            // The response carries the original object and default key, not the generated number
            // or total.
            FormActionResponse result = new FormActionResponse();
            result.Obj = obj as ExpandoObject; 
            result.PkValue = pkValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", result);
        }
     
        #endregion
     
   		
     }
}

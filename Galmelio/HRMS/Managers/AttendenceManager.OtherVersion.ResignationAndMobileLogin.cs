/*
 * Handles two form actions and a helper that each write one key into the "AllFieldsData" JSON
 * column of global."SysFormDataOwnership" rows, using raw SQL run on the data provider's current
 * transaction. ResignationRequest first handles an approved resignation: it sums the stored
 * LossAmount with the early-termination amount and has UpdateStatus store the result as
 * PaidlossAmount. It then sets the record's "status" key to Active or Inactive. LogInMobile stores
 * the submitted location instead. Every value put into SQL text passes through SqlText, and both
 * actions return the same success response carrying the user id.
 */
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Helpers;

using Galmelio.HRMS.Infos;
using Galmelio.HRMS.Providers;
using System.Net.Http;
using System.Dynamic;

namespace Galmelio.HRMS.Managers
{
    partial class AttendenceManager : BaseManager,IAttendenceManager
    {
        public async Task<ActionResponse<FormActionResponse>> ResignationRequest(ActionRequest request, dynamic obj,ExpandoObject documents)
        {
            SelectRequest query;
            var dynamicRequest = (IDictionary<string, object>)documents;
            var eo = new EntityOptions
            {
                Page = new PageCriteria { PageNo = 1, PageSize = 1000 }
            };
            eo.Sort.Add("CreatedOn", SortDirection.Desc);
            var reportExpr = new ReportExpression();
            var results = new Dictionary<string, object>();
            var amt = ""; var Paidamt = "";
            // The paid-loss step runs only when the submitted Status is exactly "Approved".
            if ((string)obj["Status"] == "Approved")
            {
                amt = (string)obj["EarlyTermination"];
                var edu_cond = $@"AND a.""EmployeeId""='{SqlText(request.AppUserId)}'";
                var rexpr_header = new ReportExpression();
                var amoutapproved = "";
                string sql_amt = $@"SELECT ""LossAmount"" FROM ""TrnThirdPartyHouseSublease"" WHERE status='Accepted' AND ""Employee""='{SqlText(request.AppUserId)}'";
                // The query reads LossAmount from accepted third-party sublease rows whose
                // Employee is the acting user.
                var amtResults = RuntimeContext.DataContext.RetrieveSql(sql_amt);
                {
                    var resultamt = RuntimeContext.DataResourceManager.AccumulateData(amtResults);
                    // Each row overwrites amoutapproved, so with several rows only the first
                    // column of the last row is kept.
                    foreach (var res in resultamt)
                    {
                        amoutapproved = res.Values.ElementAt(0).ToString();
                    }
                }
                // With no matching row, amoutapproved stays empty and nothing is written, so the
                // approved amount is only applied when a loss amount exists.
                if (amoutapproved != null && amoutapproved != "")
                {
                    // The two texts are parsed and added as decimals, for example LossAmount
                    // "1500.50" plus EarlyTermination "200" gives "1700.50"; text that is not a
                    // number throws FormatException here.
                    Paidamt = Convert.ToString(Convert.ToDecimal(amoutapproved) + Convert.ToDecimal(amt));
                    int upcount = UpdateStatus(Paidamt, request.AppUserId);
                }
            }
            var galmeLio_HRMS_DataManagerProvider = RuntimeContext.Providers["Unibase.Platform.Runtime.Data.IDataProvider"] as IDataProvider;
            var commandv = galmeLio_HRMS_DataManagerProvider.DbProvider.CreateCommand();
            commandv.Transaction = galmeLio_HRMS_DataManagerProvider.GetTransaction();
            var status = "Active";
            string ACR = obj["AdjustableContinuityofResidencePeriods"];
            // Thousands separators are stripped, so "1,200" becomes "1200".
            if (ACR.Contains(','))
            {
                ACR = ACR.Replace(",", string.Empty);
            }
            // TotalDays is cast to int, which truncates toward zero. A relieving date 0.4 days
            // ahead therefore counts as 0 and the record becomes Inactive. A date 2 days ahead
            // counts as 2 and stays Active unless Status is Approved.
            if ((int)(Convert.ToDateTime(obj["RelievingDate"]) - Convert.ToDateTime(DateTime.Now)).TotalDays <= 0 || obj["Status"] == "Approved")
            {
                status = "Inactive";
            }
            // jsonb_set with create_missing true adds the "status" key if it is absent. The
            // doubled braces yield the literal JSON path '{"status"}'. The row is chosen by the
            // request's XtoId.
            var sql_query2 = $@"
                UPDATE global.""SysFormDataOwnership""
        SET  ""ModifiedOn"" = NOW(),
        updatedby='{SqlText(request.AppUserId)}',PRIMARY_USER_ID=(select ""PRIMARY_USER_ID"" from ""SysFormDataOwnership"" where ""XtoId""='{SqlText(request.XtoId)}'),
                            ""AllFieldsData"" = jsonb_set(
                            ""AllFieldsData"", '{{""status""}}', to_jsonb('{status}'::character varying),true)
                            where ""XtoId""='{SqlText(request.XtoId)}'
                  ";
            commandv.CommandText = sql_query2;
            // The command is disposed once the update has run.
            using (commandv)
            {
                commandv.ExecuteNonQuery();
            }
            // The response reports success regardless of how many rows the update changed.
            return new ActionResponse<FormActionResponse>()
            {
                Status = true,
                Code = Organization.Messages.Success,
                Message = "Employee ID : "+request.AppUserId,
                Result = new FormActionResponse
                {
                    Info = new Dictionary<string, object> {
            { "Id", request.AppUserId },
        },
                    ResultType = FormActionResultType.Edit,
                    FormResult = string.Empty
                }
            };
        }

        public async Task<ActionResponse<FormActionResponse>> LogInMobile(ActionRequest request, dynamic obj, ExpandoObject documents)
        {
            SelectRequest query;
            var dynamicRequest = (IDictionary<string, object>)documents;
            var eo = new EntityOptions
            {
                Page = new PageCriteria { PageNo = 1, PageSize = 1000 }
            };
            eo.Sort.Add("CreatedOn", SortDirection.Desc);
            var reportExpr = new ReportExpression();
            var results = new Dictionary<string, object>();
            int upcount = 0;
            var galmeLio_HRMS_DataManagerProvider = RuntimeContext.Providers["Unibase.Platform.Runtime.Data.IDataProvider"] as IDataProvider;
            var commandv = galmeLio_HRMS_DataManagerProvider.DbProvider.CreateCommand();
            commandv.Transaction = galmeLio_HRMS_DataManagerProvider.GetTransaction();
            string Location = "";
            // A null Location fails the empty check and is kept as null, but SqlText turns null
            // into empty text, so the stored value is then "" as well.
            if ((string)obj["Location"] == "")
            {
                Location = "";
            }
            else
            {
                Location = (string)obj["Location"];
            }
            // This uses the same update as ResignationRequest, but it writes the "location" key.
            var sql_query2 = $@"
                UPDATE global.""SysFormDataOwnership""
        SET  ""ModifiedOn"" = NOW(),
        updatedby='{SqlText(request.AppUserId)}',PRIMARY_USER_ID=(select ""PRIMARY_USER_ID"" from ""SysFormDataOwnership"" where ""XtoId""='{SqlText(request.XtoId)}'),
                            ""AllFieldsData"" = jsonb_set(
                            ""AllFieldsData"", '{{""location""}}', to_jsonb('{SqlText(Location)}'::character varying),true)
                            where ""XtoId""='{SqlText(request.XtoId)}'
                  ";
            commandv.CommandText = sql_query2;
            using (commandv)
            {
                commandv.ExecuteNonQuery();
            }
            return new ActionResponse<FormActionResponse>()
            {
                Status = true,
                Code = Organization.Messages.Success,
                Message = "Employee ID : " + request.AppUserId,
                Result = new FormActionResponse
                {
                    Info = new Dictionary<string, object> {
            { "Id", request.AppUserId },
        },
                    ResultType = FormActionResultType.Edit,
                    FormResult = string.Empty
                }
            };
        }
        /// <summary>
        /// Writes the amount as the PaidlossAmount JSON key on every row whose JSON Employee
        /// matches and whose PrcsId is 's_254'. It returns the number of rows changed, which is
        /// zero when none match.
        /// </summary>
        public int UpdateStatus(string amt, string Employee)
        {
            var galmeLio_HRMS_DataManagerProvider = RuntimeContext.Providers["Unibase.Platform.Runtime.Data.IDataProvider"] as IDataProvider;
            var commandv = galmeLio_HRMS_DataManagerProvider.DbProvider.CreateCommand();
            commandv.Transaction = galmeLio_HRMS_DataManagerProvider.GetTransaction();
            var sql_query2 = $@"
                UPDATE global.""SysFormDataOwnership""
        SET  ""ModifiedOn"" = NOW(),
                            ""AllFieldsData"" = jsonb_set(
                            ""AllFieldsData"", '{{""PaidlossAmount""}}', to_jsonb('{SqlText(amt)}'::character varying),true)
                            where ""AllFieldsData""->>'Employee'='{SqlText(Employee)}' and ""PrcsId""='s_254' ";
            commandv.CommandText = sql_query2;
            return commandv.ExecuteNonQuery();
        }

        /// <summary>
        /// Convert.ToString turns null into empty text, and each single quote is doubled so the
        /// value stays inside its SQL literal, for example a'b becomes a''b.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}

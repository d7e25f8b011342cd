/*
 * Updates the stored rows for a set of tokens and then runs a stored procedure for their template,
 * all inside one transaction. The method stops at the first failing save or procedure call and
 * returns its error message. It commits only when every step succeeds and this call began the
 * transaction, and it disposes the transaction in every case.
 */
using Galmelio.CRM.ProfileSchemas.Requests;
using Galmelio.Paybacks.Payments.Infos;
using Galmelio.Paybacks.Recurrings.Infos;
using Galmelio.Paybacks.Subscriptions.Requests;
using Galmelio.Transact.Libs.Password_Generator;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Requests;
using Newtonsoft.Json;
using Unibase.Data;
using Unibase.Data.SqlClient.Adapters;
using Unibase.Helpers.JsonHelper;
using Unibase.Helpers.NumberHelper;
using Unibase.Platform;
using Unibase.Platform.Caching;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Sms.SmsIpWorldEmail;
using Unibase.Platform.Integrations.Sms.SmsSendSms;
using Unibase.Platform.Integrations.Sms.SmsSendSms.Infos;
using Unibase.Platform.Mails;
using Unibase.Platform.Managers;
using Unibase.Platform.Utilities;
using Unibase.Platform.Workflows;
using static System.String;

namespace Galmelio.Transact.Orders.Managers;

internal partial class OrderManager
{
    /// <summary>
    ///     Replaces the token asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="tkn">The tokens.</param>
    /// <returns></returns>
    public async Task<ActionResponse> ReplaceTokensAsync(ActionRequest request, Tokens tkn)
    {
        // This is read before the transaction begins, so a null tkn throws without opening one.
        var tokensToReplace = tkn.Token;
        var atomic = await request.BeginTransactionAsync("ReplaceTokensAsync").ConfigureAwait(false);

        try
        {
            var req = SelectRequest.FromRequest(request);

            // Itrate through the array of tokens and replace them
            if (tokensToReplace.Count > 0)
            {
                var parameters = new List<Parameter>();

                // Each token becomes an update of an existing row, keyed by its TokenId, because
                // IsNewEntity is false.
                for (var i = 0; i < tokensToReplace.Count; i++)
                {
                    dynamic uDatItch = new Dictionary<string, object>();
                    EntityOptions eOptions = new()
                    {
                        IsIdentity = true,
                        IsNewEntity = false,
                        TableName = "templatetext_tokens",
                        PkColumn = "tokenid",
                        IsExcludeFromAudit = false,
                        Id = tokensToReplace[i].TokenId
                    };
                    uDatItch.Add("newtoken", tokensToReplace[i].NewToken);
                    // The template id saved on every row comes from the first token.
                    uDatItch.Add("templateid", tokensToReplace[0].TemplateId);
                    uDatItch.Add("updateddate", DateTime.UtcNow);
                    var results = await _repository.SaveAsync(request, eOptions, uDatItch);

                    // Status is compared by its text. An error returns at once, which skips the
                    // remaining tokens, the procedure and the commit, though finally still
                    // disposes the transaction.
                    if (results.Status.ToString() == "Error")
                        return ActionResponse<Order>.CreateErrorResponse("1", results.Message);
                }

                //StartStored procedure
                parameters.Add(new Parameter("v_templateid", tokensToReplace[0].TemplateId));
                // This runs only after every row has saved, using the first token's template id.
                var tags = await _repository.ExecuteProcedureAsync(request, "sp_replacetokens", parameters);
                if (tags.Status.ToString() == "Error") return ActionResponse.CreateErrorResponse("1", tags.Message);
                //End of Stored Procedure
            }

            // The commit happens only when this call started the transaction.
            if (atomic.StartedLocal)
            {
                await request.CommitTransactionAsync("ReplaceTokensAsync");
            }

            // An empty token list also reaches this line with no work done.
            return ActionResponse.CreateSuccessResponse("Tokens Replaced Successfully");
        }
        finally
        {
            // This runs on success, on an early error return and on an exception.
            if (atomic != null) atomic.Dispose();
        }
    }
}

/*
 * Checks a city form submission before it is saved by looking up the submitted state id in the
 * galmelio_country table, and fails the action with code "1" when no row matches. Otherwise the
 * submitted object is returned unchanged with the default primary key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public partial class CityPreActionprovider : BaseFormActionProvider, IFormActionProvider
    {
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            IDictionary<string, dynamic> dictObj = obj;
            var _dbContext = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var dbcon = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();

            // The submitted object must contain a "stateid" entry with a non-null value, because a
            // missing key makes the dictionary indexer throw and a null value fails on ToString.
            var stateid = dictObj["stateid"].ToString();
            string sql = new Unibase.Data.Sql.Select("galmelio_country").AllColumns().
                    Where("id", stateid).ToString();
            var parameter = new List<Unibase.Data.Parameter>();
            var parameters = new Unibase.Data.Parameter("@id", stateid);
            parameter.Add(parameters);
            // Runs the query on the request's connection with the state id also passed as the @id
            // parameter, and only the row count is used.
            var result = await dbcon.GetTableAsync(GetConnection(request), sql, Unibase.Data.Enums.InstructionType.Text, parameter);
            if (result.Rows.Count == 0 && stateid.ToString()!=null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please provide valid stateId");
            }

            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj as System.Dynamic.ExpandoObject;
            // The primary key comes from the provider object, not from any query result.
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }
        /// <summary>
        /// Entry point for the form framework, which unpacks the provider object into the private
        /// overload.
        /// </summary>
        public override async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
    }

}

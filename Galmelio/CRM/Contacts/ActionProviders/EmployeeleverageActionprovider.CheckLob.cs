/*
 * Rejects saving a new employee leverage when galmeliotransact_employeeleverages already holds a
 * row for the same employee and lob. Execute and the private ExecuteAsync run the same check: they
 * read employeeid, employeeleverageid and lobid from the form object, query the rows for that
 * employee and lob, and fail only when employeeleverageid is 0 and a row exists. The public
 * ExecuteAsync override unpacks the provider object and forwards it to the private overload, whose
 * success response also carries the default primary key value.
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
    /// <summary>
    /// Registered under Actions.EmployeeleverageActionprovider, the key that both UniqueId and
    /// AppliedApps return.
    /// </summary>
    public class EmployeeleverageActionprovider : BaseFormActionProvider,IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.CRM.Providers.ActionProviders.EmployeeleverageActionprovider,Galmelio.CRM.Contacts"; }
        }

        public string FormActionName
        {
            get { return "EmployeeleverageActionprovider"; }
        }

        public string Description
        {
            get { return "EmployeeLevarage ActionProvider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.EmployeeleverageActionprovider; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        public ActionResponse<System.Dynamic.ExpandoObject> Execute(ActionRequest request, object idValue, System.Dynamic.ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            // The ExpandoObject is read as a dictionary, so a field missing from the form throws
            // KeyNotFoundException.
            IDictionary<string, dynamic> dictObj = obj;
            var _dbContext = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var dbcon = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();

            // Each id goes through ToString and Convert.ToInt64, so a null value throws and text
            // that is not a whole number raises FormatException.
            long employeeid = Convert.ToInt64(dictObj["employeeid"].ToString());
            long employeeleverageid = Convert.ToInt64(dictObj["employeeleverageid"].ToString());
            long lobid = Convert.ToInt64(dictObj["lobid"].ToString());

            // Fetches every leverage row for this employee and lob pair; only whether any exist
            // matters below.
            string sql = new Unibase.Data.Sql.Select("galmeliotransact_employeeleverages").AllColumns().
                Where("employeeid", employeeid).
                Where("lobid", lobid).ToString();

            ///// For sql query executing purpose /////
            var Parameters1 = new List<Unibase.Data.Parameter>();
            var datatableobjparameters = new Unibase.Data.Parameter("@employeeid", employeeid);
            Parameters1.Add(datatableobjparameters);
            var datatableobjparameters1 = new Unibase.Data.Parameter("@employeeleverageid", employeeleverageid);
            Parameters1.Add(datatableobjparameters1);
            var datatableobjparameters2 = new Unibase.Data.Parameter("@lobid", lobid);
            Parameters1.Add(datatableobjparameters2);
            DataTable innfo = dbcon.GetTable(GetConnection(request), sql, Unibase.Data.Enums.InstructionType.Text, Parameters1);

            // An employeeleverageid of 0 marks a new record; an edited record skips the check,
            // since its own row could match the same pair.
            if (employeeleverageid == 0)
            {
                if (innfo.Rows.Count != 0)
                {
                    // Example: employee 7 already holds a row for lob 3 and a new leverage for lob
                    // 3 is saved, so the query returns one row and this error with code "1" stops
                    // the save.
                    return ActionResponse<ExpandoObject>.CreateErrorResponse("1", "leverage is already assigned for this lob.");
                }
            }

            // The form object goes back unchanged, so the save proceeds with the submitted values.
            return ActionResponse<ExpandoObject>.CreateSuccessResponse("Success", (System.Dynamic.ExpandoObject)dictObj);
        }
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            IDictionary<string, dynamic> dictObj = obj;
            var _dbContext = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var dbcon = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();

            long employeeid = Convert.ToInt64(dictObj["employeeid"].ToString());
            long employeeleverageid = Convert.ToInt64(dictObj["employeeleverageid"].ToString());
            long lobid = Convert.ToInt64(dictObj["lobid"].ToString());

            string sql = new Unibase.Data.Sql.Select("galmeliotransact_employeeleverages").AllColumns().
                Where("employeeid", employeeid).
                Where("lobid", lobid).ToString();

            ///// For sql query executing purpose /////
            var Parameters1 = new List<Unibase.Data.Parameter>();
            var datatableobjparameters = new Unibase.Data.Parameter("@employeeid", employeeid);
            Parameters1.Add(datatableobjparameters);
            var datatableobjparameters1 = new Unibase.Data.Parameter("@employeeleverageid", employeeleverageid);
            Parameters1.Add(datatableobjparameters1);
            var datatableobjparameters2 = new Unibase.Data.Parameter("@lobid", lobid);
            Parameters1.Add(datatableobjparameters2);
            // Same query as Execute, awaited through GetTableAsync instead of the blocking
            // GetTable.
            DataTable innfo = await dbcon.GetTableAsync(GetConnection(request), sql, Unibase.Data.Enums.InstructionType.Text, Parameters1);

            if (employeeleverageid == 0)
            {
                if (innfo.Rows.Count != 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "leverage is already assigned for this lob.");
                }
            }
            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj as System.Dynamic.ExpandoObject;
            // The caller's default primary key value is passed back as given.
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }
        /// <summary>
        /// Overrides the base provider's entry point: it unpacks IdValue, RequestObject,
        /// DocParametersList and DefaultPKValue and forwards them to the private overload.
        /// </summary>
        public async override Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        /// <summary>
        /// A new list is built on each read, holding only this action's key.
        /// </summary>
        public  List<UniqueKey> AppliedApps => new List<Unibase.Platform.Keys.UniqueKey> { Actions.EmployeeleverageActionprovider };
    }
}

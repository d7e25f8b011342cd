/*
 * After a form save, this provider overwrites a contact's name fields in galmeliocrm_contacts with
 * values the form submitted. Execute reads the form object as a dictionary and chooses where the
 * contact name comes from. It then builds an UPDATE text command and runs it on the request's
 * connection. Finally it returns the same object inside a success response.
 */
using System;
using Galmelio.CRM;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System.Collections.Generic;
using System.Dynamic;


namespace Galmelio.CALBETRA.Providers.ActionProviders
{
    public class CALBETRAActionProvider: BaseManager, IFormActionProvider
    {

        public string ControllerClass =>"Galmelio.CALBETRA.Providers.ActionProviders.CALBETRAActionProvider";
        public string FormActionName => "UpdateCalbetra";
        public string Description => "Calbetra PreActionProvider"; 
        public UniqueKey UniqueId => Actions.SprlcPreAction;
        public int ActionType => (int)ProviderType.Post;

        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue,
            ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            IDictionary<string,object>  respObj = (IDictionary<string,object>)obj;
            var selectRequest = SelectRequest.FromRequest(request);
            var dbContext = DependencyConfig.Resolve<IDbContext>();

           
            // When the "chanedcustomername" key exists, it sets contactname and orgname sets
            // legalname. Otherwise orgname fills both columns.
            if (respObj.ContainsKey("chanedcustomername"))
            {
                 // Single quotes are doubled, so O'Neil becomes O''Neil inside the SQL literal. If
                 // organizationid does not parse as an unsigned 64-bit integer, Convert throws
                 // before any update runs.
                 var query = "update galmeliocrm_contacts set contactname='"+ respObj["chanedcustomername"].ToString().Replace("'", "''")+"',legalname='" + respObj["orgname"].ToString().Replace("'", "''")+"' where contactid="+ Convert.ToUInt64(respObj["organizationid"].ToString())+"";

              dbContext.Execute(GetConnection(request), query, InstructionType.Text, null);
            }
            else{
                var query = "update galmeliocrm_contacts set contactname='" +respObj["orgname"].ToString().Replace("'", "''")+"',legalname='" +respObj["orgname"].ToString().Replace("'", "''")+"' where contactid="+ Convert.ToUInt64(respObj["organizationid"].ToString())+"";

              dbContext.Execute(GetConnection(request), query, InstructionType.Text, null);
            }
            
            // The object that was passed in is handed back with the message "success".
            return ActionResponse<ExpandoObject>.CreateSuccessResponse
            (
                "success",
                respObj as ExpandoObject
            );
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey> {Actions.Customers};
    }
}

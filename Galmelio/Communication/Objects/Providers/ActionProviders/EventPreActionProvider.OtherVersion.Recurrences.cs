/*
 * Part of an event form-action provider. It builds data-layer parameters from the current request
 * and session, prepares a query over a user's recurrence rows, and accepts only the "ETV" action.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Communication.Managers;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using static Galmelio.Providers.MGVCalendar.Constants.Constants;
using Unibase.Core.Entities;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Core.Helpers;

namespace Galmelio.Communication.Objects.Providers.ActionProviders
{
    public partial class EventPreActionProvider : Unibase.Platform.Managers.BaseManager, Unibase.Platform.Forms.Providers.IFormActionProvider
    {
        /// <summary>
        /// Its SessionManager supplies the account and user IDs, so it must be assigned before
        /// LoadParameters runs.
        /// </summary>
        private IEventManager _eventManager;

        private async Task<List<Parameter>> LoadParameters()
        {
            List<Parameter> parameters = new List<Parameter>();
            var Request = GetRequest();
            // InputOutput lets the executed command write a value back into EventIDList, as well
            // as read the request's list.
            parameters.Add(new Parameter("EventIDList", typeof(string), Request.EventIDList, System.Data.ParameterDirection.InputOutput));
            parameters.Add(new Parameter("AccountID", typeof(int), _eventManager.SessionManager.AccountID));
            parameters.Add(new Parameter("UserID", typeof(int), _eventManager.SessionManager.UserID));
            return parameters;
        }
        private async Task LoadUserRecurrence(User user)
        {
            Select select = DataFactory.CreateSelect();
            select.Param("UserID", user.UserID);
            // Matches non-deleted rows for the account and user whose range lies inside the window
            // or covers its start or its end, ordered by FromDate. For example, with a window of 5
            // to 10, a row from 3 to 6 matches because it covers the start. ISNULL turns missing
            // IDs and flags into 0.
            select.StringQuery = "SELECT ISNULL(ur.ID,0) ID, ISNULL(ur.EventID,0) EventID, ur.FromDate, ur.ToDate, ISNULL(ur.IsDeleted ,0) IsDeleted, ur.CreatedDateTime, ur.CreatedBy, ur.ModifiedDateTime, ur.ModifiedBy,ur.AccountID,ur.Title, ISNULL(ur.UserID,0) UserID FROM AppointmentUserRecurrences ur WHERE ur.IsDeleted=0  AND ur.AccountID=@AccountID AND ur.UserID=@UserID AND ((ur.ID=@UserID) OR (ur.FromDate>=@FromDate AND ur.ToDate<=@ToDate) OR (ur.FromDate<=@FromDate AND ur.ToDate>=@FromDate) OR (ur.FromDate<=@ToDate AND ur.ToDate>=@ToDate)) ORDER BY ur.FromDate ";
            return;
        }
        public bool CanResolve(string action)
        {
            // Only the action code "ETV" is routed to this provider.
            return action.SafeEqual("ETV");
        }
    }
}

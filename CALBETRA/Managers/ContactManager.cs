/*
 * Looks up the cin of the galmeliocrm_contacts row whose contactid equals userId, blocking on the
 * async read and returning the value as text.
 */
using System;
using System.Collections.Generic;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace CALBETRA.Managers
{
    internal class ContactManager : BaseManager, IContactManager
    {
        public string GetSapCin(SelectRequest request, long userId)
        {
            var sql = "select cin from galmeliocrm_contacts where contactid = @userid";
            var parameters = new List<Parameter> { new Parameter("@userid", userId) };
            var dt = GetDataTableAsync(request, sql, parameters).GetAwaiter().GetResult();
            // No row, or a database null in the first column, gives null rather than the text of
            // DBNull.
            if (dt.Rows.Count == 0 || dt.Rows[0][0] == DBNull.Value) return null;
            return dt.Rows[0][0].ToString();
        }
    }
}

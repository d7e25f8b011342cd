using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): runs when a code is scanned into a form's scan control; the
    /// scan's values (the scanned code and the form's fields) come in the ScanActionObject, and an error
    /// response rejects the scan. A provider of the older form gives Execute(request, parameters) as well.</summary>
    public interface IScanActionProvider
    {
        string Assembly { get; }
        string ScanActionName { get; }
        string Description { get; }
        int ActionType { get; }
        UniqueKey UniqueId { get; }

        Task<SelectResponse<ScanActionResult>> ExecuteAsync(SelectRequest srequest, ScanActionObject obj);

        /// <summary>The older, synchronous form: runs the provider's ExecuteAsync over the same values.</summary>
        SelectResponse<object> Execute(SelectRequest srequest, Dictionary<string, string> paramerter)
        {
            var result = ExecuteAsync(srequest, new ScanActionObject(paramerter)).GetAwaiter().GetResult();
            return new SelectResponse<object> { Status = result.Status, Code = result.Code, Message = result.Message, Result = result.Result?.ScanResult, TotalRecords = result.TotalRecords };
        }
    }
}

using Galmelio.CRM.Visitors.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data.Sql;
using Unibase.Platform;
using Unibase.Data;
using Unibase.Platform.Forms.Managers;
using CRM;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps;
using Unibase.Platform.Forms.Requests;
using Galmelio.CRM.Visitors.Managers;
using System.Web;
using Microsoft.AspNetCore.Http;
using Unibase.Platform.Forms;
using Unibase.Platform.Templates.Infos;


namespace Galmelio.CRM.Visitors.Managers
{
    /// <summary>
    /// Service contract for visitor lookups, contact checks, agreements and printable visitor
    /// documents, resolved through DependencyConfig.
    /// </summary>
    public interface IVisitorManager : IManager
    {

        Task<SelectResponse> GetVisitordataByIdAsync(SelectRequest request, long VisitorId);


        Task<SelectResponse<Visitor>> GetVisitorByIdAsync(SelectRequest request, long VisitorId);



        /// <summary>
        /// Returns the visitor rendered through a print template, ready to output as HTML.
        /// </summary>
        Task<SelectResponse<PrintTemplate>> GetVisitorshtmlAsync(SelectRequest srequest, long visitorid);


        /// <summary>
        /// Finds visitors by a code string rather than by numeric id.
        /// </summary>
        Task<SelectResponse<Visitor>> GetpreVisitorsAsync(SelectRequest srequest, string code);


        /// <summary>
        /// Records a visitor's agreement as an action, so it runs under an ActionRequest rather
        /// than a SelectRequest.
        /// </summary>
        Task<ActionResponse<Visitor>> VisitorAgreementAsync(ActionRequest arequest, long VisitorId);


        /// <summary>
        /// Checks a visitor's contact details, taking the mobile number and email together.
        /// </summary>
        Task<ActionResponse<Visitor>> checkMobileNumberAsync(ActionRequest arequest, string mobileNumber, string emailId);



        Task<SelectResponse<Visitor>> GetVisitorsAsync(SelectRequest srequest, long VisitorId);


        Task<SelectResponse<Visitor>> GetInstallappAsync(SelectRequest srequest, long VisitorId);


        /// <summary>
        /// Looks up visitors by mobile number, matching on the string as given.
        /// </summary>
        Task<SelectResponse<Visitor>> VisitorsbyMobileNumberAsync(SelectRequest srequest, string MobileNumber);

        /// <summary>The visitor's last visit (the latest created) matching the request's filter; Entity is
        /// null when there is none. Removed visits (statusid other than 1) count only when includeInactive.</summary>
        Task<ActionResponse<ExpandoObject>> SelectLast(SelectRequest request, bool includeInactive);

        /// <summary>Records that the visitor has been here again: a return visit, checked in now.</summary>
        void UpdateVisitorBeenHere(string entityName, object visitorId, Unibase.Platform.Keys.UniqueKey templateId);
    }
}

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
using Unibase.Platform.Extensions;
using Unibase.Platform.Security;
using Unibase.Platform.Sql;
using Unibase.Platform.Apps;
using Unibase.Platform.Apps.Managers.Options;
using Unibase.Platform.Tables;
using Unibase.Platform.Tables.Managers;
using Unibase.Platform.Tables.Managers.Options;
using Unibase.Platform.Tables.Infos;
using Unibase.Platform.Tables.Collections;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Infos;
using Galmelio.CRM.Visitors.Managers;
using Unibase.Apps.Apps;
using Unibase.Platform.Workflows.Infos;
using Unibase.Constants;
using Unibase.Templates.Helpers;
using System.Web;
using RazorEngine;
using RazorEngine.Text;
using Unibase.Platform.Templates.Managers.Options;
using Unibase.Platform.Templates.Managers;
using Galmelio.CRM.Managers;
using Unibase.Models;
using Microsoft.AspNetCore.Http;
using Unibase.Platform.Messaging.Managers;
using Unibase.Platform.Forms;
using Unibase.Platform.Templates.Infos;
using Unibase.Macros;
using Unibase.Platform.Messaging.Infos;
using Unibase.Platform.ChangeLog.Managers;
using Unibase.Platform.ChangeLog;
using Unibase.Platform.ChangeLog.Managers.Options;
using Unibase.Platform.GridViews.Managers;
using Unibase.Platform.GridViews.Managers.Options;
using Unibase.Platform.GridViews.Infos;
using Unibase.Platform.GridViews;
using Unibase.Platform.GridViews.Collections;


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
    }
}

/*
 * Registers the Dc template with the platform as an ITemplateProvider, using fixed metadata under
 * the Orders group. Each HTML method resolves IDcManager from DependencyConfig and calls
 * GetDcHtmlAsync, passing the record Id before TemplateId. It then returns PrintHTML from the
 * Result of the manager's response. The synchronous pair blocks on that task, while the Async pair
 * awaits it. Subject and body are always empty strings.
 */
using System;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Providers;

using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Inventory.Managers;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    public class DcTemplateProvider : ITemplateProvider
    {
        public string GroupName
        {
            get
            {
                return "Orders";
            }
            

        }

        public string Notes
        {
            get
            {
                return "Dc Template";
            }
            
        }

        /// <summary>
        /// A new Package is built on every read from the runtime type's assembly-qualified name, so
        /// a subclass reports its own type rather than DcTemplateProvider.
        /// </summary>
        public Package ProviderClass
        {
            get
            {
                return new Package(this.GetType().AssemblyQualifiedName);
            }
        }

        public string ViewName
        {
            get
            {
                return "vw_GalmelioCommunications_TemplateInfo";
            }
           
        }

        public string RefColumn
        {
            get
            {
                return null;
            }
           
        }

        public UniqueKey SystemName
        {
            get
            {
                return Galmelio.Transact.TemplateProviders.Dc;
            }
            
        }

        public string TemplateProviderName
        {
            get
            {
                return "Dc Template";
            }
           
        }
            

        public string GetSubject(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
          
        }

        public string GetBody(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;

        }

        /// <summary>
        /// This is the Dc app key, kept separate from SystemName, which returns the Dc key from
        /// TemplateProviders.
        /// </summary>
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.DC;

        /// <summary>
        /// IsExcise is not read. The manager receives Id and then TemplateId, the reverse of this
        /// method's parameter order; for example, TemplateId 7 and Id 42 arrive as (srequest, 42,
        /// 7).
        /// </summary>
        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            try
            {
                IDcManager manager = DependencyConfig.Resolve<IDcManager>();
                var DcHtml = manager.GetDcHtmlAsync(srequest, Id, TemplateId);
                // The first Result waits synchronously for the task and gives the manager's
                // response. The second Result is that response's payload, whose PrintHTML is
                // returned. A fault in the task surfaces here wrapped in an AggregateException,
                // and the catch below rethrows it.
                return DcHtml.Result.Result.PrintHTML;



            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// This returns HTML text, not PDF content. It makes the same blocking manager call as
        /// GetHtml, without the try block.
        /// </summary>
        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
 
            IDcManager manager = DependencyConfig.Resolve<IDcManager>();
            var DcHtml = manager.GetDcHtmlAsync(srequest, Id, TemplateId);
            return DcHtml.Result.Result.PrintHTML;



        }

        /// <summary>
        /// await unwraps the task, so a single Result step reaches PrintHTML, and a faulted task
        /// throws its own exception instead of an AggregateException.
        /// </summary>
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IDcManager manager = DependencyConfig.Resolve<IDcManager>();
            var DcHtml = await manager.GetDcHtmlAsync(srequest, Id, TemplateId);
            return DcHtml.Result.PrintHTML;
        }
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IDcManager manager = DependencyConfig.Resolve<IDcManager>();
            var TemplateHtml = await manager.GetDcHtmlAsync(srequest, Id, TemplateId);
            return TemplateHtml.Result.PrintHTML;
        }
    }

}

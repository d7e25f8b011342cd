/*
 * Registers the Grn template under the Orders group as an ITemplateProvider, with fixed metadata
 * and the GRN app key. Its HTML comes from IDcManager.GetDcHtmlAsync, the same manager call that
 * DcTemplateProvider makes. The record Id is passed before TemplateId, and PrintHTML is read from
 * the Result of the response. The synchronous pair blocks on the task and the Async pair awaits
 * it. Subject and body are always empty strings.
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
    public class GrnTemplateProvider : ITemplateProvider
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
                return "Grn Template";
            }
            
        }

        public Package ProviderClass
        {
            get
            {
                // A new Package is created on every read from the runtime type's
                // assembly-qualified name.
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
                // This identifies the template provider by the Grn key, while
                // AppProviderUniqueName separately links it to the GRN app key.
                return Galmelio.Transact.TemplateProviders.Grn;
            }
            
        }

        public string TemplateProviderName
        {
            get
            {
                return "Grn Template";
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

        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.GRN;

        /// <summary>
        /// IsExcise is not read, and the call is identical to DcTemplateProvider.GetHtml: Id and
        /// TemplateId are swapped into the manager's order.
        /// </summary>
        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            try
            {
                IDcManager manager = DependencyConfig.Resolve<IDcManager>();
                var GrnHtml = manager.GetDcHtmlAsync(srequest, Id, TemplateId);
                // Result on the task blocks until it completes, and Result on the response then
                // reaches the payload whose PrintHTML is returned. A task fault arrives as an
                // AggregateException and is rethrown by the catch.
                return GrnHtml.Result.Result.PrintHTML;



            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Despite the name, this returns print HTML rather than a PDF, using the same blocking
        /// call as GetHtml but without the try block.
        /// </summary>
        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
 
            IDcManager manager = DependencyConfig.Resolve<IDcManager>();
            var GrnHtml = manager.GetDcHtmlAsync(srequest, Id, TemplateId);
            return GrnHtml.Result.Result.PrintHTML;



        }

        /// <summary>
        /// Awaiting unwraps the task, so a single Result reaches PrintHTML, and a faulted task
        /// throws its original exception here.
        /// </summary>
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IDcManager manager = DependencyConfig.Resolve<IDcManager>();
            var GrnHtml = await manager.GetDcHtmlAsync(srequest, Id, TemplateId);
            return GrnHtml.Result.PrintHTML;
        }
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IDcManager manager = DependencyConfig.Resolve<IDcManager>();
            var TemplateHtml = await manager.GetDcHtmlAsync(srequest, Id, TemplateId);
            return TemplateHtml.Result.PrintHTML;
        }
    }

}

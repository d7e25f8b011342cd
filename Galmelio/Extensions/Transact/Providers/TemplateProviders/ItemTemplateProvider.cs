/*
 * Exposes the item template under the Items group as an ITemplateProvider with fixed metadata. The
 * synchronous GetHtml and GenerateTemplatePdf return null without calling any manager. The Async
 * pair resolves IItemManager, awaits GetItemsHtmlAsync with the record Id before TemplateId, and
 * returns PrintHTML from the response's Result. Subject and body are empty strings, in contrast to
 * the null returned by the synchronous HTML methods.
 */
using System;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Providers;

using Galmelio.Transact.Inventory.Managers;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    public class ItemTemplateProvider : ITemplateProvider
    {
        public string GroupName
        {
            get
            {
                return "Items";
            }
            

        }

        public string Notes
        {
            get
            {
                return "Items Template";
            }
            
        }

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
                return Galmelio.Transact.TemplateProviders.Items;
            }
            
        }

        public string TemplateProviderName
        {
            get
            {
                return "Items Template";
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

        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.Items;

        /// <summary>
        /// This returns null, not an empty string, so a caller on this synchronous path must handle
        /// null HTML.
        /// </summary>
        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            return null;
        }
        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            return null;
        } 

        /// <summary>
        /// IsExcise is not read. Example: Id 42 and TemplateId 7 reach GetItemsHtmlAsync as
        /// (srequest, 42, 7), and PrintHTML is read from the response without a Status check.
        /// </summary>
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IItemManager manager = DependencyConfig.Resolve<IItemManager>();
            var ItemsHtml = await manager.GetItemsHtmlAsync(srequest, Id, TemplateId);
            return ItemsHtml.Result.PrintHTML;
        }
        /// <summary>
        /// This makes the same call as GetHtmlAsync with the same result; the string is HTML, not
        /// PDF content.
        /// </summary>
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IItemManager manager = DependencyConfig.Resolve<IItemManager>();
            var TemplateHtml = await manager.GetItemsHtmlAsync(srequest, Id, TemplateId);
            return TemplateHtml.Result.PrintHTML;
        }
    }
}

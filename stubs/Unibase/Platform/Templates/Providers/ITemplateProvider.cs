using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Templates.Providers
{
    /// <summary>Stand-in (Unibase platform): gives the printable HTML of a document for a template;
    /// the host finds it by SystemName.</summary>
    public interface ITemplateProvider
    {
        string GroupName { get; }
        string Notes { get; }
        Package ProviderClass { get; }
        string ViewName { get; }
        string RefColumn { get; }
        UniqueKey SystemName { get; }
        string TemplateProviderName { get; }
        Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id);
        Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id);
    }
}

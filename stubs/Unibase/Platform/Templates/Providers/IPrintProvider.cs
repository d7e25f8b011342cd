using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Enums;

namespace Unibase.Platform.Templates.Providers
{
    /// <summary>Stand-in (Unibase platform): a print of a record or list: gives the filled HTML for the print request.</summary>
    public interface IPrintProvider
    {
        string ProviderName { get; }
        UniqueKey UniqueKey { get; }
        PrintProviderType ProviderType { get; }
        Task<SelectResponse<Infos.PrintTemplate>> GetHtmlAsync(SelectRequest sRequest, Requests.PrintTemplate obj);
    }
}

/*
 * Declares asynchronous lookups for lines of business (Lob). A Lob can be found by id, by name, by
 * short code or by tag group, and lists can be fetched of all Lobs, of tag-linked Lobs, or of
 * organization Lobs at an address. Each lookup takes a SelectRequest and returns a SelectResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Contacts.Infos;

namespace Galmelio.CRM.Companies.Managers
{
    public interface ILobManager : IManager
    {
        Task<SelectResponse<Lob>> GetLobAsync(SelectRequest srequest, long LobId);

        /// <summary>
        /// This method and the two name lookups below share the same parameters and result type, so
        /// the signatures alone do not tell them apart.
        /// </summary>
        Task<SelectResponse<Lob>> GetLobbyLobNameAsync(SelectRequest srequest, string LobName);

        Task<SelectResponse<Lob>> GetLobbyNameAsync(SelectRequest srequest, string LobName);

        Task<SelectResponse<List<Lob>>> GetLobsAsync(SelectRequest srequest);

        Task<SelectResponse<Lob>> GetLobByShortCodeAsync(SelectRequest srequest, string ShortCode);

        Task<SelectResponse<Lob>> GetLobTagGroupsAsync(SelectRequest srequest, long TagGroupId);

        /// <summary>
        /// Returns OrganizationLob items rather than Lob, which ties the Lobs to an address.
        /// </summary>
        Task<SelectResponse<List<OrganizationLob>>> LobsByAddressIdAsync(SelectRequest srequest, long AddressId);

        Task<SelectResponse<List<Lob>>> GetTagLobsAsync(SelectRequest request);

        Task<SelectResponse<Lob>> GetLobByNameAsync(SelectRequest srequest, string LobName);

    }

}

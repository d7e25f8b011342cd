using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.CRM.Services.Infos;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.CRM.Services.Infos
{
    /// <summary>
    /// A service of the service master: a room type (IsRoomType) or another service, with its mode
    /// and tariff, from which ItemManager makes service items.
    /// </summary>
    public class ServiceMaster : BaseInfo, IInfo
    {
        public long ServiceMasterId { get; set; }
        public long __Id => ServiceMasterId;
        public bool IsRoomType { get; set; }
        public string RoomTypeCode { get; set; }
        public string RoomTypeName { get; set; }
        public long ServiceID { get; set; }
        public long ServiceId1 { get; set; }
        public string ServiceName { get; set; }
        public string ServiceType { get; set; }
        public long ServiceModeId { get; set; }
        public string ServiceModeCode { get; set; }
        public string ServiceModeName { get; set; }
        public decimal Tariff { get; set; }

        public string __TableName => "galmeliocrm_servicemasters";

        public SortList GetDefaultSort() => new SortList { new Sort("servicemasterid") };
    }
}

namespace Galmelio.CRM.Services.Managers
{
    /// <summary>
    /// The service masters.
    /// </summary>
    public interface IServiceManager
    {
        Task<SelectResponse<List<ServiceMaster>>> GetAllServiceMastersAsync(SelectRequest request);
    }

    /// <summary>
    /// Reads galmeliocrm_servicemasters.
    /// </summary>
    public class ServiceManager : BaseManager, IServiceManager
    {
        /// <summary>Every service master the request's filter keeps.</summary>
        public Task<SelectResponse<List<ServiceMaster>>> GetAllServiceMastersAsync(SelectRequest request) => GetListAsync<ServiceMaster>(request);
    }
}

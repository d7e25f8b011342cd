/*
 * A serializable request that carries one GST return integrator's identity, return period, status,
 * stage, date range and page ID to code that accepts a BaseRequest.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Extensions.Transact.Dtos
{
    [Serializable]
    public class GSTRIntegratorRequest : BaseRequest
    {
        public long GSTIntegratorId { get; set; }
        public string IntegratorName { get; set; }
        public string ReturnPeriod { get; set; }
        public string Descripition { get; set; }
        public int GSTStatusId { get; set; }
        public long StageId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public long InstalledPageId { get; set; }
    }
}

/*
 * Serializable request data for one GST integrator record: its id, name, return period,
 * description, status, stage, a from/to date range and the installed page it belongs to. It
 * inherits from BaseRequest, so it can travel wherever a platform request is expected.
 */
using System;

using Unibase.Platform.Data;

using Unibase.Data.Attributes;
using Unibase.Data.Sorting;

using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace Galmelio.Extensions.Transact.Dtos
{
    [Serializable]
    public class GSTRIntegrator : BaseRequest
    {
        public long GSTIntegratorId { get; set; }
        public String IntegratorName { get; set; }
        public String ReturnPeriod { get; set; }
        public String Descripition { get; set; }

        public int GSTStatusId { get; set; }
        public long StageId { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }
        public long InstalledPageId { get; set; }
    }
}

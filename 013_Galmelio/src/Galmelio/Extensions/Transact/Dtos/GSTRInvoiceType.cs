using System;

using Unibase.Platform.Data;

using Unibase.Data.Attributes;
using Unibase.Platform.DTOs;
using Unibase.Data.Sorting;

using Unibase.Platform.Objects;
using Unibase.Data.Sql;
using Unibase.Platform.Utilities;
using Unibase.Data.Utilities;
using Unibase.Data.Expressions;
using Unibase.Platform.DTOs.Projections;

namespace Galmelio.Extensions.Transact.Dtos
{
    [Serializable]
    public class GSTRInvoiceType : BaseRequest
    {
        public int GSTInvoiceTypeId { get; set; }

        public string GSTInvoiceTypeName { get; set; }
        public string ShortCode { get; set; }
    }
}

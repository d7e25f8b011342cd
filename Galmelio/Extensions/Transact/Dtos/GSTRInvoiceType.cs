/*
 * Request DTO that carries one invoice type, given by its numeric id, display name and short code,
 * on top of BaseRequest.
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
    public class GSTRInvoiceType : BaseRequest
    {
        public int GSTInvoiceTypeId { get; set; }

        public string GSTInvoiceTypeName { get; set; }
        public string ShortCode { get; set; }
    }
}

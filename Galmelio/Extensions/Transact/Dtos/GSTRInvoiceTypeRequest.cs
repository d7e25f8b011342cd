/*
 * A serializable BaseRequest that carries one GST invoice type's ID, name and short code.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Extensions.Transact.Dtos
{
    [Serializable]
    public class GSTRInvoiceTypeRequest :BaseRequest
    {
        public int GSTInvoiceTypeId { get; set; }
        public string GSTInvoiceTypeName { get; set; }
        public string ShortCode { get; set; }
    }
}

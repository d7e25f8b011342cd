/*
 * Records whether a user made the TCS declaration, the declaration date and its partition, as a
 * request.
 */
using System;
using Unibase.Data;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Requests
{
    public class TcsDeclaration : BaseRequest
    {
        public long TCSDeclarationId { get; set; }
        public bool Declared { get; set; }
        public long UserId { get; set; }
        public DateTime DeclarationDate { get; set; }
        public long PartitionId { get; set; }
    }
}

/*
 * Request object for a user's declaration, holding a PciDeclared flag, the month as free text, the
 * declaration date and a partition id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Contacts.Requests
{
    public class SelfDeclaration : BaseRequest
    {
        public long SelfDeclarationId { get; set; }
        public bool PciDeclared { get; set; }
        public long UserId { get; set; }
        public string MonthOfDeclaration { get; set; }
        public DateTime DeclarationDate { get; set; }
        public long PartitionId { get; set; }
    }
}

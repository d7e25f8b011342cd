/*
 * Stores whether a user has made a TCS declaration, together with its date and partition, with
 * rows ordered by declaration id.
 */
using System;
using Unibase.Data;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Infos
{
    public class TcsDeclaration: BaseInfo, IInfo
    {
        public enum Property
        {
            TCSDeclarationId,
            Declared,
            UserId,
            DeclarationDate,
            PartitionId,
        }
        public long TCSDeclarationId { get; set; }
        public bool Declared { get; set; }
        public long UserId { set; get; }
        public DateTime DeclarationDate { set; get; }
        public long PartitionId { get; set; }
        public string __TableName => "galmeliotransact_tcsdeclaration";

        public SortList GetDefaultSort()
        {
            // Gives the sort key in lower case, unlike the PascalCase property name
            // TCSDeclarationId.
            return new SortList { new Sort("tcsdeclarationid", Unibase.Data.Enums.SortOrder.Asc) };
        }
    }
}

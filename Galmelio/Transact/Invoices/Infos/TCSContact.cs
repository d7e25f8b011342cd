/*
 * Holds the TCS settings for one contact, mapped to GalmelioTransact_TCSContacts and sorted
 * ascending by TCSContactId. Stored identity and declaration fields sit beside rate, tax code and
 * applicability flags.
 */
using System;
using Unibase.Data;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Infos
{
    /// <summary>
    /// Tax-collected-at-source settings for one contact, with its declaration date and partition.
    /// </summary>
    public class TCSContact : BaseInfo, IInfo
    {
        public enum Property
        {
            TCSContactId,
            ContactId,
            DeclarationDate,
            YearOfDeclaration,
            IsSystemGenerated,
            PartitionId,

        }
        public long TCSContactId { get; set; }
        public long ContactId { get; set; }
        public bool IsSystemGenerated { get; set; }
        /// <summary>
        /// Non-nullable, so an unset declaration date reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DeclarationDate { get; set; }
        public long PartitionId { get; set; }
        /// <summary>
        /// Enable and the members after it are not in the Property enum.
        /// </summary>
        public bool Enable { get; set; }
        public bool AppliedonSales { set; get; }
        public bool AppliedonPurchase { set; get; }
        public decimal TurnOver { get; set; }
        public bool PanAvailable { get; set; }

        /// <summary>
        /// A decimal, so an unset rate reads as 0.
        /// </summary>
        public decimal TaxRate { set; get; }

        public long TCSTaxCodeId { set; get; }

        public long TCSTaxCodeAccountId { set; get; }
        /// <summary>
        /// Kept as its own flag, separate from Enable.
        /// </summary>
        public bool EnableTenantTcs { set; get; }
        /// <summary>
        /// The table name is a fixed expression-bodied value.
        /// </summary>
        public string __TableName => "GalmelioTransact_TCSContacts";

        public SortList GetDefaultSort()
        {
            return new SortList { new Sort("TCSContactId", Unibase.Data.Enums.SortOrder.Asc) };
        }
    }
}

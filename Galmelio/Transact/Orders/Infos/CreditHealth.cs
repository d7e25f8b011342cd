/*
 * Carries eight decimal credit amounts as a data-contract object with no logic, so no amount is
 * derived from another here.
 */
using System.Runtime.Serialization;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Infos
{
    [DataContract]
    public class CreditHealth : BaseInfo
    {
        /// <summary>
        /// Names only four of the eight amounts; OverDue, AdvanceAmount, Credits and AvailLimit
        /// have no entry, so callers cannot name them through this enum.
        /// </summary>
        public enum Property
        {
            OutStandingAmount,
            ClearanceAmount,
            CreditAmount,
            CreditLimit,
        }

        [DataMember]
        public decimal OutStandingAmount { get; set; }

        [DataMember]
        public decimal CreditAmount { get; set; }

        [DataMember]
        public decimal ClearanceAmount { get; set; }

        [DataMember]
        public decimal CreditLimit { get; set; }

        [DataMember]
        public decimal OverDue { get; set; }

        [DataMember]
        public decimal AdvanceAmount { get; set; }

        [DataMember]
        public decimal Credits { get; set; }

        [DataMember]
        public decimal AvailLimit { get; set; }

    }
}

/*
 * Request holding a contact's saved payment details, such as bank, account, expiry, IFSC code and
 * UPI, linked to a contact, bank and ledger. It carries fixed document type values and has no
 * other logic.
 */
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Payments.Requests
{
    public class SavedCard : BaseRequest
    {
        public long SavedcardId { get; set; }
        public string Branch { get; set; }
        public string BankName { get; set; }
        public string AccountName { get; set; }
        public string AccountNo { get; set; }
        /// <summary>
        /// Expiry is a plain string, so no date format is checked here.
        /// </summary>
        public string Expiry { get; set; }
        public long ContactId { get; set; }
        public long BankId { get; set; }
        public long LedgerId { get; set; }
        public int PaymentMethodId { get; set; }
        public string IFSCCode { get; set; }
        public string UPI { get; set; }
        public string PortalIds { get; set; }

        /// <summary>
        /// Getter-only constants: every SavedCard reports type "SavedCard" in group "GalmelioBank",
        /// and IsCustom is always false.
        /// </summary>
        public string DocTypeName
        {
            get
            {
                return "SavedCard";
            }
        }

        public string DocTypeGroupName
        {
            get
            {
                return "GalmelioBank";
            }
        }
        public bool IsCustom
        {
            get
            {
                return false;
            }
        }
    }
}

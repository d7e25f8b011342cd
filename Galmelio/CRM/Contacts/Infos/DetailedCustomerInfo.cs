namespace Galmelio.CRM.Contacts.Infos
{
    /// <summary>
    /// The summary of a new customer that the approval process reads (Alremex_SpocPreActionProvider
    /// writes it as JSON into the form's jsondata): the person's or organisation's name, its contact,
    /// location, address, e-mail, phone and customer number, and the org contact it already has.
    /// </summary>
    public class DetailedCustomerInfo
    {
        public long Id { get; set; }
        public bool IsOrganization { get; set; }
        public string Title { get; set; }
        public string Initial { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public long LocationId { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string PhoneNo { get; set; }
        public string CustomerNo { get; set; }
        public long ContactId { get; set; }
        public long CustomerId { get; set; }
    }

    /// <summary>
    /// Flags the customer providers share across a save: isCreate, that the customer has no org contact
    /// yet (one is to be created).
    /// </summary>
    public static class StaticValues
    {
        public static bool isCreate;
    }
}

/*
 * Lists named address kinds with fixed values 1 to 5; an unset field's default 0 matches none of
 * them.
 */
#pragma warning disable

namespace Galmelio.CRM.Contacts.Enums
{
    public enum AddressName
    {
        Custom = 1 , 
        BillingAddress = 2 , 
        ShippingAddress = 3 ,
        PermanantAddress = 4,
        CorrespondenceAddress = 5
    }
}

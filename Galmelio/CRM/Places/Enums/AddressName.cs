namespace Galmelio.CRM.Places.Enums;

/// <summary>
/// Enumeration for Address Names.
/// </summary>
public enum AddressName
{
    /// <summary>
    /// The custom Custom.
    /// </summary>
    Custom = 1, 
    /// <summary>
    /// The Billing Address.
    /// </summary>
    BillingAddress = 2,
    /// <summary>
    /// The shipping Address.
    /// </summary>
    ShippingAddress = 3, 
    /// <summary>
    /// The permanant Address.
    /// </summary>
    PermanantAddress = 4,
    /// <summary>
    /// The correspondence Address.
    /// </summary>
    CorrespondenceAddress = 5
}

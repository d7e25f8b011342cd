namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>The kinds of claim DCs an order's claim quantities are summed over (the Dctype a caller passes).</summary>
    public enum DCStatusTypes
    {
        ClaimInwardDC = 3,
        ClaimOutwardDC = 4,
        ClaimDCtoMerchant = 12,
        ClaimDCfromCustomer = 13
    }
}

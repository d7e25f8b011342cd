/*
 * Names the Simple and Compound tax kinds, numbered from 1.
 */
namespace Galmelio.Transact.Taxes.Enums
{
    public enum TaxType 
    {       
        Simple = 1,       
        Compound = 2,             
    }
}

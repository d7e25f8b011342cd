/*
 * GST return tax classifications, with fixed ids from 1 to 10.
 */
namespace Galmelio.Integrations.GST.Enums
{
    public enum TaxClassification
    {
    B2B=1,
	B2cLarge=2,
	B2cSmall =3,
	CrDrNotes =4,
	NilRated =5,
	Exports =6,
	TaxLiabilityonAdvance =7,
	SetoffTax =8	,
	CrDrNotesUnregistered =9,
	HSNCode			=10
    }
}

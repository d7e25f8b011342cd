/*
 * Numbered template kinds starting at 1, so 0 matches no member.
 */
namespace Galmelio.Communication.Enums
{
	public enum TemplateType
	{
		Html=1,
		Report=2,
		Print=3,
		SMS=4,
		PDF=5,
		Meeting = 6
	}
}

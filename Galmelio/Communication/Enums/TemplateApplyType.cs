/*
 * Output targets for a template; Both (3) stands for print and PDF.
 */
namespace Galmelio.Communication.Enums
{
	public enum TemplateApplyType
	{
		Print=1,
		Pdf=2,
		Both=3
	}
}

/*
 * Gives the partial PaymentsBusyProvider, an IIntegrationProvider, a public parameterless
 * constructor that does nothing.
 */
using System.Xml.Serialization;
using Unibase.Helpers.LogHelper;
using Unibase.Platform.Integrations.Providers;
namespace Galmelio.Integrations.Busy.Providers
{
	public partial class PaymentsBusyProvider : IIntegrationProvider
	{
		/// <summary>
		/// The body is empty, so creating an instance runs no setup code here.
		/// </summary>
		public PaymentsBusyProvider()
		{

		}
	}
}

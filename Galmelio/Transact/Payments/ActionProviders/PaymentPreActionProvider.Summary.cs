using Galmelio.CRM.Contacts.Infos;
using Galmelio.Transact.Accounting.Infos;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Runtime.CompilerServices;
using Unibase.Core.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Payments.ActionProviders;

/// <summary>
/// Action to run before posting payment.
/// </summary>
public partial class PaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
{
}

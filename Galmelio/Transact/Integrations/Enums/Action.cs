/*
 * Action codes Create through Cancel, numbered 1 to 4, with no member at zero.
 */
using System;
namespace Galmelio.Transact.Integrations.Enums
{
    public enum Action
    {
        Create = 1,
        Alter = 2,
        Delete = 3,
        Cancel = 4
    }
}

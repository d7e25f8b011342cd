using System;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): marks a class as a form action provider.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FormActionProviderAttribute : Attribute
    {
    }
}

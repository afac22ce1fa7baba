using System;

namespace Zennetia.Navigation.Annotations
{
    /// <summary>
    /// Marks a member that is never null (code-analysis annotation; it has no effect at run time).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field
                    | AttributeTargets.Delegate)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}

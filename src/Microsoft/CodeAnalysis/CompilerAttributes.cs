/*
 * Declares two internal attribute classes: an empty marker attribute, and a module-only,
 * single-use attribute that keeps its constructor's integer in Version.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    [System.AttributeUsageAttribute(
        System.AttributeTargets.Module,
        AllowMultiple = false,
        Inherited = false
    )]
    internal sealed class RefSafetyRulesAttribute : System.Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version) => Version = version;
    }
}

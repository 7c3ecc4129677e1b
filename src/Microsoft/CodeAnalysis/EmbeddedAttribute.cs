namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates code is embedded in the current compilation.
    /// </summary>
    // Should only be used by compilers, not user code.
    // https://github.com/dotnet/roslyn/blob/main/docs/features/embedded-types.md#compiler-technical-details
    internal sealed partial class EmbeddedAttribute : System.Attribute
    {

    }
}

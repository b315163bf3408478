/*
 * Empty marker type used as the IStringLocalizer type argument for shared resources.
 */
namespace Lanrafen.Launcher.Resources
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class SharedResource
    {
    }
}

// Stand-in for the protector's runtime start hooks, which are not source of this project: the
// code calls them before it runs, and here there is nothing to start.
namespace ResourceLoading
{
    internal static class ResourceBootstrap
    {
        internal static void EnsureStarted()
        {
        }
    }
}

namespace Startup
{
    internal static class ProgramStarter
    {
        internal static void DoNothing()
        {
        }
    }
}

namespace Reporting
{
    internal sealed partial class IniFormat
    {
        /// <summary>
        /// The start hook seen from inside the class.
        /// </summary>
        internal static void InitializeInstance(object instance)
        {
            ResourceLoading.ResourceBootstrap.EnsureStarted();
        }

        internal sealed partial class DocumentSettings
        {
            internal static void InitializeRuntime()
            {
                ResourceLoading.ResourceBootstrap.EnsureStarted();
            }
        }
    }
}

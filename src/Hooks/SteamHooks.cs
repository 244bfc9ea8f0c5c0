/*
 * Binds a single parameterless void export of the native opengfd_reloaded_p5r library, with a
 * matching managed delegate type.
 */
using System.Runtime.InteropServices;

namespace p5rpc.opengfd.ReloadedFFI.Hooks;

internal static unsafe partial class SteamHooks
{

    private const string __DllName = "opengfd_reloaded_p5r";
    internal delegate void init_set_steam_checkDelegate();
    [LibraryImport(__DllName, EntryPoint = "init_set_steam_check")]
    internal static partial void init_set_steam_check();

}

/*
 * Binds two exports of the native opengfd_reloaded_p5r library: one takes an offset and returns a
 * byte pointer, the other takes a callback address as a nuint.
 */
using System.Runtime.InteropServices;

namespace p5rpc.opengfd.ReloadedFFI.Hooks;

internal static unsafe partial class GfdGlobalHooks
{

    private const string __DllName = "opengfd_reloaded_p5r";
    internal delegate byte* set_gfd_global_hookDelegate(nuint ofs);
    [LibraryImport(__DllName, EntryPoint = "set_gfd_global_hook")]
    internal static partial byte* set_gfd_global_hook(nuint ofs);

    [LibraryImport(__DllName, EntryPoint = "__HOOK_SET_GFD_GLOBAL")]
    internal static partial void __HOOK_SET_GFD_GLOBAL(nuint cb);

}

using System;
using System.Runtime.InteropServices;

namespace p5rpc.opengfd.ReloadedFFI;

internal static unsafe partial class Utilities
{

    /// <summary>
    /// Every import in this class binds to this native library by name, so the library must be
    /// loadable under this name before any member here is called.
    /// </summary>
    private const string __DllName = "opengfd_reloaded_p5r";
    /// <summary>
    /// Gets the absolute address to a module.
    /// </summary>
    /// <param name="offset">The offset of the function to apply the signature for.</param>
    [LibraryImport(__DllName, EntryPoint = "get_address")]
    internal static partial nuint get_address(nuint offset);

    /// <summary>
    /// Gets the absolute address to a module.
    /// This version may thunk to DLL in case of libraries that need it.
    /// </summary>
    /// <param name="offset">The offset of the function to apply the signature for.</param>
    [LibraryImport(__DllName, EntryPoint = "get_address_may_thunk")]
    internal static partial nuint get_address_may_thunk(nuint offset);

    /// <summary>
    /// Fetches the indirect address given offset.
    /// </summary>
    /// <param name="offset">The place to fetch the indirect address from.</param>
    [LibraryImport(__DllName, EntryPoint = "get_indirect_address_short")]
    internal static partial nuint get_indirect_address_short(nuint offset);

    /// <summary>
    /// Fetches the indirect address given offset.
    /// Two-byte offset is excluded from the resulting value.
    /// </summary>
    /// <param name="offset">The place to fetch the indirect address from.</param>
    [LibraryImport(__DllName, EntryPoint = "get_indirect_address_short2")]
    internal static partial nuint get_indirect_address_short2(nuint offset);

    /// <summary>
    /// Fetches the indirect address given offset.
    /// </summary>
    /// <param name="offset">The place to fetch the indirect address from.</param>
    [LibraryImport(__DllName, EntryPoint = "get_indirect_address_long")]
    internal static partial nuint get_indirect_address_long(nuint offset);

    /// <summary>
    /// Fetches the indirect address given offset.
    /// Four-byte offset is excluded from the resulting value.
    /// </summary>
    /// <param name="offset">The place to fetch the indirect address from.</param>
    [LibraryImport(__DllName, EntryPoint = "get_indirect_address_long4")]
    internal static partial nuint get_indirect_address_long4(nuint offset);

    /// <summary>
    /// Provides the details of the current file being loaded to the Rust module.
    /// </summary>
    /// <remarks>
    /// This method's name may be a little misleading.
    ///
    /// It does not actually affect the granularity of logging or anything like that,
    /// but instead can help Rust-side hooking libraries improve diagnostics.
    /// </remarks>
    [LibraryImport(__DllName, EntryPoint = "set_current_process")]
    internal static partial void set_current_process();

    /// <summary>
    /// Enables you to set a global logger that'll log to the Reloaded-II console.
    /// This is only meant to be called internally by Reloaded.
    /// </summary>
    [LibraryImport(__DllName, EntryPoint = "set_reloaded_logger")]
    internal static partial nuint set_reloaded_logger(delegate* unmanaged[Stdcall]<nint, nint, int, int, byte, void> cb);

    /// <summary>
    /// Enables you to set a global logger that'll log to the Reloaded-II console.
    /// This is only meant to be called internally by Reloaded.
    /// </summary>
    [LibraryImport(__DllName, EntryPoint = "set_reloaded_logger_newline")]
    internal static partial nuint set_reloaded_logger_newline(delegate* unmanaged[Stdcall]<nint, nint, int, int, byte, void> cb);

    /// <summary>
    /// The color name is passed as a raw native pointer; the native bool result is marshalled as a
    /// single byte, not a four-byte Win32 BOOL.
    /// </summary>
    [LibraryImport(__DllName, EntryPoint = "set_logger_color")]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static partial bool set_logger_color(nint colorName);

    /// <summary>
    /// Returns the hash specific to the entire executable.
    /// </summary>
    [LibraryImport(__DllName, EntryPoint = "get_executable_hash")]
    internal static partial ulong get_executable_hash();

    /// <summary>
    /// Tries to return the virtual address of a vtable for a class
    /// whose vtable resides in read-only memory.
    ///
    /// Only works for C++, class must have been compiled with MSVC or clang++ with MSC ABI
    /// for target x86_64-pc-windows-msvc.
    ///
    /// May return `None` if the class name could not be found.
    /// </summary>
    [LibraryImport(__DllName, EntryPoint = "get_vtable_rtti")]
    internal static partial nuint get_vtable_rtti(nuint name, UInt32 offset);

    /// <summary>
    /// Registers a callback the native side calls to get the mod's directory as a native pointer;
    /// the callback must use the Stdcall convention and stay valid while the native side can call
    /// it.
    /// </summary>
    [LibraryImport(__DllName, EntryPoint = "set_get_directory_for_mod")]
    internal static partial nuint set_get_directory_for_mod(delegate* unmanaged[Stdcall]<nint> cb);

    /// <summary>
    /// Same contract as the mod directory callback, but for the config directory.
    /// </summary>
    [LibraryImport(__DllName, EntryPoint = "set_get_config_directory")]
    internal static partial nuint set_get_config_directory(delegate* unmanaged[Stdcall]<nint> cb);

    /// <summary>
    /// Registers the callback the native side uses to release strings handed over by the directory
    /// callbacks, so each returned pointer should be released through it exactly once.
    /// </summary>
    [LibraryImport(__DllName, EntryPoint = "set_free_csharp_string")]
    internal static partial nuint set_free_csharp_string(delegate* unmanaged[Stdcall]<nint, void> cb);

    /// <summary>
    /// Registers a pattern scan callback taking two pointers and an int and returning an address;
    /// unlike the other setters it returns nothing.
    /// </summary>
    [LibraryImport(__DllName, EntryPoint = "set_find_pattern")]
    internal static partial void set_find_pattern(delegate* unmanaged[Stdcall]<nint, nint, int, nint> cb);
}

/*
 * Declares P/Invoke bindings into the native opengfd_reloaded_p5r library for two input routines:
 * keyboard device creation and pad data reading. Each routine has three exports: an offset setter
 * that returns a byte pointer, a function that registers an unmanaged Stdcall callback, and a
 * direct call into the routine. A managed delegate type with the same signature sits beside each
 * binding.
 */
using System;
using System.Runtime.InteropServices;

namespace p5rpc.opengfd.ReloadedFFI.Hooks;

internal static unsafe partial class InputHooks
{

    private const string __DllName = "opengfd_reloaded_p5r";
    internal delegate byte* setCreateSysKeyboardDeviceDelegate(nuint ofs);
    [LibraryImport(__DllName, EntryPoint = "setCreateSysKeyboardDevice")]
    internal static partial byte* setCreateSysKeyboardDevice(nuint ofs);

    [LibraryImport(__DllName, EntryPoint = "__HOOK_SET_CREATESYSKEYBOARDDEVICE")]
    internal static partial void __HOOK_SET_CREATESYSKEYBOARDDEVICE(delegate* unmanaged[Stdcall]<byte*, void> cb);

    internal unsafe delegate void CreateSysKeyboardDeviceDelegate(byte* p_instance);
    [LibraryImport(__DllName, EntryPoint = "CreateSysKeyboardDevice")]
    internal static partial void CreateSysKeyboardDevice(byte* p_instance);

    internal delegate byte* set_device_pad_get_dataDelegate(nuint ofs);
    [LibraryImport(__DllName, EntryPoint = "set_device_pad_get_data")]
    internal static partial byte* set_device_pad_get_data(nuint ofs);

    [LibraryImport(__DllName, EntryPoint = "__HOOK_SET_GFDDEVICEPADGETDATA")]
    internal static partial void __HOOK_SET_GFDDEVICEPADGETDATA(delegate* unmanaged[Stdcall]<uint, byte*, byte*, bool> cb);

    internal unsafe delegate bool gfdDevicePadGetDataDelegate(UInt32 id, byte* p_result, byte* a3);
    /// <summary>
    /// The native bool result is marshalled as a single byte, so the native side must return a
    /// one-byte boolean rather than a four-byte Win32 BOOL.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    [LibraryImport(__DllName, EntryPoint = "gfdDevicePadGetData")]
    internal static partial bool gfdDevicePadGetData(UInt32 id, byte* p_result, byte* a3);
}

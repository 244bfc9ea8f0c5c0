/*
 * Connects Reloaded-II to a native library. StartEx stores the loader, config and logger in static
 * fields, then hands native code function pointers for logging, mod directories, string freeing
 * and pattern search, all of which read those fields. It then queues three main-module signature
 * scans. Each hit passes the found offset to native code. For the two game functions it also
 * creates an active Reloaded hook and gives native code the wrapper address that still calls the
 * original. A scan that misses is logged in red, and that function stays unhooked.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Reloaded.Hooks.Definitions;
using Reloaded.Memory.Sigscan;
using Reloaded.Memory.SigScan.ReloadedII.Interfaces;
using Reloaded.Mod.Interfaces;
using static p5rpc.opengfd.ReloadedFFI.Hooks.InputHooks;
using static p5rpc.opengfd.ReloadedFFI.Hooks.GfdGlobalHooks;
using static p5rpc.opengfd.ReloadedFFI.Hooks.SteamHooks;
using static p5rpc.opengfd.ReloadedFFI.Utilities;

namespace p5rpc.opengfd;

/// <summary>The mod's entry point, started by Reloaded-II.</summary>
public unsafe class Mod : IMod
{
    /// <summary>
    /// Hex text colour for the native logger, handed over as an ANSI string; if the native side
    /// refuses it, StartEx throws.
    /// </summary>
    public const string LogColor = "#E8C547";
    /// <summary>
    /// Byte signatures in hex where ?? matches any byte, each searched in the game's main module at
    /// startup.
    /// </summary>
    public const string GfdGlobalPattern = "48 8B 05 ?? ?? ?? ?? 48 85 C0";
    public const string CreateSysKeyboardDevicePattern = "40 53 48 83 EC 30 48 8B D9 48 8D 0D";
    public const string GfdDevicePadGetDataPattern = "48 89 5C 24 08 57 48 83 EC 20 8B F9";

    /// <summary>
    /// Static because the UnmanagedCallersOnly callbacks below are static and read them; they are
    /// null until StartEx assigns them.
    /// </summary>
    private static IModLoader _modLoader = null!;
    private static IModConfig _modConfig = null!;
    private static ILogger _logger = null!;
    /// <summary>
    /// Null until the matching scan finds its pattern, and still null if that scan misses.
    /// </summary>
    private IHook<CreateSysKeyboardDeviceDelegate>? _createSysKeyboardDeviceHook;
    private IHook<gfdDevicePadGetDataDelegate>? _gfdDevicePadGetDataHook;

    public void StartEx(IModLoader loader, IModConfig config)
    {
        // Assigned before anything else because the callbacks handed to native code below read
        // these fields.
        _modLoader = loader;
        _modConfig = config;
        _logger = loader.GetLogger();
        var hooks = GetController<IReloadedHooks>();
        var startupScanner = GetController<IStartupScanner>();

        set_current_process();
        set_reloaded_logger(&Log);
        set_reloaded_logger_newline(&LogLine);
        // The ANSI copy is freed as soon as set_logger_color returns, so the native side may use
        // the pointer only during that call.
        var color = Marshal.StringToHGlobalAnsi(LogColor);
        var colorSet = set_logger_color(color);
        Marshal.FreeHGlobal(color);
        if (!colorSet) throw new InvalidOperationException($"Log colour {LogColor} refused");
        set_get_directory_for_mod(&GetDirectoryForMod);
        set_get_config_directory(&GetConfigDirectory);
        set_free_csharp_string(&FreeCSharpString);
        set_find_pattern(&FindPattern);
        init_set_steam_check();

        // Queues the scan on the startup scanner; the found offset is passed on unchanged as
        // nuint, and a miss only logs a red line tagged with the mod id.
        void Scan(string name, string pattern, Action<nuint> found) => startupScanner.AddMainModuleScan(pattern, result =>
        {
            if (result.Found) found((nuint)result.Offset);
            else _logger.WriteLine($"[{config.ModId}] Could not find {name}", Color.Red);
        });

        Scan("gfdGlobal", GfdGlobalPattern, offset => __HOOK_SET_GFD_GLOBAL((nuint)set_gfd_global_hook(offset)));
        // Creates the hook at the given address and activates it at once, so game calls go to the
        // handler from then on.
        IHook<T> Hook<T>(T function, byte* address) => hooks.CreateHook(function, (long)address).Activate();
        Scan("CreateSysKeyboardDevice", CreateSysKeyboardDevicePattern, offset =>
        {
            // The hook must exist before the next line, since only it supplies the wrapper address
            // native code uses to reach the original game function.
            _createSysKeyboardDeviceHook = Hook<CreateSysKeyboardDeviceDelegate>(CreateSysKeyboardDevice, setCreateSysKeyboardDevice(offset));
            __HOOK_SET_CREATESYSKEYBOARDDEVICE((delegate* unmanaged[Stdcall]<byte*, void>)_createSysKeyboardDeviceHook.OriginalFunctionWrapperAddress);
        });
        Scan("gfdDevicePadGetData", GfdDevicePadGetDataPattern, offset =>
        {
            // Same pattern as the keyboard hook: the native setter turns the offset into the
            // function address, then native code gets the original's wrapper.
            _gfdDevicePadGetDataHook = Hook<gfdDevicePadGetDataDelegate>(gfdDevicePadGetData, set_device_pad_get_data(offset));
            __HOOK_SET_GFDDEVICEPADGETDATA((delegate* unmanaged[Stdcall]<uint, byte*, byte*, bool>)_gfdDevicePadGetDataHook.OriginalFunctionWrapperAddress);
        });
    }

    /// <summary>
    /// GetController yields a weak reference; a null reference and a collected target both end in
    /// an exception naming the missing type.
    /// </summary>
    private static T GetController<T>() where T : class => _modLoader.GetController<T>()?.TryGetTarget(out var controller) == true
        ? controller : throw new InvalidOperationException($"Missing dependency: {typeof(T).Name}");

    /// <summary>
    /// Decodes exactly length bytes of UTF-8 rather than reading to a terminator; a nonzero prefix
    /// adds the mod id, e.g. "[p5rpc.opengfd] Platform: Steam".
    /// </summary>
    private static string Text(nint text, nint length, byte prefix) =>
        (prefix != 0 ? $"[{_modConfig.ModId}] " : "") + Marshal.PtrToStringUTF8(text, (int)length);

    /// <summary>
    /// The colour arrives as a packed ARGB int; Log leaves the line open while LogLine ends it.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    internal static void Log(nint text, nint length, int color, int level, byte prefix) =>
        _logger.Write(Text(text, length, prefix), Color.FromArgb(color));

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    internal static void LogLine(nint text, nint length, int color, int level, byte prefix) =>
        _logger.WriteLine(Text(text, length, prefix), Color.FromArgb(color));

    /// <summary>
    /// Returns a CoTaskMem UTF-8 copy that the caller owns and must release through
    /// FreeCSharpString.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    internal static nint GetDirectoryForMod() => Marshal.StringToCoTaskMemUTF8(_modLoader.GetDirectoryForModId(_modConfig.ModId));

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    internal static nint GetConfigDirectory() => Marshal.StringToCoTaskMemUTF8(_modLoader.GetModConfigDirectory(_modConfig.ModId));

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    internal static void FreeCSharpString(nint text) => Marshal.FreeCoTaskMem(text);

    /// <summary>
    /// The pattern is a null-terminated UTF-8 signature searched in length bytes from start. The
    /// result is an absolute address, or 0 when the pattern is absent. For example, bytes 90 48 8B
    /// 05 11 C3 matched against "48 8B ?? 11" hit at offset 1, giving start + 1.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    internal static nint FindPattern(nint pattern, nint start, int length)
    {
        var result = new Scanner((byte*)start, length).FindPattern(Marshal.PtrToStringUTF8(pattern)!);
        return result.Found ? start + result.Offset : 0;
    }
}

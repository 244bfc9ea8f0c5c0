// Stand-in for Reloaded-II and the game: Host answers as the loader, its logger, the mod's config, the hooks service
// and the startup scanner over a block of memory that plays the game's main module; the game calls by address.
using System.Drawing;
using System.Runtime.InteropServices;
using p5rpc.opengfd;
using Reloaded.Hooks.Definitions;
using Reloaded.Memory.Sigscan;
using Reloaded.Memory.SigScan.ReloadedII.Interfaces;
using Reloaded.Mod.Interfaces;

unsafe
{
    // Start lays out the module, registers the game functions and only then starts the mod, so the
    // mod's scans and hooks see a complete module.
    var host = new Host().Start();
    var data = stackalloc byte[64];
    host.CreateSysKeyboardDevice(data);
    // Without a hook, GameGetPadData answers true for pad 0 and false for pad 1.
    Console.WriteLine($"pad 0 read: {host.GetPadData(0, data)}, pad 1 read: {host.GetPadData(1, data)}");
}

public unsafe partial class Host(bool withPadCode = true) : IModLoader, ILogger, IModConfig, IReloadedHooks, IStartupScanner
{
    /// <summary>
    /// Offsets inside the module block; patterns are copied in 64-byte spans, so the regions at
    /// 0x100, 0x200 and 0x300 cannot overlap.
    /// </summary>
    public const int Size = 0x1000, GfdGlobalCode = 0x100, KeyboardCode = 0x200, PadCode = 0x300, GfdGlobalPlace = 0x800;
    public readonly byte* Module = (byte*)NativeMemory.AllocZeroed(Size);
    public readonly List<(string Text, Color Color)> Lines = [];
    // What each game function's address calls: the game's own function until a hook is activated.
    private readonly Dictionary<long, nint> _functions = [];

    public string ModId => "p5rpc.opengfd";

    [LibraryImport("opengfd_reloaded_p5r")]
    private static partial void set_main_module(byte* module, nuint size);

    public Host Start()
    {
        // The next line writes the 4 bytes at +3 as a displacement counted from the end of a
        // 7-byte instruction: 0x800 - 0x107 = 0x6F9, so the reference resolves to GfdGlobalPlace.
        Place(GfdGlobalCode, Mod.GfdGlobalPattern);
        *(int*)(Module + GfdGlobalCode + 3) = GfdGlobalPlace - (GfdGlobalCode + 7);
        Place(KeyboardCode, Mod.CreateSysKeyboardDevicePattern);
        if (withPadCode) Place(PadCode, Mod.GfdDevicePadGetDataPattern);
        // Keys are absolute addresses, the same values the mod passes to CreateHook.
        _functions[(long)(Module + KeyboardCode)] = (nint)(delegate* unmanaged<byte*, void>)&GameCreateSysKeyboardDevice;
        _functions[(long)(Module + PadCode)] = (nint)(delegate* unmanaged<uint, byte*, byte*, byte>)&GameGetPadData;
        // The native library learns the module bounds before the mod starts.
        set_main_module(Module, Size);
        new Mod().StartEx(this, this);
        return this;
    }

    /// <summary>
    /// Spaces are dropped and "??" wildcards become zero bytes; a pattern longer than 64 bytes
    /// makes CopyTo throw.
    /// </summary>
    private void Place(int offset, string pattern) =>
        Convert.FromHexString(pattern.Replace(" ", "").Replace("??", "00")).CopyTo(new Span<byte>(Module + offset, 64));

    /// <summary>
    /// The table entry is read on every call, so an activated hook replaces the game function.
    /// </summary>
    public void CreateSysKeyboardDevice(byte* instance) =>
        ((delegate* unmanaged<byte*, void>)_functions[(long)(Module + KeyboardCode)])(instance);

    public bool GetPadData(uint id, byte* result) =>
        ((delegate* unmanaged<uint, byte*, byte*, byte>)_functions[(long)(Module + PadCode)])(id, result, null) != 0;

    [UnmanagedCallersOnly]
    private static void GameCreateSysKeyboardDevice(byte* instance) => instance[0] = 1;

    [UnmanagedCallersOnly]
    private static byte GameGetPadData(uint id, byte* result, byte* a3)
    {
        if (id != 0) return 0; // only pad 0 is connected
        *(uint*)result = 0x1001;
        return 1;
    }

    public ILogger GetLogger() => this;
    /// <summary>
    /// The cast throws if Host does not implement T.
    /// </summary>
    public WeakReference<T> GetController<T>() where T : class => new((T)(object)this);
    public string GetDirectoryForModId(string modId) => $"/reloaded/Mods/{modId}";
    public string GetModConfigDirectory(string modId) => $"/reloaded/User/Mods/{modId}";

    public void Write(string text, Color color)
    {
        Lines.Add((text, color));
        Console.Write(text);
    }

    public void WriteLine(string text, Color color) => Write(text + "\n", color);

    public IHook<T> CreateHook<T>(T function, long functionAddress) => new Hook<T>(_functions, function, functionAddress);

    /// <summary>
    /// The scan runs at once over the current bytes, so the action completes before this method
    /// returns.
    /// </summary>
    public void AddMainModuleScan(string pattern, Action<PatternScanResult> action) => action(new Scanner(Module, Size).FindPattern(pattern));

    private class Hook<T>(Dictionary<long, nint> functions, T function, long address) : IHook<T>
    {
        /// <summary>
        /// Read at creation, so a hook made after another's activation gets that hook as its
        /// original.
        /// </summary>
        public nint OriginalFunctionWrapperAddress { get; } = functions[address];

        public IHook<T> Activate()
        {
            GCHandle.Alloc(function); // kept alive: the game may call the hook at any time
            // The cast throws unless T is a delegate type.
            functions[address] = Marshal.GetFunctionPointerForDelegate((Delegate)(object)function!);
            return this;
        }
    }
}

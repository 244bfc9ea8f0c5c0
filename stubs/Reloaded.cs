// Stand-in for Reloaded-II's packages (Reloaded.Mod.Interfaces, Reloaded.Hooks.Definitions, Reloaded.Memory.Sigscan,
// Reloaded.Memory.SigScan.ReloadedII.Interfaces), which no registry here serves: only the members that the mod and
// the host stand-in (example/) call.
using System.Drawing;
using Reloaded.Memory.Sigscan;

namespace Reloaded.Mod.Interfaces
{
    public interface IMod
    {
        void StartEx(IModLoader loader, IModConfig config);
    }

    public interface IModLoader
    {
        ILogger GetLogger();
        WeakReference<T> GetController<T>() where T : class;
        string GetDirectoryForModId(string modId);
        string GetModConfigDirectory(string modId);
    }

    public interface IModConfig
    {
        string ModId { get; }
    }

    public interface ILogger
    {
        void Write(string text, Color color);
        void WriteLine(string text, Color color);
    }
}

namespace Reloaded.Hooks.Definitions
{
    public interface IReloadedHooks
    {
        IHook<T> CreateHook<T>(T function, long functionAddress);
    }

    public interface IHook<T>
    {
        nint OriginalFunctionWrapperAddress { get; }
        IHook<T> Activate();
    }
}

namespace Reloaded.Memory.SigScan.ReloadedII.Interfaces
{
    public interface IStartupScanner
    {
        void AddMainModuleScan(string pattern, Action<PatternScanResult> action);
    }
}

namespace Reloaded.Memory.Sigscan
{
    public readonly record struct PatternScanResult(int Offset)
    {
        public bool Found => Offset != -1;
    }

    // Patterns are hex bytes, ?? standing for any byte.
    public unsafe class Scanner(byte* data, int length)
    {
        public PatternScanResult FindPattern(string pattern)
        {
            var bytes = pattern.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(b => b == "??" ? -1 : Convert.ToInt32(b, 16)).ToArray();
            for (var i = 0; i <= length - bytes.Length; i++)
            {
                var j = 0;
                while (j < bytes.Length && (bytes[j] == -1 || data[i + j] == bytes[j])) j++;
                if (j == bytes.Length) return new(i);
            }
            return new(-1);
        }
    }
}

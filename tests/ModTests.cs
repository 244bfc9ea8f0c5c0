/*
 * Starts the mod in a new Host for each test and checks what reaches the loader. This covers
 * logged lines with their prefix and colour, the directory and pattern callbacks, and the resolved
 * gfdGlobal address. It also checks that the keyboard and pad hooks call through to the game and
 * log, or stay off when the pad signature is missing.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using p5rpc.opengfd;
using Xunit;

// One class: the native library's state lasts for the whole test process.
public unsafe class ModTests
{
    /// <summary>
    /// Single also asserts there is exactly one matching line; none or several throw.
    /// </summary>
    private static (string Text, Color Color) Line(Host host, string text) => host.Lines.Single(line => line.Text.Contains(text));

    /// <summary>
    /// Copies the returned string, then frees it with Mod.FreeCSharpString, as any native caller
    /// must.
    /// </summary>
    private static string Take(delegate* unmanaged[Stdcall]<nint> getDirectory)
    {
        var text = getDirectory();
        var directory = Marshal.PtrToStringUTF8(text)!;
        ((delegate* unmanaged[Stdcall]<nint, void>)&Mod.FreeCSharpString)(text);
        return directory;
    }

    [Fact]
    public void StartSetsUpSteamAndLogsThroughTheLoader()
    {
        var line = Line(new Host().Start(), "Platform: Steam");
        Assert.StartsWith("[p5rpc.opengfd] ", line.Text);
        // Compares ARGB values, since Color equality would also compare names.
        Assert.Equal(ColorTranslator.FromHtml(Mod.LogColor).ToArgb(), line.Color.ToArgb());
    }

    [Fact]
    public void ModLoaderApiAnswersForTheLoader()
    {
        var host = new Host().Start();
        Assert.Equal(host.GetDirectoryForModId(host.ModId), Take(&Mod.GetDirectoryForMod));
        Assert.Equal(host.GetModConfigDirectory(host.ModId), Take(&Mod.GetConfigDirectory));
        delegate* unmanaged[Stdcall]<nint, nint, int, nint> findPattern = &Mod.FindPattern;
        byte[] memory = [0x90, 0x48, 0x8B, 0x05, 0x11, 0xC3];
        fixed (byte* start = memory)
        fixed (byte* found = "48 8B ?? 11\0"u8)
        fixed (byte* missing = "48 8B ?? 12\0"u8)
        {
            // The pattern matches 48 8B 05 11 at offset 1, so the result is start + 1; the 12
            // variant matches nowhere and yields 0.
            Assert.Equal((nint)start + 1, findPattern((nint)found, (nint)start, memory.Length));
            Assert.Equal(0, findPattern((nint)missing, (nint)start, memory.Length));
        }
    }

    [Fact]
    public void GfdGlobalIsResolvedFromTheGameCode()
    {
        var host = new Host().Start();
        // Line is the assertion here: it throws unless exactly one line reports the module base
        // plus GfdGlobalPlace.
        Line(host, $"gfdGlobal at 0x{(nint)(host.Module + Host.GfdGlobalPlace):x}");
    }

    [Fact]
    public void KeyboardDeviceHookReachesTheGameAndLogsTheInstance()
    {
        var host = new Host().Start();
        var instance = stackalloc byte[64];
        host.CreateSysKeyboardDevice(instance);
        // The byte written shows the original game function still ran through the wrapper address.
        Assert.Equal(1, instance[0]);
        Line(host, $"Keyboard device created: 0x{(nint)instance:x}");
    }

    [Fact]
    public void PadDataHookLogsWhatAConnectedPadRead()
    {
        var host = new Host().Start();
        var result = stackalloc byte[64];
        Assert.True(host.GetPadData(0, result));
        Line(host, "Pad 0 read: buttons 00001001");
        // Pad 1 reads false and leaves no log line, so only a successful read is logged.
        Assert.False(host.GetPadData(1, result));
        Assert.DoesNotContain(host.Lines, line => line.Text.Contains("Pad 1"));
    }

    [Fact]
    public void PadPatternNotFoundIsReportedAndNothingIsHooked()
    {
        // Without the pad signature the scan misses; the game call still succeeds but logs
        // nothing, since no hook was made.
        var host = new Host(withPadCode: false).Start();
        Assert.Equal(Color.Red, Line(host, "Could not find gfdDevicePadGetData").Color);
        var result = stackalloc byte[64];
        Assert.True(host.GetPadData(0, result));
        Assert.DoesNotContain(host.Lines, line => line.Text.Contains("Pad 0"));
    }
}

/*
 * Checks profile loading and registration through the same host. It covers the exported enums and
 * member count, profiles read from files, from a byte array at an offset and from the built-in
 * creators, the message each failure gives, the display profile read from the X root window, and
 * reference counting on Dispose. The X test and the Dispose test reach past the plug-in: the first
 * through libX11 calls, the second by reading the native bitmap struct directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Xunit;

namespace ColorManagement.Tests;

public class ProfileTests : PluginTest
{
    [Fact]
    public void Register_ExportsEnumsTypeAndEveryMember()
    {
        // The Depths values are expected in export order 16, 32, 8, not sorted.
        Assert.Equal(new long[] { 16, 32, 8 }, Host.Enums["Valsatia.ColorManagement.Depths"].Select(v => v.Value));
        var spaces = Host.Enums["Valsatia.ColorManagement.ColorSpaceTypes"].ToDictionary(v => v.Name, v => v.Value);
        Assert.Equal(12, spaces.Count);
        Assert.Equal((4L, 6L, 3L, 10L), (spaces["RGB"], spaces["CMYK"], spaces["Gray"], spaces["Lab"]));
        Assert.Contains(Type, Host.Types.Keys);
        // Counts distinct signature keys for the profile type. Overloads count separately, and a
        // repeated signature would overwrite its dictionary entry and lower the count.
        Assert.Equal(26, Host.Members.Keys.Count(k => k.TypeName == Type));
        Assert.Equal("Parameter may not be empty", Error("FromFile(String)", ""));
    }

    /// <summary>
    /// The colour-space numbers match the ColorSpaceTypes export checked above: 4 is RGB, 6 is CMYK
    /// and 10 is Lab.
    /// </summary>
    [Theory]
    [InlineData("srgb.icc", 4, 3)]
    [InlineData("ps_cmyk.icc", 6, 4)]
    [InlineData("lab.icc", 10, 3)]
    public void FromFile_ReadsColorSpaceAndChannels(string file, long space, long channels)
    {
        var profile = Load(file);
        Assert.Equal(space, Call("ColorSpaceType", profile));
        Assert.Equal(channels, Call("ChannelCount", profile));
    }

    /// <summary>
    /// Tags the profile lacks are expected to read as empty strings, not as errors.
    /// </summary>
    [Fact]
    public void Information_IsReadAndEmptyWhereMissing()
    {
        var profile = Load("ps_cmyk.icc");
        Assert.Equal("Artifex PS CMYK Profile", Call("Description", profile));
        Assert.Equal("Copyright Artifex Software 2010", Call("Copyright", profile));
        Assert.Equal("", Call("Manufacturer", profile));
        Assert.Equal("", Call("Model", profile));
    }

    [Fact]
    public void FromFile_FailuresHaveTheirOwnMessages()
    {
        Assert.Equal("File does not exist", Error("FromFile(String)", Icc + "missing.icc"));
        // The test assembly's own file is an existing file that is not a profile, which separates
        // the parse error from the missing-file error.
        Assert.Equal("The data is not a readable ICC profile", Error("FromFile(String)", typeof(PluginTest).Assembly.Location));
    }

    /// <summary>
    /// The profile sits at offset 12 with 20 spare bytes, 12 before and 8 after. From offset 12, a
    /// length of icc.Length + 9 needs one byte more than the icc.Length + 20 available, so it is
    /// the smallest overrun. Reading from offset 0 starts on zero padding, which does not parse.
    /// </summary>
    [Fact]
    public void FromBytes_LoadsProfileAtOffsetAndChecksRange()
    {
        byte[] icc = File.ReadAllBytes(Icc + "ps_cmyk.icc");
        byte[] data = new byte[icc.Length + 20];
        icc.CopyTo(data, 12);
        Assert.Equal("Artifex PS CMYK Profile", Call("Description", Call("FromBytes(MemoryBlock,Integer,Integer)", data, 12, icc.Length)));
        Assert.Equal("Start offset is outside the data", Error("FromBytes(MemoryBlock,Integer,Integer)", data, data.Length + 1, 0));
        Assert.Equal("Length exceeds the available data", Error("FromBytes(MemoryBlock,Integer,Integer)", data, 12, icc.Length + 9));
        Assert.Equal("The data is not a readable ICC profile", Error("FromBytes(MemoryBlock,Integer,Integer)", data, 0, icc.Length));
    }

    [Theory]
    [InlineData("Create_sRGB_Profile", 4, 3)]
    [InlineData("CreateD50_Gray_Lab_Trc_Profile", 3, 1)]
    [InlineData("CreateD65_Gray_sRGB_Trc_Profile", 3, 1)]
    [InlineData("CreateD65_Gray_Linear_Profile", 3, 1)]
    [InlineData("CreateRGB_Adobe_Profile", 4, 3)]
    public void Creators_GiveTheirColorSpace(string signature, long space, long channels)
    {
        var profile = Call(signature);
        Assert.Equal(space, Call("ColorSpaceType", profile));
        Assert.Equal(channels, Call("ChannelCount", profile));
    }

    /// <summary>
    /// These X calls set and clear the root window property that SystemColorProfile is expected to
    /// read.
    /// </summary>
    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(IntPtr name);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XDefaultRootWindow(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);

    [DllImport("libX11.so.6")]
    private static extern int XChangeProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr type, int format, int mode, byte[] data, int count);

    [DllImport("libX11.so.6")]
    private static extern int XDeleteProperty(IntPtr display, IntPtr window, IntPtr property);

    [DllImport("libX11.so.6")]
    private static extern int XSync(IntPtr display, bool discard);

    [DllImport("libX11.so.6")]
    private static extern int XCloseDisplay(IntPtr display);

    /// <summary>
    /// Needs a running X display; without one, the test fails at the NotEqual check.
    /// </summary>
    [Fact]
    public void SystemColorProfile_ReadsTheDisplayProfile()
    {
        // The connection stays open throughout: the X server resets when its last client leaves.
        IntPtr display = XOpenDisplay(IntPtr.Zero);
        Assert.NotEqual(IntPtr.Zero, display);
        IntPtr root = XDefaultRootWindow(display), property = XInternAtom(display, "_ICC_PROFILE", false);
        try
        {
            // Clearing the property first lets the test check the missing-profile message. XSync
            // makes each change reach the server before the plug-in reads it.
            XDeleteProperty(display, root, property);
            XSync(display, false);
            Assert.Equal("Failed getting system ICCColorProfile", Error("SystemColorProfile"));
            byte[] icc = File.ReadAllBytes(Icc + "ps_cmyk.icc");
            XChangeProperty(display, root, property, 6 /* XA_CARDINAL */, 8, 0 /* PropModeReplace */, icc, icc.Length);
            XSync(display, false);
            Assert.Equal("Artifex PS CMYK Profile", Call("Description", Call("SystemColorProfile")));
        }
        finally
        {
            // Runs even after a failed assertion, so the root window is left without the test's
            // profile.
            XDeleteProperty(display, root, property);
            XCloseDisplay(display);
        }
        // The folder path is checked after the X connection closes, since it does not depend on
        // the display.
        Assert.Equal("/usr/share/color/icc", Call("SystemColorProfilesFolder"));
    }

    /// <summary>
    /// A second Dispose, or a later finalizer release, would drop the profile's native count below
    /// the bitmap's single reference.
    /// </summary>
    [Fact]
    public void Dispose_ReleasesTheProfileOnce()
    {
        using var bitmap = Bitmap(3, false, 0, 0, 0);
        ApplyAndDisposeTwice(bitmap);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        // The bitmap's reference is all that is left: RawBitmapData.profile is at offset 56.
        Assert.Equal(1, Marshal.ReadInt64(Marshal.ReadIntPtr(bitmap.DataPtr, 56)));
        // The profile is still usable through the bitmap's reference; 4 is RGB.
        Assert.Equal(4L, Call("ColorSpaceType", Call("FromRawBitmap(Valsatia.RawBitmap)", bitmap)));
    }

    /// <summary>
    /// Kept out of line so the profile object is unreachable when GC.Collect runs, and any
    /// finalizer it has runs before the count is read.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyAndDisposeTwice(object bitmap)
    {
        var profile = Call("Create_sRGB_Profile");
        Call("ApplyColorProfile(Valsatia.RawBitmap)", profile, bitmap);
        Call("Dispose", profile);
        Call("Dispose", profile);
    }
}

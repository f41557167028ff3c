/*
 * Checks the plug-in's colour and bitmap conversions by calling its script signatures through the
 * PluginTest helpers and comparing the results with reference values, mostly within one step on
 * the 0-255 scale. Single colours go through the RGB and CMYK converters with loaded or null
 * profiles. Bitmaps are tagged with ApplyColorProfile, converted into new bitmaps or in place, and
 * read back through FromRawBitmap and Description to see which profile they carry. The async
 * checks can compare results right away because the host waits for an async member's completion
 * before returning.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Objo.Runtime.Abstractions;
using Valsatia;
using Valsatia.RawBitmap;
using Xunit;

namespace ColorManagement.Tests;

public class ConversionTests : PluginTest
{
    /// <summary>
    /// These strings must match the registered keys character for character, since the host looks a
    /// member up by type name and signature; a mismatch throws a KeyNotFoundException rather than a
    /// plug-in message.
    /// </summary>
    private const string ToCmyk = "RGBColorToCMYKColor(Colour,Valsatia.ColorManagement.ICCColorProfile,Valsatia.ColorManagement.ICCColorProfile)";
    private const string ToRgb = "CMYKColorToRGBColor(Valsatia.CMYKColour,Valsatia.ColorManagement.ICCColorProfile,Valsatia.ColorManagement.ICCColorProfile)";
    private const string Convert = "ConvertToColorProfile(Valsatia.RawBitmap)";
    private const string ConvertTo = "ConvertToColorProfile(Valsatia.RawBitmap,Valsatia.ColorManagement.Depths)";
    private const string InPlace = "ConvertToColorProfileInPlace(Valsatia.RawBitmap)";
    private const string Apply = "ApplyColorProfile(Valsatia.RawBitmap)";
    private const string FromBitmap = "FromRawBitmap(Valsatia.RawBitmap)";

    /// <summary>
    /// Gives CMYK in C, M, Y, K order so that Near can compare it with a plain expected array.
    /// </summary>
    private static double[] Values(CMYKColour c) => new double[] { c.Cyan, c.Magenta, c.Yellow, c.Black };
    /// <summary>
    /// Alpha moves from first to last, so expected arrays read R, G, B, A.
    /// </summary>
    private static double[] Values(ObjoColour c) => new double[] { c.Red, c.Green, c.Blue, c.Alpha };

    /// <summary>A bitmap's channels on the 0-255 scale, whatever its depth.</summary>
    private static double[] Values(RawBitmap bitmap) => bitmap.BitsPerChannel switch
    {
        8 => bitmap.Pixels.ToArray().Select(v => (double)v).ToArray(),
        16 => MemoryMarshal.Cast<byte, ushort>(bitmap.Pixels).ToArray().Select(v => v / 257.0).ToArray(),
        _ => MemoryMarshal.Cast<byte, float>(bitmap.Pixels).ToArray().Select(v => v * 255.0).ToArray(),
    };

    /// <summary>
    /// The expected CMYK is the reference percentages scaled to 255: 28.3818% of 255 is 72.37,
    /// 97.3144% is 248.15 and 97.8454% is 249.51. The reverse call starts from those values rounded
    /// to 72 248 250, so its result lands near the original red, not on it.
    /// </summary>
    [Fact]
    public void Colour_ConvertsThroughIccProfilesLikeTransicc()
    {
        var srgb = Load("srgb.icc");
        var cmyk = Load("ps_cmyk.icc");
        // transicc -i srgb.icc -o ps_cmyk.icc -t 0: 255 0 0 -> 28.3818 97.3144 97.8454 0 (percent).
        Near(new[] { 72.37, 248.15, 249.51, 0 }, Values((CMYKColour)Call(ToCmyk, new ObjoColour(255, 255, 0, 0), srgb, cmyk)!), 1);
        // transicc -i ps_cmyk.icc -o srgb.icc -t 0: 72 248 250 0 (of 255) -> 254.1556 46.0856 37.8405.
        Near(new[] { 254.16, 46.09, 37.84, 255 }, Values((ObjoColour)Call(ToRgb, new CMYKColour(72, 248, 250, 0), cmyk, srgb)!), 1);
    }

    /// <summary>
    /// The expected device values fit K = 255 minus the largest channel, here 255 - 153 = 102, with
    /// each ink at (255 - channel - K) * 255 / (255 - K): cyan (255 - 51 - 102) * 255 / 153 = 170,
    /// magenta 85, yellow 0. A grey becomes black ink alone, so it returns exactly.
    /// </summary>
    [Fact]
    public void Colour_NilProfilesMeanDeviceCmykAndSrgb()
    {
        var colour = new ObjoColour(255, 0x33, 0x66, 0x99);
        var device = (CMYKColour)Call(ToCmyk, colour, null, null)!;
        Assert.Equal(new CMYKColour(170, 85, 0, 102), device);
        Assert.Equal(colour, Call(ToRgb, device, null, null));
        var grey = new ObjoColour(255, 50, 50, 50);
        Assert.Equal(grey, Call(ToRgb, Call(ToCmyk, grey, null, null), null, null));

        // With only the source profile null, the conversion is expected to match one from the
        // built-in sRGB profile.
        var cmyk = Load("ps_cmyk.icc");
        Assert.Equal(Call(ToCmyk, colour, Call("Create_sRGB_Profile"), cmyk), Call(ToCmyk, colour, null, cmyk));
    }

    /// <summary>
    /// An untagged bitmap has no profile to read back, and a one-channel grey profile is refused
    /// for a three-channel bitmap. Applying a matching profile only tags the bitmap and leaves the
    /// pixels at 1 2 3. Profiles are compared by Description, not by reference.
    /// </summary>
    [Fact]
    public void Apply_TagsTheBitmapWithMatchingProfilesOnly()
    {
        using var bitmap = Bitmap(3, false, 1, 2, 3);
        Assert.Equal("The bitmap has no color profile attached", Error(FromBitmap, bitmap));
        Assert.Equal("The color channels of the bitmap and the color profile do not match", Error(Apply, Call("CreateD65_Gray_Linear_Profile"), bitmap));
        Call(Apply, Load("ps_rgb.icc"), bitmap);
        Assert.Equal(Call("Description", Load("ps_rgb.icc")), Call("Description", Call(FromBitmap, bitmap)));
        Assert.Equal(new byte[] { 1, 2, 3 }, bitmap.Pixels.ToArray());
    }

    // transicc -i srgb.icc -o a98.icc -t 0: 255 0 0 -> 218.9474 0 0; 128 128 128 -> 126.9987 126.9852 127.0072.
    private static readonly double[] AdobeExpected = { 218.95, 0, 0, 77, 127.0, 126.99, 127.01, 200 };

    /// <summary>
    /// The untagged source is expected to be read as sRGB. Alpha 77 and 200 pass through unchanged,
    /// and the result carries the destination profile. Values scales 16-bit and float pixels back
    /// to 0-255, so one expected array serves all three depths.
    /// </summary>
    [Theory]
    [InlineData(8)]
    [InlineData(16)]
    [InlineData(32)]
    public void Convert_UntaggedSrgbIntoAdobeAtEachDepth(int depth)
    {
        // Two pixels of R, G, B and alpha; Bitmap derives the width as 8 / (3 + 1) = 2.
        using var bitmap = Bitmap(3, true, 255, 0, 0, 77, 128, 128, 128, 200);
        var adobe = Call("CreateRGB_Adobe_Profile");
        using var result = (RawBitmap)Call(ConvertTo, adobe, bitmap, depth)!;
        Assert.Equal((3, true, depth), (result.Channels, result.HasAlpha, result.BitsPerChannel));
        Near(AdobeExpected, Values(result), 1);
        Assert.Equal(Call("Description", adobe), Call("Description", Call(FromBitmap, result)));
    }

    /// <summary>
    /// Without a depth argument the result keeps the source's 8 bits. A depth of 12 is refused
    /// because the exported Depths values are only 8, 16 and 32.
    /// </summary>
    [Fact]
    public void Convert_KeepsDepthAndRefusesOtherDepths()
    {
        using var bitmap = Bitmap(3, true, 255, 0, 0, 77, 128, 128, 128, 200);
        using var result = (RawBitmap)Call(Convert, Load("a98.icc"), bitmap)!;
        Near(AdobeExpected, Values(result), 1);
        Assert.Equal("Unsupported depth; use 8, 16 or 32 bits per channel", Error(ConvertTo, Load("a98.icc"), bitmap, 12));
    }

    /// <summary>
    /// A linear grey destination exposes the source's curve: the same input of 128 gives 55 or 47,
    /// and the comparer allows a difference of one.
    /// </summary>
    [Theory]
    // 128 through the sRGB curve: ((128/255 + 0.055) / 1.055)^2.4 * 255 = 55.0.
    [InlineData("CreateD65_Gray_sRGB_Trc_Profile", 55)]
    // 128 as L* 50.2: ((50.2 + 16) / 116)^3 * 255 = 47.4.
    [InlineData("CreateD50_Gray_Lab_Trc_Profile", 47)]
    public void Convert_TaggedGrayGoesThroughItsCurve(string sourceProfile, byte expected)
    {
        using var bitmap = Bitmap(1, false, 128);
        Call(Apply, Call(sourceProfile), bitmap);
        using var result = (RawBitmap)Call(Convert, Call("CreateD65_Gray_Linear_Profile"), bitmap)!;
        Assert.Equal(expected, result.Pixels[0], (a, b) => Math.Abs(a - b) <= 1);
        // A one-channel bitmap converts into a four-channel CMYK bitmap.
        using var cmyk = (RawBitmap)Call(Convert, Load("ps_cmyk.icc"), bitmap)!;
        Assert.Equal(4, cmyk.Channels);
    }

    [Fact]
    public void InPlace_ConvertsAndRetagsOnlyWithEqualChannels()
    {
        using var bitmap = Bitmap(3, false, 255, 0, 0);
        // The CMYK profile has four channels, so the call must fail without touching the three
        // bytes.
        Assert.Equal("The color channels of the bitmap and the color profile do not match", Error(InPlace, Load("ps_cmyk.icc"), bitmap));
        Assert.Equal(new byte[] { 255, 0, 0 }, bitmap.Pixels.ToArray());
        Call(InPlace, Load("a98.icc"), bitmap);
        // Only the first three expected values apply, because this bitmap has one pixel and no
        // alpha.
        Near(AdobeExpected[..3], Values(bitmap), 1);
        Assert.Equal(Call("Description", Load("a98.icc")), Call("Description", Call(FromBitmap, bitmap)));
    }

    [Fact]
    public void Async_GivesTheSamePixelsAsSync()
    {
        var adobe = Load("a98.icc");
        using var bitmap = Bitmap(3, false, 255, 0, 0, 10, 200, 30);
        using var sync = (RawBitmap)Call(Convert, adobe, bitmap)!;
        using var async = (RawBitmap)Call("ConvertToColorProfileAsync(Valsatia.RawBitmap)", adobe, bitmap)!;
        Assert.Equal(sync.Pixels.ToArray(), async.Pixels.ToArray());
        using var sync16 = (RawBitmap)Call(ConvertTo, adobe, bitmap, 16)!;
        using var async16 = (RawBitmap)Call("ConvertToColorProfileAsync(Valsatia.RawBitmap,Valsatia.ColorManagement.Depths)", adobe, bitmap, 16)!;
        Assert.Equal(sync16.Pixels.ToArray(), async16.Pixels.ToArray());
        // The in-place pair needs a second identical bitmap because the synchronous call has
        // already rewritten bitmap; the async in-place call is expected to return nothing.
        using var copy = Bitmap(3, false, 255, 0, 0, 10, 200, 30);
        Call(InPlace, adobe, bitmap);
        Assert.Null(Call("ConvertToColorProfileInPlaceAsync(Valsatia.RawBitmap)", adobe, copy));
        Assert.Equal(bitmap.Pixels.ToArray(), copy.Pixels.ToArray());
    }
}

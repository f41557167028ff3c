/*
 * Base class for the test classes: each test instance gets a fresh ObjoHost with the plug-in
 * registered in the constructor. The helpers call the profile type's members by signature, load
 * profiles from a system ICC directory, build 8-bit one-row bitmaps and compare channel values
 * within a tolerance.
 */
using System;
using Objo.Runtime.Abstractions;
using Valsatia.ColorManagement;
using Valsatia.RawBitmap;
using Xunit;

namespace ColorManagement.Tests;

/// <summary>Loads the plug-in into the host stand-in and calls it by script signature.</summary>
public abstract class PluginTest
{
    protected const string Type = "Valsatia.ColorManagement.ICCColorProfile";
    protected const string Icc = "/usr/share/color/icc/ghostscript/";
    protected readonly ObjoHost Host = new();

    protected PluginTest() => ObjoRegistration.Register(Host);

    protected object? Call(string signature, params object?[] arguments) => Host.Invoke(Type, signature, arguments);

    protected object Load(string file) => Call("FromFile(String)", Icc + file)!;

    /// <summary>
    /// Returns the message of any exception type, including a failed member lookup in the host.
    /// </summary>
    protected string Error(string signature, params object?[] arguments)
        => Assert.ThrowsAny<Exception>(() => Call(signature, arguments)).Message;

    protected static RawBitmap Bitmap(int channels, bool hasAlpha, params byte[] pixels)
    {
        // The width is the byte count divided by channels plus alpha; for example, 8 bytes with 3
        // channels and alpha give a width of 2.
        var bitmap = new RawBitmap(pixels.Length / (channels + (hasAlpha ? 1 : 0)), 1, channels, hasAlpha, 8);
        pixels.CopyTo(bitmap.Pixels);
        return bitmap;
    }

    protected static void Near(double[] expected, double[] actual, double tolerance)
    {
        Assert.Equal(expected.Length, actual.Length);
        for (int i = 0; i < expected.Length; i++)
        {
            Assert.True(Math.Abs(expected[i] - actual[i]) <= tolerance, $"channel {i}: expected {expected[i]}, got {actual[i]}");
        }
    }
}

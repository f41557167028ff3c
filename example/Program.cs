// Does the host's part and no more: loads the plug-in into the host stand-in, then calls it through
// its script signatures. Usage: dotnet run --project example -- PROFILE.icc
using System;
using Objo.Runtime.Abstractions;
using Valsatia.ColorManagement;
using Valsatia.RawBitmap;

const string type = "Valsatia.ColorManagement.ICCColorProfile";
var host = new ObjoHost();
ObjoRegistration.Register(host);

try
{
    var profile = host.Invoke(type, "FromFile(String)", args.Length > 0 ? args[0] : "");
    foreach (var property in new[] { "Description", "Manufacturer", "Model", "Copyright", "ColorSpaceType", "ChannelCount" })
    {
        Console.WriteLine($"{property}: {host.Invoke(type, property, profile)}");
    }

    // One saturated red and one mid grey pixel in sRGB, 8 bits per channel.
    using var bitmap = new RawBitmap(2, 1, 3, false, 8);
    new byte[] { 255, 0, 0, 128, 128, 128 }.CopyTo(bitmap.Pixels);
    using var converted = (RawBitmap)host.Invoke(type, "ConvertToColorProfile(Valsatia.RawBitmap)", profile, bitmap)!;
    Console.WriteLine($"sRGB 255 0 0, 128 128 128 converted: {string.Join(" ", converted.Pixels.ToArray())}");
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}

/*
 * Makes the color-profile class callable from the Objo runtime by registering two enums, the
 * class, and its shared, instance, async and property-getter bindings with an IPackageRegistrar.
 * Each binding is a static lambda. It reads arguments from the invocation by position, casts
 * object arguments to their expected types, calls the matching ICCColorProfile member and reports
 * the outcome through a typed result setter. Shared methods read their arguments from position 0.
 * Instance methods and getters hold the receiver at position 0, so their arguments start at 1.
 */
using Valsatia.RawBitmap;

using ColorProfile = Valsatia.ColorManagement.ICCColorProfile;
using Objo.Runtime.Abstractions;

namespace Valsatia.ColorManagement;

/// <summary>
/// Holds no state; everything it does happens inside Register.
/// </summary>
public static class ObjoRegistration
{
    /// <summary>
    /// Each binding is keyed by the type-name string passed as its first argument, which has to
    /// equal the name given to ExportType below.
    /// </summary>
    public static void Register(IPackageRegistrar registrar)
    {
        // Each member's value equals its bit depth. The ConvertToColorProfile bindings cast a
        // script integer straight to Depths, so these numbers have to match the C# Depths values
        // for a script's choice to reach the intended member.
        registrar.ExportEnum(
            "Valsatia.ColorManagement.Depths",
            "Enum that is used to specify depth per channel.",
            new ObjoEnumValue("Depth16BitPerChannel", 16, "16 bits per channel."),
            new ObjoEnumValue("Depth32FloatBitPerChannel", 32, "32-bit floating point per channel."),
            new ObjoEnumValue("Depth8BitPerChannel", 8, "8 bits per channel."));

        // Members are listed alphabetically, not by value, and the values run from 3 to 14. The
        // ColorSpaceType getter returns the profile's enum as a number, so a script compares
        // against these values; an RGB profile reads back as 4.
        registrar.ExportEnum(
            "Valsatia.ColorManagement.ColorSpaceTypes",
            "Enum that defines constants defining color profile types.",
            new ObjoEnumValue("CMY", 5, "This plugin supports loading, converting, applying and getting information on those."),
            new ObjoEnumValue("CMYK", 6, "This plugin supports loading, converting, applying and getting information on those."),
            new ObjoEnumValue("Gray", 3, "This plugin supports loading, converting, applying and getting information on those."),
            new ObjoEnumValue("HLS", 13, "This plugin only supports loading and getting information on those."),
            new ObjoEnumValue("HSV", 12, "This plugin only supports loading and getting information on those."),
            new ObjoEnumValue("Lab", 10, "This plugin only supports loading and getting information on those."),
            new ObjoEnumValue("RGB", 4, "This plugin supports loading, converting, applying and getting information on those."),
            new ObjoEnumValue("XYZ", 9, "This plugin only supports loading and getting information on those."),
            new ObjoEnumValue("YCbCr", 7, "This plugin only supports loading and getting information on those."),
            new ObjoEnumValue("YUV", 8, "This plugin only supports loading and getting information on those."),
            new ObjoEnumValue("YUVK", 11, "This plugin only supports loading and getting information on those."),
            new ObjoEnumValue("Yxy", 14, "This plugin only supports loading and getting information on those."));

        // Every method and getter registered afterwards names this same type string.
        registrar.ExportType(
            "Valsatia.ColorManagement.ICCColorProfile",
            "A class to load ICC profiles, get information about them, convert color profiles on RawBitmaps and more.");

        registrar.RegisterMethod("Valsatia.ColorManagement.ICCColorProfile", "Dispose", "Dispose", static invocation =>
        {
            // Disposal goes through the invocation, not through a call on the profile object, and
            // no result is set.
            invocation.DisposeInstance();
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "FromFile", "FromFile(String)", static invocation =>
        {
            // Shared method with no receiver, so the path string sits at position 0.
            invocation.SetInstanceResult(ColorProfile.FromFile(invocation.GetString(0)));
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "FromBytes", "FromBytes(MemoryBlock,Integer,Integer)", static invocation =>
        {
            // The buffer and the two integers are forwarded in their positional order, matching
            // the MemoryBlock,Integer,Integer signature.
            invocation.SetInstanceResult(ColorProfile.FromBytes(invocation.GetBuffer(0), invocation.GetInteger(1), invocation.GetInteger(2)));
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "RGBColorToCMYKColor", "RGBColorToCMYKColor(Colour,Valsatia.ColorManagement.ICCColorProfile,Valsatia.ColorManagement.ICCColorProfile)", static invocation =>
        {
            // Position 0 is the RGB colour, 1 and 2 are the two profiles. The result is an object,
            // so it is returned through SetInstanceResult rather than as a colour. The `!`
            // operators only silence nullable warnings, so a null argument still reaches the
            // callee.
            invocation.SetInstanceResult(ColorProfile.RGBColorToCMYKColor(invocation.GetColour(0), (ColorProfile)invocation.GetInstance(1)!, (ColorProfile)invocation.GetInstance(2)!));
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "CMYKColorToRGBColor", "CMYKColorToRGBColor(Valsatia.CMYKColour,Valsatia.ColorManagement.ICCColorProfile,Valsatia.ColorManagement.ICCColorProfile)", static invocation =>
        {
            // The reverse path: the CMYK value arrives as an object at position 0 and the RGB
            // result goes back through SetColourResult.
            invocation.SetColourResult(ColorProfile.CMYKColorToRGBColor((CMYKColour)invocation.GetInstance(0)!, (ColorProfile)invocation.GetInstance(1)!, (ColorProfile)invocation.GetInstance(2)!));
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "FromRawBitmap", "FromRawBitmap(Valsatia.RawBitmap)", static invocation =>
        {
            // The bitmap at position 0 is cast to the RawBitmap type from the Valsatia.RawBitmap
            // namespace, which shares its name with that namespace.
            invocation.SetInstanceResult(ColorProfile.FromRawBitmap((RawBitmap.RawBitmap)invocation.GetInstance(0)!));
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "SystemColorProfile", "SystemColorProfile", static invocation =>
        {
            // Takes no arguments; the returned profile is handed to the script as an object.
            invocation.SetInstanceResult(ColorProfile.SystemColorProfile());
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "SystemColorProfilesFolder", "SystemColorProfilesFolder", static invocation =>
        {
            // Returns a plain string, so the string setter is used instead of an instance result.
            invocation.SetStringResult(ColorProfile.SystemColorProfilesFolder());
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "Create_sRGB_Profile", "Create_sRGB_Profile", static invocation =>
        {
            // The parameterless factory bindings from here down differ only in which
            // ICCColorProfile method they call.
            invocation.SetInstanceResult(ColorProfile.Create_sRGB_Profile());
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "CreateD50_Gray_Lab_Trc_Profile", "CreateD50_Gray_Lab_Trc_Profile", static invocation =>
        {
            invocation.SetInstanceResult(ColorProfile.CreateD50_Gray_Lab_Trc_Profile());
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "CreateD65_Gray_sRGB_Trc_Profile", "CreateD65_Gray_sRGB_Trc_Profile", static invocation =>
        {
            invocation.SetInstanceResult(ColorProfile.CreateD65_Gray_sRGB_Trc_Profile());
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "CreateD65_Gray_Linear_Profile", "CreateD65_Gray_Linear_Profile", static invocation =>
        {
            invocation.SetInstanceResult(ColorProfile.CreateD65_Gray_Linear_Profile());
        });

        registrar.RegisterSharedMethod("Valsatia.ColorManagement.ICCColorProfile", "CreateRGB_Adobe_Profile", "CreateRGB_Adobe_Profile", static invocation =>
        {
            invocation.SetInstanceResult(ColorProfile.CreateRGB_Adobe_Profile());
        });

        // The profile is the receiver at position 0 and the target bitmap is at 1.
        registrar.RegisterMethod("Valsatia.ColorManagement.ICCColorProfile", "ApplyColorProfile", "ApplyColorProfile(Valsatia.RawBitmap)", static invocation =>
        {
            ((ColorProfile)invocation.GetInstance(0)!).ApplyColorProfile((RawBitmap.RawBitmap)invocation.GetInstance(1)!);
            // The call returns nothing, so the invocation is explicitly told there is no value.
            invocation.SetNothingResult();
        });

        // Two bindings share the name ConvertToColorProfile. Only the signature strings tell them
        // apart, so each signature has to stay unique.
        registrar.RegisterMethod("Valsatia.ColorManagement.ICCColorProfile", "ConvertToColorProfile", "ConvertToColorProfile(Valsatia.RawBitmap)", static invocation =>
        {
            var instance = (ColorProfile)invocation.GetInstance(0)!;
            invocation.SetInstanceResult(instance.ConvertToColorProfile((RawBitmap.RawBitmap)invocation.GetInstance(1)!));
        });

        // This overload adds a depth argument at position 2.
        registrar.RegisterMethod("Valsatia.ColorManagement.ICCColorProfile", "ConvertToColorProfile", "ConvertToColorProfile(Valsatia.RawBitmap,Valsatia.ColorManagement.Depths)", static invocation =>
        {
            var instance = (ColorProfile)invocation.GetInstance(0)!;
            // The script integer is cast without range checking. A script passing 16 gets
            // whichever Depths member has the value 16.
            invocation.SetInstanceResult(instance.ConvertToColorProfile((RawBitmap.RawBitmap)invocation.GetInstance(1)!, (Depths)invocation.GetInteger(2)));
        });

        // Modifies the bitmap itself, so there is no bitmap to return.
        registrar.RegisterMethod("Valsatia.ColorManagement.ICCColorProfile", "ConvertToColorProfileInPlace", "ConvertToColorProfileInPlace(Valsatia.RawBitmap)", static invocation =>
        {
            ((ColorProfile)invocation.GetInstance(0)!).ConvertToColorProfileInPlace((RawBitmap.RawBitmap)invocation.GetInstance(1)!);
            invocation.SetNothingResult();
        });

        // Registered for parallel execution, so several conversions may be in flight at once.
        registrar.RegisterAsyncMethod("Valsatia.ColorManagement.ICCColorProfile", "ConvertToColorProfileAsync", "ConvertToColorProfileAsync(Valsatia.RawBitmap,Valsatia.ColorManagement.Depths)", ObjoAsyncConcurrency.Parallel, static invocation =>
        {
            // All arguments are read synchronously here, before BeginAsync, so the task lambda
            // captures plain values instead of reading the invocation later.
            var instance = (ColorProfile)invocation.GetInstance(0)!;
            var bitmap = (RawBitmap.RawBitmap)invocation.GetInstance(1)!;
            var destinationHint = (Depths)invocation.GetInteger(2);
            // The first lambda starts the conversion task. The second receives the finished bitmap
            // and publishes it as the instance result.
            invocation.BeginAsync<RawBitmap.RawBitmap>(cancellationToken => instance.ConvertToColorProfileAsync(bitmap, destinationHint), result => invocation.SetInstanceResult(result));
        });

        // The same async pattern without the depth argument; the only difference is the signature
        // string.
        registrar.RegisterAsyncMethod("Valsatia.ColorManagement.ICCColorProfile", "ConvertToColorProfileAsync", "ConvertToColorProfileAsync(Valsatia.RawBitmap)", ObjoAsyncConcurrency.Parallel, static invocation =>
        {
            var instance = (ColorProfile)invocation.GetInstance(0)!;
            var bitmap = (RawBitmap.RawBitmap)invocation.GetInstance(1)!;
            // The result callback runs once the conversion task completes.
            invocation.BeginAsync<RawBitmap.RawBitmap>(cancellationToken => instance.ConvertToColorProfileAsync(bitmap), result => invocation.SetInstanceResult(result));
        });

        // The in-place variant produces no bitmap, so its completion callback takes no result.
        registrar.RegisterAsyncMethod("Valsatia.ColorManagement.ICCColorProfile", "ConvertToColorProfileInPlaceAsync", "ConvertToColorProfileInPlaceAsync(Valsatia.RawBitmap)", ObjoAsyncConcurrency.Parallel, static invocation =>
        {
            var instance = (ColorProfile)invocation.GetInstance(0)!;
            var bitmap = (RawBitmap.RawBitmap)invocation.GetInstance(1)!;
            // The non-generic BeginAsync is used because the task yields no value; completion only
            // reports nothing.
            invocation.BeginAsync(cancellationToken => instance.ConvertToColorProfileInPlaceAsync(bitmap), () => invocation.SetNothingResult());
        });

        // Property getters receive the profile as the receiver at position 0 and take no other
        // arguments.
        registrar.RegisterPropertyGetter("Valsatia.ColorManagement.ICCColorProfile", "Description", "Description", false, static invocation =>
        {
            // The description string is returned as-is.
            invocation.SetStringResult(((ColorProfile)invocation.GetInstance(0)!).Description);
        });

        registrar.RegisterPropertyGetter("Valsatia.ColorManagement.ICCColorProfile", "Manufacturer", "Manufacturer", false, static invocation =>
        {
            // Same pattern as Description, reading Manufacturer.
            invocation.SetStringResult(((ColorProfile)invocation.GetInstance(0)!).Manufacturer);
        });

        registrar.RegisterPropertyGetter("Valsatia.ColorManagement.ICCColorProfile", "Copyright", "Copyright", false, static invocation =>
        {
            invocation.SetStringResult(((ColorProfile)invocation.GetInstance(0)!).Copyright);
        });

        registrar.RegisterPropertyGetter("Valsatia.ColorManagement.ICCColorProfile", "Model", "Model", false, static invocation =>
        {
            // Same pattern, reading Model.
            invocation.SetStringResult(((ColorProfile)invocation.GetInstance(0)!).Model);
        });

        registrar.RegisterPropertyGetter("Valsatia.ColorManagement.ICCColorProfile", "ColorSpaceType", "ColorSpaceType", false, static invocation =>
        {
            // The enum is cast to long because the integer setter takes a long; the number matches
            // the exported ColorSpaceTypes values.
            invocation.SetIntegerResult((long)((ColorProfile)invocation.GetInstance(0)!).ColorSpaceType);
        });

        registrar.RegisterPropertyGetter("Valsatia.ColorManagement.ICCColorProfile", "ChannelCount", "ChannelCount", false, static invocation =>
        {
            // ChannelCount is passed straight to the integer setter without a cast.
            invocation.SetIntegerResult(((ColorProfile)invocation.GetInstance(0)!).ChannelCount);
        });
    }
}

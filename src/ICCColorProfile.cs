/*
 * Wraps a native colour-profile handle from libColorManagement and exposes loading, creating,
 * querying and colour conversion through it. Static factories obtain a handle from a file, a byte
 * buffer, a bitmap, the system or a built-in profile, and each one checks a returned error code
 * before checking for a zero handle. The handle is held in one field, which every instance member
 * passes to native code, and it is released once by Dispose or the finalizer. Bitmaps are passed
 * by their native data pointer, and the conversions either return a new RawBitmap or change the
 * given one.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Objo.Runtime.Abstractions;
using Valsatia.RawBitmap;

namespace Valsatia.ColorManagement
{
    using RawBitmap = Valsatia.RawBitmap.RawBitmap;

    [ObjoExport]
    public class ICCColorProfile : IDisposable
    {
        /// <summary>
        /// Every entry point below is imported from the same library with the Cdecl convention.
        /// Calls that can fail report through a ref int error: zero means success, and any other
        /// value is turned into text by ColorManagement_GetErrorDescription.
        /// </summary>
        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_FromFile", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_FromFile(IntPtr instance, IntPtr nativePath, ref int error);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_ConvertToColorProfile", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_ConvertToColorProfile(IntPtr instance, IntPtr bitmap, ref int error);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_ConvertToColorProfile2", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_ConvertToColorProfile2(IntPtr instance, IntPtr bitmap, long destinationHint, ref int error);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_GetColorSpaceType", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ICCColorProfile_GetColorSpaceType(IntPtr instance);

        [DllImport("libColorManagement", EntryPoint = "ColorManagement_GetErrorDescription", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ColorManagement_GetErrorDescription(int errorNumber);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_GetModel", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_GetModel(IntPtr instance);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_FromBytes", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_FromBytes(IntPtr instance, IntPtr data, long dataSize, uint startOffset, long length, ref int error);

        /// <summary>
        /// RGB channels cross this boundary as doubles, which the managed caller scales to 0.0–1.0,
        /// while CMYK channels cross as single bytes.
        /// </summary>
        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_RGBColorToCMYKColor", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ICCColorProfile_RGBColorToCMYKColor(double r, double g, double b, double a, IntPtr rgbProfile, ref byte c, ref byte m, ref byte y, ref byte k, IntPtr cmykProfile);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_CMYKColorToRGBColor", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ICCColorProfile_CMYKColorToRGBColor(byte c, byte m, byte y, byte k, IntPtr cmykProfile, ref double r, ref double g, ref double b, ref double a, IntPtr rgbProfile);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_FromRawBitmap", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_FromRawBitmap(IntPtr handshake, IntPtr bitmap, ref int error);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_SystemColorProfile", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_SystemColorProfile();

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_SystemColorProfilesFolder", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_SystemColorProfilesFolder();

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_CreateSRGBProfile", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_CreateSRGBProfile(IntPtr handshake);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_CreateD50GrayProfile", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_CreateD50GrayProfile(IntPtr handshake);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_CreateD65Gray_sRGB_Trc_Profile", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_CreateD65Gray_sRGB_Trc_Profile(IntPtr handshake);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_CreateD65GrayLinearProfile", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_CreateD65GrayLinearProfile(IntPtr handshake);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_CreateRGBAdobeProfile", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_CreateRGBAdobeProfile(IntPtr handshake);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_GetDescription", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_GetDescription(IntPtr instance);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_GetManufacturer", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_GetManufacturer(IntPtr instance);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_GetCopyright", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ICCColorProfile_GetCopyright(IntPtr instance);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_GetChannelCount", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ICCColorProfile_GetChannelCount(IntPtr instance);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_ApplyColorProfile", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ICCColorProfile_ApplyColorProfile(IntPtr instance, IntPtr bitmap, ref int error);

        [DllImport("libColorManagement", EntryPoint = "ICCColorProfile_ConvertToColorProfileInPlace", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ICCColorProfile_ConvertToColorProfileInPlace(IntPtr instance, IntPtr bitmap, ref int error);

        /// <summary>
        /// Native profile handle that each instance member passes on. It is IntPtr.Zero once
        /// Release has run, and that zero is what keeps a second release from happening.
        /// </summary>
        private IntPtr instance;

        /// <summary>
        /// Takes ownership of a handle that the caller has already checked is non-zero. The wrapper
        /// drops one reference to that handle when it is disposed or finalized.
        /// </summary>
        internal ICCColorProfile(IntPtr instance)
        {
            this.instance = instance;
        }

        /// <summary>
        /// The finalizer releases the handle only when Dispose was never called, because Dispose
        /// suppresses finalization.
        /// </summary>
        ~ICCColorProfile()
        {
            Release();
        }

        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops one native reference through RawBitmapUtilities and then zeroes the field, so a
        /// second call from Dispose or the finalizer does nothing.
        /// </summary>
        private void Release()
        {
            if (instance != IntPtr.Zero)
            {
                RawBitmapUtilities.RawBitmap_UnRefObject(instance);
                instance = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Checks that the path is not empty and that the file exists before any native call. A
        /// missing file therefore fails with a plain message rather than a native error code.
        /// </summary>
        public static ICCColorProfile FromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new Exception("Parameter may not be empty");
            }

            if (!File.Exists(filePath))
            {
                throw new Exception("File does not exist");
            }

            int error = 0;
            IntPtr instance = IntPtr.Zero;

            // The native call runs inside the callback, so pathPtr is the UTF-8 path that the
            // helper provides for that call. The handle and the error code leave the callback
            // through the captured locals.
            RawBitmapUtilities.StringToUtf8IntPtr(filePath, delegate (IntPtr pathPtr)
            {
                instance = ICCColorProfile_FromFile(RawBitmap.GetModuleHandshake(), pathPtr, ref error);
            });

            // The error code is checked before the handle, so a native failure is reported with
            // its own description rather than the generic message below.
            if (error != 0)
            {
                throw new Exception(RawBitmapUtilities.IntPtrToStringUTF8(ColorManagement_GetErrorDescription(error)));
            }

            if (instance == IntPtr.Zero)
            {
                throw new Exception("Failed to create ICCColorProfile");
            }

            return new ICCColorProfile(instance);
        }

        /// <summary>
        /// Reads a profile from part of a byte array, starting at startOffset and taking length
        /// bytes. The native side receives the whole buffer size as well as the offset and length.
        /// </summary>
        public static unsafe ICCColorProfile FromBytes(byte[] data, long startOffset, long length)
        {
            if (data == null || data.Length == 0)
            {
                throw new Exception("Parameter may not be null or empty");
            }

            // An offset equal to data.Length is allowed, but it leaves only a zero length. For a
            // 100-byte array, an offset of 100 with length 0 passes these checks.
            if (startOffset < 0 || startOffset > data.Length)
            {
                throw new Exception("Start offset is outside the data");
            }

            // Comparing against data.Length - startOffset avoids overflow in startOffset + length.
            // For example, with 100 bytes and an offset of 40, a length of 60 passes and a length
            // of 61 throws.
            if (length < 0 || length > data.Length - startOffset)
            {
                throw new Exception("Length exceeds the available data");
            }

            int error = 0;
            IntPtr instance = IntPtr.Zero;

            // Pin the managed array for the duration of the native call
            fixed (byte* pinnedBuf = data)
            {
                // The uint cast is lossless here, because startOffset has been checked to lie
                // between 0 and data.Length, which never exceeds int.MaxValue.
                instance = ICCColorProfile_FromBytes(
                    RawBitmap.GetModuleHandshake(),
                    (IntPtr)pinnedBuf,
                    data.Length,
                    (uint)startOffset,
                    length,
                    ref error
                );
            }

            if (error != 0)
            {
                throw new Exception(
                    RawBitmapUtilities.IntPtrToStringUTF8(
                        ColorManagement_GetErrorDescription(error)
                    )
                );
            }

            if (instance == IntPtr.Zero)
            {
                throw new Exception("Failed to create ICCColorProfile");
            }

            return new ICCColorProfile(instance);
        }

        /// <summary>
        /// Converts one RGBA colour to CMYK between two profiles. A null profile is passed as a
        /// zero pointer, and the native side decides what that means.
        /// </summary>
        public static CMYKColour RGBColorToCMYKColor(ObjoColour rgbValue, ICCColorProfile rgbProfile, ICCColorProfile cmykProfile)
        {
            IntPtr rgbProfilePtr = (rgbProfile == null) ? IntPtr.Zero : rgbProfile.instance;
            IntPtr cmykProfilePtr = (cmykProfile == null) ? IntPtr.Zero : cmykProfile.instance;

            // These start at zero, so any channel the native call leaves unwritten comes back as
            // 0.
            byte c = 0, m = 0, y = 0, k = 0;

            // Each 0–255 channel is scaled to 0.0–1.0, so a red of 128 is passed as 128 / 255.0,
            // about 0.502. Alpha is passed to the native side as well, but the CMYK result carries
            // no alpha.
            ICCColorProfile_RGBColorToCMYKColor(
                rgbValue.Red / 255.0,
                rgbValue.Green / 255.0,
                rgbValue.Blue / 255.0,
                rgbValue.Alpha / 255.0,
                rgbProfilePtr,
                ref c, ref m, ref y, ref k,
                cmykProfilePtr
            );

            return new CMYKColour(c, m, y, k);
        }

        /// <summary>
        /// Reverse of RGBColorToCMYKColor. A null profile again becomes a zero pointer, and the
        /// native doubles are scaled back to 0–255.
        /// </summary>
        public static ObjoColour CMYKColorToRGBColor(CMYKColour cmykValue, ICCColorProfile cmykProfile, ICCColorProfile rgbProfile)
        {
            IntPtr cmykProfilePtr = (cmykProfile == null) ? IntPtr.Zero : cmykProfile.instance;
            IntPtr rgbProfilePtr = (rgbProfile == null) ? IntPtr.Zero : rgbProfile.instance;

            // Each ink is narrowed to one byte because the native entry point takes bytes.
            byte c = (byte)cmykValue.Cyan;
            byte m = (byte)cmykValue.Magenta;
            byte y = (byte)cmykValue.Yellow;
            byte k = (byte)cmykValue.Black;

            double r = 0.0, g = 0.0, b = 0.0, a = 0.0;

            ICCColorProfile_CMYKColorToRGBColor(c, m, y, k, cmykProfilePtr, ref r, ref g, ref b, ref a, rgbProfilePtr);

            // Converts back to 0–255 by rounding to the nearest step: 0.502 * 255 = 128.01 becomes
            // 128, and 0.999 * 255 = 254.7 becomes 255, so a value just under a step, such as 0.2 * 255,
            // still comes back as 51. A value outside 0.0–1.0 does not fit in a byte. The argument
            // order is alpha, red, green, blue.
            return new ObjoColour((byte)Math.Round(a * 255.0), (byte)Math.Round(r * 255.0), (byte)Math.Round(g * 255.0), (byte)Math.Round(b * 255.0));
        }

        /// <summary>
        /// Asks the native side for a profile based on the bitmap's native data pointer, with the
        /// same error-code and zero-handle checks as the other factories.
        /// </summary>
        public static ICCColorProfile FromRawBitmap(RawBitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new Exception("Parameter may not be nothing");
            }

            int error = 0;
            IntPtr instance = ICCColorProfile_FromRawBitmap(RawBitmap.GetModuleHandshake(), bitmap.DataPtr, ref error);

            if (error != 0)
            {
                throw new Exception(RawBitmapUtilities.IntPtrToStringUTF8(ColorManagement_GetErrorDescription(error)));
            }

            if (instance == IntPtr.Zero)
            {
                throw new Exception("Failed to create ICCColorProfile");
            }

            return new ICCColorProfile(instance);
        }

        /// <summary>
        /// Unlike the other factories, this takes no handshake and reports no error code, so a zero
        /// handle is the only failure signal.
        /// </summary>
        public static ICCColorProfile SystemColorProfile()
        {
            IntPtr instance = ICCColorProfile_SystemColorProfile();

            if (instance == IntPtr.Zero)
            {
                throw new Exception("Failed getting system ICCColorProfile");
            }

            return new ICCColorProfile(instance);
        }

        /// <summary>
        /// A zero pointer throws here, while the property getters below return an empty string when
        /// they get a zero pointer.
        /// </summary>
        public static string SystemColorProfilesFolder()
        {
            IntPtr strPtr = ICCColorProfile_SystemColorProfilesFolder();

            if (strPtr == IntPtr.Zero)
            {
                throw new Exception("Failed getting system ICCColorProfile folder");
            }

            return RawBitmapUtilities.IntPtrToStringUTF8(strPtr);
        }

        /// <summary>
        /// Each Create_ factory below follows the same steps: pass the module handshake, throw a
        /// profile-specific message on a zero handle, and otherwise wrap the handle.
        /// </summary>
        public static ICCColorProfile Create_sRGB_Profile()
        {
            IntPtr instance = ICCColorProfile_CreateSRGBProfile(RawBitmap.GetModuleHandshake());

            if (instance == IntPtr.Zero)
            {
                throw new Exception("Failed creating sRGB ICCColorProfile");
            }

            return new ICCColorProfile(instance);
        }

        public static ICCColorProfile CreateD50_Gray_Lab_Trc_Profile()
        {
            IntPtr instance = ICCColorProfile_CreateD50GrayProfile(RawBitmap.GetModuleHandshake());

            if (instance == IntPtr.Zero)
            {
                throw new Exception("Failed creating D50 Gray Lab Trc ICCColorProfile");
            }

            return new ICCColorProfile(instance);
        }

        public static ICCColorProfile CreateD65_Gray_sRGB_Trc_Profile()
        {
            IntPtr instance = ICCColorProfile_CreateD65Gray_sRGB_Trc_Profile(RawBitmap.GetModuleHandshake());

            if (instance == IntPtr.Zero)
            {
                throw new Exception("Failed creating D65 Gray sRGB Trc ICCColorProfile");
            }

            return new ICCColorProfile(instance);
        }

        public static ICCColorProfile CreateD65_Gray_Linear_Profile()
        {
            IntPtr instance = ICCColorProfile_CreateD65GrayLinearProfile(RawBitmap.GetModuleHandshake());

            if (instance == IntPtr.Zero)
            {
                throw new Exception("Failed creating D65 Gray Linear ICCColorProfile");
            }

            return new ICCColorProfile(instance);
        }

        public static ICCColorProfile CreateRGB_Adobe_Profile()
        {
            IntPtr instance = ICCColorProfile_CreateRGBAdobeProfile(RawBitmap.GetModuleHandshake());

            if (instance == IntPtr.Zero)
            {
                throw new Exception("Failed creating RGB Adobe ICCColorProfile");
            }

            return new ICCColorProfile(instance);
        }

        public string Description
        {
            get
            {
                IntPtr strPtr = ICCColorProfile_GetDescription(instance);

                if (strPtr == IntPtr.Zero)
                {
                    return "";
                }

                return RawBitmapUtilities.IntPtrToStringUTF8(strPtr);
            }
        }

        public string Manufacturer
        {
            get
            {
                IntPtr strPtr = ICCColorProfile_GetManufacturer(instance);

                if (strPtr == IntPtr.Zero)
                {
                    return "";
                }

                return RawBitmapUtilities.IntPtrToStringUTF8(strPtr);
            }
        }

        public string Copyright
        {
            get
            {
                IntPtr strPtr = ICCColorProfile_GetCopyright(instance);

                if (strPtr == IntPtr.Zero)
                {
                    return "";
                }

                return RawBitmapUtilities.IntPtrToStringUTF8(strPtr);
            }
        }

        public string Model
        {
            get
            {
                IntPtr strPtr = ICCColorProfile_GetModel(instance);

                if (strPtr == IntPtr.Zero)
                {
                    return "";
                }

                return RawBitmapUtilities.IntPtrToStringUTF8(strPtr);
            }
        }

        /// <summary>
        /// The native long is cast straight to the enum. A number that is not a member, such as 0,
        /// gives an unnamed enum value rather than an exception.
        /// </summary>
        public ColorSpaceTypes ColorSpaceType
        {
            get
            {
                return (ColorSpaceTypes)ICCColorProfile_GetColorSpaceType(instance);
            }
        }

        /// <summary>
        /// The native count is returned unchanged, as a long.
        /// </summary>
        public long ChannelCount
        {
            get
            {
                return ICCColorProfile_GetChannelCount(instance);
            }
        }

        /// <summary>
        /// Works on the given bitmap through its data pointer and returns nothing. A non-zero error
        /// code is the only failure it reports.
        /// </summary>
        public void ApplyColorProfile(RawBitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new Exception("Parameter may not be nothing");
            }

            int error = 0;
            ICCColorProfile_ApplyColorProfile(instance, bitmap.DataPtr, ref error);

            if (error != 0)
            {
                throw new Exception(RawBitmapUtilities.IntPtrToStringUTF8(ColorManagement_GetErrorDescription(error)));
            }
        }

        /// <summary>
        /// The result is a separate RawBitmap built from the native pointer. An error code is
        /// checked first, and a zero pointer with no error still throws.
        /// </summary>
        public RawBitmap ConvertToColorProfile(RawBitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new Exception("Parameter may not be nothing");
            }

            int error = 0;
            IntPtr convertedBitmapInstance = ICCColorProfile_ConvertToColorProfile(instance, bitmap.DataPtr, ref error);

            if (error != 0)
            {
                throw new Exception(RawBitmapUtilities.IntPtrToStringUTF8(ColorManagement_GetErrorDescription(error)));
            }

            if (convertedBitmapInstance == IntPtr.Zero)
            {
                throw new Exception("Failed to convert bitmap to color profile");
            }

            return RawBitmap.FromIntPtr(convertedBitmapInstance);
        }

        /// <summary>
        /// The destination depth is passed as its numeric value, which matches bits per channel:
        /// Depth16BitPerChannel is sent as 16.
        /// </summary>
        public RawBitmap ConvertToColorProfile(RawBitmap bitmap, Depths destinationHint)
        {
            if (bitmap == null)
            {
                throw new Exception("Parameter may not be nothing");
            }

            int error = 0;
            IntPtr convertedBitmapInstance = ICCColorProfile_ConvertToColorProfile2(instance, bitmap.DataPtr, (long)destinationHint, ref error);

            if (error != 0)
            {
                throw new Exception(RawBitmapUtilities.IntPtrToStringUTF8(ColorManagement_GetErrorDescription(error)));
            }

            if (convertedBitmapInstance == IntPtr.Zero)
            {
                throw new Exception("Failed to convert bitmap to color profile");
            }

            return RawBitmap.FromIntPtr(convertedBitmapInstance);
        }

        /// <summary>
        /// Changes the given bitmap's pixels through its data pointer instead of returning a new
        /// bitmap.
        /// </summary>
        public void ConvertToColorProfileInPlace(RawBitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new Exception("Parameter may not be nothing");
            }

            int error = 0;
            ICCColorProfile_ConvertToColorProfileInPlace(instance, bitmap.DataPtr, ref error);

            if (error != 0)
            {
                throw new Exception(RawBitmapUtilities.IntPtrToStringUTF8(ColorManagement_GetErrorDescription(error)));
            }
        }

        /// <summary>
        /// The async forms run the synchronous method on the thread pool. A null bitmap or a native
        /// error therefore surfaces when the task is awaited, not when the method is called. The
        /// profile's handle is read only when the task runs, so the profile must stay undisposed
        /// until the task completes.
        /// </summary>
        public Task<RawBitmap> ConvertToColorProfileAsync(RawBitmap bitmap, Depths destinationHint)
        {
            return Task.Run(() => ConvertToColorProfile(bitmap, destinationHint));
        }

        public Task<RawBitmap> ConvertToColorProfileAsync(RawBitmap bitmap)
        {
            return Task.Run(() => ConvertToColorProfile(bitmap));
        }

        /// <summary>
        /// Wraps the void method in a Task so that callers can await the in-place conversion.
        /// </summary>
        public Task ConvertToColorProfileInPlaceAsync(RawBitmap bitmap)
        {
            return Task.Run(() =>
            {
                ConvertToColorProfileInPlace(bitmap);
            });
        }
    }

    /// <summary>
    /// The values are the numbers returned by the native color-space query. There are no members
    /// for 0 through 2.
    /// </summary>
    [ObjoExport]
    public enum ColorSpaceTypes : long
    {
        Gray = 3,
        RGB = 4,
        CMY = 5,
        CMYK = 6,
        YCbCr = 7,
        YUV = 8,
        XYZ = 9,
        Lab = 10,
        YUVK = 11,
        HSV = 12,
        HLS = 13,
        Yxy = 14
    }

    /// <summary>
    /// Each member's value equals its bit count per channel, and ConvertToColorProfile sends it as
    /// a long.
    /// </summary>
    [ObjoExport]
    public enum Depths : long
    {
        Depth8BitPerChannel = 8,
        Depth16BitPerChannel = 16,
        Depth32FloatBitPerChannel = 32,
    }
}

// Stand-in for the maker's bitmap module (Valsatia.RawBitmap and Valsatia.CMYKColour), which no
// package registry serves: reference-counted native bitmaps with real pixel storage in
// libRawBitmap (native/RawBitmap.c), with the members the plug-in calls and what a host needs to
// make a bitmap and read and write its pixels.
using System;
using System.Runtime.InteropServices;

namespace Valsatia
{
    public sealed record CMYKColour(int Cyan, int Magenta, int Yellow, int Black);
}

namespace Valsatia.RawBitmap
{
    public sealed unsafe class RawBitmap : IDisposable
    {
        /// <summary>Mirrors RawBitmapData in native/RawBitmap.h.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeBitmap
        {
            public nint RefCount, Destroy, Module;
            public int Width, Height, Channels, HasAlpha, BitsPerChannel, RowBytes;
            public byte* Pixels;
            public nint Profile;
        }

        [DllImport("libRawBitmap", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr RawBitmap_Create(int width, int height, int channels, int hasAlpha, int bitsPerChannel);

        [DllImport("libRawBitmap", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr RawBitmap_GetModuleHandshake();

        /// <summary>The native bitmap; this object owns one reference to it.</summary>
        public IntPtr DataPtr { get; private set; }

        private NativeBitmap* Data => (NativeBitmap*)DataPtr;

        /// <param name="channels">The colour channels; an alpha channel, if any, follows them.</param>
        /// <param name="bitsPerChannel">8, 16 or 32 (float).</param>
        public RawBitmap(int width, int height, int channels, bool hasAlpha, int bitsPerChannel)
            : this(RawBitmap_Create(width, height, channels, hasAlpha ? 1 : 0, bitsPerChannel))
        {
            if (DataPtr == IntPtr.Zero)
            {
                throw new ArgumentException("Unsupported bitmap size, channels or depth");
            }
        }

        private RawBitmap(IntPtr data)
        {
            DataPtr = data;
        }

        ~RawBitmap()
        {
            Release();
        }

        /// <summary>Wraps a native bitmap, taking over the caller's reference.</summary>
        public static RawBitmap FromIntPtr(IntPtr data) => new(data);

        public static IntPtr GetModuleHandshake() => RawBitmap_GetModuleHandshake();

        public int Width => Data->Width;
        public int Height => Data->Height;
        public int Channels => Data->Channels;
        public bool HasAlpha => Data->HasAlpha != 0;
        public int BitsPerChannel => Data->BitsPerChannel;

        /// <summary>The pixel rows, without padding, channels interleaved.</summary>
        public Span<byte> Pixels => new(Data->Pixels, Data->RowBytes * Data->Height);

        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        private void Release()
        {
            if (DataPtr != IntPtr.Zero)
            {
                RawBitmapUtilities.RawBitmap_UnRefObject(DataPtr);
                DataPtr = IntPtr.Zero;
            }
        }
    }

    public static class RawBitmapUtilities
    {
        /// <summary>Gives up one reference to a native profile or bitmap, freeing it at zero.</summary>
        [DllImport("libRawBitmap", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RawBitmap_UnRefObject(IntPtr instance);

        /// <summary>Hands a NUL-terminated UTF-8 copy of the string to the action, valid only inside it.</summary>
        public static void StringToUtf8IntPtr(string value, Action<IntPtr> action)
        {
            IntPtr utf8 = Marshal.StringToCoTaskMemUTF8(value);
            try
            {
                action(utf8);
            }
            finally
            {
                Marshal.FreeCoTaskMem(utf8);
            }
        }

        public static string IntPtrToStringUTF8(IntPtr utf8) => Marshal.PtrToStringUTF8(utf8) ?? "";
    }
}

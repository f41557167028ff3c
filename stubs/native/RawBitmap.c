/* Stand-in for the maker's native bitmap module (libRawBitmap): reference-counted bitmaps with
   real pixel storage, the handshake table, and the release of any native object. */
#include "RawBitmap.h"

RawBitmapData *RawBitmap_Create(int width, int height, int channels, int hasAlpha, int bitsPerChannel);

static const RawBitmapModule module = { RAWBITMAP_MODULE_VERSION, RawBitmap_Create };

static void destroyBitmap(RawObject *object)
{
    RawBitmapData *bitmap = (RawBitmapData *)object;
    RawObject_UnRef(bitmap->profile);
    free(bitmap->pixels);
    free(bitmap);
}

RawBitmapData *RawBitmap_Create(int width, int height, int channels, int hasAlpha, int bitsPerChannel)
{
    if (width <= 0 || height <= 0 || channels <= 0 || (bitsPerChannel != 8 && bitsPerChannel != 16 && bitsPerChannel != 32)) return NULL;
    RawBitmapData *bitmap = calloc(1, sizeof *bitmap);
    if (!bitmap) return NULL;
    *bitmap = (RawBitmapData){ { 1, destroyBitmap }, &module, width, height, channels, hasAlpha != 0, bitsPerChannel,
        width * (channels + (hasAlpha != 0)) * (bitsPerChannel / 8), NULL, NULL };
    if (!(bitmap->pixels = calloc(height, bitmap->rowBytes))) {
        free(bitmap);
        return NULL;
    }
    return bitmap;
}

const RawBitmapModule *RawBitmap_GetModuleHandshake(void)
{
    return &module;
}

void RawBitmap_UnRefObject(void *object)
{
    RawObject_UnRef(object);
}

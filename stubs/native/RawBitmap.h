/* Stand-in for the native interface of the maker's bitmap module: the object header shared by
   bitmaps and colour profiles, the bitmap, and the module's handshake table. */
#ifndef RAWBITMAP_H
#define RAWBITMAP_H

#include <stdlib.h>

#define RAWBITMAP_MODULE_VERSION 1

/* Every native object starts with this header; destroy frees the object when the count is zero. */
typedef struct RawObject {
    long refCount;
    void (*destroy)(struct RawObject *object);
} RawObject;

typedef struct RawBitmapData RawBitmapData;

typedef struct RawBitmapModule {
    long version;
    RawBitmapData *(*createBitmap)(int width, int height, int channels, int hasAlpha, int bitsPerChannel);
} RawBitmapModule;

/* Pixels are interleaved, the alpha channel (if any) after the colour channels; 32 bits are float. */
struct RawBitmapData {
    RawObject header;
    const RawBitmapModule *module;
    int width, height, channels, hasAlpha, bitsPerChannel, rowBytes;
    unsigned char *pixels;
    RawObject *profile;
};

static inline void RawObject_Ref(void *object)
{
    if (object) __atomic_add_fetch(&((RawObject *)object)->refCount, 1, __ATOMIC_SEQ_CST);
}

static inline void RawObject_UnRef(void *object)
{
    RawObject *header = object;
    if (header && __atomic_sub_fetch(&header->refCount, 1, __ATOMIC_SEQ_CST) == 0) header->destroy(header);
}

#endif

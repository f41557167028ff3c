/* libColorManagement: the plug-in's native core over Little CMS 2. Profiles are native objects of
   the bitmap module's contract (RawBitmap.h), released by RawBitmap_UnRefObject. */
#include <lcms2.h>
#include <X11/Xlib.h>
#include "RawBitmap.h"

enum {
    ERROR_PROFILE_UNREADABLE = 1,
    ERROR_NO_ATTACHED_PROFILE,
    ERROR_CHANNEL_MISMATCH,
    ERROR_UNSUPPORTED_DEPTH,
    ERROR_TRANSFORM,
    ERROR_MODULE_MISMATCH,
    ERROR_BITMAP_CREATION,
};

/* The info strings are read once when the profile is wrapped and live as long as it does. */
typedef struct {
    RawObject header;
    cmsHPROFILE profile;
    char *info[4];
} ColorProfile;

static const cmsInfoType infoTypes[4] = { cmsInfoDescription, cmsInfoManufacturer, cmsInfoModel, cmsInfoCopyright };
static const cmsCIExyY D65 = { 0.3127, 0.3290, 1.0 };

static void destroyProfile(RawObject *object)
{
    ColorProfile *colorProfile = (ColorProfile *)object;
    for (int i = 0; i < 4; i++) free(colorProfile->info[i]);
    cmsCloseProfile(colorProfile->profile);
    free(colorProfile);
}

static ColorProfile *wrap(cmsHPROFILE profile, int *error)
{
    ColorProfile *colorProfile = profile ? calloc(1, sizeof *colorProfile) : NULL;
    if (!colorProfile) {
        if (profile) cmsCloseProfile(profile);
        if (error) *error = ERROR_PROFILE_UNREADABLE;
        return NULL;
    }
    colorProfile->header = (RawObject){ 1, destroyProfile };
    colorProfile->profile = profile;
    for (int i = 0; i < 4; i++) {
        cmsUInt32Number size = cmsGetProfileInfoASCII(profile, infoTypes[i], "en", "US", NULL, 0);
        if (size > 0 && (colorProfile->info[i] = malloc(size)))
            cmsGetProfileInfoASCII(profile, infoTypes[i], "en", "US", colorProfile->info[i], size);
    }
    return colorProfile;
}

static int moduleMatches(const RawBitmapModule *module, int *error)
{
    if (module && module->version == RAWBITMAP_MODULE_VERSION) return 1;
    if (error) *error = ERROR_MODULE_MISMATCH;
    return 0;
}

static int channelsOf(cmsHPROFILE profile)
{
    return cmsChannelsOfColorSpace(cmsGetColorSpace(profile));
}

void *ICCColorProfile_FromFile(const RawBitmapModule *module, const char *path, int *error)
{
    return moduleMatches(module, error) ? wrap(cmsOpenProfileFromFile(path, "r"), error) : NULL;
}

void *ICCColorProfile_FromBytes(const RawBitmapModule *module, const unsigned char *data, long dataSize, unsigned int startOffset, long length, int *error)
{
    return moduleMatches(module, error) ? wrap(cmsOpenProfileFromMem(data + startOffset, (cmsUInt32Number)length), error) : NULL;
}

void *ICCColorProfile_CreateSRGBProfile(const RawBitmapModule *module)
{
    return moduleMatches(module, NULL) ? wrap(cmsCreate_sRGBProfile(), NULL) : NULL;
}

/* Parametric curve type 4: Y = (aX + b)^g for X >= d, else Y = cX; parameters g, a, b, c, d. */
static void *createGray(const RawBitmapModule *module, const cmsCIExyY *white, const cmsFloat64Number parameters[5])
{
    if (!moduleMatches(module, NULL)) return NULL;
    cmsToneCurve *curve = cmsBuildParametricToneCurve(NULL, 4, parameters);
    cmsHPROFILE profile = cmsCreateGrayProfile(white, curve);
    cmsFreeToneCurve(curve);
    return wrap(profile, NULL);
}

void *ICCColorProfile_CreateD50GrayProfile(const RawBitmapModule *module)
{
    static const cmsFloat64Number lStar[5] = { 3.0, 100.0 / 116.0, 16.0 / 116.0, 2700.0 / 24389.0, 0.08 };
    return createGray(module, cmsD50_xyY(), lStar);
}

void *ICCColorProfile_CreateD65Gray_sRGB_Trc_Profile(const RawBitmapModule *module)
{
    static const cmsFloat64Number sRGB[5] = { 2.4, 1.0 / 1.055, 0.055 / 1.055, 1.0 / 12.92, 0.04045 };
    return createGray(module, &D65, sRGB);
}

void *ICCColorProfile_CreateD65GrayLinearProfile(const RawBitmapModule *module)
{
    static const cmsFloat64Number linear[5] = { 1.0, 1.0, 0.0, 1.0, 0.0 };
    return createGray(module, &D65, linear);
}

void *ICCColorProfile_CreateRGBAdobeProfile(const RawBitmapModule *module)
{
    static const cmsCIExyYTRIPLE primaries = { { 0.64, 0.33, 1.0 }, { 0.21, 0.71, 1.0 }, { 0.15, 0.06, 1.0 } };
    if (!moduleMatches(module, NULL)) return NULL;
    cmsToneCurve *gamma = cmsBuildGamma(NULL, 563.0 / 256.0);
    cmsToneCurve *curves[3] = { gamma, gamma, gamma };
    cmsHPROFILE profile = cmsCreateRGBProfile(&D65, &primaries, curves);
    cmsFreeToneCurve(gamma);
    return wrap(profile, NULL);
}

const char *ICCColorProfile_GetDescription(ColorProfile *colorProfile) { return colorProfile->info[0]; }
const char *ICCColorProfile_GetManufacturer(ColorProfile *colorProfile) { return colorProfile->info[1]; }
const char *ICCColorProfile_GetModel(ColorProfile *colorProfile) { return colorProfile->info[2]; }
const char *ICCColorProfile_GetCopyright(ColorProfile *colorProfile) { return colorProfile->info[3]; }

/* Little CMS's PT_* pixel types, the numbers the plug-in exports as ColorSpaceTypes. */
long ICCColorProfile_GetColorSpaceType(ColorProfile *colorProfile)
{
    return _cmsLCMScolorSpace(cmsGetColorSpace(colorProfile->profile));
}

long ICCColorProfile_GetChannelCount(ColorProfile *colorProfile)
{
    return channelsOf(colorProfile->profile);
}

/* The display's profile, as X publishes it in the root window's _ICC_PROFILE property. */
void *ICCColorProfile_SystemColorProfile(void)
{
    Display *display = XOpenDisplay(NULL);
    if (!display) return NULL;
    ColorProfile *colorProfile = NULL;
    Atom property = XInternAtom(display, "_ICC_PROFILE", True), type;
    int format;
    unsigned long count, remaining;
    unsigned char *data = NULL;
    if (property != None && XGetWindowProperty(display, DefaultRootWindow(display), property, 0, 16L << 20, False,
            AnyPropertyType, &type, &format, &count, &remaining, &data) == Success && data) {
        if (format == 8 && count > 0) colorProfile = wrap(cmsOpenProfileFromMem(data, (cmsUInt32Number)count), NULL);
        XFree(data);
    }
    XCloseDisplay(display);
    return colorProfile;
}

const char *ICCColorProfile_SystemColorProfilesFolder(void)
{
    return "/usr/share/color/icc";
}

const char *ColorManagement_GetErrorDescription(int error)
{
    static const char *const messages[] = {
        "Unknown color management error",
        "The data is not a readable ICC profile",
        "The bitmap has no color profile attached",
        "The color channels of the bitmap and the color profile do not match",
        "Unsupported depth; use 8, 16 or 32 bits per channel",
        "The color transform could not be created",
        "The RawBitmap module does not match this plug-in",
        "The bitmap could not be created",
    };
    return messages[error > 0 && error < (int)(sizeof messages / sizeof *messages) ? error : 0];
}

static unsigned char toByte(double value)
{
    return (unsigned char)(value <= 0.0 ? 0 : value >= 1.0 ? 255 : value * 255.0 + 0.5);
}

static double clamp(double value)
{
    return value < 0.0 ? 0.0 : value > 1.0 ? 1.0 : value;
}

static void transformOne(cmsHPROFILE input, cmsUInt32Number inputFormat, const void *in, cmsHPROFILE output, cmsUInt32Number outputFormat, void *out)
{
    cmsHTRANSFORM transform = cmsCreateTransform(input, inputFormat, output, outputFormat, INTENT_PERCEPTUAL, 0);
    if (!transform) return;
    cmsDoTransform(transform, in, out, 1);
    cmsDeleteTransform(transform);
}

/* RGB is 0.0-1.0 and CMYK 0-255 ink. A NULL RGB profile is sRGB, a NULL CMYK profile plain device CMYK. */
void ICCColorProfile_RGBColorToCMYKColor(double r, double g, double b, double a, ColorProfile *rgbProfile,
    unsigned char *c, unsigned char *m, unsigned char *y, unsigned char *k, ColorProfile *cmykProfile)
{
    unsigned char cmyk[4] = { 0 };
    if (!cmykProfile) {
        double black = 1.0 - (r > g ? (r > b ? r : b) : (g > b ? g : b));
        double white = black < 1.0 ? 1.0 - black : 1.0;
        cmyk[0] = toByte((1.0 - r - black) / white);
        cmyk[1] = toByte((1.0 - g - black) / white);
        cmyk[2] = toByte((1.0 - b - black) / white);
        cmyk[3] = toByte(black);
    } else {
        double rgb[3] = { r, g, b };
        cmsHPROFILE source = rgbProfile ? rgbProfile->profile : cmsCreate_sRGBProfile();
        transformOne(source, TYPE_RGB_DBL, rgb, cmykProfile->profile, TYPE_CMYK_8, cmyk);
        if (!rgbProfile) cmsCloseProfile(source);
    }
    *c = cmyk[0], *m = cmyk[1], *y = cmyk[2], *k = cmyk[3];
}

void ICCColorProfile_CMYKColorToRGBColor(unsigned char c, unsigned char m, unsigned char y, unsigned char k, ColorProfile *cmykProfile,
    double *r, double *g, double *b, double *a, ColorProfile *rgbProfile)
{
    double rgb[3] = { 0.0, 0.0, 0.0 };
    if (!cmykProfile) {
        double white = 1.0 - k / 255.0;
        rgb[0] = (1.0 - c / 255.0) * white;
        rgb[1] = (1.0 - m / 255.0) * white;
        rgb[2] = (1.0 - y / 255.0) * white;
    } else {
        unsigned char cmyk[4] = { c, m, y, k };
        cmsHPROFILE target = rgbProfile ? rgbProfile->profile : cmsCreate_sRGBProfile();
        transformOne(cmykProfile->profile, TYPE_CMYK_8, cmyk, target, TYPE_RGB_DBL, rgb);
        if (!rgbProfile) cmsCloseProfile(target);
    }
    *r = clamp(rgb[0]), *g = clamp(rgb[1]), *b = clamp(rgb[2]), *a = 1.0;
}

static void attach(ColorProfile *colorProfile, RawBitmapData *bitmap)
{
    RawObject_Ref(colorProfile);
    RawObject_UnRef(bitmap->profile);
    bitmap->profile = &colorProfile->header;
}

void ICCColorProfile_ApplyColorProfile(ColorProfile *colorProfile, RawBitmapData *bitmap, int *error)
{
    if (channelsOf(colorProfile->profile) != bitmap->channels) *error = ERROR_CHANNEL_MISMATCH;
    else attach(colorProfile, bitmap);
}

void *ICCColorProfile_FromRawBitmap(const RawBitmapModule *module, RawBitmapData *bitmap, int *error)
{
    if (!moduleMatches(module, error)) return NULL;
    if (!bitmap->profile) {
        *error = ERROR_NO_ATTACHED_PROFILE;
        return NULL;
    }
    RawObject_Ref(bitmap->profile);
    return bitmap->profile;
}

static cmsUInt32Number pixelFormat(cmsHPROFILE profile, const RawBitmapData *bitmap)
{
    return COLORSPACE_SH(_cmsLCMScolorSpace(cmsGetColorSpace(profile))) | CHANNELS_SH(bitmap->channels)
        | EXTRA_SH(bitmap->hasAlpha) | BYTES_SH(bitmap->bitsPerChannel / 8) | FLOAT_SH(bitmap->bitsPerChannel == 32);
}

/* Converts from the bitmap's attached profile (else sRGB) into the target profile, either into a
   new bitmap of the given depth made through the bitmap's own module, or in its own pixels. */
static RawBitmapData *convert(ColorProfile *target, RawBitmapData *bitmap, long depth, int inPlace, int *error)
{
    if (depth != 8 && depth != 16 && depth != 32) {
        *error = ERROR_UNSUPPORTED_DEPTH;
        return NULL;
    }
    int ownsSource = !bitmap->profile, channels = channelsOf(target->profile);
    cmsHPROFILE source = ownsSource ? cmsCreate_sRGBProfile() : ((ColorProfile *)bitmap->profile)->profile;
    RawBitmapData *output = NULL;
    cmsHTRANSFORM transform = NULL;
    if (channelsOf(source) != bitmap->channels || (inPlace && channels != bitmap->channels))
        *error = ERROR_CHANNEL_MISMATCH;
    else if (!(output = inPlace ? bitmap : bitmap->module->createBitmap(bitmap->width, bitmap->height, channels, bitmap->hasAlpha, (int)depth)))
        *error = ERROR_BITMAP_CREATION;
    else if (!(transform = cmsCreateTransform(source, pixelFormat(source, bitmap), target->profile, pixelFormat(target->profile, output),
                 INTENT_PERCEPTUAL, cmsFLAGS_COPY_ALPHA))) {
        *error = ERROR_TRANSFORM;
        if (!inPlace) RawObject_UnRef(output);
        output = NULL;
    } else {
        cmsDoTransformLineStride(transform, bitmap->pixels, output->pixels, bitmap->width, bitmap->height, bitmap->rowBytes, output->rowBytes, 0, 0);
        cmsDeleteTransform(transform);
        attach(target, output);
    }
    if (ownsSource) cmsCloseProfile(source);
    return output;
}

void *ICCColorProfile_ConvertToColorProfile(ColorProfile *colorProfile, RawBitmapData *bitmap, int *error)
{
    return convert(colorProfile, bitmap, bitmap->bitsPerChannel, 0, error);
}

void *ICCColorProfile_ConvertToColorProfile2(ColorProfile *colorProfile, RawBitmapData *bitmap, long depth, int *error)
{
    return convert(colorProfile, bitmap, depth, 0, error);
}

void ICCColorProfile_ConvertToColorProfileInPlace(ColorProfile *colorProfile, RawBitmapData *bitmap, int *error)
{
    convert(colorProfile, bitmap, bitmap->bitsPerChannel, 1, error);
}

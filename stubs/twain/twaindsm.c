/*
 * Stand-in for a TWAIN 2.x data source manager (twaindsm.dll) with one virtual scanner source.
 * It answers the triplets TwainLib sends. Handles come from GlobalAlloc in the kernel32 stand-in,
 * as on Windows, and a 2.x manager hands out its memory entry points on DAT_ENTRYPOINT.
 *
 * Settings (environment variables, read when the manager is opened):
 *   TWAIN_STUB_PAGES    pages per acquisition (default 1)
 *   TWAIN_STUB_NO_RGB   when set, the source offers gray only
 *   TWAIN_STUB_OFFLINE  when set, CAP_DEVICEONLINE reports false
 *   TWAIN_STUB_DSM1     when set, behave as a 1.x manager: no DF_DSM2, no DAT_ENTRYPOINT
 *   TWAIN_STUB_MAX_DPI  top of the resolution range (default 1200)
 *   TWAIN_STUB_CANCEL   when set, the user closes the source's window: the first MSG_PROCESSEVENT
 *                       after MSG_ENABLEDS reports MSG_CLOSEDSREQ, and no page is made
 *   TWAIN_STUB_BUSY     when set, the source is in use by another application: MSG_OPENDS fails
 *   TWAIN_STUB_ABORT    when set, the user cancels each page while it is transferred:
 *                       DAT_IMAGENATIVEXFER returns TWRC_CANCEL
 *
 * From MSG_XFERREADY until no transfer is pending (MSG_ENDXFER, MSG_RESET) the source refuses
 * MSG_DISABLEDS, as a source in TWAIN states 6 and 7 does.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define TWRC_SUCCESS 0
#define TWRC_FAILURE 1
#define TWRC_CANCEL 3
#define TWRC_DSEVENT 4
#define TWRC_NOTDSEVENT 5
#define TWRC_XFERDONE 6

#define DG_CONTROL 0x1
#define DG_IMAGE 0x2
#define DF_DSM2 0x10000000

#define DAT_CAPABILITY 0x1
#define DAT_EVENT 0x2
#define DAT_IDENTITY 0x3
#define DAT_PARENT 0x4
#define DAT_PENDINGXFERS 0x5
#define DAT_USERINTERFACE 0x9
#define DAT_IMAGEINFO 0x101
#define DAT_IMAGELAYOUT 0x102
#define DAT_IMAGENATIVEXFER 0x104
#define DAT_ENTRYPOINT 0x403

#define MSG_GET 0x1
#define MSG_GETDEFAULT 0x3
#define MSG_SET 0x6
#define MSG_RESET 0x7
#define MSG_XFERREADY 0x101
#define MSG_CLOSEDSREQ 0x102
#define MSG_OPENDSM 0x301
#define MSG_CLOSEDSM 0x302
#define MSG_OPENDS 0x401
#define MSG_CLOSEDS 0x402
#define MSG_USERSELECT 0x403
#define MSG_DISABLEDS 0x501
#define MSG_ENABLEDS 0x502
#define MSG_PROCESSEVENT 0x601
#define MSG_ENDXFER 0x701

#define TWON_ENUMERATION 4
#define TWON_ONEVALUE 5
#define TWON_RANGE 6
#define TWTY_INT16 1
#define TWTY_UINT16 4
#define TWTY_BOOL 6
#define TWTY_FIX32 7

#define CAP_XFERCOUNT 0x0001
#define ICAP_PIXELTYPE 0x0101
#define ICAP_UNITS 0x0102
#define ICAP_XFERMECH 0x0103
#define CAP_DEVICEONLINE 0x100f
#define ICAP_XRESOLUTION 0x1118
#define ICAP_YRESOLUTION 0x1119
#define ICAP_PIXELFLAVOR 0x111f
#define ICAP_PLANARCHUNKY 0x1120
#define ICAP_XSCALING 0x1124
#define ICAP_YSCALING 0x1125
#define ICAP_BITDEPTH 0x112b

#define TWPT_BW 0
#define TWPT_GRAY 1
#define TWPT_RGB 2
#define TWUN_INCHES 0
#define TWUN_CENTIMETERS 1

#pragma pack(push, 2)
typedef struct { uint16_t MajorNum, MinorNum, Language, Country; char Info[34]; } TW_VERSION;
typedef struct {
    uint32_t Id;
    TW_VERSION Version;
    uint16_t ProtocolMajor, ProtocolMinor;
    uint32_t SupportedGroups;
    char Manufacturer[34], ProductFamily[34], ProductName[34];
} TW_IDENTITY;
typedef struct { uint16_t Cap, ConType; void *hContainer; } TW_CAPABILITY;
typedef struct { uint16_t ItemType; uint32_t Item; } TW_ONEVALUE;
typedef struct { uint16_t ItemType; uint32_t MinValue, MaxValue, StepSize, DefaultValue, CurrentValue; } TW_RANGE;
typedef struct { uint16_t ItemType; uint32_t NumItems, CurrentIndex, DefaultIndex; uint16_t ItemList[8]; } TW_ENUMERATION;
typedef struct { int16_t Whole; uint16_t Frac; } TW_FIX32;
typedef struct { TW_FIX32 Left, Top, Right, Bottom; } TW_FRAME;
typedef struct { TW_FRAME Frame; uint32_t DocumentNumber, PageNumber, FrameNumber; } TW_IMAGELAYOUT;
typedef struct {
    TW_FIX32 XResolution, YResolution;
    int32_t ImageWidth, ImageLength;
    int16_t SamplesPerPixel, BitsPerSample[8], BitsPerPixel;
    uint16_t Planar;
    int16_t PixelType;
    uint16_t Compression;
} TW_IMAGEINFO;
typedef struct { int16_t ShowUI, ModalUI; void *hParent; } TW_USERINTERFACE;
typedef struct { void *pEvent; uint16_t TWMessage; } TW_EVENT;
typedef struct { uint16_t Count; uint32_t EOJ; } TW_PENDINGXFERS;
typedef struct { uint32_t Size; void *DSM_Entry, *MemAllocate, *MemFree, *MemLock, *MemUnlock; } TW_ENTRYPOINT;
#pragma pack(pop)

typedef struct {
    uint32_t biSize;
    int32_t biWidth, biHeight;
    uint16_t biPlanes, biBitCount;
    uint32_t biCompression, biSizeImage;
    int32_t biXPelsPerMeter, biYPelsPerMeter;
    uint32_t biClrUsed, biClrImportant;
} BITMAPINFOHEADER;

/* The kernel32 stand-in's global memory, which the manager's memory entry points hand on to. */
extern void *GlobalAlloc(int flags, int size);
extern void *GlobalLock(void *handle);
extern int GlobalUnlock(void *handle);
extern void *GlobalFree(void *handle);

/* A capability: its container kind, its allowed values (enumerations) or range, its current value. */
typedef struct {
    uint16_t cap, conType, itemType;
    uint16_t items[4];
    uint32_t numItems;
    uint32_t min, max, step, def;
    uint32_t current;
} Capability;

static uint32_t appId;
static int sourceOpen, sourceEnabled, dsm1, cancel, busy, abortXfer, pages, pending, transferQueued, transferring;
static Capability caps[12];
static int numCaps;
static TW_IMAGELAYOUT layout;

static const TW_IDENTITY scanner = {
    0, { 1, 0, 2, 1, "1.0" }, 2, 3, DG_CONTROL | DG_IMAGE | DF_DSM2,
    "Stand-in", "Virtual Scanner", "Virtual Scanner"
};
#define SCANNER_ID 2

static uint32_t fix32(float value)
{
    int32_t fixed = (int32_t)(value * 65536.0 + 0.5);
    return ((uint32_t)(fixed & 0xffff) << 16) | ((uint32_t)fixed >> 16 & 0xffff);
}

static float fix32ToFloat(uint32_t value)
{
    return (int16_t)(value & 0xffff) + (value >> 16) / 65536.0f;
}

static float fix32StructToFloat(TW_FIX32 value)
{
    return value.Whole + value.Frac / 65536.0f;
}

static TW_FIX32 fix32Struct(float value)
{
    uint32_t raw = fix32(value);
    TW_FIX32 fix = { (int16_t)(raw & 0xffff), (uint16_t)(raw >> 16) };
    return fix;
}

static void addOneValue(uint16_t cap, uint16_t itemType, uint32_t value)
{
    Capability c = { .cap = cap, .conType = TWON_ONEVALUE, .itemType = itemType };
    c.current = c.def = value;
    caps[numCaps++] = c;
}

static void addEnumeration(uint16_t cap, const uint16_t *items, uint32_t numItems, uint32_t current)
{
    Capability c = { .cap = cap, .conType = TWON_ENUMERATION, .itemType = TWTY_UINT16 };
    memcpy(c.items, items, numItems * sizeof(uint16_t));
    c.numItems = numItems;
    c.current = c.def = current;
    caps[numCaps++] = c;
}

static void addRange(uint16_t cap, float min, float max, float current)
{
    Capability c = { .cap = cap, .conType = TWON_RANGE, .itemType = TWTY_FIX32 };
    c.min = fix32(min);
    c.max = fix32(max);
    c.step = fix32(1);
    c.current = c.def = fix32(current);
    caps[numCaps++] = c;
}

static Capability *findCap(uint16_t cap)
{
    for (int i = 0; i < numCaps; i++)
        if (caps[i].cap == cap)
            return &caps[i];
    return NULL;
}

static void resetSource(void)
{
    const char *setting = getenv("TWAIN_STUB_PAGES");
    pages = setting ? atoi(setting) : 1;
    setting = getenv("TWAIN_STUB_MAX_DPI");
    float maxDpi = setting ? (float)atof(setting) : 1200;
    static const uint16_t allTypes[] = { TWPT_BW, TWPT_GRAY, TWPT_RGB };
    static const uint16_t grayOnly[] = { TWPT_GRAY };
    static const uint16_t units[] = { TWUN_INCHES, TWUN_CENTIMETERS };
    static const uint16_t mechs[] = { 0, 2 };

    numCaps = 0;
    int noRgb = getenv("TWAIN_STUB_NO_RGB") != NULL;
    addEnumeration(ICAP_PIXELTYPE, noRgb ? grayOnly : allTypes, noRgb ? 1 : 3, noRgb ? TWPT_GRAY : TWPT_BW);
    addOneValue(ICAP_BITDEPTH, TWTY_UINT16, noRgb ? 8 : 1);
    addOneValue(ICAP_PLANARCHUNKY, TWTY_UINT16, 1);
    addOneValue(ICAP_PIXELFLAVOR, TWTY_UINT16, 1);
    addEnumeration(ICAP_UNITS, units, 2, TWUN_CENTIMETERS);
    addRange(ICAP_XRESOLUTION, 50, maxDpi, 100);
    addRange(ICAP_YRESOLUTION, 50, maxDpi, 100);
    addOneValue(ICAP_XSCALING, TWTY_FIX32, fix32(1));
    addOneValue(ICAP_YSCALING, TWTY_FIX32, fix32(1));
    addEnumeration(ICAP_XFERMECH, mechs, 2, 2);
    addOneValue(CAP_XFERCOUNT, TWTY_INT16, (uint16_t)pages);
    addOneValue(CAP_DEVICEONLINE, TWTY_BOOL, getenv("TWAIN_STUB_OFFLINE") ? 0 : 1);

    TW_IMAGELAYOUT initial = { { fix32Struct(0), fix32Struct(0), fix32Struct(1), fix32Struct(0.5f) }, 1, 1, 1 };
    layout = initial;
}

static int bitsFor(uint32_t pixelType)
{
    return pixelType == TWPT_RGB ? 24 : pixelType == TWPT_GRAY ? 8 : 1;
}

/* Builds the container MSG_GET answers with, in the kind the capability is kept as. */
static uint16_t getCapability(TW_CAPABILITY *data)
{
    Capability *c = findCap(data->Cap);
    if (!c)
        return TWRC_FAILURE;
    void *handle;
    if (c->conType == TWON_ENUMERATION) {
        handle = GlobalAlloc(0x42, 14 + c->numItems * 2);
        TW_ENUMERATION *e = GlobalLock(handle);
        e->ItemType = c->itemType;
        e->NumItems = c->numItems;
        for (uint32_t i = 0; i < c->numItems; i++) {
            e->ItemList[i] = c->items[i];
            if (c->items[i] == c->current)
                e->CurrentIndex = i;
            if (c->items[i] == c->def)
                e->DefaultIndex = i;
        }
    } else if (c->conType == TWON_RANGE) {
        handle = GlobalAlloc(0x42, sizeof(TW_RANGE));
        TW_RANGE r = { c->itemType, c->min, c->max, c->step, c->def, c->current };
        *(TW_RANGE *)GlobalLock(handle) = r;
    } else {
        handle = GlobalAlloc(0x42, sizeof(TW_ONEVALUE));
        TW_ONEVALUE v = { c->itemType, c->current };
        *(TW_ONEVALUE *)GlobalLock(handle) = v;
    }
    GlobalUnlock(handle);
    data->ConType = c->conType;
    data->hContainer = handle;
    return TWRC_SUCCESS;
}

/* Takes the value out of the container sent with MSG_SET and keeps it when the source allows it. */
static uint16_t setCapability(TW_CAPABILITY *data)
{
    Capability *c = findCap(data->Cap);
    if (!c || !data->hContainer)
        return TWRC_FAILURE;
    uint32_t value;
    void *p = GlobalLock(data->hContainer);
    if (data->ConType == TWON_ONEVALUE)
        value = ((TW_ONEVALUE *)p)->Item;
    else if (data->ConType == TWON_RANGE)
        value = ((TW_RANGE *)p)->CurrentValue;
    else if (data->ConType == TWON_ENUMERATION) {
        TW_ENUMERATION *e = p;
        value = e->CurrentIndex < e->NumItems ? e->ItemList[e->CurrentIndex] : 0xffffffff;
    } else
        value = 0xffffffff;
    GlobalUnlock(data->hContainer);

    int allowed = 0;
    if (c->conType == TWON_ENUMERATION) {
        for (uint32_t i = 0; i < c->numItems; i++)
            allowed |= c->items[i] == value;
    } else if (c->conType == TWON_RANGE) {
        allowed = fix32ToFloat(value) >= fix32ToFloat(c->min) && fix32ToFloat(value) <= fix32ToFloat(c->max);
    } else if (c->cap == ICAP_BITDEPTH) {
        allowed = value == (uint32_t)bitsFor(findCap(ICAP_PIXELTYPE)->current);
    } else if (c->cap == CAP_DEVICEONLINE) {
        allowed = 0;
    } else {
        allowed = 1;
    }
    if (!allowed)
        return TWRC_FAILURE;
    c->current = value;
    if (c->cap == ICAP_PIXELTYPE)
        findCap(ICAP_BITDEPTH)->current = bitsFor(value);
    return TWRC_SUCCESS;
}

/* Pixels per inch of the negotiated resolution, whatever the units. */
static float dotsPerInch(uint16_t cap)
{
    float resolution = fix32ToFloat(findCap(cap)->current);
    return findCap(ICAP_UNITS)->current == TWUN_CENTIMETERS ? resolution * 2.54f : resolution;
}

static void imageSize(int *width, int *height)
{
    float frameWidth = fix32StructToFloat(layout.Frame.Right) - fix32StructToFloat(layout.Frame.Left);
    float frameHeight = fix32StructToFloat(layout.Frame.Bottom) - fix32StructToFloat(layout.Frame.Top);
    *width = (int)(frameWidth * dotsPerInch(ICAP_XRESOLUTION) + 0.5f);
    *height = (int)(frameHeight * dotsPerInch(ICAP_YRESOLUTION) + 0.5f);
}

static uint16_t imageInfo(TW_IMAGEINFO *info)
{
    uint32_t pixelType = findCap(ICAP_PIXELTYPE)->current;
    int bits = bitsFor(pixelType);
    memset(info, 0, sizeof(*info));
    info->XResolution = fix32Struct(fix32ToFloat(findCap(ICAP_XRESOLUTION)->current));
    info->YResolution = fix32Struct(fix32ToFloat(findCap(ICAP_YRESOLUTION)->current));
    imageSize(&info->ImageWidth, &info->ImageLength);
    info->SamplesPerPixel = pixelType == TWPT_RGB ? 3 : 1;
    for (int i = 0; i < info->SamplesPerPixel; i++)
        info->BitsPerSample[i] = bits / info->SamplesPerPixel;
    info->BitsPerPixel = bits;
    info->Planar = (uint16_t)findCap(ICAP_PLANARCHUNKY)->current;
    info->PixelType = (int16_t)pixelType;
    return TWRC_SUCCESS;
}

/* One page as a DIB: header, a gray palette below 24 bits, then bottom-up rows padded to 4 bytes. */
static uint16_t nativeTransfer(void **handleOut)
{
    if (pending <= 0)
        return TWRC_FAILURE;
    if (abortXfer)
        return TWRC_CANCEL;
    int width, height;
    imageSize(&width, &height);
    int bits = bitsFor(findCap(ICAP_PIXELTYPE)->current);
    int colors = bits == 24 ? 0 : 1 << bits;
    int stride = ((width * bits + 31) / 32) * 4;
    int size = (int)sizeof(BITMAPINFOHEADER) + colors * 4 + stride * height;
    void *handle = GlobalAlloc(0x42, size);
    uint8_t *dib = GlobalLock(handle);
    BITMAPINFOHEADER header = { sizeof(BITMAPINFOHEADER), width, height, 1, (uint16_t)bits, 0,
                                (uint32_t)(stride * height), 0, 0, (uint32_t)colors, 0 };
    memcpy(dib, &header, sizeof(header));
    uint8_t *palette = dib + sizeof(header);
    for (int i = 0; i < colors; i++) {
        uint8_t level = (uint8_t)(i * 255 / (colors - 1));
        palette[i * 4] = palette[i * 4 + 1] = palette[i * 4 + 2] = level;
    }
    uint8_t *pixels = palette + colors * 4;
    for (int y = 0; y < height; y++)
        for (int x = 0; x < stride; x++)
            pixels[y * stride + x] = (uint8_t)(x + y);
    GlobalUnlock(handle);
    *handleOut = handle;
    return TWRC_XFERDONE;
}

static void *memAllocate(uint32_t size) { return GlobalAlloc(0x42, (int)size); }
static void memFree(void *handle) { GlobalFree(handle); }
static void *memLock(void *handle) { return GlobalLock(handle); }
static void memUnlock(void *handle) { GlobalUnlock(handle); }

uint16_t DSM_Entry(TW_IDENTITY *origin, TW_IDENTITY *dest, uint32_t dg, uint16_t dat, uint16_t msg, void *data);

static uint16_t managerTriplet(TW_IDENTITY *origin, uint16_t dat, uint16_t msg, void *data)
{
    if (dat == DAT_PARENT && msg == MSG_OPENDSM) {
        if (appId != 0)
            return TWRC_FAILURE;
        dsm1 = getenv("TWAIN_STUB_DSM1") != NULL;
        cancel = getenv("TWAIN_STUB_CANCEL") != NULL;
        busy = getenv("TWAIN_STUB_BUSY") != NULL;
        abortXfer = getenv("TWAIN_STUB_ABORT") != NULL;
        appId = 1;
        origin->Id = appId;
        if (!dsm1)
            origin->SupportedGroups |= DF_DSM2;
        resetSource();
        return TWRC_SUCCESS;
    }
    if (appId == 0 || origin->Id != appId)
        return TWRC_FAILURE;
    if (dat == DAT_PARENT && msg == MSG_CLOSEDSM) {
        if (sourceOpen)
            return TWRC_FAILURE;
        appId = 0;
        return TWRC_SUCCESS;
    }
    if (dat == DAT_ENTRYPOINT && msg == MSG_GET) {
        if (dsm1)
            return TWRC_FAILURE;
        TW_ENTRYPOINT *entry = data;
        entry->DSM_Entry = (void *)DSM_Entry;
        entry->MemAllocate = (void *)memAllocate;
        entry->MemFree = (void *)memFree;
        entry->MemLock = (void *)memLock;
        entry->MemUnlock = (void *)memUnlock;
        return TWRC_SUCCESS;
    }
    if (dat == DAT_IDENTITY && (msg == MSG_GETDEFAULT || msg == MSG_USERSELECT)) {
        TW_IDENTITY *source = data;
        *source = scanner;
        source->Id = SCANNER_ID;
        if (msg == MSG_USERSELECT)
            fprintf(stderr, "Select Source: [%s]\nSelected: %s\n", scanner.ProductName, scanner.ProductName);
        return TWRC_SUCCESS;
    }
    if (dat == DAT_IDENTITY && msg == MSG_OPENDS) {
        TW_IDENTITY *source = data;
        if (busy || sourceOpen || source->Id != SCANNER_ID)
            return TWRC_FAILURE;
        sourceOpen = 1;
        return TWRC_SUCCESS;
    }
    if (dat == DAT_IDENTITY && msg == MSG_CLOSEDS) {
        if (!sourceOpen || sourceEnabled)
            return TWRC_FAILURE;
        sourceOpen = 0;
        return TWRC_SUCCESS;
    }
    return TWRC_FAILURE;
}

static uint16_t sourceTriplet(uint16_t dat, uint16_t msg, void *data)
{
    if (dat == DAT_CAPABILITY && msg == MSG_GET)
        return getCapability(data);
    if (dat == DAT_CAPABILITY && msg == MSG_SET)
        return sourceEnabled ? TWRC_FAILURE : setCapability(data);
    if (dat == DAT_USERINTERFACE && msg == MSG_ENABLEDS) {
        if (sourceEnabled)
            return TWRC_FAILURE;
        Capability *count = findCap(CAP_XFERCOUNT);
        sourceEnabled = 1;
        pending = (int16_t)count->current > 0 ? (int16_t)count->current : pages;
        transferQueued = 1;
        return TWRC_SUCCESS;
    }
    if (dat == DAT_USERINTERFACE && msg == MSG_DISABLEDS) {
        if (!sourceEnabled || transferring)
            return TWRC_FAILURE;
        sourceEnabled = transferQueued = 0;
        return TWRC_SUCCESS;
    }
    if (dat == DAT_EVENT && msg == MSG_PROCESSEVENT) {
        TW_EVENT *event = data;
        if (!sourceEnabled || !transferQueued)
            return TWRC_NOTDSEVENT;
        transferQueued = 0;
        if (cancel)
            pending = 0;
        transferring = !cancel;
        event->TWMessage = cancel ? MSG_CLOSEDSREQ : MSG_XFERREADY;
        return TWRC_DSEVENT;
    }
    if (dat == DAT_IMAGEINFO && msg == MSG_GET)
        return imageInfo(data);
    if (dat == DAT_IMAGELAYOUT && msg == MSG_GET) {
        *(TW_IMAGELAYOUT *)data = layout;
        return TWRC_SUCCESS;
    }
    if (dat == DAT_IMAGELAYOUT && msg == MSG_SET) {
        if (sourceEnabled)
            return TWRC_FAILURE;
        layout = *(TW_IMAGELAYOUT *)data;
        return TWRC_SUCCESS;
    }
    if (dat == DAT_IMAGENATIVEXFER && msg == MSG_GET)
        return sourceEnabled ? nativeTransfer(data) : TWRC_FAILURE;
    if (dat == DAT_PENDINGXFERS && (msg == MSG_ENDXFER || msg == MSG_RESET)) {
        TW_PENDINGXFERS *xfers = data;
        pending = msg == MSG_RESET || pending <= 0 ? 0 : pending - 1;
        xfers->Count = (uint16_t)pending;
        transferring = pending > 0;
        return TWRC_SUCCESS;
    }
    return TWRC_FAILURE;
}

uint16_t DSM_Entry(TW_IDENTITY *origin, TW_IDENTITY *dest, uint32_t dg, uint16_t dat, uint16_t msg, void *data)
{
    (void)dg;
    if (!origin)
        return TWRC_FAILURE;
    if (!dest)
        return managerTriplet(origin, dat, msg, data);
    if (appId == 0 || origin->Id != appId || !sourceOpen || dest->Id != SCANNER_ID)
        return TWRC_FAILURE;
    return sourceTriplet(dat, msg, data);
}

/* Stand-in, not the vendor runtime: libCVCore.so stands in for the native core library "CVCore"
 * behind the CVCoreLib P/Invoke class (a small working replacement). It reports the last error
 * (CVCGetLastErrorW; the error itself is recorded per thread by libCVCImg's CvStubSetError) and
 * keeps the core objects (cvobject.h, released with ReleaseObject):
 * - composites: a stand-in image is the composite of purpose Image holding itself; CVCCreateComposite
 *   makes an empty one that holds a reference to each object inserted. Elements are lent out
 *   (CVCCompositeGetAt and CVCPlaneEnumGetAt take no reference for the caller).
 * - a stand-in image is also the enumeration of its planes (a point cloud of libCVCore3D is a plane
 *   enum too, but not enumerated here); a plane object points into the image's
 *   pixels and holds a reference to it. The planes of an image are kept here and let go (with their
 *   image) at the next enumeration once nothing else holds the image or its planes.
 * - a stand-in image with linear planes is a buffer over its pixel memory, a PFNC buffer where
 *   the planes form a PFNC layout (mono, RGB/BGR interleaved, RGB planar); nothing is compressed.
 * - cancellation tokens cancelled by their source; transformations (a kind and its coefficients),
 *   made by the other stand-ins through CvStubNewTransformation (CVCore2D's undistortion filters);
 *   the PFNC value names. */
#include <pthread.h>
#include <stdio.h>
#include <string.h>
#include "cvobject.h"
#include "cvcimg.h"

/* result: the last error code (0 if none). message NULL: *messageSize gets the size in UTF-16 units
 * including the terminator; else *messageSize is the buffer's size in units and the text is copied
 * (cut to fit, always terminated). Returns 0, or an error code for missing arguments. */
int CVCGetLastErrorW(int *result, uint16_t *message, intptr_t *messageSize) {
  if (!result || !messageSize) return E_PARAMETER;
  const char *text;
  *result = CvStubGetError(&text);
  return CvStubPutW(text, message, messageSize);
}

/* the CVCore object of type `destroy` behind h, else NULL */
static void *as(void *h, void (*destroy)(CvObject *)) {
  return cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == destroy ? h : NULL;
}

/* *o: the `what` behind h; 0, or an error code for another object or a missing argument */
static int object(void *h, void (*destroy)(CvObject *), const char *what, const void *arg, void *o) {
  if (!(*(void **)o = as(h, destroy))) return CvStubSetError(E_WRONGOBJ, "%p is no %s", h, what);
  return arg ? 0 : CvStubSetError(E_PARAMETER, "missing argument for %s %p", what, h);
}

/* ---- composites ---- */

enum { PURPOSE_IMAGE = 0 };
typedef struct { CvObject obj; int purpose, n, cap; void **items; } Composite;

static void destroyComposite(CvObject *o) {
  Composite *c = (Composite *)o;
  for (int i = 0; i < c->n; i++) ReleaseObject(&c->items[i]);
  free(c->items);
  free(c);
}

void *CVCCreateComposite(int purpose) {
  Composite *c = cvobj_alloc(sizeof(Composite), CVOBJ_KIND_OTHER, destroyComposite);
  if (!c) return CvStubSetError(E_MEMORY, "out of memory for a composite"), NULL;
  c->purpose = purpose;
  return c;
}

int CVCIsComposite(void *handle) { return IsImage(handle) || as(handle, destroyComposite); }

/* 0 for an image (its only element is itself), 1 for a composite, else an error code */
static int composite(void *h, Composite **c) {
  *c = as(h, destroyComposite);
  return IsImage(h) ? 0 : *c ? 1 : CvStubSetError(E_WRONGOBJ, "%p is no composite", h);
}

int CVCCompositeGetPurpose(void *handle, int *purpose) {
  Composite *c;
  int r = composite(handle, &c);
  if (r < 0 || !purpose) return r < 0 ? r : CvStubSetError(E_PARAMETER, "no purpose argument");
  *purpose = r ? c->purpose : PURPOSE_IMAGE;
  return 0;
}

int CVCCompositeGetCount(void *handle, int *count) {
  Composite *c;
  int r = composite(handle, &c);
  if (r < 0 || !count) return r < 0 ? r : CvStubSetError(E_PARAMETER, "no count argument");
  *count = r ? c->n : 1;
  return 0;
}

int CVCCompositeGetAt(void *handle, int index, void **element) {
  Composite *c;
  int r = composite(handle, &c);
  if (r < 0) return r;
  if (!element || index < 0 || index >= (r ? c->n : 1))
    return CvStubSetError(E_INDEX, "no element %d in composite %p", index, handle);
  *element = r ? c->items[index] : handle;
  return 0;
}

int CVCCompositeInsertAt(void *handle, int index, void *object) {
  Composite *c = as(handle, destroyComposite);
  if (!c) return CvStubSetError(IsImage(handle) ? E_NOTSUPPORTED : E_WRONGOBJ, "cannot insert into %p", handle);
  if (!cvobj_is(object, 0) || object == handle) return CvStubSetError(E_PARAMETER, "%p cannot be inserted", object);
  if (index < 0 || index > c->n) return CvStubSetError(E_INDEX, "index %d outside 0..%d", index, c->n);
  if (c->n == c->cap) {
    void **grown = realloc(c->items, (c->cap * 2 + 4) * sizeof(void *));
    if (!grown) return CvStubSetError(E_MEMORY, "out of memory for a composite");
    c->items = grown, c->cap = c->cap * 2 + 4;
  }
  memmove(c->items + index + 1, c->items + index, (c->n - index) * sizeof(void *));
  c->items[index] = object, c->n++;
  ShareObject(object);
  return 0;
}

int CVCCompositeRemoveAt(void *handle, int index) {
  Composite *c = as(handle, destroyComposite);
  if (!c) return CvStubSetError(IsImage(handle) ? E_NOTSUPPORTED : E_WRONGOBJ, "cannot remove from %p", handle);
  if (index < 0 || index >= c->n) return CvStubSetError(E_INDEX, "no element %d in composite %p", index, handle);
  void *gone = c->items[index];
  memmove(c->items + index, c->items + index + 1, (--c->n - index) * sizeof(void *));
  ReleaseObject(&gone);
  return 0;
}

/* ---- plane geometry of stand-in images ---- */

/* pixel (0, 0) of a plane and its fixed steps; 0, else an error code (no image, no plane, or a VPAT
 * without fixed steps) */
static int planeLinear(void *img, int plane, uint8_t **origin, intptr_t *xi, intptr_t *yi) {
  uint8_t *base;
  CvVpaEntry *v;
  if (!IsImage(img)) return CvStubSetError(E_NOIMAGE, "%p is no image", img);
  if (plane < 0 || plane >= ImageDimension(img)) return CvStubSetError(E_INVALIDPLANE, "no plane %d", plane);
  GetImageVPA(img, plane, (void **)&base, (void **)&v);
  int w = ImageWidth(img), h = ImageHeight(img);
  *origin = base + v[0].x + v[0].y;
  *xi = w > 1 ? v[1].x - v[0].x : BytesPerPixel(ImageDatatype(img, plane));
  *yi = h > 1 ? v[1].y - v[0].y : *xi * w;
  for (int i = 1; i < (w > h ? w : h); i++)
    if ((i < w && v[i].x - v[i - 1].x != *xi) || (i < h && v[i].y - v[i - 1].y != *yi))
      return CvStubSetError(E_NOTSUPPORTED, "plane %d has no fixed pixel steps", plane);
  return 0;
}

/* ---- planes: the image is the enumeration of its planes ---- */

typedef struct { CvObject obj; void *img; int index; } Plane;
typedef struct PlaneSet { void *img; int n; Plane **planes; struct PlaneSet *next; } PlaneSet;
static PlaneSet *planeSets;
static pthread_mutex_t planeLock = PTHREAD_MUTEX_INITIALIZER;

static void destroyPlane(CvObject *o) {
  ReleaseObject(&((Plane *)o)->img);
  free(o);
}

static void freeSet(PlaneSet *s) {
  for (int i = 0; i < s->n; i++) if (s->planes[i]) cvobj_release(s->planes[i]);
  free(s->planes);
  free(s);
}

/* the planes of img, made at the first call; sets that only this list holds are let go */
static PlaneSet *planesOf(void *img) {
  PlaneSet *found = NULL;
  for (PlaneSet **p = &planeSets; *p; ) {
    PlaneSet *s = *p;
    int unused = ((CvObject *)s->img)->refcount == s->n;
    for (int i = 0; i < s->n; i++) unused &= s->planes[i]->obj.refcount == 1;
    if (s->img == img) found = s, p = &s->next;
    else if (unused) *p = s->next, freeSet(s);
    else p = &s->next;
  }
  if (found) return found;
  PlaneSet *s = calloc(1, sizeof(PlaneSet));
  int n = ImageDimension(img);
  if (s && (s->planes = calloc(n, sizeof(Plane *)))) {
    s->img = img, s->n = n;
    for (int i = 0; i < n; i++) {
      Plane *pl = cvobj_alloc(sizeof(Plane), CVOBJ_KIND_OTHER, destroyPlane);
      if (!pl) { freeSet(s); return CvStubSetError(E_MEMORY, "out of memory for planes"), NULL; }
      ShareObject(img);
      pl->img = img, pl->index = i, s->planes[i] = pl;
    }
    s->next = planeSets, planeSets = s;
    return s;
  }
  free(s);
  return CvStubSetError(E_MEMORY, "out of memory for planes"), NULL;
}

/* a point cloud of the 3D core (CVCore3D.c) is one too */
int CVCIsPlaneEnum(void *handle) { return IsImage(handle) || cvobj_is(handle, CVOBJ_KIND_POINTCLOUD); }

int CVCPlaneEnumGetCount(void *handle, int *count) {
  if (!IsImage(handle) || !count) return CvStubSetError(E_WRONGOBJ, "%p is no plane enumeration", handle);
  *count = ImageDimension(handle);
  return 0;
}

int CVCPlaneEnumGetAt(void *handle, int index, void **plane) {
  if (!IsImage(handle) || !plane) return CvStubSetError(E_WRONGOBJ, "%p is no plane enumeration", handle);
  if (index < 0 || index >= ImageDimension(handle)) return CvStubSetError(E_INDEX, "no plane %d", index);
  pthread_mutex_lock(&planeLock);
  PlaneSet *s = planesOf(handle);
  *plane = s ? s->planes[index] : NULL;
  pthread_mutex_unlock(&planeLock);
  return s ? 0 : E_MEMORY;
}

int CVCIsPlane(void *handle) { return as(handle, destroyPlane) != NULL; }

/* mono for one plane, R, G, B for the first three of more, else undefined */
int CVCPlaneGetRole(void *handle, int *role) {
  enum { ROLE_UNDEFINED = -1, ROLE_MONO = 0, ROLE_RGB_R = 1 };
  Plane *p;
  int r = object(handle, destroyPlane, "plane", role, &p), n = r ? 0 : ImageDimension(p->img);
  if (!r) *role = n == 1 ? ROLE_MONO : n >= 3 && p->index < 3 ? ROLE_RGB_R + p->index : ROLE_UNDEFINED;
  return r;
}

int CVCPlaneGetDataType(void *handle, int *dataType) {
  Plane *p;
  int r = object(handle, destroyPlane, "plane", dataType, &p);
  if (!r) *dataType = ImageDatatype(p->img, p->index);
  return r;
}

int CVCPlaneGetBasePtr(void *handle, void **base) {
  Plane *p;
  intptr_t inc[2];
  int r = object(handle, destroyPlane, "plane", base, &p);
  return r ? r : planeLinear(p->img, p->index, (uint8_t **)base, &inc[0], &inc[1]);
}

int CVCPlaneGetRank(void *handle, int *rank) {
  Plane *p;
  int r = object(handle, destroyPlane, "plane", rank, &p);
  if (!r) *rank = 2;
  return r;
}

int CVCPlaneGetLength(void *handle, int dimension, int64_t *length) {
  Plane *p;
  int r = object(handle, destroyPlane, "plane", length, &p);
  if (!r && (dimension < 0 || dimension > 1)) r = CvStubSetError(E_PARAMETER, "no dimension %d", dimension);
  if (!r) *length = dimension ? ImageHeight(p->img) : ImageWidth(p->img);
  return r;
}

int CVCPlaneGetIncrement(void *handle, int dimension, intptr_t *increment) {
  Plane *p;
  uint8_t *o;
  intptr_t inc[2];
  int r = object(handle, destroyPlane, "plane", increment, &p);
  if (!r && (dimension < 0 || dimension > 1)) r = CvStubSetError(E_PARAMETER, "no dimension %d", dimension);
  if (!r && !(r = planeLinear(p->img, p->index, &o, &inc[0], &inc[1]))) *increment = inc[dimension];
  return r;
}

int CVCPlaneGetPixelPointer(void *object, int planeIndex, void **scan0, intptr_t *xInc, intptr_t *yInc) {
  if (!scan0 || !xInc || !yInc) return CvStubSetError(E_PARAMETER, "missing output argument");
  return planeLinear(object, planeIndex, (uint8_t **)scan0, xInc, yInc);
}

/* ---- PFNC value names ---- */

static const struct { uint32_t value; const char *name; } pfnc[] = {
  {0x01010037, "Mono1p"}, {0x01020038, "Mono2p"}, {0x01040039, "Mono4p"}, {0x01080001, "Mono8"},
  {0x01080002, "Mono8s"}, {0x01100003, "Mono10"}, {0x010a0046, "Mono10p"}, {0x01100005, "Mono12"},
  {0x010c0047, "Mono12p"}, {0x01100025, "Mono14"}, {0x01100007, "Mono16"}, {0x0108000b, "BayerBG8"},
  {0x0110000f, "BayerBG10"}, {0x010a0052, "BayerBG10p"}, {0x01100013, "BayerBG12"},
  {0x010c0053, "BayerBG12p"}, {0x01100031, "BayerBG16"}, {0x0108000a, "BayerGB8"},
  {0x0110000e, "BayerGB10"}, {0x010a0054, "BayerGB10p"}, {0x01100012, "BayerGB12"},
  {0x010c0055, "BayerGB12p"}, {0x01100030, "BayerGB16"}, {0x01080008, "BayerGR8"},
  {0x0110000c, "BayerGR10"}, {0x010a0056, "BayerGR10p"}, {0x01100010, "BayerGR12"},
  {0x010c0057, "BayerGR12p"}, {0x0110002e, "BayerGR16"}, {0x01080009, "BayerRG8"},
  {0x0110000d, "BayerRG10"}, {0x010a0058, "BayerRG10p"}, {0x01100011, "BayerRG12"},
  {0x010c0059, "BayerRG12p"}, {0x0110002f, "BayerRG16"}, {0x02200016, "RGBa8"},
  {0x0240005f, "RGBa10"}, {0x02280060, "RGBa10p"}, {0x02400061, "RGBa12"}, {0x02300062, "RGBa12p"},
  {0x02400063, "RGBa14"}, {0x02400064, "RGBa16"}, {0x02180014, "RGB8"}, {0x02180021, "RGB8_Planar"},
  {0x02300018, "RGB10"}, {0x02300022, "RGB10_Planar"}, {0x021e005c, "RGB10p"},
  {0x0220001d, "RGB10p32"}, {0x0230001a, "RGB12"}, {0x02300023, "RGB12_Planar"},
  {0x0224005d, "RGB12p"}, {0x0230005e, "RGB14"}, {0x02300033, "RGB16"}, {0x02300024, "RGB16_Planar"},
  {0x02100035, "RGB565p"}, {0x02200017, "BGRa8"}, {0x0240004c, "BGRa10"}, {0x0228004d, "BGRa10p"},
  {0x0240004e, "BGRa12"}, {0x0230004f, "BGRa12p"}, {0x02400050, "BGRa14"}, {0x02400051, "BGRa16"},
  {0x02180015, "BGR8"}, {0x02300019, "BGR10"}, {0x021e0048, "BGR10p"}, {0x0230001b, "BGR12"},
  {0x02240049, "BGR12p"}, {0x0230004a, "BGR14"}, {0x0230004b, "BGR16"}, {0x02100036, "BGR565p"},
  {0x010800c9, "R8"}, {0x010a00ca, "R10"}, {0x010c00cb, "R12"}, {0x011000cc, "R16"},
  {0x010800cd, "G8"}, {0x010a00ce, "G10"}, {0x010c00cf, "G12"}, {0x011000d0, "G16"},
  {0x010800d1, "B8"}, {0x010a00d2, "B10"}, {0x010c00d3, "B12"}, {0x011000d4, "B16"},
  {0x021800b2, "Coord3D_ABC8"}, {0x021800b3, "Coord3D_ABC8_Planar"}, {0x021e00db, "Coord3D_ABC10p"},
  {0x021e00dc, "Coord3D_ABC10p_Planar"}, {0x022400de, "Coord3D_ABC12p"},
  {0x022400df, "Coord3D_ABC12p_Planar"}, {0x023000b9, "Coord3D_ABC16"},
  {0x023000ba, "Coord3D_ABC16_Planar"}, {0x026000c0, "Coord3D_ABC32f"},
  {0x026000c1, "Coord3D_ABC32f_Planar"}, {0x021000b4, "Coord3D_AC8"},
  {0x021000b5, "Coord3D_AC8_Planar"}, {0x021400f0, "Coord3D_AC10p"},
  {0x021400f1, "Coord3D_AC10p_Planar"}, {0x021800f2, "Coord3D_AC12p"},
  {0x021800f3, "Coord3D_AC12p_Planar"}, {0x022000bb, "Coord3D_AC16"},
  {0x022000bc, "Coord3D_AC16_Planar"}, {0x024000c2, "Coord3D_AC32f"},
  {0x024000c3, "Coord3D_AC32f_Planar"}, {0x010800af, "Coord3D_A8"}, {0x010a00d5, "Coord3D_A10p"},
  {0x010c00d8, "Coord3D_A12p"}, {0x011000b6, "Coord3D_A16"}, {0x012000bd, "Coord3D_A32f"},
  {0x010800b0, "Coord3D_B8"}, {0x010a00d6, "Coord3D_B10p"}, {0x010c00d9, "Coord3D_B12p"},
  {0x011000b7, "Coord3D_B16"}, {0x012000be, "Coord3D_B32f"}, {0x010800b1, "Coord3D_C8"},
  {0x010a00d7, "Coord3D_C10p"}, {0x010c00da, "Coord3D_C12p"}, {0x011000b8, "Coord3D_C16"},
  {0x012000bf, "Coord3D_C32f"}, {0x010800c4, "Confidence1"}, {0x010100c5, "Confidence1p"},
  {0x010800c6, "Confidence8"}, {0x011000c7, "Confidence16"}, {0x012000c8, "Confidence32f"},
  {0x021000a6, "BiColorBGRG8"}, {0x022000a9, "BiColorBGRG10"}, {0x021400aa, "BiColorBGRG10p"},
  {0x022000ad, "BiColorBGRG12"}, {0x021800ae, "BiColorBGRG12p"}, {0x021000a5, "BiColorRGBG8"},
  {0x022000a7, "BiColorRGBG10"}, {0x021400a8, "BiColorRGBG10p"}, {0x022000ab, "BiColorRGBG12"},
  {0x021800ac, "BiColorRGBG12p"}, {0x01080067, "SCF1WBWG8"}, {0x01100068, "SCF1WBWG10"},
  {0x010a0069, "SCF1WBWG10p"}, {0x0110006a, "SCF1WBWG12"}, {0x010c006b, "SCF1WBWG12p"},
  {0x0110006c, "SCF1WBWG14"}, {0x0110006d, "SCF1WBWG16"}, {0x0108006e, "SCF1WGWB8"},
  {0x0110006f, "SCF1WGWB10"}, {0x010a0070, "SCF1WGWB10p"}, {0x01100071, "SCF1WGWB12"},
  {0x010c0072, "SCF1WGWB12p"}, {0x01100073, "SCF1WGWB14"}, {0x01100074, "SCF1WGWB16"},
  {0x01080075, "SCF1WGWR8"}, {0x01100076, "SCF1WGWR10"}, {0x010a0077, "SCF1WGWR10p"},
  {0x01100078, "SCF1WGWR12"}, {0x010c0079, "SCF1WGWR12p"}, {0x0110007a, "SCF1WGWR14"},
  {0x0110007b, "SCF1WGWR16"}, {0x0108007c, "SCF1WRWG8"}, {0x0110007d, "SCF1WRWG10"},
  {0x010a007e, "SCF1WRWG10p"}, {0x0110007f, "SCF1WRWG12"}, {0x010c0080, "SCF1WRWG12p"},
  {0x01100081, "SCF1WRWG14"}, {0x01100082, "SCF1WRWG16"}, {0x0218005b, "YCbCr8"},
  {0x0218003a, "YCbCr8_CbYCr"}, {0x02300083, "YCbCr10_CbYCr"}, {0x021e0084, "YCbCr10p_CbYCr"},
  {0x02300085, "YCbCr12_CbYCr"}, {0x02240086, "YCbCr12p_CbYCr"}, {0x020c005a, "YCbCr411_8"},
  {0x020c003c, "YCbCr411_8_CbYYCrYY"}, {0x0210003b, "YCbCr422_8"}, {0x02100043, "YCbCr422_8_CbYCrY"},
  {0x02200065, "YCbCr422_10"}, {0x02200099, "YCbCr422_10_CbYCrY"}, {0x02140087, "YCbCr422_10p"},
  {0x0214009a, "YCbCr422_10p_CbYCrY"}, {0x02200066, "YCbCr422_12"},
  {0x0220009b, "YCbCr422_12_CbYCrY"}, {0x02180088, "YCbCr422_12p"},
  {0x0218009c, "YCbCr422_12p_CbYCrY"}, {0x0218003d, "YCbCr601_8_CbYCr"},
  {0x02300089, "YCbCr601_10_CbYCr"}, {0x021e008a, "YCbCr601_10p_CbYCr"},
  {0x0230008b, "YCbCr601_12_CbYCr"}, {0x0224008c, "YCbCr601_12p_CbYCr"},
  {0x020c003f, "YCbCr601_411_8_CbYYCrYY"}, {0x0210003e, "YCbCr601_422_8"},
  {0x02100044, "YCbCr601_422_8_CbYCrY"}, {0x0220008d, "YCbCr601_422_10"},
  {0x0220009d, "YCbCr601_422_10_CbYCrY"}, {0x0214008e, "YCbCr601_422_10p"},
  {0x0214009e, "YCbCr601_422_10p_CbYCrY"}, {0x0220008f, "YCbCr601_422_12"},
  {0x0220009f, "YCbCr601_422_12_CbYCrY"}, {0x02180090, "YCbCr601_422_12p"},
  {0x021800a0, "YCbCr601_422_12p_CbYCrY"}, {0x02180040, "YCbCr709_8_CbYCr"},
  {0x02300091, "YCbCr709_10_CbYCr"}, {0x021e0092, "YCbCr709_10p_CbYCr"},
  {0x02300093, "YCbCr709_12_CbYCr"}, {0x02240094, "YCbCr709_12p_CbYCr"},
  {0x020c0042, "YCbCr709_411_8_CbYYCrYY"}, {0x02100041, "YCbCr709_422_8"},
  {0x02100045, "YCbCr709_422_8_CbYCrY"}, {0x02200095, "YCbCr709_422_10"},
  {0x022000a1, "YCbCr709_422_10_CbYCrY"}, {0x02140096, "YCbCr709_422_10p"},
  {0x021400a2, "YCbCr709_422_10p_CbYCrY"}, {0x02200097, "YCbCr709_422_12"},
  {0x022000a3, "YCbCr709_422_12_CbYCrY"}, {0x02180098, "YCbCr709_422_12p"},
  {0x021800a4, "YCbCr709_422_12p_CbYCrY"}, {0x021800f4, "YCbCr2020_8_CbYCr"},
  {0x023000f5, "YCbCr2020_10_CbYCr"}, {0x021e00f6, "YCbCr2020_10p_CbYCr"},
  {0x023000f7, "YCbCr2020_12_CbYCr"}, {0x022400f8, "YCbCr2020_12p_CbYCr"},
  {0x020c00f9, "YCbCr2020_411_8_CbYYCrYY"}, {0x021000fa, "YCbCr2020_422_8"},
  {0x021000fb, "YCbCr2020_422_8_CbYCrY"}, {0x022000fc, "YCbCr2020_422_10"},
  {0x022000fd, "YCbCr2020_422_10_CbYCrY"}, {0x021400fe, "YCbCr2020_422_10p"},
  {0x021400ff, "YCbCr2020_422_10p_CbYCrY"}, {0x02200100, "YCbCr2020_422_12"},
  {0x02200101, "YCbCr2020_422_12_CbYCrY"}, {0x02180102, "YCbCr2020_422_12p"},
  {0x02180103, "YCbCr2020_422_12p_CbYCrY"}, {0x02180020, "YUV8_UYV"},
  {0x020c001e, "YUV411_8_UYYVYY"}, {0x02100032, "YUV422_8"}, {0x0210001f, "YUV422_8_UYVY"},
  {0x010c0004, "Mono10Packed"}, {0x010c0006, "Mono12Packed"}, {0x010c0029, "BayerBG10Packed"},
  {0x010c002d, "BayerBG12Packed"}, {0x010c0028, "BayerGB10Packed"}, {0x010c002c, "BayerGB12Packed"},
  {0x010c0026, "BayerGR10Packed"}, {0x010c002a, "BayerGR12Packed"}, {0x010c0027, "BayerRG10Packed"},
  {0x010c002b, "BayerRG12Packed"}, {0x0220001c, "RGB10V1Packed"}, {0x02240034, "RGB12V1Packed"},
};

static const char *pfncName(uint32_t value) {
  for (size_t i = 0; i < sizeof pfnc / sizeof *pfnc; i++) if (pfnc[i].value == value) return pfnc[i].name;
  return NULL;
}

static uint32_t pfncValue(const char *name) {
  for (size_t i = 0; i < sizeof pfnc / sizeof *pfnc; i++) if (!strcmp(pfnc[i].name, name)) return pfnc[i].value;
  return 0;
}

int CVCGetPFNCValueName(uint32_t format, char *name, intptr_t *length) {
  const char *s = pfncName(format);
  return s ? CvStubPutA(s, name, length) : CvStubSetError(E_PARAMETER, "unknown PFNC value 0x%08x", format);
}

int CVCGetPFNCValueNameW(uint32_t format, uint16_t *name, intptr_t *length) {
  const char *s = pfncName(format);
  return s ? CvStubPutW(s, name, length) : CvStubSetError(E_PARAMETER, "unknown PFNC value 0x%08x", format);
}

/* ---- buffers: a stand-in image with linear planes over its pixel memory ---- */

typedef struct { uint8_t *lo, *hi, *origin[4]; intptr_t xi, yi; int n, planar; uint32_t pfnc; } BufferView;

/* the memory span of the image's planes and its PFNC layout (0 if none); 0 or an error code */
static int bufferView(void *img, BufferView *b) {
  intptr_t xi, yi;
  uint8_t *o;
  char name[32];
  if (!IsImage(img)) return CvStubSetError(E_WRONGOBJ, "%p is no buffer", img);
  memset(b, 0, sizeof *b);
  b->n = ImageDimension(img);
  int dt = ImageDatatype(img, 0), bpp = BytesPerPixel(dt), w = ImageWidth(img), h = ImageHeight(img);
  int same = 1, bits = BitsPerPixel(dt);
  for (int p = 0; p < b->n; p++) {
    int r = planeLinear(img, p, &o, &xi, &yi);
    if (r) return r;
    uint8_t *a = o + (xi < 0 ? (w - 1) * xi : 0) + (yi < 0 ? (h - 1) * yi : 0);
    uint8_t *z = o + (xi > 0 ? (w - 1) * xi : 0) + (yi > 0 ? (h - 1) * yi : 0) + BytesPerPixel(ImageDatatype(img, p));
    if (!p || a < b->lo) b->lo = a;
    if (!p || z > b->hi) b->hi = z;
    if (p < 4) b->origin[p] = o;
    if (!p) b->xi = xi, b->yi = yi;
    same &= ImageDatatype(img, p) == dt && xi == b->xi && yi == b->yi;
  }
  /* PFNC: mono, RGB(a)/BGR(a) interleaved (one pixel of all planes per x step) or RGB planar */
  int depth = bits <= 8 ? 8 : bits <= 10 ? 10 : bits <= 12 ? 12 : bits <= 14 ? 14 : 16;
  int rgb = same && (b->n == 3 || b->n == 4) && b->xi == b->n * bpp, bgr = rgb;
  for (int p = 1; rgb && p < b->n; p++) {
    rgb &= b->origin[p] == b->origin[0] + p * bpp;
    bgr &= b->origin[p] == b->origin[0] + (p < 3 ? -p : 1) * bpp; /* B G R (A) in memory */
  }
  b->planar = same && b->n == 3 && b->xi == bpp && b->origin[2] - b->origin[1] == b->origin[1] - b->origin[0];
  if (!same || (dt & (CVDT_FLOAT | CVDT_SIGNED)) || bits > 16) return 0;
  if (b->n == 1) snprintf(name, sizeof name, "Mono%d", depth);
  else if (rgb || bgr) snprintf(name, sizeof name, "%s%s%d", rgb ? "RGB" : "BGR", b->n == 4 ? "a" : "", depth);
  else if (b->planar) snprintf(name, sizeof name, "RGB%d_Planar", depth);
  else return 0;
  b->pfnc = pfncValue(name);
  return 0;
}

int CVCIsBuffer(void *handle) { BufferView b; return IsImage(handle) && !bufferView(handle, &b); }

int CVCIsPfncBuffer(void *handle) { BufferView b; return IsImage(handle) && !bufferView(handle, &b) && b.pfnc; }

int CVCIsCompressedPfncBuffer(void *handle) { (void)handle; return 0; }

int CVCBufferGetCompressedType(void *handle, int *type) {
  (void)type;
  return CvStubSetError(E_WRONGOBJ, "%p is no compressed buffer", handle);
}

int CVCBufferGetBasePtr(void *handle, void **base) {
  BufferView b;
  int r = base ? bufferView(handle, &b) : CvStubSetError(E_PARAMETER, "no base argument");
  if (!r) *base = b.lo;
  return r;
}

int CVCBufferGetSize(void *handle, size_t *size) {
  BufferView b;
  int r = size ? bufferView(handle, &b) : CvStubSetError(E_PARAMETER, "no size argument");
  if (!r) *size = b.hi - b.lo;
  return r;
}

int CVCBufferGetCapacity(void *handle, size_t *capacity) { return CVCBufferGetSize(handle, capacity); }

/* the view of a PFNC buffer, else an error code */
static int pfncView(void *handle, BufferView *b, void *out) {
  int r = out ? bufferView(handle, b) : CvStubSetError(E_PARAMETER, "missing output argument");
  return r ? r : b->pfnc ? 0 : CvStubSetError(E_WRONGOBJ, "%p has no PFNC layout", handle);
}

int CVCBufferGetPFNCValue(void *handle, uint32_t *format) {
  BufferView b;
  int r = pfncView(handle, &b, format);
  if (!r) *format = b.pfnc;
  return r;
}

/* x, y and (planar) the planes */
int CVCBufferGetRank(void *handle, int *rank) {
  BufferView b;
  int r = pfncView(handle, &b, rank);
  if (!r) *rank = b.planar ? 3 : 2;
  return r;
}

int CVCBufferGetLength(void *handle, int dimension, int64_t *length) {
  BufferView b;
  int r = pfncView(handle, &b, length);
  if (!r && (dimension < 0 || dimension > 1 + b.planar)) r = CvStubSetError(E_PARAMETER, "no dimension %d", dimension);
  if (!r) *length = dimension == 0 ? ImageWidth(handle) : dimension == 1 ? ImageHeight(handle) : b.n;
  return r;
}

int CVCBufferGetIncrement(void *handle, int dimension, intptr_t *increment) {
  BufferView b;
  int r = pfncView(handle, &b, increment);
  if (!r && (dimension < 0 || dimension > 1 + b.planar)) r = CvStubSetError(E_PARAMETER, "no dimension %d", dimension);
  if (!r) *increment = dimension == 0 ? b.xi : dimension == 1 ? b.yi : b.origin[1] - b.origin[0];
  return r;
}

/* ---- cancellation: a token cancelled by its source ---- */

typedef struct { CvObject obj; int cancelled; } Token;
typedef struct { CvObject obj; Token *token; } TokenSource;

static void destroyToken(CvObject *o) { free(o); }
static void destroySource(CvObject *o) { cvobj_release(((TokenSource *)o)->token); free(o); }

int CVCCreateCancellationToken(void **source, void **token) {
  if (!source || !token) return CvStubSetError(E_PARAMETER, "missing output argument");
  TokenSource *s = cvobj_alloc(sizeof(TokenSource), CVOBJ_KIND_OTHER, destroySource);
  Token *t = cvobj_alloc(sizeof(Token), CVOBJ_KIND_OTHER, destroyToken);
  if (!s || !t) { free(s); free(t); return CvStubSetError(E_MEMORY, "out of memory for a token"); }
  s->token = t;
  cvobj_share(t); /* one for the source, one for the caller */
  *source = s, *token = t;
  return 0;
}

int CVCCancellationTokenSourceCancel(void *source) {
  TokenSource *s;
  int r = object(source, destroySource, "cancellation token source", source, &s);
  if (!r) __atomic_store_n(&s->token->cancelled, 1, __ATOMIC_SEQ_CST);
  return r;
}

int CVCCancellationTokenIsCanceled(void *token, int *state) {
  Token *t;
  int r = object(token, destroyToken, "cancellation token", state, &t);
  if (!r) *state = __atomic_load_n(&t->cancelled, __ATOMIC_SEQ_CST);
  return r;
}

/* ---- transformations: a kind (Matrix2x2, AffineMatrix3x2, Matrix3x3, AffineMatrix4x3, Matrix4x4,
 * PerspectiveWarp) and its coefficients, row by row; a tail of the maker's data follows ---- */

static const int coefficientCount[] = {4, 6, 9, 12, 16, 8};
typedef struct {
  CvObject obj;
  int kind;
  double c[16];
  void (*fini)(void *tail);
  max_align_t tail[];
} Transformation;

static void destroyTransformation(CvObject *o) {
  Transformation *t = (Transformation *)o;
  if (t->fini) t->fini(t->tail);
  free(t);
}

/* for the other stand-ins: a transformation with `tail` bytes of their own (zeroed, handed to fini
 * before it is freed); NULL with an error for an unknown kind */
void *CvStubNewTransformation(int kind, const double *coefficients, size_t tail, void (*fini)(void *tail)) {
  if (kind < 0 || kind > 5) return CvStubSetError(E_PARAMETER, "unknown transformation kind %d", kind), NULL;
  Transformation *t = cvobj_alloc(sizeof(Transformation) + tail, CVOBJ_KIND_OTHER, destroyTransformation);
  if (!t) return CvStubSetError(E_MEMORY, "out of memory for a transformation"), NULL;
  t->kind = kind, t->fini = fini;
  memcpy(t->c, coefficients, coefficientCount[kind] * sizeof(double));
  return t;
}

/* the coefficients and the tail of a transformation, NULL for other objects */
const double *CvStubTransformationCoefficients(void *handle) {
  Transformation *t = as(handle, destroyTransformation);
  return t ? t->c : NULL;
}

void *CvStubTransformationTail(void *handle) {
  Transformation *t = as(handle, destroyTransformation);
  return t ? t->tail : NULL;
}

int CVCIsTransformation(void *handle) { return as(handle, destroyTransformation) != NULL; }

int CVCTGetKind(void *handle, int *kind) {
  Transformation *t;
  int r = object(handle, destroyTransformation, "transformation", kind, &t);
  if (!r) *kind = t->kind;
  return r;
}

int CVCTGetCoefficientCount(void *handle, int *count) {
  Transformation *t;
  int r = object(handle, destroyTransformation, "transformation", count, &t);
  if (!r) *count = coefficientCount[t->kind];
  return r;
}

int CVCTGetCoefficients(void *handle, double *coefficients) {
  Transformation *t;
  int r = object(handle, destroyTransformation, "transformation", coefficients, &t);
  if (!r) memcpy(coefficients, t->c, coefficientCount[t->kind] * sizeof(double));
  return r;
}

int CVCTSetCoefficients(void *handle, const double *coefficients) {
  Transformation *t;
  int r = object(handle, destroyTransformation, "transformation", coefficients, &t);
  if (!r) memcpy(t->c, coefficients, coefficientCount[t->kind] * sizeof(double));
  return r;
}

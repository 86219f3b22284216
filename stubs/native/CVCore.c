/* Stand-in, not the vendor runtime: libCVCore.so stands in for the native core library "CVCore"
 * behind the CVCoreLib P/Invoke class, with only the last-error text (CVCGetLastErrorW) and the
 * composite view of a plain image: a composite of purpose Image whose one element is the image
 * itself, the plane enum test for point clouds (asked of libCVCore3D) and PFNC value names. The error itself is
 * recorded per thread by the stand-ins in libCVCImg (CvStubSetError). */
#include <dlfcn.h>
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

/* ---- composites: a stand-in image is the composite of purpose Image holding itself ---- */

enum { PURPOSE_IMAGE = 0 };

int CVCIsComposite(void *handle) { return IsImage(handle); }

int CVCCompositeGetPurpose(void *composite, int *purpose) {
  if (!IsImage(composite) || !purpose) return CvStubSetError(E_PARAMETER, "%p is no composite", composite);
  *purpose = PURPOSE_IMAGE;
  return 0;
}

int CVCCompositeGetCount(void *composite, int *count) {
  if (!IsImage(composite) || !count) return CvStubSetError(E_PARAMETER, "%p is no composite", composite);
  *count = 1;
  return 0;
}

/* the element is not shared: the caller takes its own reference if it keeps it */
int CVCCompositeGetAt(void *composite, int index, void **element) {
  if (!IsImage(composite) || !element || index != 0)
    return CvStubSetError(E_PARAMETER, "no element %d in composite %p", index, composite);
  *element = composite;
  return 0;
}

/* ---- plane enums: a point cloud of the 3D core (libCVCore3D, CVCore3D.c) is one ---- */

int CVCIsPlaneEnum(void *handle) {
  static int (*numPoints)(void *, int64_t *);
  if (!numPoints) {
    void *lib = dlopen("libCVCore3D.so", RTLD_NOW);
    numPoints = lib ? (int (*)(void *, int64_t *))dlsym(lib, "CVC3DPointCloudGetNumPoints") : NULL;
  }
  int64_t n;
  return cvobj_is(handle, CVOBJ_KIND_OTHER) && numPoints && numPoints(handle, &n) >= 0;
}

/* ---- PFNC value names: the formats 034 PfncFormatValue.From gives for a colour model and data
 * type; other values are unknown here (E_PARAMETER). Size-then-fill, as CVCGetLastErrorW. ---- */

static const struct { uint32_t value; const char *name; } pfncNames[] = {
  {0x01080001, "Mono8"}, {0x01080002, "Mono8s"}, {0x01100003, "Mono10"}, {0x01100005, "Mono12"},
  {0x01100025, "Mono14"}, {0x01100007, "Mono16"}, {0x02180014, "RGB8"}, {0x02300018, "RGB10"},
  {0x0230001a, "RGB12"}, {0x0230005e, "RGB14"}, {0x02300033, "RGB16"}, {0x02180020, "YUV8_UYV"},
  {0x0218005b, "YCbCr8"}};

static const char *pfncName(uint32_t value) {
  for (size_t i = 0; i < sizeof pfncNames / sizeof *pfncNames; i++)
    if (pfncNames[i].value == value) return pfncNames[i].name;
  CvStubSetError(E_PARAMETER, "no name known for PFNC value 0x%08x", value);
  return NULL;
}

int CVCGetPFNCValueName(uint32_t value, char *name, intptr_t *size) {
  const char *s = pfncName(value);
  return s ? CvStubPutA(s, name, size) : E_PARAMETER;
}

int CVCGetPFNCValueNameW(uint32_t value, uint16_t *name, intptr_t *size) {
  const char *s = pfncName(value);
  return s ? CvStubPutW(s, name, size) : E_PARAMETER;
}

/* Stand-in, not the vendor runtime: libCVCore.so stands in for the native core library "CVCore"
 * behind the CVCoreLib P/Invoke class, with only the last-error text (CVCGetLastErrorW) and the
 * composite view of a plain image: a composite of purpose Image whose one element is the image
 * itself. The error itself is recorded per thread by the stand-ins in libCVCImg (CvStubSetError). */
#include <stdint.h>
#include <stdlib.h>
#include "cvcimg.h"

#define E_PARAMETER ((int)0x80000002)

/* UTF-8 to UTF-16 units: with out NULL returns the count, else writes whole characters into at
 * most max units and returns the units written */
static size_t toUtf16(const char *s, uint16_t *out, size_t max) {
  size_t n = 0;
  for (const unsigned char *p = (const unsigned char *)s; *p;) {
    uint32_t c = *p++;
    int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
    c &= more ? 0x3F >> more : 0x7F;
    while (more-- && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 0x3F);
    int units = c >= 0x10000 ? 2 : 1;
    if (out && n + units > max) break;
    if (out && units == 2) out[n] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10)), out[n + 1] = (uint16_t)(0xDC00 + (c & 0x3FF));
    else if (out) out[n] = (uint16_t)c;
    n += units;
  }
  return n;
}

/* result: the last error code (0 if none). message NULL: *messageSize gets the size in UTF-16 units
 * including the terminator; else *messageSize is the buffer's size in units and the text is copied
 * (cut to fit, always terminated). Returns 0, or an error code for missing arguments. */
int CVCGetLastErrorW(int *result, uint16_t *message, int64_t *messageSize) {
  if (!result || !messageSize) return E_PARAMETER;
  const char *text;
  *result = CvStubGetError(&text);
  size_t need = toUtf16(text, NULL, 0) + 1;
  if (message && *messageSize > 0) {
    message[toUtf16(text, message, (size_t)*messageSize - 1)] = 0;
  }
  *messageSize = (int64_t)need;
  return 0;
}

/* ---- composites: a stand-in image is the composite of purpose Image holding itself ---- */

enum { PURPOSE_IMAGE = 0 };

int CVCIsComposite(void *handle) { return IsImage(handle); }

int CVCCompositeGetPurpose(void *composite, int *purpose) {
  if (!IsImage(composite) || !purpose) return CvStubSetError(E_PARAMETER, "%p is no composite", composite), E_PARAMETER;
  *purpose = PURPOSE_IMAGE;
  return 0;
}

int CVCCompositeGetCount(void *composite, int *count) {
  if (!IsImage(composite) || !count) return CvStubSetError(E_PARAMETER, "%p is no composite", composite), E_PARAMETER;
  *count = 1;
  return 0;
}

/* the element is not shared: the caller takes its own reference if it keeps it */
int CVCCompositeGetAt(void *composite, int index, void **element) {
  if (!IsImage(composite) || !element || index != 0)
    return CvStubSetError(E_PARAMETER, "no element %d in composite %p", index, composite), E_PARAMETER;
  *element = composite;
  return 0;
}

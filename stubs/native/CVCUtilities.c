/* Stand-in, not the vendor runtime: libCVCUtilities.so stands in for the native utilities library
 * "CVCUtilities" behind the UtilitiesLib P/Invoke class, with only its VPAT analysis: linear access
 * (base pointer and increments) and the x/y VPAT layout of an image plane. It reads the VPAT that
 * libCVCImg hands out (GetImageVPA), so a changed table is seen as it is. It also reports the
 * system's default acquisition timeout (GetDefaultTimeout). */
#include "cvcimg.h"

/* 0 and the plane's table, -1 for no image, -2 for an invalid plane */
static int planeVpat(void *img, int plane, uint8_t **base, CvVpaEntry **vpat, int *bpp) {
  if (!IsImage(img)) return -1;
  if (plane < 0 || plane >= ImageDimension(img)) return -2;
  GetImageVPA(img, plane, (void **)base, (void **)vpat);
  *bpp = BytesPerPixel(ImageDatatype(img, plane));
  return 0;
}

/* the constant step of the x (dir 0) or y (dir 1) offsets over count entries, 0 if none */
static intptr_t step(const CvVpaEntry *v, int count, int dir) {
  intptr_t inc = dir ? v[1].y - v[0].y : v[1].x - v[0].x;
  for (int i = 1; i < count; i++)
    if ((dir ? v[i].y - v[i - 1].y : v[i].x - v[i - 1].x) != inc) return 0;
  return inc;
}

/* 1: step of one pixel's bytes, 2: other fixed step, 0: no fixed step; -1/-2 as planeVpat */
int AnalyseXVPAT(void *img, int plane, intptr_t *increment) {
  uint8_t *base; CvVpaEntry *v; int bpp, r = planeVpat(img, plane, &base, &v, &bpp);
  intptr_t inc = r ? 0 : step(v, ImageWidth(img), 0);
  if (increment) *increment = inc;
  return r ? r : inc == 0 ? 0 : inc == bpp ? 1 : 2;
}

/* 1: step of one packed line, 2: other positive fixed step, 3: negative (bottom-up), 0: none */
int AnalyseYVPAT(void *img, int plane, intptr_t *increment) {
  uint8_t *base; CvVpaEntry *v; int bpp, r = planeVpat(img, plane, &base, &v, &bpp);
  intptr_t inc = r ? 0 : step(v, ImageHeight(img), 1);
  if (increment) *increment = inc;
  return r ? r : inc == 0 ? 0 : inc == (intptr_t)bpp * ImageWidth(img) ? 1 : inc > 0 ? 2 : 3;
}

int GetLinearAccess(void *img, int plane, void **baseAddress, intptr_t *xInc, intptr_t *yInc) {
  uint8_t *base; CvVpaEntry *v; int bpp;
  intptr_t xi, yi;
  if (planeVpat(img, plane, &base, &v, &bpp) || AnalyseXVPAT(img, plane, &xi) <= 0 ||
      AnalyseYVPAT(img, plane, &yi) <= 0) {
    CvStubSetError(IsImage(img) ? E_INVALIDPLANE : E_NOIMAGE, "no linear access to plane %d", plane);
    return 0;
  }
  if (baseAddress) *baseAddress = base + v[0].x + v[0].y;
  if (xInc) *xInc = xi;
  if (yInc) *yInc = yi;
  return 1;
}

/* the system-wide default acquisition timeout in ms; there is no settings store, so it is the
 * runtime's default of 10 s (the simulated camera's own start value, CVCDriver.c) */
int GetDefaultTimeout(int *ms) {
  if (!ms) return 0;
  *ms = 10000;
  return 1;
}

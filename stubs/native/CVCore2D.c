/* Stand-in, not the vendor runtime: libCVCore2D.so stands in for the native 2D core library
 * "CVCore2D" behind the Core2DLib P/Invoke class (a small working replacement): lens undistortion.
 * The calibration data is text naming the pinhole model with radial and tangential distortion:
 * fx, fy, cx, cy (pixels, required), k1, k2, k3, p1, p2 (0 if left out), each as `name=value` or
 * `"name": value` (so key=value lists and JSON both do). A filter is a CVCore transformation of kind
 * Matrix3x3 whose coefficients are the camera matrix (fx s cx / 0 fy cy / 0 0 1; libCVCore's
 * CvStubNewTransformation), so the matrix can be read and changed through CVCore. Running the
 * filter resamples the image bilinearly: each target pixel takes the source at its distorted
 * position (black outside); with crop the target is cut to the rectangle whose pixels all come from
 * inside the source. The thread count is not used: one thread does the work. */
#include <ctype.h>
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include "cvobject.h"
#include "cvcimg.h"

/* libCVCore */
void *CvStubNewTransformation(int kind, const double *coefficients, size_t tail, void (*fini)(void *tail));
const double *CvStubTransformationCoefficients(void *handle);
void *CvStubTransformationTail(void *handle);

enum { KIND_MATRIX3X3 = 2 };
typedef struct { double k1, k2, k3, p1, p2; int width, height, x0, y0, outWidth, outHeight; } Undistortion;

/* the number after `key` (a whole word, then an optional quote, '=' or ':'); 0 if not there */
static int field(const char *text, const char *key, double *value) {
  size_t n = strlen(key);
  for (const char *p = strstr(text, key); p; p = strstr(p + 1, key)) {
    const char *q = p + n, *after;
    if ((p > text && (isalnum((unsigned char)p[-1]) || p[-1] == '_')) || isalnum((unsigned char)*q) || *q == '_') continue;
    q += *q == '"' || *q == '\'';
    while (isspace((unsigned char)*q)) q++;
    if (*q != '=' && *q != ':') continue;
    double v = strtod(q + 1, (char **)&after);
    if (after != q + 1) return *value = v, 1;
  }
  return 0;
}

/* a filter for width x height images (0 x 0: points only), the camera matrix from the text */
static int createFilter(const char *text, int width, int height, void **filter) {
  double fx, fy, cx, cy;
  if (!filter) return CvStubSetError(E_PARAMETER, "no filter argument");
  *filter = NULL;
  if (!text || !field(text, "fx", &fx) || !field(text, "fy", &fy) || !field(text, "cx", &cx) || !field(text, "cy", &cy))
    return CvStubSetError(E_PARAMETER, "calibration data lacks fx, fy, cx or cy");
  if (fx == 0 || fy == 0) return CvStubSetError(E_PARAMETER, "focal length fx or fy is 0");
  const double k[9] = {fx, 0, cx, 0, fy, cy, 0, 0, 1};
  void *t = CvStubNewTransformation(KIND_MATRIX3X3, k, sizeof(Undistortion), NULL);
  if (!t) return CvStubGetError(NULL);
  Undistortion *u = CvStubTransformationTail(t);
  field(text, "k1", &u->k1), field(text, "k2", &u->k2), field(text, "k3", &u->k3);
  field(text, "p1", &u->p1), field(text, "p2", &u->p2);
  u->width = u->outWidth = width, u->height = u->outHeight = height;
  *filter = t;
  return 0;
}

/* the source position of target pixel (x, y) of the uncut frame */
static void distort(const double *k, const Undistortion *u, double x, double y, double *sx, double *sy) {
  double yn = (y - k[5]) / k[4], xn = (x - k[2] - k[1] * yn) / k[0], r2 = xn * xn + yn * yn;
  double radial = 1 + r2 * (u->k1 + r2 * (u->k2 + r2 * u->k3));
  double xd = xn * radial + 2 * u->p1 * xn * yn + u->p2 * (r2 + 2 * xn * xn);
  double yd = yn * radial + u->p1 * (r2 + 2 * yn * yn) + 2 * u->p2 * xn * yn;
  *sx = k[0] * xd + k[1] * yd + k[2], *sy = k[4] * yd + k[5];
}

static int inside(const double *k, const Undistortion *u, int x, int y) {
  double sx, sy;
  distort(k, u, x, y, &sx, &sy);
  return sx >= 0 && sy >= 0 && sx <= u->width - 1 && sy <= u->height - 1;
}

/* cut the target to the rectangle whose border pixels all come from inside the source: each side
 * with a pixel from outside moves in by one until none has */
static void crop(const double *k, Undistortion *u) {
  int x0 = 0, y0 = 0, x1 = u->width - 1, y1 = u->height - 1, moved = 1;
  while (moved && x0 <= x1 && y0 <= y1) {
    int top = 0, bottom = 0, left = 0, right = 0;
    for (int x = x0; x <= x1; x++) top |= !inside(k, u, x, y0), bottom |= !inside(k, u, x, y1);
    for (int y = y0; y <= y1; y++) left |= !inside(k, u, x0, y), right |= !inside(k, u, x1, y);
    y0 += top, y1 -= bottom, x0 += left, x1 -= right;
    moved = top | bottom | left | right;
  }
  u->x0 = x0, u->y0 = y0, u->outWidth = x1 >= x0 ? x1 - x0 + 1 : 0, u->outHeight = y1 >= y0 ? y1 - y0 + 1 : 0;
}

int CVC2DCreateUndistortionFilter(const char *calibrationData, int imageWidth, int imageHeight, int cropToValid,
                                  int interpolation, void **filter, int *outWidth, int *outHeight) {
  enum { INTER_BILINEAR = 1 };
  if (imageWidth < 1 || imageHeight < 1) return CvStubSetError(E_PARAMETER, "invalid image size %d x %d", imageWidth, imageHeight);
  if (interpolation != INTER_BILINEAR) return CvStubSetError(E_NOTSUPPORTED, "interpolation mode %d", interpolation);
  int r = createFilter(calibrationData, imageWidth, imageHeight, filter);
  if (r) return r;
  Undistortion *u = CvStubTransformationTail(*filter);
  if (cropToValid) crop(CvStubTransformationCoefficients(*filter), u);
  if (!u->outWidth || !u->outHeight) {
    ReleaseObject(filter);
    return CvStubSetError(E_PARAMETER, "no target pixel comes from inside the image");
  }
  if (outWidth) *outWidth = u->outWidth;
  if (outHeight) *outHeight = u->outHeight;
  return 0;
}

int CVC2DCreateUndistortionPointFilter(const char *calibrationData, void **filter) {
  return createFilter(calibrationData, 0, 0, filter);
}

/* the plane's value at (x, y) interpolated between its four neighbours */
static double bilinear(uint8_t *base, CvVpaEntry *v, int dt, const Undistortion *u, double x, double y) {
  int x0 = (int)x, y0 = (int)y, x1 = x0 + (x0 < u->width - 1), y1 = y0 + (y0 < u->height - 1);
  double fx = x - x0, fy = y - y0;
#define PX(a, b) CvStubReadPixel(base + v[a].x + v[b].y, dt)
  return (PX(x0, y0) * (1 - fx) + PX(x1, y0) * fx) * (1 - fy) + (PX(x0, y1) * (1 - fx) + PX(x1, y1) * fx) * fy;
#undef PX
}

/* fills *imageOut (the target size, as many planes as the input), or makes it when NULL */
int CVC2DUndistortionFilterRun(void *filter, int threads, void *imageIn, void **imageOut) {
  const double *k = CvStubTransformationCoefficients(filter);
  Undistortion *u = CvStubTransformationTail(filter);
  (void)threads;
  if (!k || !u->width) return CvStubSetError(E_WRONGOBJ, "%p is no image undistortion filter", filter);
  if (!IsImage(imageIn) || ImageWidth(imageIn) != u->width || ImageHeight(imageIn) != u->height)
    return CvStubSetError(E_PARAMETER, "the input is no %d x %d image", u->width, u->height);
  int n = ImageDimension(imageIn);
  if (!imageOut) return CvStubSetError(E_PARAMETER, "no output argument");
  if (!*imageOut && !CreateGenericImageDT(n, u->outWidth, u->outHeight, ImageDatatype(imageIn, 0), imageOut))
    return CvStubGetError(NULL);
  void *out = *imageOut;
  if (!IsImage(out) || ImageWidth(out) != u->outWidth || ImageHeight(out) != u->outHeight || ImageDimension(out) != n)
    return CvStubSetError(E_PARAMETER, "the output is no %d x %d image with %d planes", u->outWidth, u->outHeight, n);
  for (int p = 0; p < n; p++) {
    uint8_t *sb, *db;
    CvVpaEntry *sv, *dv;
    int sdt = ImageDatatype(imageIn, p), ddt = ImageDatatype(out, p);
    GetImageVPA(imageIn, p, (void **)&sb, (void **)&sv);
    GetImageVPA(out, p, (void **)&db, (void **)&dv);
    for (int y = 0; y < u->outHeight; y++)
      for (int x = 0; x < u->outWidth; x++) {
        double sx, sy;
        distort(k, u, x + u->x0, y + u->y0, &sx, &sy);
        int in = sx >= 0 && sy >= 0 && sx <= u->width - 1 && sy <= u->height - 1;
        CvStubWritePixel(db + dv[x].x + dv[y].y, ddt, in ? bilinear(sb, sv, sdt, u, sx, sy) : 0);
      }
  }
  return 0;
}

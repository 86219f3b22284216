/* Stand-in, not the vendor runtime: libCVPolarization.so stands in for the native polarisation
 * library "CVPolarization" behind the PolarizationLib P/Invoke class (Evtetix.Cvb.Foundation Polarization). A plain
 * stand-in on integer or float images:
 *   raw image to planes: only the pattern Square_90_45_135_0 (each 2 x 2 cell holds 90, 45 in its
 *     first line and 135, 0 in its second); the polarisation image has the planes 0, 45, 90, 135
 *     degrees; Half: one pixel per cell, Full: per pixel the average of the pixels of each angle in
 *     the 3 x 3 window;
 *   Stokes image (planes S0, S1, S2, same size and type) at half scale, rounded up: S0 the mean of
 *     the four angles, S1 (I0 - I90) / 2 and S2 (I45 - I135) / 2, for unsigned types offset by half
 *     the range; Stokes0/1/2 are its planes as images;
 *   minimum reflection: the minimum of the fitted cosine, mean - sqrt(S1^2 + S2^2) at that scale;
 *   colourised (8 bit) from the degree of linear polarisation (DoLP) and its angle (hue):
 *     Hsv1 hue/DoLP/S0, Hsv2 hue/full/DoLP, Degree grey DoLP, AngleMono grey angle, AngleRgb hue. */
#include <math.h>
#include "cvcimg.h"

enum { SQUARE_90_45_135_0 = 0 };
enum { HALF = 0, FULL = 1 };
enum { HSV1, HSV2, DEGREE, ANGLEMONO, ANGLERGB };

static double px(void *img, int plane, int x, int y) {
  return CvStubGetPixel(img, plane, x, y);
}

static void put(void *img, int plane, int x, int y, double v) {
  CvStubSetPixel(img, plane, x, y, v);
}

/* 0 if img is an image of `planes` planes, else the error */
static int check(void *img, int planes) {
  if (!IsImage(img)) return CvStubSetError(E_NOIMAGE, "%p is no image", img);
  if (ImageDimension(img) != planes) return CvStubSetError(E_PARAMETER, "the image needs %d planes", planes);
  return 0;
}

static int create(int planes, int w, int h, int dt, void **out) {
  return CreateGenericImageDT(planes, w, h, dt, out) ? 0 : E_MEMORY;
}

/* plane (0..3 for 0, 45, 90, 135 degrees) of raw pixel (x, y) */
static int angleAt(int x, int y) {
  static const int cell[4] = {2, 1, 3, 0};
  return cell[(y & 1) * 2 + (x & 1)];
}

int CVPolConvertPatternImageToPlanes(void *raw, int pattern, int resolution, void **out) {
  int r = check(raw, 1), w = ImageWidth(raw), h = ImageHeight(raw);
  if (!out) return E_PARAMETER;
  *out = NULL;
  if (r) return r;
  if (pattern != SQUARE_90_45_135_0) return CvStubSetError(E_NOTSUPPORTED, "pattern %#x is not supported", pattern);
  if (resolution == HALF && (w < 2 || h < 2)) return CvStubSetError(E_PARAMETER, "a %d x %d image has no 2 x 2 cell", w, h);
  int ow = resolution == HALF ? w / 2 : w, oh = resolution == HALF ? h / 2 : h;
  if ((r = create(4, ow, oh, ImageDatatype(raw, 0), out))) return r;
  for (int y = 0; y < oh; y++)
    for (int x = 0; x < ow; x++) {
      double sum[4] = {0}, n[4] = {0};
      int cx = resolution == HALF ? 2 * x : x - 1, cy = resolution == HALF ? 2 * y : y - 1, k = resolution == HALF ? 2 : 3;
      for (int j = cy; j < cy + k; j++)
        for (int i = cx; i < cx + k; i++)
          if (i >= 0 && j >= 0 && i < w && j < h) sum[angleAt(i, j)] += px(raw, 0, i, j), n[angleAt(i, j)]++;
      for (int a = 0; a < 4; a++) put(*out, a, x, y, n[a] ? sum[a] / n[a] : 0);
    }
  return 0;
}

/* half the range for unsigned integer types, else 0 */
static double midOf(int dt) { return dt & (CVDT_FLOAT | CVDT_SIGNED) ? 0 : ldexp(1, BitsPerPixel(dt) - 1); }

static double up(double v, int dt) { return dt & CVDT_FLOAT ? v : ceil(v); }

int CVPolCalculateStokesImage(void *pol, void **out) {
  int r = check(pol, 4), dt = r ? 0 : ImageDatatype(pol, 0), w = ImageWidth(pol), h = ImageHeight(pol);
  if (!out) return E_PARAMETER;
  *out = NULL;
  if (r || (r = create(3, w, h, dt, out))) return r;
  double mid = midOf(dt);
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double i0 = px(pol, 0, x, y), i45 = px(pol, 1, x, y), i90 = px(pol, 2, x, y), i135 = px(pol, 3, x, y);
      put(*out, 0, x, y, up((i0 + i45 + i90 + i135) / 4, dt));
      put(*out, 1, x, y, up((i0 - i90) / 2, dt) + mid);
      put(*out, 2, x, y, up((i45 - i135) / 2, dt) + mid);
    }
  return 0;
}

static int stokesPlane(void *stokes, int k, void **out) {
  int r = check(stokes, 3), w = ImageWidth(stokes), h = ImageHeight(stokes);
  if (!out) return E_PARAMETER;
  *out = NULL;
  if (r || (r = create(1, w, h, ImageDatatype(stokes, k), out))) return r;
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) put(*out, 0, x, y, px(stokes, k, x, y));
  return 0;
}

int CVPolCalculateStokes0(void *stokes, void **out) { return stokesPlane(stokes, 0, out); }
int CVPolCalculateStokes1(void *stokes, void **out) { return stokesPlane(stokes, 1, out); }
int CVPolCalculateStokes2(void *stokes, void **out) { return stokesPlane(stokes, 2, out); }

int CVPolCalculateMinReflectionImage(void *pol, void **out) {
  int r = check(pol, 4), dt = r ? 0 : ImageDatatype(pol, 0), w = ImageWidth(pol), h = ImageHeight(pol);
  if (!out) return E_PARAMETER;
  *out = NULL;
  if (r || (r = create(1, w, h, dt, out))) return r;
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double i0 = px(pol, 0, x, y), i45 = px(pol, 1, x, y), i90 = px(pol, 2, x, y), i135 = px(pol, 3, x, y);
      put(*out, 0, x, y, (i0 + i45 + i90 + i135) / 4 - hypot(i0 - i90, i45 - i135) / 2);
    }
  return 0;
}

/* RGB (0..255) of hue (0..1), saturation and value */
static void hsv(double hue, double s, double v, double rgb[3]) {
  for (int c = 0; c < 3; c++) {
    double k = fmod(5 - 2 * c + hue * 6, 6); /* 5, 3, 1: red, green, blue */
    rgb[c] = 255 * v * (1 - s * fmax(0, fmin(1, fmin(k, 4 - k))));
  }
}

int CVPolColorizePolarization(void *stokes, int mode, void **out) {
  int r = check(stokes, 3), w = ImageWidth(stokes), h = ImageHeight(stokes);
  if (!out) return E_PARAMETER;
  *out = NULL;
  if (!r && (mode < HSV1 || mode > ANGLERGB)) r = CvStubSetError(E_PARAMETER, "unknown colour mode %d", mode);
  if (r || (r = create(mode == DEGREE || mode == ANGLEMONO ? 1 : 3, w, h, 8, out))) return r;
  int dt = ImageDatatype(stokes, 0);
  double mid = midOf(dt), max = dt & CVDT_FLOAT ? 1 : ldexp(1, BitsPerPixel(dt)) - 1;
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double s0 = px(stokes, 0, x, y), s1 = px(stokes, 1, x, y) - mid, s2 = px(stokes, 2, x, y) - mid;
      double dolp = s0 > 0 ? fmin(1, hypot(s1, s2) / s0) : 0, hue = (atan2(s2, s1) / 2 + M_PI / 2) / M_PI;
      double rgb[3] = {255 * dolp, 255 * hue, 0};
      if (mode == HSV1) hsv(hue, dolp, fmin(1, s0 / max), rgb);
      else if (mode == HSV2) hsv(hue, 1, dolp, rgb);
      else if (mode == ANGLERGB) hsv(hue, 1, 1, rgb);
      else if (mode == ANGLEMONO) rgb[0] = rgb[1];
      for (int c = 0; c < ImageDimension(*out); c++) put(*out, c, x, y, rgb[c]);
    }
  return 0;
}

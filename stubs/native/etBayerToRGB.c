/* Stand-in, not the vendor runtime: libetBayerToRGB.so stands in for the native Bayer conversion
 * library "etBayerToRGB" behind the BayerToRGBLib P/Invoke class (Evtetix.Cvb.Foundation BayerConversion). A plain
 * stand-in on one-plane integer images. The pattern (0 GreenBlue, 1 BlueGreen, 2 RedGreen,
 * 3 GreenRed) names the first two pixels of the first line; the colour filter repeats every 2 x 2.
 * Conversion modes: 1 Linear, each missing colour the average of the neighbours of that colour in
 * the 3 x 3 window; 2 NearestNeighbor, the pixel of that colour in the pixel's 2 x 2 cell (green:
 * the one in the pixel's line); 3 HalfResolution, one RGB pixel per 2 x 2 cell (green averaged).
 * Then each channel is multiplied by its white balance factor (fixed point, 256 = 1) and raised to
 * the gamma (1: 1.0, 2: 0.6, 3: 0.45) on the type's range. Mono is 0.299 R + 0.587 G + 0.114 B.
 * White balance factors make the mean red and blue of the Bayer pixels in the bounding box of the
 * area equal to the mean green (the white balance mode is not looked at). Errors are the library's
 * codes: -101 no image, -102 wrong planes or size, -104 data type, -201 a factor above 16. */
#include <math.h>
#include "cvcimg.h"

typedef struct { double x0, y0, x1, y1, x2, y2; } Area2D;
typedef struct { int r, g, b; } WhiteBalance; /* factors * 256, C# WhiteBalanceFactors */

enum { ERR_NOIMAGE = -101, ERR_SIZE = -102, ERR_DATATYPE = -104 };
enum { LINEAR = 1, NEAREST = 2, HALF = 3 };

/* colour (0 R, 1 G, 2 B) of pixel (x, y) */
static int colourAt(int pattern, int x, int y) {
  static const int cell[4][4] = {{1, 2, 0, 1}, {2, 1, 1, 0}, {0, 1, 1, 2}, {1, 0, 2, 1}};
  return cell[pattern & 3][(y & 1) * 2 + (x & 1)];
}

static double px(void *img, int plane, int x, int y) {
  return CvStubGetPixel(img, plane, x, y);
}

/* an integer one-plane image (0) or an error code */
static int checkBayer(void *img) {
  if (!IsImage(img)) return CvStubSetError(ERR_NOIMAGE, "%p is no image", img);
  if (ImageDimension(img) != 1) return CvStubSetError(ERR_SIZE, "a Bayer image has one plane");
  if (ImageDatatype(img, 0) & CVDT_FLOAT) return CvStubSetError(ERR_DATATYPE, "float Bayer images are not supported");
  return 0;
}

/* colour c at (x, y) of the Bayer image by the conversion mode (HALF: of cell x, y) */
static double colour(void *img, int pattern, int mode, int c, int x, int y) {
  int w = ImageWidth(img), h = ImageHeight(img), n = 0;
  double sum = 0;
  if (mode == HALF || mode == NEAREST) {
    int cx = mode == HALF ? 2 * x : x & ~1, cy = mode == HALF ? 2 * y : y & ~1;
    for (int j = 0; j < 2; j++)
      for (int i = 0; i < 2; i++) {
        int xx = cx + i, yy = cy + j;
        if (xx >= w || yy >= h || colourAt(pattern, xx, yy) != c) continue;
        if (mode == NEAREST && c == 1 && yy != y) continue; /* the green of the pixel's line */
        sum += px(img, 0, xx, yy), n++;
      }
    return n ? sum / n : 0;
  }
  if (colourAt(pattern, x, y) == c) return px(img, 0, x, y);
  for (int j = -1; j <= 1; j++)
    for (int i = -1; i <= 1; i++) {
      int xx = x + i, yy = y + j;
      if (xx < 0 || yy < 0 || xx >= w || yy >= h || colourAt(pattern, xx, yy) != c) continue;
      sum += px(img, 0, xx, yy), n++;
    }
  return n ? sum / n : 0;
}

static double finish(double v, int wb, int gammaMode, double max) {
  double gamma = gammaMode == 2 ? 0.6 : gammaMode == 3 ? 0.45 : 1.0;
  v = fmin(max, fmax(0, v * wb / 256.0));
  return gamma == 1.0 || max <= 0 ? v : max * pow(v / max, gamma);
}

/* the RGB (or with mono set the grey) result of the conversion into out */
static int convert(void *in, void *out, int pattern, int mode, int gammaMode, const WhiteBalance *wb, int mono) {
  int dt = ImageDatatype(in, 0), w = ImageWidth(out), h = ImageHeight(out);
  double max = ldexp(1, BitsPerPixel(dt)) - 1;
  int f[3] = {wb ? wb->r : 256, wb ? wb->g : 256, wb ? wb->b : 256};
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double rgb[3];
      for (int c = 0; c < 3; c++) rgb[c] = finish(colour(in, pattern, mode, c, x, y), f[c], gammaMode, max);
      if (mono) CvStubSetPixel(out, 0, x, y, 0.299 * rgb[0] + 0.587 * rgb[1] + 0.114 * rgb[2]);
      else
        for (int c = 0; c < 3; c++) CvStubSetPixel(out, c, x, y, rgb[c]);
    }
  return 0;
}

/* an image in the size the mode gives for in, with `planes` planes of in's data type */
static int createFor(void *in, int planes, int mode, void **out) {
  int half = mode == HALF, w = ImageWidth(in), h = ImageHeight(in);
  if (mode < LINEAR || mode > HALF) return CvStubSetError(E_PARAMETER, "unknown conversion mode %d", mode);
  if (half && (w < 2 || h < 2)) return CvStubSetError(ERR_SIZE, "a %d x %d image has no 2 x 2 cell", w, h);
  if (!CreateGenericImageDT(planes, half ? w / 2 : w, half ? h / 2 : h, ImageDatatype(in, 0), out)) return E_MEMORY;
  return 0;
}

int etCreateOutputImage(void *in, void **out, int mode) {
  int r = checkBayer(in);
  if (!out) return E_PARAMETER;
  *out = NULL;
  return r ? r : createFor(in, 3, mode, out);
}

/* into *out, or into a new image if *out is NULL */
int etBayerToRGB(void *in, void **out, int pattern, int mode, int gammaMode, const WhiteBalance *wb) {
  int r = checkBayer(in);
  if (r || !out) return r ? r : E_PARAMETER;
  if (!*out) {
    if ((r = createFor(in, 3, mode, out))) return r;
  } else {
    int half = mode == HALF, w = ImageWidth(in) / (half ? 2 : 1), h = ImageHeight(in) / (half ? 2 : 1);
    if (!IsImage(*out)) return CvStubSetError(ERR_NOIMAGE, "the destination %p is no image", *out);
    if (ImageDimension(*out) != 3 || ImageWidth(*out) != w || ImageHeight(*out) != h)
      return CvStubSetError(ERR_SIZE, "the destination must have 3 planes of %d x %d", w, h);
  }
  return convert(in, *out, pattern, mode, gammaMode, wb, 0);
}

int etBayerToMono(void *in, void **out, int pattern, int mode, int gammaMode, const WhiteBalance *wb) {
  int r = checkBayer(in);
  if (r || !out) return r ? r : E_PARAMETER;
  *out = NULL;
  if ((r = createFor(in, 1, mode, out))) return r;
  return convert(in, *out, pattern, mode, gammaMode, wb, 1);
}

/* each pixel takes the channel the pattern puts there */
int etRGBToBayer(void *in, void **out, int pattern) {
  if (!out) return E_PARAMETER;
  *out = NULL;
  if (!IsImage(in)) return CvStubSetError(ERR_NOIMAGE, "%p is no image", in);
  if (ImageDimension(in) != 3) return CvStubSetError(ERR_SIZE, "an RGB image has three planes");
  int w = ImageWidth(in), h = ImageHeight(in);
  if (!CreateGenericImageDT(1, w, h, ImageDatatype(in, 0), out)) return E_MEMORY;
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) CvStubSetPixel(*out, 0, x, y, px(in, colourAt(pattern, x, y), x, y));
  return 0;
}

int etWhiteBalance(void *in, int pattern, int wbMode, const Area2D *a, WhiteBalance *wb) {
  int r = checkBayer(in);
  if (r || !a || !wb) return r ? r : E_PARAMETER;
  int w = ImageWidth(in), h = ImageHeight(in);
  double sum[3] = {0}, n[3] = {0};
  double x0 = fmin(fmin(a->x0, a->x1), fmin(a->x2, a->x1 + a->x2 - a->x0));
  double x1 = fmax(fmax(a->x0, a->x1), fmax(a->x2, a->x1 + a->x2 - a->x0));
  double y0 = fmin(fmin(a->y0, a->y1), fmin(a->y2, a->y1 + a->y2 - a->y0));
  double y1 = fmax(fmax(a->y0, a->y1), fmax(a->y2, a->y1 + a->y2 - a->y0));
  for (int y = (int)fmax(0, ceil(y0)); y <= (int)fmin(h - 1, floor(y1)); y++)
    for (int x = (int)fmax(0, ceil(x0)); x <= (int)fmin(w - 1, floor(x1)); x++) {
      int c = colourAt(pattern, x, y);
      sum[c] += px(in, 0, x, y), n[c]++;
    }
  if (!n[0] || !n[1] || !n[2] || !sum[0] || !sum[2])
    return CvStubSetError(E_PARAMETER, "the area has no red, green or blue light");
  double g = sum[1] / n[1];
  wb->r = (int)(256 * g / (sum[0] / n[0])), wb->g = 256, wb->b = (int)(256 * g / (sum[2] / n[2]));
  if (wb->r > 4096 || wb->b > 4096) return CvStubSetError(-201, "white balance factor above 16");
  return 0;
}

/* Stand-in, not the vendor runtime: libCVPixFmtCnv.so stands in for the native pixel-format
 * conversion library "CVPixFmtCnv" behind the CVPixFmtCnv P/Invoke class (a small working
 * replacement). A format is read from its PFNC name (libCVCore's CVCGetPFNCValueName): Mono, Bayer
 * (GR, RG, GB, BG) and RGB/BGR with or without alpha, 8 to 16 bits, packed or planar alike; an image
 * of a format has one plane per component (R, G, B, alpha) of that many bits. Conversion works on
 * such images (a composite gives its first image): values move between bit depths by shifting,
 * colour becomes mono with the perceptive weights 0.3, 0.59, 0.11, mono becomes grey colour, a
 * missing alpha is opaque, a Bayer mosaic is interpolated (each colour the mean of its samples in
 * the 3 x 3 neighbourhood) and a Bayer target takes the colour of its filter at each pixel. */
#include <math.h>
#include <string.h>
#include "cvobject.h"
#include "cvcimg.h"

/* libCVCore */
int CVCGetPFNCValueName(uint32_t format, char *name, intptr_t *length);
int CVCCompositeGetCount(void *composite, int *count);
int CVCCompositeGetAt(void *composite, int index, void **element);

/* planes, bits per component, and the Bayer filter colours (0 R, 1 G, 2 B) of the 2 x 2 cell */
typedef struct { int planes, bits, bayer; char cfa[4]; } Format;
typedef struct { CvObject obj; Format src, dst; } Converter;

static int format(int value, Format *f) {
  static const char *const cfa[] = {"GR", "GRBG", "RG", "RGGB", "GB", "GBRG", "BG", "BGGR"};
  char name[64];
  intptr_t size = sizeof name;
  memset(f, 0, sizeof *f);
  if (CVCGetPFNCValueName((uint32_t)value, name, &size) < 0) return CvStubGetError(NULL);
  const char *s = name, *end;
  if (!strncmp(s, "Mono", 4)) f->planes = 1, s += 4;
  else if (!strncmp(s, "Bayer", 5)) {
    for (int i = 0; i < 8 && !f->planes; i += 2)
      if (!strncmp(s + 5, cfa[i], 2)) {
        f->planes = 1, f->bayer = 1, s += 7;
        for (int k = 0; k < 4; k++) f->cfa[k] = cfa[i + 1][k] == 'R' ? 0 : cfa[i + 1][k] == 'G' ? 1 : 2;
      }
  } else if (!strncmp(s, "RGB", 3) || !strncmp(s, "BGR", 3)) f->planes = s[3] == 'a' ? 4 : 3, s += f->planes;
  f->bits = (int)strtol(s, (char **)&end, 10);
  if (!f->planes || f->bits < 8 || f->bits > 16 || end == s ||
      (*end && strcmp(end, "p") && strcmp(end, "Packed") && strcmp(end, "_Planar")))
    return CvStubSetError(E_NOTSUPPORTED, "pixel format %s is not converted", name);
  return 0;
}

int CVPFCreateImageFromPFNCValue(int value, int width, int height, void **image) {
  Format f;
  if (!image) return CvStubSetError(E_PARAMETER, "no image argument");
  *image = NULL;
  int r = format(value, &f);
  if (!r && !CreateGenericImageDT(f.planes, width, height, f.bits, image)) r = CvStubGetError(NULL);
  return r;
}

static void destroyConverter(CvObject *o) { free(o); }

int CVPFCreateConverter(int source, int destination, void **converter) {
  Format s, d;
  int r = converter ? format(source, &s) : CvStubSetError(E_PARAMETER, "no converter argument");
  if (r || (r = format(destination, &d))) return r;
  Converter *c = cvobj_alloc(sizeof(Converter), CVOBJ_KIND_OTHER, destroyConverter);
  if (!c) return CvStubSetError(E_MEMORY, "out of memory for a converter");
  c->src = s, c->dst = d;
  *converter = c;
  return 0;
}

/* the image behind h (a composite: its first image) if it has the planes and bits of f */
static void *imageOf(void *h, const Format *f) {
  void *e = NULL;
  int n = 0;
  if (!IsImage(h) && CVCCompositeGetCount(h, &n) == 0)
    for (int i = 0; i < n && !IsImage(e); i++) CVCCompositeGetAt(h, i, &e);
  h = IsImage(h) ? h : e;
  int ok = IsImage(h) && ImageDimension(h) == f->planes;
  for (int p = 0; ok && p < f->planes; p++) ok = ImageDatatype(h, p) == f->bits;
  if (!ok) CvStubSetError(E_PARAMETER, "%p is no image of %d planes with %d bits", h, f->planes, f->bits);
  return ok ? h : NULL;
}

typedef struct { uint8_t *base[4]; CvVpaEntry *vpat[4]; int dt[4], w, h; } Access;

static void access_(void *img, Access *a) {
  a->w = ImageWidth(img), a->h = ImageHeight(img);
  for (int p = 0; p < ImageDimension(img) && p < 4; p++) {
    GetImageVPA(img, p, (void **)&a->base[p], (void **)&a->vpat[p]);
    a->dt[p] = ImageDatatype(img, p);
  }
}

static double at(const Access *a, int p, int x, int y) {
  return CvStubReadPixel(a->base[p] + a->vpat[p][x].x + a->vpat[p][y].y, a->dt[p]);
}

/* the source pixel as R, G, B, alpha (-1: none) in source units; mono gives grey */
static void readRgba(const Access *a, const Format *f, int x, int y, double c[4]) {
  c[3] = f->planes == 4 ? at(a, 3, x, y) : -1;
  if (f->planes >= 3) {
    for (int k = 0; k < 3; k++) c[k] = at(a, k, x, y);
  } else if (!f->bayer) {
    c[0] = c[1] = c[2] = at(a, 0, x, y);
  } else {
    double sum[3] = {0}, count[3] = {0};
    for (int j = y - 1; j <= y + 1; j++)
      for (int i = x - 1; i <= x + 1; i++)
        if (i >= 0 && j >= 0 && i < a->w && j < a->h) {
          int k = f->cfa[(j & 1) * 2 + (i & 1)];
          sum[k] += at(a, 0, i, j), count[k]++;
        }
    for (int k = 0; k < 3; k++) c[k] = count[k] ? round(sum[k] / count[k]) : 0;
  }
}

int CVPFConverterExecute(void *converter, void *source, void *destination) {
  Converter *c = cvobj_is(converter, CVOBJ_KIND_OTHER) && ((CvObject *)converter)->destroy == destroyConverter
                   ? converter : NULL;
  if (!c) return CvStubSetError(E_WRONGOBJ, "%p is no pixel format converter", converter);
  void *src = imageOf(source, &c->src), *dst = src ? imageOf(destination, &c->dst) : NULL;
  if (!dst) return CvStubGetError(NULL);
  if (ImageWidth(src) != ImageWidth(dst) || ImageHeight(src) != ImageHeight(dst))
    return CvStubSetError(E_PARAMETER, "source and destination differ in size");
  Access s, d;
  access_(src, &s), access_(dst, &d);
  double scale = ldexp(1, c->dst.bits - c->src.bits), opaque = ldexp(1, c->dst.bits) - 1;
  for (int y = 0; y < d.h; y++)
    for (int x = 0; x < d.w; x++) {
      double v[4], out[4];
      readRgba(&s, &c->src, x, y, v);
      int mono = c->src.planes == 1 && !c->src.bayer;
      if (c->dst.planes == 1)
        out[0] = c->dst.bayer ? v[(int)c->dst.cfa[(y & 1) * 2 + (x & 1)]]
                 : mono ? v[0] : round(0.3 * v[0] + 0.59 * v[1] + 0.11 * v[2]);
      else
        memcpy(out, v, 3 * sizeof(double));
      for (int p = 0; p < c->dst.planes; p++)
        out[p] = p == 3 && v[3] < 0 ? opaque : floor((p == 3 ? v[3] : out[p]) * scale);
      for (int p = 0; p < c->dst.planes; p++)
        CvStubWritePixel(d.base[p] + d.vpat[p][x].x + d.vpat[p][y].y, d.dt[p], out[p]);
    }
  return 0;
}

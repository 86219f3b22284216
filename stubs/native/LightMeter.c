/* Stand-in, not the vendor runtime: libLightMeter.so stands in for the native light meter library
 * "LightMeter" behind the LightMeterLib P/Invoke class (Evtetix.Cvb.Foundation HistogramAnalyzer, Histogram). A plain
 * stand-in: LMExecute counts the pixels of each plane to process in its area (the parallelogram P0,
 * P1, P2, corners included, or the entire image) at its density (in thousandths: every n-th column
 * and line), into a histogram of one bin per value of the plane's integer type (up to 16 bit;
 * signed types offset by half the range) and the statistics total, mean, mode, min, max and
 * population variance summed from those pixels. The image coordinate system of the stand-in
 * images is the identity, so the CS flag changes nothing. Float planes are refused. */
#include <math.h>
#include <string.h>
#include "cvobject.h"
#include "cvcimg.h"

typedef struct { double x0, y0, x1, y1, x2, y2; } Area2D;

typedef struct {
  Area2D area;
  int entire, process, useCS, density, done;
  intptr_t bins;
  double *hist, total, mean, mode, min, max, var;
} Plane;

typedef struct { CvObject obj; void *image; int nplanes; Plane *p; } Meter;

static void meterDestroy(CvObject *o) {
  Meter *m = (Meter *)o;
  for (int i = 0; i < m->nplanes; i++) free(m->p[i].hist);
  free(m->p);
  ReleaseObject(&m->image);
  free(m);
}

static Meter *asMeter(void *h) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == meterDestroy) return h;
  CvStubSetError(E_PARAMETER, "%p is no light meter", h);
  return NULL;
}

/* the plane's settings of a light meter with an image, NULL with the error set */
static Plane *plane(void *h, int index, int *err) {
  Meter *m = asMeter(h);
  *err = m ? 0 : E_PARAMETER;
  if (m && (index < 0 || index >= m->nplanes))
    *err = CvStubSetError(m->image ? E_INVALIDPLANE : E_NOIMAGE, "no plane %d in the light meter's image", index);
  return *err ? NULL : &m->p[index];
}

int LMCreate(void **lmh) {
  if (!lmh) return E_PARAMETER;
  *lmh = cvobj_alloc(sizeof(Meter), CVOBJ_KIND_OTHER, meterDestroy);
  return *lmh ? 0 : CvStubSetError(E_MEMORY, "out of memory for a light meter");
}

int LMDestroy(void *lmh) { return asMeter(lmh) ? (cvobj_release(lmh), 0) : E_PARAMETER; }

/* takes a reference to the image; every plane is processed over the entire image at full density */
int LMSetImage(void *lmh, void *image) {
  Meter *m = asMeter(lmh);
  if (!m) return E_PARAMETER;
  if (!IsImage(image)) return CvStubSetError(E_NOIMAGE, "%p is no image", image);
  int n = ImageDimension(image), w = ImageWidth(image) - 1, h = ImageHeight(image) - 1;
  Plane *p = calloc(n, sizeof(Plane));
  if (!p) return CvStubSetError(E_MEMORY, "out of memory for %d planes", n);
  for (int i = 0; i < n; i++) p[i] = (Plane){{0, 0, w, 0, 0, h}, 1, 1, 0, 1000};
  for (int i = 0; i < m->nplanes; i++) free(m->p[i].hist);
  free(m->p);
  ShareObject(image);
  ReleaseObject(&m->image);
  m->image = image, m->nplanes = n, m->p = p;
  return 0;
}

#define SETTER(name, field, type)                             \
  int name(void *lmh, int index, type value) {                \
    int err;                                                  \
    Plane *p = plane(lmh, index, &err);                       \
    if (p) p->field = value;                                  \
    return err;                                               \
  }
SETTER(LMSetArea, area, Area2D)
SETTER(LMSetUseCSFlag, useCS, int)
SETTER(LMSetEntireImageFlag, entire, int)
SETTER(LMSetProcessFlag, process, int)
SETTER(LMSetDensity, density, int)

/* a pixel's place in the parallelogram: s and t of P0 + s (P1 - P0) + t (P2 - P0) within [0, 1] */
static int inArea(const Area2D *a, double x, double y) {
  double ux = a->x1 - a->x0, uy = a->y1 - a->y0, vx = a->x2 - a->x0, vy = a->y2 - a->y0;
  double det = ux * vy - uy * vx, e = 1e-9;
  if (fabs(det) < e) return 1; /* a line or a point: its bounding box */
  double s = ((x - a->x0) * vy - (y - a->y0) * vx) / det, t = (ux * (y - a->y0) - uy * (x - a->x0)) / det;
  return s > -e && s < 1 + e && t > -e && t < 1 + e;
}

static int measure(void *image, int index, Plane *p) {
  int dt = ImageDatatype(image, index), bits = BitsPerPixel(dt), w = ImageWidth(image), h = ImageHeight(image);
  if ((dt & CVDT_FLOAT) || bits > 16) return CvStubSetError(E_DATATYPE, "plane %d: only integer pixels up to 16 bit", index);
  double offset = (dt & CVDT_SIGNED) ? ldexp(1, bits - 1) : 0, sum = 0, sum2 = 0;
  Area2D a = p->entire ? (Area2D){0, 0, w - 1, 0, 0, h - 1} : p->area;
  double xs[4] = {a.x0, a.x1, a.x2, a.x1 + a.x2 - a.x0}, ys[4] = {a.y0, a.y1, a.y2, a.y1 + a.y2 - a.y0};
  double x0 = xs[0], x1 = xs[0], y0 = ys[0], y1 = ys[0];
  for (int i = 1; i < 4; i++) x0 = fmin(x0, xs[i]), x1 = fmax(x1, xs[i]), y0 = fmin(y0, ys[i]), y1 = fmax(y1, ys[i]);
  int step = p->density > 0 && p->density < 1000 ? (1000 + p->density - 1) / p->density : 1;
  free(p->hist);
  p->bins = (intptr_t)1 << bits;
  if (!(p->hist = calloc(p->bins, sizeof(double)))) return CvStubSetError(E_MEMORY, "out of memory for a histogram");
  p->total = 0, p->min = INFINITY, p->max = -INFINITY;
  for (int y = (int)fmax(0, ceil(y0 - 1e-9)); y <= (int)fmin(h - 1, floor(y1 + 1e-9)); y += step)
    for (int x = (int)fmax(0, ceil(x0 - 1e-9)); x <= (int)fmin(w - 1, floor(x1 + 1e-9)); x += step) {
      if (!inArea(&a, x, y)) continue;
      double v = CvStubGetPixel(image, index, x, y);
      p->hist[(intptr_t)(v + offset)]++;
      p->total++, sum += v, sum2 += v * v;
      p->min = fmin(p->min, v), p->max = fmax(p->max, v);
    }
  intptr_t mode = 0;
  for (intptr_t i = 1; i < p->bins; i++)
    if (p->hist[i] > p->hist[mode]) mode = i;
  p->mean = p->total ? sum / p->total : 0;
  p->var = p->total ? fmax(0, sum2 / p->total - p->mean * p->mean) : 0;
  p->mode = p->total ? mode - offset : 0;
  if (!p->total) p->min = p->max = 0;
  p->done = 1;
  return 0;
}

int LMExecute(void *lmh) {
  Meter *m = asMeter(lmh);
  if (!m) return E_PARAMETER;
  if (!m->image) return CvStubSetError(E_NOIMAGE, "the light meter has no image");
  for (int i = 0; i < m->nplanes; i++) {
    int r = m->p[i].process ? measure(m->image, i, &m->p[i]) : 0;
    if (r < 0) return r;
  }
  return 0;
}

/* the plane's settings once it was measured, NULL with the error set */
static Plane *measured(void *lmh, int index, int *err) {
  Plane *p = plane(lmh, index, err);
  if (p && !p->done) p = NULL, *err = CvStubSetError(E_ERROR, "plane %d has not been measured", index);
  return p;
}

int LMGetDataBufferEntries(void *lmh, int index, intptr_t *entries) {
  int err;
  Plane *p = measured(lmh, index, &err);
  if (p && entries) *entries = p->bins;
  return p && !entries ? E_PARAMETER : err;
}

int LMGetSingleHistogramEntry(void *lmh, int index, intptr_t entry, double *count) {
  int err;
  Plane *p = measured(lmh, index, &err);
  if (p && (entry < 0 || entry >= p->bins || !count))
    return CvStubSetError(E_INDEX, "no histogram entry %ld of %ld", (long)entry, (long)p->bins);
  if (p) *count = p->hist[entry];
  return err;
}

#define STATISTIC(name, expr)                                 \
  int name(void *lmh, int index, double *value) {             \
    int err;                                                  \
    Plane *p = measured(lmh, index, &err);                    \
    if (p && !value) return E_PARAMETER;                      \
    if (p) *value = (expr);                                   \
    return err;                                               \
  }
STATISTIC(LMGetStatisticTotal, p->total)
STATISTIC(LMGetStatisticMean, p->mean)
STATISTIC(LMGetStatisticMode, p->mode)
STATISTIC(LMGetStatisticMin, p->min)
STATISTIC(LMGetStatisticMax, p->max)
STATISTIC(LMGetStatisticVariance, p->var)
STATISTIC(LMGetStatisticStdDev, sqrt(p->var))

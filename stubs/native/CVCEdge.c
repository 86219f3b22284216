/* Stand-in, not the vendor runtime: libCVCEdge.so stands in for the native edge library "CVCEdge"
 * behind the EdgeLib P/Invoke class (Evtetix.Cvb.Foundation Edge, Projection). A plain stand-in: the search area
 * (P0, P1, P2) is read as a scan line from P0 towards P1, one sample per pixel, each sample the
 * average of the pixels (nearest pixel) on the line from it parallel to P0 -> P2; density (in
 * thousandths) thins out those lines. Results are placed on the area's centre line.
 * Edges are found on that grey-value profile:
 *   intensity (T, TS): the profile crosses the threshold, upwards for a positive edge; quality is
 *     the grey-value step there; sub-pixel by linear interpolation;
 *   contrast (C, CS) and second derivative (OS): a peak of the difference of neighbouring samples
 *     of at least the threshold, rising for positive (EdgeType 1), falling for negative (2), either
 *     for 0 and 3 (Stepwise is not told apart); quality is the difference; sub-pixel by a
 *     parabola through the peak, where a sharp step between samples i-1 and i lies at i - 0.5.
 * A pair is the first edge and the next edge after it. Projections are the sum or the average
 * profile; they can be filtered (integer kernel, borders repeated), derived (central difference),
 * averaged, and searched for zero crossings (quality: the slope there). It does no real edge
 * model and ignores the image coordinate system. */
#include <math.h>
#include <pthread.h>
#include <string.h>
#include "cvobject.h"
#include "cvcimg.h"

typedef struct { double x0, y0, x1, y1, x2, y2; } Area2D;
typedef struct { double x, y, q; } Hit;                  /* C# EdgeResultInternal */
typedef struct { double x, y, q; int type, pad; } Edge;  /* C# Foundation.EdgeResult; type left 0 */
typedef struct { double x, y, v; } ProjValue;            /* C# ProjectionValue */

enum { POS = 1, NEG = 2 }; /* EdgeType; 0 (Ignore) and 3 (Stepwise) take either polarity */
enum { INTENSITY, CONTRAST };

static const char PROJ_TAG[] = "projection", RESULTS_TAG[] = "edge results";

typedef struct {
  CvObject obj;
  const char *tag;
  int n;
  double ox, oy, ux, uy;  /* position of sample i: (ox + i ux, oy + i uy) */
  double *v, *cnt;        /* value and number of pixels summed per sample */
} Proj;

typedef struct { CvObject obj; const char *tag; int n; Hit *h; } Results;

static void projDestroy(CvObject *o) { Proj *p = (Proj *)o; free(p->v); free(p->cnt); free(p); }
static void resultsDestroy(CvObject *o) { free(((Results *)o)->h); free(o); }

static Proj *newProj(int n) {
  Proj *p = cvobj_alloc(sizeof(Proj), CVOBJ_KIND_OTHER, projDestroy);
  if (p) p->tag = PROJ_TAG, p->n = n, p->v = calloc(n, sizeof(double)), p->cnt = calloc(n, sizeof(double));
  if (p && (!p->v || !p->cnt)) projDestroy(&p->obj), p = NULL;
  if (!p) CvStubSetError(E_MEMORY, "out of memory for a projection of %d samples", n);
  return p;
}

static Proj *asProj(void *h) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((Proj *)h)->tag == PROJ_TAG) return h;
  CvStubSetError(E_PARAMETER, "%p is no projection", h);
  return NULL;
}

static Results *asResults(void *h) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((Results *)h)->tag == RESULTS_TAG) return h;
  CvStubSetError(E_PARAMETER, "%p is no edge result list", h);
  return NULL;
}

/* ---- profile along the scan line ---- */

/* the sum profile of the area (NULL and error set for a bad image or plane) */
static Proj *project(void *img, int plane, int density, Area2D a) {
  if (!IsImage(img) || plane < 0 || plane >= ImageDimension(img)) {
    CvStubSetError(IsImage(img) ? E_INVALIDPLANE : E_NOIMAGE, "no plane %d of image %p", plane, img);
    return NULL;
  }
  double l1 = hypot(a.x1 - a.x0, a.y1 - a.y0), l2 = hypot(a.x2 - a.x0, a.y2 - a.y0);
  int n = (int)floor(l1 + 0.5) + 1, m = (int)floor(l2 + 0.5) + 1;
  int step = density > 0 && density < 1000 ? (1000 + density - 1) / density : 1;
  double ux = l1 > 0 ? (a.x1 - a.x0) / l1 : 0, uy = l1 > 0 ? (a.y1 - a.y0) / l1 : 0;
  double vx = l2 > 0 ? (a.x2 - a.x0) / l2 : 0, vy = l2 > 0 ? (a.y2 - a.y0) / l2 : 0;
  Proj *p = newProj(n);
  if (!p) return NULL;
  p->ox = a.x0 + (a.x2 - a.x0) / 2, p->oy = a.y0 + (a.y2 - a.y0) / 2, p->ux = ux, p->uy = uy;
  int w = ImageWidth(img), h = ImageHeight(img);
  for (int i = 0; i < n; i++)
    for (int j = 0; j < m; j += step) {
      int x = (int)floor(a.x0 + i * ux + j * vx + 0.5), y = (int)floor(a.y0 + i * uy + j * vy + 0.5);
      if (x < 0 || y < 0 || x >= w || y >= h) continue;
      p->v[i] += CvStubGetPixel(img, plane, x, y);
      p->cnt[i]++;
    }
  return p;
}

static void average(Proj *p) {
  for (int i = 0; i < p->n; i++)
    if (p->cnt[i] > 0) p->v[i] /= p->cnt[i], p->cnt[i] = 1;
}

/* ---- edge search on the average profile ---- */

static int polarityOk(double d, int pol) { return pol == POS ? d > 0 : pol == NEG ? d < 0 : d != 0; }

static Hit hitAt(const Proj *p, double pos, double q) {
  return (Hit){p->ox + pos * p->ux, p->oy + pos * p->uy, q};
}

/* Finds up to max edges at sample index >= from; returns the count. *at gets the sample index of
 * the last edge found (where a following search starts). */
static int search(const Proj *p, int mode, int sub, double thr, int pol, int from, Hit *out, int max, int *at) {
  const double *v = p->v;
  int k = 0;
  for (int i = from > 1 ? from : 1; i < p->n && k < max; i++) {
    double a = v[i - 1], b = v[i], d = b - a, pos = i;
    if (mode == INTENSITY) {
      int up = a < thr && b >= thr, down = b < thr && a >= thr;
      if (!(pol == POS ? up : pol == NEG ? down : up || down)) continue;
      if (sub) pos = i - 1 + (thr - a) / d;
    } else {
      double s = d > 0 ? 1 : -1, l = i > 1 ? s * (a - v[i - 2]) : -INFINITY, r = i + 1 < p->n ? s * (v[i + 1] - b) : -INFINITY;
      if (!polarityOk(d, pol) || fabs(d) < thr || s * d < l || s * d <= r) continue;
      if (sub) pos = i - 0.5 + (isinf(l) || isinf(r) ? 0 : (l - r) / (2 * (l - 2 * s * d + r)));
    }
    out[k++] = hitAt(p, pos, fabs(d));
    if (at) *at = i;
  }
  return k;
}

/* the first edge, or the zero (Empty) result */
static int first(void *img, int plane, int density, Area2D a, int mode, int sub, double thr, int pol, Edge *res) {
  Hit h;
  if (!res) return 0;
  memset(res, 0, sizeof *res);
  Proj *p = project(img, plane, density, a);
  if (!p) return 0;
  average(p);
  int found = search(p, mode, sub, thr, pol, 1, &h, 1, NULL);
  if (found) res->x = h.x, res->y = h.y, res->q = h.q;
  cvobj_release(p);
  return 1;
}

static int pair(void *img, int plane, int density, Area2D a, int mode, int sub, double t1, int p1, Edge *r1,
                double t2, int p2, Edge *r2) {
  Hit h[2];
  int at = 0;
  if (!r1 || !r2) return 0;
  memset(r1, 0, sizeof *r1), memset(r2, 0, sizeof *r2);
  Proj *p = project(img, plane, density, a);
  if (!p) return 0;
  average(p);
  if (search(p, mode, sub, t1, p1, 1, &h[0], 1, &at) && search(p, mode, sub, t2, p2, at + 1, &h[1], 1, NULL))
    for (int i = 0; i < 2; i++) {
      Edge *r = i ? r2 : r1;
      r->x = h[i].x, r->y = h[i].y, r->q = h[i].q;
    }
  cvobj_release(p);
  return 1;
}

static int all(void *img, int plane, int density, Area2D a, int mode, int sub, double thr, int pol,
               intptr_t max, Hit *out, intptr_t *count) {
  if (!out || !count) return 0;
  *count = 0;
  Proj *p = project(img, plane, density, a);
  if (!p) return 0;
  average(p);
  *count = search(p, mode, sub, thr, pol, 1, out, max > INT32_MAX ? INT32_MAX : (int)max, NULL);
  cvobj_release(p);
  return 1;
}

#define POL(positive) ((positive) ? POS : NEG)

/* the entry points of one search mode: prefix T intensity, TS its sub-pixel, C contrast, CS its sub-pixel */
#define SEARCHES(prefix, mode, sub)                                                                       \
  int prefix##FindFirstEdge(void *img, int index, int density, Area2D a, double thr, int positive, Edge *r) { \
    return first(img, index, density, a, mode, sub, thr, POL(positive), r);                              \
  }                                                                                                       \
  int prefix##FindEdgePair(void *img, int index, int density, Area2D a, double t1, int pos1, Edge *r1,     \
                           double t2, int pos2, Edge *r2) {                                               \
    return pair(img, index, density, a, mode, sub, t1, POL(pos1), r1, t2, POL(pos2), r2);                \
  }                                                                                                       \
  int prefix##FindAllEdges(void *img, int index, int density, Area2D a, double thr, int positive,         \
                           intptr_t max, Hit *out, intptr_t *count) {                                     \
    return all(img, index, density, a, mode, sub, thr, POL(positive), max, out, count);                  \
  }
SEARCHES(T, INTENSITY, 0)
SEARCHES(TS, INTENSITY, 1)
SEARCHES(C, CONTRAST, 0)
SEARCHES(CS, CONTRAST, 1)

/* second derivative: the polarity is an EdgeType */
int OSFindFirstEdge(void *img, int index, int density, Area2D a, double thr, int polarity, Edge *r) {
  return first(img, index, density, a, CONTRAST, 1, thr, polarity, r);
}

int OSFindEdgePair(void *img, int index, int density, Area2D a, double t1, int pol1, Edge *r1, double t2, int pol2,
                   Edge *r2) {
  return pair(img, index, density, a, CONTRAST, 1, t1, pol1, r1, t2, pol2, r2);
}

/* ---- result lists ---- */

static Results *newResults(int max) {
  Results *r = cvobj_alloc(sizeof(Results), CVOBJ_KIND_OTHER, resultsDestroy);
  if (r) r->tag = RESULTS_TAG, r->h = calloc(max > 0 ? max : 1, sizeof(Hit));
  if (r && !r->h) resultsDestroy(&r->obj), r = NULL;
  if (!r) CvStubSetError(E_MEMORY, "out of memory for %d edge results", max);
  return r;
}

int OSFindAllEdges(void *img, int index, int density, Area2D a, double thr, int polarity, void **results) {
  Proj *p = project(img, index, density, a);
  Results *r = p && results ? newResults(p->n) : NULL;
  if (results) *results = r;
  if (r) average(p), r->n = search(p, CONTRAST, 1, thr, polarity, 1, r->h, p->n, NULL);
  cvobj_release(p);
  return r != NULL;
}

/* the strongest edge of the polarity, no threshold */
int OSFindBestEdge(void *img, int index, int density, Area2D a, int polarity, Edge *res) {
  Proj *p = project(img, index, density, a);
  Results *r = p && res ? newResults(p->n) : NULL;
  int ok = r != NULL;
  if (res) memset(res, 0, sizeof *res);
  if (r) {
    average(p);
    int n = search(p, CONTRAST, 1, 0, polarity, 1, r->h, p->n, NULL), best = -1;
    for (int i = 0; i < n; i++)
      if (best < 0 || r->h[i].q > r->h[best].q) best = i;
    if (best >= 0) res->x = r->h[best].x, res->y = r->h[best].y, res->q = r->h[best].q;
    cvobj_release(r);
  }
  cvobj_release(p);
  return ok;
}

int EdgeResultsCount(void *results) {
  Results *r = asResults(results);
  return r ? r->n : 0;
}

int EdgeResult(void *results, int index, double *x, double *y, double *q) {
  Results *r = asResults(results);
  if (!r || index < 0 || index >= r->n || !x || !y || !q) {
    if (r) CvStubSetError(E_INDEX, "no edge result %d of %d", index, r->n);
    return 0;
  }
  *x = r->h[index].x, *y = r->h[index].y, *q = r->h[index].q;
  return 1;
}

int ReleaseEdgeResults(void *results) { return asResults(results) ? (int)cvobj_release(results) : -1; }

/* ---- projections ---- */

int GetProjectionEx(void *img, int index, int density, Area2D a, void **projection) {
  if (!projection) return 0;
  return (*projection = project(img, index, density, a)) != NULL;
}

int GetNormProjectionEx(void *img, int index, int density, Area2D a, void **projection) {
  if (!GetProjectionEx(img, index, density, a, projection)) return 0;
  average(*projection);
  return 1;
}

/* the average projection is kept as the library's internal projection until the next one */
static pthread_mutex_t written_mu = PTHREAD_MUTEX_INITIALIZER;
static Proj *written;

int WriteProjection(void *img, int index, int density, Area2D a) {
  void *p;
  if (!GetNormProjectionEx(img, index, density, a, &p)) return 0;
  pthread_mutex_lock(&written_mu);
  Proj *old = written;
  written = p;
  pthread_mutex_unlock(&written_mu);
  cvobj_release(old);
  return 1;
}

int ReleaseProjection(void *projection) { return asProj(projection) ? (int)cvobj_release(projection) : -1; }

int GetLength(void *projection, intptr_t *length) {
  Proj *p = asProj(projection);
  if (!p || !length) return 0;
  *length = p->n;
  return 1;
}

int CopyDoubleBuffer(void *projection, ProjValue *buffer) {
  Proj *p = asProj(projection);
  if (!p || !buffer) return 0;
  for (int i = 0; i < p->n; i++) buffer[i] = (ProjValue){p->ox + i * p->ux, p->oy + i * p->uy, p->v[i]};
  return 1;
}

/* a new projection over the same samples, values from fn */
static int derived(void *in, void **out, void (*fn)(const Proj *, Proj *, const void *), const void *arg) {
  Proj *p = asProj(in), *q = p && out ? newProj(p->n) : NULL;
  if (out) *out = q;
  if (!q) return 0;
  q->ox = p->ox, q->oy = p->oy, q->ux = p->ux, q->uy = p->uy;
  memcpy(q->cnt, p->cnt, p->n * sizeof(double));
  fn(p, q, arg);
  return 1;
}

static double at(const Proj *p, int i) { return p->v[i < 0 ? 0 : i >= p->n ? p->n - 1 : i]; }

typedef struct { const int *k; intptr_t size; } Kernel;

static void filterFn(const Proj *p, Proj *q, const void *arg) {
  const Kernel *k = arg;
  for (int i = 0; i < p->n; i++)
    for (intptr_t j = 0; j < k->size; j++) q->v[i] += k->k[j] * at(p, i + (int)(j - k->size / 2));
}

static void deriveFn(const Proj *p, Proj *q, const void *arg) {
  for (int i = 0; i < p->n; i++) q->v[i] = (at(p, i + 1) - at(p, i - 1)) / 2;
}

static void normalizeFn(const Proj *p, Proj *q, const void *arg) {
  memcpy(q->v, p->v, p->n * sizeof(double));
  average(q);
}

int Filter(void *in, const int *kernel, intptr_t size, void **out) {
  Kernel k = {kernel, size};
  if (kernel && size > 0) return derived(in, out, filterFn, &k);
  if (out) *out = NULL;
  CvStubSetError(E_PARAMETER, "no filter kernel");
  return 0;
}

int Derivation(void *in, void **out) { return derived(in, out, deriveFn, NULL); }

int Normalize(void *in, void **out) { return derived(in, out, normalizeFn, NULL); }

/* where the projection changes sign, at most maxCount */
int ZeroCrossings(void *projection, intptr_t maxCount, void **results) {
  Proj *p = asProj(projection);
  Results *r = p && results ? newResults(p->n) : NULL;
  if (results) *results = r;
  for (int i = 1; r && i < p->n && r->n < maxCount; i++) {
    double a = p->v[i - 1], b = p->v[i];
    if ((a < 0 && b >= 0) || (a > 0 && b <= 0)) r->h[r->n++] = hitAt(p, i - 1 + a / (a - b), b - a);
  }
  return r != NULL;
}

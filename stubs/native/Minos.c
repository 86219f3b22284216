/* Stand-in, not the vendor runtime: libMinos.so stands in for the native pattern recognition library
 * "Minos" behind Evtetix.Cvb.Minos's MinosLib (TrainingSet, ClassifierFactory, Classifier, Correlation, Filter).
 * A plain stand-in, not the vendor's learning method:
 * - A training set keeps copies of image planes, models (a name, an advance vector and a feature
 *   window around the model's origin) and instances (a model at a position in an image). A model's
 *   image is the mean of its instances' patches; a new instance moves to the best normalised
 *   correlation within the expectation radius (below the correlation threshold only when forced).
 * - Learning keeps each model's mean patch. A classifier search finds where a patch correlates best
 *   (normalised correlation) with the image, anchors in the area, at least the contrast trigger
 *   (max - min) in the patch's place and, with normalised feedback, the threshold; it reports the
 *   model's name, anchor, quality (normalised: the correlation, else the covariance) and advance
 *   vector. Reading goes from character to character along the advance vectors. A consistency
 *   check reports matches of a model where the set has no instance of that name.
 * - Correlation: normalised correlation of a template, positions at the template's centre pixel.
 * - Filters (8 bit): convolutions, 3x3 min/max, binomial pyramids (half size) and Butterworth
 *   filters through a discrete Fourier transform.
 * Training sets and classifiers are saved in the stand-in's own binary format (files and memory
 * alike); matrices transform images by bilinear resampling. Where the image core stand-in keeps
 * coordinate systems, a model's image carries the model's origin in its own, and
 * TranslateModelOrigin takes it back from there. Handles are CvObjects (cvobject.h)
 * released by ReleaseMts / ReleaseClf / ReleaseResults; the images, models and instances of a set
 * stay owned by it (removed ones are kept until the set goes). The model name of a search or read
 * hit is handed out as UTF-16, as its callers read it. Bools are 32-bit 0/1, errors are set
 * through CvStubSetError. */
#include <stdio.h>
#include <string.h>
#include <errno.h>
#include <math.h>
#include <time.h>
#include "cvobject.h"
#include "cvcimg.h"

typedef struct { double x0, y0, x1, y1, x2, y2; } Area2D; /* P0, P1, P2 */
typedef struct { double a11, a12, a21, a22; } Matrix2D;
typedef struct { double tx, ty, a11, a12, a21, a22; } Affine; /* AffineMatrix2D: translation, matrix */
typedef struct { void *reserved; int c[25], offset; } FilterDefinition; /* rows TT..BB, columns LL..RR */
typedef struct {
  int indifferenceRadius, negativesDensity, contrastTrigger, ensembleSize, polydromy, minPairFeatures;
  int reserved[92];
  void *priv;
  int (*showProgress)(void *priv, void *instance, int total, int correct, int current); /* nonzero: stop */
} LearnControlData;
typedef int (*CheckProgress)(void *priv, void *image, void *model, int linesToDo); /* 0: stop */
typedef int (*ScanProgress)(void *priv, int linesToDo);                           /* 0: stop */

/* the image core's coordinate systems where the image core stand-in has them (else NULL) */
unsigned char GetImageCoordinates(void *image, Affine *cs) __attribute__((weak));
unsigned char SetImageCoordinates(void *image, Affine cs) __attribute__((weak));

#define FAIL(code, ...) (CvStubSetError(code, __VA_ARGS__), 0)

/* ---- texts (UTF-8, with a UTF-16 copy made when asked for) ---- */

typedef struct { char *a; uint16_t *w; } Text;

static int textSet(Text *t, const char *s) {
  char *c = strdup(s ? s : "");
  if (!c) return FAIL(E_MEMORY, "out of memory");
  free(t->a); free(t->w);
  t->a = c, t->w = NULL;
  return 1;
}

static const uint16_t *textW(Text *t) {
  size_t n = CvStubUtf8ToUtf16(t->a, NULL, 0) + 1;
  if (!t->w && (t->w = malloc(n * sizeof(uint16_t)))) CvStubUtf8ToUtf16(t->a, t->w, n);
  return t->w;
}

static void textFree(Text *t) { free(t->a); free(t->w); t->a = NULL, t->w = NULL; }

/* ---- planes of doubles ---- */

typedef struct { int w, h; double *v; } Plane;

static double *at(const Plane *p, int x, int y) { return &p->v[(size_t)y * p->w + x]; }

static int newPlane(Plane *p, int w, int h) {
  p->w = w, p->h = h, p->v = w > 0 && h > 0 ? calloc((size_t)w * h, sizeof(double)) : NULL;
  return p->v ? 1 : FAIL(E_MEMORY, "out of memory for %d x %d pixels", w, h);
}

/* a plane of an image as doubles */
static int toPlane(void *image, int plane, Plane *p) {
  p->w = ImageWidth(image), p->h = ImageHeight(image);
  return (p->v = CvStubPlanesToDoubles(image, plane, 1)) != NULL;
}

/* a new one-plane image of p with data type dt */
static void *imageOf(const Plane *p, int dt) {
  void *img = NULL;
  if (CreateGenericImageDT(1, p->w, p->h, dt, &img)) CvStubDoublesToPlane(img, 0, p->v);
  return img;
}

/* p's value at (x, y) with the coordinates clamped to the plane */
static double clamped(const Plane *p, int x, int y) {
  return *at(p, x < 0 ? 0 : x >= p->w ? p->w - 1 : x, y < 0 ? 0 : y >= p->h ? p->h - 1 : y);
}

/* Resamples in (its pixel (i, j) at the coordinates (i + ox, j + oy)) through m, bilinearly; out
 * covers the transformed pixels, its pixel (i, j) at (i + *nox, j + *noy); 0 outside in. */
static int warp(const Plane *in, double ox, double oy, Matrix2D m, Plane *out, int *nox, int *noy) {
  double det = m.a11 * m.a22 - m.a12 * m.a21, lo[2] = {INFINITY, INFINITY}, hi[2] = {-INFINITY, -INFINITY};
  if (fabs(det) < 1e-12) return FAIL(E_PARAMETER, "the matrix cannot be inverted");
  for (int k = 0; k < 4; k++) {
    double x = ox + (k & 1 ? in->w - 1 : 0), y = oy + (k & 2 ? in->h - 1 : 0);
    double p[2] = {m.a11 * x + m.a12 * y, m.a21 * x + m.a22 * y};
    for (int d = 0; d < 2; d++) lo[d] = fmin(lo[d], p[d]), hi[d] = fmax(hi[d], p[d]);
  }
  *nox = (int)floor(lo[0] + 1e-9), *noy = (int)floor(lo[1] + 1e-9);
  if (!newPlane(out, (int)ceil(hi[0] - 1e-9) - *nox + 1, (int)ceil(hi[1] - 1e-9) - *noy + 1)) return 0;
  for (int j = 0; j < out->h; j++)
    for (int i = 0; i < out->w; i++) {
      double X = i + *nox, Y = j + *noy;
      double x = (m.a22 * X - m.a12 * Y) / det - ox, y = (-m.a21 * X + m.a11 * Y) / det - oy;
      if (x < -1e-9 || y < -1e-9 || x > in->w - 1 + 1e-9 || y > in->h - 1 + 1e-9) continue;
      int x0 = (int)floor(x), y0 = (int)floor(y);
      double fx = x - x0, fy = y - y0;
      *at(out, i, j) = (1 - fy) * ((1 - fx) * clamped(in, x0, y0) + fx * clamped(in, x0 + 1, y0)) +
                       fy * ((1 - fx) * clamped(in, x0, y0 + 1) + fx * clamped(in, x0 + 1, y0 + 1));
    }
  return 1;
}

static void mapPoint(Matrix2D m, double *x, double *y) {
  double X = m.a11 * *x + m.a12 * *y;
  *y = m.a21 * *x + m.a22 * *y, *x = X;
}

/* ---- patches and their normalised correlation ---- */

typedef struct { int w, h; double *c, norm; } Patch; /* values less their mean, and their norm */

static void setNorm(Patch *t) {
  double ss = 0;
  for (size_t i = 0; i < (size_t)t->w * t->h; i++) ss += t->c[i] * t->c[i];
  t->norm = sqrt(ss);
}

static int makePatch(Patch *t, const Plane *p) {
  double mean = 0;
  size_t n = (size_t)p->w * p->h;
  t->w = p->w, t->h = p->h, t->c = malloc(n * sizeof(double));
  if (!t->c) return FAIL(E_MEMORY, "out of memory");
  for (size_t i = 0; i < n; i++) mean += p->v[i] / n;
  for (size_t i = 0; i < n; i++) t->c[i] = p->v[i] - mean;
  setNorm(t);
  return 1;
}

/* normalised correlation of t with the image area whose top left is (x0, y0) (inside the image),
 * with the covariance and the area's contrast (max - min) */
static double corr(const Plane *img, int x0, int y0, const Patch *t, double *cov, double *contrast) {
  double sa = 0, saa = 0, sca = 0, lo = INFINITY, hi = -INFINITY, n = (double)t->w * t->h;
  for (int j = 0; j < t->h; j++) {
    const double *a = at(img, x0, y0 + j), *c = t->c + (size_t)j * t->w;
    for (int i = 0; i < t->w; i++) {
      sa += a[i], saa += a[i] * a[i], sca += c[i] * a[i];
      lo = fmin(lo, a[i]), hi = fmax(hi, a[i]);
    }
  }
  double var = saa - sa * sa / n;
  *cov = sca / n, *contrast = hi - lo;
  return var > 1e-9 && t->norm > 1e-9 ? sca / (t->norm * sqrt(var)) : 0;
}

/* ---- classifiers and their search ---- */

typedef struct { Text name; int adx, ady, l, t, r, b; Patch p; } ClfModel; /* patch pixel (0, 0) at anchor + (l, t) */
typedef struct {
  CvObject obj;
  ClfModel *m;
  int n, trigger, quality, lcs[6];
  double threshold;
  Text created, mtsName, comment;
} Clf;

typedef struct { double q, cov; int x, y, m; } Hit;

typedef struct {
  const Clf *c;
  Plane img;
  Area2D a;
  int only, step; /* only: the one model searched, -1 for all */
  double thr;     /* least correlation of a hit */
  int (*line)(void *ctx, int linesToDo); /* 0: stop */
  void *ctx;
} Search;

static void clfDestroy(CvObject *o) {
  Clf *c = (Clf *)o;
  for (int i = 0; i < c->n; i++) textFree(&c->m[i].name), free(c->m[i].p.c);
  free(c->m);
  textFree(&c->created), textFree(&c->mtsName), textFree(&c->comment);
  free(c);
}

static void *as(void *h, void (*destroy)(CvObject *), const char *what) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == destroy) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no Minos %s", h, what);
  return NULL;
}
#define AS_CLF(h) ((Clf *)as(h, clfDestroy, "classifier"))

static int inArea(const Area2D *a, double x, double y) {
  double ux = a->x1 - a->x0, uy = a->y1 - a->y0, vx = a->x2 - a->x0, vy = a->y2 - a->y0, det = ux * vy - uy * vx;
  if (fabs(det) < 1e-9) return 1; /* a degenerate area is its bounding box */
  double s = ((x - a->x0) * vy - (y - a->y0) * vx) / det, t = (ux * (y - a->y0) - uy * (x - a->x0)) / det;
  return s > -1e-9 && s < 1 + 1e-9 && t > -1e-9 && t < 1 + 1e-9;
}

/* the area's bounding box in the image */
static void areaBox(const Area2D *a, int w, int h, int *x0, int *y0, int *x1, int *y1) {
  double xs[4] = {a->x0, a->x1, a->x2, a->x1 + a->x2 - a->x0}, ys[4] = {a->y0, a->y1, a->y2, a->y1 + a->y2 - a->y0};
  double lx = xs[0], hx = xs[0], ly = ys[0], hy = ys[0];
  for (int i = 1; i < 4; i++) lx = fmin(lx, xs[i]), hx = fmax(hx, xs[i]), ly = fmin(ly, ys[i]), hy = fmax(hy, ys[i]);
  *x0 = (int)fmax(0, ceil(lx - 1e-9)), *x1 = (int)fmin(w - 1, floor(hx + 1e-9));
  *y0 = (int)fmax(0, ceil(ly - 1e-9)), *y1 = (int)fmin(h - 1, floor(hy + 1e-9));
}

static Area2D moved(Area2D a, double dx, double dy) {
  return (Area2D){a.x0 + dx, a.y0 + dy, a.x1 + dx, a.y1 + dy, a.x2 + dx, a.y2 + dy};
}

static Area2D whole(void *image) { return (Area2D){0, 0, ImageWidth(image) - 1, 0, 0, ImageHeight(image) - 1}; }

/* the best model anchored at (x, y); q -1 where no model fits or the contrast is below the trigger */
static Hit best(const Search *s, int x, int y) {
  Hit h = {-1, 0, x, y, -1};
  for (int k = 0; k < s->c->n; k++) {
    const ClfModel *md = &s->c->m[k];
    int x0 = x + md->l, y0 = y + md->t;
    double cov, contrast, q;
    if ((s->only >= 0 && k != s->only) || x0 < 0 || y0 < 0 || x0 + md->p.w > s->img.w || y0 + md->p.h > s->img.h) continue;
    q = corr(&s->img, x0, y0, &md->p, &cov, &contrast);
    if (contrast >= s->c->trigger && q > h.q) h.q = q, h.cov = cov, h.m = k;
  }
  return h;
}

/* moves h to a better neighbour anchor in the area while there is one */
static void climb(const Search *s, Hit *h) {
  for (int movedTo = 1; movedTo;) {
    movedTo = 0;
    for (int d = 0; d < 9; d++) {
      Hit n = best(s, h->x + d % 3 - 1, h->y + d / 3 - 1);
      if (n.q > h->q && inArea(&s->a, n.x, n.y)) *h = n, movedTo = 1;
    }
  }
}

/* Scans the anchors of the area on the density's grid; returns the hits at or above the threshold
 * that are better than their grid neighbours (first: just the first such anchor in scan order),
 * each moved to its best neighbour; -1 on a stop from the line callback. *hits is malloc'ed. */
static int scan(const Search *s, int first, Hit **hits) {
  int x0, y0, x1, y1, n = 0;
  areaBox(&s->a, s->img.w, s->img.h, &x0, &y0, &x1, &y1);
  int gw = x1 < x0 ? 0 : (x1 - x0) / s->step + 1, gh = y1 < y0 ? 0 : (y1 - y0) / s->step + 1;
  Hit *g = calloc((size_t)gw * gh + 1, sizeof(Hit));
  *hits = malloc(((size_t)gw * gh + 1) * sizeof(Hit));
  if (!g || !*hits) return free(g), free(*hits), *hits = NULL, CvStubSetError(E_MEMORY, "out of memory"), -1;
  for (int j = 0; j < gh; j++) {
    if (s->line && !s->line(s->ctx, gh - j)) return free(g), -1;
    for (int i = 0; i < gw; i++) {
      int x = x0 + i * s->step, y = y0 + j * s->step;
      Hit *h = &g[(size_t)j * gw + i];
      *h = inArea(&s->a, x, y) ? best(s, x, y) : (Hit){-1, 0, x, y, -1};
      if (first && h->q >= s->thr && h->m >= 0) {
        (*hits)[n++] = *h;
        climb(s, *hits);
        return free(g), n;
      }
    }
  }
  for (int j = 0; !first && j < gh; j++)
    for (int i = 0; i < gw; i++) {
      Hit *h = &g[(size_t)j * gw + i];
      int top = h->q >= s->thr && h->m >= 0;
      for (int d = 0; top && d < 9; d++) { /* ties go to the first in scan order */
        int u = i + d % 3 - 1, v = j + d / 3 - 1;
        if (d != 4 && u >= 0 && v >= 0 && u < gw && v < gh) {
          double q = g[(size_t)v * gw + u].q;
          top = d < 4 ? h->q > q : h->q >= q;
        }
      }
      if (top) (*hits)[n] = *h, climb(s, &(*hits)[n++]);
    }
  return free(g), n;
}

static int densityStep(int density) { return density > 0 && density < 1000 ? (1000 + density - 1) / density : 1; }

/* a search of clf on a plane of image in the area; thr: the least correlation of a hit */
static int startSearch(Search *s, const Clf *c, void *image, int plane, int density, Area2D a, int only) {
  *s = (Search){c, {0}, a, only, densityStep(density), c->quality == 1 ? c->threshold : 1e-9, NULL, NULL};
  return toPlane(image, plane, &s->img);
}

/* the best hit of s (h->m -1: none) */
static int optimum(const Search *s, Hit *h) {
  Hit *hits;
  int n = scan(s, 0, &hits);
  *h = (Hit){0, 0, 0, 0, -1};
  for (int i = 0; i < n; i++)
    if (h->m < 0 || hits[i].q > h->q) *h = hits[i];
  free(hits);
  return n >= 0;
}

/* the parabola's vertex offset through q(-1), q(0), q(1) */
static double vertex(double qm, double q0, double qp) {
  double d = qm - 2 * q0 + qp;
  return qm < 0 || qp < 0 || d >= 0 ? 0 : fmax(-0.5, fmin(0.5, (qm - qp) / (2 * d)));
}

/* ---- results ---- */

typedef struct { double q, x, y, dx, dy; Text name; int id; } Result;
typedef struct { CvObject obj; Result *r; int n; } Results;

static void resultsDestroy(CvObject *o) {
  Results *rs = (Results *)o;
  for (int i = 0; i < rs->n; i++) textFree(&rs->r[i].name);
  free(rs->r);
  free(rs);
}

static Results *newResults(void) {
  Results *rs = cvobj_alloc(sizeof(Results), CVOBJ_KIND_OTHER, resultsDestroy);
  if (!rs) CvStubSetError(E_MEMORY, "out of memory");
  return rs;
}

static int addResult(Results *rs, double q, double x, double y, double dx, double dy, const char *name, int id) {
  Result *r = realloc(rs->r, (rs->n + 1) * sizeof(Result));
  if (!r) return FAIL(E_MEMORY, "out of memory");
  rs->r = r;
  r[rs->n] = (Result){q, x, y, dx, dy, {NULL, NULL}, id};
  return textSet(&r[rs->n++].name, name);
}

static double reported(const Clf *c, const Hit *h) { return c->quality == 1 ? h->q : h->cov; }

static int byQuality(const void *a, const void *b) {
  double d = ((const Hit *)b)->q - ((const Hit *)a)->q;
  return d > 0 ? 1 : d < 0 ? -1 : 0;
}

/* the hits of s best first, none closer than locality to a better one, at most maxSearch */
static int allHits(const Search *s, int locality, int maxSearch, Hit **hits) {
  int n = scan(s, 0, hits), k = 0;
  if (n <= 0) return n;
  qsort(*hits, n, sizeof(Hit), byQuality);
  for (int i = 0; i < n && k < maxSearch; i++) {
    int near = 0;
    for (int j = 0; j < k && !near; j++)
      near = hypot((*hits)[i].x - (*hits)[j].x, (*hits)[i].y - (*hits)[j].y) <= locality;
    if (!near) (*hits)[k++] = (*hits)[i];
  }
  return k;
}

static Results *resultsOf(const Clf *c, const Hit *hits, int n) {
  Results *rs = newResults();
  for (int i = 0; rs && i < n; i++) {
    const ClfModel *m = &c->m[hits[i].m];
    if (!addResult(rs, reported(c, &hits[i]), hits[i].x, hits[i].y, m->adx, m->ady, m->name.a, hits[i].m))
      cvobj_release(rs), rs = NULL;
  }
  return rs;
}

int SearchResultsCount(void *results) {
  Results *rs = as(results, resultsDestroy, "result list");
  return rs ? rs->n : -1;
}

static Result *resultAt(void *results, int index) {
  Results *rs = as(results, resultsDestroy, "result list");
  if (rs && (index < 0 || index >= rs->n)) CvStubSetError(E_INDEX, "no result %d", index);
  return rs && index >= 0 && index < rs->n ? &rs->r[index] : NULL;
}

static int putResult(Result *r, double *q, double *x, double *y, double *dx, double *dy, int *id) {
  if (!r) return 0;
  *q = r->q, *x = r->x, *y = r->y, *dx = r->dx, *dy = r->dy, *id = r->id;
  return 1;
}

int SearchResult(void *results, int index, double *q, double *x, double *y, double *dx, double *dy, const char **name, int *id) {
  Result *r = resultAt(results, index);
  *name = r ? r->name.a : NULL;
  return putResult(r, q, x, y, dx, dy, id);
}

int SearchResultW(void *results, int index, double *q, double *x, double *y, double *dx, double *dy, const uint16_t **name, int *id) {
  Result *r = resultAt(results, index);
  *name = r ? textW(&r->name) : NULL;
  return putResult(r, q, x, y, dx, dy, id);
}

int ReleaseResults(void **results) {
  if (!results || !as(*results, resultsDestroy, "result list")) return 0;
  cvobj_release(*results);
  *results = NULL;
  return 1;
}

/* ---- classifier search and reading ---- */

/* mode 0: first hit, 1: optimum, 2: optimum with a subpixel position */
static int search(void *clf, void *image, int plane, int density, Area2D area, int mode, double *q, double *x,
                  double *y, double *dx, double *dy, const uint16_t **name) {
  Clf *c = AS_CLF(clf);
  Search s = {0};
  Hit h = {0, 0, 0, 0, -1}, *hits = NULL;
  int ok = c && startSearch(&s, c, image, plane, density, area, -1);
  if (ok && mode == 0) {
    int n = scan(&s, 1, &hits);
    if (n > 0) h = hits[0];
    ok = n >= 0;
  } else if (ok) ok = optimum(&s, &h);
  *q = *x = *y = *dx = *dy = 0, *name = NULL;
  if (ok && h.m >= 0) {
    ClfModel *m = &c->m[h.m];
    *q = reported(c, &h), *x = h.x, *y = h.y, *dx = m->adx, *dy = m->ady, *name = textW(&m->name);
    if (mode == 2) { /* the vertices of parabolas through the neighbours' qualities */
      s.only = h.m;
      *x += vertex(best(&s, h.x - 1, h.y).q, h.q, best(&s, h.x + 1, h.y).q);
      *y += vertex(best(&s, h.x, h.y - 1).q, h.q, best(&s, h.x, h.y + 1).q);
    }
  }
  free(hits);
  free(s.img.v);
  return ok;
}

int SearchFirst(void *clf, void *image, int plane, int density, Area2D area, double *q, double *x, double *y,
                double *dx, double *dy, const uint16_t **name) {
  return search(clf, image, plane, density, area, 0, q, x, y, dx, dy, name);
}

int SearchOptimum(void *clf, void *image, int plane, int density, Area2D area, double *q, double *x, double *y,
                  double *dx, double *dy, const uint16_t **name) {
  return search(clf, image, plane, density, area, 1, q, x, y, dx, dy, name);
}

int SubpixelOptimum(void *clf, void *image, int plane, int density, Area2D area, double *q, double *x, double *y,
                    double *dx, double *dy, const uint16_t **name) {
  return search(clf, image, plane, density, area, 2, q, x, y, dx, dy, name);
}

int SearchAll(void *clf, void *image, int plane, int density, Area2D area, int locality, int maxSearch, void **results) {
  Clf *c = AS_CLF(clf);
  Search s = {0};
  Hit *hits = NULL;
  int n = c && startSearch(&s, c, image, plane, density, area, -1) ? allHits(&s, locality, maxSearch, &hits) : -1;
  *results = n >= 0 ? resultsOf(c, hits, n) : NULL;
  free(hits);
  free(s.img.v);
  return *results != NULL;
}

/* Reads characters: the best hit in the start area, then from each character the best hit in the
 * OCR area moved to its anchor plus advance vector, up to maxSearch. The token gets the names
 * (UTF-8 or, with wide, UTF-16, cut to maxSearch + 1 units with the zero); first and last are the
 * first and the last character read. Returns the number read, -1 on error. */
static int readChars(Clf *c, void *image, int plane, int density, Area2D start, Area2D ocr, int maxSearch,
                     Hit *first, Hit *last, Results *rs, void *token, int wide) {
  Search s;
  int n = 0, len = 0;
  Hit h;
  if (!c || !startSearch(&s, c, image, plane, density, start, -1)) return -1;
  if (token) wide ? (void)(*(uint16_t *)token = 0) : (void)(*(char *)token = 0);
  while (n < maxSearch && optimum(&s, &h) && h.m >= 0) {
    ClfModel *m = &c->m[h.m];
    if (n++ == 0) *first = h;
    *last = h;
    if (rs && !addResult(rs, reported(c, &h), h.x, h.y, m->adx, m->ady, m->name.a, h.m)) return free(s.img.v), -1;
    if (token && wide) len += CvStubUtf8ToUtf16(m->name.a, (uint16_t *)token + len, maxSearch + 1 - len);
    else if (token) len += snprintf((char *)token + len, maxSearch + 1 - len, "%s", m->name.a);
    if (len > maxSearch) len = maxSearch;
    if (m->adx == 0 && m->ady == 0) break; /* no way on */
    s.a = moved(ocr, h.x + m->adx, h.y + m->ady);
  }
  free(s.img.v);
  return n;
}

static int readToken(void *clf, void *image, int plane, int density, Area2D start, Area2D ocr, int maxSearch, int last,
                     double *q, double *x, double *y, double *dx, double *dy, const uint16_t **name, int *count,
                     void *token, int wide) {
  Clf *c = AS_CLF(clf);
  Hit first = {0, 0, 0, 0, -1}, end = first, *h = last ? &end : &first;
  *count = readChars(c, image, plane, density, start, ocr, maxSearch, &first, &end, NULL, token, wide);
  *q = *x = *y = *dx = *dy = 0, *name = NULL;
  if (h->m >= 0) {
    ClfModel *m = &c->m[h->m];
    *q = reported(c, h), *x = h->x, *y = h->y, *dx = m->adx, *dy = m->ady, *name = textW(&m->name);
  }
  return *count >= 0;
}

#define READ_ARGS void *clf, void *image, int plane, int density, Area2D start, Area2D ocr, int maxSearch, double *q, \
  double *x, double *y, double *dx, double *dy, const uint16_t **name, int *count
#define READ_PASS clf, image, plane, density, start, ocr, maxSearch
int ReadToken(READ_ARGS, char *token) { return readToken(READ_PASS, 1, q, x, y, dx, dy, name, count, token, 0); }
int ReadTokenW(READ_ARGS, uint16_t *token) { return readToken(READ_PASS, 1, q, x, y, dx, dy, name, count, token, 1); }
int ReadTokenFirst(READ_ARGS, char *token) { return readToken(READ_PASS, 0, q, x, y, dx, dy, name, count, token, 0); }
int ReadTokenFirstW(READ_ARGS, uint16_t *token) { return readToken(READ_PASS, 0, q, x, y, dx, dy, name, count, token, 1); }

int ReadCharacterList(void *clf, void *image, int plane, int density, Area2D start, Area2D ocr, int maxSearch, void **results) {
  Hit first, last;
  Results *rs = newResults();
  if (rs && readChars(AS_CLF(clf), image, plane, density, start, ocr, maxSearch, &first, &last, rs, NULL, 0) < 0)
    cvobj_release(rs), rs = NULL;
  *results = rs;
  return rs != NULL;
}

/* ---- correlation ---- */

/* a classifier of one model: the template, anchored at its centre pixel */
static int templateClf(Clf *c, ClfModel *m, void *tpl, int plane) {
  Plane p;
  *c = (Clf){.m = m, .n = 1, .quality = 1};
  *m = (ClfModel){{"", NULL}};
  if (!toPlane(tpl, plane, &p)) return 0;
  m->l = -(p.w / 2), m->t = -(p.h / 2), m->r = m->l + p.w - 1, m->b = m->t + p.h - 1;
  int ok = makePatch(&m->p, &p);
  free(p.v);
  return ok;
}

int OptCorrelation(void *image, void *tpl, int plane, int tplPlane, int density, Area2D area, int subPixel,
                   double *q, double *x, double *y) {
  Clf c;
  ClfModel m;
  Search s = {0};
  Hit h = {0, 0, 0, 0, -1};
  int ok = templateClf(&c, &m, tpl, tplPlane) && startSearch(&s, &c, image, plane, density, area, 0) && optimum(&s, &h);
  *q = h.m >= 0 ? h.q : 0, *x = h.x, *y = h.y;
  if (ok && h.m >= 0 && subPixel) {
    *x += vertex(best(&s, h.x - 1, h.y).q, h.q, best(&s, h.x + 1, h.y).q);
    *y += vertex(best(&s, h.x, h.y - 1).q, h.q, best(&s, h.x, h.y + 1).q);
  }
  free(m.p.c);
  free(s.img.v);
  return ok;
}

typedef struct { ScanProgress cb; void *priv; } ScanCtx;
static int scanLine(void *ctx, int linesToDo) { ScanCtx *c = ctx; return c->cb(c->priv, linesToDo); }

int OptCorrelations(void *image, void *tpl, int plane, int tplPlane, int density, Area2D area, double threshold,
                    int radius, int maxSearch, ScanProgress callback, void *priv, void **results) {
  Clf c;
  ClfModel m;
  Search s = {0};
  Hit *hits = NULL;
  ScanCtx ctx = {callback, priv};
  int n = templateClf(&c, &m, tpl, tplPlane) && startSearch(&s, &c, image, plane, density, area, 0) ? 0 : -1;
  s.thr = fmax(threshold, 1e-9), s.line = callback ? scanLine : NULL, s.ctx = &ctx;
  if (n == 0) n = allHits(&s, radius, maxSearch, &hits);
  *results = n >= 0 ? resultsOf(&c, hits, n) : NULL;
  free(hits);
  free(m.p.c);
  free(s.img.v);
  return *results != NULL;
}

/* ---- training sets ---- */

typedef struct Mts Mts;
typedef struct { CvObject obj; Mts *mts; void *image; } MImage;
typedef struct { CvObject obj; Mts *mts; Text name; double adx, ady; int l, t, r, b; void *img; } Model;
typedef struct { CvObject obj; Mts *mts; MImage *image; Model *model; double x, y; } Inst;
struct Mts {
  CvObject obj;
  MImage **im;
  Model **md;
  Inst **in;
  CvObject **dead; /* removed items, kept for the handles the caller may still hold */
  int nim, nmd, nin, ndead, modified;
  double radius, threshold;
  Text comment;
  Area2D lastFw;
};

static void imDestroy(CvObject *o) { ReleaseObject(&((MImage *)o)->image); free(o); }
static void mdDestroy(CvObject *o) { Model *m = (Model *)o; textFree(&m->name); ReleaseObject(&m->img); free(m); }
static void inDestroy(CvObject *o) { free(o); }
static void mtsDestroy(CvObject *o) {
  Mts *m = (Mts *)o;
  for (int i = 0; i < m->nin; i++) cvobj_release(m->in[i]);
  for (int i = 0; i < m->nmd; i++) cvobj_release(m->md[i]);
  for (int i = 0; i < m->nim; i++) cvobj_release(m->im[i]);
  for (int i = 0; i < m->ndead; i++) cvobj_release(m->dead[i]);
  free(m->in); free(m->md); free(m->im); free(m->dead);
  textFree(&m->comment);
  free(m);
}
#define AS_MTS(h) ((Mts *)as(h, mtsDestroy, "training set"))
#define AS_IM(h) ((MImage *)as(h, imDestroy, "training set image"))
#define AS_MD(h) ((Model *)as(h, mdDestroy, "model"))
#define AS_IN(h) ((Inst *)as(h, inDestroy, "instance"))

static int push(void *arr, int *n, void *item) {
  void **a = realloc(*(void ***)arr, (*n + 1) * sizeof(void *));
  if (!a) return FAIL(E_MEMORY, "out of memory");
  a[(*n)++] = item;
  *(void ***)arr = a;
  return 1;
}

static int indexIn(void *arr, int n, const void *item) {
  for (int i = 0; i < n; i++)
    if ((*(void ***)arr)[i] == item) return i;
  return -1;
}

/* takes item out of the array into the set's removed items */
static void bury(Mts *m, void *arr, int *n, void *item) {
  void **a = *(void ***)arr;
  int i = indexIn(arr, *n, item);
  memmove(a + i, a + i + 1, (--*n - i) * sizeof(void *));
  if (!push(&m->dead, &m->ndead, item)) cvobj_release(item);
  m->modified = 1;
}

static Mts *newMts(double radius, double threshold) {
  Mts *m = cvobj_alloc(sizeof(Mts), CVOBJ_KIND_OTHER, mtsDestroy);
  if (m && textSet(&m->comment, "")) m->radius = radius, m->threshold = threshold;
  else if (m) cvobj_release(m), m = NULL;
  else CvStubSetError(E_MEMORY, "out of memory");
  return m;
}

/* a copy of a plane of an image in the set */
static MImage *addImage(Mts *m, void *image, int plane) {
  Plane p;
  MImage *im = toPlane(image, plane, &p) ? cvobj_alloc(sizeof(MImage), CVOBJ_KIND_OTHER, imDestroy) : NULL;
  if (im && !(im->image = imageOf(&p, ImageDatatype(image, plane)))) cvobj_release(im), im = NULL;
  if (im && !push(&m->im, &m->nim, im)) cvobj_release(im), im = NULL;
  if (im) im->mts = m, m->modified = 1;
  free(p.v);
  return im;
}

static int fits(const Model *md, void *image, double x, double y) {
  int X = (int)lround(x), Y = (int)lround(y);
  return X + md->l >= 0 && Y + md->t >= 0 && X + md->r < ImageWidth(image) && Y + md->b < ImageHeight(image);
}

static Model *addModel(Mts *m, const char *name, int l, int t, int r, int b) {
  Model *md = cvobj_alloc(sizeof(Model), CVOBJ_KIND_OTHER, mdDestroy);
  if (md && (!textSet(&md->name, name) || !push(&m->md, &m->nmd, md))) cvobj_release(md), md = NULL;
  if (md) md->mts = m, md->l = l, md->t = t, md->r = r, md->b = b, m->modified = 1;
  return md;
}

static Inst *addInst(Mts *m, MImage *im, Model *md, double x, double y) {
  Inst *in = cvobj_alloc(sizeof(Inst), CVOBJ_KIND_OTHER, inDestroy);
  if (in && !push(&m->in, &m->nin, in)) cvobj_release(in), in = NULL;
  if (in) in->mts = m, in->image = im, in->model = md, in->x = x, in->y = y, m->modified = 1, ReleaseObject(&md->img);
  return in;
}

static void removeInst(Inst *in) { ReleaseObject(&in->model->img); bury(in->mts, &in->mts->in, &in->mts->nin, in); }

/* the mean of the patches of a model's instances as a plane; 0 without instances */
static int meanPatch(const Model *md, Plane *p) {
  int n = 0;
  Mts *m = md->mts;
  if (!newPlane(p, md->r - md->l + 1, md->b - md->t + 1)) return 0;
  for (int k = 0; k < m->nin; k++) {
    Inst *in = m->in[k];
    Plane src;
    if (in->model != md || !toPlane(in->image->image, 0, &src)) continue;
    for (int j = 0; j < p->h; j++)
      for (int i = 0; i < p->w; i++) *at(p, i, j) += clamped(&src, (int)lround(in->x) + md->l + i, (int)lround(in->y) + md->t + j);
    free(src.v);
    n++;
  }
  for (size_t i = 0; n && i < (size_t)p->w * p->h; i++) p->v[i] /= n;
  if (!n) free(p->v), CvStubSetError(E_NOTPRESENT, "model '%s' has no instances", md->name.a);
  return n > 0;
}

/* a classifier model of the model's mean patch */
static int clfModelOf(const Model *md, ClfModel *cm) {
  Plane p;
  *cm = (ClfModel){{NULL, NULL}, (int)lround(md->adx), (int)lround(md->ady), md->l, md->t, md->r, md->b};
  if (!meanPatch(md, &p)) return 0;
  int ok = makePatch(&cm->p, &p) && textSet(&cm->name, md->name.a);
  free(p.v);
  if (!ok) free(cm->p.c), textFree(&cm->name);
  return ok;
}

/* Learns the models with instances; progress, if given, is called for each instance with the
 * number of instances so far whose own model correlates best at their place. */
static Clf *learn(Mts *m, const char *name, const LearnControlData *lcs) {
  Clf *c = cvobj_alloc(sizeof(Clf), CVOBJ_KIND_OTHER, clfDestroy);
  char date[32];
  time_t now = time(NULL);
  struct tm tm;
  strftime(date, sizeof date, "%d/%m/%Y %H:%M:%S", localtime_r(&now, &tm));
  int ok = c && (c->m = calloc(m->nmd + 1, sizeof(ClfModel))) && textSet(&c->created, date) &&
           textSet(&c->mtsName, name) && textSet(&c->comment, "");
  if (c) c->trigger = lcs->contrastTrigger, c->quality = 1, c->threshold = m->threshold;
  if (c) memcpy(c->lcs, lcs, sizeof c->lcs);
  for (int i = 0; ok && i < m->nmd; i++)
    if (clfModelOf(m->md[i], &c->m[c->n])) c->n++;
  int current = 0, correct = 0, stop = 0;
  for (int i = 0; ok && lcs->showProgress && i < m->nim && !stop; i++) {
    Search s = {c, {0}, {0}, -1, 1, -1, NULL, NULL};
    ok = toPlane(m->im[i]->image, 0, &s.img);
    for (int k = 0; ok && k < m->nin && !stop; k++) {
      Inst *in = m->in[k];
      if (in->image != m->im[i]) continue;
      Hit h = best(&s, (int)lround(in->x), (int)lround(in->y));
      correct += h.m >= 0 && !strcmp(c->m[h.m].name.a, in->model->name.a);
      stop = lcs->showProgress(lcs->priv, in, m->nin, correct, ++current);
    }
    free(s.img.v);
  }
  if (ok && !c->n) ok = FAIL(E_NOTPRESENT, "the training set has no model with instances");
  if (!ok && c) cvobj_release(c), c = NULL;
  return c;
}

int LearnCLFFromMTS(void *mts, const char *name, LearnControlData lcs, void **clf) {
  Mts *m = AS_MTS(mts);
  *clf = m ? learn(m, name, &lcs) : NULL;
  return *clf != NULL;
}

int LearnCLFFromMTSW(void *mts, const uint16_t *name, LearnControlData lcs, void **clf) {
  return CVSTUB_UTF8(u, name, LearnCLFFromMTS(mts, u, lcs, clf));
}

void *CreateMTS(double radius, double threshold) { return newMts(radius, threshold); }

int ReleaseMts(void **mts) {
  if (!mts || !AS_MTS(*mts)) return 0;
  cvobj_release(*mts);
  *mts = NULL;
  return 1;
}

int NumMTSClasses(void *mts) {
  Mts *m = AS_MTS(mts);
  int n = 0;
  for (int i = 0; m && i < m->nmd; i++) {
    int seen = 0;
    for (int k = 0; k < i && !seen; k++) seen = !strcmp(m->md[k]->name.a, m->md[i]->name.a);
    n += !seen;
  }
  return m ? n : -1;
}

int GetMTSModified(void *mts, int *modified) { Mts *m = AS_MTS(mts); if (m) *modified = m->modified; return m != NULL; }
int SetMTSModified(void *mts, int modified) { Mts *m = AS_MTS(mts); if (m) m->modified = modified != 0; return m != NULL; }

int GetMTSExtent(void *mts, int *ax, int *ay, int *bx, int *by) {
  Mts *m = AS_MTS(mts);
  *ax = *ay = *bx = *by = 0;
  for (int i = 0; m && i < m->nmd; i++) {
    Model *md = m->md[i];
    *ax = i && *ax < md->l ? *ax : md->l, *ay = i && *ay < md->t ? *ay : md->t;
    *bx = i && *bx > md->r ? *bx : md->r, *by = i && *by > md->b ? *by : md->b;
  }
  return m != NULL;
}

int GetMTSLastFeatureWnd(void *mts, Area2D *area) { Mts *m = AS_MTS(mts); if (m) *area = m->lastFw; return m != NULL; }

const char *MTSComment(void *mts) { Mts *m = AS_MTS(mts); return m ? m->comment.a : NULL; }
const uint16_t *MTSCommentW(void *mts) { Mts *m = AS_MTS(mts); return m ? textW(&m->comment) : NULL; }
int SetMTSComment(void *mts, const char *s) {
  Mts *m = AS_MTS(mts);
  return m && textSet(&m->comment, s) && (m->modified = 1);
}
int SetMTSCommentW(void *mts, const uint16_t *s) { return CVSTUB_UTF8(u, s, SetMTSComment(mts, u)); }

int GetMTSCorelParams(void *mts, double *radius, double *threshold) {
  Mts *m = AS_MTS(mts);
  if (m) *radius = m->radius, *threshold = m->threshold;
  return m != NULL;
}

int SetMTSCorelParams(void *mts, double radius, double threshold) {
  Mts *m = AS_MTS(mts);
  if (m && (radius < 0 || threshold < 0 || threshold > 1))
    return FAIL(E_PARAMETER, "invalid expectation radius %g or correlation threshold %g", radius, threshold);
  if (m) m->radius = radius, m->threshold = threshold, m->modified = 1;
  return m != NULL;
}

/* the advance vector of all models, or (setAll 0) of those without one */
int SetMTSGlobalAdvance(void *mts, int setAll, double dx, double dy) {
  Mts *m = AS_MTS(mts);
  for (int i = 0; m && i < m->nmd; i++)
    if (setAll || (m->md[i]->adx == 0 && m->md[i]->ady == 0)) m->md[i]->adx = dx, m->md[i]->ady = dy, m->modified = 1;
  return m != NULL;
}

/* images */

int NumMTSImages(void *mts) { Mts *m = AS_MTS(mts); return m ? m->nim : -1; }

void *MTSImage(void *mts, int index) {
  Mts *m = AS_MTS(mts);
  if (m && (index < 0 || index >= m->nim)) CvStubSetError(E_INDEX, "no image %d", index);
  return m && index >= 0 && index < m->nim ? m->im[index] : NULL;
}

int MTSImageIndex(void *image) { MImage *im = AS_IM(image); return im && im->mts ? indexIn(&im->mts->im, im->mts->nim, im) : -1; }

void *NewMTSImageIndex(void *mts, void *image, int plane) { Mts *m = AS_MTS(mts); return m ? addImage(m, image, plane) : NULL; }

int RemoveMTSImage(void *image) {
  MImage *im = AS_IM(image);
  if (!im || !im->mts) return im ? FAIL(E_NOTPRESENT, "the image is not in a training set") : 0;
  for (int k = im->mts->nin - 1; k >= 0; k--)
    if (im->mts->in[k]->image == im) removeInst(im->mts->in[k]);
  bury(im->mts, &im->mts->im, &im->mts->nim, im);
  im->mts = NULL;
  return 1;
}

void *GetImageFromImage(void *image) { MImage *im = AS_IM(image); return im ? im->image : NULL; }

/* a new image with the set's image transformed through m, and its instances on it */
static MImage *transformImage(Mts *to, MImage *im, Matrix2D mat, Model **models) {
  Plane p, w;
  int ox, oy;
  MImage *out = NULL;
  if (toPlane(im->image, 0, &p) && warp(&p, 0, 0, mat, &w, &ox, &oy)) {
    if ((out = cvobj_alloc(sizeof(MImage), CVOBJ_KIND_OTHER, imDestroy)) && (out->image = imageOf(&w, ImageDatatype(im->image, 0))) &&
        push(&to->im, &to->nim, out))
      out->mts = to, to->modified = 1;
    else if (out) cvobj_release(out), out = NULL;
    free(w.v);
  }
  free(p.v);
  Mts *from = im->mts;
  for (int k = 0, n = from->nin; out && k < n; k++) {
    Inst *in = from->in[k];
    double x = in->x, y = in->y;
    Model *md = models ? models[indexIn(&from->md, from->nmd, in->model)] : in->model;
    mapPoint(mat, &x, &y);
    if (in->image == im && fits(md, out->image, x - ox, y - oy) && !addInst(to, out, md, x - ox, y - oy)) out = NULL;
  }
  return out;
}

int TransformMTSImage(void *image, Matrix2D mat) {
  MImage *im = AS_IM(image);
  return im && im->mts && transformImage(im->mts, im, mat, NULL);
}

/* models */

int NumMTSModels(void *mts) { Mts *m = AS_MTS(mts); return m ? m->nmd : -1; }

void *MTSModel(void *mts, int index) {
  Mts *m = AS_MTS(mts);
  if (m && (index < 0 || index >= m->nmd)) CvStubSetError(E_INDEX, "no model %d", index);
  return m && index >= 0 && index < m->nmd ? m->md[index] : NULL;
}

int MTSModelIndex(void *model) { Model *md = AS_MD(model); return md && md->mts ? indexIn(&md->mts->md, md->mts->nmd, md) : -1; }

/* a model with its first instance at (x, y) of the image; the window (P0 left top, P1.x right,
 * P2.y bottom) is relative to the origin and must lie in the image */
void *NewMTSModel(void *image, const char *name, int x, int y, Area2D fw) {
  MImage *im = AS_IM(image);
  Model probe = {.l = (int)lround(fw.x0), .t = (int)lround(fw.y0), .r = (int)lround(fw.x1), .b = (int)lround(fw.y2)};
  if (!im || !im->mts) return im ? CvStubSetError(E_NOTPRESENT, "the image is not in a training set"), NULL : NULL;
  if (!name || !*name || probe.l > probe.r || probe.t > probe.b || !fits(&probe, im->image, x, y))
    return CvStubSetError(E_PARAMETER, "no model '%s' with the window (%d, %d, %d, %d) at (%d, %d)", name ? name : "",
                          probe.l, probe.t, probe.r, probe.b, x, y), NULL;
  Model *md = addModel(im->mts, name, probe.l, probe.t, probe.r, probe.b);
  if (md && !addInst(im->mts, im, md, x, y)) bury(im->mts, &im->mts->md, &im->mts->nmd, md), md = NULL;
  if (md) im->mts->lastFw = fw;
  return md;
}

void *NewMTSModelW(void *image, const uint16_t *name, int x, int y, Area2D fw) {
  char *u = CvStubUtf16ToUtf8(name);
  void *md = NewMTSModel(image, u, x, y, fw);
  free(u);
  return md;
}

int RemoveMTSModel(void *model) {
  Model *md = AS_MD(model);
  if (!md || !md->mts) return md ? FAIL(E_NOTPRESENT, "the model is not in a training set") : 0;
  for (int k = md->mts->nin - 1; k >= 0; k--)
    if (md->mts->in[k]->model == md) removeInst(md->mts->in[k]);
  bury(md->mts, &md->mts->md, &md->mts->nmd, md);
  md->mts = NULL;
  return 1;
}

/* the mean of its instances' patches, kept until they change; its coordinate system's origin is
 * the model's origin where the image core keeps coordinate systems */
void *GetImageFromModel(void *model) {
  Model *md = AS_MD(model);
  Plane p;
  if (md && !md->img && md->mts && meanPatch(md, &p)) {
    Inst **in = md->mts->in;
    int k = 0;
    while (in[k]->model != md) k++;
    md->img = imageOf(&p, ImageDatatype(in[k]->image->image, 0));
    if (md->img && SetImageCoordinates) SetImageCoordinates(md->img, (Affine){-md->l, -md->t, 1, 0, 0, 1});
    free(p.v);
  }
  return md ? md->img : NULL;
}

const char *GetModelName(void *model) { Model *md = AS_MD(model); return md ? md->name.a : NULL; }
const uint16_t *GetModelNameW(void *model) { Model *md = AS_MD(model); return md ? textW(&md->name) : NULL; }
int SetModelName(void *model, const char *name) {
  Model *md = AS_MD(model);
  if (md && (!name || !*name)) return FAIL(E_PARAMETER, "a model needs a name");
  return md && textSet(&md->name, name) && (!md->mts || (md->mts->modified = 1));
}
int SetModelNameW(void *model, const uint16_t *name) { return CVSTUB_UTF8(u, name, SetModelName(model, u)); }

int GetModelAdvance(void *model, double *dx, double *dy) {
  Model *md = AS_MD(model);
  if (md) *dx = md->adx, *dy = md->ady;
  return md != NULL;
}

int SetModelAdvance(void *model, double dx, double dy) {
  Model *md = AS_MD(model);
  if (md) md->adx = dx, md->ady = dy;
  if (md && md->mts) md->mts->modified = 1;
  return md != NULL;
}

int GetFeatureWindow(void *model, Area2D *fw) {
  Model *md = AS_MD(model);
  if (md) *fw = (Area2D){md->l, md->t, md->r, md->t, md->l, md->b};
  return md != NULL;
}

/* a window in which every instance of the model fits in its image */
int SetFeatureWindow(void *model, Area2D fw) {
  Model *md = AS_MD(model);
  Model probe = {.l = (int)lround(fw.x0), .t = (int)lround(fw.y0), .r = (int)lround(fw.x1), .b = (int)lround(fw.y2)};
  int ok = md && probe.l <= probe.r && probe.t <= probe.b;
  for (int k = 0; ok && md->mts && k < md->mts->nin; k++) {
    Inst *in = md->mts->in[k];
    ok = in->model != md || fits(&probe, in->image->image, in->x, in->y);
  }
  if (md && !ok) return FAIL(E_PARAMETER, "the window (%d, %d, %d, %d) does not fit the model's instances", probe.l,
                             probe.t, probe.r, probe.b);
  if (ok) md->l = probe.l, md->t = probe.t, md->r = probe.r, md->b = probe.b, ReleaseObject(&md->img);
  if (ok && md->mts) md->mts->modified = 1;
  return ok;
}

/* moves the origin to the one of the model image's coordinate system (pixel coordinates of the
 * image): the instances move along, the window stays on the same pixels */
int TranslateModelOrigin(void *model) {
  Model *md = AS_MD(model);
  Affine cs;
  if (!md || !md->img) return md ? FAIL(E_NOTPRESENT, "the model has no image") : 0;
  if (!GetImageCoordinates || !(GetImageCoordinates(md->img, &cs) & 0xFF))
    return FAIL(E_NOTSUPPORTED, "the image core keeps no coordinate system");
  int dx = (int)lround(cs.tx) + md->l, dy = (int)lround(cs.ty) + md->t;
  for (int k = 0; md->mts && k < md->mts->nin; k++)
    if (md->mts->in[k]->model == md) md->mts->in[k]->x += dx, md->mts->in[k]->y += dy;
  md->l -= dx, md->r -= dx, md->t -= dy, md->b -= dy;
  if (md->mts) md->mts->modified = 1;
  return 1;
}

/* instances */

int NumMTSInstances(void *mts) { Mts *m = AS_MTS(mts); return m ? m->nin : -1; }

void *MTSInstance(void *mts, int index) {
  Mts *m = AS_MTS(mts);
  if (m && (index < 0 || index >= m->nin)) CvStubSetError(E_INDEX, "no instance %d", index);
  return m && index >= 0 && index < m->nin ? m->in[index] : NULL;
}

/* the instances of an image or model, in the set's order: their number (index < 0) or the index-th */
static void *instOf(Mts *m, const void *owner, int index, int *count) {
  int n = 0;
  for (int k = 0; m && k < m->nin; k++)
    if ((m->in[k]->image == owner || m->in[k]->model == owner) && n++ == index) return m->in[k];
  if (count) *count = n;
  else CvStubSetError(E_INDEX, "no instance %d", index);
  return NULL;
}

int NumMTSImageInstances(void *image) { MImage *im = AS_IM(image); int n = -1; if (im) instOf(im->mts, im, -1, &n); return n; }
void *MTSImageInstance(void *image, int index) { MImage *im = AS_IM(image); return im ? instOf(im->mts, im, index, NULL) : NULL; }
int NumMTSModelInstances(void *model) { Model *md = AS_MD(model); int n = -1; if (md) instOf(md->mts, md, -1, &n); return n; }
void *MTSModelInstance(void *model, int index) { Model *md = AS_MD(model); return md ? instOf(md->mts, md, index, NULL) : NULL; }

/* An instance of the first model of that name at the anchor of best correlation within the
 * expectation radius of (x, y), which are moved there; below the correlation threshold only with
 * force. */
int NewMTSInstance(void *image, const char *name, int force, double *x, double *y, void **instance) {
  MImage *im = AS_IM(image);
  Model *md = NULL;
  *instance = NULL;
  for (int i = 0; im && im->mts && i < im->mts->nmd && !md; i++)
    if (name && !strcmp(im->mts->md[i]->name.a, name)) md = im->mts->md[i];
  if (!md) return im ? FAIL(E_NOTPRESENT, "no model '%s' in the training set", name ? name : "") : 0;
  ClfModel cm;
  Clf c = {.m = &cm, .n = 1};
  Search s = {&c, {0}, {0}, 0, 1, -1, NULL, NULL};
  Hit h = {-2, 0, 0, 0, -1};
  int ok = clfModelOf(md, &cm) && toPlane(im->image, 0, &s.img), r = (int)ceil(im->mts->radius);
  for (int dy = -r; ok && dy <= r; dy++)
    for (int dx = -r; dx <= r; dx++) {
      Hit n = best(&s, (int)lround(*x) + dx, (int)lround(*y) + dy);
      if (hypot(dx, dy) <= im->mts->radius + 1e-9 && n.m >= 0 && n.q > h.q) h = n;
    }
  if (ok && h.m < 0) ok = FAIL(E_PARAMETER, "the model's window does not fit around (%g, %g)", *x, *y);
  if (ok && h.q < im->mts->threshold && !force)
    ok = FAIL(E_PARAMETER, "the best correlation %g is below the threshold %g", h.q, im->mts->threshold);
  if (ok && (*instance = addInst(im->mts, im, md, h.x, h.y))) *x = h.x, *y = h.y;
  textFree(&cm.name), free(cm.p.c), free(s.img.v);
  return *instance != NULL;
}

int NewMTSInstanceW(void *image, const uint16_t *name, int force, double *x, double *y, void **instance) {
  return CVSTUB_UTF8(u, name, NewMTSInstance(image, u, force, x, y, instance));
}

int RemoveMTSInstance(void *instance) {
  Inst *in = AS_IN(instance);
  if (in && in->mts) removeInst(in), in->mts = NULL;
  return in && !in->mts;
}

int InstanceIndex(void *instance) { Inst *in = AS_IN(instance); return in && in->mts ? indexIn(&in->mts->in, in->mts->nin, in) : -1; }
double InstanceX(void *instance) { Inst *in = AS_IN(instance); return in ? in->x : 0; }
double InstanceY(void *instance) { Inst *in = AS_IN(instance); return in ? in->y : 0; }
void *GetImageFromInstance(void *instance) { Inst *in = AS_IN(instance); return in ? in->image : NULL; }
void *GetModelFromInstance(void *instance) { Inst *in = AS_IN(instance); return in ? in->model : NULL; }

/* a new image (the caller's) of the instance's patch */
void *CreateImageFromInstance(void *instance) {
  Inst *in = AS_IN(instance);
  Plane src, p;
  void *img = NULL;
  if (!in || !toPlane(in->image->image, 0, &src)) return NULL;
  Model *md = in->model;
  if (newPlane(&p, md->r - md->l + 1, md->b - md->t + 1)) {
    for (int j = 0; j < p.h; j++)
      for (int i = 0; i < p.w; i++) *at(&p, i, j) = clamped(&src, (int)lround(in->x) + md->l + i, (int)lround(in->y) + md->t + j);
    img = imageOf(&p, ImageDatatype(in->image->image, 0));
    free(p.v);
  }
  free(src.v);
  return img;
}

int MTSTransform(void *mts, Matrix2D mat, void **result) {
  Mts *m = AS_MTS(mts), *t = m ? newMts(m->radius, m->threshold) : NULL;
  Model **models = t ? calloc(m->nmd + 1, sizeof(Model *)) : NULL;
  int ok = models && textSet(&t->comment, m->comment.a);
  for (int i = 0; ok && i < m->nmd; i++) { /* the window: the box around its transformed corners */
    Model *md = m->md[i];
    double lo[2] = {INFINITY, INFINITY}, hi[2] = {-INFINITY, -INFINITY}, ax = md->adx, ay = md->ady;
    for (int k = 0; k < 4; k++) {
      double x = k & 1 ? md->r : md->l, y = k & 2 ? md->b : md->t;
      mapPoint(mat, &x, &y);
      lo[0] = fmin(lo[0], x), hi[0] = fmax(hi[0], x), lo[1] = fmin(lo[1], y), hi[1] = fmax(hi[1], y);
    }
    mapPoint(mat, &ax, &ay);
    ok = (models[i] = addModel(t, md->name.a, (int)floor(lo[0] + 1e-9), (int)floor(lo[1] + 1e-9),
                               (int)ceil(hi[0] - 1e-9), (int)ceil(hi[1] - 1e-9))) != NULL;
    if (ok) models[i]->adx = ax, models[i]->ady = ay;
  }
  for (int i = 0; ok && i < m->nim; i++) ok = transformImage(t, m->im[i], mat, models) != NULL;
  free(models);
  if (!ok && t) cvobj_release(t), t = NULL;
  if (t) t->lastFw = m->lastFw;
  *result = t;
  return ok;
}

/* ---- consistency checks ---- */

typedef struct { CheckProgress cb; void *priv; void *image, *model; } CheckCtx;
static int checkLine(void *ctx, int linesToDo) { CheckCtx *c = ctx; return c->cb(c->priv, c->image, c->model, linesToDo); }

/* Matches (correlation >= threshold, contrast >= 1) of the set's models (their mean patches) in
 * its images where the image has no instance of a model of that name within the expectation
 * radius (at least 1); image and model, if given, limit the check to them. A stop from the
 * callback ends the check with the matches found so far. */
static int check(Mts *m, MImage *image, Model *model, double threshold, int density, CheckProgress cb, void *priv,
                 void **results) {
  Results *rs = m ? newResults() : NULL;
  int ok = rs != NULL, stop = 0;
  double radius = m ? fmax(1, m->radius) : 1;
  for (int k = 0; ok && !stop && k < m->nmd; k++) {
    Model *md = m->md[k];
    ClfModel cm;
    Clf c = {.m = &cm, .n = 1, .trigger = 1, .quality = 1, .threshold = threshold};
    if ((model && md != model) || !clfModelOf(md, &cm)) continue; /* no instances: nothing to match */
    for (int i = 0; ok && !stop && i < m->nim; i++) {
      MImage *im = m->im[i];
      CheckCtx ctx = {cb, priv, im, md};
      Search s;
      Hit *hits = NULL;
      int n = -1;
      if (image && im != image) continue;
      if (startSearch(&s, &c, im->image, 0, density, whole(im->image), 0)) {
        s.line = cb ? checkLine : NULL, s.ctx = &ctx;
        stop = (n = allHits(&s, (int)radius, INT32_MAX, &hits)) < 0;
      }
      for (int h = 0; h < n && ok; h++) {
        int known = 0;
        for (int j = 0; j < m->nin && !known; j++) {
          Inst *in = m->in[j];
          known = in->image == im && !strcmp(in->model->name.a, md->name.a) &&
                  hypot(in->x - hits[h].x, in->y - hits[h].y) <= radius;
        }
        ok = known || addResult(rs, hits[h].q, hits[h].x, hits[h].y, md->adx, md->ady, md->name.a, k);
      }
      free(hits);
      free(s.img.v);
    }
    textFree(&cm.name), free(cm.p.c);
  }
  if (!ok && rs) cvobj_release(rs), rs = NULL;
  *results = rs;
  return rs != NULL;
}

int MTSConsistencyCheck(void *mts, double threshold, int density, CheckProgress cb, void *priv, void **results) {
  return check(AS_MTS(mts), NULL, NULL, threshold, density, cb, priv, results);
}

int MTSImageCheck(void *image, double threshold, int density, CheckProgress cb, void *priv, void **results) {
  MImage *im = AS_IM(image);
  return check(im ? im->mts : NULL, im, NULL, threshold, density, cb, priv, results);
}

int MTSModelCheck(void *model, double threshold, int density, CheckProgress cb, void *priv, void **results) {
  Model *md = AS_MD(model);
  return check(md ? md->mts : NULL, NULL, md, threshold, density, cb, priv, results);
}

int MTSModelImageCheck(void *model, void *image, double threshold, int density, CheckProgress cb, void *priv, void **results) {
  Model *md = AS_MD(model);
  MImage *im = AS_IM(image);
  return check(md && im && md->mts == im->mts ? md->mts : NULL, im, md, threshold, density, cb, priv, results);
}

/* ---- the stand-in's file format (files and memory alike) ---- */

typedef struct { uint8_t *p; size_t n, cap; int bad; } Buf; /* reading: cap the size, n the position */

static void put(Buf *b, const void *s, size_t n) {
  if (!b->bad && b->n + n > b->cap) {
    uint8_t *p = realloc(b->p, (b->n + n) * 2);
    if (p) b->p = p, b->cap = (b->n + n) * 2;
    else b->bad = 1, CvStubSetError(E_MEMORY, "out of memory");
  }
  if (!b->bad) memcpy(b->p + b->n, s, n), b->n += n;
}
static void putI(Buf *b, int v) { int32_t x = v; put(b, &x, 4); }
static void putD(Buf *b, double v) { put(b, &v, 8); }
static void putS(Buf *b, const char *s) { putI(b, (int)strlen(s)); put(b, s, strlen(s)); }

static void get(Buf *b, void *d, size_t n) {
  if (!b->bad && b->cap - b->n >= n) memcpy(d, b->p + b->n, n), b->n += n;
  else memset(d, 0, n), b->bad = 1;
}
static int getI(Buf *b) { int32_t x; get(b, &x, 4); return x; }
static double getD(Buf *b) { double x; get(b, &x, 8); return x; }
static int getText(Buf *b, Text *t) {
  int n = getI(b);
  char *s = !b->bad && n >= 0 && (size_t)n <= b->cap - b->n ? malloc(n + 1) : NULL;
  if (s) get(b, s, n), s[n] = 0;
  int ok = s && textSet(t, s);
  free(s);
  return ok || (b->bad = 1, 0);
}

/* a one-plane image: data type, size, then its pixels' bytes */
static void putImage(Buf *b, void *img) {
  int dt = ImageDatatype(img, 0), w = ImageWidth(img), h = ImageHeight(img);
  putI(b, dt), putI(b, w), putI(b, h);
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) put(b, CvStubPixelAt(img, 0, x, y, &dt), BytesPerPixel(dt));
}

static void *getImage(Buf *b) {
  int dt = getI(b), w = getI(b), h = getI(b);
  void *img = NULL;
  if (b->bad || w < 1 || h < 1 || (size_t)w * h * BytesPerPixel(dt) > b->cap - b->n || !CreateGenericImageDT(1, w, h, dt, &img))
    return b->bad = 1, NULL;
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) get(b, CvStubPixelAt(img, 0, x, y, NULL), BytesPerPixel(dt));
  return img;
}

static int writeFile(const char *name, Buf *b) {
  FILE *f = !b->bad && name ? fopen(name, "wb") : NULL;
  int ok = f && fwrite(b->p, 1, b->n, f) == b->n;
  if (f && fclose(f) != 0) ok = 0;
  if (!ok && !b->bad) CvStubSetError(E_FILEIO, "cannot write '%s': %s", name ? name : "", strerror(errno));
  free(b->p);
  return ok;
}

/* the size of the bytes b (0 if they could not be made); frees them */
static intptr_t bufSize(Buf b) {
  free(b.p);
  return b.bad ? 0 : (intptr_t)b.n;
}

/* copies the bytes b into a buffer of size bytes, if they fit; frees them */
static int bufToMemory(Buf b, void *buffer, intptr_t size) {
  int ok = !b.bad && buffer && (size_t)size >= b.n;
  if (ok) memcpy(buffer, b.p, b.n);
  else if (!b.bad) CvStubSetError(E_PARAMETER, "the buffer needs %zu bytes", b.n);
  free(b.p);
  return ok;
}

static int readFile(const char *name, Buf *b) {
  FILE *f = name ? fopen(name, "rb") : NULL;
  long size = f && !fseek(f, 0, SEEK_END) ? ftell(f) : -1;
  *b = (Buf){size > 0 ? malloc(size) : NULL, 0, size > 0 ? (size_t)size : 0, 0};
  int ok = b->p && !fseek(f, 0, SEEK_SET) && fread(b->p, 1, b->cap, f) == b->cap;
  if (f) fclose(f);
  if (!ok) free(b->p), CvStubSetError(E_FILEIO, "cannot read '%s': %s", name ? name : "", strerror(errno));
  return ok;
}

enum { MTS_MAGIC = 0x3153544D /* "MTS1" */, CLF_MAGIC = 0x31464C43 /* "CLF1" */ };

static Buf mtsBytes(Mts *m) {
  Buf b = {0};
  putI(&b, MTS_MAGIC), putD(&b, m->radius), putD(&b, m->threshold), putS(&b, m->comment.a);
  put(&b, &m->lastFw, sizeof m->lastFw);
  putI(&b, m->nim);
  for (int i = 0; i < m->nim; i++) putImage(&b, m->im[i]->image);
  putI(&b, m->nmd);
  for (int i = 0; i < m->nmd; i++) {
    Model *md = m->md[i];
    putS(&b, md->name.a), putD(&b, md->adx), putD(&b, md->ady);
    putI(&b, md->l), putI(&b, md->t), putI(&b, md->r), putI(&b, md->b);
  }
  putI(&b, m->nin);
  for (int i = 0; i < m->nin; i++) {
    Inst *in = m->in[i];
    putI(&b, indexIn(&m->im, m->nim, in->image)), putI(&b, indexIn(&m->md, m->nmd, in->model));
    putD(&b, in->x), putD(&b, in->y);
  }
  return b;
}

static Mts *mtsFrom(const void *data, size_t size) {
  Buf b = {(uint8_t *)data, 0, size, !data};
  Mts *m = getI(&b) == MTS_MAGIC ? newMts(0, 0) : NULL;
  int ok = m && (m->radius = getD(&b), m->threshold = getD(&b), getText(&b, &m->comment));
  if (ok) get(&b, &m->lastFw, sizeof m->lastFw);
  for (int i = 0, n = ok ? getI(&b) : 0; ok && i < n; i++) {
    MImage *im = cvobj_alloc(sizeof(MImage), CVOBJ_KIND_OTHER, imDestroy);
    ok = im && (im->image = getImage(&b)) && push(&m->im, &m->nim, im);
    if (ok) im->mts = m;
    else if (im) cvobj_release(im);
  }
  for (int i = 0, n = ok ? getI(&b) : 0; ok && i < n; i++) {
    Text name = {0};
    Model *md = getText(&b, &name) ? addModel(m, name.a, 0, 0, 0, 0) : NULL;
    if ((ok = md != NULL)) md->adx = getD(&b), md->ady = getD(&b), md->l = getI(&b), md->t = getI(&b), md->r = getI(&b), md->b = getI(&b);
    textFree(&name);
  }
  for (int i = 0, n = ok ? getI(&b) : 0; ok && i < n; i++) {
    int ii = getI(&b), mi = getI(&b);
    double x = getD(&b), y = getD(&b);
    ok = ii >= 0 && ii < m->nim && mi >= 0 && mi < m->nmd && addInst(m, m->im[ii], m->md[mi], x, y);
  }
  if (!ok || b.bad || b.n != size) {
    if (m) cvobj_release(m), m = NULL;
    CvStubSetError(E_FILEIO, "no training set of the stand-in's format");
  } else m->modified = 0;
  return m;
}

static Buf clfBytes(Clf *c) {
  Buf b = {0};
  putI(&b, CLF_MAGIC), putS(&b, c->created.a), putS(&b, c->mtsName.a), putS(&b, c->comment.a);
  putI(&b, c->trigger), putI(&b, c->quality), putD(&b, c->threshold);
  for (int i = 0; i < 6; i++) putI(&b, c->lcs[i]);
  putI(&b, c->n);
  for (int i = 0; i < c->n; i++) {
    ClfModel *m = &c->m[i];
    putS(&b, m->name.a), putI(&b, m->adx), putI(&b, m->ady);
    putI(&b, m->l), putI(&b, m->t), putI(&b, m->r), putI(&b, m->b);
    put(&b, m->p.c, (size_t)m->p.w * m->p.h * sizeof(double));
  }
  return b;
}

static Clf *clfFrom(const void *data, size_t size) {
  Buf b = {(uint8_t *)data, 0, size, !data};
  Clf *c = getI(&b) == CLF_MAGIC ? cvobj_alloc(sizeof(Clf), CVOBJ_KIND_OTHER, clfDestroy) : NULL;
  int ok = c && getText(&b, &c->created) && getText(&b, &c->mtsName) && getText(&b, &c->comment);
  if (ok) c->trigger = getI(&b), c->quality = getI(&b), c->threshold = getD(&b);
  for (int i = 0; ok && i < 6; i++) c->lcs[i] = getI(&b);
  int n = ok ? getI(&b) : 0;
  ok = ok && n >= 0 && (size_t)n <= b.cap - b.n && (c->m = calloc(n + 1, sizeof(ClfModel)));
  for (; ok && c->n < n; c->n++) {
    ClfModel *m = &c->m[c->n];
    ok = getText(&b, &m->name);
    m->adx = getI(&b), m->ady = getI(&b), m->l = getI(&b), m->t = getI(&b), m->r = getI(&b), m->b = getI(&b);
    Patch *p = &m->p;
    p->w = m->r - m->l + 1, p->h = m->b - m->t + 1;
    ok = ok && p->w > 0 && p->h > 0 && (size_t)p->w * p->h * sizeof(double) <= b.cap - b.n &&
         (p->c = malloc((size_t)p->w * p->h * sizeof(double)));
    if (ok) get(&b, p->c, (size_t)p->w * p->h * sizeof(double)), setNorm(p);
  }
  if (!ok || b.bad || b.n != size) {
    if (c) cvobj_release(c), c = NULL;
    CvStubSetError(E_FILEIO, "no classifier of the stand-in's format");
  }
  return c;
}

static Clf *clfCopy(Clf *c) {
  Buf b = clfBytes(c);
  Clf *copy = b.bad ? NULL : clfFrom(b.p, b.n);
  free(b.p);
  return copy;
}

int LoadMTSFile(const char *name, void **mts) {
  Buf b;
  *mts = readFile(name, &b) ? mtsFrom(b.p, b.cap) : NULL;
  if (*mts) free(b.p);
  return *mts != NULL;
}
int LoadMTSFileW(const uint16_t *name, void **mts) { return CVSTUB_UTF8(u, name, LoadMTSFile(u, mts)); }

int WriteMTSFile(void *mts, const char *name) {
  Mts *m = AS_MTS(mts);
  Buf b = m ? mtsBytes(m) : (Buf){.bad = 1};
  int ok = m && writeFile(name, &b);
  if (ok) m->modified = 0;
  return ok;
}
int WriteMTSFileW(void *mts, const uint16_t *name) { return CVSTUB_UTF8(u, name, WriteMTSFile(mts, u)); }

intptr_t GetMTSSize(void *mts) {
  Mts *m = AS_MTS(mts);
  return bufSize(m ? mtsBytes(m) : (Buf){.bad = 1});
}

int MTSToMemory(void *mts, void *buffer, intptr_t size) {
  Mts *m = AS_MTS(mts);
  return bufToMemory(m ? mtsBytes(m) : (Buf){.bad = 1}, buffer, size);
}

int MemoryToMTS(const void *buffer, intptr_t size, void **mts) { return (*mts = mtsFrom(buffer, size > 0 ? size : 0)) != NULL; }

int LoadCLFFile(const char *name, void **clf) {
  Buf b;
  *clf = readFile(name, &b) ? clfFrom(b.p, b.cap) : NULL;
  if (*clf) free(b.p);
  return *clf != NULL;
}
int LoadCLFFileW(const uint16_t *name, void **clf) { return CVSTUB_UTF8(u, name, LoadCLFFile(u, clf)); }

int WriteCLFFile(void *clf, const char *name) {
  Clf *c = AS_CLF(clf);
  Buf b = c ? clfBytes(c) : (Buf){.bad = 1};
  return c && writeFile(name, &b);
}
int WriteCLFFileW(void *clf, const uint16_t *name) { return CVSTUB_UTF8(u, name, WriteCLFFile(clf, u)); }

intptr_t GetCLFSize(void *clf) {
  Clf *c = AS_CLF(clf);
  return bufSize(c ? clfBytes(c) : (Buf){.bad = 1});
}

int CLFToMemory(void *clf, void *buffer, intptr_t size) {
  Clf *c = AS_CLF(clf);
  return bufToMemory(c ? clfBytes(c) : (Buf){.bad = 1}, buffer, size);
}

int MemoryToCLF(const void *buffer, intptr_t size, void **clf) { return (*clf = clfFrom(buffer, size > 0 ? size : 0)) != NULL; }

/* ---- classifier properties ---- */

int ReleaseClf(void **clf) {
  if (!clf || !AS_CLF(*clf)) return 0;
  cvobj_release(*clf);
  *clf = NULL;
  return 1;
}

/* "dd/mm/yyyy hh:mm:ss" of the learning */
const char *CLFCreationDate(void *clf) { Clf *c = AS_CLF(clf); return c ? c->created.a : NULL; }
const uint16_t *CLFCreationDateW(void *clf) { Clf *c = AS_CLF(clf); return c ? textW(&c->created) : NULL; }
const char *CLFMTSName(void *clf) { Clf *c = AS_CLF(clf); return c ? c->mtsName.a : NULL; }
const uint16_t *CLFMTSNameW(void *clf) { Clf *c = AS_CLF(clf); return c ? textW(&c->mtsName) : NULL; }
const char *CLFComment(void *clf) { Clf *c = AS_CLF(clf); return c ? c->comment.a : NULL; }
const uint16_t *CLFCommentW(void *clf) { Clf *c = AS_CLF(clf); return c ? textW(&c->comment) : NULL; }
int SetCLFComment(void *clf, const char *s) { Clf *c = AS_CLF(clf); return c && textSet(&c->comment, s); }
int SetCLFCommentW(void *clf, const uint16_t *s) { return CVSTUB_UTF8(u, s, SetCLFComment(clf, u)); }

/* the left top of the models' windows around the anchor and their width and height */
int GetCLFExtent(void *clf, int *x, int *y, int *width, int *height) {
  Clf *c = AS_CLF(clf);
  int l = 0, t = 0, r = -1, b = -1;
  for (int i = 0; c && i < c->n; i++) {
    ClfModel *m = &c->m[i];
    l = i && l < m->l ? l : m->l, t = i && t < m->t ? t : m->t, r = i && r > m->r ? r : m->r, b = i && b > m->b ? b : m->b;
  }
  *x = l, *y = t, *width = r - l + 1, *height = b - t + 1;
  return c != NULL;
}

int IsOldCLF(void *clf) { (void)AS_CLF(clf); return 0; } /* the stand-in learns no 16-bit classifiers */

int GetCLFTrigger(void *clf, int *trigger) { Clf *c = AS_CLF(clf); if (c) *trigger = c->trigger; return c != NULL; }
int SetCLFTrigger(void *clf, int trigger) {
  Clf *c = AS_CLF(clf);
  if (c && (trigger < 1 || trigger > 255)) return FAIL(E_PARAMETER, "contrast trigger %d is not in 1..255", trigger);
  if (c) c->trigger = trigger;
  return c != NULL;
}

int GetCLFThreshold(void *clf, double *threshold) { Clf *c = AS_CLF(clf); if (c) *threshold = c->threshold; return c != NULL; }
int SetCLFThreshold(void *clf, double threshold) {
  Clf *c = AS_CLF(clf);
  if (c && !(threshold >= 0 && threshold <= 1)) return FAIL(E_PARAMETER, "threshold %g is not in 0..1", threshold);
  if (c) c->threshold = threshold;
  return c != NULL;
}

int GetCLFQualityType(void *clf, int *type) { Clf *c = AS_CLF(clf); if (c) *type = c->quality; return c != NULL; }
int SetCLFQualityType(void *clf, int type) {
  Clf *c = AS_CLF(clf);
  if (c && type != 0 && type != 1) return FAIL(E_PARAMETER, "quality type %d is neither 0 nor 1", type);
  if (c) c->quality = type;
  return c != NULL;
}

/* the learn parameters: indifference radius, negatives density, contrast trigger, ensemble size,
 * polydromy, minimum pair features, then zeros */
int GetCLFLCS(void *clf, int *parameters) {
  Clf *c = AS_CLF(clf);
  if (c) memset(parameters, 0, 100 * sizeof(int)), memcpy(parameters, c->lcs, sizeof c->lcs);
  return c != NULL;
}

int NumCLFModels(void *clf) { Clf *c = AS_CLF(clf); return c ? c->n : -1; }

static ClfModel *clfModel(void *clf, int index) {
  Clf *c = AS_CLF(clf);
  if (c && (index < 0 || index >= c->n)) CvStubSetError(E_INDEX, "no model %d", index);
  return c && index >= 0 && index < c->n ? &c->m[index] : NULL;
}

int GetCLFModelData(void *clf, int index, const char **name, int *dx, int *dy) {
  ClfModel *m = clfModel(clf, index);
  *name = m ? m->name.a : NULL, *dx = m ? m->adx : 0, *dy = m ? m->ady : 0;
  return m != NULL;
}

int GetCLFModelDataW(void *clf, int index, const uint16_t **name, int *dx, int *dy) {
  ClfModel *m = clfModel(clf, index);
  *name = m ? textW(&m->name) : NULL, *dx = m ? m->adx : 0, *dy = m ? m->ady : 0;
  return m != NULL;
}

int SetCLFModelData(void *clf, int index, const char *name, int dx, int dy) {
  ClfModel *m = clfModel(clf, index);
  if (m) m->adx = dx, m->ady = dy;
  return m && textSet(&m->name, name);
}

int SetCLFModelDataW(void *clf, int index, const uint16_t *name, int dx, int dy) {
  return CVSTUB_UTF8(u, name, SetCLFModelData(clf, index, u, dx, dy));
}

/* a copy with every model's advance vector (dx, dy) */
int CLFSetGlobalAdvance(void *clf, int dx, int dy, void **result) {
  Clf *c = AS_CLF(clf), *copy = c ? clfCopy(c) : NULL;
  for (int i = 0; copy && i < copy->n; i++) copy->m[i].adx = dx, copy->m[i].ady = dy;
  *result = copy;
  return copy != NULL;
}

/* a copy with every patch, window and advance vector transformed through m */
int CLFTransform(void *clf, Matrix2D mat, void **result) {
  Clf *c = AS_CLF(clf), *copy = c ? clfCopy(c) : NULL;
  int ok = copy != NULL;
  for (int i = 0; ok && i < copy->n; i++) {
    ClfModel *m = &copy->m[i];
    Plane p = {m->p.w, m->p.h, m->p.c}, w;
    double ax = m->adx, ay = m->ady;
    if ((ok = warp(&p, m->l, m->t, mat, &w, &m->l, &m->t))) {
      free(m->p.c);
      ok = makePatch(&m->p, &w);
      if (!ok) m->p.c = NULL, m->p.w = m->p.h = 0;
      m->r = m->l + w.w - 1, m->b = m->t + w.h - 1;
      free(w.v);
    }
    mapPoint(mat, &ax, &ay);
    m->adx = (int)lround(ax), m->ady = (int)lround(ay);
  }
  if (!ok && copy) cvobj_release(copy), copy = NULL;
  *result = copy;
  return ok;
}

/* ---- filters (8-bit images; every plane; borders repeat the edge pixels) ---- */

typedef struct { const double *k, *k2; double offset; int absolute, half, order, type; double gain, cutoff; } FilterArgs;

/* sum of k (5 x 5, centre at 2, 2) over the neighbourhood; with k2 the sum of both magnitudes */
static void convolve(const Plane *in, Plane *out, const FilterArgs *f) {
  for (int y = 0; y < in->h; y++)
    for (int x = 0; x < in->w; x++) {
      double v = 0, v2 = 0;
      for (int j = 0; j < 25; j++) {
        double p = f->k[j] || (f->k2 && f->k2[j]) ? clamped(in, x + j % 5 - 2, y + j / 5 - 2) : 0;
        v += f->k[j] * p, v2 += f->k2 ? f->k2[j] * p : 0;
      }
      *at(out, x, y) = (f->k2 ? fabs(v) + fabs(v2) : f->absolute ? fabs(v) : v) + f->offset;
    }
}

/* 3 x 3 maximum (dilate, f->absolute 1) or minimum */
static void rank3(const Plane *in, Plane *out, const FilterArgs *f) {
  for (int y = 0; y < in->h; y++)
    for (int x = 0; x < in->w; x++) {
      double v = clamped(in, x, y);
      for (int j = 0; j < 9; j++) {
        double p = clamped(in, x + j % 3 - 1, y + j / 3 - 1);
        v = f->absolute ? fmax(v, p) : fmin(v, p);
      }
      *at(out, x, y) = v;
    }
}

/* half size: binomial weights of f->order taps around (2x, 2y) */
static void pyramid(const Plane *in, Plane *out, const FilterArgs *f) {
  static const double w[3][5] = {{1, 2, 1}, {1, 3, 3, 1}, {1, 4, 6, 4, 1}};
  const double *k = w[f->order - 3];
  int c = (f->order - 1) / 2;
  double sum = 1 << (f->order - 1);
  for (int y = 0; y < out->h; y++)
    for (int x = 0; x < out->w; x++) {
      double v = 0;
      for (int j = 0; j < f->order; j++)
        for (int i = 0; i < f->order; i++) v += k[i] * k[j] * clamped(in, 2 * x + i - c, 2 * y + j - c);
      *at(out, x, y) = v / (sum * sum);
    }
}

/* a discrete Fourier transform of n values at stride apart (inverse: the conjugate, unscaled) */
static void dft(double *re, double *im, int n, int stride, int inverse, double *tr, double *ti) {
  for (int k = 0; k < n; k++) {
    tr[k] = ti[k] = 0;
    for (int t = 0; t < n; t++) {
      double a = (inverse ? 2 : -2) * M_PI * (double)((long)k * t % n) / n;
      tr[k] += re[t * stride] * cos(a) - im[t * stride] * sin(a);
      ti[k] += re[t * stride] * sin(a) + im[t * stride] * cos(a);
    }
  }
  for (int k = 0; k < n; k++) re[k * stride] = tr[k], im[k * stride] = ti[k];
}

/* Butterworth low (type 0) or high pass (1) of order n: the gain 1 / (1 + (d / cutoff)^2n), resp.
 * 1 / (1 + (cutoff / d)^2n), d the frequency relative to the Nyquist frequency; then gain * v + offset */
static void butterworth(const Plane *in, Plane *out, const FilterArgs *f) {
  int w = in->w, h = in->h, n = w > h ? w : h;
  double *re = malloc((size_t)w * h * sizeof(double)), *im = calloc((size_t)w * h, sizeof(double));
  double *tr = malloc(n * sizeof(double)), *ti = malloc(n * sizeof(double));
  for (int pass = 0; re && im && tr && ti && pass < 2; pass++) {
    if (pass == 0) memcpy(re, in->v, (size_t)w * h * sizeof(double));
    for (int y = 0; y < h; y++) dft(re + (size_t)y * w, im + (size_t)y * w, w, 1, pass, tr, ti);
    for (int x = 0; x < w; x++) dft(re + x, im + x, h, w, pass, tr, ti);
    for (int y = 0; pass == 0 && y < h; y++)
      for (int x = 0; x < w; x++) {
        double fx = (x <= w / 2 ? x : w - x) / (double)w, fy = (y <= h / 2 ? y : h - y) / (double)h;
        double d = 2 * hypot(fx, fy), r = f->type ? (d > 0 ? f->cutoff / d : INFINITY) : d / f->cutoff;
        double g = isinf(r) ? 0 : 1 / (1 + pow(r, 2 * f->order));
        re[(size_t)y * w + x] *= g, im[(size_t)y * w + x] *= g;
      }
  }
  for (size_t i = 0; re && im && tr && ti && i < (size_t)w * h; i++) out->v[i] = f->gain * re[i] / ((double)w * h) + f->offset;
  free(re), free(im), free(tr), free(ti);
}

/* a new 8-bit image of fn applied to every plane */
static int filter(void *image, void **result, void (*fn)(const Plane *, Plane *, const FilterArgs *), FilterArgs f) {
  int n = ImageDimension(image), w = ImageWidth(image), h = ImageHeight(image), ok = n > 0;
  *result = NULL;
  for (int p = 0; ok && p < n; p++) ok = ImageDatatype(image, p) == 8;
  if (!ok) return n > 0 ? FAIL(E_DATATYPE, "the Minos filters take 8-bit unsigned planes only") : 0;
  if (f.half) w = w > 1 ? w / 2 : 1, h = h > 1 ? h / 2 : 1;
  ok = CreateGenericImageDT(n, w, h, 8, result);
  for (int p = 0; ok && p < n; p++) {
    Plane in, out;
    ok = toPlane(image, p, &in) && newPlane(&out, w, h);
    if (ok) fn(&in, &out, &f), CvStubDoublesToPlane(*result, p, out.v), free(out.v);
    free(in.v);
  }
  if (!ok) ReleaseObject(result);
  return ok;
}

static const double LAPLACE[25] = {[6] = -1, -1, -1, [11] = -1, 8, -1, [16] = -1, -1, -1};
static const double SHARPEN[25] = {[7] = -1, [11] = -1, 5, -1, [17] = -1};
static const double LOW2[25] = {[12] = .25, .25, [17] = .25, .25};
static const double LOW3[25] = {[6] = 1. / 9, 1. / 9, 1. / 9, [11] = 1. / 9, 1. / 9, 1. / 9, [16] = 1. / 9, 1. / 9, 1. / 9};
static const double ROBERTS[2][25] = {{[12] = 1, [18] = -1}, {[13] = 1, [17] = -1}};
static const double SOBEL[2][25] = {{[6] = -1, 0, 1, [11] = -2, 0, 2, [16] = -1, 0, 1}, {[6] = -1, -2, -1, [16] = 1, 2, 1}};

int FilterLaplace(void *image, void **result) { return filter(image, result, convolve, (FilterArgs){LAPLACE, .absolute = 1}); }
int FilterSharpen(void *image, void **result) { return filter(image, result, convolve, (FilterArgs){SHARPEN}); }
int FilterDilate(void *image, void **result) { return filter(image, result, rank3, (FilterArgs){.absolute = 1}); }
int FilterErode(void *image, void **result) { return filter(image, result, rank3, (FilterArgs){0}); }
int FilterLow2x2(void *image, void **result) { return filter(image, result, convolve, (FilterArgs){LOW2}); }
int FilterLow3x3(void *image, void **result) { return filter(image, result, convolve, (FilterArgs){LOW3}); }
int FilterLow5x5(void *image, void **result) {
  double k[25];
  for (int i = 0; i < 25; i++) k[i] = 1. / 25;
  return filter(image, result, convolve, (FilterArgs){k});
}
int FilterEdge2x2(void *image, void **result) { return filter(image, result, convolve, (FilterArgs){ROBERTS[0], ROBERTS[1]}); }
int FilterEdge3x3(void *image, void **result) { return filter(image, result, convolve, (FilterArgs){SOBEL[0], SOBEL[1]}); }
int FilterPyramid3x3(void *image, void **result) { return filter(image, result, pyramid, (FilterArgs){.half = 1, .order = 3}); }
int FilterPyramid4x4(void *image, void **result) { return filter(image, result, pyramid, (FilterArgs){.half = 1, .order = 4}); }
int FilterPyramid5x5(void *image, void **result) { return filter(image, result, pyramid, (FilterArgs){.half = 1, .order = 5}); }

/* the coefficients in thousandths, as the 5 x 5 grid (a 2 x 2 or 3 x 3 kernel leaves the rest 0) */
static int userFilter(void *image, const FilterDefinition *fd, void **result) {
  double k[25];
  for (int i = 0; i < 25; i++) k[i] = fd->c[i] / 1000.0;
  return filter(image, result, convolve, (FilterArgs){k, .offset = fd->offset});
}
int FilterUser2x2(void *image, const FilterDefinition *fd, void **result) { return userFilter(image, fd, result); }
int FilterUser3x3(void *image, const FilterDefinition *fd, void **result) { return userFilter(image, fd, result); }
int FilterUser5x5(void *image, const FilterDefinition *fd, void **result) { return userFilter(image, fd, result); }

int ButterWorth(void *image, int type, double gain, int offset, int order, double cutoff, void **result) {
  *result = NULL;
  if ((type != 0 && type != 1) || (order != 1 && order != 2) || !(cutoff > 0))
    return FAIL(E_PARAMETER, "invalid Butterworth filter: type %d, order %d, cut-off %g", type, order, cutoff);
  return filter(image, result, butterworth, (FilterArgs){.offset = offset, .order = order, .type = type, .gain = gain, .cutoff = cutoff});
}

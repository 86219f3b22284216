/* Stand-in, not the vendor runtime: libSF.so stands in for the native ShapeFinder library "SF"
 * behind Evtetix.Cvb.ShapeFinder's ShapeFinderLib (ShapeFinder2 classifiers, their search, edge and pyramid filters).
 * A plain stand-in, not the vendor's method:
 * - Learning keeps the edge pixels of the teach window (Sobel gradient, divided by 4 so that a step
 *   edge's gradient is its contrast, at least the threshold; don't-care points left out) as
 *   features: their place relative to the anchor and their gradient direction, turned back by the
 *   model's angle and scaled back by its scale. Fewer than the minimum number of features is a
 *   failure. The coarse features are the fine ones on the coarse grid, whose scale is the largest
 *   power of 2 (at most the maximum) that leaves 8 pixels across the teach window.
 * - A search places the features at each position of the area, at the angles (steps that divide
 *   90 degrees, turning the farthest feature by at most a pixel) and scales (steps of 1 / that
 *   distance) of the symmetry range. A feature scores the cosine between its direction and the
 *   image gradient where that reaches the threshold (inverse contrast mode: the cosine's absolute
 *   value); with a profile, the best of the points along its direction. The quality is the sum.
 *   Hits are the local maxima of at least the minimal threshold and the relative threshold (percent
 *   of the features), best first, farther than the locality from a better hit, at most the maximum
 *   number; there is no sub-pixel refinement. No CUDA.
 * - The edge image is the gradient's magnitude (8 bit); the pyramid filter halves an image with a
 *   1-2-1 binomial filter.
 * - Classifiers load from the stand-in's own text file (nothing here writes one: the managed code
 *   calls no store): a line "ShapeFinder2 stand-in 1", then A0 A1 R0 R1 contrast, threshold coarse
 *   profile delta, the seven search-all parameters, the number of features and one line x y ux uy
 *   per feature.
 * Classifiers are CvObjects (cvobject.h) released by ReleaseSF; results and features go out as
 * libCVCImg pixel lists, the caller's. Bools are 0/1, errors are also set through CvStubSetError. */
#include <stdio.h>
#include <string.h>
#include <math.h>
#include <limits.h>
#include "cvobject.h"
#include "cvcimg.h"

/* the pixel lists of libCVCImg */
void *CreatePixelList(int dimension);
int AddPixel(void *list, const double *data);
int PixelListCount(void *list);
int ListPixelEx(void *list, int index, double *data);

typedef struct { double a0, a1, r0, r1; int contrast; } Symmetry; /* degrees, scales, 1: inverse contrast too */
typedef struct { int locXY, locA, locR, maxSolutions, relative, minimal, precision; } SearchPars; /* relative: % */
typedef struct { double x, y, ux, uy; } Feature; /* place relative to the anchor, unit gradient direction */

typedef struct {
  CvObject obj;
  Feature *f;
  int n, threshold, coarse, profile;
  double delta, astep, rstep;
  Symmetry sym;
  SearchPars pars;
} SF;

static void sfDestroy(CvObject *o) { free(((SF *)o)->f); free(o); }

static SF *asSF(void *h) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == sfDestroy) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no ShapeFinder classifier", h);
  return NULL;
}

static int fail(int code, const char *what) { CvStubSetError(code, "%s", what); return 0; }

/* ---- gradients ---- */

typedef struct { int w, h; double *v, *gx, *gy; } Grad; /* a plane and its Sobel gradient / 4 */

static double val(const Grad *g, int x, int y) {
  return g->v[(y < 0 ? 0 : y >= g->h ? g->h - 1 : y) * g->w + (x < 0 ? 0 : x >= g->w ? g->w - 1 : x)];
}

static int gradOf(void *img, int plane, Grad *g) {
  *g = (Grad){0};
  if (!IsImage(img) || plane < 0 || plane >= ImageDimension(img)) return fail(E_PARAMETER, "no such image plane");
  g->w = ImageWidth(img), g->h = ImageHeight(img);
  size_t n = (size_t)g->w * g->h;
  if (!(g->v = malloc(3 * n * sizeof(double)))) return fail(E_MEMORY, "out of memory");
  g->gx = g->v + n, g->gy = g->v + 2 * n;
  for (int y = 0; y < g->h; y++)
    for (int x = 0; x < g->w; x++) g->v[y * g->w + x] = CvStubGetPixel(img, plane, x, y);
  for (int y = 0; y < g->h; y++)
    for (int x = 0; x < g->w; x++) {
      g->gx[y * g->w + x] = (val(g, x + 1, y - 1) + 2 * val(g, x + 1, y) + val(g, x + 1, y + 1) - val(g, x - 1, y - 1) -
                             2 * val(g, x - 1, y) - val(g, x - 1, y + 1)) / 4;
      g->gy[y * g->w + x] = (val(g, x - 1, y + 1) + 2 * val(g, x, y + 1) + val(g, x + 1, y + 1) - val(g, x - 1, y - 1) -
                             2 * val(g, x, y - 1) - val(g, x + 1, y - 1)) / 4;
    }
  return 1;
}

/* ---- classifiers ---- */

/* the step sizes: turning or scaling the farthest feature by about a pixel, angles dividing 90 */
static void steps(SF *sf) {
  double r = 1;
  for (int i = 0; i < sf->n; i++) r = fmax(r, hypot(sf->f[i].x, sf->f[i].y));
  sf->astep = 90 / ceil(90 / (atan(1 / r) * 180 / M_PI)), sf->rstep = 1 / r;
}

static SF *newSF(int n, int threshold, int profile, double delta, Symmetry sym) {
  SF *sf = cvobj_alloc(sizeof(SF), CVOBJ_KIND_OTHER, sfDestroy);
  if (sf && !(sf->f = calloc(n + 1, sizeof(Feature)))) free(sf), sf = NULL;
  if (!sf) return CvStubSetError(E_MEMORY, "out of memory"), NULL;
  sf->threshold = threshold, sf->profile = profile > 1 ? profile : 1, sf->delta = delta, sf->sym = sym;
  sf->pars = (SearchPars){10, INT_MAX, INT_MAX, 10000, 78, 10, 2}; /* SearchAllParameters.Default */
  return sf;
}

static void *learn(void *img, int plane, int mx, int my, double alpha, double scale, int l, int t, int r, int b,
                   int threshold, int minFeatures, int maxCoarse, Symmetry sym, void *dontCare, int profile, double delta) {
  Grad g;
  if (!gradOf(img, plane, &g)) return NULL;
  l = l > 0 ? l : 0, t = t > 0 ? t : 0, r = r < g.w - 1 ? r : g.w - 1, b = b < g.h - 1 ? b : g.h - 1;
  int w = r - l + 1, h = b - t + 1, n = 0;
  char *skip = w > 0 && h > 0 && scale > 0 ? calloc((size_t)w * h, 1) : NULL;
  if (!skip) return free(g.v), CvStubSetError(E_PARAMETER, "the teach window leaves the image"), NULL;
  for (int i = 0, k = dontCare ? PixelListCount(dontCare) : 0; i < k; i++) {
    double p[2];
    ListPixelEx(dontCare, i, p);
    int x = (int)lround(p[0]) + mx - l, y = (int)lround(p[1]) + my - t;
    if (x >= 0 && y >= 0 && x < w && y < h) skip[y * w + x] = 1;
  }
  SF *sf = newSF(w * h, threshold, profile, delta, sym);
  double c = cos(alpha) / scale, s = sin(alpha) / scale;
  for (int y = t; sf && y <= b; y++)
    for (int x = l; x <= r; x++) {
      double gx = g.gx[y * g.w + x], gy = g.gy[y * g.w + x], m = hypot(gx, gy);
      if (m < threshold || m == 0 || skip[(y - t) * w + x - l]) continue;
      double dx = x - mx, dy = y - my;
      sf->f[n++] = (Feature){c * dx + s * dy, -s * dx + c * dy, (cos(alpha) * gx + sin(alpha) * gy) / m,
                             (-sin(alpha) * gx + cos(alpha) * gy) / m};
    }
  free(g.v), free(skip);
  if (sf && n < minFeatures) {
    CvStubSetError(E_ERROR, "%d features of contrast %d, fewer than %d", n, threshold, minFeatures);
    sfDestroy(&sf->obj);
    return NULL;
  }
  if (sf) {
    sf->n = n, sf->coarse = 1;
    while (sf->coarse * 2 <= maxCoarse && (w < h ? w : h) / (sf->coarse * 2) >= 8) sf->coarse *= 2;
    steps(sf);
  }
  return sf;
}

void *CreateSF2Ex(void *img, int plane, int mx, int my, double alpha, double scale, int l, int t, int r, int b,
                  int threshold, int minFeatures, int maxCoarse, Symmetry sym, void *dontCare) {
  return learn(img, plane, mx, my, alpha, scale, l, t, r, b, threshold, minFeatures, maxCoarse, sym, dontCare, 1, 1);
}

/* the profile variant; the gradient mode flag is not used */
void *CreateSF2ExEx(void *img, int plane, int mx, int my, double alpha, double scale, int l, int t, int r, int b,
                    int threshold, int minFeatures, int maxCoarse, Symmetry sym, void *dontCare, int gradientMode,
                    int profile, double delta) {
  return learn(img, plane, mx, my, alpha, scale, l, t, r, b, threshold, minFeatures, maxCoarse, sym, dontCare, profile, delta);
}

int ReleaseSF(void **sf) {
  long left = sf && asSF(*sf) ? cvobj_release(*sf) : -1;
  if (left >= 0) *sf = NULL;
  return left >= 0 ? 0 : E_WRONGOBJ;
}

int GetSF2Symmetries(void *h, Symmetry *sym) {
  SF *sf = asSF(h);
  if (sf) *sym = sf->sym;
  return sf != NULL;
}

int SetSF2SearchAllPars(void *h, SearchPars pars) {
  SF *sf = asSF(h);
  if (sf) sf->pars = pars;
  return sf != NULL;
}

/* the features' bounding box relative to the anchor */
int GetSF2TrainingWindow(void *h, int *l, int *t, int *r, int *b) {
  SF *sf = asSF(h);
  double lo[2] = {0, 0}, hi[2] = {0, 0};
  for (int i = 0; sf && i < sf->n; i++) {
    Feature *f = &sf->f[i];
    if (i == 0 || f->x < lo[0]) lo[0] = f->x;
    if (i == 0 || f->y < lo[1]) lo[1] = f->y;
    if (i == 0 || f->x > hi[0]) hi[0] = f->x;
    if (i == 0 || f->y > hi[1]) hi[1] = f->y;
  }
  if (sf) *l = (int)floor(lo[0] + 1e-9), *t = (int)floor(lo[1] + 1e-9), *r = (int)ceil(hi[0] - 1e-9), *b = (int)ceil(hi[1] - 1e-9);
  return sf != NULL;
}

/* the features' places, and those on the coarse grid (each once); the lists are the caller's */
int GetSF2Features(void *h, void **fine, void **coarse, int *scale) {
  SF *sf = asSF(h);
  *fine = sf ? CreatePixelList(2) : NULL, *coarse = sf ? CreatePixelList(2) : NULL;
  int ok = *fine && *coarse;
  for (int i = 0; ok && i < sf->n; i++) {
    double p[2] = {sf->f[i].x, sf->f[i].y}, c[2] = {round(p[0] / sf->coarse), round(p[1] / sf->coarse)}, q[2];
    int seen = 0;
    for (int k = PixelListCount(*coarse) - 1; k >= 0 && !seen; k--) seen = ListPixelEx(*coarse, k, q) && q[0] == c[0] && q[1] == c[1];
    ok = AddPixel(*fine, p) && (seen || AddPixel(*coarse, c));
  }
  if (!ok) ReleaseObject(fine), ReleaseObject(coarse);
  if (sf) *scale = sf->coarse;
  return ok;
}

double GetSF2ASteps(void *h) { SF *sf = asSF(h); return sf ? sf->astep : 0; }
double GetSF2RSteps(void *h) { SF *sf = asSF(h); return sf ? sf->rstep : 0; }

/* status 1 forces CUDA off, which is all there is here */
int SF2UseCuda(void *h, int status) {
  SF *sf = asSF(h);
  return sf && status == 1 ? 1 : sf ? fail(E_NOTSUPPORTED, "no CUDA here") : 0;
}

/* ---- search ---- */

typedef struct { double q, a, s; } Best; /* per position: quality, angle, scale */
typedef struct { double x, y, q, a, s; } Hit;

/* the quality of the features turned by a (degrees) and scaled by s at (px, py) */
static double score(const SF *sf, const Grad *g, int px, int py, const int *off, const double *dir) {
  double sum = 0;
  for (int i = 0; i < sf->n; i++) {
    double best = 0;
    for (int k = -(sf->profile - 1) / 2; k <= (sf->profile - 1) / 2; k++) {
      int x = px + off[2 * i] + (int)lround(k * sf->delta * dir[2 * i]), y = py + off[2 * i + 1] + (int)lround(k * sf->delta * dir[2 * i + 1]);
      if (x < 0 || y < 0 || x >= g->w || y >= g->h) continue;
      double gx = g->gx[y * g->w + x], gy = g->gy[y * g->w + x], m = hypot(gx, gy);
      double c = m >= sf->threshold && m > 0 ? (gx * dir[2 * i] + gy * dir[2 * i + 1]) / m : 0;
      best = fmax(best, sf->sym.contrast == 1 ? fabs(c) : c);
    }
    sum += best;
  }
  return sum;
}

static int byQuality(const void *a, const void *b) {
  double qa = ((const Hit *)a)->q, qb = ((const Hit *)b)->q;
  return (qa < qb) - (qa > qb);
}

/* the steps k * step within lo..hi, else their middle: first and count */
static int range(double lo, double hi, double step, double base, double *first) {
  int k0 = (int)ceil((lo - base) / step - 1e-9), k1 = (int)floor((hi - base) / step + 1e-9);
  if (k1 < k0) return *first = (lo + hi) / 2, 1;
  *first = base + k0 * step;
  return k1 - k0 + 1;
}

static int search(SF *sf, void *img, int plane, int l, int t, int r, int b, Symmetry lim, void **results) {
  Grad g;
  *results = NULL;
  if (!gradOf(img, plane, &g)) return 0;
  l = l > 0 ? l : 0, t = t > 0 ? t : 0, r = r < g.w - 1 ? r : g.w - 1, b = b < g.h - 1 ? b : g.h - 1;
  int w = r - l + 1, h = b - t + 1, nh = 0;
  if (w < 1 || h < 1) return free(g.v), fail(E_PARAMETER, "the area lies outside the image");
  double a0, s0;
  int na = range(lim.a0, lim.a1, sf->astep, 0, &a0), ns = range(lim.r0, lim.r1, sf->rstep, 1, &s0);
  Best *best = calloc((size_t)w * h, sizeof(Best));
  int *off = malloc(sizeof(int) * 2 * (sf->n + 1));
  double *dir = malloc(sizeof(double) * 2 * (sf->n + 1));
  Hit *hits = malloc(sizeof(Hit) * w * h);
  void *list = best && hits && off && dir ? CreatePixelList(5) : NULL;
  if (!list) return free(g.v), free(best), free(off), free(dir), free(hits), fail(E_MEMORY, "out of memory");
  for (int ia = 0; ia < na; ia++)
    for (int is = 0; is < ns; is++) {
      double a = (a0 + ia * sf->astep) * M_PI / 180, s = s0 + is * sf->rstep, c = cos(a), sn = sin(a);
      for (int i = 0; i < sf->n; i++) {
        Feature *f = &sf->f[i];
        off[2 * i] = (int)lround(s * (c * f->x - sn * f->y)), off[2 * i + 1] = (int)lround(s * (sn * f->x + c * f->y));
        dir[2 * i] = c * f->ux - sn * f->uy, dir[2 * i + 1] = sn * f->ux + c * f->uy;
      }
      for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
          double q = score(sf, &g, l + x, t + y, off, dir);
          if (q > best[y * w + x].q) best[y * w + x] = (Best){q, a * 180 / M_PI, s};
        }
    }
  double least = fmax(sf->pars.minimal, sf->pars.relative / 100.0 * sf->n);
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double q = best[y * w + x].q;
      int peak = q > 0 && q >= least;
      for (int dy = -1; peak && dy <= 1; dy++)
        for (int dx = -1; peak && dx <= 1; dx++) {
          int u = x + dx, v = y + dy, before = dy < 0 || (dy == 0 && dx < 0);
          if ((dx || dy) && u >= 0 && v >= 0 && u < w && v < h) peak = before ? q > best[v * w + u].q : q >= best[v * w + u].q;
        }
      if (peak) hits[nh++] = (Hit){l + x, t + y, q, best[y * w + x].a, best[y * w + x].s};
    }
  qsort(hits, nh, sizeof(Hit), byQuality);
  int kept = 0, ok = 1;
  for (int i = 0; ok && i < nh && kept < sf->pars.maxSolutions; i++) {
    int near = 0;
    for (int k = 0; k < kept && !near; k++) near = hypot(hits[i].x - hits[k].x, hits[i].y - hits[k].y) <= sf->pars.locXY;
    if (!near) hits[kept++] = hits[i], ok = AddPixel(list, &hits[i].x);
  }
  free(g.v), free(best), free(off), free(dir), free(hits);
  if (!ok) return ReleaseObject(&list), 0;
  *results = list;
  return 1;
}

int SF2Search(void *h, void *img, int plane, int l, int t, int r, int b, void **results) {
  SF *sf = asSF(h);
  *results = NULL;
  return sf && search(sf, img, plane, l, t, r, b, sf->sym, results);
}

int SF2SearchEx(void *h, void *img, int plane, int l, int t, int r, int b, Symmetry limits, void **results) {
  SF *sf = asSF(h);
  *results = NULL;
  return sf && search(sf, img, plane, l, t, r, b, limits, results);
}

/* ---- filters ---- */

/* the gradient's magnitude of a plane as a new 8 bit image */
int GetSF2EdgeImage(void *img, int plane, void **out) {
  Grad g;
  *out = NULL;
  if (!gradOf(img, plane, &g)) return 0;
  if (CreateGenericImageDT(1, g.w, g.h, 8, out))
    for (int y = 0; y < g.h; y++)
      for (int x = 0; x < g.w; x++) CvStubSetPixel(*out, 0, x, y, hypot(g.gx[y * g.w + x], g.gy[y * g.w + x]));
  free(g.v);
  return *out != NULL;
}

/* every second pixel of a 1-2-1 binomial filtering, all planes */
int PyramidFilter(void *img, void **out) {
  *out = NULL;
  if (!IsImage(img)) return fail(E_NOIMAGE, "no image");
  int w = ImageWidth(img), h = ImageHeight(img), W = (w + 1) / 2, H = (h + 1) / 2;
  if (!CreateGenericImageDT(ImageDimension(img), W, H, ImageDatatype(img, 0), out)) return 0;
  for (int p = 0; p < ImageDimension(img); p++)
    for (int y = 0; y < H; y++)
      for (int x = 0; x < W; x++) {
        double s = 0;
        for (int j = -1; j <= 1; j++)
          for (int i = -1; i <= 1; i++) {
            int u = 2 * x + i, v = 2 * y + j;
            u = u < 0 ? 0 : u >= w ? w - 1 : u, v = v < 0 ? 0 : v >= h ? h - 1 : v;
            s += (2 - abs(i)) * (2 - abs(j)) * CvStubGetPixel(img, p, u, v) / 16;
          }
        CvStubSetPixel(*out, p, x, y, s);
      }
  return 1;
}

/* ---- files ---- */

static SF *load(const char *name) {
  FILE *f = name ? fopen(name, "r") : NULL;
  char magic[32] = "";
  Symmetry sym;
  SearchPars p;
  int n = -1, threshold, coarse, profile;
  double delta;
  SF *sf = NULL;
  int ok = f && fgets(magic, sizeof magic, f) && !strcmp(magic, "ShapeFinder2 stand-in 1\n") &&
           fscanf(f, "%lf %lf %lf %lf %d %d %d %d %lf", &sym.a0, &sym.a1, &sym.r0, &sym.r1, &sym.contrast, &threshold,
                  &coarse, &profile, &delta) == 9 &&
           fscanf(f, "%d %d %d %d %d %d %d %d", &p.locXY, &p.locA, &p.locR, &p.maxSolutions, &p.relative, &p.minimal,
                  &p.precision, &n) == 8 && n > 0 && n < 1 << 24 && coarse > 0 && (sf = newSF(n, threshold, profile, delta, sym));
  for (; ok && sf->n < n; sf->n++) {
    Feature *e = &sf->f[sf->n];
    ok = fscanf(f, "%lf %lf %lf %lf", &e->x, &e->y, &e->ux, &e->uy) == 4;
  }
  if (f) fclose(f);
  if (ok) sf->pars = p, sf->coarse = coarse, steps(sf);
  else if (sf) sfDestroy(&sf->obj), sf = NULL;
  if (!sf) CvStubSetError(E_FILEIO, "'%s' is no ShapeFinder2 classifier file of the stand-in", name ? name : "");
  return sf;
}

int LoadSFW(void **sf, const uint16_t *name) {
  char *u = CvStubUtf16ToUtf8(name);
  *sf = load(u);
  free(u);
  return *sf != NULL;
}

/* Stand-in, not the vendor runtime: libCVFoundation.so stands in for the native Foundation tool
 * library "CVFoundation" behind Evtetix.Cvb.Foundation's FoundationLib. A plain stand-in: each entry point computes its
 * result from its input in the plainest honest way. Filters convolve with their kernel, morphology
 * takes the min/max over its mask, thresholds compare, a blob search labels 8-connected pixels,
 * the FFT is a plain separable DFT, moments and norms are summed, LUTs map, transforms resample
 * (nearest, bilinear, Catmull-Rom cubic; other interpolations bilinear), colour conversions use the
 * textbook formulas, regressions and non-linear transforms are least-squares fits, curves align by
 * a plain ICP, calibration targets are found as dark/bright blobs on a grid, line-scan calibration
 * fits a polynomial to the stripe edges. Not done: the vendor's speed, value scalings and refined
 * sub-pixel methods. New images are 8-bit for binary results, 32-bit float (signed | float, as
 * Evtetix.Cvb.Foundation's DataTypes) for measures, else of the input's data type. Pixel lists belong to the image
 * core; they are bound weakly, so where libCVCImg has none the calls that need them fail with
 * E_NOTSUPPORTED. */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "cvobject.h"
#include "cvcimg.h"

enum { E_NOTENOUGHDATA = (int)0x80000016, E_INVALIDDIMENSION = (int)0x8000001A, E_INVALIDCOLORMODEL = (int)0x8000001B };
enum { DT_U8 = 8, DT_F32 = 32 | CVDT_SIGNED | CVDT_FLOAT, DT_F64 = 64 | CVDT_SIGNED | CVDT_FLOAT };

typedef struct { double x, y; } Pt;                       /* Point2Dd */
typedef struct { Pt p0, p1, p2; } Area2D;                 /* P0, P1 and P2 of the C# struct */
typedef struct { double left, top, right, bottom; } RectD;
typedef struct { double a11, a12, a21, a22; } Matrix2D;

/* pixel lists of the image core (ImgLib's PixelList calls), weak: see the head comment */
void *CreatePixelList(int dimension) __attribute__((weak));
int AddPixel(void *list, const double *data) __attribute__((weak));
int PixelListCount(void *list) __attribute__((weak));
int PixelListDimension(void *list) __attribute__((weak));
int ListPixelEx(void *list, int index, double *data) __attribute__((weak));

/* ---- shared helpers: errors, objects, pixel access, new images ---- */

static int oom(void) { return CvStubSetError(E_MEMORY, "out of memory"); }

static int lastError(void) { int c = CvStubGetError(NULL); return c < 0 ? c : E_ERROR; }

/* the tool objects handed out here (blob analyzer, moments, transformation, line, vector) */
enum { TAG_BLOB = 0x46420001, TAG_MOMENTS, TAG_NLT, TAG_LINE, TAG_VECTOR };
typedef struct { CvObject obj; int tag; } FObj;

static void *newObj(size_t size, int tag, void (*destroy)(CvObject *)) {
  FObj *o = cvobj_alloc(size, CVOBJ_KIND_OTHER, destroy);
  if (o) o->tag = tag; else oom();
  return o;
}

static void *asObj(void *h, int tag, const char *what) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((FObj *)h)->tag == tag) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no %s", h, what);
  return NULL;
}

static int isImg(void *img) {
  return IsImage(img) ? 1 : (CvStubSetError(E_NOIMAGE, "handle %p is no image", img), 0);
}

/* checks an image input and clears its output; 0 or the error code */
static int start(void *in, void **out) {
  if (!out) return CvStubSetError(E_PARAMETER, "no output argument");
  *out = NULL;
  return isImg(in) ? 0 : E_NOIMAGE;
}

static void *newImg(int planes, int w, int h, int dt) {
  void *img = NULL;
  CreateGenericImageDT(planes, w, h, dt, &img);
  return img;
}

/* a new image from nplanes buffers of w * h doubles (freed); 0 or the error code */
static int emit(void **out, int nplanes, int w, int h, int dt, double **planes) {
  void *img = newImg(nplanes, w, h, dt);
  for (int i = 0; i < nplanes; i++) {
    if (img) CvStubDoublesToPlane(img, i, planes[i]);
    free(planes[i]);
  }
  *out = img;
  return img ? 0 : lastError();
}

/* value range of a data type (floats: unbounded) and the value that stands for "full" (floats: 1) */
static void typeRange(int dt, double *lo, double *hi) {
  int bits = BitsPerPixel(dt);
  if (dt & CVDT_FLOAT) *lo = -HUGE_VAL, *hi = HUGE_VAL;
  else if (dt & CVDT_SIGNED) *lo = -ldexp(1, bits - 1), *hi = ldexp(1, bits - 1) - 1;
  else *lo = 0, *hi = ldexp(1, bits) - 1;
}

static double fullOf(int dt) {
  double lo, hi;
  typeRange(dt, &lo, &hi);
  return dt & CVDT_FLOAT ? 1 : hi;
}

/* one plane job: src (w x h, data type dt) to dst (ow x oh) */
typedef struct { const double *src; double *dst; int w, h, ow, oh, plane, dt; } Job;
typedef int (*PlaneFn)(Job *j, void *ctx);

/* Runs fn over one plane of in (all planes for plane -1) into a new image of ow x oh (0: the
 * input's size) and data type odt (0: the input's); 0 or the error code. */
static int perPlane(void *in, int plane, int ow, int oh, int odt, PlaneFn fn, void *ctx, void **out) {
  int rc = start(in, out), n = rc ? 0 : ImageDimension(in);
  if (rc) return rc;
  if (plane < -1 || plane >= n) return CvStubSetError(E_INVALIDPLANE, "plane %d is not in 0..%d", plane, n - 1);
  int first = plane < 0 ? 0 : plane, count = plane < 0 ? n : 1;
  Job j = {.w = ImageWidth(in), .h = ImageHeight(in)};
  j.ow = ow ? ow : j.w, j.oh = oh ? oh : j.h;
  void *img = newImg(count, j.ow, j.oh, odt ? odt : ImageDatatype(in, first));
  rc = img ? 0 : lastError();
  for (int i = 0; !rc && i < count; i++) {
    j.plane = first + i, j.dt = ImageDatatype(in, j.plane);
    double *src = CvStubPlanesToDoubles(in, j.plane, 1), *dst = calloc((size_t)j.ow * j.oh, sizeof(double));
    j.src = src, j.dst = dst;
    rc = !src ? lastError() : !dst ? oom() : fn(&j, ctx);
    if (!rc) CvStubDoublesToPlane(img, i, dst);
    free(src);
    free(dst);
  }
  if (rc) ReleaseObject(&img);
  else *out = img;
  return rc;
}

/* the rectangle (l, t, r, b) clipped to a w x h image; 0 if nothing is left */
static int clipRect(int *l, int *t, int *r, int *b, int w, int h) {
  if (*l < 0) *l = 0;
  if (*t < 0) *t = 0;
  if (*r > w - 1) *r = w - 1;
  if (*b > h - 1) *b = h - 1;
  return *l <= *r && *t <= *b;
}

/* ---- linear algebra: n x n systems and least squares ---- */

/* solves A x = b (A n x n, row by row) in place, b becomes x; 0 if A is singular */
static int solve(int n, double *A, double *b) {
  for (int c = 0; c < n; c++) {
    int p = c;
    for (int r = c + 1; r < n; r++)
      if (fabs(A[r * n + c]) > fabs(A[p * n + c])) p = r;
    if (fabs(A[p * n + c]) < 1e-300) return 0;
    for (int k = 0; k < n; k++) { double t = A[c * n + k]; A[c * n + k] = A[p * n + k], A[p * n + k] = t; }
    double t = b[c]; b[c] = b[p], b[p] = t;
    for (int r = 0; r < n; r++) {
      if (r == c) continue;
      double f = A[r * n + c] / A[c * n + c];
      for (int k = c; k < n; k++) A[r * n + k] -= f * A[c * n + k];
      b[r] -= f * b[c];
    }
  }
  for (int c = 0; c < n; c++) b[c] /= A[c * n + c];
  return 1;
}

/* least squares: c (n values) minimising |A c - b| for A m x n, through the normal equations with
 * the columns scaled to unit length; 0 if they are singular */
static int lsq(int m, int n, const double *A, const double *b, double *c) {
  double *N = calloc((size_t)n * n + n, sizeof(double)), *s = N ? N + n * n : NULL;
  if (!N) return oom(), 0;
  for (int k = 0; k < n; k++) {
    double q = 0;
    for (int i = 0; i < m; i++) q += A[i * n + k] * A[i * n + k];
    s[k] = q > 0 ? 1 / sqrt(q) : 1;
  }
  for (int r = 0; r < n; r++) {
    c[r] = 0;
    for (int i = 0; i < m; i++) c[r] += A[i * n + r] * s[r] * b[i];
    for (int k = 0; k < n; k++)
      for (int i = 0; i < m; i++) N[r * n + k] += A[i * n + r] * s[r] * A[i * n + k] * s[k];
  }
  int ok = solve(n, N, c);
  for (int k = 0; ok && k < n; k++) c[k] *= s[k];
  free(N);
  return ok;
}

/* ---- pixel lists (image core) ---- */

/* the first two values of each entry of a pixel list; the count, or the error code */
static int readList(void *pl, Pt **pts) {
  *pts = NULL;
  if (!PixelListCount || !PixelListDimension || !ListPixelEx)
    return CvStubSetError(E_NOTSUPPORTED, "the image core stand-in has no pixel lists");
  int n = PixelListCount(pl), dim = PixelListDimension(pl);
  if (n < 0 || dim < 2) return CvStubSetError(E_PARAMETER, "%p is no pixel list of points", pl);
  double *v = calloc(dim, sizeof(double));
  *pts = malloc(sizeof(Pt) * (n ? n : 1));
  if (!v || !*pts) { free(v), free(*pts), *pts = NULL; return oom(); }
  for (int i = 0; i < n; i++) {
    ListPixelEx(pl, i, v);
    (*pts)[i] = (Pt){v[0], v[1]};
  }
  free(v);
  return n;
}

/* a new pixel list of n entries of dim values each; NULL with the error set */
static void *newList(int dim, const double *vals, int n) {
  if (!CreatePixelList || !AddPixel) {
    CvStubSetError(E_NOTSUPPORTED, "the image core stand-in has no pixel lists");
    return NULL;
  }
  void *pl = CreatePixelList(dim);
  for (int i = 0; pl && i < n; i++) AddPixel(pl, vals + (size_t)i * dim);
  if (!pl) CvStubSetError(E_MEMORY, "no pixel list");
  return pl;
}

/* ---- Convert and Scale: data type conversions ---- */

static int copyFn(Job *j, void *ctx) {
  memcpy(j->dst, j->src, sizeof(double) * j->w * j->h);
  return 0;
}

/* values kept; the writer rounds and clamps them to the new type */
static int convertTo(void *in, int dt, void **out) { return perPlane(in, -1, 0, 0, dt, copyFn, NULL, out); }

int ConvertTo8BPPUnsigned(void *in, void **out) { return convertTo(in, 8, out); }
int ConvertTo16BPPUnsigned(void *in, void **out) { return convertTo(in, 16, out); }
int ConvertTo16BPPSigned(void *in, void **out) { return convertTo(in, 16 | CVDT_SIGNED, out); }
int ConvertTo32BPPSigned(void *in, void **out) { return convertTo(in, 32 | CVDT_SIGNED, out); }
int ConvertTo32BPPFloat(void *in, void **out) { return convertTo(in, DT_F32, out); }

/* the input type's range (a float plane: its own min..max) maps linearly onto [lo, hi] */
static int scaleFn(Job *j, void *ctx) {
  const double *t = ctx;
  size_t n = (size_t)j->w * j->h;
  double lo, hi;
  typeRange(j->dt, &lo, &hi);
  if (j->dt & CVDT_FLOAT) {
    lo = hi = j->src[0];
    for (size_t i = 1; i < n; i++) lo = fmin(lo, j->src[i]), hi = fmax(hi, j->src[i]);
  }
  double k = hi > lo ? (t[1] - t[0]) / (hi - lo) : 0;
  for (size_t i = 0; i < n; i++) j->dst[i] = t[0] + (j->src[i] - lo) * k;
  return 0;
}

static int scaleTo(void *in, int dt, double lo, double hi, void **out) {
  double t[2] = {lo, hi};
  if (!(dt & CVDT_FLOAT)) typeRange(dt, &t[0], &t[1]);
  return perPlane(in, -1, 0, 0, dt, scaleFn, t, out);
}

int ScaleTo8BPPUnsigned(void *in, void **out) { return scaleTo(in, 8, 0, 0, out); }
int ScaleTo16BPPUnsigned(void *in, void **out) { return scaleTo(in, 16, 0, 0, out); }
int ScaleTo16BPPSigned(void *in, void **out) { return scaleTo(in, 16 | CVDT_SIGNED, 0, 0, out); }
int ScaleTo32BPPSigned(void *in, void **out) { return scaleTo(in, 32 | CVDT_SIGNED, 0, 0, out); }
int ScaleTo32BPPFloat(void *in, void **out, double minVal, double maxVal) {
  return scaleTo(in, DT_F32, minVal, maxVal, out);
}

/* ---- image extensions: fill a rectangle, cut out an area ---- */

int InitializeImageRect(void *img, int left, int top, int right, int bottom, const double *values) {
  if (!isImg(img)) return E_NOIMAGE;
  if (!values) return CvStubSetError(E_PARAMETER, "no values");
  if (!clipRect(&left, &top, &right, &bottom, ImageWidth(img), ImageHeight(img))) return 0;
  for (int p = 0; p < ImageDimension(img); p++)
    for (int y = top; y <= bottom; y++)
      for (int x = left; x <= right; x++) {
        int dt;
        void *px = CvStubPixelAt(img, p, x, y, &dt);
        CvStubWritePixel(px, dt, values[p]);
      }
  return 0;
}

/* ---- resampling: interpolation and geometric transforms ---- */

static double at(const double *v, int w, int h, int x, int y) {
  x = x < 0 ? 0 : x >= w ? w - 1 : x;
  y = y < 0 ? 0 : y >= h ? h - 1 : y;
  return v[y * w + x];
}

/* the value at (x, y): interp 0 nearest, 2 Catmull-Rom cubic, else bilinear; 0 outside the image */
static double sample(const double *v, int w, int h, double x, double y, int interp) {
  if (x < -0.5 || y < -0.5 || x > w - 0.5 || y > h - 0.5) return 0;
  int ix = (int)floor(x), iy = (int)floor(y);
  double fx = x - ix, fy = y - iy;
  if (interp == 0) return at(v, w, h, (int)floor(x + 0.5), (int)floor(y + 0.5));
  if (interp == 2) {
    double wx[4], wy[4], s = 0, t;
    for (int k = 0; k < 2; k++) {
      t = k ? fy : fx;
      double *c = k ? wy : wx;
      c[0] = (-t * t * t + 2 * t * t - t) / 2, c[1] = (3 * t * t * t - 5 * t * t + 2) / 2;
      c[2] = (-3 * t * t * t + 4 * t * t + t) / 2, c[3] = (t * t * t - t * t) / 2;
    }
    for (int j = 0; j < 4; j++)
      for (int i = 0; i < 4; i++) s += wx[i] * wy[j] * at(v, w, h, ix + i - 1, iy + j - 1);
    return s;
  }
  return (1 - fy) * ((1 - fx) * at(v, w, h, ix, iy) + fx * at(v, w, h, ix + 1, iy)) +
         fy * ((1 - fx) * at(v, w, h, ix, iy + 1) + fx * at(v, w, h, ix + 1, iy + 1));
}

/* a map from target pixel (u, v) to source position (x, y) */
typedef void (*MapFn)(const void *ctx, double u, double v, double *x, double *y);
typedef struct { MapFn map; const void *ctx; int interp; } WarpCtx;
typedef struct { double a11, a12, a21, a22, tx, ty; } Affine; /* x = a11 u + a12 v + tx, ... */

static void affineMap(const void *ctx, double u, double v, double *x, double *y) {
  const Affine *a = ctx;
  *x = a->a11 * u + a->a12 * v + a->tx, *y = a->a21 * u + a->a22 * v + a->ty;
}

static int warpFn(Job *j, void *ctx) {
  WarpCtx *c = ctx;
  for (int v = 0; v < j->oh; v++)
    for (int u = 0; u < j->ow; u++) {
      double x, y;
      c->map(c->ctx, u, v, &x, &y);
      j->dst[v * j->ow + u] = sample(j->src, j->w, j->h, x, y, c->interp);
    }
  return 0;
}

/* every plane resampled into an ow x oh image of the input's data type */
static int warp(void *in, int ow, int oh, MapFn map, const void *mctx, int interp, void **out) {
  if (ow < 1 || oh < 1) return CvStubSetError(E_PARAMETER, "invalid target size %d x %d", ow, oh);
  WarpCtx c = {map, mctx, interp};
  return perPlane(in, -1, ow, oh, 0, warpFn, &c, out);
}

/* the whole image mapped by dst = M src; the target is the bounding box of the mapped corners */
static int affineBox(void *in, double a11, double a12, double a21, double a22, int interp, void **out) {
  int rc = start(in, out);
  if (rc) return rc;
  double det = a11 * a22 - a12 * a21, x0 = HUGE_VAL, y0 = HUGE_VAL, x1 = -HUGE_VAL, y1 = -HUGE_VAL;
  if (fabs(det) < 1e-12) return CvStubSetError(E_PARAMETER, "the transformation matrix is singular");
  int w = ImageWidth(in), h = ImageHeight(in);
  for (int k = 0; k < 4; k++) {
    double x = (k & 1) * (w - 1), y = (k >> 1) * (h - 1), X = a11 * x + a12 * y, Y = a21 * x + a22 * y;
    if (X < x0) x0 = X;
    if (X > x1) x1 = X;
    if (Y < y0) y0 = Y;
    if (Y > y1) y1 = Y;
  }
  Affine m = {a22 / det, -a12 / det, -a21 / det, a11 / det, 0, 0};
  m.tx = m.a11 * x0 + m.a12 * y0, m.ty = m.a21 * x0 + m.a22 * y0;
  return warp(in, (int)floor(x1 - x0 + 1 + 1e-9), (int)floor(y1 - y0 + 1 + 1e-9), affineMap, &m, interp, out);
}

int MatrixTransformImage(void *in, Matrix2D m, int interpolation, void **out) {
  return affineBox(in, m.a11, m.a12, m.a21, m.a22, interpolation, out);
}

/* the content turns by angle degrees counter-clockwise as seen (y points down) */
int RotateImage(void *in, double angle, int interpolation, void **out) {
  double r = angle * M_PI / 180;
  return affineBox(in, cos(r), sin(r), -sin(r), cos(r), interpolation, out);
}

/* x' = x + shearX y, y' = y + shearY x */
int ShearImage(void *in, double shearX, double shearY, int interpolation, void **out) {
  return affineBox(in, 1, shearX, shearY, 1, interpolation, out);
}

int ResizeImage(void *in, int targetWidth, int targetHeight, int interpolation, void **out) {
  int rc = start(in, out);
  if (rc) return rc;
  if (targetWidth < 1 || targetHeight < 1)
    return CvStubSetError(E_PARAMETER, "invalid target size %d x %d", targetWidth, targetHeight);
  double sx = (double)ImageWidth(in) / targetWidth, sy = (double)ImageHeight(in) / targetHeight;
  Affine m = {sx, 0, 0, sy, sx / 2 - 0.5, sy / 2 - 0.5};
  return warp(in, targetWidth, targetHeight, affineMap, &m, interpolation, out);
}

/* mirrorX reverses the columns, mirrorY the lines */
int MirrorImage(void *in, int mirrorX, int mirrorY, void **out) {
  int rc = start(in, out);
  if (rc) return rc;
  int w = ImageWidth(in), h = ImageHeight(in);
  Affine m = {mirrorX ? -1 : 1, 0, 0, mirrorY ? -1 : 1, mirrorX ? w - 1 : 0, mirrorY ? h - 1 : 0};
  return warp(in, w, h, affineMap, &m, 0, out);
}

/* the parallelogram P0, P1, P2: P0 -> P1 along the new lines, P0 -> P2 down the columns */
int AreaSubImage(void *in, Area2D a, int interpolation, void **out) {
  int rc = start(in, out);
  if (rc) return rc;
  double lu = hypot(a.p1.x - a.p0.x, a.p1.y - a.p0.y), lv = hypot(a.p2.x - a.p0.x, a.p2.y - a.p0.y);
  int w = (int)floor(lu + 0.5) + 1, h = (int)floor(lv + 0.5) + 1;
  Affine m = {w > 1 ? (a.p1.x - a.p0.x) / (w - 1) : 0, h > 1 ? (a.p2.x - a.p0.x) / (h - 1) : 0,
              w > 1 ? (a.p1.y - a.p0.y) / (w - 1) : 0, h > 1 ? (a.p2.y - a.p0.y) / (h - 1) : 0, a.p0.x, a.p0.y};
  return warp(in, w, h, affineMap, &m, interpolation, out);
}

/* Perspective: c maps destination (X, Y) to source ((c00 X + c01 Y + c02) / (c20 X + c21 Y + c22), ...).
 * CalcPerspectiveTransformationEx gives the c that maps the destination rectangle's corners (left,
 * top), (right, top), (right, bottom), (left, bottom) onto source points 0..3. */
int CalcPerspectiveTransformationEx(double dstLeft, double dstTop, double dstRight, double dstBottom,
                                    double srcX0, double srcY0, double srcX1, double srcY1, double srcX2, double srcY2,
                                    double srcX3, double srcY3, double *c00, double *c01, double *c02, double *c10,
                                    double *c11, double *c12, double *c20, double *c21, double *c22) {
  double U[4] = {dstLeft, dstRight, dstRight, dstLeft}, V[4] = {dstTop, dstTop, dstBottom, dstBottom};
  double X[4] = {srcX0, srcX1, srcX2, srcX3}, Y[4] = {srcY0, srcY1, srcY2, srcY3}, A[64] = {0}, c[8];
  for (int k = 0; k < 4; k++) {
    double *r = A + 16 * k;
    r[0] = U[k], r[1] = V[k], r[2] = 1, r[6] = -X[k] * U[k], r[7] = -X[k] * V[k], c[2 * k] = X[k];
    r[11] = U[k], r[12] = V[k], r[13] = 1, r[14] = -Y[k] * U[k], r[15] = -Y[k] * V[k], c[2 * k + 1] = Y[k];
  }
  if (!c00 || !c01 || !c02 || !c10 || !c11 || !c12 || !c20 || !c21 || !c22)
    return CvStubSetError(E_PARAMETER, "no output");
  if (!solve(8, A, c)) return CvStubSetError(E_PARAMETER, "the corners give no perspective transformation");
  *c00 = c[0], *c01 = c[1], *c02 = c[2], *c10 = c[3], *c11 = c[4], *c12 = c[5], *c20 = c[6], *c21 = c[7], *c22 = 1;
  return 0;
}

typedef struct { double c[9], sx, sy, ox, oy; } Homography;

static void homographyMap(const void *ctx, double u, double v, double *x, double *y) {
  const Homography *m = ctx;
  double X = (u + m->ox) * m->sx, Y = (v + m->oy) * m->sy, q = m->c[6] * X + m->c[7] * Y + m->c[8];
  *x = (m->c[0] * X + m->c[1] * Y + m->c[2]) / q, *y = (m->c[3] * X + m->c[4] * Y + m->c[5]) / q;
}

/* The destination coordinates run from 0 to 1 across the target (its first and last pixel), the
 * unit square that Evtetix.Cvb.Foundation's PerspectiveTransformation computes its coefficients for. */
int PerspectiveTransformImage(void *in, int dstWidth, int dstHeight, int dstXOffset, int dstYOffset, double c00,
                              double c01, double c02, double c10, double c11, double c12, double c20, double c21,
                              double c22, int interpolation, void **out) {
  Homography m = {{c00, c01, c02, c10, c11, c12, c20, c21, c22}, dstWidth > 1 ? 1.0 / (dstWidth - 1) : 1,
                  dstHeight > 1 ? 1.0 / (dstHeight - 1) : 1, dstXOffset, dstYOffset};
  int rc = start(in, out);
  return rc ? rc : warp(in, dstWidth, dstHeight, homographyMap, &m, interpolation, out);
}

/* ---- filters: kernel convolution, Gaussian pyramid ---- */

/* dst = src correlated with the kw x kh kernel k anchored at (ax, ay); the border repeats */
static void convolve(const double *src, int w, int h, const double *k, int kw, int kh, int ax, int ay, double *dst) {
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double s = 0;
      for (int j = 0; j < kh; j++)
        for (int i = 0; i < kw; i++) s += k[j * kw + i] * at(src, w, h, x + i - ax, y + j - ay);
      dst[y * w + x] = s;
    }
}

static int laplaceFn(Job *j, void *ctx) {
  static const double k3[9] = {-1, -1, -1, -1, 8, -1, -1, -1, -1};
  static const double k5[25] = {-1, -3, -4, -3, -1, -3, 0, 6, 0, -3, -4, 6, 20, 6, -4,
                                -3, 0, 6, 0, -3, -1, -3, -4, -3, -1};
  int n = *(int *)ctx;
  convolve(j->src, j->w, j->h, n == 3 ? k3 : k5, n, n, n / 2, n / 2, j->dst);
  return 0;
}

/* maskSize: 0 for 3 x 3, 1 for 5 x 5 (FixedFilterSize) */
int FilterLaplace2(void *in, int maskSize, void **out) {
  int n = maskSize == 0 ? 3 : maskSize == 1 ? 5 : 0, rc = start(in, out);
  if (rc) return rc;
  if (!n) return CvStubSetError(E_PARAMETER, "mask size %d is neither 3x3 (0) nor 5x5 (1)", maskSize);
  return perPlane(in, -1, 0, 0, 0, laplaceFn, &n, out);
}

/* Gaussian 5 x 5 ([1 4 6 4 1] / 16 twice); down takes every second pixel, up puts the source on
 * the even pixels. The weights of the source pixels a target pixel reaches are normalised. */
static int pyramidFn(Job *j, void *ctx) {
  static const double g[5] = {1, 4, 6, 4, 1};
  int up = ctx != NULL;
  for (int v = 0; v < j->oh; v++)
    for (int u = 0; u < j->ow; u++) {
      double s = 0, ws = 0;
      for (int b = 0; b < 5; b++)
        for (int a = 0; a < 5; a++) {
          int x = up ? u + a - 2 : 2 * u + a - 2, y = up ? v + b - 2 : 2 * v + b - 2;
          if (up && ((x | y) & 1)) continue;
          if (up) x /= 2, y /= 2;
          if (x < 0 || y < 0 || x >= j->w || y >= j->h) continue;
          s += g[a] * g[b] * j->src[y * j->w + x], ws += g[a] * g[b];
        }
      j->dst[v * j->ow + u] = s / ws;
    }
  return 0;
}

int PyramidDownSample(void *in, void **out) {
  int rc = start(in, out);
  return rc ? rc : perPlane(in, -1, (ImageWidth(in) + 1) / 2, (ImageHeight(in) + 1) / 2, 0, pyramidFn, NULL, out);
}

int PyramidUpSample(void *in, void **out) {
  int rc = start(in, out);
  return rc ? rc : perPlane(in, -1, 2 * ImageWidth(in), 2 * ImageHeight(in), 0, pyramidFn, (void *)1, out);
}

/* ---- Morphology: min (erode) / max (dilate) over a mask, distance transformation ---- */

typedef struct { unsigned char *on; int w, h, ox, oy, ops[2]; } Morph; /* ops: 0 erode, 1 dilate, -1 none */

/* the mask element (i, j) covers source (x + i - ox, y + j - oy); pixels outside are left out */
static void morph(const double *src, int w, int h, const Morph *m, int dilate, double *dst) {
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double r = src[y * w + x];
      int any = 0;
      for (int j = 0; j < m->h; j++)
        for (int i = 0; i < m->w; i++) {
          int xx = x + i - m->ox, yy = y + j - m->oy;
          if (!m->on[j * m->w + i] || xx < 0 || yy < 0 || xx >= w || yy >= h) continue;
          double v = src[yy * w + xx];
          r = !any ? v : dilate ? fmax(r, v) : fmin(r, v), any = 1;
        }
      dst[y * w + x] = r;
    }
}

static int morphFn(Job *j, void *ctx) {
  Morph *m = ctx;
  double *tmp = m->ops[1] < 0 ? j->dst : malloc(sizeof(double) * j->w * j->h);
  if (!tmp) return oom();
  morph(j->src, j->w, j->h, m, m->ops[0], tmp);
  if (tmp != j->dst) morph(tmp, j->w, j->h, m, m->ops[1], j->dst), free(tmp);
  return 0;
}

/* maskType 2 rectangle, 3 cross (middle line and column), 5 ellipse, 0 custom (its plane 0 non-zero) */
static int morphology(void *in, int type, int mw, int mh, int ox, int oy, void *custom, int op1, int op2, void **out) {
  int rc = start(in, out);
  if (rc) return rc;
  if (mw < 1 || mh < 1) return CvStubSetError(E_PARAMETER, "invalid mask size %d x %d", mw, mh);
  if (type == 0 && (!isImg(custom) || ImageWidth(custom) != mw || ImageHeight(custom) != mh))
    return CvStubSetError(E_PARAMETER, "custom mask %p is no %d x %d image", custom, mw, mh);
  if (type != 0 && type != 2 && type != 3 && type != 5)
    return CvStubSetError(E_PARAMETER, "unknown mask type %d", type);
  Morph m = {malloc((size_t)mw * mh), mw, mh, ox, oy, {op1, op2}};
  double *cm = type == 0 ? CvStubPlanesToDoubles(custom, 0, 1) : NULL;
  if (!m.on || (type == 0 && !cm)) { free(m.on), free(cm); return oom(); }
  for (int j = 0; j < mh; j++)
    for (int i = 0; i < mw; i++) {
      double dx = mw > 1 ? (i - (mw - 1) / 2.0) / (mw / 2.0) : 0, dy = mh > 1 ? (j - (mh - 1) / 2.0) / (mh / 2.0) : 0;
      m.on[j * mw + i] = type == 0 ? cm[j * mw + i] != 0 : type == 3 ? i == mw / 2 || j == mh / 2
                       : type == 5 ? dx * dx + dy * dy <= 1 : 1;
    }
  rc = perPlane(in, -1, 0, 0, 0, morphFn, &m, out);
  free(m.on), free(cm);
  return rc;
}

int ErodeImage(void *in, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY,
               void *customMask, void **out) {
  return morphology(in, maskType, maskWidth, maskHeight, maskOffsetX, maskOffsetY, customMask, 0, -1, out);
}

int DilateImage(void *in, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY,
                void *customMask, void **out) {
  return morphology(in, maskType, maskWidth, maskHeight, maskOffsetX, maskOffsetY, customMask, 1, -1, out);
}

int OpeningImage(void *in, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY,
                 void *customMask, void **out) {
  return morphology(in, maskType, maskWidth, maskHeight, maskOffsetX, maskOffsetY, customMask, 0, 1, out);
}

int ClosingImage(void *in, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY,
                 void *customMask, void **out) {
  return morphology(in, maskType, maskWidth, maskHeight, maskOffsetX, maskOffsetY, customMask, 1, 0, out);
}

/* distance of each pixel to the nearest zero pixel: a two-pass chamfer over the (2r + 1)^2
 * neighbourhood with steps weighted by the norm (0 LInfinity, 1 L1, 2 L2); float result */
static int distanceFn(Job *j, void *ctx) {
  int r = ((int *)ctx)[0], norm = ((int *)ctx)[1], w = j->w, h = j->h;
  double *d = j->dst;
  for (int i = 0; i < w * h; i++) d[i] = j->src[i] == 0 ? 0 : HUGE_VAL;
  for (int pass = 0; pass < 2; pass++)
    for (int k = 0; k < w * h; k++) {
      int p = pass ? w * h - 1 - k : k, x = p % w, y = p / w, s = pass ? -1 : 1;
      for (int dy = -r; dy <= 0; dy++)
        for (int dx = -r; dx <= r; dx++) {
          if (dy == 0 && dx >= 0) break;
          int xx = x + s * dx, yy = y + s * dy;
          if (xx < 0 || yy < 0 || xx >= w || yy >= h) continue;
          double step = norm == 0 ? fmax(abs(dx), abs(dy)) : norm == 1 ? abs(dx) + abs(dy) : hypot(dx, dy);
          d[p] = fmin(d[p], d[yy * w + xx] + step);
        }
    }
  return 0;
}

int DistanceTransformation(void *in, int index, int maskSize, int norm, void **out) {
  int c[2] = {maskSize + 1, norm}, rc = start(in, out);
  if (rc) return rc;
  if (maskSize < 0 || maskSize > 2 || norm < 0 || norm > 2)
    return CvStubSetError(E_PARAMETER, "mask size %d or norm %d unknown", maskSize, norm);
  return perPlane(in, index, 0, 0, DT_F32, distanceFn, c, out);
}

/* ---- Threshold: compare with constants, an image or the local surroundings ---- */

/* comparison: 0 less, 1 less or equal, 2 equal, 3 greater or equal, 4 greater */
static int compare(double v, double t, int cmp) {
  return cmp == 0 ? v < t : cmp == 1 ? v <= t : cmp == 2 ? v == t : cmp == 3 ? v >= t : v > t;
}

typedef struct { const double *t, *values; void *timg; int cmp; } Thr;

/* 255 where a pixel passes its plane's threshold (values: it keeps or takes values[plane]) */
static int thresholdFn(Job *j, void *ctx) {
  Thr *c = ctx;
  double *ti = c->timg ? CvStubPlanesToDoubles(c->timg, j->plane, 1) : NULL;
  if (c->timg && !ti) return lastError();
  for (int i = 0; i < j->w * j->h; i++) {
    int pass = compare(j->src[i], ti ? ti[i] : c->t[j->plane], c->cmp);
    j->dst[i] = c->values ? (pass ? c->values[j->plane] : j->src[i]) : pass ? 255 : 0;
  }
  free(ti);
  return 0;
}

static int threshold(void *in, Thr *c, void **out) {
  int rc = start(in, out);
  if (rc) return rc;
  if (c->cmp < 0 || c->cmp > 4) return CvStubSetError(E_PARAMETER, "unknown comparison %d", c->cmp);
  if (!c->t && !c->timg) return CvStubSetError(E_PARAMETER, "no thresholds");
  if (c->timg && (!isImg(c->timg) || ImageWidth(c->timg) != ImageWidth(in) || ImageHeight(c->timg) != ImageHeight(in) ||
                  ImageDimension(c->timg) < ImageDimension(in)))
    return CvStubSetError(E_PARAMETER, "the threshold image does not match the image");
  return perPlane(in, -1, 0, 0, c->values ? 0 : DT_U8, thresholdFn, c, out);
}

int CreateConstantThresholdImage(void *in, const double *values, int comparison, void **out) {
  Thr c = {values, NULL, NULL, comparison};
  return threshold(in, &c, out);
}

int CreateImageThresholdImage(void *in, void *imageThreshold, int comparison, void **out) {
  Thr c = {NULL, NULL, imageThreshold, comparison};
  return threshold(in, &c, out);
}

int CreateTransparentThresholdImage(void *in, const double *thresholds, const double *values, int comparison,
                                    void **out) {
  Thr c = {thresholds, values, NULL, comparison};
  int rc = start(in, out);
  return rc ? rc : !values ? CvStubSetError(E_PARAMETER, "no values") : threshold(in, &c, out);
}

/* 255 where a pixel exceeds its windowSize^2 surroundings' mean (norm 0) or mid-range (norm 1)
 * by more than threshold */
static int dynamicFn(Job *j, void *ctx) {
  int n = ((int *)ctx)[0], norm = ((int *)ctx)[1], w = j->w, h = j->h;
  double t = *(double *)((int *)ctx + 2);
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double s = 0, lo = HUGE_VAL, hi = -HUGE_VAL;
      int cnt = 0;
      for (int yy = y - n / 2; yy < y - n / 2 + n; yy++)
        for (int xx = x - n / 2; xx < x - n / 2 + n; xx++) {
          if (xx < 0 || yy < 0 || xx >= w || yy >= h) continue;
          double v = j->src[yy * w + xx];
          s += v, cnt++, lo = fmin(lo, v), hi = fmax(hi, v);
        }
      j->dst[y * w + x] = j->src[y * w + x] - (norm ? (lo + hi) / 2 : s / cnt) > t ? 255 : 0;
    }
  return 0;
}

int CreateDynamicThresholdImageEx(void *in, int norm, int windowSize, double threshold, void **out) {
  struct { int n, norm; double t; } c = {windowSize, norm, threshold};
  int rc = start(in, out);
  if (rc) return rc;
  if (windowSize < 1 || norm < 0 || norm > 1)
    return CvStubSetError(E_PARAMETER, "window size %d or norm %d invalid", windowSize, norm);
  return perPlane(in, -1, 0, 0, DT_U8, dynamicFn, &c, out);
}

/* 255 into out (plane 0) at (x - left, y - top) where low <= pixel <= high in the rectangle, else 0 */
int FBlobBinariseImage(void *in, RectD *rect, int index, int low, int high, void *out) {
  if (!isImg(in) || !isImg(out)) return E_NOIMAGE;
  if (!rect) return CvStubSetError(E_PARAMETER, "no rectangle");
  if (index < 0 || index >= ImageDimension(in))
    return CvStubSetError(E_INVALIDPLANE, "plane %d is not in the image", index);
  int l = (int)ceil(rect->left), t = (int)ceil(rect->top), r = (int)floor(rect->right), b = (int)floor(rect->bottom);
  int w = ImageWidth(in), ow = ImageWidth(out), oh = ImageHeight(out);
  double *v = CvStubPlanesToDoubles(in, index, 1);
  if (!v) return lastError();
  if (clipRect(&l, &t, &r, &b, w, ImageHeight(in)))
    for (int y = t; y <= b; y++)
      for (int x = l; x <= r; x++) {
        int dt;
        if (x - l >= ow || y - t >= oh) continue;
        void *px = CvStubPixelAt(out, 0, x - l, y - t, &dt);
        CvStubWritePixel(px, dt, v[y * w + x] >= low && v[y * w + x] <= high ? 255 : 0);
      }
  free(v);
  return 0;
}

/* ---- Lut: lookup tables ---- */

typedef struct { int n; const double *levels, *values; const int *table; int mode; } LutCtx;

/* mode 0 the value of the level below, 1 linear, 2 Catmull-Rom cubic between the levels; outside
 * the levels the first or last value */
static double lutAt(const LutCtx *c, double x) {
  const double *l = c->levels, *v = c->values;
  int n = c->n, k = 0;
  if (x <= l[0]) return v[0];
  if (x >= l[n - 1]) return v[n - 1];
  while (k + 1 < n && l[k + 1] <= x) k++;
  double t = (x - l[k]) / (l[k + 1] - l[k]);
  if (c->mode == 0) return v[k];
  if (c->mode == 1) return v[k] + t * (v[k + 1] - v[k]);
  double p0 = v[k > 0 ? k - 1 : 0], p1 = v[k], p2 = v[k + 1], p3 = v[k + 2 < n ? k + 2 : n - 1];
  return p1 + 0.5 * t * (p2 - p0 + t * (2 * p0 - 5 * p1 + 4 * p2 - p3 + t * (3 * (p1 - p2) + p3 - p0)));
}

static int lutFn(Job *j, void *ctx) {
  LutCtx *c = ctx;
  if (c->table && (j->dt & ~CVDT_OVERLAY) != 8)
    return CvStubSetError(E_DATATYPE, "an 8 bit table needs an 8 bit unsigned plane");
  for (int i = 0; i < j->w * j->h; i++) j->dst[i] = c->table ? c->table[(int)j->src[i] & 255] : lutAt(c, j->src[i]);
  return 0;
}

int ApplyLUT8Bit(void *in, int index, const int *values, void **out) {
  LutCtx c = {.table = values};
  int rc = start(in, out);
  return rc ? rc : !values ? CvStubSetError(E_PARAMETER, "no table") : perPlane(in, index, 0, 0, 0, lutFn, &c, out);
}

static int lut(void *in, int index, int n, const double *levels, const double *values, int mode, void **out) {
  LutCtx c = {n, levels, values, NULL, mode};
  int rc = start(in, out);
  if (rc) return rc;
  if (n < 1 || !levels || !values) return CvStubSetError(E_PARAMETER, "no lookup levels");
  for (int k = 1; k < n; k++)
    if (levels[k] <= levels[k - 1]) return CvStubSetError(E_PARAMETER, "the lookup levels do not rise at %d", k);
  return perPlane(in, index, 0, 0, 0, lutFn, &c, out);
}

int ApplyLUTGeneric(void *in, int index, int numLevels, const double *levels, const double *values, void **out) {
  return lut(in, index, numLevels, levels, values, 0, out);
}

int ApplyLUTLinear(void *in, int index, int numLevels, const double *levels, const double *values, void **out) {
  return lut(in, index, numLevels, levels, values, 1, out);
}

int ApplyLUTCubic(void *in, int index, int numLevels, const double *levels, const double *values, void **out) {
  return lut(in, index, numLevels, levels, values, 2, out);
}

/* ---- Bitwise: logic on the bits of integer pixels ---- */

enum { OP_AND, OP_OR, OP_XOR, OP_NOT, OP_SHL, OP_SHR };

/* the low bits of u as a pixel of the type (two's complement for signed types) */
static double wrapBits(uint64_t u, int dt) {
  int bits = BitsPerPixel(dt);
  uint64_t m = bits >= 64 ? ~0ull : (1ull << bits) - 1, x = u & m;
  if ((dt & CVDT_SIGNED) && bits < 64 && ((x >> (bits - 1)) & 1)) x |= ~m;
  return (dt & CVDT_SIGNED) ? (double)(int64_t)x : (double)x;
}

static double bitOp(int op, double a, int64_t b, int dt) {
  int64_t x = (int64_t)a;
  switch (op) {
  case OP_AND: return wrapBits(x & b, dt);
  case OP_OR: return wrapBits(x | b, dt);
  case OP_XOR: return wrapBits(x ^ b, dt);
  case OP_NOT: return wrapBits(~x, dt);
  case OP_SHL: return wrapBits((uint64_t)x << b, dt);
  default: return wrapBits((uint64_t)(x >> b), dt); /* arithmetic for signed values */
  }
}

typedef struct { int op; const int *values; void *other; } BitCtx;

static int bitFn(Job *j, void *ctx) {
  BitCtx *c = ctx;
  if (j->dt & CVDT_FLOAT) return CvStubSetError(E_DATATYPE, "bitwise operations need integer pixels");
  int64_t k = c->values ? c->values[j->plane] : 0;
  if ((c->op == OP_SHL || c->op == OP_SHR) && (k < 0 || k > 63))
    return CvStubSetError(E_PARAMETER, "shift %lld is not in 0..63", (long long)k);
  double *o = c->other ? CvStubPlanesToDoubles(c->other, j->plane, 1) : NULL;
  if (c->other && !o) return lastError();
  for (int i = 0; i < j->w * j->h; i++) j->dst[i] = bitOp(c->op, j->src[i], o ? (int64_t)o[i] : k, j->dt);
  free(o);
  return 0;
}

static int bitwise(void *in, int op, const int *values, void *other, void **out) {
  BitCtx c = {op, values, other};
  int rc = start(in, out);
  if (rc) return rc;
  if (op != OP_NOT && !values && !other) return CvStubSetError(E_PARAMETER, "no values");
  if (other && (!isImg(other) || ImageWidth(other) != ImageWidth(in) || ImageHeight(other) != ImageHeight(in) ||
                ImageDimension(other) != ImageDimension(in)))
    return CvStubSetError(E_PARAMETER, "the images differ in size or planes");
  return perPlane(in, -1, 0, 0, 0, bitFn, &c, out);
}

int AndImages(void *in1, void *in2, void **out) { return bitwise(in1, OP_AND, NULL, in2, out); }
int OrImages(void *in1, void *in2, void **out) { return bitwise(in1, OP_OR, NULL, in2, out); }
int XorImages(void *in1, void *in2, void **out) { return bitwise(in1, OP_XOR, NULL, in2, out); }
int AndConstant(void *in, const int *values, void **out) { return bitwise(in, OP_AND, values, NULL, out); }
int OrConstant(void *in, const int *values, void **out) { return bitwise(in, OP_OR, values, NULL, out); }
int XorConstant(void *in, const int *values, void **out) { return bitwise(in, OP_XOR, values, NULL, out); }
int NegateImage(void *in, void **out) { return bitwise(in, OP_NOT, NULL, NULL, out); }
int UpShift(void *in, const int *values, void **out) { return bitwise(in, OP_SHL, values, NULL, out); }
int DownShift(void *in, const int *values, void **out) { return bitwise(in, OP_SHR, values, NULL, out); }

/* ---- ConvertColorSpace: per-pixel colour models on values scaled to 0..1 ---- */

/* in: R, G, B (or the model's three channels) from 0 to 1; out likewise; k: the model's constants */
typedef void (*ColorFn)(const double *in, double *out, const double *k);

/* nout planes of odt (0: the input's); stretch maps all results together onto 0..255 (8 bit) */
static int color(void *in, int nout, int odt, int stretch, ColorFn fn, const double *k, void **out) {
  int rc = start(in, out);
  if (rc) return rc;
  if (ImageDimension(in) != 3)
    return CvStubSetError(E_INVALIDCOLORMODEL, "a colour conversion needs 3 planes, not %d", ImageDimension(in));
  int w = ImageWidth(in), h = ImageHeight(in), idt = ImageDatatype(in, 0), n = w * h;
  odt = stretch ? DT_U8 : odt ? odt : idt;
  double *p[3] = {CvStubPlanesToDoubles(in, 0, 1), CvStubPlanesToDoubles(in, 1, 1), CvStubPlanesToDoubles(in, 2, 1)}, *o[3] = {NULL, NULL, NULL};
  double si = stretch ? 1 : fullOf(idt), so = stretch ? 1 : fullOf(odt), lo = HUGE_VAL, hi = -HUGE_VAL;
  for (int c = 0; c < nout; c++)
    if (!(o[c] = malloc(sizeof(double) * n))) rc = oom();
  if (!p[0] || !p[1] || !p[2]) rc = lastError();
  for (int i = 0; !rc && i < n; i++) {
    double a[3] = {p[0][i] / si, p[1][i] / si, p[2][i] / si}, b[3];
    fn(a, b, k);
    for (int c = 0; c < nout; c++) o[c][i] = b[c] * so, lo = fmin(lo, b[c]), hi = fmax(hi, b[c]);
  }
  for (int c = 0; !rc && stretch && c < nout; c++)
    for (int i = 0; i < n; i++) o[c][i] = hi > lo ? (o[c][i] - lo) * 255 / (hi - lo) : 0;
  for (int c = 0; c < 3; c++) free(p[c]);
  if (!rc) return emit(out, nout, w, h, odt, o);
  for (int c = 0; c < nout; c++) free(o[c]);
  return rc;
}

/* k: 3 x 4 matrix row by row (weights and constant) */
static void matrixFn(const double *in, double *out, const double *k) {
  for (int r = 0; r < 3; r++) out[r] = k[4 * r] * in[0] + k[4 * r + 1] * in[1] + k[4 * r + 2] * in[2] + k[4 * r + 3];
}

/* luma/chroma models; k: luma scale, U scale, V scale, U offset, V offset */
static void toLumaFn(const double *in, double *out, const double *k) {
  double y = 0.299 * in[0] + 0.587 * in[1] + 0.114 * in[2];
  out[0] = k[0] * y, out[1] = k[3] + k[1] * (in[2] - y), out[2] = k[4] + k[2] * (in[0] - y);
}

static void fromLumaFn(const double *in, double *out, const double *k) {
  double y = in[0] / k[0], b = y + (in[1] - k[3]) / k[1], r = y + (in[2] - k[4]) / k[2];
  out[0] = r, out[1] = (y - 0.299 * r - 0.114 * b) / 0.587, out[2] = b;
}

static const double kYUV[5] = {1, 0.492, 0.877, 0.5, 0.5}, kYCbCr[5] = {1, 0.564, 0.713, 0.5, 0.5};
static const double kYCC[5] = {1 / 1.402, 111.40 / 255, 135.64 / 255, 156.0 / 255, 137.0 / 255}; /* PhotoYCC */
/* linear RGB <-> CIE XYZ (D65) */
static const double kXYZ[12] = {0.412453, 0.357580, 0.180423, 0, 0.212671, 0.715160, 0.072169, 0,
                                0.019334, 0.119193, 0.950227, 0};
static const double kRGB[12] = {3.240479, -1.537150, -0.498535, 0, -0.969256, 1.875992, 0.041556, 0,
                                0.055648, -0.204043, 1.057311, 0};
static const double Xn = 0.950456, Zn = 1.088754, un = 0.19793943, vn = 0.46831096;

static double labF(double t) { return t > 0.008856 ? cbrt(t) : 7.787 * t + 16.0 / 116; }
static double labFi(double f) { return f > 0.206893 ? f * f * f : (f - 16.0 / 116) / 7.787; }
static double lightness(double y) { return y > 0.008856 ? 116 * cbrt(y) - 16 : 903.3 * y; }
static double lightnessInv(double l) { return l > 8 ? pow((l + 16) / 116, 3) : l / 903.3; }

/* L / 100, (a + 128) / 255, (b + 128) / 255 */
static void toLabFn(const double *in, double *out, const double *k) {
  double x[3];
  matrixFn(in, x, kXYZ);
  double fx = labF(x[0] / Xn), fy = labF(x[1]), fz = labF(x[2] / Zn);
  out[0] = lightness(x[1]) / 100, out[1] = (500 * (fx - fy) + 128) / 255, out[2] = (200 * (fy - fz) + 128) / 255;
}

static void fromLabFn(const double *in, double *out, const double *k) {
  double fy = (in[0] * 100 + 16) / 116, x[3];
  x[1] = lightnessInv(in[0] * 100);
  x[0] = Xn * labFi(fy + (in[1] * 255 - 128) / 500), x[2] = Zn * labFi(fy - (in[2] * 255 - 128) / 200);
  matrixFn(x, out, kRGB);
}

/* L / 100, (u + 134) / 354, (v + 140) / 262 */
static void toLuvFn(const double *in, double *out, const double *k) {
  double x[3];
  matrixFn(in, x, kXYZ);
  double d = x[0] + 15 * x[1] + 3 * x[2], l = lightness(x[1]);
  double u = d > 0 ? 13 * l * (4 * x[0] / d - un) : 0, v = d > 0 ? 13 * l * (9 * x[1] / d - vn) : 0;
  out[0] = l / 100, out[1] = (u + 134) / 354, out[2] = (v + 140) / 262;
}

static void fromLuvFn(const double *in, double *out, const double *k) {
  double l = in[0] * 100, x[3] = {0, 0, 0};
  if (l > 0) {
    double u = (in[1] * 354 - 134) / (13 * l) + un, v = (in[2] * 262 - 140) / (13 * l) + vn;
    x[1] = lightnessInv(l), x[0] = x[1] * 9 * u / (4 * v), x[2] = x[1] * (12 - 3 * u - 20 * v) / (4 * v);
  }
  matrixFn(x, out, kRGB);
}

/* hue / 360 and saturation with value (k[0] = 0: H, S, V) or lightness (k[0] = 1: H, L, S) */
static void toHueFn(const double *in, double *out, const double *k) {
  double mx = fmax(in[0], fmax(in[1], in[2])), mn = fmin(in[0], fmin(in[1], in[2])), c = mx - mn, hue = 0;
  if (c > 0) hue = mx == in[0] ? fmod((in[1] - in[2]) / c + 6,
      6) : mx == in[1] ? (in[2] - in[0]) / c + 2 : (in[0] - in[1]) / c + 4;
  out[0] = hue / 6;
  if (k[0] == 0) out[1] = mx > 0 ? c / mx : 0, out[2] = mx;
  else out[1] = (mx + mn) / 2, out[2] = c > 0 ? c / (1 - fabs(mx + mn - 1)) : 0;
}

static void fromHueFn(const double *in, double *out, const double *k) {
  double c, m, h = fmod(in[0] * 6, 6);
  if (k[0] == 0) c = in[2] * in[1], m = in[2] - c;
  else c = (1 - fabs(2 * in[1] - 1)) * in[2], m = in[1] - c / 2;
  double x = c * (1 - fabs(fmod(h, 2) - 1));
  double r[6] = {c, x, 0, 0, x, c}, g[6] = {x, c, c, x, 0, 0}, b[6] = {0, 0, x, c, c, x};
  int s = (int)h % 6;
  out[0] = r[s] + m, out[1] = g[s] + m, out[2] = b[s] + m;
}

static const double kHSV[1] = {0}, kHLS[1] = {1};

int ConvertRGBToYUV(void *in, void **out) { return color(in, 3, 0, 0, toLumaFn, kYUV, out); }
int ConvertYUVToRGB(void *in, void **out) { return color(in, 3, 0, 0, fromLumaFn, kYUV, out); }
int ConvertRGBToYCbCr(void *in, void **out) { return color(in, 3, 0, 0, toLumaFn, kYCbCr, out); }
int ConvertYCbCrToRGB(void *in, void **out) { return color(in, 3, 0, 0, fromLumaFn, kYCbCr, out); }
int ConvertRGBToYCC(void *in, void **out) { return color(in, 3, 0, 0, toLumaFn, kYCC, out); }
int ConvertYCCToRGB(void *in, void **out) { return color(in, 3, 0, 0, fromLumaFn, kYCC, out); }
int ConvertRGBToXYZ(void *in, void **out) { return color(in, 3, 0, 0, matrixFn, kXYZ, out); }
int ConvertXYZToRGB(void *in, void **out) { return color(in, 3, 0, 0, matrixFn, kRGB, out); }
int ConvertRGBToLUV(void *in, void **out) { return color(in, 3, 0, 0, toLuvFn, NULL, out); }
int ConvertLUVToRGB(void *in, void **out) { return color(in, 3, 0, 0, fromLuvFn, NULL, out); }
int ConvertRGBToLab(void *in, int useLab16, void **out) {
  return color(in, 3, useLab16 ? 16 : 8, 0, toLabFn, NULL, out);
}
int ConvertLabToRGB(void *in, void **out) { return color(in, 3, 0, 0, fromLabFn, NULL, out); }
int ConvertRGBToHSV(void *in, void **out) { return color(in, 3, 0, 0, toHueFn, kHSV, out); }
int ConvertHSVToRGB(void *in, void **out) { return color(in, 3, 0, 0, fromHueFn, kHSV, out); }
int ConvertRGBToHLS(void *in, void **out) { return color(in, 3, 0, 0, toHueFn, kHLS, out); }
int ConvertHLSToRGB(void *in, void **out) { return color(in, 3, 0, 0, fromHueFn, kHLS, out); }

int ConvertRGBToGrayScale(void *in, double coeffRed, double coeffGreen, double coeffBlue, void **out) {
  double k[12] = {coeffRed, coeffGreen, coeffBlue, 0};
  return color(in, 1, 0, 0, matrixFn, k, out);
}

int ConvertRGBToGrayScaleStandard(void *in, void **out) { return ConvertRGBToGrayScale(in, 0.299, 0.587, 0.114, out); }

/* D = A S + constant on the raw values, then all three channels together stretched onto 0..255 */
int ApplyColorTwistMatrix(void *in, double a11, double a12, double a13, double a14, double a21, double a22, double a23,
                          double a24, double a31, double a32, double a33, double a34, void **out) {
  double k[12] = {a11, a12, a13, a14, a21, a22, a23, a24, a31, a32, a33, a34};
  return color(in, 3, 0, 1, matrixFn, k, out);
}

/* plane i of the result is plane order[i] of the input */
int SwapRGBChannels(void *in, const int *order, void **out) {
  int rc = start(in, out), n = rc ? 0 : ImageDimension(in);
  if (rc) return rc;
  if (!order || n > 64) return CvStubSetError(E_PARAMETER, "no plane order or more than 64 planes");
  double *p[64] = {NULL};
  for (int i = 0; i < n; i++) {
    if (order[i] < 0 || order[i] >= n) rc = CvStubSetError(E_INVALIDPLANE, "plane %d is not in 0..%d", order[i], n - 1);
    if (!rc && !(p[i] = CvStubPlanesToDoubles(in, order[i], 1))) rc = lastError();
  }
  if (!rc) return emit(out, n, ImageWidth(in), ImageHeight(in), ImageDatatype(in, 0), p);
  for (int i = 0; i < 64; i++) free(p[i]);
  return rc;
}

/* ---- TestImages and CalibrationPattern: drawn from their parameters ---- */

static int testType(int bits, int isSigned, int isFloat) {
  return bits | (isSigned ? CVDT_SIGNED : 0) | (isFloat ? CVDT_FLOAT | CVDT_SIGNED : 0);
}

/* Jaehne's test pattern: sin(pi r^2 / (2 rm)), rm half the shorter side, so the ring frequency
 * rises from 0 at the centre to the Nyquist limit at rm; scaled to the type's full range */
int CreateFilterTestImage(int width, int height, int dimension, int bitsPerPixel, int isSigned, int asFloat,
                          void **out) {
  int dt = testType(bitsPerPixel, isSigned, asFloat);
  if (!out) return CvStubSetError(E_PARAMETER, "no output argument");
  if (!(*out = newImg(dimension, width, height, dt))) return lastError();
  double rm = fmin(width, height) / 2, hi = fullOf(dt), cx = (width - 1) / 2.0, cy = (height - 1) / 2.0;
  double *v = malloc(sizeof(double) * width * height);
  if (!v) { ReleaseObject(out); return oom(); }
  for (int y = 0; y < height; y++)
    for (int x = 0; x < width; x++) {
      double s = sin(M_PI * ((x - cx) * (x - cx) + (y - cy) * (y - cy)) / (2 * rm));
      v[y * width + x] = (dt & CVDT_SIGNED) ? hi * s : hi * (1 + s) / 2;
    }
  for (int p = 0; p < dimension; p++) CvStubDoublesToPlane(*out, p, v);
  free(v);
  return 0;
}

/* offset + slope * (x if horizontal) + slope * (y if vertical) */
int CreateGreyRamp(int width, int height, int dimension, int bitsPerPixel, int isSigned, int isFloat, double offset,
                   double slope, int axisHorizontal, int axisVertical, void **out) {
  if (!out) return CvStubSetError(E_PARAMETER, "no output argument");
  if (!(*out = newImg(dimension, width, height, testType(bitsPerPixel, isSigned, isFloat)))) return lastError();
  double *v = malloc(sizeof(double) * width * height);
  if (!v) { ReleaseObject(out); return oom(); }
  for (int y = 0; y < height; y++)
    for (int x = 0; x < width; x++)
      v[y * width + x] = offset + slope * ((axisHorizontal ? x : 0) + (axisVertical ? y : 0));
  for (int p = 0; p < dimension; p++) CvStubDoublesToPlane(*out, p, v);
  free(v);
  return 0;
}

/* An 8 bit w x h image with cols x rows dots in the inner rectangle (bx, by) from the border: each
 * dot in the middle of its cell, radius 0.3 of the cell; style 1 (asymmetric) makes the dots at
 * (0, 0), (1, 0) and (0, 1) half as large again. contrast 0: black on white, 1: white on black. */
static int pattern(int w, int h, int bx, int by, int cols, int rows, int style, int contrast, void **out) {
  if (!out) return CvStubSetError(E_PARAMETER, "no output argument");
  *out = NULL;
  if (cols < 1 || rows < 1 || w - 2 * bx < cols || h - 2 * by < rows)
    return CvStubSetError(E_PARAMETER, "%d x %d dots do not fit a %d x %d image with borders %d, %d",
                          cols, rows, w, h, bx, by);
  if (!(*out = newImg(1, w, h, DT_U8))) return lastError();
  double sx = (double)(w - 2 * bx) / cols, sy = (double)(h - 2 * by) / rows, r0 = 0.3 * fmin(sx, sy);
  double *v = malloc(sizeof(double) * w * h);
  if (!v) { ReleaseObject(out); return oom(); }
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      int c = (int)floor((x - bx) / sx), r = (int)floor((y - by) / sy), dot = 0;
      if (c >= 0 && r >= 0 && c < cols && r < rows) {
        double rr = style == 1 && c + r <= 1 ? 1.5 * r0 : r0;
        dot = hypot(x - bx - (c + 0.5) * sx, y - by - (r + 0.5) * sy) <= rr;
      }
      v[y * w + x] = dot == (contrast == 0) ? 0 : 255;
    }
  CvStubDoublesToPlane(*out, 0, v);
  free(v);
  return 0;
}

int CreateCalibrationPattern(int width, int height, int numColumns, int numRows, int style, int contrast,
                             void **imgOut) {
  return pattern(width, height, 0, 0, numColumns, numRows, style, contrast, imgOut);
}

/* paper in mm at dpi, borders in mm */
static int paperPattern(double mmW, double mmH, int cols, int rows, double borderH, double borderV, int dpi,
                        int landscape, int style, int contrast, void **out) {
  double k = dpi / 25.4;
  int w = (int)floor((landscape ? mmH : mmW) * k + 0.5), h = (int)floor((landscape ? mmW : mmH) * k + 0.5);
  return pattern(w, h, (int)floor(borderH * k + 0.5), (int)floor(borderV * k + 0.5), cols, rows, style, contrast, out);
}

int CreateCalibrationPatternA4(int numColumns, int numRows, double borderH, double borderV, int dpi, int landscape,
                               int style, int contrast, void **imgOut) {
  return paperPattern(210, 297, numColumns, numRows, borderH, borderV, dpi, landscape, style, contrast, imgOut);
}

int CreateCalibrationPatternLetter(int numColumns, int numRows, double borderH, double borderV, int dpi, int landscape,
                                   int style, int contrast, void **imgOut) {
  return paperPattern(215.9, 279.4, numColumns, numRows, borderH, borderV, dpi, landscape, style, contrast, imgOut);
}

/* ---- ImageMoments: spatial, central and Hu moments up to order 3 ---- */

typedef struct { FObj o; int valid; double left, top, m[4][4]; } Moments; /* m about (left, top) */

/* calcMode (favour speed or accuracy) changes nothing: the sums are plain double sums */
void *CreateImageMoments(int calcMode) { return newObj(sizeof(Moments), TAG_MOMENTS, NULL); }

int CalculateMoments(void *in, int index, int left, int top, int right, int bottom, void *moments) {
  Moments *m = asObj(moments, TAG_MOMENTS, "image moments object");
  if (!m) return lastError();
  if (!isImg(in)) return E_NOIMAGE;
  int w = ImageWidth(in);
  double *v = CvStubPlanesToDoubles(in, index, 1);
  if (!v) return lastError();
  memset(m->m, 0, sizeof m->m);
  m->left = left, m->top = top, m->valid = 1;
  if (clipRect(&left, &top, &right, &bottom, w, ImageHeight(in)))
    for (int y = top; y <= bottom; y++)
      for (int x = left; x <= right; x++)
        for (int p = 0; p < 4; p++)
          for (int q = 0; p + q < 4; q++) m->m[p][q] += pow(x - m->left, p) * pow(y - m->top, q) * v[y * w + x];
  free(v);
  return 0;
}

/* sum of (x - left + dx)^p (y - top + dy)^q I, by the binomial expansion of the stored moments */
static double shifted(const Moments *m, int p, int q, double dx, double dy) {
  static const double C[4][4] = {{1}, {1, 1}, {1, 2, 1}, {1, 3, 3, 1}};
  double s = 0;
  for (int i = 0; i <= p; i++)
    for (int j = 0; j <= q; j++) s += C[p][i] * C[q][j] * pow(dx, p - i) * pow(dy, q - j) * m->m[i][j];
  return s;
}

/* normalised moments are divided by m00^(1 + (p + q) / 2) */
static int moment(void *moments, int p, int q, int central, double ox, double oy, int normalized, double *out) {
  Moments *m = asObj(moments, TAG_MOMENTS, "image moments object");
  if (!m) return lastError();
  if (!out || p < 0 || q < 0 || p + q > 3)
    return CvStubSetError(E_PARAMETER, "moment order %d, %d is not up to 3", p, q);
  if (!m->valid) return CvStubSetError(E_NOTENOUGHDATA, "no moments calculated");
  double m00 = m->m[0][0];
  if ((central || normalized) && m00 == 0) return CvStubSetError(E_NOTENOUGHDATA, "the area has no mass");
  double dx = central ? -m->m[1][0] / m00 : m->left - ox, dy = central ? -m->m[0][1] / m00 : m->top - oy;
  *out = shifted(m, p, q, dx, dy) / (normalized ? pow(m00, 1 + (p + q) / 2.0) : 1);
  return 0;
}

int GetSpatialImageMoment(void *moments, int xOrder, int yOrder, int offsetX, int offsetY, int normalized,
                          double *value) {
  return moment(moments, xOrder, yOrder, 0, offsetX, offsetY, normalized, value);
}

int GetCentralImageMoment(void *moments, int xOrder, int yOrder, int normalized, double *value) {
  return moment(moments, xOrder, yOrder, 1, 0, 0, normalized, value);
}

/* the seven invariants of Hu from the normalised central moments */
int GetHuImageMoments(void *moments, double *m1, double *m2, double *m3, double *m4, double *m5, double *m6,
                      double *m7) {
  double n[4][4] = {{0}};
  for (int p = 0; p < 4; p++)
    for (int q = 0; p + q < 4; q++) {
      int rc = moment(moments, p, q, 1, 0, 0, 1, &n[p][q]);
      if (rc) return rc;
    }
  if (!m1 || !m2 || !m3 || !m4 || !m5 || !m6 || !m7) return CvStubSetError(E_PARAMETER, "no output");
  double a = n[3][0] + n[1][2], b = n[2][1] + n[0][3], c = n[3][0] - 3 * n[1][2], d = 3 * n[2][1] - n[0][3];
  *m1 = n[2][0] + n[0][2];
  *m2 = pow(n[2][0] - n[0][2], 2) + 4 * n[1][1] * n[1][1];
  *m3 = c * c + d * d;
  *m4 = a * a + b * b;
  *m5 = c * a * (a * a - 3 * b * b) + d * b * (3 * a * a - b * b);
  *m6 = (n[2][0] - n[0][2]) * (a * a - b * b) + 4 * n[1][1] * a * b;
  *m7 = d * a * (a * a - 3 * b * b) - c * b * (3 * a * a - b * b);
  return 0;
}

/* ---- Norm: L1, L2 and LInfinity of a plane's rectangle; normalised per pixel ---- */

static int imageNorm(void *in, int index, int l, int t, int r, int b, int normalize, int kind, double *value) {
  if (!isImg(in)) return E_NOIMAGE;
  if (!value) return CvStubSetError(E_PARAMETER, "no output");
  int w = ImageWidth(in);
  if (!clipRect(&l, &t, &r, &b, w, ImageHeight(in)))
    return CvStubSetError(E_PARAMETER, "the rectangle is outside the image");
  double *v = CvStubPlanesToDoubles(in, index, 1), s = 0, n = (double)(r - l + 1) * (b - t + 1);
  if (!v) return lastError();
  for (int y = t; y <= b; y++)
    for (int x = l; x <= r; x++) {
      double a = fabs(v[y * w + x]);
      s = kind == 1 ? s + a : kind == 2 ? s + a * a : fmax(s, a);
    }
  free(v);
  *value = kind == 1 ? (normalize ? s / n : s) : kind == 2 ? sqrt(normalize ? s / n : s) : s;
  return 0;
}

int ImageNormL1(void *in, int index, int left, int top, int right, int bottom, int normalize, double *value) {
  return imageNorm(in, index, left, top, right, bottom, normalize, 1, value);
}

int ImageNormL2(void *in, int index, int left, int top, int right, int bottom, int normalize, double *value) {
  return imageNorm(in, index, left, top, right, bottom, normalize, 2, value);
}

int ImageNormLInf(void *in, int index, int left, int top, int right, int bottom, int normalize, double *value) {
  return imageNorm(in, index, left, top, right, bottom, normalize, 0, value);
}

/* ---- Fft: a plain separable DFT; an FFT image has two 64 bit float planes, real and imaginary,
 * the zero frequency at (0, 0) ---- */

/* n complex values at stride s transformed in place (sign -1 forward, +1 inverse); buf: 4 n */
static void dft1(double *re, double *im, int n, int s, int sign, double *buf) {
  double *c = buf, *sn = buf + n, *tr = buf + 2 * n, *ti = buf + 3 * n;
  for (int k = 0; k < n; k++) c[k] = cos(2 * M_PI * k / n), sn[k] = sign * sin(2 * M_PI * k / n);
  for (int k = 0; k < n; k++) {
    double a = 0, b = 0;
    for (int t = 0; t < n; t++) {
      int e = (int)((long long)k * t % n);
      a += re[t * s] * c[e] - im[t * s] * sn[e], b += re[t * s] * sn[e] + im[t * s] * c[e];
    }
    tr[k] = a, ti[k] = b;
  }
  for (int k = 0; k < n; k++) re[k * s] = tr[k], im[k * s] = ti[k];
}

static int dft2(double *re, double *im, int w, int h, int sign) {
  double *buf = malloc(sizeof(double) * 4 * (w > h ? w : h));
  if (!buf) return oom();
  for (int y = 0; y < h; y++) dft1(re + y * w, im + y * w, w, 1, sign, buf);
  for (int x = 0; x < w; x++) dft1(re + x, im + x, h, w, sign, buf);
  free(buf);
  return 0;
}

/* the planes of an FFT image; 0 or the error code */
static int fftPlanes(void *img, double **re, double **im) {
  *re = *im = NULL;
  if (!isImg(img)) return E_NOIMAGE;
  if (ImageDimension(img) != 2 || !(ImageDatatype(img, 0) & CVDT_FLOAT) || !(ImageDatatype(img, 1) & CVDT_FLOAT))
    return CvStubSetError(E_DATATYPE, "%p is no FFT image (two float planes)", img);
  *re = CvStubPlanesToDoubles(img, 0, 1), *im = CvStubPlanesToDoubles(img, 1, 1);
  if (*re && *im) return 0;
  free(*re), free(*im);
  *re = *im = NULL;
  return lastError();
}

/* windowing 1 Hamming, 2 Bartlett (radial), 3 separate Bartlett, else none */
static double fftWindow(int kind, int x, int y, int w, int h) {
  double u = w > 1 ? (double)x / (w - 1) : 0.5, v = h > 1 ? (double)y / (h - 1) : 0.5;
  if (kind == 1) return (0.54 - 0.46 * cos(2 * M_PI * u)) * (0.54 - 0.46 * cos(2 * M_PI * v));
  if (kind == 2) return fmax(0, 1 - hypot(2 * u - 1, 2 * v - 1));
  if (kind == 3) return (1 - fabs(2 * u - 1)) * (1 - fabs(2 * v - 1));
  return 1;
}

/* normalization: 1 forward (1 / n), 4 square root (1 / sqrt n) on both ways, 2 inverse (1 / n) */
int FFTFwd(void *in, int left, int top, int right, int bottom, int index, int normalization, int windowing,
           void **out) {
  int rc = start(in, out), W = rc ? 0 : ImageWidth(in);
  if (rc) return rc;
  if (!clipRect(&left, &top, &right, &bottom, W, ImageHeight(in)))
    return CvStubSetError(E_PARAMETER, "the area is outside the image");
  int w = right - left + 1, h = bottom - top + 1, n = w * h;
  double *v = CvStubPlanesToDoubles(in, index, 1), *p[2] = {malloc(sizeof(double) * n), calloc(n, sizeof(double))};
  rc = !v ? lastError() : !p[0] || !p[1] ? oom() : 0;
  for (int y = 0; !rc && y < h; y++)
    for (int x = 0; x < w; x++) p[0][y * w + x] = v[(top + y) * W + left + x] * fftWindow(windowing, x, y, w, h);
  free(v);
  if (!rc) rc = dft2(p[0], p[1], w, h, -1);
  double k = normalization == 1 ? 1.0 / n : normalization == 4 ? 1 / sqrt(n) : 1;
  for (int i = 0; !rc && i < n; i++) p[0][i] *= k, p[1][i] *= k;
  if (!rc) return emit(out, 2, w, h, DT_F64, p);
  free(p[0]), free(p[1]);
  return rc;
}

/* the real part of the inverse transform, 32 bit float */
int FFTInv(void *fft, int normalization, void **out) {
  double *re, *im;
  int rc = out ? fftPlanes(fft, &re, &im) : CvStubSetError(E_PARAMETER, "no output argument");
  if (rc) return rc;
  int w = ImageWidth(fft), h = ImageHeight(fft), n = w * h;
  rc = dft2(re, im, w, h, 1);
  double k = normalization == 2 ? 1.0 / n : normalization == 4 ? 1 / sqrt(n) : 1;
  for (int i = 0; i < n; i++) re[i] *= k;
  free(im);
  if (!rc) return emit(out, 1, w, h, DT_F32, &re);
  free(re);
  return rc;
}

/* one float plane from the complex values: 0 phase (atan2), 1 magnitude, 2 real part */
static int fftPart(void *fft, int part, void **out) {
  double *re, *im;
  int rc = out ? fftPlanes(fft, &re, &im) : CvStubSetError(E_PARAMETER, "no output argument");
  if (rc) return rc;
  for (int i = 0; i < ImageWidth(fft) * ImageHeight(fft); i++)
    re[i] = part == 0 ? atan2(im[i], re[i]) : part == 1 ? hypot(re[i], im[i]) : re[i];
  free(im);
  return emit(out, 1, ImageWidth(fft), ImageHeight(fft), DT_F32, &re);
}

int FFTImageToPhase(void *fft, void **out) { return fftPart(fft, 0, out); }
int FFTImageToMagnitude(void *fft, void **out) { return fftPart(fft, 1, out); }
int FFTImageToCVBImage(void *fft, void **out) { return fftPart(fft, 2, out); }

/* plane 0 is the real part, plane 1 (if any) the imaginary part */
int CVBImageToFFTImage(void *in, void **out) {
  int rc = start(in, out);
  if (rc) return rc;
  int w = ImageWidth(in), h = ImageHeight(in);
  double *p[2] = {CvStubPlanesToDoubles(in, 0, 1), ImageDimension(in) > 1 ? CvStubPlanesToDoubles(in, 1, 1) : calloc((size_t)w * h, sizeof(double))};
  if (p[0] && p[1]) return emit(out, 2, w, h, DT_F64, p);
  free(p[0]), free(p[1]);
  return oom();
}

/* the complex products a b (conj: conj(a) b) */
static int fftMultiply(void *a, void *b, int conj, void **out) {
  double *ar, *ai, *br, *bi;
  if (!out) return CvStubSetError(E_PARAMETER, "no output argument");
  *out = NULL;
  int rc = fftPlanes(a, &ar, &ai);
  if (rc) return rc;
  if ((rc = fftPlanes(b, &br, &bi)) == 0 && (ImageWidth(a) != ImageWidth(b) || ImageHeight(a) != ImageHeight(b)))
    rc = CvStubSetError(E_PARAMETER, "the FFT images differ in size"), free(br), free(bi);
  if (rc) { free(ar), free(ai); return rc; }
  for (int i = 0; i < ImageWidth(a) * ImageHeight(a); i++) {
    double im = conj ? -ai[i] : ai[i], r = ar[i] * br[i] - im * bi[i];
    ai[i] = ar[i] * bi[i] + im * br[i], ar[i] = r;
  }
  free(br), free(bi);
  double *p[2] = {ar, ai};
  return emit(out, 2, ImageWidth(a), ImageHeight(a), DT_F64, p);
}

int MultiplyFFTImages(void *fft1, void *fft2, void **out) { return fftMultiply(fft1, fft2, 0, out); }
int MultiplyConjFFTImages(void *fft1, void *fft2, void **out) { return fftMultiply(fft1, fft2, 1, out); }

/* 1 below radius c, 0 above, linear over width around c; radius 1 is the Nyquist frequency */
static double lowPass(double r, double c, double width) {
  return width > 0 ? fmin(1, fmax(0, 0.5 - (r - c) / width)) : r <= c;
}

/* a real filter the size of the FFT image: 0 low pass (c1), 1 high pass (c1), 2 band pass (ring
 * c1..c2), 3 band stop */
static int fftFilter(void *fft, int kind, double c1, double c2, double width, void **out) {
  double *re, *im;
  int rc = out ? fftPlanes(fft, &re, &im) : CvStubSetError(E_PARAMETER, "no output argument");
  if (rc) return rc;
  int w = ImageWidth(fft), h = ImageHeight(fft);
  double lo = fmin(c1, c2), hi = fmax(c1, c2);
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double fx = w > 1 ? (x <= w / 2 ? x : x - w) / (w / 2.0) : 0,
          fy = h > 1 ? (y <= h / 2 ? y : y - h) / (h / 2.0) : 0;
      double r = hypot(fx, fy), band = lowPass(r, hi, width) * (1 - lowPass(r, lo, width));
      re[y * w + x] = kind == 0 ? lowPass(r, c1, width) : kind == 1 ? 1 - lowPass(r, c1,
          width) : kind == 2 ? band : 1 - band;
      im[y * w + x] = 0;
    }
  double *p[2] = {re, im};
  return emit(out, 2, w, h, DT_F64, p);
}

int CreateFFTLowPassFilter(void *fft, float center, float width, void **out) {
  return fftFilter(fft, 0, center, 0, width, out);
}

int CreateFFTHighPassFilter(void *fft, float center, float width, void **out) {
  return fftFilter(fft, 1, center, 0, width, out);
}

int CreateFFTBandPassFilter(void *fft, float center1, float center2, float width, void **out) {
  return fftFilter(fft, 2, center1, center2, width, out);
}

int CreateFFTBandStopFilter(void *fft, float center1, float center2, float width, void **out) {
  return fftFilter(fft, 3, center1, center2, width, out);
}

/* ---- Correlation: the template centred on each pixel of the area ---- */

enum { CORR_SSD, CORR_COEFF, CORR_CROSS };

/* the measure with the template's top left at (x0, y0); -1 where the template does not fit */
static double corrAt(const double *I, int w, int h, const double *T, int tw, int th, int x0, int y0, int method) {
  if (x0 < 0 || y0 < 0 || x0 + tw > w || y0 + th > h) return -1;
  double s = 0, si = 0, st = 0, sii = 0, stt = 0, n = (double)tw * th;
  for (int j = 0; j < th; j++)
    for (int i = 0; i < tw; i++) {
      double a = I[(y0 + j) * w + x0 + i], b = T[j * tw + i];
      s += method == CORR_SSD ? (a - b) * (a - b) : a * b, si += a, st += b, sii += a * a, stt += b * b;
    }
  if (method != CORR_COEFF) return s;
  double vi = sii - si * si / n, vt = stt - st * st / n;
  return vi > 0 && vt > 0 ? (s - si * st / n) / sqrt(vi * vt) : 0;
}

/* the measure for each pixel (l..r, t..b) into a new (r - l + 1) x (b - t + 1) map; *fits marks
 * where the template fits; 0 or the error code */
static int corrMap(void *in, int ii, void *tpl, int it, int l, int t, int r, int b, int method, double **map,
                   unsigned char **fits) {
  *map = NULL;
  if (fits) *fits = NULL;
  if (!isImg(in) || !isImg(tpl)) return E_NOIMAGE;
  int w = ImageWidth(in), h = ImageHeight(in), tw = ImageWidth(tpl), th = ImageHeight(tpl);
  int mw = r - l + 1, mh = b - t + 1;
  if (mw < 1 || mh < 1) return CvStubSetError(E_PARAMETER, "the area is empty");
  if (tw > w || th > h) return CvStubSetError(E_PARAMETER, "the template is larger than the image");
  double *I = CvStubPlanesToDoubles(in, ii, 1), *T = CvStubPlanesToDoubles(tpl, it, 1), *m = malloc(sizeof(double) * mw * mh);
  unsigned char *f = fits ? malloc((size_t)mw * mh) : NULL;
  int rc = !I || !T ? lastError() : !m || (fits && !f) ? oom() : 0;
  for (int v = 0; !rc && v < mh; v++)
    for (int u = 0; u < mw; u++) {
      int x0 = l + u - tw / 2, y0 = t + v - th / 2;
      m[v * mw + u] = corrAt(I, w, h, T, tw, th, x0, y0, method);
      if (f) f[v * mw + u] = x0 >= 0 && y0 >= 0 && x0 + tw <= w && y0 + th <= h;
    }
  free(I), free(T);
  if (rc) { free(m), free(f); return rc; }
  *map = m;
  if (fits) *fits = f;
  return 0;
}

static int corrImage(void *in, int ii, void *tpl, int it, int l, int t, int r, int b, int method, void **out) {
  double *m;
  if (!out) return CvStubSetError(E_PARAMETER, "no output argument");
  *out = NULL;
  int rc = corrMap(in, ii, tpl, it, l, t, r, b, method, &m, NULL);
  return rc ? rc : emit(out, 1, r - l + 1, b - t + 1, DT_F32, &m);
}

int CalculateSumOfSquareDistances(void *in, int indexIn, void *tpl, int indexTemplate, int left, int top, int right,
                                  int bottom, void **acc) {
  return corrImage(in, indexIn, tpl, indexTemplate, left, top, right, bottom, CORR_SSD, acc);
}

int CalculateCrossCorrelations(void *in, int indexIn, void *tpl, int indexTemplate, int left, int top, int right,
                               int bottom, void **acc) {
  return corrImage(in, indexIn, tpl, indexTemplate, left, top, right, bottom, CORR_CROSS, acc);
}

int CalculateCorrelationCoefficients(void *in, int indexIn, void *tpl, int indexTemplate, int left, int top, int right,
                                     int bottom, void **acc) {
  return corrImage(in, indexIn, tpl, indexTemplate, left, top, right, bottom, CORR_COEFF, acc);
}

/* vertex offset of the parabola fitted (least squares) to f[-r..r], 0 if it opens upwards */
static double parabola(const double *f, int r) {
  double m = 0, a = 0, aa = 0, b = 0, bb = 0;
  for (int t = -r; t <= r; t++) m += (double)t * t / (2 * r + 1);
  for (int t = -r; t <= r; t++) {
    a += (t * t - m) * f[t], aa += (t * t - m) * (t * t - m);
    b += t * f[t], bb += (double)t * t;
  }
  a /= aa, b /= bb;
  return a < 0 ? fmax(-r, fmin(r, -b / (2 * a))) : 0;
}

static int byValueDesc(const void *a, const void *b) {
  double d = ((const double *)b)[2] - ((const double *)a)[2];
  return d > 0 ? 1 : d < 0 ? -1 : 0;
}

/* maxima of the correlation coefficient (>= threshold) that no higher value within locality
 * pixels beats; subPixMode > 0 moves them to the vertex of parabolas fitted over the
 * 2 subPixRadius + 1 neighbours across and down. A pixel list of x, y, value, best first. */
int FindCorrelationMatches(void *img, int planeImg, void *tpl, int planeTpl, int left, int top, int right, int bottom,
                           double threshold, int locality, int subPixMode, int subPixRadius, void **results) {
  double *m;
  unsigned char *fits;
  if (!results) return CvStubSetError(E_PARAMETER, "no output argument");
  *results = NULL;
  int rc = corrMap(img, planeImg, tpl, planeTpl, left, top, right, bottom, CORR_COEFF, &m, &fits);
  if (rc) return rc;
  int mw = right - left + 1, mh = bottom - top + 1, n = 0, R = subPixRadius < 1 ? 1 : subPixRadius,
      L = locality < 1 ? 1 : locality;
  double *found = malloc(sizeof(double) * 3 * mw * mh), f[2][11];
  if (!found) { free(m), free(fits); return oom(); }
  for (int v = 0; v < mh; v++)
    for (int u = 0; u < mw; u++) {
      int i = v * mw + u, best = fits[i] && m[i] >= threshold;
      for (int y = v - L + 1; best && y < v + L; y++)
        for (int x = u - L + 1; best && x < u + L; x++) {
          int k = y * mw + x;
          if (x < 0 || y < 0 || x >= mw || y >= mh || k == i || !fits[k]) continue;
          best = m[k] < m[i] || (m[k] == m[i] && k > i);
        }
      if (!best) continue;
      double dx = 0, dy = 0;
      int sub = subPixMode > 0 && R <= 5 && u >= R && v >= R && u + R < mw && v + R < mh;
      for (int t = -R; sub && t <= R; t++) {
        sub = fits[i + t] && fits[i + t * mw];
        f[0][t + 5] = m[i + t], f[1][t + 5] = m[i + t * mw];
      }
      if (sub) dx = parabola(f[0] + 5, R), dy = parabola(f[1] + 5, R);
      found[3 * n] = left + u + dx, found[3 * n + 1] = top + v + dy, found[3 * n + 2] = m[i], n++;
    }
  qsort(found, n, 3 * sizeof(double), byValueDesc);
  *results = newList(3, found, n);
  free(m), free(fits), free(found);
  return *results ? 0 : lastError();
}

/* ---- Blob: 8-connected pixels labelled and measured ---- */

typedef struct { int size, x0, y0, x1, y1; double sx, sy, sxx, syy, sxy; } Stat; /* area, box, sums */

/* Labels the 8-connected set pixels of fg (w x h): labels[i] is the blob number + 1, or 0. Returns
 * the number of blobs with their stats in *stats (freed by the caller), or -1 (error set). */
static int labelBlobs(const unsigned char *fg, int w, int h, int *labels, Stat **stats) {
  int n = 0, cap = 16, *stack = malloc(sizeof(int) * w * h);
  Stat *st = malloc(cap * sizeof(Stat));
  *stats = NULL;
  if (!stack || !st) { free(stack), free(st); return oom(), -1; }
  memset(labels, 0, sizeof(int) * w * h);
  for (int i = 0; i < w * h; i++) {
    if (!fg[i] || labels[i]) continue;
    if (n == cap) {
      Stat *ns = realloc(st, (cap *= 2) * sizeof(Stat));
      if (!ns) { free(stack), free(st); return oom(), -1; }
      st = ns;
    }
    Stat *s = &st[n];
    *s = (Stat){0, w, h, -1, -1};
    int top = 0;
    stack[top++] = i, labels[i] = ++n;
    while (top) {
      int k = stack[--top], x = k % w, y = k / w;
      s->size++, s->sx += x, s->sy += y, s->sxx += (double)x * x, s->syy += (double)y * y, s->sxy += (double)x * y;
      if (x < s->x0) s->x0 = x;
      if (x > s->x1) s->x1 = x;
      if (y < s->y0) s->y0 = y;
      if (y > s->y1) s->y1 = y;
      for (int dy = -1; dy <= 1; dy++)
        for (int dx = -1; dx <= 1; dx++) {
          int xx = x + dx, yy = y + dy, kk = yy * w + xx;
          if (xx < 0 || yy < 0 || xx >= w || yy >= h || !fg[kk] || labels[kk]) continue;
          labels[kk] = n, stack[top++] = kk;
        }
    }
  }
  free(stack);
  *stats = st;
  return n;
}

typedef struct { int size, x, y, w, h, px[4]; double cx, cy, mmin, mmax, ratio, angle; } BlobRes;

typedef struct {
  FObj o;
  void *image;
  int plane, area[4], fmin, fmax, skip, border, lim[3][2], count; /* lim: area, width, height */
  BlobRes *res;
} FBlob;

static void destroyBlob(CvObject *o) {
  FBlob *b = (FBlob *)o;
  ReleaseObject(&b->image);
  free(b->res);
  free(b);
}

/* the analyzer keeps a reference to the image; the area is the whole image, objects 128..255 */
void *FBlobCreate(void *image, int index) {
  if (!isImg(image)) return NULL;
  if (index < 0 || index >= ImageDimension(image))
    return CvStubSetError(E_INVALIDPLANE, "plane %d is not in the image", index), NULL;
  FBlob *b = newObj(sizeof(FBlob), TAG_BLOB, destroyBlob);
  if (!b) return NULL;
  ShareObject(image);
  b->image = image, b->plane = index, b->fmin = 128, b->fmax = 255;
  b->area[2] = ImageWidth(image) - 1, b->area[3] = ImageHeight(image) - 1;
  for (int k = 0; k < 3; k++) b->lim[k][0] = 0, b->lim[k][1] = 0x7fffffff;
  return b;
}

static FBlob *blob(void *h) { return asObj(h, TAG_BLOB, "blob analyzer"); }

int FBlobSetArea(void *h, int index, int left, int top, int right, int bottom) {
  FBlob *b = blob(h);
  if (!b) return lastError();
  if (index < 0 || index >= ImageDimension(b->image))
    return CvStubSetError(E_INVALIDPLANE, "plane %d is not in the image", index);
  b->plane = index, b->area[0] = left, b->area[1] = top, b->area[2] = right, b->area[3] = bottom;
  return 0;
}

int FBlobSetSkipBinarization(void *h, int skip) {
  FBlob *b = blob(h);
  return b ? (b->skip = skip != 0, 0) : lastError();
}

int FBlobSetObjectFeatureRange(void *h, int featureMin, int featureMax) {
  FBlob *b = blob(h);
  return b ? (b->fmin = featureMin, b->fmax = featureMax, 0) : lastError();
}

int FBlobSetObjectTouchBorder(void *h, int mask) {
  FBlob *b = blob(h);
  return b ? (b->border = mask, 0) : lastError();
}

static int blobLimit(void *h, int k, int lo, int hi) {
  FBlob *b = blob(h);
  return b ? (b->lim[k][0] = lo, b->lim[k][1] = hi, 0) : lastError();
}

int FBlobSetLimitArea(void *h, int areaMin, int areaMax) { return blobLimit(h, 0, areaMin, areaMax); }
int FBlobSetLimitWidth(void *h, int min, int max) { return blobLimit(h, 1, min, max); }
int FBlobSetLimitHeight(void *h, int min, int max) { return blobLimit(h, 2, min, max); }

static int bySizeDesc(const void *a, const void *b) {
  const BlobRes *p = a, *q = b;
  return p->size != q->size ? q->size - p->size : p->y != q->y ? p->y - q->y : p->x - q->x;
}

/* Objects are the pixels of the area in the feature range (skipping binarisation: not 0). Each
 * blob: area, centre, bounding box, the eigenvalues of its second central moments (min, max, their
 * ratio), the major axis' angle (radians) and the two pixels farthest out along it. Blobs outside
 * the limits or touching a masked side of the area (1 right, 2 top, 4 left, 8 bottom) are dropped;
 * the rest come largest first. */
int FBlobExec(void *h) {
  FBlob *b = blob(h);
  if (!b) return lastError();
  int W = ImageWidth(b->image), l = b->area[0], t = b->area[1], r = b->area[2], bt = b->area[3];
  free(b->res);
  b->res = NULL, b->count = 0;
  if (!clipRect(&l, &t, &r, &bt, W, ImageHeight(b->image))) return 0;
  int w = r - l + 1, hh = bt - t + 1, n;
  double *v = CvStubPlanesToDoubles(b->image, b->plane, 1);
  unsigned char *fg = malloc((size_t)w * hh);
  int *lab = malloc(sizeof(int) * w * hh);
  Stat *st = NULL;
  if (!v || !fg || !lab) { free(v), free(fg), free(lab); return !v ? lastError() : oom(); }
  for (int y = 0; y < hh; y++)
    for (int x = 0; x < w; x++) {
      double p = v[(t + y) * W + l + x];
      fg[y * w + x] = b->skip ? p != 0 : p >= b->fmin && p <= b->fmax;
    }
  free(v);
  n = labelBlobs(fg, w, hh, lab, &st);
  BlobRes *res = n > 0 ? calloc(n, sizeof(BlobRes)) : NULL;
  double *lo = n > 0 ? malloc(sizeof(double) * 2 * n) : NULL, *hi = lo ? lo + n : NULL;
  if (n > 0 && (!res || !lo)) { free(fg), free(lab), free(st), free(res), free(lo); return oom(); }
  for (int k = 0; k < n; k++) {
    Stat *s = &st[k];
    BlobRes *o = &res[k];
    double a = s->size, mxx = s->sxx - s->sx * s->sx / a, myy = s->syy - s->sy * s->sy / a,
        mxy = s->sxy - s->sx * s->sy / a;
    double dd = hypot((mxx - myy) / 2, mxy);
    o->size = s->size, o->cx = l + s->sx / a, o->cy = t + s->sy / a;
    o->x = l + s->x0, o->y = t + s->y0, o->w = s->x1 - s->x0 + 1, o->h = s->y1 - s->y0 + 1;
    o->mmax = (mxx + myy) / 2 + dd, o->mmin = (mxx + myy) / 2 - dd, o->ratio = o->mmax > 0 ? o->mmin / o->mmax : 1;
    o->angle = 0.5 * atan2(2 * mxy, mxx - myy), lo[k] = HUGE_VAL, hi[k] = -HUGE_VAL;
  }
  for (int i = 0; i < w * hh; i++) {
    if (!lab[i]) continue;
    BlobRes *o = &res[lab[i] - 1];
    int x = l + i % w, y = t + i / w;
    double p = (x - o->cx) * cos(o->angle) + (y - o->cy) * sin(o->angle);
    if (p < lo[lab[i] - 1]) lo[lab[i] - 1] = p, o->px[0] = x, o->px[1] = y;
    if (p > hi[lab[i] - 1]) hi[lab[i] - 1] = p, o->px[2] = x, o->px[3] = y;
  }
  for (int k = 0; k < n; k++) {
    BlobRes *o = &res[k];
    Stat *s = &st[k];
    int touch = (s->x1 == w - 1) | (s->y0 == 0) << 1 | (s->x0 == 0) << 2 | (s->y1 == hh - 1) << 3;
    if (o->size < b->lim[0][0] || o->size > b->lim[0][1] || o->w < b->lim[1][0] || o->w > b->lim[1][1] ||
        o->h < b->lim[2][0] || o->h > b->lim[2][1] || (touch & b->border))
      continue;
    res[b->count++] = *o;
  }
  qsort(res, b->count, sizeof(BlobRes), bySizeDesc);
  b->res = res;
  free(fg), free(lab), free(st), free(lo);
  return 0;
}

static BlobRes *blobAt(void *h, int i) {
  FBlob *b = blob(h);
  if (b && (i < 0 || i >= b->count)) CvStubSetError(E_INDEX, "blob %d is not in 0..%d", i, b->count - 1);
  return b && i >= 0 && i < b->count ? &b->res[i] : NULL;
}

int FBlobGetNumBlobs(void *h, int *count) {
  FBlob *b = blob(h);
  return b ? (*count = b->count, 0) : lastError();
}

int FBlobGetSize(void *h, int i, int *size) {
  BlobRes *o = blobAt(h, i);
  if (!o) return lastError();
  *size = o->size;
  return 0;
}

int FBlobGetCenterEx(void *h, int i, double *cx, double *cy) {
  BlobRes *o = blobAt(h, i);
  if (!o) return lastError();
  *cx = o->cx, *cy = o->cy;
  return 0;
}

int FBlobGetBoundingBoxEx(void *h, int i, int *x, int *y, int *width, int *height) {
  BlobRes *o = blobAt(h, i);
  if (!o) return lastError();
  *x = o->x, *y = o->y, *width = o->w, *height = o->h;
  return 0;
}

int FBlobGetMoments(void *h, int i, double *min, double *max, double *ratio, double *angle) {
  BlobRes *o = blobAt(h, i);
  if (!o) return lastError();
  *min = o->mmin, *max = o->mmax, *ratio = o->ratio, *angle = o->angle;
  return 0;
}

int FBlobGetMinMomentPointsEx(void *h, int i, int *x0, int *y0, int *x1, int *y1) {
  BlobRes *o = blobAt(h, i);
  if (!o) return lastError();
  *x0 = o->px[0], *y0 = o->px[1], *x1 = o->px[2], *y1 = o->px[3];
  return 0;
}

/* ---- NonLinearTransformation: polynomials of x and y up to an order, fitted both ways ---- */

typedef struct { FObj o; int order, n; double *c[4]; } Nlt; /* forward x, y, inverse x, y; terms as terms() */

static int nterms(int order) { return (order + 1) * (order + 2) / 2; }

/* 1, x, y, x^2, x y, y^2, x^3, ... */
static void terms(int order, double x, double y, double *t) {
  int k = 0;
  for (int d = 0; d <= order; d++)
    for (int i = d; i >= 0; i--) t[k++] = pow(x, i) * pow(y, d - i);
}

static double polyAt(const double *c, int order, double x, double y) {
  double t[64], s = 0;
  terms(order, x, y, t);
  for (int k = 0; k < nterms(order); k++) s += c[k] * t[k];
  return s;
}

static void destroyNlt(CvObject *o) {
  free(((Nlt *)o)->c[0]);
  free(o);
}

static Nlt *nltNew(int order) {
  if (order < 1 || order > 9) return CvStubSetError(E_PARAMETER, "order %d is not in 1..9", order), NULL;
  Nlt *t = newObj(sizeof(Nlt), TAG_NLT, destroyNlt);
  double *c = t ? calloc(4 * nterms(order), sizeof(double)) : NULL;
  if (t && !c) { oom(), free(t); return NULL; }
  if (t) t->order = order, t->n = nterms(order);
  for (int k = 0; t && k < 4; k++) t->c[k] = c + k * t->n;
  return t;
}

/* least-squares polynomials (cx, cy) mapping the n points a onto b; *err: their mean distance */
static int nltFit(const Pt *a, const Pt *b, int n, int order, double *cx, double *cy, double *err) {
  int m = nterms(order);
  if (n < m) return CvStubSetError(E_NOTENOUGHDATA, "%d point pairs are too few for order %d (%d needed)", n, order, m);
  double *A = malloc(sizeof(double) * ((size_t)n * m + 2 * n)), *bx = A ? A + (size_t)n * m : NULL,
      *by = bx ? bx + n : NULL;
  if (!A) return oom();
  for (int i = 0; i < n; i++) terms(order, a[i].x, a[i].y, A + (size_t)i * m), bx[i] = b[i].x, by[i] = b[i].y;
  int ok = lsq(n, m, A, bx, cx) && lsq(n, m, A, by, cy);
  free(A);
  if (!ok) return CvStubSetError(E_NOTENOUGHDATA, "the point pairs do not determine a transformation");
  *err = 0;
  for (int i = 0; i < n; i++)
    *err += hypot(polyAt(cx, order, a[i].x, a[i].y) - b[i].x, polyAt(cy, order, a[i].x, a[i].y) - b[i].y) / n;
  return 0;
}

/* a transformation fitted from the pairs a -> b (forward) and b -> a (inverse) */
static int nltFromPairs(const Pt *a, const Pt *b, int n, int order, int (*cb)(void *, int, int), void *priv, Nlt **out,
                        double *quality) {
  double e;
  Nlt *t = nltNew(order);
  int rc = t ? nltFit(a, b, n, order, t->c[0], t->c[1], quality) : lastError();
  if (!rc && cb && !cb(priv, 2, 1)) rc = CvStubSetError(E_ABORTED, "aborted by the progress callback");
  if (!rc) rc = nltFit(b, a, n, order, t->c[2], t->c[3], &e);
  if (!rc && cb && !cb(priv, 2, 2)) rc = CvStubSetError(E_ABORTED, "aborted by the progress callback");
  if (rc) ReleaseObject((void **)&t);
  *out = t;
  return rc;
}

/* quality: the mean distance of the forward fit */
int CreateNLTransform(void *originalPixels, void *transformedPixels, int order, int (*callback)(void *, int, int),
                      void *priv, void **transformation, double *quality) {
  Pt *a = NULL, *b = NULL;
  if (!transformation || !quality) return CvStubSetError(E_PARAMETER, "no output argument");
  *transformation = NULL;
  int n = readList(originalPixels, &a), nb = n < 0 ? n : readList(transformedPixels, &b);
  int rc = n < 0 ? n : nb < 0 ? nb : n != nb ? CvStubSetError(E_PARAMETER, "the lists have %d and %d points", n, nb)
         : nltFromPairs(a, b, n, order, callback, priv, (Nlt **)transformation, quality);
  free(a), free(b);
  return rc;
}

static int nltApply(void *h, int inverse, double *x, double *y) {
  Nlt *t = asObj(h, TAG_NLT, "non-linear transformation");
  if (!t) return lastError();
  if (!x || !y) return CvStubSetError(E_PARAMETER, "no coordinates");
  double X = polyAt(t->c[2 * inverse], t->order, *x, *y), Y = polyAt(t->c[2 * inverse + 1], t->order, *x, *y);
  *x = X, *y = Y;
  return 0;
}

int ApplyNLTransform(void *t, double *x, double *y) { return nltApply(t, 0, x, y); }
int ApplyInverseNLTransform(void *t, double *x, double *y) { return nltApply(t, 1, x, y); }

typedef struct { const Nlt *t; int inverse, ox, oy; } NltMap;

static void nltMap(const void *ctx, double u, double v, double *x, double *y) {
  const NltMap *m = ctx;
  *x = polyAt(m->t->c[2 * m->inverse], m->t->order, u + m->ox, v + m->oy);
  *y = polyAt(m->t->c[2 * m->inverse + 1], m->t->order, u + m->ox, v + m->oy);
}

/* target pixel (u, v) is the point (u + xOffset, v + yOffset) of the transformed (inverse: the
 * original) coordinates; its value is sampled bilinearly where the other direction maps it */
static int nltImage(void *in, void *h, int w, int hh, int ox, int oy, int inverse, void **out) {
  NltMap m = {asObj(h, TAG_NLT, "non-linear transformation"), !inverse, ox, oy};
  int rc = start(in, out);
  return rc ? rc : !m.t ? lastError() : warp(in, w, hh, nltMap, &m, 1, out);
}

int CreateNLTransformedImage(void *in, void *t, int targetWidth, int targetHeight, int xTargetOffset,
                             int yTargetOffset, void **out) {
  return nltImage(in, t, targetWidth, targetHeight, xTargetOffset, yTargetOffset, 0, out);
}

int CreateInverseNLTransformedImage(void *in, void *t, int targetWidth, int targetHeight, int xTargetOffset,
                                    int yTargetOffset, void **out) {
  return nltImage(in, t, targetWidth, targetHeight, xTargetOffset, yTargetOffset, 1, out);
}

int NLTransformNumCoefficients(void *h) { Nlt *t = asObj(h, TAG_NLT,
                               "non-linear transformation"); return t ? t->n : 0; }
int NLTransformOrder(void *h) { Nlt *t = asObj(h, TAG_NLT, "non-linear transformation"); return t ? t->order : 0; }

int NLTransformCoefficients(void *h, double *tx, double *ty, double *ix, double *iy) {
  Nlt *t = asObj(h, TAG_NLT, "non-linear transformation");
  double *dst[4] = {tx, ty, ix, iy};
  for (int k = 0; t && k < 4; k++)
    if (dst[k]) memcpy(dst[k], t->c[k], sizeof(double) * t->n);
  return t != NULL;
}

/* the file: "NLTransform <order>", then the forward x, forward y, inverse x and inverse y
 * coefficients, one line each */
int WriteNLTransformFile(void *h, const char *fileName) {
  Nlt *t = asObj(h, TAG_NLT, "non-linear transformation");
  if (!t) return 0;
  FILE *f = fileName ? fopen(fileName, "w") : NULL;
  int ok = f != NULL;
  if (f) {
    fprintf(f, "NLTransform %d\n", t->order);
    for (int k = 0; k < 4; k++)
      for (int i = 0; i < t->n; i++) fprintf(f, "%.17g%c", t->c[k][i], i + 1 < t->n ? ' ' : '\n');
    ok = fclose(f) == 0;
  }
  if (!ok) CvStubSetError(E_FILEIO, "cannot write '%s'", fileName ? fileName : "");
  return ok;
}

int LoadNLTransformFile(const char *fileName, void **transformation) {
  int order = 0, ok;
  Nlt *t = NULL;
  if (!transformation) return CvStubSetError(E_PARAMETER, "no output argument"), 0;
  FILE *f = fileName ? fopen(fileName, "r") : NULL;
  ok = f && fscanf(f, "NLTransform %d", &order) == 1 && (t = nltNew(order)) != NULL;
  for (int i = 0; ok && i < 4 * nterms(order); i++) ok = fscanf(f, "%lf", &t->c[0][i]) == 1;
  if (f) fclose(f);
  if (!ok) {
    CvStubSetError(E_FILEIO, "cannot read a transformation from '%s'", fileName ? fileName : "");
    ReleaseObject((void **)&t);
  }
  *transformation = t;
  return ok;
}

int LoadNLTransformFileW(const uint16_t *fileName, void **transformation) {
  return CVSTUB_UTF8(name, fileName, LoadNLTransformFile(name, transformation));
}

int WriteNLTransformFileW(void *t, const uint16_t *fileName) {
  return CVSTUB_UTF8(name, fileName, WriteNLTransformFile(t, name));
}

/* ---- CalibrationPattern and CalibrationLineScan: dots of a target found as blobs ---- */

/* the box of an area (bounding box of its four corners) clipped to the image; 0 if empty */
static int areaBox(Area2D a, int w, int h, int *l, int *t, int *r, int *b) {
  double xs[4] = {a.p0.x, a.p1.x, a.p2.x, a.p1.x + a.p2.x - a.p0.x};
  double ys[4] = {a.p0.y, a.p1.y, a.p2.y, a.p1.y + a.p2.y - a.p0.y};
  double x0 = xs[0], x1 = xs[0], y0 = ys[0], y1 = ys[0];
  for (int k = 1; k < 4; k++) x0 = fmin(x0, xs[k]), x1 = fmax(x1, xs[k]), y0 = fmin(y0, ys[k]), y1 = fmax(y1, ys[k]);
  *l = (int)ceil(x0), *t = (int)ceil(y0), *r = (int)floor(x1), *b = (int)floor(y1);
  return clipRect(l, t, r, b, w, h);
}

/* Dots in the box: pixels darker (contrast 0, black on white) or brighter (1) than the middle of
 * the box's value range, which must span minContrast; blobs touching the box are left out. Stats
 * in image coordinates (sums and box only); returns the count or the error code. */
static int findDots(void *img, int plane, Area2D aoi, int contrast, int minContrast, Stat **dots) {
  int l, t, r, b, rc = 0, n = 0, m = 0;
  *dots = NULL;
  if (!isImg(img)) return E_NOIMAGE;
  int W = ImageWidth(img);
  if (!areaBox(aoi, W, ImageHeight(img), &l, &t, &r, &b))
    return CvStubSetError(E_PARAMETER, "the area is outside the image");
  int w = r - l + 1, h = b - t + 1, *lab = malloc(sizeof(int) * w * h);
  double *v = CvStubPlanesToDoubles(img, plane, 1), lo = HUGE_VAL, hi = -HUGE_VAL;
  unsigned char *fg = malloc((size_t)w * h);
  Stat *st = NULL;
  if (!v || !lab || !fg) { free(v), free(lab), free(fg); return v ? oom() : lastError(); }
  for (int y = t; y <= b; y++)
    for (int x = l; x <= r; x++) lo = fmin(lo, v[y * W + x]), hi = fmax(hi, v[y * W + x]);
  if (hi - lo < minContrast)
    rc = CvStubSetError(E_NOTENOUGHDATA, "the area's contrast %g is below %d", hi - lo, minContrast);
  for (int i = 0; !rc && i < w * h; i++) {
    double p = v[(t + i / w) * W + l + i % w];
    fg[i] = contrast == 0 ? p < (lo + hi) / 2 : p > (lo + hi) / 2;
  }
  if (!rc && (n = labelBlobs(fg, w, h, lab, &st)) < 0) rc = lastError();
  free(v), free(lab), free(fg);
  if (rc) return rc;
  for (int k = 0; k < n; k++) {
    Stat s = st[k];
    if (s.x0 == 0 || s.y0 == 0 || s.x1 == w - 1 || s.y1 == h - 1) continue;
    s.sx += (double)l * s.size, s.sy += (double)t * s.size, s.x0 += l, s.x1 += l, s.y0 += t, s.y1 += t;
    st[m++] = s;
  }
  *dots = st;
  return m;
}

static int byDouble(const void *a, const void *b) {
  double d = *(const double *)a - *(const double *)b;
  return d > 0 ? 1 : d < 0 ? -1 : 0;
}

/* the median of n values (sorted in place) */
static double median(double *v, int n) {
  qsort(v, n, sizeof(double), byDouble);
  return n % 2 ? v[n / 2] : (v[n / 2 - 1] + v[n / 2]) / 2;
}

/* The dots (areas within maxRatio of their median area) and their grid places: the grid step is
 * the median distance of a dot to its nearest neighbour, the place (0, 0) the top left dot (least
 * x + y); dot (col, row) goes to (col gridSpacing, row gridSpacing). Both styles alike. */
int GetCalibrationLists(void *img, int index, int style, int contrast, Area2D aoi, int gridSpacing, int minContrast,
                        double maxRatio, void **originalPixels, void **transformedPixels) {
  Stat *d;
  if (!originalPixels || !transformedPixels) return CvStubSetError(E_PARAMETER, "no output argument");
  *originalPixels = *transformedPixels = NULL;
  int n = findDots(img, index, aoi, contrast, minContrast, &d), m = 0, o = 0;
  if (n < 0) return n;
  double *areas = malloc(sizeof(double) * (n + 1)), *pts = malloc(sizeof(double) * 4 * (n + 1)),
      *grid = pts ? pts + 2 * (n + 1) : NULL;
  int rc = !areas || !pts ? oom() : 0;
  for (int k = 0; !rc && k < n; k++) areas[k] = d[k].size;
  double med = rc || !n ? 0 : median(areas, n), ratio = maxRatio >= 1 ? maxRatio : 1;
  for (int k = 0; !rc && k < n; k++)
    if (d[k].size >= med / ratio && d[k].size <= med * ratio)
      pts[2 * m] = d[k].sx / d[k].size, pts[2 * m + 1] = d[k].sy / d[k].size, m++;
  if (!rc && m < 4) rc = CvStubSetError(E_NOTENOUGHDATA, "%d calibration dots found, 4 needed", m);
  for (int k = 0; !rc && k < m; k++) {
    areas[k] = HUGE_VAL;
    for (int i = 0; i < m; i++)
      if (i != k) areas[k] = fmin(areas[k], hypot(pts[2 * i] - pts[2 * k], pts[2 * i + 1] - pts[2 * k + 1]));
    if (pts[2 * k] + pts[2 * k + 1] < pts[2 * o] + pts[2 * o + 1]) o = k;
  }
  double step = rc ? 0 : median(areas, m);
  for (int k = 0; !rc && k < m; k++) {
    grid[2 * k] = gridSpacing * floor((pts[2 * k] - pts[2 * o]) / step + 0.5);
    grid[2 * k + 1] = gridSpacing * floor((pts[2 * k + 1] - pts[2 * o + 1]) / step + 0.5);
  }
  if (!rc && (!(*originalPixels = newList(2, pts, m)) || !(*transformedPixels = newList(2, grid, m)))) {
    rc = lastError();
    ReleaseObject(originalPixels);
  }
  free(d), free(areas), free(pts);
  return rc;
}

/* the two dots whose size (the longer side of their box) is in minPointSize..maxPointSize, in
 * order along the scan direction (0 x, 1 y) */
int CVFGet2PointsForCalibrationOfMovement(void *img, int index, Area2D aoi, int contrast, int minContrast,
                                          double minPointSize, double maxPointSize, int scanDirection, Pt *firstPoint,
                                          Pt *secondPoint) {
  Stat *d;
  Pt p[2];
  if (!firstPoint || !secondPoint) return CvStubSetError(E_PARAMETER, "no output argument");
  int n = findDots(img, index, aoi, contrast, minContrast, &d), m = 0;
  if (n < 0) return n;
  for (int k = 0; k < n; k++) {
    int size = d[k].x1 - d[k].x0 > d[k].y1 - d[k].y0 ? d[k].x1 - d[k].x0 + 1 : d[k].y1 - d[k].y0 + 1;
    if (size >= minPointSize && size <= maxPointSize && m++ < 2)
      p[m - 1] = (Pt){d[k].sx / d[k].size, d[k].sy / d[k].size};
  }
  free(d);
  if (m != 2) return CvStubSetError(E_NOTENOUGHDATA, "%d points of the size range found, 2 needed", m);
  int swap = scanDirection == 0 ? p[1].x < p[0].x : p[1].y < p[0].y;
  *firstPoint = p[swap], *secondPoint = p[!swap];
  return 0;
}

typedef struct { uint32_t maxIterations, polyDegree; double tolerance; int scanDirection,
    preDefinedPixelSizeMode; double pixelSize; } LineScanConfig;

static double poly1(const double *c, int deg, double x) {
  double s = 0;
  for (int p = deg; p >= 0; p--) s = s * x + c[p];
  return s;
}

/* The sensor runs along x when the scan direction is Y (1), along y when it is X (0). Edge j of
 * each scan line lies at j referenceWidthStripes: a polynomial of polyDegree maps the edge positions
 * there, refitted without the edges beyond 3 standard deviations until none go (at most
 * maxIterations fits, none once the deviation is within tolerance). Along the scan direction a
 * pixel is referenceDistance / (the points' distance along it), or the configured pixel size. The
 * transformation maps image (x, y) to world coordinates; pixelSize is the mean world size of a
 * sensor pixel, meanError and stdDev those of the edge residuals. */
int CVFCreateLineScanCalibration(Pt p1, Pt p2, double refDist, const int *lines, const double *edges, int nLines,
                                 int nEdges, double refWidth, LineScanConfig cfg, void **transformation,
                                 double *pixelSize, double *meanError, double *stdDev) {
  int deg = (int)cfg.polyDegree, m = nLines * nEdges, rc = 0;
  if (!transformation || !pixelSize || !meanError || !stdDev || !lines || !edges)
    return CvStubSetError(E_PARAMETER, "missing argument");
  *transformation = NULL;
  if (nLines < 1 || deg < 1 || deg > 9 || nEdges < deg + 1 || refWidth <= 0)
    return CvStubSetError(E_NOTENOUGHDATA, "%d lines of %d edges do not fit a polynomial of degree %d",
                          nLines, nEdges, deg);
  double along = fabs(cfg.scanDirection == 0 ? p2.x - p1.x : p2.y - p1.y);
  along = cfg.preDefinedPixelSizeMode ? cfg.pixelSize : along > 0 ? refDist / along : 0;
  if (along <= 0) return CvStubSetError(E_PARAMETER, "no pixel size along the scan direction");
  double *A = malloc(sizeof(double) * m * (deg + 3)), *bv = A ? A + m * (deg + 1) : NULL, *res = bv ? bv + m : NULL;
  double c[10];
  unsigned char *keep = malloc(m);
  double e0 = HUGE_VAL, e1 = -HUGE_VAL, s0 = lines[0], s1 = lines[0], mean = 0, sd = 0;
  if (!A || !keep) { free(A), free(keep); return oom(); }
  for (int i = 0; i < m; i++) keep[i] = 1, e0 = fmin(e0, edges[i]), e1 = fmax(e1, edges[i]);
  for (int i = 0; i < nLines; i++) s0 = fmin(s0, lines[i]), s1 = fmax(s1, lines[i]);
  for (int it = 0, dropped = 1; !rc && dropped; it++) {
    int k = 0;
    for (int i = 0; i < m; i++) {
      if (!keep[i]) continue;
      for (int p = 0; p <= deg; p++) A[k * (deg + 1) + p] = pow(edges[i], p);
      bv[k++] = (i % nEdges) * refWidth;
    }
    if (k < deg + 1 || e1 <= e0 || !lsq(k, deg + 1, A, bv, c)) {
      rc = CvStubSetError(E_NOTENOUGHDATA, "the edges determine no polynomial");
      break;
    }
    mean = sd = 0, dropped = 0;
    for (int i = 0; i < m; i++)
      if (keep[i]) {
        res[i] = poly1(c, deg, edges[i]) - (i % nEdges) * refWidth;
        mean += fabs(res[i]) / k, sd += res[i] * res[i] / k;
      }
    sd = sqrt(sd);
    for (int i = 0; i < m && it + 1 < (int)cfg.maxIterations && sd > cfg.tolerance; i++)
      if (keep[i] && fabs(res[i]) > 3 * sd) keep[i] = 0, dropped++;
  }
  free(A), free(keep);
  if (rc) return rc;
  if (s1 <= s0) s1 = s0 + 1;
  int g = deg + 2, k = 0;
  Pt img[121], world[121];
  for (int i = 0; i < g; i++)
    for (int j = 0; j < g; j++, k++) {
      double e = e0 + (e1 - e0) * i / (g - 1), s = s0 + (s1 - s0) * j / (g - 1), X = poly1(c, deg, e), Y = along * s;
      img[k] = cfg.scanDirection == 0 ? (Pt){s, e} : (Pt){e, s};
      world[k] = cfg.scanDirection == 0 ? (Pt){Y, X} : (Pt){X, Y};
    }
  double q;
  rc = nltFromPairs(img, world, k, deg, NULL, NULL, (Nlt **)transformation, &q);
  *pixelSize = (poly1(c, deg, e1) - poly1(c, deg, e0)) / (e1 - e0), *meanError = mean, *stdDev = sd;
  return rc;
}

/* ---- Regression: circle, ellipse and line fits to a pixel list; lines and vectors ---- */

typedef struct { FObj o; double nx, ny, d; } Line2D;   /* points p with n . p = d, |n| = 1, d >= 0 */
typedef struct { FObj o; double x, y; } Vector2D;

/* the points of a list moved to their centroid (*mx, *my); the count or the error code */
static int centred(void *pl, Pt **p, double *mx, double *my, int need) {
  int n = readList(pl, p);
  if (n >= 0 && n < need) free(*p), n = CvStubSetError(E_NOTENOUGHDATA, "%d points are too few, %d needed", n, need);
  *mx = *my = 0;
  for (int i = 0; i < n; i++) *mx += (*p)[i].x / n, *my += (*p)[i].y / n;
  for (int i = 0; i < n; i++) (*p)[i].x -= *mx, (*p)[i].y -= *my;
  return n;
}

/* least squares on x^2 + y^2 + D x + E y + F = 0 */
int CalculateCircleRegression(void *pl, double *cx, double *cy, double *radius) {
  Pt *p;
  double mx, my, A[9] = {0}, b[3] = {0};
  if (!cx || !cy || !radius) return CvStubSetError(E_PARAMETER, "no output argument");
  int n = centred(pl, &p, &mx, &my, 3);
  if (n < 0) return n;
  for (int i = 0; i < n; i++) {
    double r[3] = {p[i].x, p[i].y, 1}, z = -(p[i].x * p[i].x + p[i].y * p[i].y);
    for (int j = 0; j < 3; j++) {
      b[j] += r[j] * z;
      for (int k = 0; k < 3; k++) A[3 * j + k] += r[j] * r[k];
    }
  }
  free(p);
  if (!solve(3, A, b)) return CvStubSetError(E_NOTENOUGHDATA, "the points lie on a line");
  *cx = mx - b[0] / 2, *cy = my - b[1] / 2, *radius = sqrt(fmax(0, b[0] * b[0] / 4 + b[1] * b[1] / 4 - b[2]));
  return 0;
}

/* least squares on A x^2 + B x y + C y^2 + D x + E y = 1; radiusA the semi-major axis, rotation
 * its angle in degrees */
int CalculateEllipseRegression(void *pl, double *cx, double *cy, double *radiusA, double *radiusB, double *rotation) {
  Pt *p;
  double mx, my, c[5];
  if (!cx || !cy || !radiusA || !radiusB || !rotation) return CvStubSetError(E_PARAMETER, "no output argument");
  int n = centred(pl, &p, &mx, &my, 5);
  if (n < 0) return n;
  double *M = malloc(sizeof(double) * 6 * n), *one = M ? M + 5 * n : NULL;
  if (!M) { free(p); return oom(); }
  for (int i = 0; i < n; i++) {
    double x = p[i].x, y = p[i].y, r[5] = {x * x, x * y, y * y, x, y};
    memcpy(M + 5 * i, r, sizeof r), one[i] = 1;
  }
  int ok = lsq(n, 5, M, one, c);
  free(M), free(p);
  double A = c[0], B = c[1], C = c[2], det = 4 * A * C - B * B;
  if (!ok || det <= 0) return CvStubSetError(E_NOTENOUGHDATA, "the points fit no ellipse");
  double u = (B * c[4] - 2 * C * c[3]) / det, v = (B * c[3] - 2 * A * c[4]) / det;
  double f = -(A * u * u + B * u * v + C * v * v + c[3] * u + c[4] * v - 1), R = hypot(A - C, B);
  double l1 = (A + C - R) / 2, l2 = (A + C + R) / 2;
  if (f <= 0 || l1 <= 0) return CvStubSetError(E_NOTENOUGHDATA, "the points fit no ellipse");
  *cx = mx + u, *cy = my + v, *radiusA = sqrt(f / l1), *radiusB = sqrt(f / l2);
  *rotation = fmod((0.5 * atan2(B, A - C) + M_PI / 2) * 180 / M_PI + 90, 180) - 90;
  return 0;
}

/* the line through the centroid along the points' principal axis */
void *CreateLine2DByRegression(void *pl) {
  Pt *p;
  double mx, my, sxx = 0, syy = 0, sxy = 0;
  int n = centred(pl, &p, &mx, &my, 2);
  if (n < 0) return NULL;
  for (int i = 0; i < n; i++) sxx += p[i].x * p[i].x, syy += p[i].y * p[i].y, sxy += p[i].x * p[i].y;
  free(p);
  if (sxx + syy == 0) return CvStubSetError(E_NOTENOUGHDATA, "the points coincide"), NULL;
  double a = 0.5 * atan2(2 * sxy, sxx - syy);
  Line2D *l = newObj(sizeof(Line2D), TAG_LINE, NULL);
  if (!l) return NULL;
  l->nx = -sin(a), l->ny = cos(a), l->d = l->nx * mx + l->ny * my;
  if (l->d < 0) l->nx = -l->nx, l->ny = -l->ny, l->d = -l->d;
  return l;
}

int GetLine2DOriginDistance(void *line, double *distance) {
  Line2D *l = asObj(line, TAG_LINE, "line");
  if (!l) return lastError();
  if (!distance) return CvStubSetError(E_PARAMETER, "no output argument");
  *distance = l->d;
  return 0;
}

/* a new vector object */
int GetLine2DNormalVector(void *line, void **normalVector) {
  Line2D *l = asObj(line, TAG_LINE, "line");
  if (!l) return lastError();
  if (!normalVector) return CvStubSetError(E_PARAMETER, "no output argument");
  Vector2D *v = newObj(sizeof(Vector2D), TAG_VECTOR, NULL);
  if (v) v->x = l->nx, v->y = l->ny;
  *normalVector = v;
  return v ? 0 : lastError();
}

int GetVector2DCartesian(void *vector, double *x, double *y) {
  Vector2D *v = asObj(vector, TAG_VECTOR, "vector");
  if (!v) return lastError();
  if (!x || !y) return CvStubSetError(E_PARAMETER, "no output argument");
  *x = v->x, *y = v->y;
  return 0;
}

/* ---- Curve: polylines of points ---- */

/* the points where the polyline crosses or touches the line n . p = d; more than the buffer holds
 * gives E_INVALIDDIMENSION with the count */
int CVFIntersectCurve2DWithLine(const Pt *curve, int n, Pt normal, double distance, int cap, Pt *points, int *count) {
  if (!curve || n < 1 || !count || (cap > 0 && !points)) return CvStubSetError(E_PARAMETER, "invalid arguments");
  int k = 0;
  for (int i = 0; i < n; i++) {
    double s0 = normal.x * curve[i].x + normal.y * curve[i].y - distance;
    double s1 = i + 1 < n ? normal.x * curve[i + 1].x + normal.y * curve[i + 1].y - distance : 0;
    Pt q = curve[i];
    if (s0 != 0 && !(i + 1 < n && s0 * s1 < 0)) continue;
    if (s0 != 0) {
      double t = s0 / (s0 - s1);
      q = (Pt){curve[i].x + t * (curve[i + 1].x - curve[i].x), curve[i].y + t * (curve[i + 1].y - curve[i].y)};
    }
    if (k < cap) points[k] = q;
    k++;
  }
  *count = k;
  return k > cap ? CvStubSetError(E_INVALIDDIMENSION, "%d intersections do not fit %d places", k, cap) : 0;
}

/* the shoelace area of the closed polyline */
int CVFCalculateEnclosedArea(const Pt *curve, int n, double *area) {
  if (!curve || n < 1 || !area) return CvStubSetError(E_PARAMETER, "invalid arguments");
  double s = 0;
  for (int i = 0; i < n; i++) s += curve[i].x * curve[(i + 1) % n].y - curve[(i + 1) % n].x * curve[i].y;
  *area = fabs(s) / 2;
  return 0;
}

/* all points of both: the right-hand curve follows in the direction that starts nearest the end of
 * the left-hand one; sort (best start) may turn the left-hand curve too */
int CVFMerge2Curves(const Pt *lhs, int nl, const Pt *rhs, int nr, int sort, int cap, Pt *out, int *outLen) {
  if (!lhs || !rhs || nl < 1 || nr < 1 || !out || !outLen) return CvStubSetError(E_PARAMETER, "invalid arguments");
  *outLen = nl + nr;
  if (cap < nl + nr) return CvStubSetError(E_INVALIDDIMENSION, "%d points do not fit %d places", nl + nr, cap);
  int ra = 0, rb = 0;
  double best = HUGE_VAL;
  for (int a = 0; a <= (sort != 0); a++)
    for (int b = 0; b < 2; b++) {
      Pt e = a ? lhs[0] : lhs[nl - 1], s = b ? rhs[nr - 1] : rhs[0];
      if (hypot(e.x - s.x, e.y - s.y) < best) best = hypot(e.x - s.x, e.y - s.y), ra = a, rb = b;
    }
  for (int i = 0; i < nl; i++) out[i] = lhs[ra ? nl - 1 - i : i];
  for (int i = 0; i < nr; i++) out[nl + i] = rhs[rb ? nr - 1 - i : i];
  return 0;
}

typedef struct { int maxIterations; double tolerance, minImprovement, correspondence; int prealign; } AlignConfig;
typedef struct { Matrix2D rotation; Pt translation; double meanDistance; int numIterations; } AlignResult;
typedef struct { double d; int i, j; } Pair;

static int byDistance(const void *a, const void *b) { return byDouble(&((const Pair *)a)->d, &((const Pair *)b)->d); }

/* Plain ICP: each point of the moving curve pairs with the nearest point of the curve; the nearest
 * correspondence share of pairs gives the rigid motion (least squares) that moves it on, until
 * their mean distance is within tolerance, improves by less than minImprovement (relative) or
 * maxIterations. prealign first moves the centroids together. p' = rotation p + translation. */
int CVFAlignCurves2D(const Pt *curve, int nc, const Pt *mov, int nm, AlignConfig cfg, AlignResult *res) {
  if (!curve || !mov || nc < 1 || nm < 2 || !res) return CvStubSetError(E_PARAMETER, "invalid arguments");
  Pt *cur = malloc(sizeof(Pt) * nm);
  Pair *pr = malloc(sizeof(Pair) * nm);
  if (!cur || !pr) { free(cur), free(pr); return oom(); }
  double R[4] = {1, 0, 0, 1}, t[2] = {0, 0}, prev = HUGE_VAL, mean = 0;
  memcpy(cur, mov, sizeof(Pt) * nm);
  for (int i = 0; cfg.prealign && i < nc; i++) t[0] += curve[i].x / nc, t[1] += curve[i].y / nc;
  for (int i = 0; cfg.prealign && i < nm; i++) t[0] -= mov[i].x / nm, t[1] -= mov[i].y / nm;
  for (int i = 0; i < nm; i++) cur[i].x += t[0], cur[i].y += t[1];
  int it, k = (int)ceil(cfg.correspondence * nm);
  k = k < 2 ? 2 : k > nm ? nm : k;
  for (it = 1;; it++) {
    for (int i = 0; i < nm; i++) {
      pr[i] = (Pair){HUGE_VAL, i, 0};
      for (int j = 0; j < nc; j++) {
        double d = hypot(cur[i].x - curve[j].x, cur[i].y - curve[j].y);
        if (d < pr[i].d) pr[i].d = d, pr[i].j = j;
      }
    }
    qsort(pr, nm, sizeof(Pair), byDistance);
    mean = 0;
    for (int q = 0; q < k; q++) mean += pr[q].d / k;
    if (mean <= cfg.tolerance || prev - mean < cfg.minImprovement * prev || it >= cfg.maxIterations) break;
    double ca[2] = {0, 0}, cb[2] = {0, 0}, sc = 0, ss = 0;
    for (int q = 0; q < k; q++)
      ca[0] += cur[pr[q].i].x / k, ca[1] += cur[pr[q].i].y / k, cb[0] += curve[pr[q].j].x / k,
          cb[1] += curve[pr[q].j].y / k;
    for (int q = 0; q < k; q++) {
      double ax = cur[pr[q].i].x - ca[0], ay = cur[pr[q].i].y - ca[1];
      double bx = curve[pr[q].j].x - cb[0], by = curve[pr[q].j].y - cb[1];
      sc += ax * bx + ay * by, ss += ax * by - ay * bx;
    }
    double th = atan2(ss, sc), c = cos(th), s = sin(th);
    double nR[4] = {c * R[0] - s * R[2], c * R[1] - s * R[3], s * R[0] + c * R[2], s * R[1] + c * R[3]};
    double nt[2] = {c * (t[0] - ca[0]) - s * (t[1] - ca[1]) + cb[0], s * (t[0] - ca[0]) + c * (t[1] - ca[1]) + cb[1]};
    memcpy(R, nR, sizeof R), memcpy(t, nt, sizeof t);
    for (int i = 0; i < nm; i++) cur[i] = (Pt){R[0] * mov[i].x + R[1] * mov[i].y + t[0],
        R[2] * mov[i].x + R[3] * mov[i].y + t[1]};
    prev = mean;
  }
  *res = (AlignResult){{R[0], R[1], R[2], R[3]}, {t[0], t[1]}, mean, it};
  free(cur), free(pr);
  return 0;
}

/* Stand-in, not the vendor runtime: libCVMetric.so stands in for the native metric calibration
 * library "CVMetric" behind the CVMetricLib P/Invoke class (Evtetix.Cvb.Foundation Metric, CalibrationConfiguration,
 * the AQS12 segmentors, LaserLineExtraction, Calibrator3DExtensions). A plain stand-in, every
 * result fitted from the points it is given by least squares:
 *   affine transformation: the 3 x 4 matrix taking the measured to the reference points;
 *   faces of the AQS-12 piece in a range map or a dense point cloud (lattice z; clouds are read
 *     through the entry points of libCVCore3D, which this library is linked with): whatever
 *     segmentation method is asked, a face is a 4-connected run of planar pixels (second
 *     differences over half the window size within 0.1 % of the height range, at least one range
 *     unit for integer maps) of like slope; the label image (8 bit, size of the input) numbers
 *     them by size, 1 the largest. The projected points are the centroids (x or column, y or row,
 *     z) of the 12 largest faces, ordered by x;
 *   reference points are given from the top plane: their z is raised by the top-base distance;
 *   intrinsic calibrator (a laser plane homography calibrator of libCVCore3D: LaserPlaneMatrixH):
 *     a homography (or, without CalculateHomography, an affine map) from (column, range) to the
 *     references' (x, z), the encoder step y per row (if asked, else 1), and unless the model is
 *     None an affine correction of laser plane inclination on top (with its parameters for the
 *     model SpecificTransformationParameters); residuals are calibrated minus reference points;
 *   laser plane inclination: the affine fit; for the model SpecificTransformationParameters its
 *     parameters from M = R diag(scale) K, K = [1 Syx InclinationX; 0 1 0; 0 Syz 1] (Gram-Schmidt
 *     on the columns x, z, y; R as Euler angles in degrees, R = Rz Ry Rx; so InclinationZ is 0),
 *     else NaN parameters;
 *   rigid body transformation: rotation (polar factor of the cross-covariance) and translation;
 *   laser line: per column the row of the brightest pixel (ArgMax) or the centre of gravity of the
 *     pixels at or above the threshold (CoG), after a moving mean (FIRFilter Mean) of WindowSize;
 *     columns without such a pixel get range 0;
 *   calibrator files: libCVCore3D writes them, in the form its CVC3DLoadCalibrator reads. */
#define _GNU_SOURCE
#include <math.h>
#include <string.h>
#include "cvobject.h"
#include "cvcimg.h"

enum { NPOINTS = 12 };
enum { MODEL_NONE = 0, MODEL_AFFINE = 1, MODEL_PARAMETERS = 2 };

typedef struct { double x, y, z; } P3;                               /* C# Point3Dd */
typedef struct { P3 t; double m[9]; } Affine;                        /* C# AffineMatrix3D */
typedef struct { P3 rot, scale; double syx, syz, incX, incZ; } Params; /* C# AffineTransformationParameters */
typedef struct { int peak; double threshold; int filter, window; } LineParams;

static const char CONFIG_TAG[] = "calibration configuration", SEGMENTOR_TAG[] = "segmentor";

typedef struct { CvObject obj; const char *tag; } Tagged;
typedef struct { Tagged t; P3 ref[NPOINTS]; int homography, model, encoder; } Config;
typedef struct { Tagged t; int cloud, method, window; double ignore; } Segmentor;

/* libCVCore3D: its point clouds and calibrators */
int CVC3DPointCloudGetLatticeSize(void *pointCloud, int *width, int *height);
int CVC3DPointCloudGetDatatype(void *pointCloud, int *datatype);
int CVC3DPointCloudGetPointComponentsPointers(void *pointCloud, void **xs, intptr_t *xInc, void **ys, intptr_t *yInc,
                                              void **zs, intptr_t *zInc, void **ws, intptr_t *wInc, size_t *numPoints);
int CVC3DStubCreateLaserPlaneCalibrator(const double *h, double step, void **calibrator);
int CVC3DCalibratorSetCorrectionOfLaserPlaneInclination(void *calibrator, Affine a);
int CVC3DCalibratorSetCorrectionOfLaserPlaneInclinationParameters(void *calibrator, Affine a, Params params);
int CVC3DStubWriteCalibrator(void *calibrator, const char *name);

static void *newTagged(size_t size, const char *tag) {
  Tagged *t = cvobj_alloc(size, CVOBJ_KIND_OTHER, NULL);
  if (t) t->tag = tag;
  else CvStubSetError(E_MEMORY, "out of memory for a %s", tag);
  return t;
}

static void *asTagged(void *h, const char *tag) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((Tagged *)h)->tag == tag) return h;
  CvStubSetError(E_PARAMETER, "%p is no %s", h, tag);
  return NULL;
}

/* ---- least squares ---- */

/* solves the n x n system a x = b in place (b becomes x); 0 if singular */
static int solve(double *a, double *b, int n) {
  for (int c = 0; c < n; c++) {
    int p = c;
    for (int r = c + 1; r < n; r++)
      if (fabs(a[r * n + c]) > fabs(a[p * n + c])) p = r;
    if (fabs(a[p * n + c]) < 1e-12) return 0;
    for (int k = 0; k < n; k++) { double t = a[c * n + k]; a[c * n + k] = a[p * n + k]; a[p * n + k] = t; }
    double t = b[c]; b[c] = b[p]; b[p] = t;
    for (int r = 0; r < n; r++) {
      if (r == c) continue;
      double f = a[r * n + c] / a[c * n + c];
      for (int k = c; k < n; k++) a[r * n + k] -= f * a[c * n + k];
      b[r] -= f * b[c];
    }
  }
  for (int c = 0; c < n; c++) b[c] /= a[c * n + c];
  return 1;
}

/* normal equations of rows (k unknowns) */
typedef struct { int k; double n[144], r[12]; } Lsq;

static void lsqAdd(Lsq *l, const double *row, double rhs) {
  for (int i = 0; i < l->k; i++) {
    for (int j = 0; j < l->k; j++) l->n[i * l->k + j] += row[i] * row[j];
    l->r[i] += row[i] * rhs;
  }
}

static P3 apply(const Affine *a, P3 p) {
  const double *m = a->m;
  return (P3){m[0] * p.x + m[1] * p.y + m[2] * p.z + a->t.x, m[3] * p.x + m[4] * p.y + m[5] * p.z + a->t.y,
              m[6] * p.x + m[7] * p.y + m[8] * p.z + a->t.z};
}

static double coord(P3 p, int k) { return k == 0 ? p.x : k == 1 ? p.y : p.z; }

/* the affine map taking meas to ref; 0 (error set) if the points span no volume */
static int fitAffine(const P3 *ref, const P3 *meas, int n, Affine *a) {
  for (int k = 0; k < 3; k++) {
    Lsq l = {4};
    for (int i = 0; i < n; i++) lsqAdd(&l, (double[]){meas[i].x, meas[i].y, meas[i].z, 1}, coord(ref[i], k));
    if (!solve(l.n, l.r, 4)) {
      CvStubSetError(E_PARAMETER, "the measured points lie in a plane");
      return 0;
    }
    memcpy(a->m + 3 * k, l.r, 3 * sizeof(double));
    *(&a->t.x + k) = l.r[3];
  }
  return 1;
}

static double det3(const double *m) {
  return m[0] * (m[4] * m[8] - m[5] * m[7]) - m[1] * (m[3] * m[8] - m[5] * m[6]) + m[2] * (m[3] * m[7] - m[4] * m[6]);
}

/* the rotation and translation taking meas to ref (polar factor of the cross-covariance) */
static int fitRigid(const P3 *ref, const P3 *meas, int n, Affine *a) {
  P3 cr = {0}, cm = {0};
  for (int i = 0; i < n; i++) {
    cr.x += ref[i].x / n, cr.y += ref[i].y / n, cr.z += ref[i].z / n;
    cm.x += meas[i].x / n, cm.y += meas[i].y / n, cm.z += meas[i].z / n;
  }
  double r[9] = {0};
  for (int i = 0; i < n; i++)
    for (int j = 0; j < 3; j++)
      for (int k = 0; k < 3; k++)
        r[3 * j + k] += (coord(ref[i], j) - coord(cr, j)) * (coord(meas[i], k) - coord(cm, k));
  for (int it = 0; it < 100; it++) { /* R <- (R + R^-T) / 2 */
    double d = det3(r), inv_t[9];
    if (fabs(d) < 1e-300) {
      CvStubSetError(E_PARAMETER, "the points span no volume");
      return 0;
    }
    for (int j = 0; j < 3; j++)
      for (int k = 0; k < 3; k++) { /* cofactor (j, k) / det is (R^-1)^T (j, k) */
        int j1 = (j + 1) % 3, j2 = (j + 2) % 3, k1 = (k + 1) % 3, k2 = (k + 2) % 3;
        inv_t[3 * j + k] = (r[3 * j1 + k1] * r[3 * j2 + k2] - r[3 * j1 + k2] * r[3 * j2 + k1]) / d;
      }
    double change = 0;
    for (int i = 0; i < 9; i++) change += fabs((inv_t[i] - r[i]) / 2), r[i] = (r[i] + inv_t[i]) / 2;
    if (change < 1e-14) break;
  }
  memcpy(a->m, r, sizeof r);
  a->t = (P3){0};
  P3 rc = apply(a, cm);
  a->t = (P3){cr.x - rc.x, cr.y - rc.y, cr.z - rc.z};
  return 1;
}

static P3 eulerDegrees(const double *r) { /* R = Rz(gamma) Ry(beta) Rx(alpha) */
  double k = 180 / M_PI;
  return (P3){atan2(r[7], r[8]) * k, -asin(fmax(-1, fmin(1, r[6]))) * k, atan2(r[3], r[0]) * k};
}

/* M = R diag(scale) K, K = [1 syx incX; 0 1 0; 0 syz 1] */
static Params decompose(const double *m) {
  double c[3][3], n[3][3], len[3];
  for (int j = 0; j < 3; j++)
    for (int i = 0; i < 3; i++) c[j][i] = m[3 * i + j]; /* column j */
  Params p = {{0}};
  double dot = 0, nn = 0;
  memcpy(n[0], c[0], sizeof n[0]);
  for (int i = 0; i < 3; i++) dot += c[2][i] * n[0][i], nn += n[0][i] * n[0][i];
  p.incX = dot / nn;
  for (int i = 0; i < 3; i++) n[2][i] = c[2][i] - p.incX * n[0][i];
  double d0 = 0, d2 = 0, n2 = 0;
  for (int i = 0; i < 3; i++) d0 += c[1][i] * n[0][i], d2 += c[1][i] * n[2][i], n2 += n[2][i] * n[2][i];
  p.syx = d0 / nn, p.syz = d2 / n2;
  for (int i = 0; i < 3; i++) n[1][i] = c[1][i] - p.syx * n[0][i] - p.syz * n[2][i];
  double r[9];
  for (int j = 0; j < 3; j++) {
    len[j] = sqrt(n[j][0] * n[j][0] + n[j][1] * n[j][1] + n[j][2] * n[j][2]);
    for (int i = 0; i < 3; i++) r[3 * i + j] = n[j][i] / len[j];
  }
  if (det3(r) < 0) { /* a mirror: a negative y scale */
    len[1] = -len[1];
    for (int i = 0; i < 3; i++) r[3 * i + 1] = -r[3 * i + 1];
  }
  p.scale = (P3){len[0], len[1], len[2]};
  p.rot = eulerDegrees(r);
  return p;
}

static void residuals(const Affine *a, const P3 *meas, const P3 *ref, int n, P3 *out) {
  for (int i = 0; out && i < n; i++) {
    P3 c = apply(a, meas[i]);
    out[i] = (P3){c.x - ref[i].x, c.y - ref[i].y, c.z - ref[i].z};
  }
}

int CVMCalculateAffineTransformation(const P3 *ref, const P3 *meas, int n, Affine *out) {
  if (!ref || !meas || !out || n < 4) return CvStubSetError(E_PARAMETER, "at least 4 point pairs are needed");
  return fitAffine(ref, meas, n, out) ? 0 : E_PARAMETER;
}

/* ---- calibration configuration and segmentors ---- */

static int newConfig(const P3 *points, double topBase, int homography, void **out) {
  if (!points || !out) return E_PARAMETER;
  Config *c = *out = newTagged(sizeof(Config), CONFIG_TAG);
  if (!c) return E_MEMORY;
  for (int i = 0; i < NPOINTS; i++) c->ref[i] = (P3){points[i].x, points[i].y, points[i].z + topBase};
  c->homography = homography;
  return 0;
}

int CVMAQS12CreateInstrinsicCalConfig(const P3 *points, double topBase, void **out) { return newConfig(points, topBase, 1, out); }
int CVMAQS12CreateExtrinsicCalConfig(const P3 *points, double topBase, void **out) { return newConfig(points, topBase, 0, out); }

#define ACCESSORS(obj, tag, field, type, get, set)                         \
  int get(void *h, type *value) {                                          \
    obj *o = asTagged(h, tag);                                             \
    if (!o || !value) return E_PARAMETER;                                  \
    *value = o->field;                                                     \
    return 0;                                                              \
  }                                                                        \
  int set(void *h, type value) {                                           \
    obj *o = asTagged(h, tag);                                             \
    if (!o) return E_PARAMETER;                                            \
    o->field = value;                                                      \
    return 0;                                                              \
  }
ACCESSORS(Config, CONFIG_TAG, homography, int,
          CVMAQS12CalConfigGetCalculateHomography, CVMAQS12CalConfigSetCalculateHomography)
ACCESSORS(Config, CONFIG_TAG, model, int,
          CVMAQS12CalConfigGetExtrinsicTransformationModel, CVMAQS12CalConfigSetExtrinsicTransformationModel)
ACCESSORS(Config, CONFIG_TAG, encoder, int,
          CVMAQS12CalConfigGetCalculateEncoderStep, CVMAQS12CalConfigSetCalculateEncoderStep)
ACCESSORS(Segmentor, SEGMENTOR_TAG, ignore, double,
          CVMAQS12SegmentorRangeMapGetIgnoreValue, CVMAQS12SegmentorRangeMapSetIgnoreValue)

static int newSegmentor(int method, int cloud, void **out) {
  if (!out) return E_PARAMETER;
  Segmentor *s = *out = newTagged(sizeof(Segmentor), SEGMENTOR_TAG);
  if (!s) return E_MEMORY;
  s->cloud = cloud, s->method = method, s->window = 5;
  return 0;
}

int CVMAQS12CreateSegmentorForRangeMap(int method, void **out) { return newSegmentor(method, 0, out); }
int CVMAQS12CreateSegmentorForDensePointCloud(int method, void **out) { return newSegmentor(method, 1, out); }

static int getWindow(void *h, int *value) {
  Segmentor *s = asTagged(h, SEGMENTOR_TAG);
  if (!s || !value) return E_PARAMETER;
  *value = s->window;
  return 0;
}

static int setWindow(void *h, int value) {
  Segmentor *s = asTagged(h, SEGMENTOR_TAG);
  if (!s) return E_PARAMETER;
  if (value < 1) return CvStubSetError(E_PARAMETER, "window size %d is below 1", value);
  s->window = value;
  return 0;
}

int CVMAQS12SegmentorRangeMapGetWindowSize(void *h, int *v) { return getWindow(h, v); }
int CVMAQS12SegmentorRangeMapSetWindowSize(void *h, int v) { return setWindow(h, v); }
int CVMAQS12SegmentorDensePointCloudGetWindowSize(void *h, int *v) { return getWindow(h, v); }
int CVMAQS12SegmentorDensePointCloudSetWindowSize(void *h, int v) { return setWindow(h, v); }

/* ---- surfaces: range maps and dense point clouds as a lattice of points ---- */

typedef struct {
  int w, h, l, t, r, b, integer; /* lattice size, AOI (inclusive), integer z */
  P3 *p;                         /* points; z NaN where there is none */
} Surface;

static int aoi(Surface *s, int l, int t, int r, int b) {
  s->l = l < 0 ? 0 : l, s->t = t < 0 ? 0 : t, s->r = r >= s->w ? s->w - 1 : r, s->b = b >= s->h ? s->h - 1 : b;
  if (s->l <= s->r && s->t <= s->b) return 0;
  free(s->p);
  return CvStubSetError(E_PARAMETER, "the area (%d, %d)-(%d, %d) is outside the data", l, t, r, b);
}

static int fromRangeMap(void *img, int plane, int l, int t, int r, int b, const Segmentor *sg, Surface *s) {
  if (!IsImage(img) || plane < 0 || plane >= ImageDimension(img))
    return CvStubSetError(IsImage(img) ? E_INVALIDPLANE : E_NOIMAGE, "no plane %d of range map %p", plane, img);
  int dt = ImageDatatype(img, plane);
  s->w = ImageWidth(img), s->h = ImageHeight(img), s->integer = !(dt & CVDT_FLOAT);
  if (!(s->p = malloc((size_t)s->w * s->h * sizeof(P3)))) return CvStubSetError(E_MEMORY, "out of memory");
  for (int y = 0; y < s->h; y++)
    for (int x = 0; x < s->w; x++) {
      double z = CvStubGetPixel(img, plane, x, y);
      s->p[(size_t)y * s->w + x] = (P3){x, y, z == sg->ignore ? NAN : z};
    }
  return aoi(s, l, t, r, b);
}

/* a dense cloud of libCVCore3D */
static int fromCloud(void *cloud, int l, int t, int r, int b, Surface *s) {
  char *px[4];
  intptr_t inc[4];
  size_t n;
  int dt;
  if (CVC3DPointCloudGetLatticeSize(cloud, &s->w, &s->h) < 0 || CVC3DPointCloudGetDatatype(cloud, &dt) < 0 ||
      CVC3DPointCloudGetPointComponentsPointers(cloud, (void **)&px[0], &inc[0], (void **)&px[1], &inc[1], (void **)&px[2],
                                                &inc[2], (void **)&px[3], &inc[3], &n) < 0)
    return CvStubSetError(E_PARAMETER, "%p is no dense point cloud", cloud);
  if (s->w < 1 || s->h < 1 || n < (size_t)s->w * s->h) return CvStubSetError(E_PARAMETER, "%p has no lattice", cloud);
  if (!(s->p = malloc(n * sizeof(P3)))) return CvStubSetError(E_MEMORY, "out of memory");
  s->integer = !(dt & CVDT_FLOAT);
  for (size_t i = 0; i < (size_t)s->w * s->h; i++)
    s->p[i] = (P3){CvStubReadPixel(px[0] + i * inc[0], dt), CvStubReadPixel(px[1] + i * inc[1], dt),
                   CvStubReadPixel(px[2] + i * inc[2], dt)};
  return aoi(s, l, t, r, b);
}

typedef struct { int n; P3 sum; } Face;

/* labels (1 = largest face, 0 none) of the AOI's faces, at most max kept; returns the number of faces or an error */
static int faces(const Surface *s, int window, int *label, Face *out, int max) {
  int w = s->w, hw = window / 2 > 0 ? window / 2 : 1, nf = 0;
  size_t n = (size_t)w * s->h;
  double zmin = INFINITY, zmax = -INFINITY;
  for (int y = s->t; y <= s->b; y++)
    for (int x = s->l; x <= s->r; x++) {
      double z = s->p[(size_t)y * w + x].z;
      if (!isnan(z)) zmin = fmin(zmin, z), zmax = fmax(zmax, z);
    }
  double tol = fmax(1e-3 * (zmax - zmin), s->integer ? 1 : 0), gtol = tol / hw;
  double *g = malloc(2 * n * sizeof(double));
  int *stack = malloc(n * sizeof(int)), *id = calloc(n, sizeof(int));
  Face *all = calloc(n, sizeof(Face));
  if (!g || !stack || !id || !all) {
    free(g), free(stack), free(id), free(all);
    return CvStubSetError(E_MEMORY, "out of memory");
  }
#define Z(x, y) s->p[(size_t)(y) * w + (x)].z
  for (int y = s->t; y <= s->b; y++)
    for (int x = s->l; x <= s->r; x++) {
      size_t i = (size_t)y * w + x;
      g[2 * i] = NAN;
      if (x - hw < s->l || x + hw > s->r || y - hw < s->t || y + hw > s->b) continue;
      double c = Z(x, y), xl = Z(x - hw, y), xr = Z(x + hw, y), yt = Z(x, y - hw), yb = Z(x, y + hw);
      if (isnan(c) || isnan(xl) || isnan(xr) || isnan(yt) || isnan(yb)) continue;
      if (fabs(xl + xr - 2 * c) > tol || fabs(yt + yb - 2 * c) > tol) continue;
      g[2 * i] = (xr - xl) / (2 * hw), g[2 * i + 1] = (yb - yt) / (2 * hw);
    }
  for (int y = s->t; y <= s->b; y++) /* 4-connected runs of like slope */
    for (int x = s->l; x <= s->r; x++) {
      size_t i = (size_t)y * w + x;
      if (isnan(g[2 * i]) || id[i]) continue;
      int top = 0;
      id[i] = ++nf, stack[top++] = (int)i;
      while (top) {
        int k = stack[--top], kx = k % w, ky = k / w;
        all[nf - 1].n++;
        all[nf - 1].sum.x += s->p[k].x, all[nf - 1].sum.y += s->p[k].y, all[nf - 1].sum.z += s->p[k].z;
        int nb[4][2] = {{kx - 1, ky}, {kx + 1, ky}, {kx, ky - 1}, {kx, ky + 1}};
        for (int d = 0; d < 4; d++) {
          int nx = nb[d][0], ny = nb[d][1];
          if (nx < s->l || nx > s->r || ny < s->t || ny > s->b) continue;
          size_t j = (size_t)ny * w + nx;
          if (id[j] || isnan(g[2 * j]) || fabs(g[2 * j] - g[2 * k]) > gtol || fabs(g[2 * j + 1] - g[2 * k + 1]) > gtol) continue;
          id[j] = nf, stack[top++] = (int)j;
        }
      }
    }
#undef Z
  /* rank the faces by size: rank[f] is the label of face f (0 if not kept) */
  int *rank = calloc(nf + 1, sizeof(int)), kept = 0;
  for (int r = 0; rank && r < max && r < nf; r++) {
    int best = -1;
    for (int f = 0; f < nf; f++)
      if (!rank[f + 1] && (best < 0 || all[f].n > all[best].n)) best = f;
    rank[best + 1] = ++kept;
    if (out) out[r] = all[best];
  }
  for (size_t i = 0; label && rank && i < n; i++) label[i] = rank[id[i]];
  free(g), free(stack), free(id), free(all), free(rank);
  return kept;
}

static int labelImage(Surface *s, const Segmentor *sg, void **out) {
  int *label = malloc((size_t)s->w * s->h * sizeof(int)), r = label ? faces(s, sg->window, label, NULL, 255) : E_MEMORY;
  if (r >= 0 && !CreateGenericImageDT(1, s->w, s->h, 8, out)) r = E_MEMORY;
  for (int y = 0; r >= 0 && y < s->h; y++)
    for (int x = 0; x < s->w; x++) CvStubSetPixel(*out, 0, x, y, label[(size_t)y * s->w + x]);
  free(label), free(s->p);
  return r < 0 ? r : 0;
}

static int byX(const void *a, const void *b) {
  double d = ((const P3 *)a)->x - ((const P3 *)b)->x;
  return d < 0 ? -1 : d > 0;
}

/* the centroids of the 12 largest faces, ordered by x; frees the surface */
static int projected(Surface *s, const Segmentor *sg, P3 *points) {
  Face f[NPOINTS];
  int n = faces(s, sg->window, NULL, f, NPOINTS);
  free(s->p);
  if (n < 0) return n;
  if (n < NPOINTS) return CvStubSetError(E_ERROR, "found %d faces; the AQS-12 piece has %d", n, NPOINTS);
  for (int i = 0; i < NPOINTS; i++) points[i] = (P3){f[i].sum.x / f[i].n, f[i].sum.y / f[i].n, f[i].sum.z / f[i].n};
  qsort(points, NPOINTS, sizeof(P3), byX);
  return 0;
}

/* a segmentor for range maps (cloud 0) or point clouds (1), NULL with the error set */
static Segmentor *segmentor(void *h, int cloud) {
  Segmentor *sg = asTagged(h, SEGMENTOR_TAG);
  if (sg && sg->cloud != cloud) sg = NULL, CvStubSetError(E_PARAMETER, "the segmentor is for another input");
  return sg;
}

int CVMAQS12CreateFaceSegmentationImageFromRangeMapRect(void *img, int plane, int l, int t, int r, int b, void *seg, void **out) {
  Surface s;
  if (!out) return E_PARAMETER;
  *out = NULL;
  Segmentor *sg = segmentor(seg, 0);
  if (!sg) return E_PARAMETER;
  int e = fromRangeMap(img, plane, l, t, r, b, sg, &s);
  return e ? e : labelImage(&s, sg, out);
}

int CVMAQS12CreateFaceSegmentationImageFromDensePointCloudRect(void *cloud, int l, int t, int r, int b, void *seg, void **out) {
  Surface s;
  if (!out) return E_PARAMETER;
  *out = NULL;
  Segmentor *sg = segmentor(seg, 1);
  if (!sg) return E_PARAMETER;
  int e = fromCloud(cloud, l, t, r, b, &s);
  return e ? e : labelImage(&s, sg, out);
}

int CVMAQS12ExtractProjectedPointsFromRangeMapRect(void *img, int plane, int l, int t, int r, int b, void *seg, P3 *points) {
  Surface s;
  Segmentor *sg = segmentor(seg, 0);
  if (!sg) return E_PARAMETER;
  int e = points ? fromRangeMap(img, plane, l, t, r, b, sg, &s) : E_PARAMETER;
  return e ? e : projected(&s, sg, points);
}

int CVMAQS12ExtractProjectedPointsFromDensePointCloudRect(void *cloud, int l, int t, int r, int b, void *seg, P3 *points) {
  Surface s;
  Segmentor *sg = segmentor(seg, 1);
  if (!sg) return E_PARAMETER;
  int e = points ? fromCloud(cloud, l, t, r, b, &s) : E_PARAMETER;
  return e ? e : projected(&s, sg, points);
}

/* ---- calibration from the piece ---- */

/* (x, z) of the homography h applied to (u, v) */
static void homography(const double *h, double u, double v, double *x, double *z) {
  double w = h[6] * u + h[7] * v + h[8];
  *x = (h[0] * u + h[1] * v + h[2]) / w, *z = (h[3] * u + h[4] * v + h[5]) / w;
}

int CVMAQS12CreateIntrinsicCalibratorFromPieceRect(void *img, int plane, int l, int t, int r, int b, void *seg, void *config,
                                                    void **out, P3 *res) {
  Config *c = asTagged(config, CONFIG_TAG);
  P3 m[NPOINTS], cal[NPOINTS];
  Surface s;
  if (!out || !c) return E_PARAMETER;
  *out = NULL;
  Segmentor *sg = segmentor(seg, 0);
  if (!sg) return E_PARAMETER;
  int e = fromRangeMap(img, plane, l, t, r, b, sg, &s);
  if (e || (e = projected(&s, sg, m))) return e;
  /* (column, range) -> (x, z): 8 unknowns, or 6 for an affine map */
  int k = c->homography ? 8 : 6;
  Lsq lx = {k};
  for (int i = 0; i < NPOINTS; i++) {
    double u = m[i].x, v = m[i].z, X = c->ref[i].x, Z = c->ref[i].z;
    lsqAdd(&lx, (double[]){u, v, 1, 0, 0, 0, -X * u, -X * v}, X);
    lsqAdd(&lx, (double[]){0, 0, 0, u, v, 1, -Z * u, -Z * v}, Z);
  }
  if (!solve(lx.n, lx.r, k)) return CvStubSetError(E_ERROR, "the faces give no homography");
  double h[9] = {0}, sry = 0, srr = 0;
  memcpy(h, lx.r, k * sizeof(double));
  h[8] = 1;
  for (int i = 0; i < NPOINTS; i++) sry += m[i].y * c->ref[i].y, srr += m[i].y * m[i].y;
  double step = c->encoder && srr > 0 ? sry / srr : 1;
  for (int i = 0; i < NPOINTS; i++) {
    homography(h, m[i].x, m[i].z, &cal[i].x, &cal[i].z);
    cal[i].y = step * m[i].y;
  }
  Affine corr = {{0}, {1, 0, 0, 0, 1, 0, 0, 0, 1}};
  if (c->model != MODEL_NONE && !fitAffine(c->ref, cal, NPOINTS, &corr)) return E_PARAMETER;
  void *cb;
  if ((e = CVC3DStubCreateLaserPlaneCalibrator(h, step, &cb))) return e;
  if (c->model == MODEL_PARAMETERS) e = CVC3DCalibratorSetCorrectionOfLaserPlaneInclinationParameters(cb, corr, decompose(corr.m));
  else if (c->model != MODEL_NONE) e = CVC3DCalibratorSetCorrectionOfLaserPlaneInclination(cb, corr);
  if (e) {
    ReleaseObject(&cb);
    return e;
  }
  residuals(&corr, cal, c->ref, NPOINTS, res);
  *out = cb;
  return 0;
}

int CVMAQS12CalculateCorrectionOfLaserPlaneInclinationWithParamsFromPieceRect(void *cloud, int l, int t, int r, int b, void *seg,
                                                                               void *config, Affine *out, Params *par, P3 *res) {
  Config *c = asTagged(config, CONFIG_TAG);
  P3 m[NPOINTS];
  Surface s;
  if (!c || !out || !par) return E_PARAMETER;
  Segmentor *sg = segmentor(seg, 1);
  if (!sg) return E_PARAMETER;
  int e = fromCloud(cloud, l, t, r, b, &s);
  if (e || (e = projected(&s, sg, m))) return e;
  if (!fitAffine(c->ref, m, NPOINTS, out)) return E_PARAMETER;
  *par = c->model == MODEL_PARAMETERS ? decompose(out->m) : (Params){{NAN, NAN, NAN}, {NAN, NAN, NAN}, NAN, NAN, NAN, NAN};
  residuals(out, m, c->ref, NPOINTS, res);
  return 0;
}

int CVMAQS12CalculateRigidBodyTransformationWithParamsFromPieceRect(void *cloud, int l, int t, int r, int b, void *seg,
                                                                     const P3 *points, double topBase, Affine *out,
                                                                     Params *par, P3 *res) {
  P3 m[NPOINTS], ref[NPOINTS];
  Surface s;
  if (!points || !out || !par) return E_PARAMETER;
  Segmentor *sg = segmentor(seg, 1);
  if (!sg) return E_PARAMETER;
  int e = fromCloud(cloud, l, t, r, b, &s);
  if (e || (e = projected(&s, sg, m))) return e;
  for (int i = 0; i < NPOINTS; i++) ref[i] = (P3){points[i].x, points[i].y, points[i].z + topBase};
  if (!fitRigid(ref, m, NPOINTS, out)) return E_PARAMETER;
  *par = decompose(out->m);
  residuals(out, m, ref, NPOINTS, res);
  return 0;
}

/* ---- laser line ---- */

enum { ARGMAX = 1, COG = 2 };
enum { FIR_NONE = 1, FIR_MEAN = 2 };

int CVMExtractLaserLineFromMonoImage(void *mono, LineParams lp, int line, void *range, void *intensity) {
  if (!IsImage(mono) || !IsImage(range) || (intensity && !IsImage(intensity)))
    return CvStubSetError(E_NOIMAGE, "the mono image, range map or intensity image is no image");
  int w = ImageWidth(mono), h = ImageHeight(mono), half = lp.filter == FIR_MEAN && lp.window > 1 ? lp.window / 2 : 0;
  if (lp.peak != ARGMAX && lp.peak != COG) return CvStubSetError(E_PARAMETER, "unknown peak method %d", lp.peak);
  double *col = malloc(h * sizeof(double));
  if (!col) return CvStubSetError(E_MEMORY, "out of memory");
  for (int x = 0; x < w; x++) {
    for (int y = 0; y < h; y++) {
      double sum = 0;
      int n = 0;
      for (int k = y - half; k <= y + half; k++)
        if (k >= 0 && k < h) sum += CvStubGetPixel(mono, 0, x, k), n++;
      col[y] = sum / n;
    }
    int best = 0;
    double sw = 0, swy = 0;
    for (int y = 1; y < h; y++)
      if (col[y] > col[best]) best = y;
    for (int y = 0; y < h; y++)
      if (col[y] >= lp.threshold) sw += col[y], swy += col[y] * y;
    int found = col[best] >= lp.threshold;
    double pos = !found ? 0 : lp.peak == ARGMAX ? best : swy / sw;
    CvStubSetPixel(range, 0, x, line, pos);
    if (intensity) CvStubSetPixel(intensity, 0, x, line, found ? col[best] : 0);
  }
  free(col);
  return 0;
}

/* ---- calibrator files: libCVCore3D's ---- */

int CVMWrite3DCalibrator(void *calibrator, const char *fileName) { return CVC3DStubWriteCalibrator(calibrator, fileName); }

int CVMWrite3DCalibratorW(void *calibrator, const uint16_t *fileName) {
  return CVSTUB_UTF8(name, fileName, CVC3DStubWriteCalibrator(calibrator, name));
}

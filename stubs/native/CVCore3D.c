/* Stand-in, not the vendor runtime: libCVCore3D.so stands in for the native 3D core library
 * "CVCore3D" behind the CVCore3DLib P/Invoke class (Evtetix.Cvb point clouds, calibrators and matrices,
 * the classic Cvb.Core3D and the VBCore3D program). A small working replacement, plain
 * geometry done for real:
 * - point clouds (cvobject.h objects): dense ones on a width x height lattice, sparse ones a list;
 *   float or double points x, y, z with an optional fourth value (w or confidence), kept
 *   interleaved, or wrapped caller planes (CreateSparsePointCloudFromPointer); an optional
 *   polygon table (count, indices) for meshes. Invalid points of dense clouds are NaN.
 * - 3x3 matrices and affine transformations {translation[3], matrix[9] row-major}: multiply,
 *   invert, determinant; rotation angles R = Rx(alpha) Ry(beta) Rz(gamma) and roll-pitch-yaw
 *   R = Rz(yaw) Ry(pitch) Rx(roll), in degrees, both ways; scale as M = R diag(scale).
 * - transform (affine or 4x4 H, divided by w'), scale, crop (box, plane, frustum), downsample,
 *   duplicate, convert, shrink, dense <-> sparse; bounding box, centre of gravity, covariance
 *   (divided by n), least-squares planes (normal with z >= 0, n.p = distance).
 * - calibrators mapping range map pixel (column u, line l, value r) to x, y, z: factors
 *   (u fx, l fy, r fz), matrix H ((x, y, z, w) = H (u, l, r, 1), divided by w), pinhole
 *   (z = r / sz, x = (u - cx) z / fx, y = (l - cy) z / fy) and laser plane homography ((x, z, w)
 *   = H (u, r, 1), divided by w; y = l step; made by libCVMetric through
 *   CVC3DStubCreateLaserPlaneCalibrator); then the laser plane correction and the extrinsic
 *   matrix; pixels equal to the ignore value give NaN points. Calibrators are saved (by
 *   libCVMetric, through CVC3DStubWriteCalibrator) and loaded as a plain text file of
 *   "key values..." lines (see loadCalibrator).
 * - range maps (images of the image core stand-in) from point clouds (highest z per cell),
 *   difference maps, linear gap filling, meshes rastered into dense clouds (nearest z).
 * - point cloud files and memory in one text form, ASCII PLY (written and read back); other
 *   formats are not supported. */
#define _GNU_SOURCE
#include <locale.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "cvobject.h"
#include "cvcimg.h"

enum { DT_F32 = 32 | CVDT_FLOAT | CVDT_SIGNED, DT_F64 = 64 | CVDT_FLOAT | CVDT_SIGNED };
enum { PCF_DOUBLE = 0x1, PCF_W = 0x20, PCF_CONF = 0x40, PCF_WITHCONF = 0x1000, PCF_NOEXTRINSIC = 0x01000000,
       PCF_NOMESH = 0x02000000 };
enum { EXTRA_NONE, EXTRA_W, EXTRA_C };
enum { LAYOUT_LINEAR = 1, LAYOUT_SEPARATEPLANAR, LAYOUT_PLANAR, LAYOUT_INTERLEAVED };
enum { CAL_FACTORS = 1, CAL_LASERPLANE = 2, CAL_MATRIXH = 6, CAL_PINHOLE = 7 };
enum { FMT_PLY = 1 };
#define CAL_TAG 0x33444c43u   /* "CLD3" */
#define MAX_LATTICE (1 << 26)

/* the managed structs, field for field */
typedef struct { double t[3], m[9]; } Affine; /* AffineMatrix3D, classic Transformation */
typedef struct { double x, y, z; } Factors;
typedef struct { double min, max; } Range;
typedef struct { Range x, y, z; } Cuboid;
typedef struct { double n[3], d; } Plane;
typedef struct { double rot[3], scale[3], syx, syz, inclX, inclZ; } AffineParams;
typedef struct __attribute__((packed)) {
  int size;
  double rangeScale;
  int pixelPosition, mirrored, left, top, width, height;
  double reductionX, reductionY;
} SensorSettings;
typedef struct { double background; int maxWidth, maxHeight, method; } GapOptions;

typedef struct Cloud {
  CvObject obj;
  int dt, extra;     /* DT_F32/DT_F64; EXTRA_* fourth value */
  int width, height; /* lattice of a dense cloud, 0 x 0 for a sparse one */
  size_t n;
  uint8_t *base[4];  /* x, y, z, fourth value */
  intptr_t inc[4];
  uint8_t *mem;
  uint32_t *polys;   /* polygon table: count, indices, count, ... */
  size_t polyLen, npolys;
  void (*release)(void *, void *); /* wrapped caller planes */
  void *releaseUser;
} Cloud;

typedef struct {
  CvObject obj;
  unsigned tag;
  int type;
  double p[16];      /* factors fx fy fz | H row-major | fx fy sz cx cy | laser plane H (3 x 3) step */
  Affine extrinsic, correction;
  int hasCorrection, hasParams;
  AffineParams params;
  double ignore;     /* NaN: none */
} Calibrator;

static const Affine IDENTITY = {{0, 0, 0}, {1, 0, 0, 0, 1, 0, 0, 0, 1}};

/* the C number format (a decimal point whatever the program's locale), for uselocale */
static locale_t cNumbers(void) {
  static locale_t c;
  if (!c) c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);
  return c;
}

/* ---- objects ---- */

static void destroyCloud(CvObject *o) {
  Cloud *c = (Cloud *)o;
  if (c->release) c->release(c->base[0], c->releaseUser);
  free(c->mem);
  free(c->polys);
  free(c);
}

static Cloud *asCloud(void *h) {
  if (cvobj_is(h, CVOBJ_KIND_POINTCLOUD)) return h;
  CvStubSetError(E_WRONGOBJ, "%p is no point cloud", h);
  return NULL;
}

static Calibrator *asCal(void *h) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((Calibrator *)h)->tag == CAL_TAG) return h;
  CvStubSetError(E_WRONGOBJ, "%p is no calibrator", h);
  return NULL;
}

static int dtOf(int flags) { return flags & PCF_DOUBLE ? DT_F64 : DT_F32; }
static int extraOf(int flags) { return flags & PCF_W ? EXTRA_W : flags & (PCF_CONF | PCF_WITHCONF) ? EXTRA_C : EXTRA_NONE; }

/* a cloud of n interleaved points (zero), dense when width > 0 */
static Cloud *newCloud(int dt, int extra, int width, int height, size_t n) {
  if (width > 0) n = (size_t)width * height;
  if ((width < 0 || height < 0 || (width > 0) != (height > 0)) || n > (size_t)1 << 31) {
    CvStubSetError(E_PARAMETER, "invalid point cloud size %d x %d, %zu points", width, height, n);
    return NULL;
  }
  int es = dt == DT_F64 ? 8 : 4, nc = extra ? 4 : 3;
  Cloud *c = cvobj_alloc(sizeof(Cloud), CVOBJ_KIND_POINTCLOUD, destroyCloud);
  if (c) c->mem = calloc(n ? n : 1, (size_t)es * nc);
  if (!c || !c->mem) {
    free(c);
    CvStubSetError(E_MEMORY, "out of memory for %zu points", n);
    return NULL;
  }
  c->dt = dt, c->extra = extra, c->width = width, c->height = height, c->n = n;
  for (int k = 0; k < nc; k++) c->base[k] = c->mem + k * es, c->inc[k] = es * nc;
  return c;
}

static int putOut(void *obj, void **out) {
  if (!out) {
    if (obj) ReleaseObject(&obj);
    return CvStubSetError(E_PARAMETER, "no output address");
  }
  *out = obj;
  return obj ? 0 : CvStubGetError(NULL);
}

static double rd(const Cloud *c, int k, size_t i) {
  const uint8_t *p = c->base[k] + (intptr_t)i * c->inc[k];
  if (c->dt == DT_F32) { float f; memcpy(&f, p, 4); return f; }
  double d; memcpy(&d, p, 8); return d;
}

static void wr(Cloud *c, int k, size_t i, double v) {
  uint8_t *p = c->base[k] + (intptr_t)i * c->inc[k];
  if (c->dt == DT_F32) { float f = (float)v; memcpy(p, &f, 4); } else memcpy(p, &v, 8);
}

/* point i as x, y, z and the fourth value (1 without one) */
static void getP(const Cloud *c, size_t i, double p[4]) {
  for (int k = 0; k < 3; k++) p[k] = rd(c, k, i);
  p[3] = c->extra ? rd(c, 3, i) : 1;
}

static void putP(Cloud *c, size_t i, const double p[4]) {
  for (int k = 0; k < 3; k++) wr(c, k, i, p[k]);
  if (c->extra) wr(c, 3, i, p[3]);
}

static int valid(const double *p) { return isfinite(p[0]) && isfinite(p[1]) && isfinite(p[2]); }

static size_t countValid(const Cloud *c) {
  size_t k = 0;
  double p[4];
  for (size_t i = 0; i < c->n; i++) getP(c, i, p), k += valid(p);
  return k;
}

static int copyPolys(Cloud *d, const Cloud *s) {
  if (!s->polys || d->n != s->n) return 1;
  d->polys = malloc(s->polyLen * sizeof(uint32_t));
  if (!d->polys) return 0;
  memcpy(d->polys, s->polys, s->polyLen * sizeof(uint32_t));
  d->polyLen = s->polyLen, d->npolys = s->npolys;
  return 1;
}

/* ---- creation and access ---- */

int CVC3DCreateDensePointCloud(int width, int height, int flags, void **pointCloud) {
  if (width < 1 || height < 1) return CvStubSetError(E_PARAMETER, "invalid lattice %d x %d", width, height);
  return putOut(newCloud(dtOf(flags), extraOf(flags), width, height, 0), pointCloud);
}

int CVC3DCreateSparsePointCloud(int64_t numPoints, int flags, void **pointCloud) {
  if (numPoints < 0) return CvStubSetError(E_PARAMETER, "invalid number of points %lld", (long long)numPoints);
  return putOut(newCloud(dtOf(flags), extraOf(flags), 0, 0, (size_t)numPoints), pointCloud);
}

/* planes: x, y, z and optionally w; the low word of datatype is the coordinate type */
int CVC3DCreateSparsePointCloudFromPointer(void **planes, int numPlanes, int datatype, int64_t numPoints,
                                           const intptr_t *incs, void (*release)(void *, void *), void *priv,
                                           void **pointCloud) {
  int dt = datatype & 0xFFFF;
  if (!planes || !incs || (numPlanes != 3 && numPlanes != 4) || (dt != DT_F32 && dt != DT_F64) || numPoints < 0)
    return CvStubSetError(E_PARAMETER, "unsupported planes (%d planes of type %d)", numPlanes, dt);
  Cloud *c = cvobj_alloc(sizeof(Cloud), CVOBJ_KIND_POINTCLOUD, destroyCloud);
  if (!c) return CvStubSetError(E_MEMORY, "out of memory");
  c->dt = dt, c->extra = numPlanes == 4 ? EXTRA_W : EXTRA_NONE, c->n = (size_t)numPoints;
  for (int k = 0; k < numPlanes; k++) c->base[k] = planes[k], c->inc[k] = incs[k];
  c->release = release, c->releaseUser = priv;
  return putOut(c, pointCloud);
}

int CVC3DPointCloudGetDatatype(void *pointCloud, int *datatype) {
  Cloud *c = asCloud(pointCloud);
  if (!c || !datatype) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  *datatype = c->dt;
  return 0;
}

int CVC3DPointCloudGetNumPoints(void *pointCloud, int64_t *numPoints) {
  Cloud *c = asCloud(pointCloud);
  if (!c || !numPoints) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  *numPoints = (int64_t)c->n;
  return 0;
}

/* fails for sparse clouds: that is how the callers tell dense from sparse */
int CVC3DPointCloudGetLatticeSize(void *pointCloud, int *width, int *height) {
  Cloud *c = asCloud(pointCloud);
  if (!c) return E_WRONGOBJ;
  if (!c->width) return CvStubSetError(E_NOTSUPPORTED, "a sparse point cloud has no lattice");
  if (width) *width = c->width;
  if (height) *height = c->height;
  return 0;
}

int CVC3DPointCloudAnalyzeLayout(void *pointCloud, int *layout) {
  Cloud *c = asCloud(pointCloud);
  if (!c || !layout) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  int nc = c->extra ? 4 : 3, es = c->dt == DT_F64 ? 8 : 4, adjacent = 1, packed = 1, planar = 1;
  for (int k = 0; k < nc; k++) {
    adjacent &= c->inc[k] == c->inc[0] && c->base[k] == c->base[0] + k * es;
    packed &= c->inc[k] == es;
    planar &= c->base[k] == c->base[0] + (intptr_t)k * es * (intptr_t)c->n;
  }
  *layout = adjacent ? LAYOUT_INTERLEAVED : packed ? (planar ? LAYOUT_PLANAR : LAYOUT_SEPARATEPLANAR) : LAYOUT_LINEAR;
  return 0;
}

int CVC3DPointCloudGetPointComponentsPointers(void *pointCloud, void **xs, intptr_t *xInc, void **ys, intptr_t *yInc,
                                              void **zs, intptr_t *zInc, void **ws, intptr_t *wInc, size_t *numPoints) {
  Cloud *c = asCloud(pointCloud);
  if (!c || !xs || !xInc || !ys || !yInc || !zs || !zInc || !ws || !wInc || !numPoints)
    return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  *xs = c->base[0], *xInc = c->inc[0], *ys = c->base[1], *yInc = c->inc[1], *zs = c->base[2], *zInc = c->inc[2];
  *ws = c->extra == EXTRA_W ? c->base[3] : NULL, *wInc = c->extra == EXTRA_W ? c->inc[3] : 0;
  *numPoints = c->n;
  return 0;
}

/* the interleaved point array of the asked type (extra EXTRA_*), if the cloud is laid out so */
static int pointsPointer(void *pointCloud, int dt, int extra, void **points, size_t *numPoints) {
  Cloud *c = asCloud(pointCloud);
  if (!points || !numPoints) return CvStubSetError(E_PARAMETER, "no output address");
  *points = NULL, *numPoints = 0;
  if (!c) return E_WRONGOBJ;
  int layout = 0, nc = extra ? 4 : 3, es = dt == DT_F64 ? 8 : 4;
  CVC3DPointCloudAnalyzeLayout(c, &layout);
  if (c->dt != dt || c->extra != extra || layout != LAYOUT_INTERLEAVED || c->inc[0] != nc * es)
    return CvStubSetError(E_DATATYPE, "the point cloud holds no points of this type");
  *points = c->base[0], *numPoints = c->n;
  return 0;
}

int CVC3DPointCloudGetPointFsPointer(void *pc, void **p, size_t *n) { return pointsPointer(pc, DT_F32, EXTRA_NONE, p, n); }
int CVC3DPointCloudGetPointDsPointer(void *pc, void **p, size_t *n) { return pointsPointer(pc, DT_F64, EXTRA_NONE, p, n); }
int CVC3DPointCloudGetPointHFsPointer(void *pc, void **p, size_t *n) { return pointsPointer(pc, DT_F32, EXTRA_W, p, n); }
int CVC3DPointCloudGetPointHDsPointer(void *pc, void **p, size_t *n) { return pointsPointer(pc, DT_F64, EXTRA_W, p, n); }
int CVC3DPointCloudGetPointCFsPointer(void *pc, void **p, size_t *n) { return pointsPointer(pc, DT_F32, EXTRA_C, p, n); }
int CVC3DPointCloudGetPointCDsPointer(void *pc, void **p, size_t *n) { return pointsPointer(pc, DT_F64, EXTRA_C, p, n); }

int CVC3DPointCloudGetPointsConfidencePointer(void *pointCloud, void **conf, intptr_t *increment, int *datatype) {
  Cloud *c = asCloud(pointCloud);
  if (!c || !conf || !increment || !datatype) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  if (c->extra != EXTRA_C) return CvStubSetError(E_NOTPRESENT, "the point cloud has no confidence");
  *conf = c->base[3], *increment = c->inc[3], *datatype = c->dt;
  return 0;
}

/* no table: NULL and 0 polygons */
int CVC3DPointCloudGetPolygonTable(void *pointCloud, uint32_t **table, int64_t *numPolygons) {
  Cloud *c = asCloud(pointCloud);
  if (!c || !table || !numPolygons) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  *table = c->polys, *numPolygons = (int64_t)c->npolys;
  return 0;
}

/* ---- matrices (3x3 row-major) and affine transformations ---- */

static void mul3(const double *a, const double *b, double *r) {
  double t[9];
  for (int i = 0; i < 3; i++)
    for (int j = 0; j < 3; j++) t[3 * i + j] = a[3 * i] * b[j] + a[3 * i + 1] * b[3 + j] + a[3 * i + 2] * b[6 + j];
  memcpy(r, t, sizeof t);
}

static void mulVec3(const double *m, const double *v, double *r) {
  double t[3];
  for (int i = 0; i < 3; i++) t[i] = m[3 * i] * v[0] + m[3 * i + 1] * v[1] + m[3 * i + 2] * v[2];
  memcpy(r, t, sizeof t);
}

static double det3(const double *a) {
  return a[0] * (a[4] * a[8] - a[5] * a[7]) - a[1] * (a[3] * a[8] - a[5] * a[6]) + a[2] * (a[3] * a[7] - a[4] * a[6]);
}

static int inv3(const double *a, double *r) {
  double d = det3(a), t[9];
  if (!isfinite(d) || fabs(d) < 1e-300) return CvStubSetError(E_PARAMETER, "the matrix is singular");
  t[0] = a[4] * a[8] - a[5] * a[7], t[1] = a[2] * a[7] - a[1] * a[8], t[2] = a[1] * a[5] - a[2] * a[4];
  t[3] = a[5] * a[6] - a[3] * a[8], t[4] = a[0] * a[8] - a[2] * a[6], t[5] = a[2] * a[3] - a[0] * a[5];
  t[6] = a[3] * a[7] - a[4] * a[6], t[7] = a[1] * a[6] - a[0] * a[7], t[8] = a[0] * a[4] - a[1] * a[3];
  for (int i = 0; i < 9; i++) r[i] = t[i] / d;
  return 0;
}

/* rotation by deg degrees about axis 0 (x), 1 (y) or 2 (z) */
static void rot(int axis, double deg, double *r) {
  double c = cos(deg * M_PI / 180), s = sin(deg * M_PI / 180);
  int i = (axis + 1) % 3, j = (axis + 2) % 3;
  memset(r, 0, 9 * sizeof(double));
  r[4 * axis] = 1, r[4 * i] = c, r[4 * j] = c, r[3 * i + j] = -s, r[3 * j + i] = s;
}

/* R = R_a0(d0) R_a1(d1) R_a2(d2) */
static void rot3(int a0, double d0, int a1, double d1, int a2, double d2, double *r) {
  double m[9];
  rot(a0, d0, r), rot(a1, d1, m), mul3(r, m, r), rot(a2, d2, m), mul3(r, m, r);
}

static double deg(double rad) { return rad * 180 / M_PI; }

/* alpha, beta, gamma of R = Rx(alpha) Ry(beta) Rz(gamma) */
static void anglesOf(const double *r, double *a, double *b, double *c) {
  *b = deg(asin(fmax(-1, fmin(1, r[2]))));
  if (hypot(r[0], r[1]) > 1e-12) *a = deg(atan2(-r[5], r[8])), *c = deg(atan2(-r[1], r[0]));
  else *a = deg(atan2(r[7], r[4])), *c = 0; /* gimbal lock: all about x */
}

int CVC3DRotationMatrixFromRotationAngles(double alpha, double beta, double gamma, double *r) {
  if (!r) return CvStubSetError(E_PARAMETER, "no output matrix");
  rot3(0, alpha, 1, beta, 2, gamma, r);
  return 0;
}

int CVC3DRotationAnglesFromRotationMatrix(const double *r, double *alpha, double *beta, double *gamma) {
  if (!r || !alpha || !beta || !gamma) return CvStubSetError(E_PARAMETER, "no matrix or output address");
  anglesOf(r, alpha, beta, gamma);
  return 0;
}

int CVC3DRotationMatrixFromRollPitchYaw(double roll, double pitch, double yaw, double *r) {
  if (!r) return CvStubSetError(E_PARAMETER, "no output matrix");
  rot3(2, yaw, 1, pitch, 0, roll, r);
  return 0;
}

int CVC3DRollPitchYawFromRotationMatrix(const double *r, double *roll, double *pitch, double *yaw) {
  if (!r || !roll || !pitch || !yaw) return CvStubSetError(E_PARAMETER, "no matrix or output address");
  *pitch = deg(asin(fmax(-1, fmin(1, -r[6]))));
  if (hypot(r[0], r[3]) > 1e-12) *roll = deg(atan2(r[7], r[8])), *yaw = deg(atan2(r[3], r[0]));
  else *roll = deg(atan2(-r[5], r[4])), *yaw = 0;
  return 0;
}

int CVC3DMatrixFromRotationAnglesScale(double alpha, double beta, double gamma, Factors scale, double *m) {
  if (!m) return CvStubSetError(E_PARAMETER, "no output matrix");
  rot3(0, alpha, 1, beta, 2, gamma, m);
  for (int i = 0; i < 3; i++) m[3 * i] *= scale.x, m[3 * i + 1] *= scale.y, m[3 * i + 2] *= scale.z;
  return 0;
}

/* M = R diag(s): R from the columns of M by Gram-Schmidt (third = first x second), s_i = r_i . m_i;
 * returns the Frobenius norm of M - R diag(s) */
static double splitScale(const double *m, double *r, Factors *s) {
  double c[3][3], *sv[3] = {&s->x, &s->y, &s->z}, err = 0;
  for (int j = 0; j < 3; j++)
    for (int i = 0; i < 3; i++) c[j][i] = m[3 * i + j];
  for (int j = 0; j < 2; j++) {
    for (int k = 0; k < j; k++) {
      double d = c[j][0] * c[k][0] + c[j][1] * c[k][1] + c[j][2] * c[k][2];
      for (int i = 0; i < 3; i++) c[j][i] -= d * c[k][i];
    }
    double l = sqrt(c[j][0] * c[j][0] + c[j][1] * c[j][1] + c[j][2] * c[j][2]);
    for (int i = 0; i < 3; i++) c[j][i] = l > 0 ? c[j][i] / l : 0;
  }
  c[2][0] = c[0][1] * c[1][2] - c[0][2] * c[1][1];
  c[2][1] = c[0][2] * c[1][0] - c[0][0] * c[1][2];
  c[2][2] = c[0][0] * c[1][1] - c[0][1] * c[1][0];
  for (int j = 0; j < 3; j++) {
    *sv[j] = c[j][0] * m[j] + c[j][1] * m[3 + j] + c[j][2] * m[6 + j];
    for (int i = 0; i < 3; i++) r[3 * i + j] = c[j][i], err += pow(m[3 * i + j] - c[j][i] * *sv[j], 2);
  }
  return sqrt(err);
}

int CVC3DRotationAnglesScaleFromMatrix(const double *m, double *alpha, double *beta, double *gamma, Factors *scale) {
  double r[9];
  if (!m || !alpha || !beta || !gamma || !scale) return CvStubSetError(E_PARAMETER, "no matrix or output address");
  double err = splitScale(m, r, scale), norm = sqrt(m[0] * m[0] + m[4] * m[4] + m[8] * m[8] + 1e-300);
  if (err > 1e-9 * norm) return CvStubSetError(E_PARAMETER, "the matrix is no rotation with scale (off by %g)", err);
  anglesOf(r, alpha, beta, gamma);
  return 0;
}

int CVC3DRotationAnglesScaleFromMatrixApproximation(const double *m, double *alpha, double *beta, double *gamma,
                                                     Factors *scale, double *precision) {
  double r[9];
  if (!m || !alpha || !beta || !gamma || !scale || !precision) return CvStubSetError(E_PARAMETER, "no matrix or output address");
  *precision = splitScale(m, r, scale);
  anglesOf(r, alpha, beta, gamma);
  return 0;
}

int CVC3DMultiplyMatrices(const double *a, const double *b, double *r) {
  if (!a || !b || !r) return CvStubSetError(E_PARAMETER, "no matrix");
  mul3(a, b, r);
  return 0;
}

int CVC3DInvertMatrix(const double *a, double *aInv) {
  return a && aInv ? inv3(a, aInv) : CvStubSetError(E_PARAMETER, "no matrix");
}

int CVC3DMatrixDeterminant(const double *a, double *determinant) {
  if (!a || !determinant) return CvStubSetError(E_PARAMETER, "no matrix");
  *determinant = det3(a);
  return 0;
}

static void affMul(const Affine *a, const Affine *b, Affine *r) {
  Affine t;
  mul3(a->m, b->m, t.m), mulVec3(a->m, b->t, t.t);
  for (int i = 0; i < 3; i++) t.t[i] += a->t[i];
  *r = t;
}

static void affApply(const Affine *a, double *p) {
  mulVec3(a->m, p, p);
  for (int i = 0; i < 3; i++) p[i] += a->t[i];
}

int CVC3DMultiplyTransformations(const Affine *a, const Affine *b, Affine *r) {
  if (!a || !b || !r) return CvStubSetError(E_PARAMETER, "no transformation");
  affMul(a, b, r);
  return 0;
}

int CVC3DInvertTransformation(const Affine *a, Affine *aInv) {
  Affine t;
  if (!a || !aInv) return CvStubSetError(E_PARAMETER, "no transformation");
  int r = inv3(a->m, t.m);
  if (r) return r;
  mulVec3(t.m, a->t, t.t);
  for (int i = 0; i < 3; i++) t.t[i] = -t.t[i];
  *aInv = t;
  return 0;
}

int CVC3DTransformationDeterminant(const Affine *a, double *determinant) {
  return a ? CVC3DMatrixDeterminant(a->m, determinant) : CvStubSetError(E_PARAMETER, "no transformation");
}

/* the rotation turning the plane's normal into +z, moved so that the plane becomes z = 0 */
int CVC3DAlignToXYPlane(const Plane *plane, Affine *trafo) {
  double l = plane ? sqrt(plane->n[0] * plane->n[0] + plane->n[1] * plane->n[1] + plane->n[2] * plane->n[2]) : 0;
  if (!trafo || !(l > 0)) return CvStubSetError(E_PARAMETER, "no plane or no normal");
  double n[3] = {plane->n[0] / l, plane->n[1] / l, plane->n[2] / l}, v[3] = {n[1], -n[0], 0}; /* n x z */
  double s2 = v[0] * v[0] + v[1] * v[1], c = n[2];
  *trafo = IDENTITY;
  double *m = trafo->m;
  if (s2 < 1e-24) {
    if (c < 0) m[4] = m[8] = -1; /* half a turn about x */
  } else {
    double k[9] = {0, -v[2], v[1], v[2], 0, -v[0], -v[1], v[0], 0}, k2[9];
    mul3(k, k, k2);
    for (int i = 0; i < 9; i++) m[i] += k[i] + k2[i] * (1 - c) / s2;
  }
  trafo->t[2] = -plane->d;
  return 0;
}

/* ---- transform, scale, convert, duplicate ---- */

/* a new cloud shaped like s (dense with its lattice or sparse with n points) */
static Cloud *likeCloud(const Cloud *s, int dt, int extra, int dense, size_t n) {
  return dense ? newCloud(dt, extra, s->width, s->height, 0) : newCloud(dt, extra, 0, 0, n);
}

/* out point i = f(in point i); the fourth value is carried when both clouds have the same kind */
static int mapPoints(const Cloud *in, Cloud *out, void (*f)(double *p, const void *ctx), const void *ctx) {
  if (out->n != in->n) return CvStubSetError(E_PARAMETER, "the clouds differ in size (%zu, %zu points)", in->n, out->n);
  double p[4];
  for (size_t i = 0; i < in->n; i++) {
    getP(in, i, p);
    if (in->extra != out->extra) p[3] = 1;
    if (f) f(p, ctx);
    putP(out, i, p);
  }
  return 0;
}

/* h: 4x4 row-major applied to (x, y, z, 1), divided by w' */
static void applyH(double *p, const void *ctx) {
  const double *h = ctx;
  double q[4];
  for (int i = 0; i < 4; i++) q[i] = h[4 * i] * p[0] + h[4 * i + 1] * p[1] + h[4 * i + 2] * p[2] + h[4 * i + 3];
  for (int i = 0; i < 3; i++) p[i] = q[i] / q[3];
}

static void affToH(const Affine *a, double *h) {
  for (int i = 0; i < 3; i++) memcpy(h + 4 * i, a->m + 3 * i, 3 * sizeof(double)), h[4 * i + 3] = a->t[i];
  h[12] = h[13] = h[14] = 0, h[15] = 1;
}

static void applyScale(double *p, const void *ctx) {
  const Factors *f = ctx;
  p[0] *= f->x, p[1] *= f->y, p[2] *= f->z;
}

/* into the existing cloud pcOut (may be pcIn) or, without one, into a new cloud: sparse, or dense
 * like a dense input with keepKind */
static int mapCloud(void *pcIn, void *pcOut, void **created, int keepKind, void (*f)(double *, const void *),
                    const void *ctx) {
  Cloud *in = asCloud(pcIn), *out = pcOut ? asCloud(pcOut) : NULL;
  if (!in || (pcOut && !out)) return E_WRONGOBJ;
  if (!ctx) return CvStubSetError(E_PARAMETER, "no transformation");
  if (out) return mapPoints(in, out, f, ctx);
  out = likeCloud(in, in->dt, in->extra, keepKind && in->width, in->n);
  int r = out ? mapPoints(in, out, f, ctx) : CvStubGetError(NULL);
  if (!r && !copyPolys(out, in)) r = CvStubSetError(E_MEMORY, "out of memory");
  if (r && out) ReleaseObject((void **)&out);
  return r ? r : putOut(out, created);
}

/* transformed clouds are sparse (the callers take them as SparsePointCloud) */
int CVC3DCreateTransformedPointCloud(void *in, const Affine *a, void **out) {
  double h[16];
  if (a) affToH(a, h);
  return mapCloud(in, NULL, out, 0, applyH, a ? h : NULL);
}

int CVC3DCreateTransformedPointCloudH(void *in, const double *h, void **out) { return mapCloud(in, NULL, out, 0, applyH, h); }

int CVC3DTransformPointCloud(void *in, const Affine *a, void *out) {
  double h[16];
  if (a) affToH(a, h);
  return mapCloud(in, out, NULL, 0, applyH, a ? h : NULL);
}

int CVC3DTransformPointCloudH(void *in, const double *h, void *out) { return mapCloud(in, out, NULL, 0, applyH, h); }

int CVC3DCreateScaledPointCloud(void *in, Factors f, void **out) { return mapCloud(in, NULL, out, 1, applyScale, &f); }

int CVC3DScalePointCloud(void *in, Factors f, void *out) { return mapCloud(in, out, NULL, 1, applyScale, &f); }

static int convert(void *pcIn, int dt, int extra, void **pcOut) {
  Cloud *in = asCloud(pcIn);
  if (!in) return E_WRONGOBJ;
  Cloud *out = likeCloud(in, dt, extra, in->width > 0, in->n);
  if (out && (mapPoints(in, out, NULL, NULL) || !copyPolys(out, in))) {
    ReleaseObject((void **)&out);
    CvStubSetError(E_MEMORY, "out of memory");
  }
  return putOut(out, pcOut);
}

int CVC3DCreateDuplicatePointCloud(void *in, void **out) {
  Cloud *c = asCloud(in);
  return c ? convert(c, c->dt, c->extra, out) : E_WRONGOBJ;
}

int CVC3DCreateConvertedPointCloud(void *in, int flags, void **out) { return convert(in, dtOf(flags), extraOf(flags), out); }

/* ---- crop, downsample, shrink, dense <-> sparse ---- */

typedef int (*Keep)(const double *p, const void *ctx);

/* the valid points that keep() takes: a dense cloud keeps its lattice (the others become NaN)
 * unless toSparse, a sparse one gets only them */
static int filterCloud(void *pcIn, Keep keep, const void *ctx, int toSparse, void **pcOut) {
  Cloud *in = asCloud(pcIn);
  if (!in) return E_WRONGOBJ;
  if (!ctx) return CvStubSetError(E_PARAMETER, "no crop region");
  int dense = in->width && !toSparse;
  size_t k = 0;
  double p[4];
  for (size_t i = 0; !dense && i < in->n; i++) getP(in, i, p), k += valid(p) && keep(p, ctx);
  Cloud *out = likeCloud(in, in->dt, in->extra, dense, k);
  for (size_t i = 0, j = 0; out && i < in->n; i++) {
    getP(in, i, p);
    int take = valid(p) && keep(p, ctx);
    if (dense && !take) p[0] = p[1] = p[2] = NAN;
    if (dense || take) putP(out, j++, p);
  }
  return putOut(out, pcOut);
}

static int inRange(const Range *r, double v) { return v >= r->min && v <= r->max; }

static int inBox(const double *p, const void *ctx) {
  const Cuboid *b = ctx;
  return inRange(&b->x, p[0]) && inRange(&b->y, p[1]) && inRange(&b->z, p[2]);
}

int CVC3DCreateCroppedPointCloud(void *in, const Cuboid *box, void **out) { return filterCloud(in, inBox, box, 0, out); }

/* the pyramid with its apex at the middle of the box's z-min face, opening towards +z with the full
 * angles theta (x) and phi (y), cut by the box */
typedef struct { Cuboid box; double tx, ty; } Frustum;

static int inFrustum(const double *p, const void *ctx) {
  const Frustum *f = ctx;
  double dz = p[2] - f->box.z.min;
  return inBox(p, &f->box) && fabs(p[0] - (f->box.x.min + f->box.x.max) / 2) <= dz * f->tx &&
         fabs(p[1] - (f->box.y.min + f->box.y.max) / 2) <= dz * f->ty;
}

int CVC3DCreateFrustumCroppedPointCloud(void *in, const Cuboid *box, double theta, double phi, void **out) {
  if (!box) return CvStubSetError(E_PARAMETER, "no crop box");
  Frustum f = {*box, tan(theta * M_PI / 360), tan(phi * M_PI / 360)};
  return filterCloud(in, inFrustum, &f, 0, out);
}

/* cropRange 0 removes the points whose signed distance n.p - d lies within the range, 1 those
 * outside it */
typedef struct { double n[3], d; Range r; int outside; } PlaneCrop;

static int planeKeep(const double *p, const void *ctx) {
  const PlaneCrop *c = ctx;
  return inRange(&c->r, c->n[0] * p[0] + c->n[1] * p[1] + c->n[2] * p[2] - c->d) == c->outside;
}

int CVC3DCreatePlaneCroppedPointCloud(void *in, const Plane *plane, const Range *range, int cropRange, void **out) {
  double l = plane ? sqrt(plane->n[0] * plane->n[0] + plane->n[1] * plane->n[1] + plane->n[2] * plane->n[2]) : 0;
  if (!(l > 0) || !range) return CvStubSetError(E_PARAMETER, "no plane or range");
  PlaneCrop c = {{plane->n[0] / l, plane->n[1] / l, plane->n[2] / l}, plane->d, *range, cropRange != 0};
  return filterCloud(in, planeKeep, &c, 0, out);
}

static int anyPoint(const double *p, const void *ctx) { return 1; }

int CVC3DCreateSparseFromDensePointCloud(void *in, void **out) { return filterCloud(in, anyPoint, in, 1, out); }

/* copy of the points (x0 + i step, y0 + j step) of a dense cloud, ow x oh of them */
static Cloud *subLattice(const Cloud *in, int x0, int y0, int step, int ow, int oh) {
  Cloud *out = newCloud(in->dt, in->extra, ow, oh, 0);
  double p[4];
  for (int j = 0; out && j < oh; j++)
    for (int i = 0; i < ow; i++)
      getP(in, (size_t)(y0 + j * step) * in->width + x0 + i * step, p), putP(out, (size_t)j * ow + i, p);
  return out;
}

/* mode 0: every value-th point (dense: of every value-th line); mode 1: value points at random */
int CVC3DCreateDownsampledPointCloud(void *pcIn, int mode, int64_t value, void **pcOut) {
  Cloud *in = asCloud(pcIn);
  if (!in) return E_WRONGOBJ;
  if (value < 1 || (mode != 0 && mode != 1)) return CvStubSetError(E_PARAMETER, "invalid downsampling %d by %lld", mode, (long long)value);
  if (mode == 0 && in->width) {
    int f = value < in->width || value < in->height ? (int)value : 1 + (in->width > in->height ? in->width : in->height);
    return putOut(subLattice(in, 0, 0, f, (in->width + f - 1) / f, (in->height + f - 1) / f), pcOut);
  }
  size_t want = mode ? (value < (int64_t)in->n ? (size_t)value : in->n) : (in->n + value - 1) / value;
  Cloud *out = newCloud(in->dt, in->extra, 0, 0, want);
  uint64_t seed = 0x9E3779B97F4A7C15ull ^ in->n;
  double p[4];
  for (size_t i = 0, j = 0; out && i < in->n && j < want; i++) {
    seed ^= seed << 13, seed ^= seed >> 7, seed ^= seed << 17; /* xorshift */
    /* selection sampling: take i with the chance (still wanted) / (still left) */
    int take = mode ? (double)(seed >> 11) / 0x1p53 * (in->n - i) < want - j : i % value == 0;
    if (take) getP(in, i, p), putP(out, j++, p);
  }
  return putOut(out, pcOut);
}

/* the smallest part of the lattice that holds every valid point */
int CVC3DCreateShrinkedDensePointCloud(void *pcIn, void **pcOut) {
  Cloud *in = asCloud(pcIn);
  if (!in) return E_WRONGOBJ;
  if (!in->width) return CvStubSetError(E_NOTSUPPORTED, "a sparse point cloud has no lattice");
  int x0 = in->width, y0 = in->height, x1 = -1, y1 = -1;
  double p[4];
  for (int y = 0; y < in->height; y++)
    for (int x = 0; x < in->width; x++) {
      getP(in, (size_t)y * in->width + x, p);
      if (valid(p)) x0 = x < x0 ? x : x0, x1 = x > x1 ? x : x1, y0 = y < y0 ? y : y0, y1 = y > y1 ? y : y1;
    }
  if (x1 < 0) return CvStubSetError(E_PARAMETER, "the point cloud has no valid point");
  return putOut(subLattice(in, x0, y0, 1, x1 - x0 + 1, y1 - y0 + 1), pcOut);
}

static int cmpDouble(const void *a, const void *b) {
  double x = *(const double *)a, y = *(const double *)b;
  return x < y ? -1 : x > y;
}

/* the smallest gap between the sorted values, 0 if all are one */
static double gridStep(double *v, size_t n) {
  qsort(v, n, sizeof(double), cmpDouble);
  double tol = 1e-6 * fmax(1, v[n - 1] - v[0]), step = 0;
  for (size_t i = 1; i < n; i++)
    if (v[i] - v[i - 1] > tol && (step == 0 || v[i] - v[i - 1] < step)) step = v[i] - v[i - 1];
  return step;
}

/* the lattice of the x and y grid the points lie on (steps: the smallest gaps); a point whose node
 * is taken already, and an invalid one, is dropped */
int CVC3DConvertSparseToDensePointCloudAutomatic(void *pcIn, void **pcOut, size_t *dropped) {
  Cloud *in = asCloud(pcIn);
  if (!in || !pcOut || !dropped) return in ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  size_t k = countValid(in), m = 0;
  double *xs = malloc((k ? k : 1) * sizeof(double)), *ys = malloc((k ? k : 1) * sizeof(double)), p[4];
  for (size_t i = 0; xs && ys && i < in->n; i++)
    if (getP(in, i, p), valid(p)) xs[m] = p[0], ys[m++] = p[1];
  if (!xs || !ys || !k) {
    free(xs), free(ys);
    return CvStubSetError(k ? E_MEMORY : E_PARAMETER, k ? "out of memory" : "the point cloud has no valid point");
  }
  double dx = gridStep(xs, k), dy = gridStep(ys, k), x0 = xs[0], y0 = ys[0];
  double w = dx > 0 ? floor((xs[k - 1] - x0) / dx + 0.5) + 1 : 1, h = dy > 0 ? floor((ys[k - 1] - y0) / dy + 0.5) + 1 : 1;
  free(xs), free(ys);
  if (w * h > MAX_LATTICE) return CvStubSetError(E_PARAMETER, "the lattice would be too large (%.0f x %.0f)", w, h);
  Cloud *out = newCloud(in->dt, in->extra, (int)w, (int)h, 0);
  if (!out) return CvStubGetError(NULL);
  uint8_t *taken = calloc(out->n, 1);
  double nan[4] = {NAN, NAN, NAN, 1};
  for (size_t i = 0; taken && i < out->n; i++) putP(out, i, nan);
  *dropped = in->n - k;
  for (size_t i = 0; taken && i < in->n; i++) {
    if (getP(in, i, p), !valid(p)) continue;
    size_t c = (size_t)(dy > 0 ? floor((p[1] - y0) / dy + 0.5) : 0) * out->width + (size_t)(dx > 0 ? floor((p[0] - x0) / dx + 0.5) : 0);
    if (taken[c]) ++*dropped; else taken[c] = 1, putP(out, c, p);
  }
  if (!taken) ReleaseObject((void **)&out), CvStubSetError(E_MEMORY, "out of memory");
  free(taken);
  return putOut(out, pcOut);
}

/* ---- bounding box, centre, covariance, planes ---- */

/* sums of the valid points (of box if given): count, sum of x, y, z and of their products */
typedef struct { double n, s[3], ss[9]; } Moments;

static void addPoint(Moments *m, const double *p) {
  m->n++;
  for (int i = 0; i < 3; i++) {
    m->s[i] += p[i];
    for (int j = 0; j < 3; j++) m->ss[3 * i + j] += p[i] * p[j];
  }
}

static int cloudMoments(void *pc, const Cuboid *box, Moments *m) {
  Cloud *c = asCloud(pc);
  if (!c) return E_WRONGOBJ;
  memset(m, 0, sizeof *m);
  double p[4];
  for (size_t i = 0; i < c->n; i++)
    if (getP(c, i, p), valid(p) && (!box || inBox(p, box))) addPoint(m, p);
  return m->n > 0 ? 0 : CvStubSetError(E_PARAMETER, "no valid point");
}

static void covariance(const Moments *m, double *cov) {
  for (int i = 0; i < 9; i++) cov[i] = m->ss[i] / m->n - m->s[i / 3] * m->s[i % 3] / (m->n * m->n);
}

int CVC3DPointCloudCalculateBoundingBox(void *pc, Cuboid *box) {
  Cloud *c = asCloud(pc);
  if (!c || !box) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  double lo[3] = {INFINITY, INFINITY, INFINITY}, hi[3] = {-INFINITY, -INFINITY, -INFINITY}, p[4];
  for (size_t i = 0; i < c->n; i++)
    if (getP(c, i, p), valid(p))
      for (int k = 0; k < 3; k++) lo[k] = fmin(lo[k], p[k]), hi[k] = fmax(hi[k], p[k]);
  if (lo[0] > hi[0]) return CvStubSetError(E_PARAMETER, "no valid point");
  *box = (Cuboid){{lo[0], hi[0]}, {lo[1], hi[1]}, {lo[2], hi[2]}};
  return 0;
}

int CVC3DPointCloudCalculateCenterOfGravity(void *pc, double *center) {
  Moments m;
  int r = center ? cloudMoments(pc, NULL, &m) : CvStubSetError(E_PARAMETER, "no output address");
  for (int i = 0; !r && i < 3; i++) center[i] = m.s[i] / m.n;
  return r;
}

int CVC3DPointCloudCalculateCovarianceMatrix(void *pc, double *cov) {
  Moments m;
  int r = cov ? cloudMoments(pc, NULL, &m) : CvStubSetError(E_PARAMETER, "no output address");
  if (!r) covariance(&m, cov);
  return r;
}

/* x[k stride], y[k stride] (k < 3) turned by the angle of cosine c and sine s */
static void turn(double *x, double *y, int stride, double c, double s) {
  for (int k = 0; k < 3 * stride; k += stride) {
    double a = x[k], b = y[k];
    x[k] = c * a - s * b, y[k] = s * a + c * b;
  }
}

/* least-squares plane: the normal is the eigenvector of the smallest eigenvalue of the covariance
 * (Jacobi rotations), turned to z >= 0; distance = normal . centre */
static int planeOf(const Moments *m, Plane *plane) {
  if (!plane) return CvStubSetError(E_PARAMETER, "no output address");
  if (m->n < 3) return CvStubSetError(E_PARAMETER, "a plane needs three points, not %.0f", m->n);
  double a[9], v[9] = {1, 0, 0, 0, 1, 0, 0, 0, 1};
  covariance(m, a);
  for (int sweep = 0; sweep < 50; sweep++)
    for (int p = 0; p < 2; p++)
      for (int q = p + 1; q < 3; q++) {
        if (fabs(a[3 * p + q]) < 1e-300) continue;
        double th = (a[4 * q] - a[4 * p]) / (2 * a[3 * p + q]);
        double t = (th >= 0 ? 1 : -1) / (fabs(th) + sqrt(th * th + 1)), c = 1 / sqrt(t * t + 1), s = t * c;
        turn(a + p, a + q, 3, c, s), turn(a + 3 * p, a + 3 * q, 1, c, s), turn(v + p, v + q, 3, c, s); /* J^T a J, v J */
      }
  int k = a[0] <= a[4] && a[0] <= a[8] ? 0 : a[4] <= a[8] ? 1 : 2;
  double n[3] = {v[k], v[3 + k], v[6 + k]};
  double sign = n[2] < 0 || (n[2] == 0 && (n[1] < 0 || (n[1] == 0 && n[0] < 0))) ? -1 : 1;
  plane->d = 0;
  for (int i = 0; i < 3; i++) plane->n[i] = sign * n[i], plane->d += plane->n[i] * m->s[i] / m->n;
  return 0;
}

int CVC3DPointCloudCalculatePlaneFromCuboid(void *pc, const Cuboid *aoi, Plane *plane) {
  Moments m;
  int r = aoi ? cloudMoments(pc, aoi, &m) : CvStubSetError(E_PARAMETER, "no area of interest");
  return r ? r : planeOf(&m, plane);
}

static int planeOfArray(const void *points, size_t n, int dbl, Plane *plane) {
  Moments m = {0};
  for (size_t i = 0; points && i < n; i++) {
    double p[3];
    for (int k = 0; k < 3; k++) p[k] = dbl ? ((const double *)points)[3 * i + k] : ((const float *)points)[3 * i + k];
    if (valid(p)) addPoint(&m, p);
  }
  return planeOf(&m, plane);
}

int CVC3DCalculatePlaneFromPointFs(const float *points, size_t n, Plane *plane) { return planeOfArray(points, n, 0, plane); }
int CVC3DCalculatePlaneFromPointDs(const double *points, size_t n, Plane *plane) { return planeOfArray(points, n, 1, plane); }

/* ---- calibrators ---- */

static Calibrator *newCal(int type, const double *p, int np) {
  Calibrator *c = cvobj_alloc(sizeof(Calibrator), CVOBJ_KIND_OTHER, NULL);
  if (!c) {
    CvStubSetError(E_MEMORY, "out of memory");
    return NULL;
  }
  c->tag = CAL_TAG, c->type = type, c->extrinsic = c->correction = IDENTITY, c->ignore = NAN;
  memcpy(c->p, p, np * sizeof(double));
  return c;
}

int CVC3DCreateFactorsCalibrator(Factors f, void **calibrator) {
  return putOut(newCal(CAL_FACTORS, (double[]){f.x, f.y, f.z}, 3), calibrator);
}

int CVC3DCreateMatrixHCalibrator(const double *m, void **calibrator) {
  if (!m) return CvStubSetError(E_PARAMETER, "no matrix");
  return putOut(newCal(CAL_MATRIXH, m, 16), calibrator);
}

int CVC3DCreatePinholeCameraCalibrator(double fx, double fy, double sz, double cx, double cy, void **calibrator) {
  if (fx == 0 || fy == 0 || sz == 0) return CvStubSetError(E_PARAMETER, "focal lengths and z divisor must not be 0");
  return putOut(newCal(CAL_PINHOLE, (double[]){fx, fy, sz, cx, cy}, 5), calibrator);
}

/* for libCVMetric's AQS-12 calibration: h maps (column, range, 1) to (x, z, w), step is y per line */
int CVC3DStubCreateLaserPlaneCalibrator(const double *h, double step, void **calibrator) {
  double p[10];
  if (!h) return CvStubSetError(E_PARAMETER, "no homography");
  memcpy(p, h, 9 * sizeof(double)), p[9] = step;
  return putOut(newCal(CAL_LASERPLANE, p, 10), calibrator);
}

int CVC3DGetCalibratorType(void *calibrator, int *type) {
  Calibrator *c = asCal(calibrator);
  if (!c || !type) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  *type = c->type;
  return 0;
}

static int affineGet(void *calibrator, int which, Affine *a) {
  Calibrator *c = asCal(calibrator);
  if (!c || !a) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  if (which && !c->hasCorrection) return CvStubSetError(E_NOTPRESENT, "no laser plane correction is set");
  *a = which ? c->correction : c->extrinsic;
  return 0;
}

int CVC3DCalibratorGetExtrinsicMatrix(void *c, Affine *a) { return affineGet(c, 0, a); }
int CVC3DCalibratorGetCorrectionOfLaserPlaneInclination(void *c, Affine *a) { return affineGet(c, 1, a); }

int CVC3DCalibratorSetExtrinsicMatrix(void *calibrator, const Affine *a) {
  Calibrator *c = asCal(calibrator);
  if (!c || !a) return c ? CvStubSetError(E_PARAMETER, "no matrix") : E_WRONGOBJ;
  c->extrinsic = *a;
  return 0;
}

int CVC3DCalibratorSetCorrectionOfLaserPlaneInclination(void *calibrator, Affine a) {
  Calibrator *c = asCal(calibrator);
  if (!c) return E_WRONGOBJ;
  c->correction = a, c->hasCorrection = 1, c->hasParams = 0;
  return 0;
}

int CVC3DCalibratorGetCorrectionOfLaserPlaneInclinationParameters(void *calibrator, Affine *a, AffineParams *params) {
  Calibrator *c = asCal(calibrator);
  if (!c || !a || !params) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  if (!c->hasParams) return CvStubSetError(E_NOTPRESENT, "no laser plane correction parameters are set");
  *a = c->correction, *params = c->params;
  return 0;
}

int CVC3DCalibratorSetCorrectionOfLaserPlaneInclinationParameters(void *calibrator, Affine a, AffineParams params) {
  Calibrator *c = asCal(calibrator);
  if (!c) return E_WRONGOBJ;
  c->correction = a, c->params = params, c->hasCorrection = c->hasParams = 1;
  return 0;
}

int CVC3DCalibratorSetRangeMapIgnoreValue(void *calibrator, double value) {
  Calibrator *c = asCal(calibrator);
  if (!c) return E_WRONGOBJ;
  c->ignore = value;
  return 0;
}

int CVC3DCalibratorGetRangeMapIgnoreValue(void *calibrator, double *value) {
  Calibrator *c = asCal(calibrator);
  if (!c || !value) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  *value = c->ignore;
  return 0;
}

static const SensorSettings DEFAULT_SETTINGS = {sizeof(SensorSettings), 1, 0, 0, 0, 0, 0, 0, 1, 1};

/* the settings a range map is taken with by default; the encoder step is the line factor */
int CVC3DCalibratorGetSettings(void *calibrator, SensorSettings *settings, double *encoderStep) {
  Calibrator *c = asCal(calibrator);
  if (!c || !settings || !encoderStep) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  *settings = DEFAULT_SETTINGS, *encoderStep = c->type == CAL_FACTORS ? c->p[1] : c->type == CAL_LASERPLANE ? c->p[9] : 1;
  return 0;
}

/* sensor column u, line l, value r to x, y, z */
static void calMap(const Calibrator *c, double u, double l, double r, double *p) {
  const double *k = c->p;
  if (c->type == CAL_FACTORS) {
    p[0] = u * k[0], p[1] = l * k[1], p[2] = r * k[2];
  } else if (c->type == CAL_MATRIXH) {
    double v[4] = {u, l, r, 1}, q[4];
    for (int i = 0; i < 4; i++) q[i] = k[4 * i] * v[0] + k[4 * i + 1] * v[1] + k[4 * i + 2] * v[2] + k[4 * i + 3];
    for (int i = 0; i < 3; i++) p[i] = q[i] / q[3];
  } else if (c->type == CAL_LASERPLANE) {
    double w = k[6] * u + k[7] * r + k[8];
    p[0] = (k[0] * u + k[1] * r + k[2]) / w, p[1] = l * k[9], p[2] = (k[3] * u + k[4] * r + k[5]) / w;
  } else {
    p[2] = r / k[2], p[0] = (u - k[3]) * p[2] / k[0], p[1] = (l - k[4]) * p[2] / k[1];
  }
}

/* A dense cloud of the range map's size. With settings the column is left + x * reductionX, the
 * line y * encoderStep and the value value * rangeScale * reductionY (+ top for relative pixel
 * positions), mirrored within the map as set. */
static int rangeMapToCloud(void *image, const Calibrator *cal, int flags, const SensorSettings *s, double encoderStep,
                           void **pointCloud) {
  if (!IsImage(image)) return CvStubSetError(E_NOIMAGE, "%p is no range map", image);
  int w = ImageWidth(image), h = ImageHeight(image);
  Cloud *c = newCloud(dtOf(flags), extraOf(flags), w, h, 0);
  for (int y = 0; c && y < h; y++)
    for (int x = 0; x < w; x++) {
      double v = CvStubGetPixel(image, 0, x, y), raw = v, p[4] = {NAN, NAN, NAN, 1}, u = x, l = y;
      if (s) {
        u = s->left + (s->mirrored & 1 ? w - 1 - x : x) * s->reductionX, l = (s->mirrored & 2 ? h - 1 - y : y) * encoderStep;
        v = v * s->rangeScale * s->reductionY + (s->pixelPosition ? s->top : 0);
      }
      if (raw != cal->ignore) {
        calMap(cal, u, l, v, p);
        if (cal->hasCorrection) affApply(&cal->correction, p);
        if (!(flags & PCF_NOEXTRINSIC)) affApply(&cal->extrinsic, p);
      }
      putP(c, (size_t)y * w + x, p);
    }
  return putOut(c, pointCloud);
}

int CVC3DCreateDensePointCloudFromRangeMap(void *image, Factors f, int flags, void **pointCloud) {
  Calibrator cal = {.type = CAL_FACTORS, .p = {f.x, f.y, f.z}, .extrinsic = IDENTITY, .ignore = NAN};
  return rangeMapToCloud(image, &cal, flags, NULL, 0, pointCloud);
}

int CVC3DCreateCalibratedPointCloudFromRangeMap(void *image, void *calibrator, int flags, void **pointCloud) {
  Calibrator *c = asCal(calibrator);
  return c ? rangeMapToCloud(image, c, flags, NULL, 0, pointCloud) : E_WRONGOBJ;
}

int CVC3DCreateCalibratedPointCloudFromRangeMapWithSettings(void *image, void *calibrator, const SensorSettings *settings,
                                                            double encoderStep, int flags, void **pointCloud) {
  Calibrator *c = asCal(calibrator);
  if (!c) return E_WRONGOBJ;
  if (!settings) return CvStubSetError(E_PARAMETER, "no sensor settings");
  return rangeMapToCloud(image, c, flags, settings, encoderStep, pointCloud);
}

/* Text lines "key values...", '#' starts a comment:
 *   factors fx fy fz | matrixh h11 ... h44 | pinhole fx fy sz cx cy
 *     | laserplane h11 ... h33 step                                    (one of them, first)
 *   extrinsic tx ty tz a11 ... a33 | correction tx ty tz a11 ... a33 | ignore value */
static const struct { const char *key; int type, n; } calKeys[] = {
  {"factors", CAL_FACTORS, 3}, {"matrixh", CAL_MATRIXH, 16}, {"pinhole", CAL_PINHOLE, 5}, {"laserplane", CAL_LASERPLANE, 10},
  {"extrinsic", -1, 12}, {"correction", -2, 12}, {"ignore", -3, 1}};
enum { NKEYS = sizeof calKeys / sizeof calKeys[0] };

static int loadCalibrator(const char *name, void **calibrator) {
  FILE *f = name ? fopen(name, "r") : NULL;
  if (!f) return CvStubSetError(E_FILEIO, "cannot open calibrator file '%s'", name ? name : "");
  Calibrator *c = NULL;
  char line[1024];
  int r = 0;
  locale_t old = uselocale(cNumbers());
  while (!r && fgets(line, sizeof line, f)) {
    char *s = line + strspn(line, " \t"), *e;
    size_t kl = strcspn(s, " \t\r\n#"), i = 0;
    if (!kl) continue;
    while (i < NKEYS && (strlen(calKeys[i].key) != kl || strncasecmp(s, calKeys[i].key, kl))) i++;
    double v[16];
    int n = 0;
    for (s += kl; i < NKEYS && n < calKeys[i].n; n++, s = e)
      if (v[n] = strtod(s, &e), e == s) break;
    if (i == NKEYS || n < calKeys[i].n || (calKeys[i].type > 0) == (c != NULL)) {
      r = CvStubSetError(E_FILEIO, "'%s': unexpected line '%.*s'", name, (int)kl, line + strspn(line, " \t"));
    } else if (calKeys[i].type > 0) {
      if (!(c = newCal(calKeys[i].type, v, n))) r = E_MEMORY;
    } else if (calKeys[i].type == -3) {
      c->ignore = v[0];
    } else {
      Affine *a = calKeys[i].type == -1 ? &c->extrinsic : &c->correction;
      memcpy(a->t, v, 3 * sizeof(double)), memcpy(a->m, v + 3, 9 * sizeof(double));
      c->hasCorrection |= calKeys[i].type == -2;
    }
  }
  uselocale(old);
  fclose(f);
  if (!r && !c) r = CvStubSetError(E_FILEIO, "'%s' holds no calibrator", name);
  if (r && c) ReleaseObject((void **)&c);
  return r ? r : putOut(c, calibrator);
}

int CVC3DLoadCalibrator(const char *fileName, void **calibrator) { return loadCalibrator(fileName, calibrator); }

int CVC3DLoadCalibratorW(const uint16_t *fileName, void **calibrator) {
  return CVSTUB_UTF8(name, fileName, loadCalibrator(name, calibrator));
}

static void putLine(FILE *f, const char *key, const double *v, int n) {
  fputs(key, f);
  for (int i = 0; i < n; i++) fprintf(f, " %.17g", v[i]);
  fputc('\n', f);
}

/* for libCVMetric's CVMWrite3DCalibrator: the file that loadCalibrator reads */
int CVC3DStubWriteCalibrator(void *calibrator, const char *name) {
  Calibrator *c = asCal(calibrator);
  if (!c) return E_WRONGOBJ;
  FILE *f = name ? fopen(name, "w") : NULL;
  if (!f) return CvStubSetError(E_FILEIO, "cannot write '%s'", name ? name : "");
  locale_t old = uselocale(cNumbers());
  for (int i = 0; i < NKEYS; i++)
    if (calKeys[i].type == c->type) putLine(f, calKeys[i].key, c->p, calKeys[i].n);
  putLine(f, "extrinsic", (const double *)&c->extrinsic, 12);
  if (c->hasCorrection) putLine(f, "correction", (const double *)&c->correction, 12);
  if (!isnan(c->ignore)) putLine(f, "ignore", &c->ignore, 1);
  uselocale(old);
  return fclose(f) == 0 ? 0 : CvStubSetError(E_FILEIO, "cannot write '%s'", name);
}

/* ---- range maps ---- */

static int newMap(int w, int h, int dt, double init, void **image) {
  if (!CreateGenericImageDT(1, w, h, dt, image)) return CvStubGetError(NULL);
  int d;
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) CvStubWritePixel(CvStubPixelAt(*image, 0, x, y, &d), dt, init);
  return 0;
}

/* a float map (double for double clouds) over the x and y ranges: the highest z of the points in
 * each cell, background where there is none */
int CVC3DCreateRangeMapFromPointCloud(void *pointCloud, Range xr, Range yr, int width, int height, double background,
                                      void **rangeMap) {
  Cloud *c = asCloud(pointCloud);
  if (!c || !rangeMap) return c ? CvStubSetError(E_PARAMETER, "no output address") : E_WRONGOBJ;
  if (width < 1 || height < 1 || !(xr.max >= xr.min) || !(yr.max >= yr.min))
    return CvStubSetError(E_PARAMETER, "invalid range map size or ranges");
  int dt = c->dt, r = newMap(width, height, dt, background, rangeMap), d;
  uint8_t *hit = r ? NULL : calloc((size_t)width * height, 1);
  if (!r && !hit) ReleaseObject(rangeMap), r = CvStubSetError(E_MEMORY, "out of memory");
  double p[4], sx = xr.max > xr.min ? width / (xr.max - xr.min) : 0, sy = yr.max > yr.min ? height / (yr.max - yr.min) : 0;
  for (size_t i = 0; !r && i < c->n; i++) {
    if (getP(c, i, p), !valid(p) || !inRange(&xr, p[0]) || !inRange(&yr, p[1])) continue;
    int x = (int)fmin(width - 1, (p[0] - xr.min) * sx), y = (int)fmin(height - 1, (p[1] - yr.min) * sy);
    void *px = CvStubPixelAt(*rangeMap, 0, x, y, &d);
    if (!hit[(size_t)y * width + x] || p[2] > CvStubReadPixel(px, dt)) CvStubWritePixel(px, dt, p[2]);
    hit[(size_t)y * width + x] = 1;
  }
  free(hit);
  return r;
}

/* map1 - map2 (plane 0) as float, double if either map is */
int CVC3DCreateDifferenceMap(void *map1, void *map2, void **difference) {
  if (!IsImage(map1) || !IsImage(map2) || !difference) return CvStubSetError(E_NOIMAGE, "two range maps are needed");
  int w = ImageWidth(map1), h = ImageHeight(map1), d1 = ImageDatatype(map1, 0), d2 = ImageDatatype(map2, 0);
  if (w != ImageWidth(map2) || h != ImageHeight(map2))
    return CvStubSetError(E_PARAMETER, "the range maps differ in size (%d x %d, %d x %d)", w, h, ImageWidth(map2), ImageHeight(map2));
  int dt = d1 == DT_F64 || d2 == DT_F64 ? DT_F64 : DT_F32, r = newMap(w, h, dt, 0, difference), d;
  for (int y = 0; !r && y < h; y++)
    for (int x = 0; x < w; x++)
      CvStubWritePixel(CvStubPixelAt(*difference, 0, x, y, &d), dt,
                       CvStubGetPixel(map1, 0, x, y) - CvStubGetPixel(map2, 0, x, y));
  return r;
}

/* fills the runs of background pixels (NaN for a NaN background) of at most max pixels between two
 * valid ones along a line (dir 0) or a column (dir 1), linearly */
static void fillRuns(void *image, int plane, int dir, int max, double bg) {
  int w = ImageWidth(image), h = ImageHeight(image), n = dir ? h : w, lines = dir ? w : h, dt;
  for (int j = 0; j < lines; j++) {
    int last = -1; /* last valid pixel */
    double lastV = 0;
    for (int i = 0; i < n; i++) {
      void *p = CvStubPixelAt(image, plane, dir ? j : i, dir ? i : j, &dt);
      double v = CvStubReadPixel(p, dt);
      if (v == bg || (isnan(v) && isnan(bg))) continue;
      for (int k = last + 1; last >= 0 && i - last - 1 <= max && k < i; k++)
        CvStubSetPixel(image, plane, dir ? j : k, dir ? k : j,
                       lastV + (v - lastV) * (k - last) / (i - last));
      last = i, lastV = v;
    }
  }
}

int CVC3DRangeMapFillGaps(const GapOptions *options, void *rangeMap) {
  if (!options || options->method != 0) return CvStubSetError(E_PARAMETER, "no or unsupported gap filling options");
  if (!IsImage(rangeMap)) return CvStubSetError(E_NOIMAGE, "%p is no range map", rangeMap);
  for (int plane = 0; plane < ImageDimension(rangeMap); plane++) {
    fillRuns(rangeMap, plane, 0, options->maxWidth, options->background);
    fillRuns(rangeMap, plane, 1, options->maxHeight, options->background);
  }
  return 0;
}

/* ---- meshes rastered into dense clouds ---- */

/* The mesh's vertices, moved by rot and trans, rastered onto the lattice of out, whose node (i, j)
 * lies at (x0 + i dx, y0 + j dy): a node inside a polygon (triangle fan) gets the interpolated z,
 * the nearest (smallest) where polygons overlap, NaN where none is. */
static int raster(const Cloud *mesh, const double *rot, const double *trans, Cloud *out, double x0, double y0,
                  double dx, double dy) {
  double *v = malloc((mesh->n ? mesh->n : 1) * 3 * sizeof(double)), p[4], nan[4] = {NAN, NAN, NAN, 1};
  if (!v) return CvStubSetError(E_MEMORY, "out of memory");
  for (size_t i = 0; i < mesh->n; i++) {
    getP(mesh, i, p), mulVec3(rot, p, v + 3 * i);
    for (int k = 0; k < 3; k++) v[3 * i + k] += trans[k];
  }
  for (size_t i = 0; i < out->n; i++) putP(out, i, nan);
  const uint32_t *t = mesh->polys;
  for (size_t f = 0; f < mesh->npolys; t += 1 + t[0], f++)
    for (uint32_t k = 2; k < t[0]; k++) {
      const double *a = v + 3 * t[1], *b = v + 3 * t[k], *c = v + 3 * t[k + 1];
      double det = (b[0] - a[0]) * (c[1] - a[1]) - (c[0] - a[0]) * (b[1] - a[1]);
      if (!(fabs(det) > 1e-300)) continue;
      double lo[2] = {fmin(a[0], fmin(b[0], c[0])), fmin(a[1], fmin(b[1], c[1]))};
      double hi[2] = {fmax(a[0], fmax(b[0], c[0])), fmax(a[1], fmax(b[1], c[1]))};
      int i0 = dx > 0 ? (int)fmax(0, ceil((lo[0] - x0) / dx - 1e-9)) : 0, i1 = dx > 0 ? (int)fmin(out->width - 1, floor((hi[0] - x0) / dx + 1e-9)) : 0;
      int j0 = dy > 0 ? (int)fmax(0, ceil((lo[1] - y0) / dy - 1e-9)) : 0, j1 = dy > 0 ? (int)fmin(out->height - 1, floor((hi[1] - y0) / dy + 1e-9)) : 0;
      for (int j = j0; j <= j1; j++)
        for (int i = i0; i <= i1; i++) {
          double x = x0 + i * dx, y = y0 + j * dy;
          double s = ((x - a[0]) * (c[1] - a[1]) - (c[0] - a[0]) * (y - a[1])) / det;
          double u = ((b[0] - a[0]) * (y - a[1]) - (x - a[0]) * (b[1] - a[1])) / det;
          if (s < -1e-9 || u < -1e-9 || s + u > 1 + 1e-9) continue;
          double z = a[2] + s * (b[2] - a[2]) + u * (c[2] - a[2]), q[4] = {x, y, z, 1};
          size_t at = (size_t)j * out->width + i;
          if (getP(out, at, p), !(p[2] <= z)) putP(out, at, q);
        }
    }
  free(v);
  return 0;
}

/* the x and y extent of the moved vertices used by the polygons */
static int meshExtent(const Cloud *mesh, const double *rot, const double *trans, double *lo, double *hi) {
  lo[0] = lo[1] = INFINITY, hi[0] = hi[1] = -INFINITY;
  const uint32_t *t = mesh->polys;
  for (size_t f = 0; f < mesh->npolys; t += 1 + t[0], f++)
    for (uint32_t k = 1; k <= t[0]; k++) {
      double p[4], q[3];
      getP(mesh, t[k], p), mulVec3(rot, p, q);
      for (int i = 0; i < 2; i++) lo[i] = fmin(lo[i], q[i] + trans[i]), hi[i] = fmax(hi[i], q[i] + trans[i]);
    }
  return lo[0] <= hi[0] ? 0 : CvStubSetError(E_PARAMETER, "the mesh has no polygon");
}

int CVC3DRasterMeshToDensePointCloud(void *mesh, const double *rot, const double *trans, void *tempBuffer, void *dense) {
  Cloud *m = asCloud(mesh), *out = asCloud(dense);
  double lo[2], hi[2];
  if (!m || !out) return E_WRONGOBJ;
  if (!rot || !trans || !out->width) return CvStubSetError(E_PARAMETER, "no camera pose or no dense target");
  int r = meshExtent(m, rot, trans, lo, hi);
  return r ? r : raster(m, rot, trans, out, lo[0], lo[1], out->width > 1 ? (hi[0] - lo[0]) / (out->width - 1) : 0,
                        out->height > 1 ? (hi[1] - lo[1]) / (out->height - 1) : 0);
}

int CVC3DCreateRasterMeshToDensePointCloud(void *mesh, const double *rot, const double *trans, double xRes, double yRes,
                                           void *tempBuffer, void **dense) {
  Cloud *m = asCloud(mesh);
  double lo[2], hi[2];
  if (!m) return E_WRONGOBJ;
  if (!rot || !trans || !(xRes > 0) || !(yRes > 0)) return CvStubSetError(E_PARAMETER, "no camera pose or invalid resolution");
  int r = meshExtent(m, rot, trans, lo, hi);
  double w = floor((hi[0] - lo[0]) / xRes + 1e-9) + 1, h = floor((hi[1] - lo[1]) / yRes + 1e-9) + 1;
  if (r || w * h > MAX_LATTICE) return r ? r : CvStubSetError(E_PARAMETER, "the lattice would be too large");
  Cloud *out = newCloud(m->dt, m->extra, (int)w, (int)h, 0);
  if (out && (r = raster(m, rot, trans, out, lo[0], lo[1], xRes, yRes))) ReleaseObject((void **)&out);
  return r ? r : putOut(out, dense);
}

/* ---- files and memory: ASCII PLY ---- */

/* The header names the vertex properties (x, y, z and w or confidence, float or double); a dense
 * cloud adds "obj_info lattice W H", a mesh an "element face" of "count indices..." lines. */
static char *plyText(const Cloud *c, size_t *len) {
  char *text = NULL;
  FILE *f = open_memstream(&text, len);
  if (!f) return NULL;
  const char *type = c->dt == DT_F64 ? "double" : "float", *fmt = c->dt == DT_F64 ? " %.17g" : " %.9g";
  locale_t old = uselocale(cNumbers());
  fprintf(f, "ply\nformat ascii 1.0\ncomment written by the CVCore3D stand-in\n");
  if (c->width) fprintf(f, "obj_info lattice %d %d\n", c->width, c->height);
  fprintf(f, "element vertex %zu\nproperty %s x\nproperty %s y\nproperty %s z\n", c->n, type, type, type);
  if (c->extra) fprintf(f, "property %s %s\n", type, c->extra == EXTRA_W ? "w" : "confidence");
  if (c->polys) fprintf(f, "element face %zu\nproperty list uchar uint vertex_indices\n", c->npolys);
  fprintf(f, "end_header\n");
  double p[4];
  for (size_t i = 0; i < c->n; i++) {
    getP(c, i, p);
    for (int k = 0; k < (c->extra ? 4 : 3); k++) fprintf(f, fmt + !k, p[k]);
    fputc('\n', f);
  }
  const uint32_t *t = c->polys;
  for (size_t i = 0; i < c->npolys; t += 1 + t[0], i++) {
    for (uint32_t k = 0; k <= t[0]; k++) fprintf(f, k ? " %u" : "%u", t[k]);
    fputc('\n', f);
  }
  uselocale(old);
  if (fclose(f) != 0) free(text), text = NULL;
  return text;
}

/* the next number of *s; none there clears *ok */
static double num(char **s, int *ok) {
  char *e;
  double v = strtod(*s, &e);
  if (e == *s) *ok = 0;
  *s = e;
  return v;
}

/* Reads ASCII PLY text (zero terminated). flags choose the point type; faces are kept unless
 * PCF_NOMESH; a lattice header of matching size gives a dense cloud if no faces are kept. */
static Cloud *plyParse(char *text, int flags, const char *name) {
  char *s = text, *line, *body = strstr(text, "end_header"), *nl;
  long nv = -1, nf = 0, lw = 0, lh = 0, cur = 0, nprops = 0, skip = 0, listIn = 0;
  int at[4] = {-1, -1, -1, -1}, ok = 1, extra = extraOf(flags);
  if (strncmp(text, "ply", 3) || !body || !strstr(text, "format ascii")) {
    CvStubSetError(E_NOTSUPPORTED, "'%s' is no ASCII PLY file", name);
    return NULL;
  }
  if ((nl = strchr(body, '\n')) != NULL) *nl = 0;
  for (body = nl ? nl + 1 : body + strlen(body); (line = strsep(&s, "\n")) != NULL;) { /* header lines */
    char a[64] = "", b[64] = "", c[64] = "";
    sscanf(line, "%63s %63s %63s", a, b, c);
    if (!strcmp(a, "obj_info") && !strcmp(b, "lattice")) sscanf(line, "%*s %*s %ld %ld", &lw, &lh);
    if (!strcmp(a, "element")) {
      long k = atol(c);
      cur = !strcmp(b, "vertex") ? 1 : !strcmp(b, "face") ? 2 : 3;
      if (cur == 1) nv = k; else if (cur == 2) nf = k; else if (nv < 0) skip += k; /* other elements before the vertices */
    }
    if (!strcmp(a, "property") && cur == 1) {
      const char *names[] = {"x", "y", "z", extra == EXTRA_W ? "w" : "confidence"};
      for (int i = 0; i < 4; i++)
        if (!strcmp(strcmp(b, "list") ? c : "", names[i])) at[i] = (int)nprops;
      listIn |= !strcmp(b, "list"), nprops++;
    }
  }
  if (nv < 0 || at[0] < 0 || at[1] < 0 || at[2] < 0 || listIn || nprops > 64) {
    CvStubSetError(E_NOTSUPPORTED, "'%s': no plain vertex element with x, y and z", name);
    return NULL;
  }
  if (flags & PCF_NOMESH) nf = 0;
  int dense = lw > 0 && lh > 0 && lw * lh == nv && !nf;
  Cloud *cl = newCloud(dtOf(flags), extra, dense ? (int)lw : 0, dense ? (int)lh : 0, (size_t)nv);
  s = body;
  for (long i = 0; cl && i < skip; i++) s = strchr(s, '\n') ? strchr(s, '\n') + 1 : s + strlen(s);
  double v[64], p[4];
  for (long i = 0; cl && ok && i < nv; i++) {
    for (long k = 0; k < nprops; k++) v[k] = num(&s, &ok);
    for (int k = 0; k < 4; k++) p[k] = at[k] >= 0 ? v[at[k]] : 1;
    putP(cl, (size_t)i, p);
  }
  size_t cap = 0;
  for (long i = 0; cl && ok && i < nf; i++) {
    double k = num(&s, &ok);
    if (!(k >= 0 && k < 256)) { ok = 0; break; }
    uint32_t *t = cl->polyLen + 1 + (size_t)k > cap ? realloc(cl->polys, (cap = 2 * cap + 1 + (size_t)k) * sizeof(uint32_t)) : cl->polys;
    if (!t) { ok = 0; break; }
    cl->polys = t, t[cl->polyLen++] = (uint32_t)k, cl->npolys++;
    for (int j = 0; j < (int)k; j++) {
      double ix = num(&s, &ok);
      ok &= ix >= 0 && ix < nv;
      t[cl->polyLen++] = (uint32_t)ix;
    }
  }
  if (cl && !ok) {
    ReleaseObject((void **)&cl);
    CvStubSetError(E_FILEIO, "'%s' is truncated or damaged", name);
  }
  return cl;
}

static int parseText(const char *data, size_t size, int flags, const char *name, void **pointCloud) {
  char *text = malloc(size + 1);
  if (!text) return CvStubSetError(E_MEMORY, "out of memory reading '%s'", name);
  memcpy(text, data, size), text[size] = 0;
  locale_t old = uselocale(cNumbers());
  Cloud *c = plyParse(text, flags, name);
  uselocale(old);
  free(text);
  return putOut(c, pointCloud);
}

static int isPly(const char *name) {
  const char *dot = name ? strrchr(name, '.') : NULL;
  return dot && !strcasecmp(dot, ".ply") ? 1 : !CvStubSetError(E_NOTSUPPORTED, "'%s': only .ply files are supported", name ? name : "");
}

static int loadFile(const char *name, int flags, void **pointCloud) {
  if (!isPly(name)) return E_NOTSUPPORTED;
  FILE *f = fopen(name, "rb");
  char *data = NULL;
  size_t size = 0;
  if (f && !fseek(f, 0, SEEK_END) && (long)(size = ftell(f)) >= 0 && !fseek(f, 0, SEEK_SET) && (data = malloc(size + 1)))
    size = fread(data, 1, size, f);
  if (f) fclose(f);
  int r = data ? parseText(data, size, flags, name, pointCloud) : CvStubSetError(E_FILEIO, "cannot read '%s'", name);
  free(data);
  return r;
}

static int writeFile(void *pointCloud, const char *name) {
  Cloud *c = asCloud(pointCloud);
  if (!c) return E_WRONGOBJ;
  if (!isPly(name)) return E_NOTSUPPORTED;
  size_t len;
  char *text = plyText(c, &len);
  FILE *f = text ? fopen(name, "wb") : NULL;
  int ok = f && fwrite(text, 1, len, f) == len;
  if (f && fclose(f)) ok = 0;
  free(text);
  return ok ? 0 : CvStubSetError(E_FILEIO, "cannot write '%s'", name);
}

int CVC3DLoadFile(const char *fileName, int flags, void **pointCloud) { return loadFile(fileName, flags, pointCloud); }

int CVC3DLoadFileW(const uint16_t *fileName, int flags, void **pointCloud) {
  return CVSTUB_UTF8(name, fileName, loadFile(name, flags, pointCloud));
}

int CVC3DWriteFile(void *pointCloud, int flags, const char *fileName) { return writeFile(pointCloud, fileName); }

int CVC3DWriteFileW(void *pointCloud, int flags, const uint16_t *fileName) {
  return CVSTUB_UTF8(name, fileName, writeFile(pointCloud, name));
}

/* the PLY text, zero terminated when there is room */
int CVC3DPointCloudToMemory(void *pointCloud, int flags, int fileFormat, void *memory, size_t size) {
  Cloud *c = asCloud(pointCloud);
  if (!c) return E_WRONGOBJ;
  if (fileFormat != FMT_PLY) return CvStubSetError(E_NOTSUPPORTED, "only the PLY format is supported");
  size_t len;
  char *text = plyText(c, &len);
  int r = !text ? CvStubSetError(E_MEMORY, "out of memory")
          : !memory || len > size ? CvStubSetError(E_PARAMETER, "the buffer holds %zu of %zu bytes", size, len) : 0;
  if (!r) memcpy(memory, text, len < size ? len + 1 : len);
  free(text);
  return r;
}

int CVC3DMemoryToPointCloud(const void *memory, size_t size, int flags, int fileFormat, void **pointCloud) {
  if (fileFormat != FMT_PLY) return CvStubSetError(E_NOTSUPPORTED, "only the PLY format is supported");
  if (!memory) return CvStubSetError(E_PARAMETER, "no memory");
  return parseText(memory, strnlen(memory, size), flags, "memory", pointCloud);
}

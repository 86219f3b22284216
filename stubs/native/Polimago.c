/* Stand-in, not the vendor runtime: libPolimago.so stands in for the native library "Polimago"
 * behind Evtetix.Cvb.Polimago's PolimagoLib (classification, regression and search predictors, their training from
 * sample image lists and Minos training sets, their tests, files). A plain stand-in, not the
 * vendor's learning method:
 * - Training reads each sample's feature window through libSil's exports (a Minos training set's
 *   instances through libMinos's) and keeps, for classification, the mean patch of each class, for
 *   regression each sample's patch with its value, for search the mean patch of all samples.
 * - Classification picks the class whose mean patch is nearest (RMS pixel difference); the
 *   confidences are the inverse distances, normalised to sum 1. Regression weights the values of
 *   the dim + 1 nearest samples by their inverse distance.
 * - A search (Inspect) climbs to the best normalised correlation of the mean patch in NumClfs
 *   steps, each to the best point within a reach that starts at the extraction radius and halves
 *   each step; a grid search inspects from each grid point (reaching at least half the grid step)
 *   and keeps the hits above the threshold, apart by more than the locality. Only translation is
 *   searched: the other parameters of a result stay the identity.
 * - Sample tests predict each sample at its origin; leave-out tests train without each block of
 *   HoldOutSize samples and predict that block.
 * - Lambda, feature resolution, interpolation and the preprocessing code are kept and reported, not
 *   applied; progress callbacks are not called. A code's granularity is 2 to the number of its 'p'
 *   and 'a' letters (halving steps, as with Manto's codes).
 * Predictors and test results are CvObjects (cvobject.h) released by libCVCImg's ReleaseObject and
 * saved in the stand-in's own binary format. Training and tests return 0 or a negative error code
 * of PolimagoFactoryException's list, bools are 0/1, errors are also set through CvStubSetError. */
#include <stdio.h>
#include <string.h>
#include <errno.h>
#include <math.h>
#include "cvobject.h"
#include "cvcimg.h"

/* ---- the exports of libSil and libMinos that training reads samples through ---- */

int SilGetNumDataEntries(void *sil);
void *SilGetData(void *sil, int index);
int SilGetImageData(void *data, void **image);
void *SilGetLabelReference(void *data, int index);
int SilGetLabelTypeEnum(void *sil);
void *SilGetLabelType(void *sil);
int SilGetFloatVectorLabelDim(void *labelType, size_t *dim);
int SilGetFloatVectorLabel(void *label, float *target, size_t *size);
int SilGetStringLabel(void *label, char *buf, size_t *size);
void *SilGetDataType(void *sil);
int SilGetFeatureWindow(void *dataType, int *l, int *t, int *w, int *h, int *ox, int *oy);
int SilGetImageDataGeometry(void *dataType, int *w, int *h, int *planes, int *dt);

typedef struct { double x0, y0, x1, y1, x2, y2; } Area2D;
int NumMTSInstances(void *mts);
void *MTSInstance(void *mts, int index);
void *GetModelFromInstance(void *instance);
const char *GetModelName(void *model);
int GetFeatureWindow(void *model, Area2D *fw);
void *CreateImageFromInstance(void *instance);

/* ---- the structures the managed side lays out ---- */

#pragma pack(push, 1)
typedef struct {
  int mode, interpolate, planes, fwl, fwt, fwr, fwb; /* window edges relative to the origin */
  char code[16];
  int normalization, resolution, retinaW, retinaH;
  double correctX, correctY, reserved[16];
} FeatureMap;
typedef struct { int usage; FeatureMap fm; double lambda, offset; } TrainParams;
typedef struct {
  int invariance;
  double radius, minScale, maxScale, minAngle, maxAngle;
  char reserved[256];
} Invariance;
typedef struct { Invariance inv; int sampleSize, numClfs, res12, resRest, negaSense; char reserved[256]; } SearchParams;
#pragma pack(pop)
typedef struct { double q, g[16]; } Hit; /* quality, position and transformation */
typedef struct { double v[16]; } Transformation;
typedef struct { double a11, a12, a21, a22; } Matrix2D;
_Static_assert(sizeof(TrainParams) == 224 && sizeof(SearchParams) == 576, "layout of the managed structs");

enum { REGRESSION = 1431633922, ONE_VS_ALL = 1431633923, ONE_VS_ONE = 1431633921 };
enum { INVARIANCE_RST = 2, INVARIANCE_AFFINE = 3 };
enum {
  PME_SEARCH_ACCESS = -1, PME_DIMENSION = -2, PME_FEATUREMAP = -4, PME_INVARIANCE = -5, PME_USAGE = -6, PME_CREATE = -8,
  PME_HOLDOUT_SMALL = -9, PME_HOLDOUT_LARGE = -10, PME_PREPRO = -11, PME_NOT_IN_CLF = -12, PME_ACCESS = -13, PME_GENERAL = -50
};

/* sets the error and returns the training error code */
#define PMFAIL(code, ...) (CvStubSetError(E_ERROR, __VA_ARGS__), (code))

/* ---- images and patches ---- */

typedef struct { int w, h, planes; double *v; } Pix; /* planes of an image as doubles */

static void *fail(int code, const char *what) { CvStubSetError(code, "%s", what); return NULL; }

static int pixOf(void *image, int planes, Pix *p) {
  p->v = NULL;
  if (!IsImage(image) || ImageDimension(image) < planes)
    return CvStubSetError(E_PARAMETER, "no image with %d planes", planes), 0;
  p->w = ImageWidth(image), p->h = ImageHeight(image), p->planes = planes;
  return (p->v = CvStubPlanesToDoubles(image, 0, planes)) != NULL;
}

/* the w x h window of all planes at top left (x, y) into out; 0 if it leaves the image */
static int cut(const Pix *p, int x, int y, int w, int h, double *out) {
  if (x < 0 || y < 0 || x + w > p->w || y + h > p->h) return 0;
  for (int k = 0; k < p->planes; k++)
    for (int j = 0; j < h; j++)
      for (int i = 0; i < w; i++) *out++ = p->v[((size_t)k * p->h + y + j) * p->w + x + i];
  return 1;
}

static double rms(const double *a, const double *b, size_t n) {
  double s = 0;
  for (size_t i = 0; i < n; i++) s += (a[i] - b[i]) * (a[i] - b[i]);
  return sqrt(s / n);
}

/* ---- samples: feature windows with their class names or values ---- */

typedef struct {
  int n, w, h, planes, ox, oy, dim; /* n windows of w x h x planes, origin (ox, oy) in them; dim 0: names */
  double *pix, *vec;
  char **names;
} Samples;

static size_t area(const Samples *s) { return (size_t)s->w * s->h * s->planes; }

static void samplesFree(Samples *s) {
  for (int i = 0; s->names && i < s->n; i++) free(s->names[i]);
  free(s->names), free(s->pix), free(s->vec);
}

static int samplesAlloc(Samples *s, int n) {
  s->n = n, s->pix = malloc(sizeof(double) * n * area(s));
  s->names = s->dim ? NULL : calloc(n, sizeof(char *));
  s->vec = s->dim ? malloc(sizeof(double) * n * s->dim) : NULL;
  return s->pix && (s->names || s->vec) ? 0 : PMFAIL(PME_GENERAL, "out of memory");
}

static char *silName(void *label) {
  size_t n = 0;
  char *s = SilGetStringLabel(label, NULL, &n) > 0 ? malloc(n) : NULL;
  if (s && SilGetStringLabel(label, s, &n) <= 0) free(s), s = NULL;
  return s;
}

/* the samples of a sample image list (libSil) */
static int fromSil(void *sil, Samples *s) {
  int type = SilGetLabelTypeEnum(sil), n = SilGetNumDataEntries(sil), l, t, w, h, dt, err;
  void *dtype = type >= 0 ? SilGetDataType(sil) : NULL;
  size_t dim = 0;
  *s = (Samples){0};
  if (!dtype || n < 1) return PMFAIL(PME_ACCESS, "no sample image list with samples");
  SilGetFeatureWindow(dtype, &l, &t, &s->w, &s->h, &s->ox, &s->oy);
  SilGetImageDataGeometry(dtype, &w, &h, &s->planes, &dt);
  if (type == 1) SilGetFloatVectorLabelDim(SilGetLabelType(sil), &dim);
  s->dim = (int)dim;
  if ((err = samplesAlloc(s, n))) return err;
  float v[dim + 1];
  for (int i = 0; i < n && !err; i++) {
    void *d = SilGetData(sil, i), *img = NULL, *label = SilGetLabelReference(d, 0);
    Pix p;
    size_t k = s->dim;
    SilGetImageData(d, &img);
    if (!pixOf(img, s->planes, &p) || !cut(&p, l, t, s->w, s->h, s->pix + i * area(s)))
      err = PMFAIL(PME_ACCESS, "sample %d cannot be read", i);
    else if (s->dim ? SilGetFloatVectorLabel(label, v, &k) != 0 || k != dim : !(s->names[i] = silName(label)))
      err = PMFAIL(PME_ACCESS, "the label of sample %d cannot be read", i);
    for (int j = 0; !err && j < s->dim; j++) s->vec[i * s->dim + j] = v[j];
    free(p.v);
  }
  if (err) samplesFree(s);
  return err;
}

/* the instances of a Minos training set (libMinos), named by their models */
static int fromMts(void *mts, Samples *s) {
  int n = NumMTSInstances(mts), err = 0;
  *s = (Samples){.planes = 1};
  for (int i = 0; i < n && !err; i++) {
    void *in = MTSInstance(mts, i), *md = GetModelFromInstance(in), *img = NULL;
    Area2D a;
    GetFeatureWindow(md, &a);
    int l = (int)lround(a.x0), t = (int)lround(a.y0), w = (int)lround(a.x1) - l + 1, h = (int)lround(a.y2) - t + 1;
    if (i == 0) s->w = w, s->h = h, s->ox = -l, s->oy = -t, err = samplesAlloc(s, n);
    else if (w != s->w || h != s->h || -l != s->ox || -t != s->oy)
      err = PMFAIL(PME_FEATUREMAP, "the models' feature windows differ");
    Pix p = {0};
    if (!err && (!(img = CreateImageFromInstance(in)) || !pixOf(img, 1, &p) || !cut(&p, 0, 0, w, h, s->pix + i * area(s)) ||
                 !(s->names[i] = strdup(GetModelName(md)))))
      err = PMFAIL(PME_ACCESS, "instance %d cannot be read", i);
    free(p.v);
    ReleaseObject(&img);
  }
  if (n < 1) err = PMFAIL(PME_ACCESS, "no training set with instances");
  if (err) samplesFree(s);
  return err;
}

/* ---- predictors ---- */

typedef struct {
  CvObject obj;
  TrainParams tp;
  SearchParams sp;
  int search, w, h, planes, ox, oy, dim, n; /* n: classes, samples or the one search patch */
  char **names;                             /* class names */
  int *count;                               /* samples of each class in the training */
  double *pix, *vec;
} Clf;

static void clfDestroy(CvObject *o) {
  Clf *c = (Clf *)o;
  for (int i = 0; c->names && i < c->n; i++) free(c->names[i]);
  free(c->names), free(c->count), free(c->pix), free(c->vec), free(c);
}

static size_t clfArea(const Clf *c) { return (size_t)c->w * c->h * c->planes; }

static Clf *asClf(void *h, int search) {
  Clf *c = cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == clfDestroy ? h : NULL;
  return c && c->search == search ? c : fail(E_WRONGOBJ, search ? "no Polimago search predictor" : "no Polimago predictor");
}

static Clf *newClf(const Samples *s, int n, int search) {
  Clf *c = cvobj_alloc(sizeof(Clf), CVOBJ_KIND_OTHER, clfDestroy);
  if (!c) return fail(E_MEMORY, "out of memory");
  *c = (Clf){c->obj, .search = search, .w = s->w, .h = s->h, .planes = s->planes, .ox = s->ox, .oy = s->oy, .n = n};
  c->dim = search ? 0 : s->dim;
  c->pix = calloc((size_t)n * clfArea(c) + 1, sizeof(double));
  c->count = calloc(n + 1, sizeof(int));
  c->names = c->dim || search ? NULL : calloc(n + 1, sizeof(char *));
  c->vec = c->dim ? calloc((size_t)n * c->dim, sizeof(double)) : NULL;
  if (c->pix && c->count && (c->names || c->vec || search)) return c;
  clfDestroy(&c->obj);
  return fail(E_MEMORY, "out of memory");
}

static int granularity(const char *code) {
  int g = 1;
  for (; code && *code; code++) g <<= *code == 'p' || *code == 'a';
  return g;
}

static int badCode(const char *code) {
  return code && (strlen(code) > 15 || strspn(code, "pas+") != strlen(code));
}

/* the parameters of a training of s, or an error for an invalid code */
static int params(TrainParams *tp, int usage, const char *code, int resolution, double lambda, int interpolate,
                  const Samples *s) {
  int g = granularity(code);
  if (badCode(code)) return PMFAIL(PME_PREPRO, "invalid preprocessing code '%s'", code);
  *tp = (TrainParams){.usage = usage, .lambda = lambda};
  tp->fm = (FeatureMap){.interpolate = interpolate != 0, .planes = s->planes, .fwl = -s->ox, .fwt = -s->oy,
                       .fwr = s->w - 1 - s->ox, .fwb = s->h - 1 - s->oy, .resolution = resolution,
                       .retinaW = s->w / g, .retinaH = s->h / g};
  strncpy(tp->fm.code, code ? code : "", 15);
  return 0;
}

static int nameIndex(char **names, int n, const char *name) {
  for (int i = 0; i < n; i++)
    if (!strcmp(names[i], name)) return i;
  return -1;
}

/* A predictor of the samples that use marks (all without use): the mean patch of each class (all
 * classes of s, in their order), or each sample's patch and value for regression. */
static int train(const Samples *s, const char *use, TrainParams tp, Clf **out) {
  int regression = tp.usage == REGRESSION, n = 0;
  *out = NULL;
  if (tp.usage != REGRESSION && tp.usage != ONE_VS_ALL && tp.usage != ONE_VS_ONE)
    return PMFAIL(PME_USAGE, "unknown usage %d", tp.usage);
  if (regression != (s->dim > 0)) return PMFAIL(PME_USAGE, "the labels do not fit the usage");
  for (int i = 0; i < s->n; i++) n += regression ? !use || use[i] : nameIndex(s->names, i, s->names[i]) < 0;
  if (!regression && n < 2) return PMFAIL(PME_CREATE, "a classification needs two classes, not %d", n);
  Clf *c = n ? newClf(s, n, 0) : NULL;
  if (!c) return PMFAIL(PME_CREATE, "no samples to train");
  c->tp = tp, c->n = 0;
  size_t a = clfArea(c);
  for (int i = 0; i < s->n; i++) {
    int k = regression ? c->n : nameIndex(c->names, c->n, s->names[i]);
    if (!regression && k < 0 && !(c->names[k = c->n] = strdup(s->names[i]))) return clfDestroy(&c->obj), PMFAIL(PME_GENERAL, "out of memory");
    if (k == c->n && (!regression || !use || use[i])) c->n++;
    if (use && !use[i]) continue;
    for (size_t j = 0; j < a; j++) c->pix[k * a + j] += s->pix[i * a + j];
    for (int j = 0; regression && j < s->dim; j++) c->vec[k * s->dim + j] = s->vec[i * s->dim + j];
    c->count[k]++;
  }
  for (int k = 0; k < c->n; k++)
    for (size_t j = 0; c->count[k] > 1 && j < a; j++) c->pix[k * a + j] /= c->count[k];
  *out = c;
  return 0;
}

/* the confidences of the classes for a patch (inverse RMS distances to the trained classes' means,
 * summing to 1); returns the best class */
static int classify(const Clf *c, const double *patch, double *conf) {
  double sum = 0;
  int best = -1;
  for (int k = 0; k < c->n; k++) {
    conf[k] = c->count[k] ? 1 / (rms(patch, c->pix + k * clfArea(c), clfArea(c)) + 1e-6) : 0;
    sum += conf[k];
    if (best < 0 || conf[k] > conf[best]) best = k;
  }
  for (int k = 0; k < c->n; k++) conf[k] /= sum;
  return best;
}

/* the values of the dim + 1 nearest samples weighted by their inverse RMS distance */
static void regress(const Clf *c, const double *patch, double *out) {
  double d[c->n], wsum = 0;
  int used[c->n];
  for (int k = 0; k < c->n; k++) d[k] = rms(patch, c->pix + k * clfArea(c), clfArea(c)), used[k] = 0;
  memset(out, 0, sizeof(double) * c->dim);
  for (int m = 0; m <= c->dim && m < c->n; m++) {
    int b = -1;
    for (int k = 0; k < c->n; k++)
      if (!used[k] && (b < 0 || d[k] < d[b])) b = k;
    double w = 1 / (d[b] + 1e-6);
    for (int j = 0; j < c->dim; j++) out[j] += w * c->vec[b * c->dim + j];
    used[b] = 1, wsum += w;
  }
  for (int j = 0; j < c->dim; j++) out[j] /= wsum;
}

/* the feature window around (x, y) of an image into patch */
static int patchAt(const Clf *c, void *img, int x, int y, double *patch) {
  Pix p;
  int ok = pixOf(img, c->planes, &p) && cut(&p, x - c->ox, y - c->oy, c->w, c->h, patch);
  if (p.v && !ok) CvStubSetError(E_PARAMETER, "the feature window around (%d, %d) leaves the image", x, y);
  free(p.v);
  return ok;
}

static int classifyAt(void *clf, void *img, int x, int y, double *confidence, double *confidences, const char **name) {
  Clf *c = asClf(clf, 0);
  if (c && c->dim) return CvStubSetError(E_WRONGOBJ, "a regression predictor does not classify"), 0;
  double *patch = c ? malloc(sizeof(double) * clfArea(c)) : NULL, conf[c ? c->n : 1];
  int ok = patch && patchAt(c, img, x, y, patch);
  if (ok) {
    int best = classify(c, patch, conf);
    *name = c->names[best], *confidence = conf[best];
    if (confidences) memcpy(confidences, conf, sizeof(double) * c->n);
  }
  free(patch);
  return ok;
}

int PMClassify(void *clf, void *img, int x, int y, char *target, size_t len, double *confidence, double *confidences) {
  const char *name;
  intptr_t n = (intptr_t)len;
  return classifyAt(clf, img, x, y, confidence, confidences, &name) && CvStubPutA(name, target, &n) == 0;
}

int PMClassifyW(void *clf, void *img, int x, int y, uint16_t *target, size_t len, double *confidence, double *confidences) {
  const char *name;
  intptr_t n = (intptr_t)len;
  return classifyAt(clf, img, x, y, confidence, confidences, &name) && CvStubPutW(name, target, &n) == 0;
}

int PMPredictVector(void *clf, void *img, int x, int y, double *result) {
  Clf *c = asClf(clf, 0);
  if (c && !c->dim) return CvStubSetError(E_WRONGOBJ, "a classification predictor gives no vector"), 0;
  double *patch = c ? malloc(sizeof(double) * clfArea(c)) : NULL;
  int ok = patch && patchAt(c, img, x, y, patch);
  if (ok) regress(c, patch, result);
  free(patch);
  return ok;
}

int PMGetNumClasses(void *clf) { Clf *c = asClf(clf, 0); return c ? c->dim ? 0 : c->n : -1; }
int PMGetOutputDimension(void *clf) { Clf *c = asClf(clf, 0); return c ? c->dim ? c->dim : c->n : -1; }
void PMGetClfTrainParams(void *clf, TrainParams *tp) { Clf *c = asClf(clf, 0); if (c) *tp = c->tp; }

static const char *className(void *clf, int index) {
  Clf *c = asClf(clf, 0);
  if (c && (c->dim || index < 0 || index >= c->n)) CvStubSetError(E_INDEX, "no class %d", index);
  return c && !c->dim && index >= 0 && index < c->n ? c->names[index] : NULL;
}

/* labels go into the callers' buffers of 256 characters */
int PMGetClfClassLabel(void *clf, int index, char *label) {
  const char *s = className(clf, index);
  intptr_t n = 256;
  return s && CvStubPutA(s, label, &n) == 0;
}

int PMGetClfClassLabelW(void *clf, int index, uint16_t *label) {
  const char *s = className(clf, index);
  intptr_t n = 256;
  return s && CvStubPutW(s, label, &n) == 0;
}

int PMGetGranularity(const char *code) { return granularity(code); }

/* ---- training entry points ---- */

typedef int (*Reader)(void *db, Samples *s);

static int trainFrom(Reader read, void *db, int usage, const char *code, int resolution, double lambda, int interpolate,
                     void **clf) {
  Samples s;
  TrainParams tp;
  int err = read(db, &s);
  *clf = NULL;
  if (err) return err;
  if (!(err = params(&tp, usage, code, resolution, lambda, interpolate, &s))) err = train(&s, NULL, tp, (Clf **)clf);
  samplesFree(&s);
  return err;
}

int PMTrainClassifierFromSil(void *sil, void *progress, int usage, const char *code, int resolution, double lambda,
                             int interpolate, void **clf) {
  return trainFrom(fromSil, sil, usage, code, resolution, lambda, interpolate, clf);
}

int PMTrainClassifierFromMts(void *mts, void *progress, int usage, const char *code, int resolution, double lambda,
                             int interpolate, void **clf) {
  return trainFrom(fromMts, mts, usage, code, resolution, lambda, interpolate, clf);
}

/* a search predictor: the mean patch of all samples, whatever their labels */
static int trainSearch(Reader read, void *db, const char *code, double lambda, SearchParams sp, void **clf) {
  Samples s;
  TrainParams tp;
  int err = read(db, &s);
  Clf *c = NULL;
  *clf = NULL;
  if (err) return err;
  if (sp.inv.invariance != 0 && sp.inv.invariance != INVARIANCE_RST && sp.inv.invariance != INVARIANCE_AFFINE)
    err = PMFAIL(PME_INVARIANCE, "unknown invariance type %d", sp.inv.invariance);
  else if (!(err = params(&tp, 0, code, sp.res12, lambda, 0, &s)) && !(c = newClf(&s, 1, 1))) err = PME_GENERAL;
  for (int i = 0; c && i < s.n; i++)
    for (size_t j = 0; j < area(&s); j++) c->pix[j] += s.pix[i * area(&s) + j] / s.n;
  if (c) c->tp = tp, c->sp = sp, c->count[0] = s.n;
  samplesFree(&s);
  *clf = c;
  return err;
}

int PMTrainSearchClassifierFromSil(void *sil, void *progress, const char *code, double lambda, SearchParams sp, void **clf) {
  return trainSearch(fromSil, sil, code, lambda, sp, clf);
}

int PMTrainSearchClassifierFromMts(void *mts, void *progress, const char *code, double lambda, SearchParams sp, void **clf) {
  return trainSearch(fromMts, mts, code, lambda, sp, clf);
}

int PMGetErrormessage(int code, char *buf, size_t *len) {
  static const struct { int code; const char *text; } texts[] = {
    {0, "no error"}, {PME_SEARCH_ACCESS, "the samples cannot be read for search training"},
    {PME_DIMENSION, "the image dimensions do not match"}, {PME_FEATUREMAP, "the feature windows are inconsistent"},
    {PME_INVARIANCE, "invalid invariance type"}, {PME_USAGE, "the sample labels do not fit the usage"},
    {-7, "regression failed"}, {PME_CREATE, "the predictor cannot be created"},
    {PME_HOLDOUT_SMALL, "the hold-out size is too small"}, {PME_HOLDOUT_LARGE, "the hold-out size is too large"},
    {PME_PREPRO, "invalid preprocessing code"}, {PME_NOT_IN_CLF, "a sample's class is not in the predictor"},
    {PME_ACCESS, "the samples cannot be read"}, {PME_GENERAL, "general error"}};
  const char *text = "unknown error";
  for (size_t i = 0; i < sizeof texts / sizeof *texts; i++)
    if (texts[i].code == code) text = texts[i].text;
  return len && CvStubPutA(text, buf, (intptr_t *)len) == 0;
}

/* ---- tests ---- */

typedef struct {
  CvObject obj;
  TrainParams tp;
  int n, classes, dim; /* examples, classes (0 for regression), output dimension */
  char **names;
  int *truth, *pred;
  double *conf, *dist, *target, *value, *mse; /* per example; dist: classes, target and value: dim each */
} Test;

static void testDestroy(CvObject *o) {
  Test *t = (Test *)o;
  for (int i = 0; t->names && i < t->classes; i++) free(t->names[i]);
  free(t->names), free(t->truth), free(t->pred), free(t->conf), free(t->dist), free(t->target), free(t->value);
  free(t->mse), free(t);
}

static Test *newTest(int n, int classes, int dim) {
  Test *t = cvobj_alloc(sizeof(Test), CVOBJ_KIND_OTHER, testDestroy);
  if (!t) return fail(E_MEMORY, "out of memory");
  t->n = n, t->classes = classes, t->dim = dim;
  t->names = calloc(classes + 1, sizeof(char *)), t->truth = calloc(n + 1, sizeof(int)), t->pred = calloc(n + 1, sizeof(int));
  t->conf = calloc(n + 1, sizeof(double)), t->dist = calloc((size_t)n * classes + 1, sizeof(double));
  t->target = calloc((size_t)n * dim + 1, sizeof(double)), t->value = calloc((size_t)n * dim + 1, sizeof(double));
  t->mse = calloc(n + 1, sizeof(double));
  if (t->names && t->truth && t->pred && t->conf && t->dist && t->target && t->value && t->mse) return t;
  testDestroy(&t->obj);
  return fail(E_MEMORY, "out of memory");
}

/* a test of the predictions of s's samples, with c's classes and output dimension */
static int newTestOf(const Clf *c, const Samples *s, Test **out) {
  *out = NULL;
  if (s->w != c->w || s->h != c->h || s->planes != c->planes || s->ox != c->ox || s->oy != c->oy || s->dim != c->dim)
    return PMFAIL(PME_DIMENSION, "the samples do not fit the predictor's feature window or labels");
  Test *t = newTest(s->n, c->dim ? 0 : c->n, c->dim ? c->dim : c->n);
  for (int k = 0; t && k < t->classes; k++)
    if (!(t->names[k] = strdup(c->names[k]))) testDestroy(&t->obj), t = NULL;
  if (t) t->tp = c->tp;
  *out = t;
  return t ? 0 : PME_GENERAL;
}

/* predicts sample i of s at its origin into t */
static int testOne(const Clf *c, const Samples *s, int i, Test *t) {
  const double *patch = s->pix + i * area(s);
  double e = 0;
  if (c->dim) {
    regress(c, patch, t->value + i * c->dim);
    for (int j = 0; j < c->dim; j++) {
      t->target[i * c->dim + j] = s->vec[i * c->dim + j];
      e += pow(t->value[i * c->dim + j] - t->target[i * c->dim + j], 2) / c->dim;
    }
  } else {
    double *conf = t->dist + (size_t)i * c->n;
    if ((t->truth[i] = nameIndex(c->names, c->n, s->names[i])) < 0)
      return PMFAIL(PME_NOT_IN_CLF, "class '%s' is not in the predictor", s->names[i]);
    t->pred[i] = classify(c, patch, conf), t->conf[i] = conf[t->pred[i]];
    for (int k = 0; k < c->n; k++) e += pow(conf[k] - (k == t->truth[i]), 2) / c->n;
  }
  t->mse[i] = e;
  return 0;
}

static int sampleTest(Reader read, void *db, void *clf, void **result) {
  Clf *c = asClf(clf, 0);
  Samples s;
  int err = c ? read(db, &s) : PMFAIL(PME_CREATE, "no Polimago predictor");
  Test *t = NULL;
  if (!err) {
    err = newTestOf(c, &s, &t);
    for (int i = 0; !err && i < s.n; i++) err = testOne(c, &s, i, t);
    samplesFree(&s);
  }
  if (err && t) testDestroy(&t->obj), t = NULL;
  *result = t;
  return err;
}

int PMSampleTestOnSil(void *sil, void *progress, void *clf, void **result) { return sampleTest(fromSil, sil, clf, result); }
int PMSampleTestOnMts(void *mts, void *progress, void *clf, void **result) { return sampleTest(fromMts, mts, clf, result); }

/* trains without each block of hold samples and predicts that block */
static int leaveOut(Reader read, void *db, int hold, int usage, const char *code, int resolution, double lambda,
                    int interpolate, void **result) {
  Samples s;
  TrainParams tp;
  Test *t = NULL;
  int err = read(db, &s);
  *result = NULL;
  if (err) return err;
  char *use = malloc(s.n);
  if ((err = params(&tp, usage, code, resolution, lambda, interpolate, &s))) {
  } else if (hold < 1) err = PMFAIL(PME_HOLDOUT_SMALL, "hold-out size %d", hold);
  else if (hold >= s.n) err = PMFAIL(PME_HOLDOUT_LARGE, "hold-out size %d of %d samples", hold, s.n);
  else if (!use) err = PMFAIL(PME_GENERAL, "out of memory");
  for (int b = 0; !err && b < s.n; b += hold) {
    Clf *c;
    for (int i = 0; i < s.n; i++) use[i] = i < b || i >= b + hold;
    err = train(&s, use, tp, &c);
    if (!err && !t) err = newTestOf(c, &s, &t);
    for (int i = b; !err && i < s.n && i < b + hold; i++) err = testOne(c, &s, i, t);
    if (c) clfDestroy(&c->obj);
  }
  if (err && t) testDestroy(&t->obj), t = NULL;
  free(use);
  samplesFree(&s);
  *result = t;
  return err;
}

int PMLeaveOutTestOnSil(void *sil, void *progress, int hold, int usage, const char *code, int resolution, double lambda,
                        int interpolate, void **result) {
  return leaveOut(fromSil, sil, hold, usage, code, resolution, lambda, interpolate, result);
}

int PMLeaveOutTestOnMts(void *mts, void *progress, int hold, int usage, const char *code, int resolution, double lambda,
                        int interpolate, void **result) {
  return leaveOut(fromMts, mts, hold, usage, code, resolution, lambda, interpolate, result);
}

static Test *asTest(void *h) {
  Test *t = cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == testDestroy ? h : NULL;
  return t ? t : fail(E_WRONGOBJ, "no Polimago test result");
}

/* the test, if i is one of its examples and j one of cols columns */
static Test *testAt(void *h, int i, int j, int cols) {
  Test *t = asTest(h);
  if (t && i >= 0 && i < t->n && j >= 0 && j < cols) return t;
  if (t) CvStubSetError(E_INDEX, "no value (%d, %d)", i, j);
  return NULL;
}

int PMGetTestResultNumExamples(void *h) { Test *t = asTest(h); return t ? t->n : -1; }
void PMGetTestResultTrainParams(void *h, TrainParams *tp) { Test *t = asTest(h); if (t) *tp = t->tp; }
int PMGetTestResultOutputDimension(void *h) { Test *t = asTest(h); return t ? t->dim : -1; }
int PMGetTestResultNumClasses(void *h) { Test *t = asTest(h); return t ? t->classes : -1; }

static double regressionValue(void *h, int i, int d, int predicted) {
  Test *t = asTest(h);
  t = t && !t->classes ? testAt(h, i, d, t->dim) : NULL;
  return t ? (predicted ? t->value : t->target)[i * t->dim + d] : 0;
}

double PMGetTestResultTargetValue(void *h, int i, int d) { return regressionValue(h, i, d, 0); }
double PMGetTestResultNumericalPrediction(void *h, int i, int d) { return regressionValue(h, i, d, 1); }

double PMGetTestResultTotalMeanSquareError(void *h) {
  Test *t = asTest(h);
  double s = 0;
  for (int i = 0; t && i < t->n; i++) s += t->mse[i] / t->n;
  return s;
}

double PMGetTestResultExampleMeanSquareError(void *h, int i) { Test *t = testAt(h, i, 0, 1); return t ? t->mse[i] : 0; }

static const char *testClass(void *h, int k) {
  Test *t = asTest(h);
  if (t && (k < 0 || k >= t->classes)) CvStubSetError(E_INDEX, "no class %d", k);
  return t && k >= 0 && k < t->classes ? t->names[k] : NULL;
}

int PMGetTestResultClassLabel(void *h, int k, char *label) {
  const char *s = testClass(h, k);
  intptr_t n = 256;
  return s && CvStubPutA(s, label, &n) == 0;
}

int PMGetTestResultClassLabelW(void *h, int k, uint16_t *label) {
  const char *s = testClass(h, k);
  intptr_t n = 256;
  return s && CvStubPutW(s, label, &n) == 0;
}

int PMGetTestResultNumErrors(void *h) {
  Test *t = asTest(h);
  int e = 0;
  for (int i = 0; t && t->classes && i < t->n; i++) e += t->pred[i] != t->truth[i];
  return t ? e : -1;
}

double PMGetTestResultErrorRate(void *h) { Test *t = asTest(h); return t && t->n ? (double)PMGetTestResultNumErrors(h) / t->n : 0; }

static Test *classAt(void *h, int i, int k) {
  Test *t = asTest(h);
  return t && t->classes ? testAt(h, i, k, t->classes) : NULL;
}

int PMGetTestResultTrueClassIndex(void *h, int i) { Test *t = classAt(h, i, 0); return t ? t->truth[i] : -1; }
int PMGetTestResultPredictedClass(void *h, int i) { Test *t = classAt(h, i, 0); return t ? t->pred[i] : -1; }
double PMGetTestResultConfidence(void *h, int i) { Test *t = classAt(h, i, 0); return t ? t->conf[i] : 0; }
double PMGetTestResultConfidenceDistribution(void *h, int i, int k) {
  Test *t = classAt(h, i, k);
  return t ? t->dist[(size_t)i * t->classes + k] : 0;
}

/* ---- search ---- */

typedef struct { const Clf *c; Pix p; double *t, norm; int calls; } Search; /* t: the mean patch less its mean */

static int startSearch(Search *s, const Clf *c, void *img) {
  size_t n = clfArea(c);
  double mean = 0, ss = 0;
  *s = (Search){c};
  if (!pixOf(img, c->planes, &s->p)) return 0;
  if (!(s->t = malloc(sizeof(double) * n))) return free(s->p.v), CvStubSetError(E_MEMORY, "out of memory"), 0;
  for (size_t i = 0; i < n; i++) mean += c->pix[i] / n;
  for (size_t i = 0; i < n; i++) s->t[i] = c->pix[i] - mean, ss += s->t[i] * s->t[i];
  s->norm = sqrt(ss);
  return 1;
}

static void endSearch(Search *s) { free(s->p.v), free(s->t); }

/* normalised correlation of the mean patch with the window whose origin is at (x, y); -2 outside */
static double ncc(Search *s, int x, int y) {
  const Clf *c = s->c;
  double sa = 0, saa = 0, sta = 0, n = (double)clfArea(c);
  const double *t = s->t;
  x -= c->ox, y -= c->oy;
  if (x < 0 || y < 0 || x + c->w > s->p.w || y + c->h > s->p.h) return -2;
  s->calls++;
  for (int k = 0; k < c->planes; k++)
    for (int j = 0; j < c->h; j++) {
      const double *a = s->p.v + ((size_t)k * s->p.h + y + j) * s->p.w + x;
      for (int i = 0; i < c->w; i++, t++) sa += a[i], saa += a[i] * a[i], sta += *t * a[i];
    }
  double var = saa - sa * sa / n;
  return var > 1e-9 && s->norm > 1e-9 ? sta / (s->norm * sqrt(var)) : 0;
}

/* Climbs from h's position in NumClfs steps: each moves to the best point at most r from it, r0 in
 * the first step, half as far in each next (at least 1). Records each step in trace; returns the
 * steps done, -1 if the start's window leaves the image. */
static int inspect(Search *s, int r0, Hit *h, Hit *trace) {
  int x = (int)lround(h->g[0]), y = (int)lround(h->g[1]), steps = s->c->sp.numClfs;
  double q = ncc(s, x, y);
  if (q < -1) return CvStubSetError(E_PARAMETER, "the feature window around (%d, %d) leaves the image", x, y), -1;
  steps = steps < 1 ? 1 : steps > 10 ? 10 : steps;
  for (int k = 0; k < steps; k++) {
    int d = r0 >> k > 1 ? r0 >> k : 1, bx = x, by = y;
    for (int dy = -d; dy <= d; dy++)
      for (int dx = -d; dx <= d; dx++) {
        double v = ncc(s, x + dx, y + dy);
        if (v > q) q = v, bx = x + dx, by = y + dy;
      }
    x = bx, y = by;
    h->q = q, h->g[0] = x, h->g[1] = y;
    if (trace) trace[k] = *h;
  }
  return steps;
}

/* a start at (x, y) with the identity for the other parameters of the invariance type */
static Hit start(const Clf *c, int x, int y) {
  Hit h = {0, {x, y}};
  if (c->sp.inv.invariance == INVARIANCE_RST || c->sp.inv.invariance == INVARIANCE_AFFINE) h.g[2] = 1;
  if (c->sp.inv.invariance == INVARIANCE_AFFINE) h.g[5] = 1;
  return h;
}

/* the first step's reach: the extraction radius, for a grid search at least half the grid step */
static int radius(const Clf *c, double step) {
  double r = fmax(c->sp.inv.radius, step / 2);
  return r > 1 ? (int)ceil(r) : 1;
}

static int byQuality(const void *a, const void *b) {
  double qa = ((const Hit *)a)->q, qb = ((const Hit *)b)->q;
  return (qa < qb) - (qa > qb);
}

int PMGridSearch(void *clf, void *img, int l, int t, int r, int b, double step, double threshold, double locality,
                 int maxNum, Hit *results, int *numCalls) {
  Clf *c = asClf(clf, 1);
  Search s;
  *numCalls = 0;
  if (!c || !startSearch(&s, c, img)) return -1;
  int st = step >= 1 ? (int)lround(step) : 1, r0 = radius(c, st), n = 0, cap = 0, kept = 0;
  Hit *hits = NULL;
  for (int y = t; y <= b; y += st)
    for (int x = l; x <= r; x += st) {
      Hit h = start(c, x, y);
      if (inspect(&s, r0, &h, NULL) < 0 || h.q < threshold) continue;
      Hit *more = n < cap ? hits : realloc(hits, sizeof(Hit) * (cap = cap ? 2 * cap : 64));
      if (!more) return free(hits), endSearch(&s), CvStubSetError(E_MEMORY, "out of memory"), -1;
      (hits = more)[n++] = h;
    }
  qsort(hits, n, sizeof(Hit), byQuality);
  for (int i = 0; i < n && kept < maxNum; i++) {
    int near = 0;
    for (int k = 0; k < kept && !near; k++)
      near = hypot(hits[i].g[0] - results[k].g[0], hits[i].g[1] - results[k].g[1]) <= fmax(locality, 0);
    if (!near) results[kept++] = hits[i];
  }
  *numCalls = s.calls;
  free(hits);
  endSearch(&s);
  return kept;
}

static int inspectFrom(void *clf, void *img, Hit *h, int *depth, Hit *trace) {
  Clf *c = asClf(clf, 1);
  Search s;
  *depth = 0;
  if (!c || !startSearch(&s, c, img)) return 0;
  int steps = inspect(&s, radius(c, 0), h, trace);
  endSearch(&s);
  *depth = steps > 0 ? steps : 0;
  return steps >= 0;
}

int PMInspect(void *clf, void *img, Hit *h, int *depth) { return inspectFrom(clf, img, h, depth, NULL); }
int PMInspectD(void *clf, void *img, Hit *h, int *depth, Hit *trace) { return inspectFrom(clf, img, h, depth, trace); }

void PMGetSearchClfTrainParams(void *clf, TrainParams *tp, SearchParams *sp) {
  Clf *c = asClf(clf, 1);
  if (c) *tp = c->tp, *sp = c->sp;
}

static Matrix2D matrixOf(const Clf *c, const double *g) {
  int inv = c ? c->sp.inv.invariance : 0;
  if (inv == INVARIANCE_RST) return (Matrix2D){g[2], -g[3], g[3], g[2]};
  if (inv == INVARIANCE_AFFINE) return (Matrix2D){g[2], g[3], g[4], g[5]};
  return (Matrix2D){1, 0, 0, 1};
}

void PMGetXY(void *clf, Hit h, double *x, double *y) { *x = h.g[0], *y = h.g[1]; }

void PMGetScaleAngle(void *clf, Hit h, double *scale, double *angle) {
  Matrix2D m = matrixOf(asClf(clf, 1), h.g);
  *scale = sqrt(fabs(m.a11 * m.a22 - m.a12 * m.a21)), *angle = atan2(m.a21, m.a11);
}

void PMGetMatrix(void *clf, Hit h, Matrix2D *m) { *m = matrixOf(asClf(clf, 1), h.g); }

/* the feature window at the transformation g out of the source (nearest pixels, 0 outside) */
int PMSearchResultToImage(void *clf, void *source, Transformation g, void **target) {
  Clf *c = asClf(clf, 1);
  *target = NULL;
  if (!c || !IsImage(source) || ImageDimension(source) < c->planes)
    return c ? CvStubSetError(E_PARAMETER, "no image with %d planes", c->planes), 0 : 0;
  Matrix2D m = matrixOf(c, g.v);
  if (!CreateGenericImageDT(c->planes, c->w, c->h, ImageDatatype(source, 0), target)) return 0;
  for (int k = 0; k < c->planes; k++)
    for (int j = 0; j < c->h; j++)
      for (int i = 0; i < c->w; i++) {
        int x = (int)lround(g.v[0] + m.a11 * (i - c->ox) + m.a12 * (j - c->oy));
        int y = (int)lround(g.v[1] + m.a21 * (i - c->ox) + m.a22 * (j - c->oy));
        int in = x >= 0 && y >= 0 && x < ImageWidth(source) && y < ImageHeight(source);
        CvStubSetPixel(*target, k, i, j, in ? CvStubGetPixel(source, k, x, y) : 0);
      }
  return 1;
}

/* ---- files: a magic line, then the structures and arrays in the machine's byte order ---- */

static const char MAGIC[] = "Polimago stand-in 1\n";

static int put(FILE *f, const void *p, size_t n) { return fwrite(p, 1, n, f) == n; }
static int get(FILE *f, void *p, size_t n) { return fread(p, 1, n, f) == n; }

static int putText(FILE *f, const char *s) { int n = (int)strlen(s); return put(f, &n, sizeof n) && put(f, s, n); }

static char *getText(FILE *f) {
  int n;
  char *s = get(f, &n, sizeof n) && n >= 0 && n < 1 << 20 ? malloc(n + 1) : NULL;
  if (s && !get(f, s, n)) free(s), s = NULL;
  if (s) s[n] = 0;
  return s;
}

static FILE *openFile(const char *name, int write, int kind) {
  FILE *f = name ? fopen(name, write ? "wb" : "rb") : NULL;
  char magic[sizeof MAGIC];
  int k = -1;
  if (f && write && !(put(f, MAGIC, sizeof MAGIC - 1) && put(f, &kind, sizeof kind))) fclose(f), f = NULL;
  if (f && !write && !(get(f, magic, sizeof MAGIC - 1) && !memcmp(magic, MAGIC, sizeof MAGIC - 1) && get(f, &k, sizeof k) && k == kind))
    fclose(f), f = NULL, errno = EINVAL;
  if (!f) CvStubSetError(E_FILEIO, "cannot %s '%s': %s", write ? "write" : "read", name ? name : "", strerror(errno));
  return f;
}

static int closeFile(FILE *f, int ok, const char *name) {
  if (fclose(f) != 0) ok = 0;
  if (!ok) CvStubSetError(E_FILEIO, "'%s' cannot be written or is damaged", name);
  return ok;
}

static int saveClf(const char *name, void *clf, int search) {
  Clf *c = asClf(clf, search);
  FILE *f = c ? openFile(name, 1, search) : NULL;
  if (!f) return 0;
  int ok = put(f, &c->tp, sizeof c->tp) && put(f, &c->sp, sizeof c->sp) && put(f, &c->w, 7 * sizeof(int)); /* w..n */
  for (int k = 0; ok && c->names && k < c->n; k++) ok = putText(f, c->names[k]);
  ok = ok && put(f, c->count, sizeof(int) * c->n) && put(f, c->pix, sizeof(double) * c->n * clfArea(c)) &&
       (!c->dim || put(f, c->vec, sizeof(double) * c->n * c->dim));
  return closeFile(f, ok, name);
}

static int openClf(const char *name, void **clf, int search) {
  FILE *f = openFile(name, 0, search);
  Samples s = {0};
  Clf *c = NULL, h;
  *clf = NULL;
  if (!f) return 0;
  int ok = get(f, &h.tp, sizeof h.tp) && get(f, &h.sp, sizeof h.sp) && get(f, &h.w, 7 * sizeof(int)) && h.w > 0 &&
           h.h > 0 && h.planes > 0 && h.n > 0 && h.dim >= 0 && (double)h.w * h.h * h.planes * h.n < 1e9;
  if (ok) s = (Samples){.w = h.w, .h = h.h, .planes = h.planes, .ox = h.ox, .oy = h.oy, .dim = h.dim};
  ok = ok && (c = newClf(&s, h.n, search));
  if (ok) c->tp = h.tp, c->sp = h.sp;
  for (int k = 0; ok && c->names && k < c->n; k++) ok = (c->names[k] = getText(f)) != NULL;
  ok = ok && get(f, c->count, sizeof(int) * c->n) && get(f, c->pix, sizeof(double) * c->n * clfArea(c)) &&
       (!c->dim || get(f, c->vec, sizeof(double) * c->n * c->dim));
  if (!closeFile(f, ok, name) && c) clfDestroy(&c->obj), c = NULL;
  *clf = c;
  return c != NULL;
}

int PMSaveClf(const char *name, void *clf) { return saveClf(name, clf, 0); }
int PMSaveClfW(const uint16_t *name, void *clf) { return CVSTUB_UTF8(u, name, saveClf(u, clf, 0)); }
int PMOpenClf(const char *name, void **clf) { return openClf(name, clf, 0); }
int PMOpenClfW(const uint16_t *name, void **clf) { return CVSTUB_UTF8(u, name, openClf(u, clf, 0)); }
int PMSaveSearchClf(const char *name, void *clf) { return saveClf(name, clf, 1); }
int PMSaveSearchClfW(const uint16_t *name, void *clf) { return CVSTUB_UTF8(u, name, saveClf(u, clf, 1)); }
int PMOpenSearchClf(const char *name, void **clf) { return openClf(name, clf, 1); }
int PMOpenSearchClfW(const uint16_t *name, void **clf) { return CVSTUB_UTF8(u, name, openClf(u, clf, 1)); }

static int saveTest(const char *name, void *h) {
  Test *t = asTest(h);
  FILE *f = t ? openFile(name, 1, 2) : NULL;
  if (!f) return 0;
  size_t n = t->n, c = t->classes, d = t->dim;
  int ok = put(f, &t->tp, sizeof t->tp) && put(f, &t->n, 3 * sizeof(int));
  for (size_t k = 0; ok && k < c; k++) ok = putText(f, t->names[k]);
  ok = ok && put(f, t->truth, sizeof(int) * n) && put(f, t->pred, sizeof(int) * n) && put(f, t->conf, sizeof(double) * n) &&
       put(f, t->dist, sizeof(double) * n * c) && put(f, t->target, sizeof(double) * n * d) &&
       put(f, t->value, sizeof(double) * n * d) && put(f, t->mse, sizeof(double) * n);
  return closeFile(f, ok, name);
}

static int openTest(const char *name, void **result) {
  FILE *f = openFile(name, 0, 2);
  Test *t = NULL, h;
  *result = NULL;
  if (!f) return 0;
  int ok = get(f, &h.tp, sizeof h.tp) && get(f, &h.n, 3 * sizeof(int)) && h.n >= 0 && h.classes >= 0 && h.dim >= 0 &&
           (double)h.n * (h.classes + h.dim + 1) < 1e9 && (t = newTest(h.n, h.classes, h.dim));
  size_t n = h.n, c = h.classes, d = h.dim;
  for (size_t k = 0; ok && k < c; k++) ok = (t->names[k] = getText(f)) != NULL;
  ok = ok && get(f, t->truth, sizeof(int) * n) && get(f, t->pred, sizeof(int) * n) && get(f, t->conf, sizeof(double) * n) &&
       get(f, t->dist, sizeof(double) * n * c) && get(f, t->target, sizeof(double) * n * d) &&
       get(f, t->value, sizeof(double) * n * d) && get(f, t->mse, sizeof(double) * n);
  if (t) t->tp = h.tp;
  if (!closeFile(f, ok, name) && t) testDestroy(&t->obj), t = NULL;
  *result = t;
  return t != NULL;
}

int PMSaveTestResult(const char *name, void *h) { return saveTest(name, h); }
int PMSaveTestResultW(const uint16_t *name, void *h) { return CVSTUB_UTF8(u, name, saveTest(u, h)); }
int PMOpenTestResult(const char *name, void **h) { return openTest(name, h); }
int PMOpenTestResultW(const uint16_t *name, void **h) { return CVSTUB_UTF8(u, name, openTest(u, h)); }

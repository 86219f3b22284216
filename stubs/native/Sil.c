/* Stand-in, not the vendor runtime: libSil.so stands in for the native sample image list library
 * "Sil" behind Evtetix.Cvb.SampleDatabase's SilLib (SampleClassificationImageList, SampleRegressionImageList). A small
 * working replacement: a list holds image samples, each with a label (a string or a float vector
 * of the list's dimension); samples with equal labels form a class, in the order classes were first
 * met, and a class goes when its last sample does. Samples are cut from a source image by the list's
 * image geometry (size, planes, data type); the feature window and its origin are kept with it.
 * Labels can be changed (to an existing one: the classes merge) and removed, lists transformed
 * through callbacks, and stored to / loaded from a file (a text header, the pixels in binary).
 * There is no Manto2 file format here: an import from Manto reads the stand-in's own file of a
 * string-labelled list. Only image samples are kept (no float vector data). Handles are CvObjects
 * (cvobject.h) released by libCVCImg's ReleaseObject; the labels and samples a list hands out stay
 * owned by it. Functions return 0 (string getters: the size) or a negative E_* code, handles NULL
 * on error, the last error set through CvStubSetError. */
#include <stdio.h>
#include <string.h>
#include <errno.h>
#include <time.h>
#include <sys/time.h>
#include "cvobject.h"
#include "cvcimg.h"

typedef struct { uint16_t year, month, dayOfWeek, day, hour, minute, second, ms; } SystemTime;

typedef struct { CvObject obj; int dim; } LabelType; /* dim 0: string labels */
typedef struct { CvObject obj; int w, h, planes, dt, fl, ft, fw, fh, ox, oy; } DataType;
typedef struct SilList SilList;
typedef struct { CvObject obj; SilList *owner; char *str; float *vec; int dim, excluded; } Label;
typedef struct { CvObject obj; void *image; Label *label; } Data;
struct SilList {
  CvObject obj;
  LabelType *lt;
  DataType *dt;
  Label **labels;
  Data **data; /* samples in the order they were added */
  int nlabels, ndata;
  char *comment;
  SystemTime created, modified;
};

typedef int (*TransformCallback)(void *priv, void *in, void **out);

static const char MAGIC[] = "Sil stand-in sample list 1";

/* ---- objects ---- */

static void labelDestroy(CvObject *o) { Label *l = (Label *)o; free(l->str); free(l->vec); free(l); }
static void dataDestroy(CvObject *o) { Data *d = (Data *)o; ReleaseObject(&d->image); free(d); }
static void listDestroy(CvObject *o) {
  SilList *s = (SilList *)o;
  for (int i = 0; i < s->ndata; i++) s->data[i]->label = NULL, cvobj_release(s->data[i]);
  for (int i = 0; i < s->nlabels; i++) s->labels[i]->owner = NULL, cvobj_release(s->labels[i]);
  cvobj_release(s->lt); cvobj_release(s->dt);
  free(s->labels); free(s->data); free(s->comment); free(s);
}
static void labelTypeDestroy(CvObject *o) { free(o); }
static void dataTypeDestroy(CvObject *o) { free(o); }

/* the handle as the object that `destroy` frees, else NULL with an error */
static void *as(void *h, void (*destroy)(CvObject *), const char *what) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == destroy) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no sample list %s", h, what);
  return NULL;
}
#define AS_LIST(h) ((SilList *)as(h, listDestroy, "object"))
#define AS_LABEL(h) ((Label *)as(h, labelDestroy, "label"))
#define AS_DATA(h) ((Data *)as(h, dataDestroy, "sample"))
#define AS_LTYPE(h) ((LabelType *)as(h, labelTypeDestroy, "label type"))
#define AS_DTYPE(h) ((DataType *)as(h, dataTypeDestroy, "data type"))

static void now(SystemTime *t) {
  struct timeval tv;
  struct tm tm;
  gettimeofday(&tv, NULL);
  localtime_r(&tv.tv_sec, &tm);
  *t = (SystemTime){tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_wday, tm.tm_mday, tm.tm_hour, tm.tm_min, tm.tm_sec,
                    tv.tv_usec / 1000};
}

/* a new label of a copy of str or of dim values of vec */
static Label *newLabel(const char *str, const float *vec, int dim) {
  Label *l = cvobj_alloc(sizeof(Label), CVOBJ_KIND_OTHER, labelDestroy);
  if (l && str) l->str = strdup(str);
  if (l && vec && dim > 0 && (l->vec = malloc(dim * sizeof(float)))) memcpy(l->vec, vec, dim * sizeof(float)), l->dim = dim;
  if (l && (l->str || l->vec)) return l;
  if (l) labelDestroy(&l->obj);
  CvStubSetError(str || (vec && dim > 0) ? E_MEMORY : E_PARAMETER, "cannot make a label of that value");
  return NULL;
}

static int labelEq(const Label *a, const Label *b) {
  if (a->str || b->str) return a->str && b->str && !strcmp(a->str, b->str);
  if (a->dim != b->dim) return 0;
  for (int i = 0; i < a->dim; i++)
    if (a->vec[i] != b->vec[i]) return 0;
  return 1;
}

static DataType *newDataType(int w, int h, int planes, int dt, int fl, int ft, int fw, int fh, int ox, int oy) {
  if (w < 1 || h < 1 || planes < 1 || BitsPerPixel(dt) < 1 || fw < 1 || fh < 1 || fl < 0 || ft < 0 || fl + fw > w ||
      ft + fh > h) {
    CvStubSetError(E_PARAMETER, "invalid image geometry %d x %d x %d or feature window (%d, %d) %d x %d", w, h, planes,
                   fl, ft, fw, fh);
    return NULL;
  }
  DataType *t = cvobj_alloc(sizeof(DataType), CVOBJ_KIND_OTHER, dataTypeDestroy);
  if (t) t->w = w, t->h = h, t->planes = planes, t->dt = dt, t->fl = fl, t->ft = ft, t->fw = fw, t->fh = fh, t->ox = ox, t->oy = oy;
  else CvStubSetError(E_MEMORY, "out of memory");
  return t;
}

static LabelType *newLabelType(int dim) {
  LabelType *t = cvobj_alloc(sizeof(LabelType), CVOBJ_KIND_OTHER, labelTypeDestroy);
  if (t) t->dim = dim;
  else CvStubSetError(E_MEMORY, "out of memory");
  return t;
}

static SilList *newList(int labelDim, const DataType *dt) {
  SilList *s = cvobj_alloc(sizeof(SilList), CVOBJ_KIND_OTHER, listDestroy);
  if (!s) return CvStubSetError(E_MEMORY, "out of memory"), NULL;
  s->lt = newLabelType(labelDim);
  s->dt = newDataType(dt->w, dt->h, dt->planes, dt->dt, dt->fl, dt->ft, dt->fw, dt->fh, dt->ox, dt->oy);
  s->comment = strdup("");
  now(&s->created);
  s->modified = s->created;
  if (s->lt && s->dt && s->comment) return s;
  listDestroy(&s->obj);
  return NULL;
}

/* a copy of the w x h area at (x, y) of an image (all planes with plane 0's data type) */
static void *cropImage(void *src, int x, int y, int w, int h) {
  if (!IsImage(src)) return CvStubSetError(E_NOIMAGE, "handle %p is no image", src), NULL;
  int n = ImageDimension(src), dt = ImageDatatype(src, 0);
  if (w < 1 || h < 1 || x < 0 || y < 0 || x + w > ImageWidth(src) || y + h > ImageHeight(src))
    return CvStubSetError(E_PARAMETER, "the %d x %d area at (%d, %d) is not inside the image", w, h, x, y), NULL;
  void *out = NULL;
  if (!CreateGenericImageDT(n, w, h, dt, &out)) return NULL;
  for (int p = 0; p < n; p++)
    for (int j = 0; j < h; j++)
      for (int i = 0; i < w; i++) {
        int sdt, ddt;
        void *s = CvStubPixelAt(src, p, x + i, y + j, &sdt), *d = CvStubPixelAt(out, p, i, j, &ddt);
        CvStubWritePixel(d, ddt, CvStubReadPixel(s, sdt));
      }
  return out;
}

static int imageFits(const DataType *t, void *img) {
  return ImageWidth(img) == t->w && ImageHeight(img) == t->h && ImageDimension(img) == t->planes &&
         (ImageDatatype(img, 0) & ~CVDT_OVERLAY) == (t->dt & ~CVDT_OVERLAY);
}

/* ---- list contents ---- */

static int labelIndex(const SilList *s, const Label *like) {
  for (int i = 0; i < s->nlabels; i++)
    if (s->labels[i] == like || labelEq(s->labels[i], like)) return i;
  return -1;
}

static int numRefs(const SilList *s, const Label *l) {
  int n = 0;
  for (int i = 0; s && i < s->ndata; i++) n += s->data[i]->label == l;
  return n;
}

/* the index in s->data of the k-th sample of label li, -1 if none */
static int refIndex(const SilList *s, int li, int k) {
  for (int i = 0; li >= 0 && li < s->nlabels && i < s->ndata; i++)
    if (s->data[i]->label == s->labels[li] && k-- == 0) return i;
  return -1;
}

static void *grow(void *arr, int n) { return realloc(arr, (n + 1) * sizeof(void *)); }

/* adds the sample d (its reference passes to the list) with a label of the value of like */
static int listAdd(SilList *s, Data *d, const Label *like) {
  int li = labelIndex(s, like), err = 0;
  if (d->label) err = CvStubSetError(E_PARAMETER, "the sample is in a list already");
  else if (like->str ? s->lt->dim != 0 : s->lt->dim != like->dim)
    err = CvStubSetError(E_PARAMETER, "the label does not match the list's label type");
  else if (!imageFits(s->dt, d->image))
    err = CvStubSetError(E_PARAMETER, "the sample image does not match the list's %d x %d x %d images", s->dt->w,
                         s->dt->h, s->dt->planes);
  Label **labels = err || li >= 0 ? s->labels : grow(s->labels, s->nlabels);
  Data **data = err ? s->data : grow(s->data, s->ndata);
  if (labels) s->labels = labels;
  if (data) s->data = data;
  if (!err && (!labels || !data || (li < 0 && !(s->labels[s->nlabels] = newLabel(like->str, like->vec, like->dim)))))
    err = CvStubSetError(E_MEMORY, "out of memory");
  if (err) return cvobj_release(d), err;
  if (li < 0) s->labels[li = s->nlabels++]->owner = s;
  d->label = s->labels[li];
  s->data[s->ndata++] = d;
  now(&s->modified);
  return 0;
}

static void removeLabel(SilList *s, int li) {
  s->labels[li]->owner = NULL;
  cvobj_release(s->labels[li]);
  memmove(s->labels + li, s->labels + li + 1, (--s->nlabels - li) * sizeof(Label *));
}

/* removes sample i, and its label with its last sample */
static void removeData(SilList *s, int i) {
  Data *d = s->data[i];
  memmove(s->data + i, s->data + i + 1, (--s->ndata - i) * sizeof(Data *));
  if (!numRefs(s, d->label)) removeLabel(s, labelIndex(s, d->label));
  d->label = NULL;
  cvobj_release(d);
  now(&s->modified);
}

/* gives label li the value of like; an existing label of that value takes its samples */
static int relabel(SilList *s, int li, Label *like) {
  if (!like) return CvStubGetError(NULL);
  int err = li < 0 || li >= s->nlabels ? CvStubSetError(E_INDEX, "no label %d", li)
            : (like->str ? s->lt->dim != 0 : s->lt->dim != like->dim)
                ? CvStubSetError(E_PARAMETER, "the label does not match the list's label type") : 0;
  int to = err ? -1 : labelIndex(s, like);
  if (!err && to >= 0 && to != li) {
    for (int i = 0; i < s->ndata; i++)
      if (s->data[i]->label == s->labels[li]) s->data[i]->label = s->labels[to];
    removeLabel(s, li);
  } else if (!err) {
    Label *l = s->labels[li];
    free(l->str); free(l->vec);
    l->str = like->str, l->vec = like->vec, l->dim = like->dim;
    like->str = NULL, like->vec = NULL;
  }
  if (!err) now(&s->modified);
  cvobj_release(like);
  return err;
}

int SilGetNumDataEntries(void *sil) { SilList *s = AS_LIST(sil); return s ? s->ndata : CvStubGetError(NULL); }
int SilGetNumLabelEntries(void *sil) { SilList *s = AS_LIST(sil); return s ? s->nlabels : CvStubGetError(NULL); }

void *SilGetData(void *sil, int index) {
  SilList *s = AS_LIST(sil);
  if (s && (index < 0 || index >= s->ndata)) CvStubSetError(E_INDEX, "no sample %d", index);
  return s && index >= 0 && index < s->ndata ? s->data[index] : NULL;
}

void *SilGetLabel(void *sil, int index) {
  SilList *s = AS_LIST(sil);
  if (s && (index < 0 || index >= s->nlabels)) CvStubSetError(E_INDEX, "no label %d", index);
  return s && index >= 0 && index < s->nlabels ? s->labels[index] : NULL;
}

void *SilGetDataByLabel(void *sil, int li, int di) {
  SilList *s = AS_LIST(sil);
  int i = s ? refIndex(s, li, di) : -1;
  if (s && i < 0) CvStubSetError(E_INDEX, "no sample %d of label %d", di, li);
  return i >= 0 ? s->data[i] : NULL;
}

int SilGetLabelIndex(void *sil, void *label) {
  SilList *s = AS_LIST(sil);
  Label *l = s ? AS_LABEL(label) : NULL;
  int i = l ? labelIndex(s, l) : -1;
  return i >= 0 ? i : l ? CvStubSetError(E_INDEX, "the label is not in the list") : CvStubGetError(NULL);
}

int SilGetNumDataReferences(void *label) { Label *l = AS_LABEL(label); return l ? numRefs(l->owner, l) : CvStubGetError(NULL); }

void *SilGetLabelReference(void *data, int index) {
  Data *d = AS_DATA(data);
  if (d && (index != 0 || !d->label)) CvStubSetError(E_INDEX, "the sample has no label %d", index);
  return d && index == 0 ? d->label : NULL;
}

int SilAddItem(void *sil, void *data, void *label) {
  SilList *s = AS_LIST(sil);
  Data *d = s ? AS_DATA(data) : NULL;
  Label *l = d ? AS_LABEL(label) : NULL;
  if (!l) return CvStubGetError(NULL);
  cvobj_share(d);
  return listAdd(s, d, l);
}

int SilDeleteDataByLabel(void *sil, int li, int di) {
  SilList *s = AS_LIST(sil);
  int i = s ? refIndex(s, li, di) : -1;
  if (i >= 0) removeData(s, i);
  return i >= 0 ? 0 : s ? CvStubSetError(E_INDEX, "no sample %d of label %d", di, li) : CvStubGetError(NULL);
}

int SilDeleteLabel(void *sil, int index) {
  SilList *s = AS_LIST(sil);
  if (!s) return CvStubGetError(NULL);
  if (index < 0 || index >= s->nlabels) return CvStubSetError(E_INDEX, "no label %d", index);
  Label *l = s->labels[index];
  int n = numRefs(s, l);
  if (!n) removeLabel(s, index);
  for (int i = s->ndata - 1; n > 0; i--) /* the label goes with its last sample */
    if (s->data[i]->label == l) removeData(s, i), n--;
  return 0;
}

int SilChangeStringLabel(void *sil, int li, const char *str) {
  SilList *s = AS_LIST(sil);
  return s ? relabel(s, li, newLabel(str, NULL, 0)) : CvStubGetError(NULL);
}

int SilChangeStringLabelW(void *sil, int li, const uint16_t *str) {
  return CVSTUB_UTF8(u, str, SilChangeStringLabel(sil, li, u));
}

int SilChangeVectorLabel(void *sil, int li, const float *values, size_t dim) {
  SilList *s = AS_LIST(sil);
  return s ? relabel(s, li, newLabel(NULL, values, (int)dim)) : CvStubGetError(NULL);
}

int SilGetStatistics(void *sil, size_t *numClasses, size_t *minCount, size_t *maxCount, double *average) {
  SilList *s = AS_LIST(sil);
  if (!s || !numClasses || !minCount || !maxCount || !average)
    return s ? CvStubSetError(E_PARAMETER, "no output given") : CvStubGetError(NULL);
  size_t lo = 0, hi = 0;
  for (int i = 0; i < s->nlabels; i++) {
    size_t n = numRefs(s, s->labels[i]);
    lo = i == 0 || n < lo ? n : lo, hi = n > hi ? n : hi;
  }
  *numClasses = s->nlabels, *minCount = lo, *maxCount = hi;
  *average = s->nlabels ? (double)s->ndata / s->nlabels : 0;
  return 0;
}

/* ---- labels, samples and their types ---- */

void *SilCreateLabelTypeString(void) { return newLabelType(0); }

void *SilCreateLabelTypeFloatVector(int dim) {
  if (dim < 1) return CvStubSetError(E_PARAMETER, "invalid label dimension %d", dim), NULL;
  return newLabelType(dim);
}

void *SilCreateDataTypeImage(int w, int h, int planes, int dt, int fl, int ft, int fw, int fh, int ox, int oy) {
  return newDataType(w, h, planes, dt, fl, ft, fw, fh, ox, oy);
}

void *SilCreate(void *labelType, void *dataType) {
  LabelType *lt = AS_LTYPE(labelType);
  DataType *dt = lt ? AS_DTYPE(dataType) : NULL;
  return dt ? newList(lt->dim, dt) : NULL;
}

void *SilGetLabelType(void *sil) { SilList *s = AS_LIST(sil); return s ? s->lt : NULL; }
void *SilGetDataType(void *sil) { SilList *s = AS_LIST(sil); return s ? s->dt : NULL; }
int SilGetLabelTypeEnum(void *sil) { SilList *s = AS_LIST(sil); return s ? s->lt->dim > 0 : -1; }
int SilGetDataTypeEnum(void *sil) { SilList *s = AS_LIST(sil); return s ? 0 : -1; } /* image data */

void *SilCreateStringLabel(const char *str) { return newLabel(str, NULL, 0); }
void *SilCreateStringLabelW(const uint16_t *str) {
  char *u = CvStubUtf16ToUtf8(str);
  void *l = newLabel(u, NULL, 0);
  free(u);
  return l;
}
void *SilCreateVectorLabel(const float *values, size_t dim) { return newLabel(NULL, values, (int)dim); }

void *SilCreateImageData(void *image, int x, int y, int w, int h) {
  void *img = cropImage(image, x, y, w, h);
  Data *d = img ? cvobj_alloc(sizeof(Data), CVOBJ_KIND_OTHER, dataDestroy) : NULL;
  if (d) d->image = img;
  else if (img) ReleaseObject(&img), CvStubSetError(E_MEMORY, "out of memory");
  return d;
}

/* the image stays owned by the sample */
int SilGetImageData(void *data, void **image) {
  Data *d = AS_DATA(data);
  if (image) *image = d ? d->image : NULL;
  return d ? 0 : CvStubGetError(NULL);
}

int SilGetImageDataGeometry(void *dataType, int *w, int *h, int *planes, int *dt) {
  DataType *t = AS_DTYPE(dataType);
  if (!t) return CvStubGetError(NULL);
  *w = t->w, *h = t->h, *planes = t->planes, *dt = t->dt;
  return 0;
}

int SilGetFeatureWindow(void *dataType, int *l, int *t, int *w, int *h, int *ox, int *oy) {
  DataType *d = AS_DTYPE(dataType);
  if (!d) return CvStubGetError(NULL);
  *l = d->fl, *t = d->ft, *w = d->fw, *h = d->fh, *ox = d->ox, *oy = d->oy;
  return 0;
}

int SilSetFeatureWindow(void *dataType, int l, int t, int w, int h, int ox, int oy) {
  DataType *d = AS_DTYPE(dataType), *n = d ? newDataType(d->w, d->h, d->planes, d->dt, l, t, w, h, ox, oy) : NULL;
  if (!n) return CvStubGetError(NULL);
  d->fl = l, d->ft = t, d->fw = w, d->fh = h, d->ox = ox, d->oy = oy;
  cvobj_release(n);
  return 0;
}

int SilGetFringes(void *dataType, int *l, int *t, int *r, int *b) {
  DataType *d = AS_DTYPE(dataType);
  if (!d) return CvStubGetError(NULL);
  *l = d->fl, *t = d->ft, *r = d->w - d->fl - d->fw, *b = d->h - d->ft - d->fh;
  return 0;
}

int SilGetFloatVectorLabelDim(void *labelType, size_t *dim) {
  LabelType *t = AS_LTYPE(labelType);
  if (t && !t->dim) CvStubSetError(E_PARAMETER, "the labels are strings");
  *dim = t ? t->dim : 0;
  return t && t->dim ? 0 : CvStubGetError(NULL);
}

/* size-then-fill: a NULL target only reports the number of values */
int SilGetFloatVectorLabel(void *label, float *target, size_t *size) {
  Label *l = AS_LABEL(label);
  if (l && !l->vec) CvStubSetError(E_PARAMETER, "the label is a string");
  if (!l || !l->vec) return CvStubGetError(NULL);
  if (target) memcpy(target, l->vec, (*size < (size_t)l->dim ? *size : (size_t)l->dim) * sizeof(float));
  *size = l->dim;
  return 0;
}

/* the stand-in keeps image samples only */
int SilGetFloatVectorDataDim(void *dataType, size_t *dim) {
  *dim = 0;
  return CvStubSetError(E_NOTSUPPORTED, "the sample list stand-in keeps image samples only");
}

int SilGetFloatVectorData(void *data, float *target, size_t *size) { return SilGetFloatVectorDataDim(data, size); }

int SilGetExcludedFlag(void *label, int *excluded) {
  Label *l = AS_LABEL(label);
  if (l) *excluded = l->excluded;
  return l ? 0 : CvStubGetError(NULL);
}

int SilSetExcludedFlag(void *label, int exclude) {
  Label *l = AS_LABEL(label);
  if (l) l->excluded = exclude != 0;
  if (l && l->owner) now(&l->owner->modified);
  return l ? 0 : CvStubGetError(NULL);
}

/* ---- strings and dates ---- */

/* size-then-fill (cvcimg.h); returns the size (> 0) or a negative code */
static int putString(const char *s, void *buf, size_t *size, int wide) {
  if (!s) return CvStubGetError(NULL);
  int r = wide ? CvStubPutW(s, buf, (intptr_t *)size) : CvStubPutA(s, buf, (intptr_t *)size);
  return r ? CvStubSetError(r, "no size given") : (int)*size;
}

static const char *labelString(void *label) {
  Label *l = AS_LABEL(label);
  if (l && !l->str) CvStubSetError(E_PARAMETER, "the label is a vector");
  return l ? l->str : NULL;
}

int SilGetStringLabel(void *label, char *buf, size_t *size) { return putString(labelString(label), buf, size, 0); }
int SilGetStringLabelW(void *label, uint16_t *buf, size_t *size) { return putString(labelString(label), buf, size, 1); }

static const char *comment(void *sil) { SilList *s = AS_LIST(sil); return s ? s->comment : NULL; }
int SilGetComment(void *sil, char *buf, size_t *size) { return putString(comment(sil), buf, size, 0); }
int SilGetCommentW(void *sil, uint16_t *buf, size_t *size) { return putString(comment(sil), buf, size, 1); }

int SilSetComment(void *sil, const char *text) {
  SilList *s = AS_LIST(sil);
  char *c = s ? strdup(text ? text : "") : NULL;
  if (!c) return s ? CvStubSetError(E_MEMORY, "out of memory") : CvStubGetError(NULL);
  free(s->comment);
  s->comment = c;
  now(&s->modified);
  return 0;
}

int SilSetCommentW(void *sil, const uint16_t *text) { return CVSTUB_UTF8(u, text, SilSetComment(sil, u)); }

int SilGetCreationDate(void *sil, SystemTime *date) {
  SilList *s = AS_LIST(sil);
  if (s) *date = s->created;
  return s ? 0 : CvStubGetError(NULL);
}

int SilGetModificationDate(void *sil, SystemTime *date) {
  SilList *s = AS_LIST(sil);
  if (s) *date = s->modified;
  return s ? 0 : CvStubGetError(NULL);
}

/* ---- files ---- */

static void writeText(FILE *f, const char *s) { fprintf(f, "%zu\n", strlen(s)); fwrite(s, 1, strlen(s), f); fputc('\n', f); }

static char *readText(FILE *f) {
  size_t n;
  char *s = fscanf(f, "%zu%*c", &n) == 1 && n < (1u << 24) ? malloc(n + 1) : NULL;
  if (s && (fread(s, 1, n, f) != n || fgetc(f) != '\n')) free(s), s = NULL;
  if (s) s[n] = 0;
  return s;
}

static void writeDate(FILE *f, const SystemTime *t) {
  fprintf(f, "%u %u %u %u %u %u %u %u\n", t->year, t->month, t->dayOfWeek, t->day, t->hour, t->minute, t->second, t->ms);
}

static int readDate(FILE *f, SystemTime *t) {
  return fscanf(f, "%hu %hu %hu %hu %hu %hu %hu %hu", &t->year, &t->month, &t->dayOfWeek, &t->day, &t->hour,
                &t->minute, &t->second, &t->ms) == 8;
}

/* the pixels of all planes, plane by plane, line by line, in the machine's byte order */
static int pixels(FILE *f, void *img, int write) {
  int ok = 1, dt, n = BytesPerPixel(ImageDatatype(img, 0));
  for (int p = 0; p < ImageDimension(img); p++)
    for (int y = 0; y < ImageHeight(img); y++)
      for (int x = 0; x < ImageWidth(img); x++) {
        void *px = CvStubPixelAt(img, p, x, y, &dt);
        ok &= (write ? fwrite(px, 1, n, f) : fread(px, 1, n, f)) == (size_t)n;
      }
  return ok;
}

static int store(SilList *s, const char *name) {
  FILE *f = name ? fopen(name, "wb") : NULL;
  if (!f) return CvStubSetError(E_FILEIO, "cannot write '%s': %s", name ? name : "", strerror(errno));
  DataType *t = s->dt;
  fprintf(f, "%s\nlabels %d\nimages %d %d %d %d %d %d %d %d %d %d\n", MAGIC, s->lt->dim, t->w, t->h, t->planes,
          t->dt, t->fl, t->ft, t->fw, t->fh, t->ox, t->oy);
  writeDate(f, &s->created);
  writeDate(f, &s->modified);
  writeText(f, s->comment);
  fprintf(f, "classes %d\n", s->nlabels);
  for (int i = 0; i < s->nlabels; i++) {
    Label *l = s->labels[i];
    fprintf(f, "%d ", l->excluded);
    if (l->str) writeText(f, l->str);
    for (int k = 0; k < l->dim; k++) fprintf(f, "%.9g%c", l->vec[k], k + 1 < l->dim ? ' ' : '\n');
  }
  fprintf(f, "samples %d\n", s->ndata);
  int ok = 1;
  for (int i = 0; i < s->ndata; i++) {
    fprintf(f, "%d\n", labelIndex(s, s->data[i]->label));
    ok &= pixels(f, s->data[i]->image, 1);
  }
  if (fclose(f) != 0 || !ok) return CvStubSetError(E_FILEIO, "cannot write '%s': %s", name, strerror(errno));
  return 0;
}

static SilList *load(const char *name) {
  FILE *f = name ? fopen(name, "rb") : NULL;
  if (!f) return CvStubSetError(E_FILEIO, "cannot open '%s': %s", name ? name : "", strerror(errno)), NULL;
  char magic[sizeof MAGIC + 1] = "";
  DataType t = {0};
  SystemTime created, modified;
  int dim = -1, nl = -1, nd = -1, li;
  int ok = fgets(magic, sizeof magic, f) && !strncmp(magic, MAGIC, sizeof MAGIC - 1) &&
           fscanf(f, " labels %d images %d %d %d %d %d %d %d %d %d %d", &dim, &t.w, &t.h, &t.planes, &t.dt, &t.fl,
                  &t.ft, &t.fw, &t.fh, &t.ox, &t.oy) == 11 && dim >= 0;
  SilList *s = ok ? newList(dim, &t) : NULL;
  ok = s && readDate(f, &created) && readDate(f, &modified);
  if (ok) free(s->comment), ok = (s->comment = readText(f)) && fscanf(f, " classes %d", &nl) == 1 && nl >= 0;
  if (ok) ok = (s->labels = calloc(nl + 1, sizeof(Label *))) != NULL;
  for (int i = 0; ok && i < nl; i++) { /* the classes in their stored order */
    int excluded = 0;
    float *vec = dim ? malloc(dim * sizeof(float)) : NULL;
    char *str = NULL;
    ok = fscanf(f, "%d%*c", &excluded) == 1 && (dim ? vec != NULL : (str = readText(f)) != NULL);
    for (int k = 0; ok && k < dim; k++) ok = fscanf(f, "%f", &vec[k]) == 1;
    Label *l = ok ? newLabel(str, vec, dim) : NULL;
    if ((ok = l != NULL)) l->owner = s, l->excluded = excluded, s->labels[s->nlabels++] = l;
    free(str); free(vec);
  }
  ok = ok && fscanf(f, " samples %d", &nd) == 1 && nd >= 0;
  for (int i = 0; ok && i < nd; i++) {
    void *img = NULL;
    ok = fscanf(f, "%d%*c", &li) == 1 && li >= 0 && li < nl && CreateGenericImageDT(t.planes, t.w, t.h, t.dt, &img);
    Data *d = ok ? cvobj_alloc(sizeof(Data), CVOBJ_KIND_OTHER, dataDestroy) : NULL;
    if (d) d->image = img;
    else ReleaseObject(&img);
    if (d && !pixels(f, img, 0)) cvobj_release(d), d = NULL;
    ok = d && listAdd(s, d, s->labels[li]) == 0;
  }
  fclose(f);
  if (ok) s->created = created, s->modified = modified;
  else CvStubSetError(E_FILEIO, "'%s' is no sample list file or is damaged", name);
  if (!ok && s) listDestroy(&s->obj);
  return ok ? s : NULL;
}

int SilStore(void *sil, const char *name) { SilList *s = AS_LIST(sil); return s ? store(s, name) : CvStubGetError(NULL); }
int SilStoreW(void *sil, const uint16_t *name) { return CVSTUB_UTF8(u, name, SilStore(sil, u)); }

int SilLoad(const char *name, void **sil) {
  if (!sil) return CvStubSetError(E_PARAMETER, "no output given");
  *sil = load(name);
  return *sil ? 0 : CvStubGetError(NULL);
}

int SilLoadW(const uint16_t *name, void **sil) { return CVSTUB_UTF8(u, name, SilLoad(u, sil)); }

/* there is no Manto2 format here: reads the stand-in's file of a string-labelled list */
int SilImportFromManto(const char *name, void **sil) {
  int r = SilLoad(name, sil);
  if (r == 0 && ((SilList *)*sil)->lt->dim != 0) {
    ReleaseObject(sil);
    r = CvStubSetError(E_NOTSUPPORTED, "'%s' holds no string-labelled sample list", name);
  }
  return r;
}

int SilImportFromMantoW(const uint16_t *name, void **sil) { return CVSTUB_UTF8(u, name, SilImportFromManto(u, sil)); }

/* ---- transforms ---- */

/* the data type of images like img after a transform of samples of type t: t itself for the
 * same geometry, else the feature window is the whole image, its origin scaled along */
static DataType *transformedType(const DataType *t, void *img) {
  int w = ImageWidth(img), h = ImageHeight(img);
  if (imageFits(t, img)) return newDataType(t->w, t->h, t->planes, t->dt, t->fl, t->ft, t->fw, t->fh, t->ox, t->oy);
  return newDataType(w, h, ImageDimension(img), ImageDatatype(img, 0), 0, 0, w, h, t->ox * w / t->fw, t->oy * h / t->fh);
}

/* a new list of the samples that cb gives for each sample of in, with their labels */
int SilTransformDataList(void *silIn, TransformCallback cb, void *priv, void **silOut) {
  SilList *in = AS_LIST(silIn), *out = NULL;
  int err = !in ? CvStubGetError(NULL) : !cb || !silOut ? CvStubSetError(E_PARAMETER, "no callback or output") : 0;
  for (int i = 0; !err && i < in->ndata; i++) {
    void *res = NULL;
    int ok = cb(priv, in->data[i], &res);
    Data *d = res ? AS_DATA(res) : NULL;
    if (!ok || !d) { /* the sample is left out */
      if (d) cvobj_release(d);
      continue;
    }
    if (!out) {
      DataType *t = transformedType(in->dt, d->image);
      out = t ? newList(in->lt->dim, t) : NULL;
      cvobj_release(t);
    }
    err = out ? listAdd(out, d, in->data[i]->label) : CvStubGetError(NULL);
  }
  if (!err && !out) out = newList(in->lt->dim, in->dt);
  if (out && !err) SilSetComment(out, in->comment);
  if (out && err) listDestroy(&out->obj), out = NULL;
  if (silOut) *silOut = out;
  return out ? 0 : err ? err : CvStubGetError(NULL);
}

/* a new list of the samples of in, each under the label cb gives for its label (none: left out) */
int SilTransformLabelList(void *silIn, TransformCallback cb, void *priv, void **silOut) {
  SilList *in = AS_LIST(silIn), *out = NULL;
  int err = !in ? CvStubGetError(NULL) : !cb || !silOut ? CvStubSetError(E_PARAMETER, "no callback or output") : 0;
  for (int li = 0; !err && li < in->nlabels; li++) {
    void *res = NULL;
    int ok = cb(priv, in->labels[li], &res);
    Label *l = res ? AS_LABEL(res) : NULL;
    if (ok && l && !out) out = newList(l->str ? 0 : l->dim, in->dt);
    for (int i = 0; ok && l && !err && i < in->ndata; i++) {
      if (in->data[i]->label != in->labels[li]) continue;
      Data *d = out ? cvobj_alloc(sizeof(Data), CVOBJ_KIND_OTHER, dataDestroy) : NULL;
      void *img = d ? cropImage(in->data[i]->image, 0, 0, in->dt->w, in->dt->h) : NULL;
      if (d) d->image = img;
      err = img ? listAdd(out, d, l) : d ? (cvobj_release(d), CvStubGetError(NULL)) : CvStubSetError(E_MEMORY, "out of memory");
    }
    if (l) cvobj_release(l);
  }
  if (!err && !out) out = newList(in->lt->dim, in->dt);
  if (out && !err) SilSetComment(out, in->comment);
  if (out && err) listDestroy(&out->obj), out = NULL;
  if (silOut) *silOut = out;
  return out ? 0 : err ? err : CvStubGetError(NULL);
}

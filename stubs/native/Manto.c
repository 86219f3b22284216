/* Stand-in, not the vendor runtime: libManto.so stands in for the native library "Manto" behind
 * Evtetix.Cvb.Manto's MantoLib (sample image lists, classifiers learned from them, their search, files). A plain
 * stand-in, not the vendor's learning method:
 * - An image list keeps its samples in a sample list of libSil (string labels: the class names),
 *   each sample the list's extraction window around its position: the feature window with room
 *   for the list's largest rotation and shifts. Beside it the list keeps its classes in their
 *   order (a class stays when its last sample goes, until it is deleted), the excluded class, the
 *   mask and the learning settings.
 * - Learning keeps each class's mean feature window over its samples and the mirror images that
 *   the symmetries ask for (pixels where the mask is 0 left out); it generates no shifted or
 *   rotated instances, and the control word is kept, not applied. The learn result is 0 when each
 *   sample correlates best with its own class, else 1.
 * - A search correlates (normalised) each class's mean with the window at each position of the
 *   area of interest; a position's hit is its best class unless that is the excluded class. The
 *   best hit is the search result; a search of all takes the local maxima (on the granularity's
 *   grid) above the threshold. The vote and dot sensitivity flags are not used.
 * - Lists are stored as libSil's sample list file with the list's own data appended, classifiers
 *   in the stand-in's own binary format.
 * Handles are CvObjects (cvobject.h) released by ReleaseImageList / ReleaseMC / MCReleaseResults.
 * Images, names and texts handed out stay owned by their list or classifier (a search's result
 * image until the next search). Bools are 0/1, errors are also set through CvStubSetError. */
#include <stdio.h>
#include <string.h>
#include <errno.h>
#include <math.h>
#include "cvobject.h"
#include "cvcimg.h"

/* ---- the exports of libSil that keep the samples ---- */

void *SilCreateLabelTypeString(void);
void *SilCreateDataTypeImage(int w, int h, int planes, int dt, int fl, int ft, int fw, int fh, int ox, int oy);
void *SilCreate(void *labelType, void *dataType);
void *SilCreateStringLabel(const char *str);
void *SilCreateImageData(void *image, int x, int y, int w, int h);
int SilAddItem(void *sil, void *data, void *label);
int SilGetNumLabelEntries(void *sil);
void *SilGetLabel(void *sil, int index);
int SilGetStringLabel(void *label, char *buf, size_t *size);
int SilGetNumDataReferences(void *label);
void *SilGetDataByLabel(void *sil, int li, int di);
int SilGetImageData(void *data, void **image);
int SilDeleteDataByLabel(void *sil, int li, int di);
int SilDeleteLabel(void *sil, int index);
int SilChangeStringLabel(void *sil, int li, const char *str);
int SilStore(void *sil, const char *name);
int SilLoad(const char *name, void **sil);

enum { VERSION = 1000 }; /* of the stand-in's list format: 1.0.0.0 */

static int fail(int code, const char *what) { CvStubSetError(code, "%s", what); return 0; }

static char *dup(const char *s) {
  char *d = strdup(s ? s : "");
  if (!d) CvStubSetError(E_MEMORY, "out of memory");
  return d;
}

/* the handle as the object that destroy frees, else NULL with an error */
static void *as(void *h, void (*destroy)(CvObject *), const char *what) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == destroy) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no Manto %s", h, what);
  return NULL;
}

/* ---- image lists ---- */

typedef struct {
  CvObject obj;
  void *sil;                                   /* the samples, labelled by class name */
  int fw, fh, ox, oy, planes, maxA, maxDX, maxDY; /* feature window, origin, planes, largest rotation and shifts */
  int l, t, w, h;                              /* the extraction window, relative to the origin */
  int dA, dX, dY, perImage, sym, enumX, enumY, enumA, version; /* learning settings */
  char **cls, *excluded;                       /* classes in their order, the excluded one ("": none) */
  int ncls;
  void *mask;
} List;

static void listDestroy(CvObject *o) {
  List *m = (List *)o;
  for (int i = 0; i < m->ncls; i++) free(m->cls[i]);
  ReleaseObject(&m->sil), ReleaseObject(&m->mask);
  free(m->cls), free(m->excluded), free(m);
}
#define AS_LIST(h) ((List *)as(h, listDestroy, "image list"))

/* The extraction window: the feature window's corners turned through up to maxA degrees either way
 * (the arcs' ends and the axis directions they pass), rounded outwards, grown by the shifts. */
static void extent(List *m) {
  double a = m->maxA * M_PI / 180, lo[2] = {0, 0}, hi[2] = {0, 0};
  for (int k = 0; k < 4; k++) {
    double x = k & 1 ? m->fw - 1 - m->ox : -m->ox, y = k & 2 ? m->fh - 1 - m->oy : -m->oy;
    double r = hypot(x, y), phi = atan2(y, x);
    for (int q = -9; q <= 9; q++) {
      double u = q == -9 ? phi - a : q == 9 ? phi + a : q * M_PI / 2;
      if (u < phi - a - 1e-12 || u > phi + a + 1e-12) continue;
      lo[0] = fmin(lo[0], r * cos(u)), hi[0] = fmax(hi[0], r * cos(u));
      lo[1] = fmin(lo[1], r * sin(u)), hi[1] = fmax(hi[1], r * sin(u));
    }
  }
  m->l = (int)floor(lo[0] + 1e-9) - m->maxDX, m->t = (int)floor(lo[1] + 1e-9) - m->maxDY;
  m->w = (int)ceil(hi[0] - 1e-9) + m->maxDX - m->l + 1, m->h = (int)ceil(hi[1] - 1e-9) + m->maxDY - m->t + 1;
}

/* a list of that geometry with the given samples (a new sample list for NULL) */
static List *newList(int fw, int fh, int ox, int oy, int planes, int maxA, int maxDX, int maxDY, void *sil) {
  if (fw < 1 || fh < 1 || planes < 1 || ox < 0 || oy < 0 || ox > fw || oy > fh || maxA < 0 || maxDX < 0 || maxDY < 0) {
    CvStubSetError(E_PARAMETER, "invalid feature window %d x %d x %d at (%d, %d) or displacements", fw, fh, planes, ox, oy);
    return ReleaseObject(&sil), NULL;
  }
  List *m = cvobj_alloc(sizeof(List), CVOBJ_KIND_OTHER, listDestroy);
  if (!m) return CvStubSetError(E_MEMORY, "out of memory"), ReleaseObject(&sil), NULL;
  *m = (List){m->obj, sil, fw, fh, ox, oy, planes, maxA, maxDX, maxDY, .dA = maxA, .dX = maxDX, .dY = maxDY,
              .perImage = 1, .sym = 1, .version = VERSION};
  extent(m);
  if (!sil) {
    void *lt = SilCreateLabelTypeString(), *dt = SilCreateDataTypeImage(m->w, m->h, planes, 8, -ox - m->l, -oy - m->t, fw, fh, ox, oy);
    m->sil = lt && dt ? SilCreate(lt, dt) : NULL;
    ReleaseObject(&lt), ReleaseObject(&dt);
  }
  if (m->sil && (m->excluded = dup(""))) return m;
  listDestroy(&m->obj);
  return NULL;
}

int CreateImageList(int fw, int fh, int ox, int oy, int planes, int maxA, int maxDX, int maxDY, void **sil) {
  *sil = newList(fw, fh, ox, oy, planes, maxA, maxDX, maxDY, NULL);
  return *sil != NULL;
}

void ReleaseImageList(void *sil) { if (AS_LIST(sil)) cvobj_release(sil); }

static int clsIndex(const List *m, const char *name) {
  for (int i = 0; name && i < m->ncls; i++)
    if (!strcmp(m->cls[i], name)) return i;
  return -1;
}

static int clsAdd(List *m, const char *name) {
  if (clsIndex(m, name) >= 0) return 1;
  char **c = realloc(m->cls, (m->ncls + 1) * sizeof(char *));
  if (!c) return fail(E_MEMORY, "out of memory");
  m->cls = c;
  return (c[m->ncls] = dup(name)) && ++m->ncls;
}

static void clsRemove(List *m, int i) {
  free(m->cls[i]);
  memmove(m->cls + i, m->cls + i + 1, (--m->ncls - i) * sizeof(char *));
}

/* the index of a class's label in the sample list, -1 without samples */
static int silIndex(const List *m, const char *name) {
  for (int i = 0, n = SilGetNumLabelEntries(m->sil); name && i < n; i++) {
    char buf[1024];
    size_t size = sizeof buf;
    if (SilGetStringLabel(SilGetLabel(m->sil, i), buf, &size) > 0 && size <= sizeof buf && !strcmp(buf, name)) return i;
  }
  return -1;
}

/* adds a copy of the w x h area at (x, y) of an image to a class */
static int addArea(List *m, void *image, int x, int y, const char *name) {
  if (!name || !*name) return fail(E_PARAMETER, "a class needs a name");
  void *d = SilCreateImageData(image, x, y, m->w, m->h), *label = d ? SilCreateStringLabel(name) : NULL;
  int ok = label && SilAddItem(m->sil, d, label) == 0 && clsAdd(m, name);
  ReleaseObject(&d), ReleaseObject(&label);
  return ok;
}

int AddImageListItem(void *sil, void *image, int x, int y, const char *name) {
  List *m = AS_LIST(sil);
  return m && addArea(m, image, x + m->l, y + m->t, name);
}

/* the positions whose extraction window lies in the image */
int GetImageListMaxSampleRect(void *sil, void *image, int *l, int *t, int *r, int *b) {
  List *m = AS_LIST(sil);
  if (!m || !IsImage(image) || ImageDimension(image) != m->planes)
    return m ? fail(E_PARAMETER, "no image with the list's planes") : 0;
  *l = -m->l, *t = -m->t, *r = ImageWidth(image) - m->w - m->l, *b = ImageHeight(image) - m->h - m->t;
  return *r >= *l && *b >= *t ? 1 : fail(E_PARAMETER, "the image is smaller than the extraction window");
}

int GetImageListNumClasses(void *sil) { List *m = AS_LIST(sil); return m ? m->ncls : -1; }

int GetImageListNumSamples(void *sil, const char *name) {
  List *m = AS_LIST(sil);
  int li = m ? silIndex(m, name) : -1;
  if (m && li < 0 && clsIndex(m, name) < 0) CvStubSetError(E_PARAMETER, "no class '%s'", name ? name : "");
  return li >= 0 ? SilGetNumDataReferences(SilGetLabel(m->sil, li)) : m && clsIndex(m, name) >= 0 ? 0 : -1;
}

/* the sample's image stays owned by the list */
void *GetImageListItem(void *sil, const char *name, int index) {
  List *m = AS_LIST(sil);
  void *d = m ? SilGetDataByLabel(m->sil, silIndex(m, name), index) : NULL, *image = NULL;
  if (d) SilGetImageData(d, &image);
  return image;
}

int ImageListClassIDToClassIndex(void *sil, const char *name) { List *m = AS_LIST(sil); return m ? clsIndex(m, name) : -1; }

const char *ImageListClassIndexToClassID(void *sil, int index) {
  List *m = AS_LIST(sil);
  return m && index >= 0 && index < m->ncls ? m->cls[index] : "";
}

int DeleteImageListItem(void *sil, const char *name, int index) {
  List *m = AS_LIST(sil);
  return m && SilDeleteDataByLabel(m->sil, silIndex(m, name), index) == 0;
}

int DeleteImageListClass(void *sil, const char *name) {
  List *m = AS_LIST(sil);
  int i = m ? clsIndex(m, name) : -1, li = i >= 0 ? silIndex(m, name) : -1;
  if (li >= 0 && SilDeleteLabel(m->sil, li) != 0) return 0;
  if (i >= 0 && !strcmp(m->excluded, name)) m->excluded[0] = 0;
  if (i >= 0) clsRemove(m, i);
  return i >= 0 ? 1 : m ? fail(E_PARAMETER, "no such class") : 0;
}

/* renames a class; to an existing name the classes merge */
int ChangeImageListClassID(void *sil, const char *name, const char *to) {
  List *m = AS_LIST(sil);
  int i = m ? clsIndex(m, name) : -1, li = i >= 0 ? silIndex(m, name) : -1;
  if (i >= 0 && to && !strcmp(name, to)) return 1;
  char *n = i >= 0 && to && *to ? dup(to) : NULL;
  if (!n || (li >= 0 && SilChangeStringLabel(m->sil, li, to) != 0))
    return free(n), m ? fail(E_PARAMETER, "no class to rename or no new name") : 0;
  if (!strcmp(m->excluded, name)) free(m->excluded), m->excluded = dup(to);
  if (clsIndex(m, to) >= 0) free(n), clsRemove(m, i);
  else free(m->cls[i]), m->cls[i] = n;
  return 1;
}

/* moves one sample to another class (to the end of its samples) */
int ChangeImageListItemClassID(void *sil, const char *name, int index, const char *to) {
  List *m = AS_LIST(sil);
  int li = m ? silIndex(m, name) : -1;
  void *d = li >= 0 ? SilGetDataByLabel(m->sil, li, index) : NULL, *image = NULL;
  if (!d) return m ? fail(E_PARAMETER, "no such sample") : 0;
  SilGetImageData(d, &image);
  return addArea(m, image, 0, 0, to) && SilDeleteDataByLabel(m->sil, li, index) == 0;
}

void GetImageListDimensions(void *sil, int *fw, int *fh, int *ox, int *oy, int *planes) {
  List *m = AS_LIST(sil);
  if (m) *fw = m->fw, *fh = m->fh, *ox = m->ox, *oy = m->oy, *planes = m->planes;
}

void GetImageListDisplacements(void *sil, int *dx, int *dy, int *da) {
  List *m = AS_LIST(sil);
  if (m) *dx = m->maxDX, *dy = m->maxDY, *da = m->maxA;
}

void SetImageListSamplesPerImage(void *sil, int n) { List *m = AS_LIST(sil); if (m) m->perImage = n; }
void SetImageListDAlpha(void *sil, int v) { List *m = AS_LIST(sil); if (m) m->dA = v < m->maxA ? v : m->maxA; }
void SetImageListDX(void *sil, int v) { List *m = AS_LIST(sil); if (m) m->dX = v < m->maxDX ? v : m->maxDX; }
void SetImageListDY(void *sil, int v) { List *m = AS_LIST(sil); if (m) m->dY = v < m->maxDY ? v : m->maxDY; }

void SetImageListEnumeration(void *sil, int x, int y, int rotation) {
  List *m = AS_LIST(sil);
  if (m) m->enumX = x, m->enumY = y, m->enumA = rotation;
}

/* bit 0 identity, 1 mirror in x, 2 mirror in y, 3 both; at least one */
int SetImageListSymmetries(void *sil, unsigned char id, unsigned char x, unsigned char y, unsigned char xy) {
  List *m = AS_LIST(sil);
  int sym = (id != 0) | (x != 0) << 1 | (y != 0) << 2 | (xy != 0) << 3;
  if (m && sym) m->sym = sym;
  return m && sym ? 1 : m ? fail(E_PARAMETER, "no symmetry chosen") : 0;
}

const char *GetImageListExcludedClass(void *sil) { List *m = AS_LIST(sil); return m ? m->excluded : ""; }

void SetImageListExcludedClass(void *sil, const char *name) {
  List *m = AS_LIST(sil);
  char *n = m ? dup(name) : NULL;
  if (n) free(m->excluded), m->excluded = n;
}

/* a copy of plane 0 of the mask (fw x fh), NULL to drop it */
int SetImageListMask(void *sil, void *mask) {
  List *m = AS_LIST(sil);
  void *copy = NULL;
  if (!m) return 0;
  if (mask && (!IsImage(mask) || ImageWidth(mask) != m->fw || ImageHeight(mask) != m->fh))
    return fail(E_PARAMETER, "the mask is no image of the feature window's size");
  if (mask && CreateGenericImageDT(1, m->fw, m->fh, 8, &copy))
    for (int y = 0; y < m->fh; y++)
      for (int x = 0; x < m->fw; x++)
        CvStubSetPixel(copy, 0, x, y, CvStubGetPixel(mask, 0, x, y));
  if (mask && !copy) return 0;
  ReleaseObject(&m->mask);
  m->mask = copy;
  return 1;
}

void *GetImageListMask(void *sil) { List *m = AS_LIST(sil); return m ? m->mask : NULL; }

/* adds copies of the samples of b to a (lists of one geometry) */
int MergeImageLists(void *sil1, void *sil2) {
  List *a = AS_LIST(sil1), *b = a ? AS_LIST(sil2) : NULL;
  if (!b) return 0;
  if (a->w != b->w || a->h != b->h || a->fw != b->fw || a->fh != b->fh || a->ox != b->ox || a->oy != b->oy || a->planes != b->planes)
    return fail(E_PARAMETER, "the lists' geometries differ");
  int ok = 1;
  for (int c = 0; ok && c < b->ncls; c++) {
    int li = silIndex(b, b->cls[c]), n = li >= 0 ? SilGetNumDataReferences(SilGetLabel(b->sil, li)) : 0;
    ok = clsAdd(a, b->cls[c]);
    for (int k = 0; ok && k < n; k++) {
      void *image = NULL;
      SilGetImageData(SilGetDataByLabel(b->sil, li, k), &image);
      ok = addArea(a, image, 0, 0, b->cls[c]);
    }
  }
  return ok;
}

void GetSILVersion(void *sil, int *listVersion, int *current) {
  List *m = sil ? AS_LIST(sil) : NULL;
  *listVersion = m ? m->version : VERSION, *current = VERSION;
}

/* ---- files: a list is libSil's file with this data appended, then the data's offset ---- */

static const char LIST_MAGIC[] = "Manto stand-in list\n", MC_MAGIC[] = "Manto stand-in classifier 1\n";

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

/* the mask's pixels as doubles (fw x fh), if there is a mask */
static int putMask(FILE *f, void *mask, int fw, int fh) {
  int ok = put(f, &(int){mask != NULL}, sizeof(int));
  for (int y = 0; ok && mask && y < fh; y++)
    for (int x = 0; ok && x < fw; x++) ok = put(f, &(double){CvStubGetPixel(mask, 0, x, y)}, sizeof(double));
  return ok;
}

static int getMask(FILE *f, void **mask, int fw, int fh) {
  int has = 0, ok = get(f, &has, sizeof has) && (!has || CreateGenericImageDT(1, fw, fh, 8, mask));
  for (int y = 0; ok && has && y < fh; y++)
    for (int x = 0; ok && x < fw; x++) {
      double v;
      if ((ok = get(f, &v, sizeof v))) CvStubSetPixel(*mask, 0, x, y, v);
    }
  return ok;
}

int StoreImageList(const char *name, void *sil) {
  List *m = AS_LIST(sil);
  FILE *f = m && SilStore(m->sil, name) == 0 ? fopen(name, "ab") : NULL;
  if (!f) return m ? fail(E_FILEIO, "cannot write the list") : 0;
  long at = ftell(f);
  int ok = put(f, LIST_MAGIC, sizeof LIST_MAGIC - 1) && put(f, &m->fw, 8 * sizeof(int)) && /* fw..maxDY */
           put(f, &m->dA, 9 * sizeof(int)) && put(f, &m->ncls, sizeof(int));              /* dA..version */
  for (int i = 0; ok && i < m->ncls; i++) ok = putText(f, m->cls[i]);
  ok = ok && putText(f, m->excluded) && putMask(f, m->mask, m->fw, m->fh) && fprintf(f, "%020ld\n", at) == 21;
  if (fclose(f) != 0 || !ok) return fail(E_FILEIO, "cannot write the list");
  return 1;
}

int LoadImageList(const char *name, void **sil) {
  void *s = NULL;
  List h, *m = NULL;
  FILE *f = SilLoad(name, &s) == 0 ? fopen(name, "rb") : NULL;
  char magic[sizeof LIST_MAGIC], tail[22] = "";
  long at = -1;
  int n = -1, ok = f && !fseek(f, -21, SEEK_END) && get(f, tail, 21) && sscanf(tail, "%ld", &at) == 1 && at >= 0 &&
                   !fseek(f, at, SEEK_SET) && get(f, magic, sizeof LIST_MAGIC - 1) &&
                   !memcmp(magic, LIST_MAGIC, sizeof LIST_MAGIC - 1) && get(f, &h.fw, 8 * sizeof(int)) &&
                   get(f, &h.dA, 9 * sizeof(int)) && get(f, &n, sizeof n) && n >= 0 && n < 1 << 16;
  if (ok) m = newList(h.fw, h.fh, h.ox, h.oy, h.planes, h.maxA, h.maxDX, h.maxDY, s), s = NULL; /* the list's now */
  if (m) {
    memcpy(&m->dA, &h.dA, 9 * sizeof(int));
    for (int i = 0; ok && i < n; i++) {
      char *c = getText(f);
      ok = c && clsAdd(m, c);
      free(c);
    }
    free(m->excluded), m->excluded = NULL;
    ok = ok && (m->excluded = getText(f)) && getMask(f, &m->mask, m->fw, m->fh);
  }
  if (f) fclose(f);
  ReleaseObject(&s);
  if ((!ok || !m) && m) listDestroy(&m->obj), m = NULL;
  if (!m) CvStubSetError(E_FILEIO, "'%s' is no Manto image list of the stand-in or is damaged", name ? name : "");
  *sil = m;
  return m != NULL;
}

/* ---- classifiers ---- */

typedef struct { char *name; double *t, norm; } Class; /* mean less its mean (masked), its norm */
typedef struct {
  CvObject obj;
  int fw, fh, ox, oy, planes, boundary, n;
  Class *c;
  double *w, result; /* mask weights (NULL: all), learn result */
  char *control, *comment, *excluded;
  void *acc;         /* the last search's result image */
} MC;

static void mcDestroy(CvObject *o) {
  MC *c = (MC *)o;
  for (int k = 0; k < c->n; k++) free(c->c[k].name), free(c->c[k].t);
  free(c->c), free(c->w), free(c->control), free(c->comment), free(c->excluded);
  ReleaseObject(&c->acc);
  free(c);
}
#define AS_MC(h) ((MC *)as(h, mcDestroy, "classifier"))

static size_t mcArea(const MC *c) { return (size_t)c->fw * c->fh * c->planes; }
static double weight(const MC *c, size_t i) { return c->w ? c->w[i % ((size_t)c->fw * c->fh)] : 1; }

static MC *newMC(int fw, int fh, int ox, int oy, int planes, int n) {
  MC *c = cvobj_alloc(sizeof(MC), CVOBJ_KIND_OTHER, mcDestroy);
  if (!c) return CvStubSetError(E_MEMORY, "out of memory"), NULL;
  c->fw = fw, c->fh = fh, c->ox = ox, c->oy = oy, c->planes = planes;
  int ok = (c->c = calloc(n + 1, sizeof(Class))) != NULL;
  for (; ok && c->n < n; c->n++) ok = (c->c[c->n].t = calloc(mcArea(c), sizeof(double))) != NULL;
  if (ok && (c->control = dup("")) && (c->comment = dup("")) && (c->excluded = dup(""))) return c;
  mcDestroy(&c->obj);
  return CvStubSetError(E_MEMORY, "out of memory"), NULL;
}

/* the mean of a class's values less their (masked) mean, and its norm */
static void center(MC *mc, Class *c) {
  double mean = 0, sw = 0, ss = 0;
  for (size_t i = 0; i < mcArea(mc); i++) mean += weight(mc, i) * c->t[i], sw += weight(mc, i);
  for (size_t i = 0; i < mcArea(mc); i++) c->t[i] = weight(mc, i) * (c->t[i] - mean / (sw ? sw : 1)), ss += c->t[i] * c->t[i];
  c->norm = sqrt(ss);
}

/* normalised correlation of a class with values v (of the classifier's feature window) */
static double ncc(const MC *mc, const Class *c, const double *v) {
  double sa = 0, saa = 0, sta = 0, sw = 0;
  for (size_t i = 0; i < mcArea(mc); i++) {
    double w = weight(mc, i);
    sa += w * v[i], saa += w * v[i] * v[i], sta += c->t[i] * v[i], sw += w;
  }
  double var = saa - sa * sa / (sw ? sw : 1);
  return var > 1e-9 && c->norm > 1e-9 ? sta / (c->norm * sqrt(var)) : 0;
}

/* the best class for values v, its correlation in *q */
static int best(const MC *mc, const double *v, double *q) {
  int b = -1;
  for (int k = 0; k < mc->n; k++) {
    double r = ncc(mc, &mc->c[k], v);
    if (b < 0 || r > *q) *q = r, b = k;
  }
  return b;
}

/* the feature window of a list's sample, mirrored as sym's bit m asks (1: in x, 2: in y, 3: both) */
static void window(const List *m, void *image, int mirror, double *v) {
  for (int k = 0; k < m->planes; k++)
    for (int j = 0; j < m->fh; j++)
      for (int i = 0; i < m->fw; i++) {
        int x = mirror & 1 ? m->fw - 1 - i : i, y = mirror & 2 ? m->fh - 1 - j : j;
        *v++ = CvStubGetPixel(image, k, -m->ox - m->l + x, -m->oy - m->t + y);
      }
}

typedef struct { double fraction; int state; int reserved[9]; } NotifyData;
typedef unsigned char (*Notify)(void *priv, NotifyData data); /* 0: stop */
enum { LEARNING, SEARCHALL };

static int notify(Notify cb, void *priv, double fraction, int state) {
  return !cb || cb(priv, (NotifyData){fraction, state}) ? 1 : fail(E_ABORTED, "learning stopped");
}

/* each sample, as its own class would see it, correlates best with that class: 0, else 1 */
static double check(const MC *c, const List *m, const int *li) {
  double v[mcArea(c)], q;
  for (int k = 0; k < c->n; k++)
    for (int s = 0, n = SilGetNumDataReferences(SilGetLabel(m->sil, li[k])); s < n; s++) {
      void *image = NULL;
      SilGetImageData(SilGetDataByLabel(m->sil, li[k], s), &image);
      window(m, image, 0, v);
      if (best(c, v, &q) != k) return 1;
    }
  return 0;
}

int CreateMCFromImageList(void *sil, const char *control, Notify cb, void *priv, int boundary, void **mcf) {
  List *m = AS_LIST(sil);
  int n = 0, li[m ? m->ncls + 1 : 1], ci[m ? m->ncls + 1 : 1]; /* the classes with samples: label, class */
  MC *c = NULL;
  *mcf = NULL;
  for (int i = 0; m && i < m->ncls; i++)
    if ((li[n] = silIndex(m, m->cls[i])) >= 0) ci[n++] = i;
  if (m && !n) return fail(E_PARAMETER, "no class has samples");
  if (!m || !(c = newMC(m->fw, m->fh, m->ox, m->oy, m->planes, n))) return 0;
  double v[mcArea(c)];
  int ok = 1;
  if (m->mask && (ok = (c->w = malloc(sizeof(double) * m->fw * m->fh)) != NULL))
    for (int y = 0; y < m->fh; y++)
      for (int x = 0; x < m->fw; x++) c->w[y * m->fw + x] = CvStubGetPixel(m->mask, 0, x, y) > 0;
  for (int k = 0, count = 0; ok && k < n; k++, count = 0) {
    Class *cl = &c->c[k];
    for (int s = 0, ns = SilGetNumDataReferences(SilGetLabel(m->sil, li[k])); s < ns; s++)
      for (int mirror = 0; mirror < 4; mirror++) {
        void *image = NULL;
        if (!(m->sym >> mirror & 1)) continue;
        SilGetImageData(SilGetDataByLabel(m->sil, li[k], s), &image);
        window(m, image, mirror, v);
        for (size_t i = 0; i < mcArea(c); i++) cl->t[i] += v[i];
        count++;
      }
    for (size_t i = 0; i < mcArea(c); i++) cl->t[i] /= count;
    center(c, cl);
    ok = (cl->name = dup(m->cls[ci[k]])) && notify(cb, priv, (k + 1.0) / n, LEARNING);
  }
  if (ok) {
    free(c->control), free(c->excluded);
    ok = (c->control = dup(control)) && (c->excluded = dup(m->excluded));
    c->boundary = boundary, c->result = ok ? check(c, m, li) : 0;
    ok = ok && notify(cb, priv, 1, SEARCHALL);
  }
  if (!ok) return mcDestroy(&c->obj), 0;
  *mcf = c;
  return 1;
}

void ReleaseMC(void *mcf) { if (AS_MC(mcf)) cvobj_release(mcf); }

int MCClassIDToClassIndex(void *mcf, const char *name) {
  MC *c = AS_MC(mcf);
  for (int k = 0; c && name && k < c->n; k++)
    if (!strcmp(c->c[k].name, name)) return k;
  return -1;
}

const char *MCClassIndexToClassID(void *mcf, int index) {
  MC *c = AS_MC(mcf);
  return c && index >= 0 && index < c->n ? c->c[index].name : "";
}

void GetMCDimensions(void *mcf, int *fw, int *fh, int *ox, int *oy, int *planes) {
  MC *c = AS_MC(mcf);
  if (c) *fw = c->fw, *fh = c->fh, *ox = c->ox, *oy = c->oy, *planes = c->planes;
}

int GetMCNumClasses(void *mcf) { MC *c = AS_MC(mcf); return c ? c->n : -1; }
const char *GetMCControlword(void *mcf) { MC *c = AS_MC(mcf); return c ? c->control : ""; }
const char *GetMCComment(void *mcf) { MC *c = AS_MC(mcf); return c ? c->comment : ""; }
const char *GetMCExcludedClass(void *mcf) { MC *c = AS_MC(mcf); return c ? c->excluded : ""; }
double GetMCLearnResult(void *mcf) { MC *c = AS_MC(mcf); return c ? c->result : -1; }
int GetMCBoundaryType(void *mcf) { MC *c = AS_MC(mcf); return c ? c->boundary : -1; }

static void setText(char **t, const char *s) {
  char *n = dup(s);
  if (n) free(*t), *t = n;
}

void SetMCComment(void *mcf, const char *s) { MC *c = AS_MC(mcf); if (c) setText(&c->comment, s); }
void SetMCExcludedClass(void *mcf, const char *s) { MC *c = AS_MC(mcf); if (c) setText(&c->excluded, s); }

int StoreMC(const char *name, void *mcf) {
  MC *c = AS_MC(mcf);
  FILE *f = c && name ? fopen(name, "wb") : NULL;
  if (!f) return c ? fail(E_FILEIO, "cannot write the classifier") : 0;
  int ok = put(f, MC_MAGIC, sizeof MC_MAGIC - 1) && put(f, &c->fw, 7 * sizeof(int)) && /* fw..n */
           put(f, &c->result, sizeof c->result) && putText(f, c->control) && putText(f, c->comment) &&
           putText(f, c->excluded) && put(f, &(int){c->w != NULL}, sizeof(int)) &&
           (!c->w || put(f, c->w, sizeof(double) * c->fw * c->fh));
  for (int k = 0; ok && k < c->n; k++)
    ok = putText(f, c->c[k].name) && put(f, c->c[k].t, sizeof(double) * mcArea(c)) && put(f, &c->c[k].norm, sizeof(double));
  if (fclose(f) != 0 || !ok) return fail(E_FILEIO, "cannot write the classifier");
  return 1;
}

int LoadMC(const char *name, void **mcf) {
  FILE *f = name ? fopen(name, "rb") : NULL;
  char magic[sizeof MC_MAGIC];
  MC h, *c = NULL;
  int hasMask = 0;
  int ok = f && get(f, magic, sizeof MC_MAGIC - 1) && !memcmp(magic, MC_MAGIC, sizeof MC_MAGIC - 1) &&
           get(f, &h.fw, 7 * sizeof(int)) && h.fw > 0 && h.fh > 0 && h.planes > 0 && h.n > 0 &&
           (double)h.fw * h.fh * h.planes * h.n < 1e9 && (c = newMC(h.fw, h.fh, h.ox, h.oy, h.planes, h.n));
  if (ok) {
    c->boundary = h.boundary;
    free(c->control), free(c->comment), free(c->excluded);
    ok = get(f, &c->result, sizeof c->result) && (c->control = getText(f)) && (c->comment = getText(f)) &&
         (c->excluded = getText(f)) && get(f, &hasMask, sizeof hasMask) &&
         (!hasMask || ((c->w = malloc(sizeof(double) * c->fw * c->fh)) && get(f, c->w, sizeof(double) * c->fw * c->fh)));
  }
  for (int k = 0; ok && k < c->n; k++)
    ok = (c->c[k].name = getText(f)) && get(f, c->c[k].t, sizeof(double) * mcArea(c)) && get(f, &c->c[k].norm, sizeof(double));
  if (f) fclose(f);
  if (!ok && c) mcDestroy(&c->obj), c = NULL;
  if (!c) CvStubSetError(E_FILEIO, "cannot read '%s' as a Manto classifier of the stand-in", name ? name : "");
  *mcf = c;
  return c != NULL;
}

/* ---- search ---- */

typedef struct { int classIndex, x, y, searchID; float confidence; } Result;
typedef struct { CvObject obj; Result *r; int n; } Results;

static void resultsDestroy(CvObject *o) { free(((Results *)o)->r); free(o); }
#define AS_RESULTS(h) ((Results *)as(h, resultsDestroy, "search result list"))

/* the hits at the positions of an area on a grid: q the correlation of the best class there (0
 * where that is the excluded class or below 0), k the class; the positions' range in x0..y1 */
typedef struct { int x0, y0, x1, y1, step, nx, ny; double *q; int *k; } Map;

static int mapOf(const MC *c, void *image, int l, int t, int r, int b, int step, Map *m) {
  int W = IsImage(image) ? ImageWidth(image) : 0, H = W ? ImageHeight(image) : 0, ex = MCClassIDToClassIndex((void *)c, c->excluded);
  *m = (Map){l > c->ox ? l : c->ox, t > c->oy ? t : c->oy, r < W - c->fw + c->ox ? r : W - c->fw + c->ox,
             b < H - c->fh + c->oy ? b : H - c->fh + c->oy, step > 0 ? step : 1};
  if (!W || ImageDimension(image) < c->planes || m->x1 < m->x0 || m->y1 < m->y0)
    return fail(E_PARAMETER, "the feature window fits nowhere in the area of interest");
  m->nx = (m->x1 - m->x0) / m->step + 1, m->ny = (m->y1 - m->y0) / m->step + 1;
  m->q = malloc(sizeof(double) * m->nx * m->ny), m->k = malloc(sizeof(int) * m->nx * m->ny);
  double *img = CvStubPlanesToDoubles(image, 0, c->planes), v[mcArea(c)];
  if (!m->q || !m->k || !img) return free(img), free(m->q), free(m->k), fail(E_MEMORY, "out of memory");
  for (int j = 0; j < m->ny; j++)
    for (int i = 0; i < m->nx; i++) {
      int x = m->x0 + i * m->step - c->ox, y = m->y0 + j * m->step - c->oy, at = j * m->nx + i;
      double *o = v;
      for (int k = 0; k < c->planes; k++)
        for (int yy = 0; yy < c->fh; yy++, o += c->fw) memcpy(o, img + ((size_t)k * H + y + yy) * W + x, sizeof(double) * c->fw);
      m->k[at] = best(c, v, &m->q[at]);
      if (m->k[at] == ex || m->q[at] < 0) m->q[at] = 0;
    }
  free(img);
  return 1;
}

int MCSearch(void *mcf, void *image, int l, int t, int r, int b, unsigned char vote, unsigned char dot,
             unsigned char resultImage, double *x, double *y, double *quality, char *name, void **result) {
  MC *c = AS_MC(mcf);
  Map m;
  int at = 0;
  *result = NULL;
  if (!c || !mapOf(c, image, l, t, r, b, 1, &m)) return 0;
  for (int i = 1; i < m.nx * m.ny; i++)
    if (m.q[i] > m.q[at]) at = i;
  *x = m.x0 + at % m.nx, *y = m.y0 + at / m.nx, *quality = m.q[at];
  strcpy(name, m.q[at] > 0 ? c->c[m.k[at]].name : "");
  if (resultImage) {
    ReleaseObject(&c->acc);
    if (CreateGenericImageDT(1, ImageWidth(image), ImageHeight(image), 8, &c->acc))
      for (int i = 0; i < m.nx * m.ny; i++)
        CvStubSetPixel(c->acc, 0, m.x0 + i % m.nx, m.y0 + i / m.nx, 255 * m.q[i]);
    *result = c->acc;
  }
  free(m.q), free(m.k);
  return 1;
}

static int byConfidence(const void *a, const void *b) {
  float qa = ((const Result *)a)->confidence, qb = ((const Result *)b)->confidence;
  return (qa < qb) - (qa > qb);
}

/* the local maxima of the map at least threshold, best first, at most maxCount */
static int searchAll(void *mcf, void *image, int l, int t, int r, int b, int maxCount, double threshold, int id,
                     int step, void **results) {
  MC *c = AS_MC(mcf);
  Map m;
  Results *rs = NULL;
  *results = NULL;
  if (!c || !mapOf(c, image, l, t, r, b, step, &m)) return 0;
  if (!(rs = cvobj_alloc(sizeof(Results), CVOBJ_KIND_OTHER, resultsDestroy)) || !(rs->r = malloc(sizeof(Result) * m.nx * m.ny)))
    return free(m.q), free(m.k), free(rs), fail(E_MEMORY, "out of memory");
  for (int j = 0; j < m.ny; j++)
    for (int i = 0; i < m.nx; i++) {
      double q = m.q[j * m.nx + i];
      int peak = q > 0 && q >= threshold;
      for (int dj = -1; peak && dj <= 1; dj++)
        for (int di = -1; peak && di <= 1; di++) {
          int u = i + di, w = j + dj, before = dj < 0 || (dj == 0 && di < 0);
          if ((di || dj) && u >= 0 && w >= 0 && u < m.nx && w < m.ny)
            peak = before ? q > m.q[w * m.nx + u] : q >= m.q[w * m.nx + u];
        }
      if (peak) rs->r[rs->n++] = (Result){m.k[j * m.nx + i], m.x0 + i * m.step, m.y0 + j * m.step, id, (float)q};
    }
  qsort(rs->r, rs->n, sizeof(Result), byConfidence);
  if (rs->n > maxCount) rs->n = maxCount > 0 ? maxCount : 0;
  free(m.q), free(m.k);
  *results = rs;
  return 1;
}

int MCSearchAll(void *mcf, void *image, int l, int t, int r, int b, unsigned char vote, unsigned char dot, int maxCount,
                double threshold, int id, void **results) {
  return searchAll(mcf, image, l, t, r, b, maxCount, threshold, id, 1, results);
}

int MCSearchAllEx(void *mcf, void *image, int l, int t, int r, int b, unsigned char vote, unsigned char dot, int maxCount,
                  double threshold, int id, int granularity, void **results) {
  return searchAll(mcf, image, l, t, r, b, maxCount, threshold, id, granularity, results);
}

int MCReleaseResults(void *results) { return AS_RESULTS(results) && cvobj_release(results) >= 0; }
int MCSearchResultsCount(void *results) { Results *rs = AS_RESULTS(results); return rs ? rs->n : -1; }

int MCSearchResultRef(void *results, int index, Result *out) {
  Results *rs = AS_RESULTS(results);
  if (rs && index >= 0 && index < rs->n) *out = rs->r[index];
  return rs && index >= 0 && index < rs->n ? 1 : rs ? fail(E_INDEX, "no such result") : 0;
}

/* keeps, best first, the results farther than separation from each better one kept */
int MCSeparateResults(void *results, int separation) {
  Results *rs = AS_RESULTS(results);
  int kept = 0;
  if (!rs) return 0;
  qsort(rs->r, rs->n, sizeof(Result), byConfidence);
  for (int i = 0; i < rs->n; i++) {
    int near = 0;
    for (int k = 0; k < kept && !near; k++) near = hypot(rs->r[i].x - rs->r[k].x, rs->r[i].y - rs->r[k].y) <= separation;
    if (!near) rs->r[kept++] = rs->r[i];
  }
  rs->n = kept;
  return 1;
}

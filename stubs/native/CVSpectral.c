/* Stand-in, not the vendor runtime: libCVSpectral.so stands in for the native spectral library
 * "CVSpectral" behind the CVSpectralLib P/Invoke class (Evtetix.Cvb.Spectral). A small working
 * replacement, the plain work done for real:
 * - cubes (cvobject.h objects) of samples x lines x bands values of one data type, kept in images of
 *   the image core stand-in with a plane per band. A continuous cube owns one image (its buffer
 *   view; band sequential memory whatever the encoding, which is kept for the meta data and the
 *   ENVI files); a stacked cube shares the caller's images, one per band (their planes in order);
 *   a mapped cube is a crop of the whole cube and references its source. Crop, duplicate and
 *   convert copy into continuous cubes; slices are one-plane images, copies or over the band's
 *   memory; a stacked cube's buffer view is a copy; linear access gives the increments where the
 *   bands lie at one distance. Nothing here makes a linear non-owning cube.
 * - meta data: the eleven ENVI fields of FieldId, each empty or holding a string, an integer, a
 *   float or an array of one of them.
 * - arithmetic per value into a continuous cube of the first cube's type: add, subtract and
 *   multiply (integer results wrap around unless clipped to the type's range), divide (clipped),
 *   and normalisation (v - black) / (white - black) against the references averaged over their
 *   lines, into 32-bit float.
 * - ENVI files: the header text (the FieldId fields; other keys are skipped when loading) and the
 *   raw data in the cube's encoding and the machine's byte order; either byte order is read.
 * - colour: an interpolator takes the CIE 1931 2 degree or 1964 10 degree observer and the
 *   illuminant E, A (by its formula), D50 or D65 (CIE tables every 10 nm, 380 to 780 nm, linearly
 *   interpolated) at the cube's wavelengths; spectra integrate (trapezoid rule) to XYZ with Y = 100
 *   for a reflectance of 1, XYZ goes to CIE Lab against the illuminant's white, Lab to 8-bit sRGB
 *   (the white scaled to D65). The CIE 2006 observers are not supported. */
#define _GNU_SOURCE
#include <errno.h>
#include <limits.h>
#include <locale.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "cvobject.h"
#include "cvcimg.h"

/* libCVCImg: an image over memory; planes at mem + planeOrder[i] * pitchPlane; 0 or an error code */
int CreateImageFromPointer(void *mem, intptr_t memSize, int width, int height, int numPlanes, int dataType,
                           intptr_t pitchX, intptr_t pitchY, intptr_t pitchPlane, const int *planeOrder,
                           void (*release)(void *, void *), void *user, void **imageOut);

enum { KIND_CONTINUOUS, KIND_LINEARNONOWNING, KIND_MAPPED, KIND_STACKED }; /* Evtetix.Cvb.Spectral Types.cs CubeType */
enum { ENC_BIL, ENC_BSQ, ENC_BIP };                                          /* CubeEncoding */
enum { FT_NONE = -1, FT_STRING, FT_FLOAT, FT_INTEGER, FT_STRINGS, FT_FLOATS, FT_INTEGERS }; /* FieldDataType */
enum { F_INTERLEAVE, F_SAMPLES, F_LINES, F_BANDS, F_DATATYPE, F_BYTEORDER, F_FILETYPE, F_HEADEROFFSET,
       F_WAVELENGTH, F_WAVELENGTHUNITS, F_FWHM, NFIELDS };                  /* FieldId */
enum { OBS_1964_10 = 3, OBS_1931_2 = 4 };
enum { ILL_E = 1, ILL_A, ILL_D50, ILL_D65 };
enum { DT_F32 = 32 | CVDT_FLOAT };
#define CUBE_TAG 0x42554353u /* "SCUB" */
#define META_TAG 0x544d5053u /* "SPMT" */
#define INTP_TAG 0x50544e49u /* "INTP" */

/* the ENVI header key of each field and the type it is read as */
static const struct { const char *name; int type; } fieldInfo[NFIELDS] = {
  {"interleave", FT_STRING}, {"samples", FT_INTEGER}, {"lines", FT_INTEGER}, {"bands", FT_INTEGER},
  {"data type", FT_INTEGER}, {"byte order", FT_INTEGER}, {"file type", FT_STRING},
  {"header offset", FT_INTEGER}, {"wavelength", FT_FLOATS}, {"wavelength units", FT_STRING}, {"fwhm", FT_FLOATS}};
static const char *encNames[] = {"bil", "bsq", "bip"};

typedef struct { CvObject obj; unsigned tag; } Tagged;
typedef union { int64_t i; double d; char *s; } Value;
typedef struct { int type, n; Value *v; } Field;
typedef struct { CvObject obj; unsigned tag; Field f[NFIELDS]; } Meta;
/* value (s, l) of a band at base + vpat[s].x + vpat[l].y, in a plane of img */
typedef struct { void *img; uint8_t *base; CvVpaEntry *vpat; } Band;
typedef struct {
  CvObject obj;
  unsigned tag;
  int kind, enc, dt, samples, lines, bands;
  Band *band;
  void *view;  /* the image with a plane per band, NULL for a stacked cube */
  void **own;  /* the references held: the images, or a mapped cube's source */
  int nown;
  Meta *meta;
} Cube;
typedef struct {
  CvObject obj;
  unsigned tag;
  int observer, illuminant, n;
  double *wl, *w; /* the cube's wavelengths; weights x, y, z per band */
  double white[3];
} Interp;
typedef struct { int s0, s1, l0, l1, b0, b1; } Cuboid; /* the managed Cuboid: ranges min..max, inclusive */

/* ---- objects ---- */

static int err(void) { return CvStubGetError(NULL); }

static void *asObj(void *h, unsigned tag, const char *what) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((Tagged *)h)->tag == tag) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no %s", h, what);
  return NULL;
}
#define AS_CUBE(h) ((Cube *)asObj(h, CUBE_TAG, "cube"))
#define AS_META(h) ((Meta *)asObj(h, META_TAG, "meta data object"))
#define AS_INTERP(h) ((Interp *)asObj(h, INTP_TAG, "interpolator"))

/* ---- meta data ---- */

static int isText(int type) { return type == FT_STRING || type == FT_STRINGS; }

static Value text(const char *s) { return (Value){.s = strdup(s ? s : "")}; }

static void fieldClear(Field *f) {
  for (int i = 0; isText(f->type) && i < f->n; i++) free(f->v[i].s);
  free(f->v);
  f->type = FT_NONE, f->n = 0, f->v = NULL;
}

/* a scalar type replaces the field's value; an array type appends to an empty field or one of
 * that type. The field takes over a string value. */
static int fieldPut(Field *f, int type, Value v) {
  if (type < FT_STRINGS || f->type != type) {
    if (type >= FT_STRINGS && f->type != FT_NONE) {
      if (isText(type)) free(v.s);
      return CvStubSetError(E_DATATYPE, "the field holds values of type %d, not %d", f->type, type);
    }
    fieldClear(f);
  }
  Value *nv = realloc(f->v, (f->n + 1) * sizeof(Value));
  if (!nv) {
    if (isText(type)) free(v.s);
    return CvStubSetError(E_MEMORY, "out of memory for a field value");
  }
  f->v = nv, f->v[f->n++] = v, f->type = type;
  return 0;
}

static void destroyMeta(CvObject *o) {
  Meta *m = (Meta *)o;
  for (int i = 0; i < NFIELDS; i++) fieldClear(&m->f[i]);
  free(m);
}

static Meta *newMeta(void) {
  Meta *m = cvobj_alloc(sizeof(Meta), CVOBJ_KIND_OTHER, destroyMeta);
  if (!m) {
    CvStubSetError(E_MEMORY, "out of memory for meta data");
    return NULL;
  }
  m->tag = META_TAG;
  for (int i = 0; i < NFIELDS; i++) m->f[i].type = FT_NONE;
  return m;
}

/* copies every field; the per-band arrays (wavelength, fwhm) cut to bands b0 .. b0 + nb - 1 */
static void metaCopy(Meta *dst, const Meta *src, int b0, int nb) {
  for (int i = 0; i < NFIELDS; i++) {
    const Field *f = &src->f[i];
    int cut = (i == F_WAVELENGTH || i == F_FWHM) && f->n >= b0 + nb, from = cut ? b0 : 0, n = cut ? nb : f->n;
    fieldClear(&dst->f[i]);
    for (int k = 0; k < n; k++) {
      Value v = f->v[from + k];
      if (isText(f->type)) v.s = strdup(v.s);
      fieldPut(&dst->f[i], f->type, v);
    }
  }
}

static int enviType(int dt);
static int hostBigEndian(void) { uint16_t one = 1; return *(uint8_t *)&one == 0; }

/* the fields that describe the cube's values */
static void describe(Meta *m, const Cube *c) {
  fieldPut(&m->f[F_INTERLEAVE], FT_STRING, text(encNames[c->enc]));
  fieldPut(&m->f[F_SAMPLES], FT_INTEGER, (Value){.i = c->samples});
  fieldPut(&m->f[F_LINES], FT_INTEGER, (Value){.i = c->lines});
  fieldPut(&m->f[F_BANDS], FT_INTEGER, (Value){.i = c->bands});
  fieldPut(&m->f[F_DATATYPE], FT_INTEGER, (Value){.i = enviType(c->dt)});
  fieldPut(&m->f[F_BYTEORDER], FT_INTEGER, (Value){.i = hostBigEndian()});
}

static Field *fieldOf(void *meta, int idx) {
  Meta *m = AS_META(meta);
  if (!m) return NULL;
  if (idx >= 0 && idx < NFIELDS) return &m->f[idx];
  CvStubSetError(E_INDEX, "field %d is not in 0..%d", idx, NFIELDS - 1);
  return NULL;
}

static Value *fieldGet(void *meta, int idx, int type, int el) {
  Field *f = fieldOf(meta, idx);
  if (!f) return NULL;
  if (f->type != type) CvStubSetError(E_DATATYPE, "field %d holds type %d, not %d", idx, f->type, type);
  else if (el < 0 || el >= f->n) CvStubSetError(E_INDEX, "element %d of field %d is not in 0..%d", el, idx, f->n - 1);
  else return &f->v[el];
  return NULL;
}

static int setValue(void *meta, int idx, int type, Value v) {
  Field *f = fieldOf(meta, idx);
  if (f) return fieldPut(f, type, v);
  if (isText(type)) free(v.s);
  return err();
}

int CVSCreateMetaData(void **meta) {
  *meta = newMeta();
  return *meta ? 0 : err();
}

int CVSMetaDataGetNumberOfFields(void *meta, intptr_t *n) {
  if (!AS_META(meta)) return err();
  *n = NFIELDS;
  return 0;
}

int CVSMetaDataGetFieldnameAsString(void *meta, int idx, char *buf, intptr_t *size) {
  return fieldOf(meta, idx) ? CvStubPutA(fieldInfo[idx].name, buf, size) : err();
}

int CVSMetaDataGetFieldnameAsStringW(void *meta, int idx, uint16_t *buf, intptr_t *size) {
  return fieldOf(meta, idx) ? CvStubPutW(fieldInfo[idx].name, buf, size) : err();
}

int CVSMetaDataGetFieldType(void *meta, int idx, int *type) {
  Field *f = fieldOf(meta, idx);
  if (!f) return err();
  *type = f->type;
  return 0;
}

int CVSMetaDataSetAsString(void *meta, int idx, const char *s) { return setValue(meta, idx, FT_STRING, text(s)); }

int CVSMetaDataSetAsStringW(void *meta, int idx, const uint16_t *s) {
  return CVSTUB_UTF8(u, s, CVSMetaDataSetAsString(meta, idx, u));
}

int CVSMetaDataSetAsInteger(void *meta, int idx, int64_t v) { return setValue(meta, idx, FT_INTEGER, (Value){.i = v}); }

int CVSMetaDataSetAsFloat(void *meta, int idx, double v) { return setValue(meta, idx, FT_FLOAT, (Value){.d = v}); }

int CVSMetaDataAddToStringArray(void *meta, int idx, const char *s) { return setValue(meta, idx, FT_STRINGS, text(s)); }

int CVSMetaDataAddToStringArrayW(void *meta, int idx, const uint16_t *s) {
  return CVSTUB_UTF8(u, s, CVSMetaDataAddToStringArray(meta, idx, u));
}

int CVSMetaDataAddToIntegerArray(void *meta, int idx, int64_t v) {
  return setValue(meta, idx, FT_INTEGERS, (Value){.i = v});
}

int CVSMetaDataAddToFloatArray(void *meta, int idx, double v) { return setValue(meta, idx, FT_FLOATS, (Value){.d = v}); }

int CVSMetaDataClearField(void *meta, int idx) {
  Field *f = fieldOf(meta, idx);
  if (!f) return err();
  fieldClear(f);
  return 0;
}

int CVSMetaDataGetAsString(void *meta, int idx, char *buf, intptr_t *size) {
  Value *v = fieldGet(meta, idx, FT_STRING, 0);
  return v ? CvStubPutA(v->s, buf, size) : err();
}

int CVSMetaDataGetAsStringW(void *meta, int idx, uint16_t *buf, intptr_t *size) {
  Value *v = fieldGet(meta, idx, FT_STRING, 0);
  return v ? CvStubPutW(v->s, buf, size) : err();
}

int CVSMetaDataGetAsInteger(void *meta, int idx, int64_t *out) {
  Value *v = fieldGet(meta, idx, FT_INTEGER, 0);
  if (!v) return err();
  *out = v->i;
  return 0;
}

int CVSMetaDataGetAsFloat(void *meta, int idx, double *out) {
  Value *v = fieldGet(meta, idx, FT_FLOAT, 0);
  if (!v) return err();
  *out = v->d;
  return 0;
}

int CVSMetaDataGetAsStringArray(void *meta, int idx, int el, char *buf, intptr_t *size) {
  Value *v = fieldGet(meta, idx, FT_STRINGS, el);
  return v ? CvStubPutA(v->s, buf, size) : err();
}

int CVSMetaDataGetAsStringArrayW(void *meta, int idx, int el, uint16_t *buf, intptr_t *size) {
  Value *v = fieldGet(meta, idx, FT_STRINGS, el);
  return v ? CvStubPutW(v->s, buf, size) : err();
}

int CVSMetaDataGetAsIntegerArray(void *meta, int idx, int el, int64_t *out) {
  Value *v = fieldGet(meta, idx, FT_INTEGERS, el);
  if (!v) return err();
  *out = v->i;
  return 0;
}

int CVSMetaDataGetAsFloatArray(void *meta, int idx, int el, double *out) {
  Value *v = fieldGet(meta, idx, FT_FLOATS, el);
  if (!v) return err();
  *out = v->d;
  return 0;
}

int CVSMetaDataGetArraySize(void *meta, int idx, intptr_t *n) {
  Field *f = fieldOf(meta, idx);
  if (!f) return err();
  *n = f->n;
  return 0;
}

/* ---- cubes ---- */

static void destroyCube(CvObject *o) {
  Cube *c = (Cube *)o;
  for (int i = 0; c->own && i < c->nown; i++) cvobj_release(c->own[i]);
  cvobj_release(c->meta);
  free(c->own);
  free(c->band);
  free(c);
}

/* a cube with room for its bands and nown references, and empty meta data */
static Cube *newCube(int kind, int enc, int dt, int samples, int lines, int bands, int nown) {
  Cube *c = cvobj_alloc(sizeof(Cube), CVOBJ_KIND_OTHER, destroyCube);
  if (c) {
    c->tag = CUBE_TAG, c->kind = kind, c->enc = enc, c->dt = dt;
    c->samples = samples, c->lines = lines, c->bands = bands, c->nown = nown;
    c->band = calloc(bands, sizeof(Band));
    c->own = calloc(nown, sizeof(void *));
    c->meta = newMeta();
  }
  if (!c || !c->band || !c->own || !c->meta) {
    if (c) destroyCube(&c->obj);
    CvStubSetError(E_MEMORY, "out of memory for a cube of %d x %d x %d", samples, lines, bands);
    return NULL;
  }
  return c;
}

static void bandOf(Band *d, void *img, int plane) {
  d->img = img;
  GetImageVPA(img, plane, (void **)&d->base, (void **)&d->vpat);
}

static uint8_t *at(const Cube *c, int s, int l, int b) {
  const Band *d = &c->band[b];
  return d->base + d->vpat[s].x + d->vpat[l].y;
}

static double get(const Cube *c, int s, int l, int b) { return CvStubReadPixel(at(c, s, l, b), c->dt); }

/* a continuous cube: one image of samples x lines with a plane per band */
static Cube *newContinuous(int samples, int lines, int bands, int dt, int enc) {
  if (samples < 1 || lines < 1 || bands < 1 || enc < ENC_BIL || enc > ENC_BIP) {
    CvStubSetError(E_PARAMETER, "invalid cube of %d x %d x %d, encoding %d", samples, lines, bands, enc);
    return NULL;
  }
  Cube *c = newCube(KIND_CONTINUOUS, enc, dt, samples, lines, bands, 1);
  if (c && !CreateGenericImageDT(bands, samples, lines, dt, &c->own[0])) {
    destroyCube(&c->obj);
    return NULL;
  }
  if (!c) return NULL;
  c->view = c->own[0];
  for (int b = 0; b < bands; b++) bandOf(&c->band[b], c->view, b);
  describe(c->meta, c);
  return c;
}

/* a continuous cube of src's encoding with its meta data, values of type dt not yet set */
static Cube *newLike(const Cube *src, int samples, int lines, int b0, int bands, int dt, int enc) {
  Cube *c = newContinuous(samples, lines, bands, dt, enc);
  if (c) {
    metaCopy(c->meta, src->meta, b0, bands);
    describe(c->meta, c);
  }
  return c;
}

/* the values of c from (s0, l0, b0) on, in a continuous cube of encoding enc */
static Cube *copyCube(const Cube *c, int s0, int l0, int b0, int samples, int lines, int bands, int enc) {
  Cube *d = newLike(c, samples, lines, b0, bands, c->dt, enc);
  int bpp = BytesPerPixel(c->dt);
  for (int b = 0; d && b < bands; b++)
    for (int l = 0; l < lines; l++)
      for (int s = 0; s < samples; s++) memcpy(at(d, s, l, b), at(c, s0 + s, l0 + l, b0 + b), bpp);
  return d;
}

/* the bands b0 .. b0 + n - 1 copied into a new image with a plane per band */
static int copyBands(const Cube *c, int b0, int n, void **out) {
  if (!CreateGenericImageDT(n, c->samples, c->lines, c->dt, out)) return err();
  for (int b = 0; b < n; b++)
    for (int l = 0; l < c->lines; l++)
      for (int s = 0; s < c->samples; s++)
        memcpy(CvStubPixelAt(*out, b, s, l, NULL), at(c, s, l, b0 + b), BytesPerPixel(c->dt));
  return 0;
}

int CVSCreateContinuousCube(int samples, int lines, int bands, int dt, int enc, void **out) {
  *out = newContinuous(samples, lines, bands, dt, enc);
  return *out ? 0 : err();
}

/* the planes of the images in order are the bands (band sequential images only) */
int CVSCreateStackedCube(void **images, intptr_t n, int enc, void **out) {
  *out = NULL;
  if (!images || n < 1 || n > INT_MAX) return CvStubSetError(E_PARAMETER, "no images to stack");
  if (enc != ENC_BSQ) return CvStubSetError(E_NOTSUPPORTED, "only band sequential images (one per band) are stacked");
  if (!IsImage(images[0])) return CvStubSetError(E_NOIMAGE, "handle %p is no image", images[0]);
  int w = ImageWidth(images[0]), h = ImageHeight(images[0]), dt = ImageDatatype(images[0], 0), bands = 0;
  for (intptr_t i = 0; i < n; i++) {
    if (!IsImage(images[i])) return CvStubSetError(E_NOIMAGE, "handle %p is no image", images[i]);
    if (ImageWidth(images[i]) != w || ImageHeight(images[i]) != h)
      return CvStubSetError(E_PARAMETER, "image %d is not %d x %d like the first", (int)i, w, h);
    for (int p = 0; p < ImageDimension(images[i]); p++, bands++)
      if (ImageDatatype(images[i], p) != dt) return CvStubSetError(E_DATATYPE, "image %d has another data type", (int)i);
  }
  Cube *c = newCube(KIND_STACKED, ENC_BSQ, dt, w, h, bands, (int)n);
  if (!c) return err();
  for (int i = 0, b = 0; i < n; i++) {
    cvobj_share(images[i]);
    c->own[i] = images[i];
    for (int p = 0; p < ImageDimension(images[i]); p++) bandOf(&c->band[b++], images[i], p);
  }
  describe(c->meta, c);
  *out = c;
  return 0;
}

int CVSCreateDuplicatedContinuousCube(void *cube, void **out) {
  Cube *c = AS_CUBE(cube);
  *out = c ? copyCube(c, 0, 0, 0, c->samples, c->lines, c->bands, c->enc) : NULL;
  return *out ? 0 : err();
}

int CVSCreateConvertedCube(void *cube, int enc, void **out) {
  Cube *c = AS_CUBE(cube);
  *out = c ? copyCube(c, 0, 0, 0, c->samples, c->lines, c->bands, enc) : NULL;
  return *out ? 0 : err();
}

/* the whole cube with mapped set: a mapped cube over the source's bands; else a continuous copy */
int CVSCreateCroppedCube(void *cube, const Cuboid *box, int mapped, void **out) {
  Cube *c = AS_CUBE(cube), *d;
  *out = NULL;
  if (!c) return err();
  if (box->s0 < 0 || box->s0 > box->s1 || box->s1 >= c->samples || box->l0 < 0 || box->l0 > box->l1 ||
      box->l1 >= c->lines || box->b0 < 0 || box->b0 > box->b1 || box->b1 >= c->bands)
    return CvStubSetError(E_PARAMETER, "the cuboid is not inside the cube of %d x %d x %d", c->samples, c->lines, c->bands);
  int samples = box->s1 - box->s0 + 1, lines = box->l1 - box->l0 + 1, bands = box->b1 - box->b0 + 1;
  if (!mapped || samples < c->samples || lines < c->lines || bands < c->bands)
    d = copyCube(c, box->s0, box->l0, box->b0, samples, lines, bands, c->enc);
  else if ((d = newCube(KIND_MAPPED, c->enc, c->dt, samples, lines, bands, 1)) != NULL) {
    cvobj_share(c);
    d->own[0] = c, d->view = c->view;
    memcpy(d->band, c->band, bands * sizeof(Band));
    metaCopy(d->meta, c->meta, 0, bands);
  }
  *out = d;
  return d ? 0 : err();
}

int CVSCubeGetType(void *cube, int *type) {
  Cube *c = AS_CUBE(cube);
  if (!c) return err();
  *type = c->kind;
  return 0;
}

int CVSCubeGetDatatype(void *cube, int *dt) {
  Cube *c = AS_CUBE(cube);
  if (!c) return err();
  *dt = c->dt;
  return 0;
}

int CVSCubeGetMetaData(void *cube, void **meta) {
  Cube *c = AS_CUBE(cube);
  if (!c) return err();
  cvobj_share(c->meta);
  *meta = c->meta;
  return 0;
}

/* the cube holds the given object from now on */
int CVSCubeSetMetaData(void *cube, void *meta) {
  Cube *c = AS_CUBE(cube);
  Meta *m = c ? AS_META(meta) : NULL;
  if (!m) return err();
  if (c->kind == KIND_STACKED) return CvStubSetError(E_ACCESS, "the meta data of a stacked cube is read-only");
  cvobj_share(m);
  cvobj_release(c->meta);
  c->meta = m;
  return 0;
}

/* a new reference to the cube's image, a copy for a stacked cube */
int CVSCubeGetBufferView(void *cube, void **out) {
  Cube *c = AS_CUBE(cube);
  *out = NULL;
  if (!c) return err();
  if (!c->view) return copyBands(c, 0, c->bands, out);
  cvobj_share(c->view);
  *out = c->view;
  return 0;
}

static void releaseOwner(void *base, void *owner) {
  (void)base;
  cvobj_release(owner);
}

/* one band as an image: over the band's memory (mapped; it holds the band's image) or a copy */
int CVSCubeGetSlice(void *cube, int b, int mapped, void **out) {
  Cube *c = AS_CUBE(cube);
  *out = NULL;
  if (!c) return err();
  if (b < 0 || b >= c->bands) return CvStubSetError(E_INDEX, "band %d is not in 0..%d", b, c->bands - 1);
  if (!mapped) return copyBands(c, b, 1, out);
  Band *d = &c->band[b];
  int order = 0;
  cvobj_share(d->img);
  int r = CreateImageFromPointer(at(c, 0, 0, b), 0, c->samples, c->lines, 1, c->dt, d->vpat[1].x - d->vpat[0].x,
                                 d->vpat[1].y - d->vpat[0].y, 0, &order, releaseOwner, d->img, out);
  if (r < 0) cvobj_release(d->img);
  return r < 0 ? r : 0;
}

/* values of one sample as int or double: *n is the capacity in, the band count out */
static int spectrum(void *cube, int s, int l, void *out, intptr_t *n, int asInt) {
  Cube *c = AS_CUBE(cube);
  if (!c) return err();
  if (s < 0 || l < 0 || s >= c->samples || l >= c->lines)
    return CvStubSetError(E_PARAMETER, "sample %d, line %d is outside the cube of %d x %d", s, l, c->samples, c->lines);
  for (int b = 0; out && b < c->bands && b < *n; b++) {
    double v = get(c, s, l, b);
    if (asInt) ((int *)out)[b] = (int)fmax(INT_MIN, fmin(INT_MAX, v));
    else ((double *)out)[b] = v;
  }
  *n = c->bands;
  return 0;
}

int CVSCubeGetSpectrumAsInteger(void *cube, int s, int l, int *out, intptr_t *n) { return spectrum(cube, s, l, out, n, 1); }

int CVSCubeGetSpectrumAsDouble(void *cube, int s, int l, double *out, intptr_t *n) { return spectrum(cube, s, l, out, n, 0); }

/* The images' VPATs of the image core stand-in are linear; the bands must lie at one distance. */
int CVSCubeGetLinearAccess(void *cube, void **base, intptr_t *sampleInc, intptr_t *lineInc, intptr_t *bandInc) {
  Cube *c = AS_CUBE(cube);
  if (!c) return err();
  const CvVpaEntry *v = c->band[0].vpat;
  intptr_t si = v[1].x - v[0].x, li = v[1].y - v[0].y, bi = c->bands > 1 ? at(c, 0, 0, 1) - at(c, 0, 0, 0) : li * c->lines;
  for (int b = 1; b < c->bands; b++) {
    const CvVpaEntry *w = c->band[b].vpat;
    if (at(c, 0, 0, b) != at(c, 0, 0, 0) + b * bi || w[1].x - w[0].x != si || w[1].y - w[0].y != li)
      return CvStubSetError(E_NOTSUPPORTED, "the bands of the cube do not lie at one distance");
  }
  *base = at(c, 0, 0, 0), *sampleInc = si, *lineInc = li, *bandInc = bi;
  return 0;
}

/* ---- arithmetic ---- */

/* integer types clamped to their range (clip) or wrapped around */
static void store(uint8_t *p, int dt, double v, int clip) {
  if (!clip && !(dt & CVDT_FLOAT) && isfinite(v)) {
    double span = ldexp(1, BitsPerPixel(dt));
    v = fmod(round(v), span);
    if (v < 0) v += span;
    if ((dt & CVDT_SIGNED) && v >= span / 2) v -= span;
  }
  CvStubWritePixel(p, dt, v);
}

enum { OP_ADD, OP_SUB, OP_MUL, OP_DIV };

static int arith(void *cube1, void *cube2, int op, int clip, void **out) {
  Cube *x = AS_CUBE(cube1), *y = x ? AS_CUBE(cube2) : NULL, *r;
  *out = NULL;
  if (!y) return err();
  if (x->samples != y->samples || x->lines != y->lines || x->bands != y->bands)
    return CvStubSetError(E_PARAMETER, "the cubes differ in size: %d x %d x %d and %d x %d x %d", x->samples,
                          x->lines, x->bands, y->samples, y->lines, y->bands);
  if (!(r = newLike(x, x->samples, x->lines, 0, x->bands, x->dt, x->enc))) return err();
  for (int b = 0; b < x->bands; b++)
    for (int l = 0; l < x->lines; l++)
      for (int s = 0; s < x->samples; s++) {
        double u = get(x, s, l, b), v = get(y, s, l, b);
        store(at(r, s, l, b), r->dt, op == OP_ADD ? u + v : op == OP_SUB ? u - v : op == OP_MUL ? u * v : u / v, clip);
      }
  *out = r;
  return 0;
}

int CVSCubeAddition(void *cube1, void *cube2, int clip, void **out) { return arith(cube1, cube2, OP_ADD, clip, out); }

int CVSCubeSubtraction(void *minuend, void *subtrahend, int clip, void **out) {
  return arith(minuend, subtrahend, OP_SUB, clip, out);
}

int CVSCubeMultiplication(void *cube1, void *cube2, int clip, void **out) { return arith(cube1, cube2, OP_MUL, clip, out); }

int CVSCubeDivision(void *dividend, void *divisor, void **out) { return arith(dividend, divisor, OP_DIV, 1, out); }

/* method 0: (v - black) / (white - black), the references averaged over their lines */
int CVSCubeNormalize(void *cube, void *white, void *black, int method, void **out) {
  Cube *c = AS_CUBE(cube), *ref[2] = {c ? AS_CUBE(white) : NULL, c ? AS_CUBE(black) : NULL}, *r;
  *out = NULL;
  if (!ref[0] || !ref[1]) return err();
  if (method != 0) return CvStubSetError(E_NOTSUPPORTED, "normalisation method %d", method);
  for (int k = 0; k < 2; k++)
    if (ref[k]->samples != c->samples || ref[k]->bands != c->bands)
      return CvStubSetError(E_PARAMETER, "the references differ from the cube in samples or bands");
  double *avg = calloc(2 * (size_t)c->samples * c->bands, sizeof(double)); /* white, black: [band][sample] */
  if (!avg) return CvStubSetError(E_MEMORY, "out of memory for the references");
  for (int k = 0; k < 2; k++)
    for (int b = 0; b < c->bands; b++)
      for (int s = 0; s < c->samples; s++) {
        double *a = &avg[((size_t)k * c->bands + b) * c->samples + s];
        for (int l = 0; l < ref[k]->lines; l++) *a += get(ref[k], s, l, b);
        *a /= ref[k]->lines;
      }
  if ((r = newLike(c, c->samples, c->lines, 0, c->bands, DT_F32, c->enc)) != NULL)
    for (int b = 0; b < c->bands; b++)
      for (int l = 0; l < c->lines; l++)
        for (int s = 0; s < c->samples; s++) {
          double w = avg[(size_t)b * c->samples + s], k = avg[((size_t)c->bands + b) * c->samples + s];
          CvStubWritePixel(at(r, s, l, b), DT_F32, (get(c, s, l, b) - k) / (w - k));
        }
  free(avg);
  *out = r;
  return r ? 0 : err();
}

/* ---- ENVI files ---- */

/* the data type of an ENVI type code, 0 for none (complex) */
static int cvbType(int t) {
  switch (t) {
  case 1: return 8;
  case 2: return 16 | CVDT_SIGNED;
  case 3: return 32 | CVDT_SIGNED;
  case 4: return 32 | CVDT_FLOAT;
  case 5: return 64 | CVDT_FLOAT;
  case 12: return 16;
  case 13: return 32;
  case 14: return 64 | CVDT_SIGNED;
  case 15: return 64;
  }
  return 0;
}

/* the ENVI type code of a data type (bits rounded up to whole bytes), 0 for none */
static int enviType(int dt) {
  static const int codes[] = {1, 2, 3, 4, 5, 12, 13, 14, 15};
  int flags = dt & (dt & CVDT_FLOAT ? CVDT_FLOAT : CVDT_SIGNED);
  for (int i = 0; i < 9; i++)
    if (cvbType(codes[i]) == (8 * BytesPerPixel(dt) | flags)) return codes[i];
  return 0;
}

/* the C number format (a decimal point whatever the program's locale), for uselocale */
static locale_t cNumbers(void) {
  static locale_t c;
  if (!c) c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);
  return c;
}

/* position of value (s, l, b) in the file, in the cube's encoding */
static size_t fileIndex(const Cube *c, int s, int l, int b) {
  size_t S = c->samples, L = c->lines, B = c->bands;
  return c->enc == ENC_BSQ ? ((size_t)b * L + l) * S + s
       : c->enc == ENC_BIL ? ((size_t)l * B + b) * S + s : ((size_t)l * S + s) * B + b;
}

static void putField(FILE *fp, const char *name, const Field *f) {
  if (f->type == FT_NONE) return;
  fprintf(fp, "%s = %s", name, f->type >= FT_STRINGS ? "{" : "");
  for (int k = 0; k < f->n; k++) {
    if (k) fputs(", ", fp);
    if (isText(f->type)) fputs(f->v[k].s, fp);
    else if (f->type == FT_FLOAT || f->type == FT_FLOATS) fprintf(fp, "%.15g", f->v[k].d);
    else fprintf(fp, "%lld", (long long)f->v[k].i);
  }
  fputs(f->type >= FT_STRINGS ? "}\n" : "\n", fp);
}

int CVSWriteEnviFile(void *cube, const char *hdrName, const char *binName) {
  Cube *c = AS_CUBE(cube);
  if (!c) return err();
  if (!hdrName || !binName) return CvStubSetError(E_PARAMETER, "no file name");
  if (!enviType(c->dt)) return CvStubSetError(E_NOTSUPPORTED, "data type %d has no ENVI type", c->dt);
  int bpp = BytesPerPixel(c->dt);
  size_t total = (size_t)c->samples * c->lines * c->bands * bpp;
  uint8_t *data = malloc(total);
  Meta *m = data ? newMeta() : NULL;
  if (!m) {
    free(data);
    return CvStubSetError(E_MEMORY, "out of memory writing '%s'", binName);
  }
  for (int b = 0; b < c->bands; b++)
    for (int l = 0; l < c->lines; l++)
      for (int s = 0; s < c->samples; s++) memcpy(data + fileIndex(c, s, l, b) * bpp, at(c, s, l, b), bpp);
  metaCopy(m, c->meta, 0, c->bands);
  describe(m, c);
  fieldPut(&m->f[F_HEADEROFFSET], FT_INTEGER, (Value){.i = 0});
  if (m->f[F_FILETYPE].type != FT_STRING) fieldPut(&m->f[F_FILETYPE], FT_STRING, text("ENVI Standard"));
  FILE *hf = fopen(hdrName, "w"), *bf = fopen(binName, "wb");
  int ok = hf && bf;
  if (ok) {
    locale_t old = uselocale(cNumbers());
    fputs("ENVI\n", hf);
    for (int i = 0; i < NFIELDS; i++) putField(hf, fieldInfo[i].name, &m->f[i]);
    uselocale(old);
    ok = fwrite(data, 1, total, bf) == total;
  }
  if (hf && fclose(hf) != 0) ok = 0;
  if (bf && fclose(bf) != 0) ok = 0;
  if (!ok) CvStubSetError(E_FILEIO, "cannot write '%s' and '%s': %s", hdrName, binName, strerror(errno));
  cvobj_release(m);
  free(data);
  return ok ? 0 : err();
}

static char *readAll(const char *name, size_t *size) {
  FILE *fp = name ? fopen(name, "rb") : NULL;
  long n = fp && fseek(fp, 0, SEEK_END) == 0 ? ftell(fp) : -1;
  char *buf = n >= 0 ? malloc(n + 1) : NULL;
  if (buf && (fseek(fp, 0, SEEK_SET) != 0 || fread(buf, 1, n, fp) != (size_t)n)) free(buf), buf = NULL;
  if (!buf) CvStubSetError(E_FILEIO, "cannot read '%s': %s", name ? name : "", strerror(errno));
  if (fp) fclose(fp);
  if (buf) buf[n] = 0, *size = n;
  return buf;
}

static void trimEnd(char *s, char *end) {
  while (end > s && strchr(" \t\r\n", end[-1])) end--;
  *end = 0;
}

/* a header value into the field of its key (others are skipped) */
static void fieldFromText(Meta *m, const char *key, char *val) {
  for (int i = 0; i < NFIELDS; i++) {
    if (strcasecmp(key, fieldInfo[i].name) != 0) continue;
    Field *f = &m->f[i];
    fieldClear(f);
    if (fieldInfo[i].type == FT_INTEGER) fieldPut(f, FT_INTEGER, (Value){.i = strtoll(val, NULL, 10)});
    else if (fieldInfo[i].type == FT_STRING) fieldPut(f, FT_STRING, text(val));
    else
      for (char *q = val, *e;; q = e + 1) {
        double d = strtod(q, &e);
        if (e == q) break;
        fieldPut(f, FT_FLOATS, (Value){.d = d});
        e += strspn(e, " \t\r\n");
        if (*e != ',') break;
      }
  }
}

/* "key = value" lines after the first line ENVI; a value in braces may span lines */
static int parseHeader(char *t, Meta *m) {
  if (strncmp(t, "ENVI", 4) != 0) return CvStubSetError(E_FILEIO, "the header does not start with ENVI");
  char *p = t + 4;
  while (*p) {
    char *nl = strchr(p, '\n'), *eq = strchr(p, '=');
    if (!eq || (nl && nl < eq)) {
      p = nl ? nl + 1 : p + strlen(p);
      continue;
    }
    char *key = p + strspn(p, " \t\r\n"), *val = eq + 1 + strspn(eq + 1, " \t");
    char *end = *val == '{' ? strchr(++val, '}') : nl ? nl : val + strlen(val);
    if (!end) return CvStubSetError(E_FILEIO, "a brace of the header is not closed");
    p = *end ? end + 1 : end;
    trimEnd(key, eq);
    trimEnd(val, end);
    fieldFromText(m, key, val);
  }
  return 0;
}

static int64_t fieldInt(const Meta *m, int idx) { return m->f[idx].type == FT_INTEGER ? m->f[idx].v[0].i : -1; }

/* the cube of a parsed header and its data file; it takes over m */
static Cube *enviCube(Meta *m, const uint8_t *data, size_t size, const char *hdrName, const char *binName) {
  int64_t S = fieldInt(m, F_SAMPLES), L = fieldInt(m, F_LINES), B = fieldInt(m, F_BANDS), type = fieldInt(m, F_DATATYPE);
  int64_t off = fieldInt(m, F_HEADEROFFSET) > 0 ? fieldInt(m, F_HEADEROFFSET) : 0, order = fieldInt(m, F_BYTEORDER);
  int dt = cvbType((int)type), enc = ENC_BSQ, bpp = BytesPerPixel(dt);
  for (int e = 0; m->f[F_INTERLEAVE].type == FT_STRING && e < 3; e++)
    if (!strcasecmp(m->f[F_INTERLEAVE].v[0].s, encNames[e])) enc = e;
  if (S < 1 || L < 1 || B < 1 || S > INT_MAX || L > INT_MAX || B > INT_MAX) {
    CvStubSetError(E_FILEIO, "'%s' gives no samples, lines and bands", hdrName);
    return NULL;
  }
  if (!dt) {
    CvStubSetError(E_NOTSUPPORTED, "'%s': ENVI data type %lld is not supported", hdrName, (long long)type);
    return NULL;
  }
  if ((int64_t)size < off || (size - off) / bpp / S / L / B < 1) {
    CvStubSetError(E_FILEIO, "'%s' is shorter than its header says", binName);
    return NULL;
  }
  Cube *c = newContinuous((int)S, (int)L, (int)B, dt, enc);
  if (!c) return NULL;
  for (int b = 0; b < B; b++)
    for (int l = 0; l < L; l++)
      for (int s = 0; s < S; s++) {
        uint8_t *p = at(c, s, l, b);
        memcpy(p, data + off + fileIndex(c, s, l, b) * bpp, bpp);
        for (int i = 0; order >= 0 && order != hostBigEndian() && i < bpp / 2; i++) {
          uint8_t t = p[i];
          p[i] = p[bpp - 1 - i], p[bpp - 1 - i] = t;
        }
      }
  cvobj_release(c->meta);
  c->meta = m;
  describe(m, c);
  return c;
}

int CVSLoadEnviFile(const char *hdrName, const char *binName, void **out) {
  size_t hsize, bsize;
  char *h = readAll(hdrName, &hsize), *data = h ? readAll(binName, &bsize) : NULL;
  Meta *m = data ? newMeta() : NULL;
  *out = NULL;
  if (m) {
    locale_t old = uselocale(cNumbers());
    int r = parseHeader(h, m);
    uselocale(old);
    *out = r < 0 ? NULL : enviCube(m, (uint8_t *)data, bsize, hdrName, binName);
    if (!*out) cvobj_release(m);
  }
  free(h);
  free(data);
  return *out ? 0 : err();
}

int CVSLoadEnviFileW(const uint16_t *hdrName, const uint16_t *binName, void **out) {
  return CVSTUB_UTF8(h, hdrName, CVSTUB_UTF8(b, binName, CVSLoadEnviFile(h, b, out)));
}

int CVSWriteEnviFileW(void *cube, const uint16_t *hdrName, const uint16_t *binName) {
  return CVSTUB_UTF8(h, hdrName, CVSTUB_UTF8(b, binName, CVSWriteEnviFile(cube, h, b)));
}

/* ---- colour ---- */

/* CIE standard tables every 10 nm from 380 to 780 nm: colour matching functions x, y, z of the
 * 1931 2 degree and 1964 10 degree observers, relative spectral power of D50 and D65 */
static const double cie1931[41][3] = {
  {0.001368, 0.000039, 0.006450}, {0.004243, 0.000120, 0.020050}, {0.014310, 0.000396, 0.067850},
  {0.043510, 0.001210, 0.207400}, {0.134380, 0.004000, 0.645600}, {0.283900, 0.011600, 1.385600},
  {0.348280, 0.023000, 1.747060}, {0.336200, 0.038000, 1.772110}, {0.290800, 0.060000, 1.669200},
  {0.195360, 0.090980, 1.287640}, {0.095640, 0.139020, 0.812950}, {0.032010, 0.208020, 0.465180},
  {0.004900, 0.323000, 0.272000}, {0.009300, 0.503000, 0.158200}, {0.063270, 0.710000, 0.078250},
  {0.165500, 0.862000, 0.042160}, {0.290400, 0.954000, 0.020300}, {0.433450, 0.994950, 0.008750},
  {0.594500, 0.995000, 0.003900}, {0.762100, 0.952000, 0.002100}, {0.916300, 0.870000, 0.001650},
  {1.026300, 0.757000, 0.001100}, {1.062200, 0.631000, 0.000800}, {1.002600, 0.503000, 0.000340},
  {0.854450, 0.381000, 0.000190}, {0.642400, 0.265000, 0.000050}, {0.447900, 0.175000, 0.000020},
  {0.283500, 0.107000, 0}, {0.164900, 0.061000, 0}, {0.087400, 0.032000, 0}, {0.046770, 0.017000, 0},
  {0.022700, 0.008210, 0}, {0.011359, 0.004102, 0}, {0.005790, 0.002091, 0}, {0.002899, 0.001047, 0},
  {0.001440, 0.000520, 0}, {0.000690, 0.000249, 0}, {0.000332, 0.000120, 0}, {0.000166, 0.000060, 0},
  {0.000083, 0.000030, 0}, {0.000042, 0.000015, 0}};
static const double cie1964[41][3] = {
  {0.000160, 0.000017, 0.000705}, {0.002362, 0.000253, 0.010482}, {0.019110, 0.002004, 0.086011},
  {0.084736, 0.008756, 0.389366}, {0.204492, 0.021391, 0.972542}, {0.314679, 0.038676, 1.553480},
  {0.383734, 0.062077, 1.967280}, {0.370702, 0.089456, 1.994800}, {0.302273, 0.128201, 1.745370},
  {0.195618, 0.185190, 1.317560}, {0.080507, 0.253589, 0.772125}, {0.016172, 0.339133, 0.415254},
  {0.003816, 0.460777, 0.218502}, {0.037465, 0.606741, 0.112044}, {0.117749, 0.761757, 0.060709},
  {0.236491, 0.875211, 0.030451}, {0.376772, 0.961988, 0.013676}, {0.529826, 0.991761, 0.003988},
  {0.705224, 0.997340, 0}, {0.878655, 0.955552, 0}, {1.014160, 0.868934, 0}, {1.118520, 0.777405, 0},
  {1.123990, 0.658341, 0}, {1.030480, 0.527963, 0}, {0.856297, 0.398057, 0}, {0.647467, 0.283493, 0},
  {0.431567, 0.179828, 0}, {0.268329, 0.107633, 0}, {0.152568, 0.060281, 0}, {0.081261, 0.031800, 0},
  {0.040851, 0.015905, 0}, {0.019941, 0.007749, 0}, {0.009577, 0.003718, 0}, {0.004553, 0.001768, 0},
  {0.002175, 0.000846, 0}, {0.001045, 0.000407, 0}, {0.000508, 0.000199, 0}, {0.000251, 0.000098, 0},
  {0.000126, 0.000050, 0}, {0.000065, 0.000025, 0}, {0.000033, 0.000013, 0}};
static const double d50[41] = {
  24.4875, 29.8713, 49.3083, 56.5132, 60.0340, 57.8182, 74.8249, 87.2473, 90.6122, 91.3681, 95.1090,
  91.9630, 95.7237, 96.6128, 97.1287, 102.099, 100.755, 102.317, 100.000, 97.7352, 98.9180, 93.4993,
  97.6882, 99.2692, 99.0418, 95.7225, 98.8573, 95.6671, 98.1907, 103.003, 99.1331, 87.3817, 91.6044,
  92.8917, 76.8593, 86.5105, 92.5775, 78.2310, 57.6860, 82.9240, 78.2749};
static const double d65[41] = {
  49.9755, 54.6482, 82.7549, 91.4860, 93.4318, 86.6823, 104.865, 117.008, 117.812, 114.861, 115.923,
  108.811, 109.354, 107.802, 104.790, 107.689, 104.405, 104.046, 100.000, 96.3342, 95.7880, 88.6856,
  90.0062, 89.5991, 87.6987, 83.2886, 83.6992, 80.0268, 80.2146, 82.2778, 78.2842, 69.7213, 71.6091,
  74.3490, 61.6040, 69.8856, 75.0870, 63.5927, 46.4182, 66.8054, 63.3828};

/* a table column (every stride-th value) at wavelength wl in 380 .. 780 nm, linearly interpolated */
static double tableAt(const double *t, int stride, double wl) {
  double x = (wl - 380) / 10;
  int i = x >= 40 ? 39 : (int)x;
  return t[i * stride] + (x - i) * (t[(i + 1) * stride] - t[i * stride]);
}

static double illuminantAt(int ill, double wl) {
  if (ill == ILL_E) return 100;
  if (ill == ILL_A) /* CIE illuminant A: Planck's law at 2856 K in the CIE's form */
    return 100 * pow(560 / wl, 5) * expm1(1.435e7 / (2848 * 560.0)) / expm1(1.435e7 / (2848 * wl));
  return tableAt(ill == ILL_D50 ? d50 : d65, 1, wl);
}

static void destroyInterp(CvObject *o) {
  Interp *ip = (Interp *)o;
  free(ip->wl);
  free(ip->w);
  free(ip);
}

/* weights observer x illuminant x wavelength step per band, scaled to Y = 100 for reflectance 1 */
int CVSCreateInterpolator(void *cube, int observer, int illuminant, int method, void **out) {
  Cube *c = AS_CUBE(cube);
  *out = NULL;
  if (!c) return err();
  if (observer != OBS_1931_2 && observer != OBS_1964_10)
    return CvStubSetError(E_NOTSUPPORTED, "observer %d: only the CIE 1931 2 and 1964 10 degree observers are here", observer);
  if (illuminant < ILL_E || illuminant > ILL_D65 || method != 0)
    return CvStubSetError(E_PARAMETER, "illuminant %d or interpolation %d unknown", illuminant, method);
  const Field *f = &c->meta->f[F_WAVELENGTH];
  if (f->type != FT_FLOATS || f->n != c->bands)
    return CvStubSetError(E_PARAMETER, "the cube's meta data gives no wavelength for each of its %d bands", c->bands);
  int n = f->n;
  Interp *ip = cvobj_alloc(sizeof(Interp), CVOBJ_KIND_OTHER, destroyInterp);
  if (ip) ip->wl = malloc(n * sizeof(double)), ip->w = calloc(3 * (size_t)n, sizeof(double));
  if (!ip || !ip->wl || !ip->w) {
    if (ip) destroyInterp(&ip->obj);
    return CvStubSetError(E_MEMORY, "out of memory for an interpolator");
  }
  ip->tag = INTP_TAG, ip->observer = observer, ip->illuminant = illuminant, ip->n = n;
  const double *cmf = observer == OBS_1931_2 ? cie1931[0] : cie1964[0];
  double sum[3] = {0, 0, 0};
  for (int b = 0; b < n; b++) {
    double wl = ip->wl[b] = f->v[b].d, lo = f->v[b > 0 ? b - 1 : b].d, hi = f->v[b < n - 1 ? b + 1 : b].d;
    double step = n > 1 ? fabs(hi - lo) / 2 : 1;
    for (int k = 0; wl >= 380 && wl <= 780 && k < 3; k++)
      sum[k] += ip->w[3 * b + k] = illuminantAt(illuminant, wl) * tableAt(cmf + k, 3, wl) * step;
  }
  if (sum[1] <= 0) {
    destroyInterp(&ip->obj);
    return CvStubSetError(E_PARAMETER, "no wavelength of the cube lies in 380 .. 780 nm");
  }
  for (int i = 0; i < 3 * n; i++) ip->w[i] *= 100 / sum[1];
  for (int k = 0; k < 3; k++) ip->white[k] = sum[k] * 100 / sum[1];
  *out = ip;
  return 0;
}

int CVSInterpolatorGetObserver(void *interp, int *observer) {
  Interp *ip = AS_INTERP(interp);
  if (!ip) return err();
  *observer = ip->observer;
  return 0;
}

int CVSInterpolatorGetIlluminant(void *interp, int *illuminant) {
  Interp *ip = AS_INTERP(interp);
  if (!ip) return err();
  *illuminant = ip->illuminant;
  return 0;
}

/* the cube's wavelengths: *n is the capacity in, the count out */
int CVSInterpolatorGetWavelengths(void *interp, double *wl, intptr_t *n) {
  Interp *ip = AS_INTERP(interp);
  if (!ip) return err();
  for (int b = 0; wl && b < ip->n && b < *n; b++) wl[b] = ip->wl[b];
  *n = ip->n;
  return 0;
}

/* CIE Lab of XYZ against the white; lab may be xyz */
static void toLab(const double *xyz, const double *white, double *lab) {
  double f[3];
  for (int k = 0; k < 3; k++) {
    double t = xyz[k] / white[k];
    f[k] = t > 216.0 / 24389 ? cbrt(t) : t * 841 / 108 + 4.0 / 29;
  }
  lab[0] = 116 * f[1] - 16, lab[1] = 500 * (f[0] - f[1]), lab[2] = 200 * (f[1] - f[2]);
}

/* 8-bit sRGB of Lab, the Lab white taken as the D65 white; rgb may be lab */
static void toRgb8(const double *lab, double *rgb) {
  static const double d65White[3] = {0.95047, 1, 1.08883};
  static const double m[3][3] = {{3.2406, -1.5372, -0.4986}, {-0.9689, 1.8758, 0.0415}, {0.0557, -0.2040, 1.0570}};
  double fy = (lab[0] + 16) / 116, f[3] = {fy + lab[1] / 500, fy, fy - lab[2] / 200}, xyz[3];
  for (int k = 0; k < 3; k++) xyz[k] = (f[k] > 6.0 / 29 ? f[k] * f[k] * f[k] : (f[k] - 4.0 / 29) * 108 / 841) * d65White[k];
  for (int k = 0; k < 3; k++) {
    double v = m[k][0] * xyz[0] + m[k][1] * xyz[1] + m[k][2] * xyz[2];
    rgb[k] = 255 * (v <= 0.0031308 ? 12.92 * v : 1.055 * pow(v, 1 / 2.4) - 0.055);
  }
}

/* a 3-plane 32-bit float image of XYZ (or Lab) of every sample of the cube */
static int convertCube(void *cube, void *interp, int lab, void **out) {
  Cube *c = AS_CUBE(cube);
  Interp *ip = c ? AS_INTERP(interp) : NULL;
  *out = NULL;
  if (!ip) return err();
  if (ip->n != c->bands) return CvStubSetError(E_PARAMETER, "the interpolator is for %d bands, the cube has %d", ip->n, c->bands);
  if (!CreateGenericImageDT(3, c->samples, c->lines, DT_F32, out)) return err();
  for (int l = 0; l < c->lines; l++)
    for (int s = 0; s < c->samples; s++) {
      double v[3] = {0, 0, 0};
      for (int b = 0; b < c->bands; b++)
        for (int k = 0; k < 3; k++) v[k] += get(c, s, l, b) * ip->w[3 * b + k];
      if (lab) toLab(v, ip->white, v);
      for (int k = 0; k < 3; k++) CvStubWritePixel(CvStubPixelAt(*out, k, s, l, NULL), DT_F32, v[k]);
    }
  return 0;
}

/* a 3-plane image converted per pixel: XYZ to Lab (32-bit float) or Lab to 8-bit RGB */
static int convertImage(void *in, void *interp, int rgb, void **out) {
  Interp *ip = AS_INTERP(interp);
  *out = NULL;
  if (!ip) return err();
  if (!IsImage(in) || ImageDimension(in) < 3) return CvStubSetError(E_NOIMAGE, "handle %p is no image of 3 planes", in);
  int w = ImageWidth(in), h = ImageHeight(in), dt = rgb ? 8 : DT_F32;
  if (!CreateGenericImageDT(3, w, h, dt, out)) return err();
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double v[3];
      for (int k = 0; k < 3; k++) v[k] = CvStubGetPixel(in, k, x, y);
      if (rgb) toRgb8(v, v);
      else toLab(v, ip->white, v);
      for (int k = 0; k < 3; k++) CvStubWritePixel(CvStubPixelAt(*out, k, x, y, NULL), dt, v[k]);
    }
  return 0;
}

int CVSConvertCubeToXYZ(void *cube, void *interp, void **out) { return convertCube(cube, interp, 0, out); }

int CVSConvertCubeToLab(void *cube, void *interp, void **out) { return convertCube(cube, interp, 1, out); }

int CVSConvertXYZToLab(void *image, void *interp, void **out) { return convertImage(image, interp, 0, out); }

int CVSConvertLabToRGB8(void *image, void *interp, void **out) { return convertImage(image, interp, 1, out); }

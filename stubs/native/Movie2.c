/* Stand-in, not the vendor runtime: libMovie2.so stands in for the native movie recording library
 * "Movie2" behind the Movie2Lib P/Invoke class (Evtetix.Cvb.Movie2 Recorder). A plain stand-in: both engines
 * (DirectShow, raw video) write an uncompressed AVI (RIFF, one 'vids' stream of bottom-up 8-bit
 * grey DIBs with a grey palette or 24-bit BGR DIBs, an idx1 index), sized by the image the recorder
 * was created with and timed by its frame rate; the one compressor is "uncompressed". Frames are
 * added only by AddFrame, from the image last set (of the recorder's size; a grey recorder takes
 * the mean of the planes, a colour one planes 0-2 or plane 0 three times; values clamped to
 * 0-255). With meta data on, the callback's text for each frame goes into a second stream ('txts',
 * '01tx' chunks). The header's counts are written when recording stops (also on release). Not
 * done: no synchronous or asynchronous acquisition modes, no codec property page, no callbacks
 * but the meta data one. */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include "cvobject.h"
#include "cvcimg.h"

enum { ENGINE_DIRECTSHOW, ENGINE_RAWVIDEO, ACQ_ADDFRAME = 0, META_SIZE = 4096 };

typedef void (*MetaDataCallback)(void *recorder, char *buffer, int size, void *user);
typedef struct { char id[4]; uint32_t flags, offset, size; } IndexEntry; /* idx1 entry */

typedef struct {
  CvObject obj;
  int engine, width, height, planes; /* planes 0: made without an image (codec queries) */
  double fps;
  int useMeta, cookies;
  MetaDataCallback meta;
  void *metaUser, *image;
  char *path;
  FILE *f;
  long moviAt;      /* file position of the 'movi' list type */
  IndexEntry *index;
  uint32_t n, frames, notes;
} Recorder;

static void stop(Recorder *r);
static void recDestroy(CvObject *o) {
  Recorder *r = (Recorder *)o;
  if (r->f) stop(r);
  if (r->image) ReleaseObject(&r->image);
  free(r->path), free(r);
}
static Recorder *as(void *h) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == recDestroy) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no Movie2 recorder", h);
  return NULL;
}
/* *r: the recorder, if it is not recording (the file's settings are fixed while it records) */
static int idle(void *h, Recorder **r) {
  if (!(*r = as(h))) return E_WRONGOBJ;
  return (*r)->f ? CvStubSetError(E_BUSY, "the recorder is recording") : 0;
}

/* ---- creation and settings ---- */

static void *create(int engine, void *image) {
  int planes = image ? ImageDimension(image) : 0;
  if (engine != ENGINE_DIRECTSHOW && engine != ENGINE_RAWVIDEO)
    return CvStubSetError(E_PARAMETER, "unknown recording engine %d", engine), NULL;
  if (image && planes != 1 && planes != 3)
    return CvStubSetError(E_PARAMETER, "a movie is of 1 or 3 planes, not %d", planes), NULL;
  Recorder *r = cvobj_alloc(sizeof(Recorder), CVOBJ_KIND_OTHER, recDestroy);
  if (!r) return CvStubSetError(E_MEMORY, "out of memory"), NULL;
  r->engine = engine, r->planes = planes, r->fps = 25;
  if (image) r->width = ImageWidth(image), r->height = ImageHeight(image);
  return r;
}

void *CreateMovie2Recorder(int engine) { return create(engine, NULL); }
void *CreateMovie2RecorderEx(int engine, void *image) {
  return IsImage(image) ? create(engine, image) : (CvStubSetError(E_NOIMAGE, "%p is no image", image), NULL);
}

int Movie2SetTargetFileNameW(void *recorder, const uint16_t *name) {
  Recorder *r;
  int e = idle(recorder, &r);
  if (e) return e;
  if (!name) return CvStubSetError(E_PARAMETER, "no file name");
  free(r->path);
  r->path = CvStubUtf16ToUtf8(name);
  return 0;
}

int Movie2SetFrameRate(void *recorder, double fps) {
  Recorder *r;
  int e = idle(recorder, &r);
  if (e) return e;
  if (!(fps > 0 && fps <= 1e6)) return CvStubSetError(E_PARAMETER, "frame rate %g out of range", fps);
  r->fps = fps;
  return 0;
}

int Movie2SetUseMetadata(void *recorder, int use) {
  Recorder *r;
  int e = idle(recorder, &r);
  if (e) return e;
  r->useMeta = use != 0;
  return 0;
}

int Movie2RegisterMetaDataCallback(void *recorder, MetaDataCallback callback, void *user, int *cookie) {
  Recorder *r = as(recorder);
  if (!r) return E_WRONGOBJ;
  if (!callback || !cookie) return CvStubSetError(E_PARAMETER, "no callback or cookie address");
  r->meta = callback, r->metaUser = user, *cookie = ++r->cookies;
  return 0;
}

int Movie2SetSyncMode(void *recorder, int mode) {
  if (!as(recorder)) return E_WRONGOBJ;
  return mode >= 0 && mode <= 2 ? 0 : CvStubSetError(E_PARAMETER, "unknown synchronisation mode %d", mode);
}

int Movie2SetAcqMode(void *recorder, int mode) {
  if (!as(recorder)) return E_WRONGOBJ;
  return mode == ACQ_ADDFRAME ? 0 : CvStubSetError(E_NOTSUPPORTED, "the stand-in records only added frames, not mode %d", mode);
}

/* ---- compressors: the one is "uncompressed" ---- */

int Movie2GetNumCompressors(void *recorder, int *count) {
  if (!as(recorder)) return E_WRONGOBJ;
  if (!count) return CvStubSetError(E_PARAMETER, "no count address");
  *count = 1;
  return 0;
}

int Movie2GetCompressorNameW(void *recorder, int index, uint16_t *name, int size) {
  if (!as(recorder)) return E_WRONGOBJ;
  if (index != 0) return CvStubSetError(E_INDEX, "no compressor %d", index);
  intptr_t n = size;
  return CvStubPutW("uncompressed", name, &n);
}

int Movie2SetCompressorIndex(void *recorder, int index) {
  Recorder *r;
  int e = idle(recorder, &r);
  if (e) return e;
  return index == 0 ? 0 : CvStubSetError(E_INDEX, "no compressor %d", index);
}

/* ---- the AVI file ---- */

typedef struct { uint8_t b[2048]; size_t n; } Buf;
static void u32(Buf *b, uint32_t v) { for (int i = 0; i < 4; i++) b->b[b->n++] = v >> 8 * i; }
static void u16(Buf *b, uint16_t v) { b->b[b->n++] = v, b->b[b->n++] = v >> 8; }
static void cc(Buf *b, const char *id) { memcpy(b->b + b->n, id, 4), b->n += 4; }
/* a chunk or list header, its size filled in by closeAt */
static size_t begin(Buf *b, const char *id, const char *type) {
  cc(b, id);
  size_t at = b->n;
  u32(b, 0);
  if (type) cc(b, type);
  return at;
}
static void closeAt(Buf *b, size_t at) {
  uint32_t v = b->n - at - 4;
  memcpy(b->b + at, &v, 4);
}

static uint32_t stride(const Recorder *r) { return (r->width * (r->planes == 1 ? 1 : 3) + 3) & ~3u; }

static void streamHeader(Buf *b, const Recorder *r, const char *type, const char *handler, uint32_t length, uint32_t size) {
  size_t at = begin(b, "strh", NULL);
  cc(b, type), cc(b, handler);
  u32(b, 0), u16(b, 0), u16(b, 0), u32(b, 0);                             /* flags, priority, language, initial */
  u32(b, 1000), u32(b, (uint32_t)llround(r->fps * 1000)), u32(b, 0);      /* scale, rate, start */
  u32(b, length), u32(b, size), u32(b, 0xFFFFFFFFu), u32(b, 0);           /* length, buffer, quality, sample size */
  u16(b, 0), u16(b, 0), u16(b, r->width), u16(b, r->height);              /* frame rectangle */
  closeAt(b, at);
}

/* everything up to the movi list's type, with the counts and sizes known so far */
static size_t header(const Recorder *r, Buf *b, uint32_t riff, uint32_t movi) {
  uint32_t frame = stride(r) * r->height, bits = r->planes == 1 ? 8 : 24;
  b->n = 0;
  cc(b, "RIFF"), u32(b, riff), cc(b, "AVI ");
  size_t hdrl = begin(b, "LIST", "hdrl"), at = begin(b, "avih", NULL);
  u32(b, (uint32_t)llround(1e6 / r->fps)), u32(b, (uint32_t)llround(frame * r->fps)), u32(b, 0);
  u32(b, 0x10), u32(b, r->frames), u32(b, 0), u32(b, 1 + r->useMeta), u32(b, frame); /* HASINDEX */
  u32(b, r->width), u32(b, r->height);
  for (int i = 0; i < 4; i++) u32(b, 0);
  closeAt(b, at);
  size_t strl = begin(b, "LIST", "strl");
  streamHeader(b, r, "vids", "DIB ", r->frames, frame);
  at = begin(b, "strf", NULL);
  u32(b, 40), u32(b, r->width), u32(b, r->height), u16(b, 1), u16(b, bits); /* BITMAPINFOHEADER, bottom-up */
  u32(b, 0), u32(b, frame), u32(b, 0), u32(b, 0), u32(b, bits == 8 ? 256 : 0), u32(b, 0);
  for (int i = 0; bits == 8 && i < 256; i++) u32(b, i * 0x010101u);
  closeAt(b, at), closeAt(b, strl);
  if (r->useMeta) {
    strl = begin(b, "LIST", "strl");
    streamHeader(b, r, "txts", "\0\0\0\0", r->notes, META_SIZE);
    closeAt(b, strl);
  }
  closeAt(b, hdrl);
  cc(b, "LIST"), u32(b, movi), cc(b, "movi");
  return b->n;
}

/* one chunk into the movi list and the index */
static int chunk(Recorder *r, const char *id, const void *data, uint32_t size) {
  IndexEntry *ix = realloc(r->index, (r->n + 1) * sizeof *ix);
  if (!ix) return CvStubSetError(E_MEMORY, "out of memory");
  r->index = ix;
  long at = ftell(r->f);
  ix[r->n++] = (IndexEntry){{id[0], id[1], id[2], id[3]}, 0x10, (uint32_t)(at - r->moviAt), size}; /* KEYFRAME */
  uint8_t hdr[8], pad = 0;
  memcpy(hdr, id, 4), memcpy(hdr + 4, &size, 4);
  if (fwrite(hdr, 8, 1, r->f) != 1 || fwrite(data, 1, size, r->f) != size || (size & 1 && fwrite(&pad, 1, 1, r->f) != 1))
    return CvStubSetError(E_FILEIO, "cannot write %s", r->path);
  return 0;
}

/* the image as one DIB: bottom-up lines of grey or BGR bytes */
static int frame(Recorder *r, uint8_t *dib) {
  void *img = r->image;
  int np = ImageDimension(img), dt[3];
  uint8_t *base[3];
  CvVpaEntry *vpat[3];
  if (ImageWidth(img) != r->width || ImageHeight(img) != r->height)
    return CvStubSetError(E_PARAMETER, "the image is %dx%d, the movie %dx%d", ImageWidth(img), ImageHeight(img), r->width, r->height);
  for (int p = 0; p < 3; p++) {
    int q = p < np ? p : 0;
    GetImageVPA(img, q, (void **)&base[p], (void **)&vpat[p]), dt[p] = ImageDatatype(img, q);
  }
  for (int y = 0; y < r->height; y++) {
    uint8_t *line = dib + (size_t)(r->height - 1 - y) * stride(r);
    for (int x = 0; x < r->width; x++) {
      double v[3];
      for (int p = 0; p < 3; p++) v[p] = fmin(255, fmax(0, CvStubReadPixel(base[p] + vpat[p][x].x + vpat[p][y].y, dt[p])));
      if (r->planes == 1) line[x] = lround(np >= 3 ? (v[0] + v[1] + v[2]) / 3 : v[0]);
      else for (int c = 0; c < 3; c++) line[3 * x + c] = lround(v[2 - c]);
    }
  }
  return 0;
}

static void stop(Recorder *r) {
  Buf b;
  long idx = ftell(r->f);
  uint8_t hdr[8] = "idx1";
  uint32_t size = r->n * sizeof(IndexEntry);
  memcpy(hdr + 4, &size, 4);
  fwrite(hdr, 8, 1, r->f), fwrite(r->index, sizeof(IndexEntry), r->n, r->f);
  long end = ftell(r->f);
  header(r, &b, end - 8, idx - r->moviAt);
  fseek(r->f, 0, SEEK_SET), fwrite(b.b, b.n, 1, r->f);
  fclose(r->f);
  r->f = NULL, free(r->index), r->index = NULL;
}

/* ---- recording ---- */

int Movie2StartRecording(void *recorder) {
  Recorder *r;
  int e = idle(recorder, &r);
  if (e) return e;
  if (!r->planes) return CvStubSetError(E_NOIMAGE, "the recorder was made without an image format");
  if (!r->path) return CvStubSetError(E_PARAMETER, "no target file name set");
  if (!(r->f = fopen(r->path, "wb"))) return CvStubSetError(E_FILEIO, "cannot create %s", r->path);
  Buf b;
  r->n = r->frames = r->notes = 0;
  r->moviAt = header(r, &b, 0, 4) - 4;
  if (fwrite(b.b, b.n, 1, r->f) == 1) return 0;
  fclose(r->f), r->f = NULL;
  return CvStubSetError(E_FILEIO, "cannot write %s", r->path);
}

int Movie2StopRecording(void *recorder) {
  Recorder *r = as(recorder);
  if (!r) return E_WRONGOBJ;
  if (!r->f) return CvStubSetError(E_ERROR, "the recorder is not recording");
  stop(r);
  return 0;
}

int Movie2SetImage(void *recorder, void *image) {
  Recorder *r = as(recorder);
  if (!r) return E_WRONGOBJ;
  if (!IsImage(image)) return CvStubSetError(E_NOIMAGE, "%p is no image", image);
  ShareObject(image);
  if (r->image) ReleaseObject(&r->image);
  r->image = image;
  return 0;
}

int Movie2AddFrame(void *recorder) {
  Recorder *r = as(recorder);
  if (!r) return E_WRONGOBJ;
  if (!r->f) return CvStubSetError(E_ERROR, "the recorder is not recording");
  if (!r->image) return CvStubSetError(E_NOIMAGE, "no image set");
  uint32_t size = stride(r) * r->height;
  uint8_t *dib = calloc(1, size);
  if (!dib) return CvStubSetError(E_MEMORY, "out of memory");
  int e = frame(r, dib);
  if (!e) e = chunk(r, "00db", dib, size);
  free(dib);
  if (e) return e;
  r->frames++;
  if (r->useMeta && r->meta) {
    char note[META_SIZE + 1] = {0};
    r->meta(r, note, META_SIZE, r->metaUser);
    if ((e = chunk(r, "01tx", note, strlen(note)))) return e;
    r->notes++;
  }
  return 0;
}

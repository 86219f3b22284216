/* Stand-in, not the vendor runtime: libCVCDriver.so stands in for the native driver library
 * "CVCDriver" behind the DriverLib P/Invoke classes (Evtetix.Cvb and the classic Cvb.Driver). There is
 * no hardware: it serves one simulated camera per driver file (*.vin, an ini file such as
 * SimCam.vin) found beside the out/ folder of this library. The camera's node map is its GenICam
 * XML loaded through libCVGenApi (CreateNodeMap, NMLoadXMLFile); each frame is computed: a
 * diagonal gradient that moves with the frame number, in the Width, Height, PixelFormat (Mono...,
 * RGB..., BGR...) and ReverseX the node map says; frames come every ExposureTime microseconds, or
 * one per software trigger in trigger mode.
 *
 * Device handles are images of libCVCImg (CreateGenericImageDT; cvcimg.h) that this library
 * tracks: their CvObject destroy is chained (cvobject.h) so the device state goes with the last
 * reference. Grab2/Snap/ping-pong render into the device image itself, Grab2 also into a ring
 * buffer (NumBuffers of the driver file; lock modes as RingBufferLockMode), line scan block by
 * block on a thread; the image's size is fixed, so a new Width/Height/PixelFormat reaches the Vin
 * model through a new device image (IRImageSize Reset or Set, CS2SetCamPort, BS2SetBoard,
 * RBNumBuffer), which property change callbacks see and a notify event tells if the geometry
 * changed; the stream model (CVDStream*) makes a new image per frame in the format read when the
 * stream starts. One board, one camera port; DigitalIO (driver file) outputs are looped back to
 * the inputs; the register port is the memory of the node map's port Device; device control keeps
 * what is set; there is no dialog and no driver module.
 * libCVCImg's LoadImageFile(W) hands *.vin files over to LoadDeviceObject of this library. */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <libgen.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include "cvobject.h"
#include "cvcimg.h"

enum { WAIT_OK, WAIT_TIMEOUT, WAIT_ABORT }; /* Driver.WaitStatus */

/* libCVGenApi */
int CreateNodeMap(void **nodeMap);
int NMLoadXMLFile(void *nodeMap, const char *fileName);
int NMGetNode(void *nodeMap, const char *name, void **node);
int NGetAsInteger(void *node, int64_t *value);
int NGetAsFloat(void *node, double *value);
int NGetAsBoolean(void *node, int *value);
int NGetAsString(void *node, char *value, intptr_t *size);
int NSetAsInteger(void *node, int64_t value);
int NSetAsFloat(void *node, double value);
int NSetAsString(void *node, const char *value);
int NInfoAsInteger(void *node, int cmd, int64_t *info);
int NInfoAsFloat(void *node, int cmd, double *info);
int NInfoAsString(void *node, int cmd, char *info, intptr_t *size);
int NType(void *node, int *type);
int NGetAsMemory(void *node, int64_t address, void *buffer, intptr_t size);
int NSetAsMemory(void *node, int64_t address, const void *buffer, intptr_t size);

/* ---- devices ---- */

typedef struct { int width, height, planes, bits, reverse; int64_t period; } Format;

typedef struct { void *img; int locked; int64_t frame; double stamp; } Slot; /* a ring buffer */
typedef struct Cb { struct Cb *next; int kind, id; void *fn, *priv; } Cb;  /* a registered callback */
typedef struct DcItem { struct DcItem *next; int param; size_t n; char data[]; } DcItem;
typedef int (*LsBlock)(int pending, int startLine, int lines, int last, void *priv);
typedef int (*LsImage)(int pending, int lines, void *priv);
typedef int (*LsError)(int code, int data, void *priv);
enum { LS_RATE, LS_EXSYNC, LS_PRIN, LS_BLOCKS, LS_TRIG, LS_N }; /* kept line scan settings */

typedef struct Dev {
  struct Dev *link;          /* open devices, one per driver file */
  int refs;                  /* device images and stream (under `reg`) */
  char vin[PATH_MAX];
  void *nodemap;
  void *stream;              /* the stream object, not owned */
  pthread_mutex_t mu;
  pthread_cond_t cv;
  unsigned timeout;          /* ms of G2Wait and Snap, ~0u: infinite */
  int running, engine;       /* camera sends frames / stream engine takes them */
  int64_t t0, next, left;    /* start (us), next frame since t0, frames to go (-1) */
  int64_t frame;             /* number of the next frame sent, counted over all starts */
  int64_t delivered, lost, flowsets, taken; /* taken: frames the stream engine may still take (-1) */
  double stamp;              /* time of the last frame delivered, us */
  Format f;                  /* format and frame time, read at start */
  Format shown;              /* format of the newest device image */
  int trigger;               /* trigger mode: frames come on software triggers */
  int64_t triggers, triggers_lost; /* triggers not yet taken, triggers that came outside it */
  int64_t pp_ready;          /* ping-pong: the frame waited for, not yet shown (-1) */
  Slot *ring;                /* ring buffers in the format of `shown` */
  int nbuf, newest, lockmode; /* newest: buffer of the newest frame (-1) */
  int64_t lost_locked;       /* frames lost because every buffer was locked */
  int nio;                   /* digital outputs, looped back to as many inputs */
  uint32_t dout[8];
  DcItem *dc;                /* values set through device control */
  Cb *cbs;                   /* property change and notify callbacks */
  int64_t fired;             /* notify events fired */
  struct {                   /* line scan */
    int set[LS_N], run, active;
    int64_t frames;
    LsBlock block; LsImage image; LsError error; void *priv, *img;
    pthread_t th;
  } ls;
} Dev;

typedef struct DevImg {      /* a device handle: an image of libCVCImg */
  struct DevImg *next;
  CvObject *img;
  Dev *dev;
  void (*destroy)(CvObject *);
} DevImg;

typedef struct { CvObject obj; Dev *dev; } Stream;

static pthread_mutex_t reg = PTHREAD_MUTEX_INITIALIZER;
static Dev *devs;
static DevImg *imgs;

static Dev *dev_of(void *img) {
  Dev *d = NULL;
  pthread_mutex_lock(&reg);
  for (DevImg *r = imgs; r && !d; r = r->next)
    if (r->img == img) d = r->dev;
  pthread_mutex_unlock(&reg);
  return d;
}

static Dev *stream_dev(void *s) { return cvobj_is(s, CVOBJ_KIND_STREAM) ? ((Stream *)s)->dev : NULL; }

static void dev_release(Dev *d) {
  pthread_mutex_lock(&reg);
  int left = --d->refs;
  for (Dev **p = &devs; left == 0 && *p; p = &(*p)->link)
    if (*p == d) { *p = d->link; break; }
  pthread_mutex_unlock(&reg);
  if (left) return;
  for (int i = 0; i < d->nbuf; i++) cvobj_release(d->ring[i].img);
  for (DcItem *x = d->dc, *nx; x; x = nx) nx = x->next, free(x);
  for (Cb *c = d->cbs, *nx; c; c = nx) nx = c->next, free(c);
  free(d->ring);
  cvobj_release(d->nodemap);
  pthread_mutex_destroy(&d->mu);
  pthread_cond_destroy(&d->cv);
  free(d);
}

static void devimg_destroy(CvObject *o) {
  DevImg *r = NULL;
  pthread_mutex_lock(&reg);
  for (DevImg **p = &imgs; *p; p = &(*p)->next)
    if ((*p)->img == o) { r = *p; *p = r->next; break; }
  pthread_mutex_unlock(&reg);
  if (r && r->destroy) r->destroy(o); else free(o);
  if (r) dev_release(r->dev), free(r);
}

static void stream_destroy(CvObject *o) {
  Stream *s = (Stream *)o;
  pthread_mutex_lock(&s->dev->mu);
  if (s->dev->stream == s) s->dev->stream = NULL;
  pthread_mutex_unlock(&s->dev->mu);
  dev_release(s->dev);
  free(s);
}

static int64_t now_us(void) {
  struct timespec t;
  clock_gettime(CLOCK_MONOTONIC, &t);
  return (int64_t)t.tv_sec * 1000000 + t.tv_nsec / 1000;
}

/* ---- driver files and node map ---- */

/* value of `key` in an ini file of key=value lines ([sections] and ;comments are skipped) */
static int ini_get(const char *file, const char *key, char *out, size_t n) {
  FILE *f = fopen(file, "r");
  char line[1024];
  int found = 0;
  size_t k = strlen(key);
  while (f && !found && fgets(line, sizeof line, f)) {
    char *p = line + strspn(line, " \t");
    if (strncmp(p, key, k) || p[k + strspn(p + k, " \t")] != '=') continue;
    p = strchr(p, '=') + 1;
    p += strspn(p, " \t");
    p[strcspn(p, "\r\n")] = 0;
    for (char *e = p + strlen(p); e > p && (e[-1] == ' ' || e[-1] == '\t'); ) *--e = 0;
    snprintf(out, n, "%s", p);
    found = 1;
  }
  if (f) fclose(f);
  return found;
}

/* the camera's node map, loaded from the XML that the driver file names (NodeMap=, relative to it) */
static void *load_nodemap(const char *vin) {
  char rel[PATH_MAX], dir[PATH_MAX], xml[2 * PATH_MAX + 1];
  void *nm = NULL;
  if (!ini_get(vin, "NodeMap", rel, sizeof rel)) return NULL;
  snprintf(dir, sizeof dir, "%s", vin);
  if (rel[0] == '/') snprintf(xml, sizeof xml, "%s", rel);
  else snprintf(xml, sizeof xml, "%s/%s", dirname(dir), rel);
  if (CreateNodeMap(&nm) < 0 || NMLoadXMLFile(nm, xml) < 0) {
    cvobj_release(nm);
    return NULL;
  }
  return nm;
}

static void *node(void *nm, const char *name) {
  void *n = NULL;
  return NMGetNode(nm, name, &n) < 0 ? NULL : n;
}

static int nm_int(void *nm, const char *name, int64_t *v) {
  void *n = node(nm, name);
  int ok = n && NGetAsInteger(n, v) >= 0;
  cvobj_release(n);
  return ok;
}

static int nm_str(void *nm, const char *name, char *buf, intptr_t size) {
  void *n = node(nm, name);
  int ok = n && NGetAsString(n, buf, &size) >= 0;
  cvobj_release(n);
  return ok;
}

static int has(void *nm, const char *name) {
  void *n = node(nm, name);
  return cvobj_release(n) >= 0;
}

static int set_int(void *nm, const char *name, int64_t v) {
  void *n = node(nm, name);
  int r = n ? NSetAsInteger(n, v) : E_NOTSUPPORTED;
  cvobj_release(n);
  return r;
}

/* Width, Height, PixelFormat (planes and bits), ReverseX and the frame time from ExposureTime */
static void read_format(Dev *d, Format *f) {
  int64_t w = 640, h = 480;
  double exposure = 40000;
  char pf[64] = "Mono8";
  void *n;
  nm_int(d->nodemap, "Width", &w);
  nm_int(d->nodemap, "Height", &h);
  nm_str(d->nodemap, "PixelFormat", pf, sizeof pf);
  f->reverse = 0;
  if ((n = node(d->nodemap, "ReverseX"))) NGetAsBoolean(n, &f->reverse), cvobj_release(n);
  if ((n = node(d->nodemap, "ExposureTime"))) NGetAsFloat(n, &exposure), cvobj_release(n);
  f->width = (int)w, f->height = (int)h;
  f->planes = strncasecmp(pf, "RGB", 3) && strncasecmp(pf, "BGR", 3) ? 1 : 3;
  f->bits = (int)strtol(pf + strcspn(pf, "0123456789"), NULL, 10);
  if (f->bits < 8 || f->bits > 16) f->bits = 8;
  f->period = exposure < 1000 ? 1000 : (int64_t)exposure;
}

/* lines y0..y1 of the frame `frame`: v = x + y + 4 * frame (+ 85 per plane), as many bits as the
 * plane has */
static void render_lines(void *img, int64_t frame, int reverse, int y0, int y1) {
  int w = ImageWidth(img), h = ImageHeight(img) < y1 ? ImageHeight(img) : y1;
  for (int p = 0; p < ImageDimension(img); p++) {
    int bits = ImageDatatype(img, p) & CVDT_BITS;
    uint8_t *base;
    CvVpaEntry *vpat;
    if (!GetImageVPA(img, p, (void **)&base, (void **)&vpat)) continue;
    for (int y = y0; y < h; y++)
      for (int x = 0; x < w; x++) {
        uint8_t v = (uint8_t)((reverse ? w - 1 - x : x) + y + 4 * frame + 85 * p);
        uint8_t *px = base + vpat[x].x + vpat[y].y;
        if (bits <= 8) *px = v; else *(uint16_t *)px = (uint16_t)(v << (bits - 8));
      }
  }
}

static void render(void *img, int64_t frame, int reverse) { render_lines(img, frame, reverse, 0, INT_MAX); }

enum { LOCK_NORMAL, LOCK_OFF, LOCK_ON }; /* RingBufferLockMode */
#define MAXBUF 256

/* (d->mu held) n ring buffers in the format of the newest device image; the old ones stay with
 * whoever still holds them */
static void ring_alloc(Dev *d, int n) {
  Slot *r = calloc(n, sizeof *r);
  int k = 0;
  while (r && k < n && CreateGenericImageDT(d->shown.planes, d->shown.width, d->shown.height, d->shown.bits, &r[k].img))
    r[k++].frame = -1;
  for (int i = 0; i < d->nbuf; i++) cvobj_release(d->ring[i].img);
  free(d->ring);
  d->ring = r, d->nbuf = k, d->newest = -1;
}

/* (d->mu held) the frame goes into the next ring buffer that is not locked, -1 if all are: in
 * lock mode Normal the buffer of the frame before is released now, in On every buffer stays
 * locked until RBUnlock */
static int ring_put(Dev *d, int64_t frame) {
  for (int i = 0; d->lockmode == LOCK_NORMAL && i < d->nbuf; i++) d->ring[i].locked = 0;
  for (int k = 1; k <= d->nbuf; k++) {
    Slot *s = &d->ring[(d->newest + k) % d->nbuf];
    if (s->locked) continue;
    render(s->img, frame, d->f.reverse);
    s->frame = frame, s->stamp = d->stamp, s->locked = d->lockmode != LOCK_OFF;
    return d->newest = (int)(s - d->ring);
  }
  d->lost_locked++;
  return -1;
}

/* a new device handle of `d` in the format its node map says now; nbuf > 0: with new ring buffers */
static void *dev_image(Dev *d, int nbuf) {
  void *img = NULL;
  DevImg *r = malloc(sizeof *r);
  Format f;
  pthread_mutex_lock(&d->mu);
  read_format(d, &f);
  if (r && CreateGenericImageDT(f.planes, f.width, f.height, f.bits, &img)) {
    render(img, d->frame, f.reverse);
    d->shown = f;
    if (nbuf > 0) ring_alloc(d, nbuf);
    r->img = img, r->dev = d, r->destroy = r->img->destroy;
    r->img->destroy = devimg_destroy;
    pthread_mutex_lock(&reg);
    d->refs++;
    r->next = imgs, imgs = r;
    pthread_mutex_unlock(&reg);
  } else {
    free(r);
  }
  pthread_mutex_unlock(&d->mu);
  return img;
}

/* the string value of the first `field` after `p` in JSON, unescaped; the position after it */
static const char *json_field(const char *p, const char *field, char *out, size_t n) {
  size_t k = 0;
  if (!p || !(p = strstr(p, field)) || !(p = strchr(p + strlen(field), '"'))) return NULL;
  for (p++; *p && *p != '"'; p++)
    if (k + 1 < n) out[k++] = *p == '\\' && p[1] ? *++p : *p;
    else if (*p == '\\' && p[1]) p++;
  out[k] = 0;
  return p;
}

/* sets the GenApi features of an access token that are meant for the "Device" node map */
static void set_features(Dev *d, const char *token) {
  char map[256], name[256], value[1024];
  for (const char *p = token ? strstr(token, "\"features\"") : NULL; p && (p = json_field(p, "\"nodemap\"", map, sizeof map)); ) {
    if (!(p = json_field(p, "\"name\"", name, sizeof name)) || !(p = json_field(p, "\"value\"", value, sizeof value))) break;
    void *n = strcmp(map, "Device") ? NULL : node(d->nodemap, name);
    if (n) NSetAsString(n, value), cvobj_release(n);
  }
}

/* line scan: lines at the rate that makes a frame take one frame time, one block per frame */
static void ls_defaults(Dev *d) {
  Format f;
  read_format(d, &f);
  int64_t rate = (int64_t)f.height * 1000000 / f.period;
  d->ls.set[LS_RATE] = rate < 1 ? 1 : rate > INT32_MAX ? INT32_MAX : (int)rate;
  d->ls.set[LS_BLOCKS] = 1;
}

/* opens the camera of a driver file (one device per file: an open one is shared); its device id
 * must be `devid` if that is given; `token` may carry features to set first */
static int open_device(const char *file, const char *devid, const char *token, void **image) {
  char vin[PATH_MAX], id[256];
  int nbuf = 0;
  Dev *d;
  if (!image) return E_PARAMETER;
  *image = NULL;
  if (!file || !realpath(file, vin)) return CvStubSetError(E_FILEIO, "cannot find driver '%s'", file ? file : "");
  if (devid && (!ini_get(vin, "DeviceTransportLayerID", id, sizeof id) || strcmp(id, devid)))
    return CvStubSetError(E_NOTPRESENT, "no device '%s' in %s", devid, vin);
  pthread_mutex_lock(&reg);
  for (d = devs; d && strcmp(d->vin, vin); d = d->link) {}
  if (d) d->refs++;
  pthread_mutex_unlock(&reg);
  if (!d) {
    void *nm = load_nodemap(vin);
    if (!nm || !(d = calloc(1, sizeof *d))) {
      cvobj_release(nm);
      return CvStubSetError(E_FILEIO, "%s is no simulated camera driver", vin);
    }
    pthread_condattr_t ca;
    pthread_condattr_init(&ca);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(&d->cv, &ca);
    pthread_mutex_init(&d->mu, NULL);
    snprintf(d->vin, sizeof d->vin, "%s", vin);
    d->nodemap = nm, d->timeout = 10000, d->refs = 1, d->left = -1, d->pp_ready = -1;
    nbuf = ini_get(vin, "NumBuffers", id, sizeof id) ? atoi(id) : 1;
    nbuf = nbuf < 1 ? 1 : nbuf > MAXBUF ? MAXBUF : nbuf;
    d->nio = ini_get(vin, "DigitalIO", id, sizeof id) ? atoi(id) : 0;
    d->nio = d->nio < 0 ? 0 : d->nio > 32 * 8 ? 32 * 8 : d->nio;
    ls_defaults(d);
    pthread_mutex_lock(&reg);
    d->link = devs, devs = d;
    pthread_mutex_unlock(&reg);
  }
  set_features(d, token);
  *image = dev_image(d, nbuf);
  dev_release(d);
  return *image ? 0 : E_MEMORY;
}

/* ---- access tokens ---- */

/* the "id" of the first node after `key` in an access token */
static int json_id(const char *json, const char *key, char *out, size_t n) {
  return json_field(strstr(json, key), "\"id\"", out, n) != NULL;
}

/* access token (JSON) or driver file name */
int LoadDeviceObject(const char *token, void **device) {
  char file[PATH_MAX], id[256];
  if (!token || token[strspn(token, " \t\r\n")] != '{') return open_device(token, NULL, NULL, device);
  if (json_id(token, "\"tls\"", file, sizeof file))
    return open_device(file, json_id(token, "\"devices\"", id, sizeof id) ? id : NULL, token, device);
  if (json_id(token, "\"vins\"", file, sizeof file)) return open_device(file, NULL, token, device);
  if (device) *device = NULL;
  return CvStubSetError(E_PARAMETER, "access token names no device");
}

int LoadDeviceObjectW(const uint16_t *token, void **device) {
  return CVSTUB_UTF8(s, token, LoadDeviceObject(s, device));
}

int CVDCreateOrGetDeviceObject(const char *token, void **device) { return LoadDeviceObject(token, device); }

int CVDCreateOrGetDeviceObjectW(const uint16_t *token, void **device) { return LoadDeviceObjectW(token, device); }

/* ---- discovery ---- */

/* the properties of an entry: DiscoveryProperties id and where the value comes from: a key of the
 * driver file, "#node" of the node map, or computed ("@..."); ids 3000..3999 are device-only */
static const struct { int id; const char *src; } props[] = {
  {1000, "@token"}, {1001, "@level"},
  {2000, "InterfaceSubNetList"}, {2001, "InterfaceMac"}, {2002, "InterfaceTLType"},
  {2003, "InterfaceDisplayName"}, {2004, "InterfaceDriverType"}, {2005, "InterfaceID"},
  {3000, "DeviceTransportLayerType"}, {3001, "#DeviceUserID"}, {3002, "#DeviceSerialNumber"},
  {3003, "DeviceMac"}, {3004, "DeviceIP"}, {3005, "DeviceSubnetMask"}, {3006, "DeviceUsbVendorID"},
  {3007, "DeviceUsbProductID"}, {3008, "#DeviceVendorName"}, {3009, "#DeviceModelName"},
  {3010, "DeviceTransportLayerID"}, {3011, "DeviceAccessStatus"},
  {4000, "TransportLayerID"}, {4001, "@path"}, {4002, "TransportLayerVendor"},
};
#define NPROPS (int)(sizeof props / sizeof props[0])

/* an interface (level 4) or device (level 5) entry; params and features set on it go into its
 * access token */
typedef struct { char *val[NPROPS], *vin, *params, *features; int level; } Entry;
typedef struct { CvObject obj; int n; Entry *e; } List;

static void list_destroy(CvObject *o) {
  List *l = (List *)o;
  for (int i = 0; i < l->n; i++) {
    for (int k = 0; k < NPROPS; k++) free(l->e[i].val[k]);
    free(l->e[i].vin), free(l->e[i].params), free(l->e[i].features);
  }
  free(l->e);
  free(l);
}

/* JSON string with \ and " escaped */
static void json_str(char *out, size_t n, const char *s) {
  size_t k = 0;
  for (; s && *s && k + 2 < n; s++) {
    if (*s == '\\' || *s == '"') out[k++] = '\\';
    out[k++] = *s;
  }
  out[k] = 0;
}

static void make_token(Entry *e) {
  char path[2 * PATH_MAX], iface[512], dev[512], v[256];
  size_t n = 4 * PATH_MAX + (e->params ? strlen(e->params) : 0) + (e->features ? strlen(e->features) : 0);
  char *t = malloc(n), *extra = malloc(n);
  if (!t || !extra) { free(t), free(extra); return; }
  json_str(path, sizeof path, e->vin);
  ini_get(e->vin, "InterfaceID", v, sizeof v), json_str(iface, sizeof iface, v);
  ini_get(e->vin, "DeviceTransportLayerID", v, sizeof v), json_str(dev, sizeof dev, v);
  snprintf(extra, n, "%s%s%s%s%s%s", e->params ? ",\"params\":[" : "", e->params ? e->params : "", e->params ? "]" : "",
           e->features ? ",\"features\":[" : "", e->features ? e->features : "", e->features ? "]" : "");
  if (e->level == 4)
    snprintf(t, n, "{\"tls\":[{\"lvl\":3,\"id\":\"%s\",\"ifaces\":[{\"lvl\":4,\"id\":\"%s\"%s}]}]}", path, iface, extra);
  else
    snprintf(t, n, "{\"tls\":[{\"lvl\":3,\"id\":\"%s\",\"ifaces\":[{\"lvl\":4,\"id\":\"%s\",\"devices\":"
             "[{\"lvl\":5,\"id\":\"%s\"%s}]}]}]}", path, iface, dev, extra);
  free(e->val[0]), free(extra);
  e->val[0] = t;
}

static void add_entry(List *l, const char *vin, int level) {
  char v[2 * PATH_MAX];
  void *nm = load_nodemap(vin);
  Entry *grown = nm ? realloc(l->e, (l->n + 1) * sizeof *l->e) : NULL;
  if (!grown) { cvobj_release(nm); return; }
  Entry *e = &(l->e = grown)[l->n++];
  memset(e, 0, sizeof *e);
  e->vin = strdup(vin), e->level = level;
  for (int k = 1; k < NPROPS; k++) {
    const char *src = props[k].src;
    int ok = level == 5 || props[k].id < 3000 || props[k].id >= 4000;
    if (!strcmp(src, "@level")) snprintf(v, sizeof v, "%d", level);
    else if (!strcmp(src, "@path")) snprintf(v, sizeof v, "%s", vin);
    else if (*src == '#') ok = ok && nm_str(nm, src + 1, v, sizeof v);
    else ok = ok && ini_get(vin, src, v, sizeof v);
    e->val[k] = ok ? strdup(v) : NULL;
  }
  make_token(e);
  cvobj_release(nm);
}

/* One entry per simulated camera (a driver file with a node map), or per its interface when the
 * scan stops there (UpToLevelInterface); a seed (an entry's access token) keeps its driver file
 * only. Driver files are looked for in the folder above this library's own (stubs/native for out/). */
static int discover(const char *seed, int64_t flags, void **list) {
  char dir[PATH_MAX], vin[2 * PATH_MAX], only[PATH_MAX] = "";
  Dl_info info;
  List *l;
  if (!list) return E_PARAMETER;
  *list = l = cvobj_alloc(sizeof(List), CVOBJ_KIND_OTHER, list_destroy);
  if (!l) return E_MEMORY;
  int level = (int)(flags & 0xF);
  level = level == 8 ? 4 : level == 0 || level >= 10 ? 5 : 0;
  if (flags & 0x200) level = 0; /* IgnoreTLs: the cameras sit below a transport layer */
  if (seed && *seed == '{') json_id(seed, "\"tls\"", only, sizeof only);
  if (!level || !dladdr((void *)discover, &info) || !realpath(info.dli_fname, dir)) return 0;
  for (int up = 0; up < 2; up++) *(strrchr(dir, '/') ? strrchr(dir, '/') : dir) = 0;
  DIR *dp = opendir(dir);
  struct dirent *de;
  while (dp && (de = readdir(dp))) {
    size_t k = strlen(de->d_name);
    if (k < 5 || strcasecmp(de->d_name + k - 4, ".vin")) continue;
    snprintf(vin, sizeof vin, "%s/%s", dir, de->d_name);
    if (!*only || !strcmp(only, vin)) add_entry(l, vin, level);
  }
  if (dp) closedir(dp);
  return 0;
}

int DODiscover(const char *seed, int64_t flags, int64_t reserved, void **list, intptr_t timeout) {
  return discover(seed, flags, list);
}

int DODiscoverW(const uint16_t *seed, int64_t flags, int64_t reserved, void **list, intptr_t timeout) {
  return CVSTUB_UTF8(s, seed, discover(s, flags, list));
}

int DOGetNumEntries(void *list, intptr_t *n) {
  if (!cvobj_is(list, CVOBJ_KIND_OTHER) || !n) return E_PARAMETER;
  *n = ((List *)list)->n;
  return 0;
}

static Entry *entry(void *list, intptr_t index) {
  List *l = list;
  return cvobj_is(l, CVOBJ_KIND_OTHER) && index >= 0 && index < l->n ? &l->e[index] : NULL;
}

static const char *entry_info(void *list, intptr_t index, int cmd, int *r) {
  Entry *e = entry(list, index);
  *r = e ? E_NOTSUPPORTED : E_PARAMETER;
  for (int k = 0; e && k < NPROPS; k++)
    if (props[k].id == cmd && e->val[k]) return *r = 0, e->val[k];
  return NULL;
}

int DOEntryGetInfo(void *list, intptr_t index, int cmd, char *buf, intptr_t *size) {
  int r;
  const char *s = entry_info(list, index, cmd, &r);
  return s ? CvStubPutA(s, buf, size) : r;
}

int DOEntryGetInfoW(void *list, intptr_t index, int cmd, uint16_t *buf, intptr_t *size) {
  int r;
  const char *s = entry_info(list, index, cmd, &r);
  return s ? CvStubPutW(s, buf, size) : r;
}

/* appends {"nodemap":..,"name":..,"value":..} (no node map: a parameter) to the entry's token */
static int entry_add(void *list, intptr_t index, const char *nodemap, const char *name, const char *value) {
  Entry *e = entry(list, index);
  char a[512], b[512], c[1024], item[2200];
  if (!e || !name || !value) return E_PARAMETER;
  char **to = nodemap ? &e->features : &e->params, *old = *to;
  json_str(a, sizeof a, nodemap), json_str(b, sizeof b, name), json_str(c, sizeof c, value);
  if (nodemap) snprintf(item, sizeof item, "{\"nodemap\":\"%s\",\"name\":\"%s\",\"value\":\"%s\"}", a, b, c);
  else snprintf(item, sizeof item, "{\"name\":\"%s\",\"value\":\"%s\"}", b, c);
  if (!(*to = malloc((old ? strlen(old) + 1 : 0) + strlen(item) + 1))) return *to = old, E_MEMORY;
  sprintf(*to, "%s%s%s", old ? old : "", old ? "," : "", item);
  free(old);
  make_token(e);
  return 0;
}

int DOSetParameter(void *list, intptr_t index, const char *name, const char *value) {
  return entry_add(list, index, NULL, name, value);
}

int DOSetFeature(void *list, intptr_t index, const char *nodeMapID, const char *name, const char *value) {
  return nodeMapID ? entry_add(list, index, nodeMapID, name, value) : E_PARAMETER;
}

int DOSetParameterW(void *list, intptr_t index, const uint16_t *name, const uint16_t *value) {
  return CVSTUB_UTF8(n, name, CVSTUB_UTF8(v, value, DOSetParameter(list, index, n, v)));
}

int DOSetFeatureW(void *list, intptr_t index, const uint16_t *nodeMapID, const uint16_t *name, const uint16_t *value) {
  return CVSTUB_UTF8(m, nodeMapID, CVSTUB_UTF8(n, name, CVSTUB_UTF8(v, value, DOSetFeature(list, index, m, n, v))));
}

/* ---- callbacks: property change (PC...) and notify (NO...) ---- */

enum { CB_PC, CB_NO };
enum { PC_BEFORE, PC_AFTER, PC_NEWSIZE, PC_TIMEOUT };    /* TImagePropChangeReason */
enum { EV_GEOMETRY = 4 };                                /* the one notify event: CVNotifyEventID */
typedef int (*PcFn)(int reason, int *answer, void *priv, int reserved1, int reserved2);
typedef void (*NoFn)(int event, void *buffer, intptr_t size, int type, void *priv);

/* calls the callbacks of an event outside the device lock; 1 if one answered cancel */
static int fire(Dev *d, int kind, int what) {
  Cb *copy = NULL;
  int n = 0, cancel = 0;
  pthread_mutex_lock(&d->mu);
  for (Cb *c = d->cbs; c; c = c->next) n += c->kind == kind && (kind == CB_PC || c->id == what);
  if (n && (copy = malloc(n * sizeof *copy))) {
    n = 0;
    for (Cb *c = d->cbs; c; c = c->next)
      if (c->kind == kind && (kind == CB_PC || c->id == what)) copy[n++] = *c;
  } else n = 0;
  if (kind == CB_NO) d->fired++;
  pthread_mutex_unlock(&d->mu);
  for (int i = 0; i < n; i++) {
    int answer = 0; /* IMAGEPROPCHANGE_ANSWER_OK; 1 is CANCEL */
    if (kind == CB_PC) ((PcFn)copy[i].fn)(what, &answer, copy[i].priv, 0, 0), cancel |= answer == 1;
    else ((NoFn)copy[i].fn)(what, NULL, 0, -1, copy[i].priv); /* no data (VOID) */
  }
  free(copy);
  return cancel;
}

static Cb *cb_add(Dev *d, int kind, int id, void *fn, void *priv) {
  Cb *c = fn ? calloc(1, sizeof *c) : NULL;
  if (!c) return NULL;
  c->kind = kind, c->id = id, c->fn = fn, c->priv = priv;
  pthread_mutex_lock(&d->mu);
  c->next = d->cbs, d->cbs = c;
  pthread_mutex_unlock(&d->mu);
  return c;
}

/* removes a notify registration by its cookie, a property change one by its function */
static int cb_remove(Dev *d, int kind, void *key) {
  Cb *c = NULL;
  pthread_mutex_lock(&d->mu);
  for (Cb **p = &d->cbs; *p && !c; p = &(*p)->next)
    if ((*p)->kind == kind && (kind == CB_NO ? (void *)*p : (*p)->fn) == key) c = *p, *p = c->next;
  pthread_mutex_unlock(&d->mu);
  free(c);
  return c ? 0 : CvStubSetError(E_PARAMETER, "no such callback registered");
}

/* replaces the device image: the property change callbacks are asked first (they may cancel), the
 * size (if given) is set, then a new device image with nbuf new ring buffers is made; a new
 * geometry is notified */
static int new_image(Dev *d, int nbuf, const int *size, void **imgNew) {
  int r;
  Format old = d->shown;
  if (fire(d, CB_PC, PC_BEFORE)) return CvStubSetError(E_ABORTED, "a property change callback kept the image");
  if (size && ((r = set_int(d->nodemap, "Width", size[0])) < 0 || (r = set_int(d->nodemap, "Height", size[1])) < 0))
    return r;
  if (!(*imgNew = dev_image(d, nbuf))) return E_MEMORY;
  fire(d, CB_PC, PC_AFTER);
  if (old.width != d->shown.width || old.height != d->shown.height) fire(d, CB_PC, PC_NEWSIZE);
  if (old.width != d->shown.width || old.height != d->shown.height || old.planes != d->shown.planes ||
      old.bits != d->shown.bits)
    fire(d, CB_NO, EV_GEOMETRY);
  return 0;
}

/* ---- acquisition ---- */

static void acq_start(Dev *d, int64_t frames) {
  char mode[32] = "";
  read_format(d, &d->f);
  nm_str(d->nodemap, "AcquisitionMode", mode, sizeof mode);
  d->left = !strcmp(mode, "SingleFrame") ? 1 : frames;
  d->running = d->left != 0, d->t0 = now_us(), d->next = 1, d->triggers = 0;
}

static void acq_stop(Dev *d) {
  d->running = 0;
  pthread_cond_broadcast(&d->cv);
}

static int64_t deadline(uint32_t ms) { return ms == ~0u ? INT64_MAX : now_us() + (int64_t)ms * 1000; }

/* Waits (d->mu held) until `end` (us) for the next frame and gives its number: in free run frames
 * come every frame time and those not taken in time are lost; in trigger mode each software
 * trigger releases one. An acquisition ends when it is stopped (for the stream model: when its
 * engine is). */
static int acq_wait(Dev *d, int64_t end, int stream, int64_t *frame) {
  for (;;) {
    int64_t now = now_us(), until,
            due = !d->running ? INT64_MAX : d->trigger ? (d->triggers ? now : INT64_MAX) : d->t0 + d->next * d->f.period;
    if (stream ? !d->engine : !d->running) return E_ABORTED;
    if (now >= due) {
      if (d->trigger) {
        d->triggers--, d->stamp = (double)now;
      } else {
        int64_t newest = (now - d->t0) / d->f.period;
        d->lost += newest - d->next, d->frame += newest - d->next;
        d->next = newest + 1, d->stamp = (double)(d->t0 + newest * d->f.period);
      }
      *frame = d->frame++;
      d->delivered++;
      if (d->left > 0 && --d->left == 0) d->running = 0;
      if (stream && d->taken > 0 && --d->taken == 0) d->engine = 0;
      return 0;
    }
    if (now >= end) return E_TIMEOUT;
    until = due < end ? due : end;
    struct timespec ts = {until / 1000000, until % 1000000 * 1000};
    pthread_cond_timedwait(&d->cv, &d->mu, &ts);
  }
}

/* unlocks after a wait; one that timed out calls the property change callbacks (TIMEOUT) */
static int waited(Dev *d, int r) {
  pthread_mutex_unlock(&d->mu);
  if (r == E_TIMEOUT) fire(d, CB_PC, PC_TIMEOUT);
  return r;
}

int G2Grab(void *img) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  int busy = d->ls.active;
  if (!d->running && !busy) acq_start(d, -1);
  pthread_mutex_unlock(&d->mu);
  return busy ? E_BUSY : 0;
}

/* IGrabber's continuous acquisition is the one of IGrab2 */
int Grab(void *img) { return G2Grab(img); }

/* the frame goes into the device image and into a ring buffer; while every buffer is locked the
 * frames are lost */
int G2Wait(void *img) {
  Dev *d = dev_of(img);
  int64_t frame, end;
  int r;
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  end = deadline(d->timeout);
  while ((r = acq_wait(d, end, 0, &frame)) == 0 && ring_put(d, frame) < 0) {}
  if (r == 0) render(img, frame, d->f.reverse);
  return waited(d, r);
}

int G2Freeze(void *img, int kill) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  acq_stop(d);
  pthread_mutex_unlock(&d->mu);
  return 0;
}

/* GRAB_INFO / G2INFO requests */
int G2GetGrabStatus(void *img, int request, double *answer) {
  Dev *d = dev_of(img);
  if (!d || !answer) return d ? E_PARAMETER : E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  int64_t pending = !d->running ? 0 : d->trigger ? d->triggers : (now_us() - d->t0) / d->f.period - d->next + 1;
  int locked = 0;
  for (int i = 0; i < d->nbuf; i++) locked += d->ring[i].locked;
  double v;
  switch (request) {
  case 0: case 11: case 16: v = (double)d->delivered; break;
  case 1: case 14: v = (double)d->lost; break;
  case 2: case 15: v = (double)d->lost_locked; break;
  case 3: case 22: v = locked; break;
  case 7: v = (double)d->triggers_lost; break;
  case 12: case 13: case 19: case 21: v = 0; break;
  case 4: case 10: v = (double)(pending > 0 ? pending : 0); break;
  case 5: v = d->running; break;
  case 6: v = d->stamp; break;
  case 8: case 18: v = 1; break;
  case 17: v = d->running; break;
  default: pthread_mutex_unlock(&d->mu); return E_NOTSUPPORTED;
  }
  pthread_mutex_unlock(&d->mu);
  *answer = v;
  return 0;
}

/* one frame while no acquisition runs: it takes one frame time (or waits for a trigger) */
int Snap(void *img) {
  Dev *d = dev_of(img);
  int64_t frame;
  int r;
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  if (d->running || d->ls.active) return pthread_mutex_unlock(&d->mu), E_BUSY;
  acq_start(d, 1);
  if ((r = acq_wait(d, deadline(d->timeout), 0, &frame)) == 0) render(img, frame, d->f.reverse);
  d->running = 0;
  return waited(d, r);
}

int SetTimeout(void *img, uint32_t timeout) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  d->timeout = timeout;
  return 0;
}

static const uint8_t driver_id[16] = {0x3c, 0x1a, 0x4d, 0x5e, 0x7f, 0x0b, 0x2e, 0x4c, 0x9a, 0x61,
                                      0x53, 0x49, 0x4d, 0x43, 0x41, 0x4d}; /* {5E4D1A3C-0B7F-4C2E-9A61-53494D43414D} */

int GetDriverID(void *img, void *guid) {
  if (!dev_of(img)) return E_NOINTERFACE;
  memcpy(guid, driver_id, sizeof driver_id);
  return 0;
}

/* the name of the driver of an id (a GUID passed by value); the buffer holds 255 characters */
typedef struct { uint8_t bytes[16]; } Guid;
int FindDriverName(Guid guid, char *name) {
  if (!name) return E_PARAMETER;
  if (memcmp(guid.bytes, driver_id, sizeof driver_id)) return CvStubSetError(E_NOTPRESENT, "no driver with this id");
  snprintf(name, 255, "SimCam");
  return 0;
}

/* there is no window and no driver module behind a simulated camera */
int ShowDialog(void *img) {
  return dev_of(img) ? CvStubSetError(E_NOTSUPPORTED, "the simulated camera has no dialog") : E_NOINTERFACE;
}

int GetModule(void *img, void **a, void **b, void **c) {
  *a = *b = *c = NULL;
  return dev_of(img) ? CvStubSetError(E_NOTSUPPORTED, "the simulated camera has no driver modules") : E_NOINTERFACE;
}

/* the interfaces a device handle has: all that this file implements */
#define CAN(name) int name(void *img) { return dev_of(img) != NULL; }
CAN(CanGrabber) CAN(CanGrab2) CAN(CanNodeMapHandle) CAN(CanNodeMapHandle2) CAN(CanImageRect)
CAN(CanCameraSelect) CAN(CanCameraSelect2) CAN(CanBoardSelect) CAN(CanBoardSelect2) CAN(CanRingBuffer)
CAN(CanNotify) CAN(CanTrigger) CAN(CanSoftwareTrigger) CAN(CanDeviceControl) CAN(CanPingPong)
CAN(CanLineScan) CAN(CanPropertyChange)

int CanBasicDIO(void *img) {
  Dev *d = dev_of(img);
  return d && d->nio > 0;
}

/* ---- node maps: the camera has one, "Device" ---- */

int NMHGetNodeMap(void *img, void **nodeMap) {
  Dev *d = dev_of(img);
  if (!d || !nodeMap) return d ? E_PARAMETER : E_NOINTERFACE;
  cvobj_share(d->nodemap);
  *nodeMap = d->nodemap;
  return 0;
}

int NMH2GetNum(void *img, intptr_t *n) {
  if (!dev_of(img)) return E_NOINTERFACE;
  *n = 1;
  return 0;
}

int NMH2GetID(void *img, intptr_t index, char *buf, intptr_t *size) {
  if (!dev_of(img)) return E_NOINTERFACE;
  return index == 0 ? CvStubPutA("Device", buf, size) : E_PARAMETER;
}

int NMH2GetDescription(void *img, const char *id, char *buf, intptr_t *size) {
  if (!dev_of(img)) return E_NOINTERFACE;
  return id && !strcmp(id, "Device") ? CvStubPutA("Node map of the simulated camera", buf, size) : E_NOTPRESENT;
}

int NMH2GetNodeMap(void *img, const char *id, void **nodeMap) {
  if (!id || strcmp(id, "Device")) return dev_of(img) ? E_NOTPRESENT : E_NOINTERFACE;
  return NMHGetNodeMap(img, nodeMap);
}

/* ---- new device images: image size and camera port ---- */

enum { IR_GET, IR_AUTODELETE, IR_VALIDATE, IR_SET, IR_RESET };

static void clamp(void *nm, const char *name, int *v) {
  void *n = node(nm, name);
  int64_t max = INT32_MAX, min = 1, inc = 1;
  if (n) NInfoAsInteger(n, 3, &max), NInfoAsInteger(n, 4, &min), NInfoAsInteger(n, 5, &inc);
  cvobj_release(n);
  if (*v > max) *v = (int)max;
  if (*v < min) *v = (int)min;
  if (inc > 1) *v -= (int)((*v - min) % inc);
}

int IRImageSize(void *img, int action, int *width, int *height, void **imgNew) {
  Dev *d = dev_of(img);
  if (imgNew) *imgNew = NULL;
  if (!d || !width || !height) return d ? E_PARAMETER : E_NOINTERFACE;
  switch (action) {
  case IR_GET: *width = ImageWidth(img), *height = ImageHeight(img); return 0;
  case IR_VALIDATE: clamp(d->nodemap, "Width", width), clamp(d->nodemap, "Height", height); return 0;
  case IR_SET: case IR_RESET:
    return imgNew ? new_image(d, d->nbuf, action == IR_SET ? (int[]){*width, *height} : NULL, imgNew) : E_PARAMETER;
  }
  return E_NOTSUPPORTED;
}

/* the camera has no offset unless its node map has OffsetX/OffsetY */
int IRImageOffset(void *img, int action, int *x, int *y) {
  Dev *d = dev_of(img);
  int64_t ox = 0, oy = 0;
  if (!d || !x || !y) return d ? E_PARAMETER : E_NOINTERFACE;
  if (action == IR_GET) return nm_int(d->nodemap, "OffsetX", &ox), nm_int(d->nodemap, "OffsetY", &oy), *x = (int)ox, *y = (int)oy, 0;
  if (action == IR_VALIDATE) return clamp(d->nodemap, "OffsetX", x), clamp(d->nodemap, "OffsetY", y), 0;
  if (action != IR_SET) return E_NOTSUPPORTED;
  int r = *x || has(d->nodemap, "OffsetX") ? set_int(d->nodemap, "OffsetX", *x) : 0;
  return r < 0 ? r : *y || has(d->nodemap, "OffsetY") ? set_int(d->nodemap, "OffsetY", *y) : 0;
}

/* one board with one camera port; selecting it makes a new device image (the ...2 interfaces) */
static int put_int(void *img, int *out, int value) {
  if (!dev_of(img)) return E_NOINTERFACE;
  if (!out) return E_PARAMETER;
  *out = value;
  return 0;
}

static int select_one(void *img, int which, int code, const char *what, void **imgNew) {
  Dev *d = dev_of(img);
  if (imgNew) *imgNew = NULL;
  if (!d) return E_NOINTERFACE;
  if (which != 0) return CvStubSetError(code, "the simulated camera has no %s %d", what, which);
  return imgNew ? new_image(d, d->nbuf, NULL, imgNew) : 0;
}

int GetNumPorts(void *img, int *n) { return put_int(img, n, 1); }
int GetCamPort(void *img, int *port) { return put_int(img, port, 0); }
int SetCamPort(void *img, int port, int imgToWait) { return select_one(img, port, E_CAMERAPORT, "port", NULL); }
int CS2GetNumPorts(void *img, int *n) { return put_int(img, n, 1); }
int CS2GetCamPort(void *img, int *port) { return put_int(img, port, 0); }
int CS2SetCamPort(void *img, int port, int imgToWait, void **imgNew) {
  return select_one(img, port, E_CAMERAPORT, "port", imgNew);
}
int GetBoard(void *img, int *board) { return put_int(img, board, 0); }
int SetBoard(void *img, int board) { return select_one(img, board, E_PARAMETER, "board", NULL); }
int BS2GetNumBoards(void *img, int *n) { return put_int(img, n, 1); }
int BS2GetBoard(void *img, int *board) { return put_int(img, board, 0); }
int BS2SetBoard(void *img, int board, void **imgNew) { return select_one(img, board, E_PARAMETER, "board", imgNew); }

/* ---- stream model: one stream, a new image per frame ---- */

int CVDDeviceGetStreamCount(void *img, int64_t *count) {
  if (!dev_of(img)) return CvStubSetError(E_NOINTERFACE, "no device");
  *count = 1;
  return 0;
}

int CVDDeviceGetStreamAt(void *img, int64_t index, void **stream) {
  Dev *d = dev_of(img);
  *stream = NULL;
  if (!d || index != 0) return CvStubSetError(E_PARAMETER, "no stream %lld", (long long)index);
  pthread_mutex_lock(&d->mu);
  Stream *s = d->stream;
  if (s) cvobj_share(s);
  else if ((s = cvobj_alloc(sizeof(Stream), CVOBJ_KIND_STREAM, stream_destroy))) {
    s->dev = d, d->stream = s;
    pthread_mutex_lock(&reg);
    d->refs++;
    pthread_mutex_unlock(&reg);
  }
  pthread_mutex_unlock(&d->mu);
  *stream = s;
  return s ? 0 : E_MEMORY;
}

/* start/stop of the camera (StreamControl) and of taking its frames (AcquisitionEngine) */
static int stream_do(void *stream, int what, int64_t count) {
  Dev *d = stream_dev(stream);
  if (!d) return CvStubSetError(E_PARAMETER, "no stream");
  pthread_mutex_lock(&d->mu);
  switch (what) {
  case 0: acq_start(d, count); break;                  /* camera start */
  case 1: acq_stop(d); break;                          /* camera stop/abort */
  case 2: d->engine = 1, d->taken = count; break;
  case 3: d->engine = 0; acq_stop(d); break;           /* engine stop/abort */
  }
  pthread_mutex_unlock(&d->mu);
  return 0;
}

int CVDStreamControlStart(void *stream, int64_t frames) { return stream_do(stream, 0, frames); }
int CVDStreamControlStop(void *stream) { return stream_do(stream, 1, 0); }
int CVDStreamControlAbort(void *stream) { return stream_do(stream, 1, 0); }
int CVDStreamAcquisitionEngineStart(void *stream, int64_t buffers) { return stream_do(stream, 2, buffers); }
int CVDStreamAcquisitionEngineStop(void *stream, int64_t timeout) { return stream_do(stream, 3, 0); }
int CVDStreamAcquisitionEngineAbort(void *stream) { return stream_do(stream, 3, 0); }

/* the composite is a new image the caller owns; the cancellation token is not watched */
int CVDStreamAcquisitionEngineWaitForNextComposite(void *stream, int64_t timeout, void *token, int32_t *status, void **composite) {
  Dev *d = stream_dev(stream);
  int64_t frame;
  *composite = NULL;
  if (!d) return CvStubSetError(E_PARAMETER, "no stream");
  pthread_mutex_lock(&d->mu);
  int r = acq_wait(d, timeout < 0 ? INT64_MAX : now_us() + timeout * 1000, 1, &frame);
  if (r == 0 && !CreateGenericImageDT(d->f.planes, d->f.width, d->f.height, d->f.bits, composite)) r = E_MEMORY;
  if (r == 0) render(*composite, frame, d->f.reverse);
  pthread_mutex_unlock(&d->mu);
  *status = r == 0 ? WAIT_OK : r == E_TIMEOUT ? WAIT_TIMEOUT : WAIT_ABORT;
  return r == E_MEMORY ? CvStubSetError(r, "out of memory for a frame") : 0;
}

int CVDStreamRegisterManagedFlowSetPool(void *stream, size_t count) {
  Dev *d = stream_dev(stream);
  if (!d || count < 1) return CvStubSetError(E_PARAMETER, "invalid flow set pool");
  d->flowsets = (int64_t)count;
  return 0;
}

int CVDStreamUnregisterFlowSetPool(void *stream) {
  Dev *d = stream_dev(stream);
  if (!d) return CvStubSetError(E_PARAMETER, "no stream");
  d->flowsets = 0;
  return 0;
}

int CVDStreamGetFlowSetCount(void *stream, size_t *count) {
  Dev *d = stream_dev(stream);
  if (!d) return E_PARAMETER;
  *count = (size_t)d->flowsets;
  return 0;
}

int CVDStreamFlowSetInfoGetFlowSetMinCount(void *stream, size_t *count) {
  if (!stream_dev(stream)) return E_PARAMETER;
  *count = 1;
  return 0;
}

/* ---- trigger and ping-pong ---- */

/* modes 1 and 2 (field, asynchronous) both wait for the software trigger */
int SetTriggerMode(void *img, int mode) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  if (mode < 0 || mode > 2) return CvStubSetError(E_PARAMETER, "no trigger mode %d", mode);
  pthread_mutex_lock(&d->mu);
  d->trigger = mode != 0, d->triggers = 0;
  if (!d->trigger) d->t0 = now_us(), d->next = 1; /* free run goes on from now */
  pthread_cond_broadcast(&d->cv);
  pthread_mutex_unlock(&d->mu);
  return 0;
}

/* the one software trigger (id 0) releases a frame in trigger mode, a line in line trigger mode;
 * at any other time it is lost */
int STTrigger(void *img, int id) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  if (id != 0) return CvStubSetError(E_PARAMETER, "no software trigger %d", id);
  pthread_mutex_lock(&d->mu);
  if ((d->trigger && d->running) || (d->ls.active && d->ls.set[LS_TRIG])) d->triggers++;
  else d->triggers_lost++;
  pthread_cond_broadcast(&d->cv);
  pthread_mutex_unlock(&d->mu);
  return 0;
}

/* ping-pong: Start asks for one frame, Wait waits for it, Update shows it in the device image, so
 * a frame can be taken while the one before is shown */
int StartPingPong(void *img) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  int busy = d->running || d->ls.active;
  if (!busy) acq_start(d, 1);
  pthread_mutex_unlock(&d->mu);
  return busy ? E_BUSY : 0;
}

int WaitPingPong(void *img, uint32_t timeout) {
  Dev *d = dev_of(img);
  int64_t frame;
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  int r = acq_wait(d, deadline(timeout), 0, &frame);
  if (r == 0) d->pp_ready = frame;
  return waited(d, r);
}

int UpdatePingPong(void *img) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  int64_t frame = d->pp_ready;
  if (frame >= 0) render(img, frame, d->f.reverse), d->pp_ready = -1;
  pthread_mutex_unlock(&d->mu);
  return frame >= 0 ? 0 : CvStubSetError(E_NOIMAGE, "no frame waited for");
}

/* the next frame, shown at once; one is asked for if no acquisition runs */
int NextImage(void *img, uint32_t timeout) {
  Dev *d = dev_of(img);
  int64_t frame;
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  if (!d->running && !d->ls.active) acq_start(d, 1);
  int r = acq_wait(d, deadline(timeout), 0, &frame);
  if (r == 0) render(img, frame, d->f.reverse);
  return waited(d, r);
}

/* ---- ring buffer (see ring_put) ---- */

enum { RB_GET, RB_SET, RB_VALIDATE }; /* numbers and lock modes */
enum { RBI_TIMESTAMP, RBI_TAG, RBI_LOCKED };

/* a new count makes a new device image with new buffers */
int RBNumBuffer(void *img, int action, int *num, void **imgNew) {
  Dev *d = dev_of(img);
  if (imgNew) *imgNew = NULL;
  if (!d || !num) return d ? E_PARAMETER : E_NOINTERFACE;
  if (action == RB_GET) return *num = d->nbuf, 0;
  if (action == RB_VALIDATE) return *num = *num < 1 ? 1 : *num > MAXBUF ? MAXBUF : *num, 0;
  if (action != RB_SET || !imgNew || *num < 1 || *num > MAXBUF)
    return CvStubSetError(E_PARAMETER, "no ring buffer count %d (1..%d)", *num, MAXBUF);
  if (d->running) return CvStubSetError(E_BUSY, "acquisition runs");
  return new_image(d, *num, NULL, imgNew);
}

int RBLockMode(void *img, int cmd, int *mode) {
  Dev *d = dev_of(img);
  if (!d || !mode) return d ? E_PARAMETER : E_NOINTERFACE;
  if (cmd == RB_GET) return *mode = d->lockmode, 0;
  if (cmd != RB_SET && cmd != RB_VALIDATE) return E_PARAMETER;
  if (*mode < LOCK_NORMAL || *mode > LOCK_ON) return CvStubSetError(E_PARAMETER, "no lock mode %d", *mode);
  if (cmd == RB_VALIDATE) return 0;
  pthread_mutex_lock(&d->mu);
  int busy = d->running;
  if (!busy) {
    d->lockmode = *mode;
    for (int i = 0; i < d->nbuf; i++) d->ring[i].locked = 0;
  }
  pthread_mutex_unlock(&d->mu);
  return busy ? CvStubSetError(E_BUSY, "acquisition runs") : 0;
}

/* (d->mu held) */
static Slot *slot(Dev *d, int index) { return index >= 0 && index < d->nbuf ? &d->ring[index] : NULL; }

int RBUnlock(void *img, int index) {
  Dev *d = dev_of(img);
  Slot *s;
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  if ((s = slot(d, index))) s->locked = 0;
  pthread_mutex_unlock(&d->mu);
  return s ? 0 : CvStubSetError(E_PARAMETER, "no ring buffer %d", index);
}

/* a new reference to the buffer's image, the caller releases it */
int RBGetBufferImage(void *img, int index, void **image) {
  Dev *d = dev_of(img);
  Slot *s;
  *image = NULL;
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  if ((s = slot(d, index))) cvobj_share(*image = s->img);
  pthread_mutex_unlock(&d->mu);
  return s ? 0 : CvStubSetError(E_PARAMETER, "no ring buffer %d", index);
}

/* the buffer of the index-th newest frame (0: the newest) */
int RBBufferSeq(void *img, int seq, int *index) {
  Dev *d = dev_of(img);
  int found = -1;
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  for (int i = 0; seq >= 0 && i < d->nbuf && found < 0; i++) {
    int newer = 0;
    for (int k = 0; k < d->nbuf; k++) newer += d->ring[k].frame > d->ring[i].frame;
    if (d->ring[i].frame >= 0 && newer == seq) found = i;
  }
  pthread_mutex_unlock(&d->mu);
  if (found >= 0) *index = found;
  return found >= 0 ? 0 : CvStubSetError(E_PARAMETER, "no frame %d back in the ring buffer", seq);
}

/* time stamp (us), tag (the frame number) and lock state of a buffer */
int RBGetRingBufferInfo(void *img, int index, int request, double *info) {
  Dev *d = dev_of(img);
  Slot *s;
  int r = 0;
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  if (!(s = slot(d, index))) r = CvStubSetError(E_PARAMETER, "no ring buffer %d", index);
  else if (request == RBI_TIMESTAMP) *info = s->stamp;
  else if (request == RBI_TAG) *info = (double)s->frame;
  else if (request == RBI_LOCKED) *info = s->locked;
  else r = E_NOTSUPPORTED;
  pthread_mutex_unlock(&d->mu);
  return r;
}

int RBIsLocked(void *img, int index, int *locked) {
  double v;
  int r = RBGetRingBufferInfo(img, index, RBI_LOCKED, &v);
  if (r == 0) *locked = v != 0;
  return r;
}

/* ---- digital I/O: the outputs are looped back to the inputs of the same numbers ---- */

/* the word and bits of line `num`, or of group `num` (32 lines) */
static int dio_at(void *img, int num, int group, uint32_t **word, uint32_t *bits) {
  Dev *d = dev_of(img);
  int first = group ? num * 32 : num;
  if (!d || !d->nio) return d ? CvStubSetError(E_NOINTERFACE, "no digital I/O") : E_NOINTERFACE;
  if (num < 0 || first >= d->nio) return CvStubSetError(E_PARAMETER, "no digital I/O %s %d", group ? "group" : "line", num);
  *word = &d->dout[first / 32];
  *bits = !group ? 1u << first % 32 : d->nio - first >= 32 ? ~0u : (1u << (d->nio - first)) - 1;
  return 0;
}

int BDIOGetNumInputs(void *img, int *n) { Dev *d = dev_of(img); return put_int(img, n, d ? d->nio : 0); }
int BDIOGetNumOutputs(void *img, int *n) { Dev *d = dev_of(img); return put_int(img, n, d ? d->nio : 0); }

int BDIOGetOutBit(void *img, int num, int *bit) {
  uint32_t *w = NULL, m = 0;
  int r = dio_at(img, num, 0, &w, &m);
  if (r == 0) *bit = (*w & m) != 0;
  return r;
}

int BDIOGetOutDword(void *img, int num, uint32_t *value) {
  uint32_t *w = NULL, m = 0;
  int r = dio_at(img, num, 1, &w, &m);
  if (r == 0) *value = *w & m;
  return r;
}

int BDIOGetInBit(void *img, int num, int *bit) { return BDIOGetOutBit(img, num, bit); }
int BDIOGetInDword(void *img, int num, uint32_t *value) { return BDIOGetOutDword(img, num, value); }

int BDIOSetOutBit(void *img, int num, int value) {
  uint32_t *w = NULL, m = 0;
  int r = dio_at(img, num, 0, &w, &m);
  if (r == 0) *w = value ? *w | m : *w & ~m;
  return r;
}

/* only the bits set in mask are written */
int BDIOSetOutDword(void *img, int num, uint32_t value, uint32_t mask) {
  uint32_t *w = NULL, m = 0;
  int r = dio_at(img, num, 1, &w, &m);
  if (r == 0) m &= mask, *w = (*w & ~m) | (value & m);
  return r;
}

/* ---- device control: SET keeps a parameter's value, GET gives it back (SET too, once kept) ---- */

enum { DC_GET = 0, DC_SET = 0x10000000 };

static int device_control(void *img, int cmd, const void *in, size_t inSize, int text, void *out, intptr_t *outSize) {
  Dev *d = dev_of(img);
  unsigned op = (unsigned)cmd & 0xF0000000u;
  int param = cmd & 0x0FFFFFFF, r;
  DcItem **p, *it;
  if (!d) return E_NOINTERFACE;
  if (!outSize || (inSize && !in)) return E_PARAMETER;
  if (op != DC_GET && op != DC_SET) return CvStubSetError(E_NOTSUPPORTED, "no device control operation 0x%X", op);
  pthread_mutex_lock(&d->mu);
  for (p = &d->dc; *p && (*p)->param != param; p = &(*p)->next) {}
  if (op == DC_SET && (it = malloc(sizeof *it + inSize + 1))) {
    it->param = param, it->n = inSize, it->next = *p ? (*p)->next : NULL;
    memcpy(it->data, in, inSize), it->data[inSize] = 0;
    free(*p), *p = it;
  }
  if (!(it = *p)) {
    r = CvStubSetError(E_NOTSUPPORTED, "device control parameter 0x%X was never set", param);
  } else if (text) {
    r = CvStubPutA(it->data, out, outSize);
  } else {
    r = out && *outSize < (intptr_t)it->n ? CvStubSetError(E_PARAMETER, "the value has %zu bytes", it->n) : 0;
    if (out && !r) memcpy(out, it->data, it->n);
    *outSize = (intptr_t)it->n;
  }
  pthread_mutex_unlock(&d->mu);
  return r;
}

/* the input's length is that of the zero-terminated text */
int DCStrCommand(void *img, int cmd, const char *in, intptr_t inSize, char *out, intptr_t *outSize) {
  return device_control(img, cmd, in, in ? strlen(in) : 0, 1, out, outSize);
}

int DCBinaryCommand(void *img, int cmd, const void *in, intptr_t inSize, void *out, intptr_t *outSize) {
  return device_control(img, cmd, in, inSize > 0 ? (size_t)inSize : 0, 0, out, outSize);
}

/* ---- register port: the memory of the node map's port Device (libCVGenApi); registers are 32 bits
 * in the host's byte order; the info is the port node's (NodeInfo ids) ---- */

static void *reg_port(void *img) {
  Dev *d = dev_of(img);
  void *n = d ? node(d->nodemap, "Device") : NULL;
  int type = 0;
  if (n && (NType(n, &type) < 0 || type != 9)) cvobj_release(n), n = NULL; /* 9: a Port node */
  return n;
}

#define WITH_PORT(expr) \
  ({ void *port = reg_port(img); int r_ = port ? (expr) : CvStubSetError(E_NOINTERFACE, "no register port"); \
     cvobj_release(port); r_; })

int CanRegPort(void *img) {
  void *port = reg_port(img);
  return cvobj_release(port) >= 0;
}
int RPReadMem(void *img, int64_t address, void *buffer, intptr_t size) {
  return WITH_PORT(NGetAsMemory(port, address, buffer, size));
}
int RPWriteMem(void *img, int64_t address, const void *buffer, intptr_t size) {
  return WITH_PORT(NSetAsMemory(port, address, buffer, size));
}
int RPReadReg(void *img, int64_t address, uint32_t *value) { return RPReadMem(img, address, value, 4); }
int RPWriteReg(void *img, int64_t address, uint32_t value) { return RPWriteMem(img, address, &value, 4); }
int RPGetInfoAsInteger(void *img, int cmd, int64_t *info) { return WITH_PORT(NInfoAsInteger(port, cmd, info)); }
int RPGetInfoAsFloat(void *img, int cmd, double *info) { return WITH_PORT(NInfoAsFloat(port, cmd, info)); }
int RPGetInfoAsString(void *img, int cmd, char *info, intptr_t *size) {
  return WITH_PORT(NInfoAsString(port, cmd, info, size));
}

/* ---- notify: the event of a new device image geometry (see new_image) ---- */

enum { NO_REGISTERED, NO_FIRED, NO_AVAILABLE };

int NOGetNumSupported(void *img, intptr_t *n) {
  if (!dev_of(img)) return E_NOINTERFACE;
  *n = 1;
  return 0;
}

int NOGetDescription(void *img, intptr_t index, char *name, intptr_t *size, int *id) {
  if (!dev_of(img)) return E_NOINTERFACE;
  if (index != 0) return CvStubSetError(E_PARAMETER, "no event %lld", (long long)index);
  *id = EV_GEOMETRY;
  return CvStubPutA("Device image geometry changed", name, size);
}

int NORegister(void *img, int id, NoFn callback, void *priv, void **cookie) {
  Dev *d = dev_of(img);
  *cookie = NULL;
  if (!d) return E_NOINTERFACE;
  if (id != EV_GEOMETRY) return CvStubSetError(E_NOTSUPPORTED, "no event %d", id);
  return (*cookie = cb_add(d, CB_NO, id, (void *)callback, priv)) ? 0 : E_PARAMETER;
}

int NOUnregister(void *img, void *cookie) {
  Dev *d = dev_of(img);
  return d ? cb_remove(d, CB_NO, cookie) : E_NOINTERFACE;
}

int NOGetStatus(void *img, int id, int cmd, int64_t *info) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  if (id != EV_GEOMETRY) return CvStubSetError(E_NOTSUPPORTED, "no event %d", id);
  pthread_mutex_lock(&d->mu);
  int64_t n = 0;
  for (Cb *c = d->cbs; c; c = c->next) n += c->kind == CB_NO;
  int r = cmd == NO_REGISTERED ? (*info = n, 0) : cmd == NO_FIRED ? (*info = d->fired, 0)
        : cmd == NO_AVAILABLE ? (*info = 1, 0) : E_PARAMETER;
  pthread_mutex_unlock(&d->mu);
  return r;
}

int NOIsCookieValid(void *img, void *cookie, int *valid) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  Cb *c = d->cbs;
  while (c && !(c == cookie && c->kind == CB_NO)) c = c->next;
  pthread_mutex_unlock(&d->mu);
  *valid = c != NULL;
  return 0;
}

/* ---- property change: before and after a new device image, a new size, a wait that timed out ---- */

int PCRegisterCallBack(void *img, PcFn callback, void *priv) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  return cb_add(d, CB_PC, 0, (void *)callback, priv) ? 0 : E_PARAMETER;
}

int PCUnRegisterCallBack(void *img, PcFn callback) {
  Dev *d = dev_of(img);
  return d ? cb_remove(d, CB_PC, (void *)callback) : E_NOINTERFACE;
}

/* ---- line scan: a frame comes into the device image block by block, its lines at the line rate
 * (or one per software trigger in line trigger mode), on a thread of its own; width, height and
 * exposure time are the node map's Width, Height and ExposureTime ---- */

enum { LS_OVERRUN = 1 };

static void *ls_thread(void *arg) {
  Dev *d = arg;
  void *img = d->ls.img;
  int h = ImageHeight(img), ok = 1;
  pthread_mutex_lock(&d->mu);
  int64_t t0 = now_us(), line = 0; /* lines clocked since t0 */
  for (int64_t f = 0; ok && d->ls.run && f != d->ls.frames; f++) {
    int64_t frame = d->frame++;
    int blocks = d->ls.set[LS_BLOCKS] < h ? d->ls.set[LS_BLOCKS] : h, y = 0, rate = d->ls.set[LS_RATE];
    for (int b = 0; ok && d->ls.run && b < blocks; b++) {
      int n = b < blocks - 1 ? h / blocks : h - y, trig = d->ls.set[LS_TRIG];
      int64_t late = (now_us() - t0) * rate / 1000000 - line;
      if (!trig && late > h) { /* more than a frame behind: those lines are lost */
        line += late;
        pthread_mutex_unlock(&d->mu);
        ok = !d->ls.error || d->ls.error(LS_OVERRUN, (int)late, d->ls.priv);
        pthread_mutex_lock(&d->mu);
      }
      int64_t due = t0 + (line + n) * 1000000 / rate;
      while (ok && d->ls.run && (trig ? d->triggers < n : now_us() < due)) {
        struct timespec ts = {due / 1000000, due % 1000000 * 1000};
        if (trig) pthread_cond_wait(&d->cv, &d->mu);
        else pthread_cond_timedwait(&d->cv, &d->mu, &ts);
      }
      if (!ok || !d->ls.run) break;
      if (trig) d->triggers -= n;
      render_lines(img, frame, d->f.reverse, y, y + n);
      line += n, y += n;
      pthread_mutex_unlock(&d->mu);
      ok = !d->ls.block || d->ls.block(blocks - b - 1, y - n, n, y == h, d->ls.priv);
      pthread_mutex_lock(&d->mu);
    }
    if (y == h) {
      d->delivered++;
      pthread_mutex_unlock(&d->mu);
      ok = ok && (!d->ls.image || d->ls.image(0, h, d->ls.priv));
      pthread_mutex_lock(&d->mu);
    }
  }
  d->ls.active = 0;
  pthread_cond_broadcast(&d->cv);
  pthread_mutex_unlock(&d->mu);
  cvobj_release(img);
  return NULL;
}

/* callbacks answer false to stop the acquisition */
static int ls_start(void *img, int64_t frames, LsBlock block, LsImage image, LsError error, void *priv) {
  Dev *d = dev_of(img);
  pthread_attr_t a;
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  if (d->running || d->ls.active) return pthread_mutex_unlock(&d->mu), E_BUSY;
  read_format(d, &d->f);
  d->ls.frames = frames, d->ls.block = block, d->ls.image = image, d->ls.error = error, d->ls.priv = priv;
  d->ls.img = img, d->ls.run = d->ls.active = 1, d->triggers = 0;
  cvobj_share(img);
  pthread_attr_init(&a);
  pthread_attr_setdetachstate(&a, PTHREAD_CREATE_DETACHED);
  int r = pthread_create(&d->ls.th, &a, ls_thread, d) ? CvStubSetError(E_ERROR, "no line scan thread") : 0;
  pthread_attr_destroy(&a);
  if (r) d->ls.run = d->ls.active = 0, cvobj_release(img);
  pthread_mutex_unlock(&d->mu);
  return r;
}

int LSSnap(void *img, LsBlock block, LsImage image, LsError error, void *priv) {
  return ls_start(img, 1, block, image, error, priv);
}
int LSGrab(void *img, LsBlock block, LsImage image, LsError error, void *priv) {
  return ls_start(img, -1, block, image, error, priv);
}

/* stops after the block under way and waits for that, unless called from a callback */
int LSFreeze(void *img) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  d->ls.run = 0;
  pthread_cond_broadcast(&d->cv);
  while (d->ls.active && !pthread_equal(pthread_self(), d->ls.th)) pthread_cond_wait(&d->cv, &d->mu);
  pthread_mutex_unlock(&d->mu);
  return 0;
}

int LSStatus(void *img, int *status) { Dev *d = dev_of(img); return put_int(img, status, d && d->ls.active); }

/* the kept settings and their ranges: line rate 1..1e6 / ExposureTime's minimum (Hz), blocks
 * 1..Height, polarities and line trigger mode 0 or 1 */
static int ls_range(void *img, int which, int *min, int *max) {
  Dev *d = dev_of(img);
  double e = 1;
  int64_t h = 1;
  void *n;
  if (!d) return E_NOINTERFACE;
  if ((n = node(d->nodemap, "ExposureTime"))) NInfoAsFloat(n, 4, &e), cvobj_release(n);
  nm_int(d->nodemap, "Height", &h);
  *min = which == LS_RATE || which == LS_BLOCKS;
  *max = which == LS_RATE ? (int)(1e6 / (e < 1 ? 1 : e)) : which == LS_BLOCKS ? (int)h : 1;
  return 0;
}

static int ls_get(void *img, int which, int *v) { Dev *d = dev_of(img); return put_int(img, v, d ? d->ls.set[which] : 0); }

static int ls_set(void *img, int which, int v) {
  int min, max, r = ls_range(img, which, &min, &max);
  if (r == 0 && (v < min || v > max)) r = CvStubSetError(E_PARAMETER, "%d is outside %d..%d", v, min, max);
  if (r == 0) dev_of(img)->ls.set[which] = v;
  return r;
}

int LSGetLineRateRange(void *img, int *min, int *max) { return ls_range(img, LS_RATE, min, max); }
int LSGetLineRate(void *img, int *rate) { return ls_get(img, LS_RATE, rate); }
int LSSetLineRate(void *img, int rate) { return ls_set(img, LS_RATE, rate); }
int LSGetExSyncPol(void *img, int *pol) { return ls_get(img, LS_EXSYNC, pol); }
int LSSetExSyncPol(void *img, int pol) { return ls_set(img, LS_EXSYNC, pol); }
int LSGetPrinPol(void *img, int *pol) { return ls_get(img, LS_PRIN, pol); }
int LSSetPrinPol(void *img, int pol) { return ls_set(img, LS_PRIN, pol); }
int LSGetBlocksPerFrameRange(void *img, int *min, int *max) { return ls_range(img, LS_BLOCKS, min, max); }
int LSGetBlocksPerFrame(void *img, int *n) { return ls_get(img, LS_BLOCKS, n); }
int LSSetBlocksPerFrame(void *img, int n) { return ls_set(img, LS_BLOCKS, n); }
int LSGetLineTriggerMode(void *img, int *mode) { return ls_get(img, LS_TRIG, mode); }
int LSSetLineTriggerMode(void *img, int mode) { return ls_set(img, LS_TRIG, mode); }

/* node map values as int, their range (Min and Max info) */
static int nm_get(void *img, const char *name, int *v) {
  Dev *d = dev_of(img);
  void *n = d ? node(d->nodemap, name) : NULL;
  double x = 0;
  int r = !d ? E_NOINTERFACE : n ? NGetAsFloat(n, &x) : CvStubSetError(E_NOTSUPPORTED, "no %s", name);
  cvobj_release(n);
  if (r == 0) *v = (int)x;
  return r;
}

static int nm_set(void *img, const char *name, int v) {
  Dev *d = dev_of(img);
  void *n = d ? node(d->nodemap, name) : NULL;
  int r = !d ? E_NOINTERFACE : n ? NSetAsFloat(n, v) : CvStubSetError(E_NOTSUPPORTED, "no %s", name);
  cvobj_release(n);
  return r;
}

static int nm_range(void *img, const char *name, int *min, int *max) {
  Dev *d = dev_of(img);
  void *n = d ? node(d->nodemap, name) : NULL;
  double lo = 0, hi = 0;
  int r = !d ? E_NOINTERFACE : n ? NInfoAsFloat(n, 4, &lo) : CvStubSetError(E_NOTSUPPORTED, "no %s", name);
  if (r == 0) r = NInfoAsFloat(n, 3, &hi);
  cvobj_release(n);
  if (r == 0) *min = (int)lo, *max = hi > INT32_MAX ? INT32_MAX : (int)hi;
  return r;
}

int LSGetExposureTimeRange(void *img, int *min, int *max) { return nm_range(img, "ExposureTime", min, max); }
int LSGetExposureTime(void *img, int *us) { return nm_get(img, "ExposureTime", us); }
int LSSetExposureTime(void *img, int us) { return nm_set(img, "ExposureTime", us); }
int LSGetImageWidthRange(void *img, int *min, int *max) { return nm_range(img, "Width", min, max); }
int LSGetImageHeight(void *img, int *lines) { return nm_get(img, "Height", lines); }
int LSSetImageHeight(void *img, int lines) { return nm_set(img, "Height", lines); }

/* start is OffsetX: 0 if the node map has none */
int LSGetImageWidth(void *img, int *start, int *width) {
  Dev *d = dev_of(img);
  int r = nm_get(img, "Width", width);
  if (r == 0) *start = 0, r = has(d->nodemap, "OffsetX") ? nm_get(img, "OffsetX", start) : 0;
  return r;
}

int LSSetImageWidth(void *img, int start, int width) {
  Dev *d = dev_of(img);
  int r = d ? 0 : E_NOINTERFACE;
  if (r == 0 && (start || has(d->nodemap, "OffsetX"))) r = nm_set(img, "OffsetX", start);
  return r < 0 ? r : nm_set(img, "Width", width);
}

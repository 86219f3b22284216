/* Stand-in, not the vendor runtime: libCVCDriver.so stands in for the native driver library
 * "CVCDriver" behind the DriverLib P/Invoke classes (034 and the classic 017 Cvb.Driver). There is
 * no hardware: it serves one simulated camera per driver file (*.vin, an ini file such as
 * SimCam.vin) found beside the out/ folder of this library. The camera's node map is its GenICam
 * XML loaded through libCVGenApi (CreateNodeMap, NMLoadXMLFile); each frame is computed: a
 * diagonal gradient that moves with the frame number, in the Width, Height, PixelFormat (Mono...,
 * RGB..., BGR...) and ReverseX the node map says; frames come every ExposureTime microseconds.
 *
 * Device handles are images of libCVCImg (CreateGenericImageDT; cvcimg.h) that this library
 * tracks: their CvObject destroy is chained (cvobject.h) so the device state goes with the last
 * reference. Grab2/Snap render into the device image itself; its size is fixed, so a new
 * Width/Height/PixelFormat reaches the Vin model through a new device image (IRImageSize Reset or
 * Set, CS2SetCamPort); the stream model (CVDStream*) makes a new image per frame in the format read
 * when the stream starts.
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
int NSetAsString(void *node, const char *value);
int NInfoAsInteger(void *node, int cmd, int64_t *info);

/* ---- devices ---- */

typedef struct { int width, height, planes, bits, reverse; int64_t period; } Format;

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

/* the frame `frame`: v = x + y + 4 * frame (+ 85 per plane), as many bits as the plane has */
static void render(void *img, int64_t frame, int reverse) {
  int w = ImageWidth(img), h = ImageHeight(img);
  for (int p = 0; p < ImageDimension(img); p++) {
    int bits = ImageDatatype(img, p) & CVDT_BITS;
    uint8_t *base;
    CvVpaEntry *vpat;
    if (!GetImageVPA(img, p, (void **)&base, (void **)&vpat)) continue;
    for (int y = 0; y < h; y++)
      for (int x = 0; x < w; x++) {
        uint8_t v = (uint8_t)((reverse ? w - 1 - x : x) + y + 4 * frame + 85 * p);
        uint8_t *px = base + vpat[x].x + vpat[y].y;
        if (bits <= 8) *px = v; else *(uint16_t *)px = (uint16_t)(v << (bits - 8));
      }
  }
}

/* a new device handle of `d` in the format its node map says now */
static void *dev_image(Dev *d) {
  void *img = NULL;
  DevImg *r = malloc(sizeof *r);
  Format f;
  pthread_mutex_lock(&d->mu);
  read_format(d, &f);
  if (r && CreateGenericImageDT(f.planes, f.width, f.height, f.bits, &img)) {
    render(img, d->frame, f.reverse);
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

/* opens the camera of a driver file (one device per file: an open one is shared); its device id
 * must be `devid` if that is given; `token` may carry features to set first */
static int open_device(const char *file, const char *devid, const char *token, void **image) {
  char vin[PATH_MAX], id[256];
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
    d->nodemap = nm, d->timeout = 10000, d->refs = 1, d->left = -1;
    pthread_mutex_lock(&reg);
    d->link = devs, devs = d;
    pthread_mutex_unlock(&reg);
  }
  set_features(d, token);
  *image = dev_image(d);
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

/* ---- acquisition ---- */

static void acq_start(Dev *d, int64_t frames) {
  char mode[32] = "";
  read_format(d, &d->f);
  nm_str(d->nodemap, "AcquisitionMode", mode, sizeof mode);
  d->left = !strcmp(mode, "SingleFrame") ? 1 : frames;
  d->running = d->left != 0, d->t0 = now_us(), d->next = 1;
}

static void acq_stop(Dev *d) {
  d->running = 0;
  pthread_cond_broadcast(&d->cv);
}

/* Waits (d->mu held) for the next frame and gives its number; frames not taken in time are lost.
 * An acquisition ends when it is stopped (for the stream model: when its engine is). */
static int acq_wait(Dev *d, int64_t timeout_ms, int stream, int64_t *frame) {
  int64_t deadline = timeout_ms < 0 ? INT64_MAX : now_us() + timeout_ms * 1000;
  for (;;) {
    int64_t now = now_us(), due = d->running ? d->t0 + d->next * d->f.period : INT64_MAX, until;
    if (stream ? !d->engine : !d->running) return E_ABORTED;
    if (now >= due) {
      int64_t newest = (now - d->t0) / d->f.period;
      d->lost += newest - d->next, d->frame += newest - d->next;
      *frame = d->frame++;
      d->next = newest + 1, d->delivered++, d->stamp = (double)(d->t0 + newest * d->f.period);
      if (d->left > 0 && --d->left == 0) d->running = 0;
      if (stream && d->taken > 0 && --d->taken == 0) d->engine = 0;
      return 0;
    }
    if (now >= deadline) return E_TIMEOUT;
    until = due < deadline ? due : deadline;
    struct timespec ts = {until / 1000000, until % 1000000 * 1000};
    pthread_cond_timedwait(&d->cv, &d->mu, &ts);
  }
}

int G2Grab(void *img) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  if (!d->running) acq_start(d, -1);
  pthread_mutex_unlock(&d->mu);
  return 0;
}

int G2Wait(void *img) {
  Dev *d = dev_of(img);
  int64_t frame;
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  int r = acq_wait(d, d->timeout == ~0u ? -1 : (int64_t)d->timeout, 0, &frame);
  if (r == 0) render(img, frame, d->f.reverse);
  pthread_mutex_unlock(&d->mu);
  return r;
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
  int64_t pending = d->running ? (now_us() - d->t0) / d->f.period - d->next + 1 : 0;
  double v;
  switch (request) {
  case 0: case 11: case 16: v = (double)d->delivered; break;
  case 1: case 14: v = (double)d->lost; break;
  case 2: case 3: case 7: case 12: case 13: case 15: case 19: case 21: case 22: v = 0; break;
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

/* one frame while no acquisition runs: it takes one frame time */
int Snap(void *img) {
  Dev *d = dev_of(img);
  Format f;
  if (!d) return E_NOINTERFACE;
  pthread_mutex_lock(&d->mu);
  if (d->running) return pthread_mutex_unlock(&d->mu), E_BUSY;
  read_format(d, &f);
  int64_t wait = d->timeout == ~0u || (int64_t)d->timeout * 1000 >= f.period ? f.period : (int64_t)d->timeout * 1000;
  pthread_mutex_unlock(&d->mu);
  nanosleep(&(struct timespec){wait / 1000000, wait % 1000000 * 1000}, NULL);
  if (wait < f.period) return E_TIMEOUT;
  pthread_mutex_lock(&d->mu);
  d->stamp = (double)now_us(), d->delivered++;
  render(img, d->frame++, f.reverse);
  pthread_mutex_unlock(&d->mu);
  return 0;
}

int SetTimeout(void *img, uint32_t timeout) {
  Dev *d = dev_of(img);
  if (!d) return E_NOINTERFACE;
  d->timeout = timeout;
  return 0;
}

int GetDriverID(void *img, void *guid) {
  static const uint8_t id[16] = {0x3c, 0x1a, 0x4d, 0x5e, 0x7f, 0x0b, 0x2e, 0x4c,
                                 0x9a, 0x61, 0x53, 0x49, 0x4d, 0x43, 0x41, 0x4d}; /* {5E4D1A3C-0B7F-4C2E-9A61-53494D43414D} */
  if (!dev_of(img)) return E_NOINTERFACE;
  memcpy(guid, id, sizeof id);
  return 0;
}

/* the interfaces a device handle has, and those the simulated camera has not */
#define CAN(name, yes) int name(void *img) { return (yes) && dev_of(img) != NULL; }
CAN(CanGrabber, 1) CAN(CanGrab2, 1) CAN(CanNodeMapHandle, 1) CAN(CanNodeMapHandle2, 1)
CAN(CanImageRect, 1) CAN(CanCameraSelect2, 1)
CAN(CanRingBuffer, 0) CAN(CanNotify, 0) CAN(CanBoardSelect, 0) CAN(CanBoardSelect2, 0)
CAN(CanCameraSelect, 0) CAN(CanTrigger, 0) CAN(CanSoftwareTrigger, 0) CAN(CanDeviceControl, 0)
CAN(CanBasicDIO, 0) CAN(CanRegPort, 0) CAN(CanPingPong, 0) CAN(CanLineScan, 0) CAN(CanPropertyChange, 0)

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

int IRImageSize(void *img, int action, int *width, int *height, void **imgNew) {
  Dev *d = dev_of(img);
  int r = 0;
  if (imgNew) *imgNew = NULL;
  if (!d || !width || !height) return d ? E_PARAMETER : E_NOINTERFACE;
  switch (action) {
  case IR_GET: *width = ImageWidth(img), *height = ImageHeight(img); return 0;
  case IR_VALIDATE: clamp(d->nodemap, "Width", width), clamp(d->nodemap, "Height", height); return 0;
  case IR_SET:
    if ((r = set_int(d->nodemap, "Width", *width)) < 0 || (r = set_int(d->nodemap, "Height", *height)) < 0) return r;
    /* fall through */
  case IR_RESET:
    if (!imgNew) return E_PARAMETER;
    return (*imgNew = dev_image(d)) ? 0 : E_MEMORY;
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

int CS2GetNumPorts(void *img, int *n) {
  if (!dev_of(img)) return E_NOINTERFACE;
  *n = 1;
  return 0;
}

int CS2GetCamPort(void *img, int *port) {
  if (!dev_of(img)) return E_NOINTERFACE;
  *port = 0;
  return 0;
}

int CS2SetCamPort(void *img, int port, int imgToWait, void **imgNew) {
  Dev *d = dev_of(img);
  *imgNew = NULL;
  if (!d) return E_NOINTERFACE;
  if (port != 0) return E_CAMERAPORT;
  return (*imgNew = dev_image(d)) ? 0 : E_MEMORY;
}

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
  int r = acq_wait(d, timeout, 1, &frame);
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

/* Stand-in, not the vendor runtime: libCVWebStreaming.so stands in for the native web streaming
 * library "CVWebStreaming" behind the WebStreamingLib P/Invoke class (Evtetix.Cvb WebStreaming), as a
 * small working replacement without the browser protocol. A server listens on the address and port
 * it is given (TCP, IPv4 or IPv6), accepts clients on its own thread and counts those connected (a
 * client that closes is dropped; what clients send is read and ignored). Each image sent is
 * converted by the server's converter and sent to every connected client as one message: its
 * length (4 bytes, little endian) and the converted bytes. Converters: raw, width, height, number
 * of planes and the data type (4 bytes each, little endian), then the pixels line by line, the
 * planes of a pixel after each other, in their own bytes; RGBA, width and height, then 4 bytes a
 * pixel (grey repeated or planes 0-2, values clamped to 0-255, alpha 255); JPEG, a JFIF file made
 * by Debian's libjpeg from the grey or RGB image, every scale-th pixel of every scale-th line
 * (Scale 1-16, default 1) at Quality 1-100 (default 75). SendSync has sent the message when it
 * returns; SendAsync converts at once and the server's thread sends it. A client that does not
 * take a message within 5 s is dropped. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <math.h>
#include <netdb.h>
#include <poll.h>
#include <setjmp.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>
#include <jpeglib.h>
#include "cvobject.h"
#include "cvcimg.h"

enum { CONV_RAW, CONV_RGBA, CONV_JPEG, PROP_SCALE = 0, PROP_QUALITY = 1, PROP_CONNECTIONS = 0, MAX_CLIENTS = 256 };

typedef struct { CvObject obj; int type; int64_t prop[2]; } Converter;
typedef struct Msg { struct Msg *next; uint8_t *data; size_t size; } Msg;
typedef struct {
  CvObject obj;
  Converter *conv;
  int listener, wake[2], stop;
  int clients[MAX_CLIENTS], nclients;
  Msg *queue;
  pthread_t thread;
  pthread_mutex_t lock;
} Server;

static void convDestroy(CvObject *o) { free(o); }
static void serverDestroy(CvObject *o);
static void *as(void *h, void (*destroy)(CvObject *), const char *what) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == destroy) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no web streaming %s", h, what);
  return NULL;
}

/* ---- converters ---- */

int CVWSCreateConverter(int type, void **converter) {
  if (!converter) return CvStubSetError(E_PARAMETER, "no converter address");
  if (type < CONV_RAW || type > CONV_JPEG) return CvStubSetError(E_PARAMETER, "unknown converter type %d", type);
  Converter *c = cvobj_alloc(sizeof(Converter), CVOBJ_KIND_OTHER, convDestroy);
  if (!c) return CvStubSetError(E_MEMORY, "out of memory");
  c->type = type, c->prop[PROP_SCALE] = 1, c->prop[PROP_QUALITY] = 75;
  *converter = c;
  return 0;
}

/* the property of a JPEG converter, else NULL with an error */
static int64_t *jpegProperty(void *converter, int property) {
  Converter *c = as(converter, convDestroy, "converter");
  if (!c) return NULL;
  if (c->type != CONV_JPEG) return CvStubSetError(E_NOTSUPPORTED, "only a JPEG converter has properties"), NULL;
  if (property != PROP_SCALE && property != PROP_QUALITY) return CvStubSetError(E_PARAMETER, "no property %d", property), NULL;
  return &c->prop[property];
}

int CVWSSetPropertyAsInteger(void *converter, int property, int64_t value) {
  int64_t *p = jpegProperty(converter, property);
  if (!p) return CvStubGetError(NULL);
  if (value < 1 || value > (property == PROP_SCALE ? 16 : 100))
    return CvStubSetError(E_PARAMETER, "value %lld out of range for property %d", (long long)value, property);
  *p = value;
  return 0;
}

int CVWSGetPropertyAsInteger(void *converter, int property, int64_t *value) {
  int64_t *p = jpegProperty(converter, property);
  if (!p) return CvStubGetError(NULL);
  if (!value) return CvStubSetError(E_PARAMETER, "no value address");
  *value = *p;
  return 0;
}

/* ---- conversion into a message (4 bytes reserved for its length) ---- */

typedef struct { int np, dt[3]; uint8_t *base[3]; CvVpaEntry *vpat[3]; } Pixels;
static void pixels(void *img, Pixels *p) {
  p->np = ImageDimension(img);
  for (int i = 0; i < 3; i++) {
    int q = p->np >= 3 ? i : 0;
    GetImageVPA(img, q, (void **)&p->base[i], (void **)&p->vpat[i]), p->dt[i] = ImageDatatype(img, q);
  }
}
/* the pixel of plane 0-2 (plane 0 for all in a grey image) as a byte, clamped */
static uint8_t byteOf(const Pixels *p, int plane, int x, int y) {
  const uint8_t *a = p->base[plane] + p->vpat[plane][x].x + p->vpat[plane][y].y;
  return lround(fmin(255, fmax(0, CvStubReadPixel(a, p->dt[plane]))));
}
static void le32(uint8_t *b, uint32_t v) { for (int i = 0; i < 4; i++) b[i] = v >> 8 * i; }

/* a message of n bytes after the length */
static uint8_t *message(size_t n, uint8_t **msg, size_t *size) {
  if (!(*msg = malloc(4 + n))) return CvStubSetError(E_MEMORY, "out of memory"), NULL;
  *size = 4 + n;
  return *msg + 4;
}

static int rawMessage(void *img, uint8_t **msg, size_t *size) {
  int w = ImageWidth(img), h = ImageHeight(img), np = ImageDimension(img), bytes[np];
  uint8_t *base[np];
  CvVpaEntry *vpat[np];
  size_t px = 0;
  for (int i = 0; i < np; i++)
    GetImageVPA(img, i, (void **)&base[i], (void **)&vpat[i]), px += bytes[i] = BytesPerPixel(ImageDatatype(img, i));
  uint8_t *o = message(16 + px * w * h, msg, size);
  if (!o) return E_MEMORY;
  le32(o, w), le32(o + 4, h), le32(o + 8, np), le32(o + 12, ImageDatatype(img, 0)), o += 16;
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++)
      for (int i = 0; i < np; i++) memcpy(o, base[i] + vpat[i][x].x + vpat[i][y].y, bytes[i]), o += bytes[i];
  return 0;
}

static int rgbaMessage(void *img, uint8_t **msg, size_t *size) {
  int w = ImageWidth(img), h = ImageHeight(img);
  Pixels p;
  pixels(img, &p);
  uint8_t *o = message(8 + 4 * (size_t)w * h, msg, size);
  if (!o) return E_MEMORY;
  le32(o, w), le32(o + 4, h), o += 8;
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++, *o++ = 255)
      for (int c = 0; c < 3; c++) *o++ = byteOf(&p, c, x, y);
  return 0;
}

typedef struct { struct jpeg_error_mgr mgr; jmp_buf back; } JpegError;
static void jpegFailed(j_common_ptr c) { longjmp(((JpegError *)c->err)->back, 1); }

static int jpegMessage(void *img, const Converter *conv, uint8_t **msg, size_t *size) {
  int s = conv->prop[PROP_SCALE], w = (ImageWidth(img) + s - 1) / s, h = (ImageHeight(img) + s - 1) / s;
  Pixels p;
  pixels(img, &p);
  int nc = p.np >= 3 ? 3 : 1;
  struct jpeg_compress_struct c;
  JpegError err;
  unsigned char *out = NULL;
  unsigned long n = 0;
  JSAMPLE *line = malloc((size_t)w * nc);
  if (!line) return CvStubSetError(E_MEMORY, "out of memory");
  c.err = jpeg_std_error(&err.mgr), err.mgr.error_exit = jpegFailed;
  if (setjmp(err.back)) {
    char text[JMSG_LENGTH_MAX];
    err.mgr.format_message((j_common_ptr)&c, text);
    jpeg_destroy_compress(&c), free(line), free(out);
    return CvStubSetError(E_ERROR, "libjpeg: %s", text);
  }
  jpeg_create_compress(&c);
  jpeg_mem_dest(&c, &out, &n);
  c.image_width = w, c.image_height = h, c.input_components = nc, c.in_color_space = nc == 3 ? JCS_RGB : JCS_GRAYSCALE;
  jpeg_set_defaults(&c);
  jpeg_set_quality(&c, conv->prop[PROP_QUALITY], TRUE);
  jpeg_start_compress(&c, TRUE);
  for (int y = 0; y < h; y++) {
    for (int x = 0; x < w; x++)
      for (int k = 0; k < nc; k++) line[x * nc + k] = byteOf(&p, k, x * s, y * s);
    jpeg_write_scanlines(&c, &line, 1);
  }
  jpeg_finish_compress(&c);
  jpeg_destroy_compress(&c);
  free(line);
  uint8_t *o = message(n, msg, size);
  if (o) memcpy(o, out, n);
  free(out);
  return o ? 0 : E_MEMORY;
}

static int convert(const Converter *conv, void *img, uint8_t **msg, size_t *size) {
  if (!IsImage(img)) return CvStubSetError(E_NOIMAGE, "%p is no image", img);
  int r = conv->type == CONV_RAW ? rawMessage(img, msg, size) : conv->type == CONV_RGBA ? rgbaMessage(img, msg, size)
        : jpegMessage(img, conv, msg, size);
  if (!r) le32(*msg, *size - 4);
  return r;
}

/* ---- the server ---- */

/* sends the message to every client; one that fails is shut down, and the server's thread drops it */
static void sendAll(Server *s, const uint8_t *m, size_t n) {
  for (int i = 0; i < s->nclients; i++)
    for (size_t done = 0; done < n;) {
      ssize_t k = send(s->clients[i], m + done, n - done, MSG_NOSIGNAL);
      if (k > 0) done += k;
      else if (errno != EINTR) {
        shutdown(s->clients[i], SHUT_RDWR);
        break;
      }
    }
}

/* the server's thread: sends the queued messages, accepts clients, drops those that closed */
static void *serve(void *arg) {
  Server *s = arg;
  struct pollfd fds[2 + MAX_CLIENTS];
  char buf[4096];
  for (;;) {
    pthread_mutex_lock(&s->lock);
    for (Msg *m = s->queue, *next; m; m = next) next = m->next, sendAll(s, m->data, m->size), free(m->data), free(m);
    s->queue = NULL;
    int n = s->nclients, stop = s->stop;
    fds[0] = (struct pollfd){.fd = s->wake[0], .events = POLLIN};
    fds[1] = (struct pollfd){.fd = s->listener, .events = POLLIN};
    for (int i = 0; i < n; i++) fds[2 + i] = (struct pollfd){.fd = s->clients[i], .events = POLLIN};
    pthread_mutex_unlock(&s->lock);
    if (stop) return NULL;
    if (poll(fds, 2 + n, -1) < 0) continue;
    if (fds[0].revents) while (read(s->wake[0], buf, sizeof buf) > 0) {}
    pthread_mutex_lock(&s->lock);
    for (int i = n - 1; i >= 0; i--) { /* only this thread changes the list */
      ssize_t k = fds[2 + i].revents ? recv(s->clients[i], buf, sizeof buf, MSG_DONTWAIT) : 1;
      if (k == 0 || (k < 0 && errno != EAGAIN && errno != EINTR)) close(s->clients[i]), s->clients[i] = s->clients[--s->nclients];
    }
    int c = fds[1].revents & POLLIN ? accept4(s->listener, NULL, NULL, SOCK_CLOEXEC) : -1;
    struct timeval limit = {5, 0};
    if (c >= 0 && s->nclients < MAX_CLIENTS && !setsockopt(c, SOL_SOCKET, SO_SNDTIMEO, &limit, sizeof limit))
      s->clients[s->nclients++] = c;
    else if (c >= 0) close(c);
    pthread_mutex_unlock(&s->lock);
  }
}

static void closeAll(Server *s) {
  for (int i = 0; i < s->nclients; i++) close(s->clients[i]);
  for (int i = 0; i < 2; i++) if (s->wake[i] >= 0) close(s->wake[i]);
  if (s->listener >= 0) close(s->listener);
  pthread_mutex_destroy(&s->lock);
  free(s);
}
static void serverDestroy(CvObject *o) {
  Server *s = (Server *)o;
  pthread_mutex_lock(&s->lock);
  s->stop = 1;
  pthread_mutex_unlock(&s->lock);
  if (write(s->wake[1], "", 1) < 0) {} /* the thread wakes in any case: the pipe is not empty */
  pthread_join(s->thread, NULL);
  cvobj_release(s->conv);
  closeAll(s);
}

/* binds and listens on the numeric address and port, and starts the server's thread */
static int start(Server *s, const char *address, int port) {
  struct addrinfo hints = {.ai_flags = AI_NUMERICHOST | AI_NUMERICSERV | AI_PASSIVE, .ai_socktype = SOCK_STREAM}, *ai;
  char service[8];
  snprintf(service, sizeof service, "%d", port);
  int e = getaddrinfo(address, service, &hints, &ai), one = 1;
  if (e) return CvStubSetError(E_PARAMETER, "address %s port %d: %s", address, port, gai_strerror(e));
  s->listener = socket(ai->ai_family, SOCK_STREAM | SOCK_CLOEXEC, 0);
  e = s->listener < 0 || setsockopt(s->listener, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one) ||
      bind(s->listener, ai->ai_addr, ai->ai_addrlen) || listen(s->listener, 16) || pipe2(s->wake, O_CLOEXEC | O_NONBLOCK);
  freeaddrinfo(ai);
  if (e) return CvStubSetError(E_ERROR, "cannot listen on %s port %d: %s", address, port, strerror(errno));
  return (e = pthread_create(&s->thread, NULL, serve, s)) ? CvStubSetError(E_ERROR, "no thread: %s", strerror(e)) : 0;
}

int CVWSCreateServer(const char *address, int port, void *converter, void **server) {
  Converter *c = as(converter, convDestroy, "converter");
  if (!c) return E_WRONGOBJ;
  if (!address || !server) return CvStubSetError(E_PARAMETER, "no address or server address");
  if (port < 0 || port > 65535) return CvStubSetError(E_PARAMETER, "port %d out of range", port);
  Server *s = cvobj_alloc(sizeof(Server), CVOBJ_KIND_OTHER, serverDestroy);
  if (!s) return CvStubSetError(E_MEMORY, "out of memory");
  s->listener = s->wake[0] = s->wake[1] = -1;
  pthread_mutex_init(&s->lock, NULL);
  int r = start(s, address, port);
  if (r) return closeAll(s), r;
  cvobj_share(c);
  s->conv = c, *server = s;
  return 0;
}

int CVWSServerGetPropertyAsInteger(void *server, int property, int64_t *value) {
  Server *s = as(server, serverDestroy, "server");
  if (!s) return E_WRONGOBJ;
  if (!value) return CvStubSetError(E_PARAMETER, "no value address");
  if (property != PROP_CONNECTIONS) return CvStubSetError(E_PARAMETER, "no server property %d", property);
  pthread_mutex_lock(&s->lock);
  *value = s->nclients;
  pthread_mutex_unlock(&s->lock);
  return 0;
}

/* converts the image now; sends it now (sync) or queues it for the server's thread */
static int sendImage(void *server, void *image, int async) {
  Server *s = as(server, serverDestroy, "server");
  if (!s) return E_WRONGOBJ;
  uint8_t *m;
  size_t n;
  int r = convert(s->conv, image, &m, &n);
  Msg *q = !r && async ? malloc(sizeof *q) : NULL;
  if (r || (async && !q)) return free(q), r ? r : (free(m), CvStubSetError(E_MEMORY, "out of memory"));
  pthread_mutex_lock(&s->lock);
  if (async) {
    Msg **t = &s->queue;
    while (*t) t = &(*t)->next;
    *t = q, *q = (Msg){NULL, m, n};
  } else sendAll(s, m, n);
  pthread_mutex_unlock(&s->lock);
  if (!async) free(m);
  else if (write(s->wake[1], "", 1) < 0) {} /* a full pipe wakes the thread as well */
  return 0;
}

int CVWSStreamingSyncSendImage(void *server, void *image) { return sendImage(server, image, 0); }
int CVWSStreamingAsyncSendImage(void *server, void *image) { return sendImage(server, image, 1); }

/* Stand-in, not the vendor runtime: libCVTelemetry.so stands in for the native telemetry library
 * "CVTelemetry" behind the TelemetryLib P/Invoke class (Evtetix.Cvb.Telemetry). A plain stand-in: no exporter. It
 * keeps modules (name, version), spans (name, random trace and span IDs, parent, start and end
 * times, status) and logs (level, message, time sent), each with the attributes stored on it, and
 * writes every finished span (SpanEnd) and sent log (SendLog) as one JSON line appended to the file
 * that the environment variable CVTELEMETRY_FILE names when the module is got. A module got with it
 * set has tracing and logging on from level Debug; without it, both off, and nothing is written. A
 * span started while another of the thread is open is its child; PropagateContext sets the thread's
 * current trace and span, the parent of the next span; logs name the thread's current span. Times
 * are nanoseconds since 1970. Handles are CvObjects released by ReleaseObject. */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/random.h>
#include <time.h>
#include "cvobject.h"
#include "cvcimg.h"

enum { ON = 1, OFF = 2, ATTR_STRING = 1, ATTR_BOOL, ATTR_INT64, ATTR_DOUBLE };
static const char *const levels[] = {"Debug", "Info", "Warning", "Error", "Fatal"};
static const char *const statuses[] = {"Unset", "Ok", "Error"};

typedef struct { uint8_t trace[16], span[8]; } Ids;          /* the managed Context */
typedef struct { int tracing, logging, level; } ModuleConfig;
typedef struct { const char *name; int type; const void *data; } Attribute;

typedef struct { CvObject obj; char *name, *version, *path; } Module;
typedef struct { CvObject obj; Module *module; char *attrs; } Map; /* attrs: JSON members */
typedef struct { Map map; char *name; Ids ids, parent; int hasParent; int64_t start; } Span;
typedef struct { Map map; int level; } Log;

static __thread Ids current;    /* the thread's open span or propagated context */
static __thread int hasCurrent;
static pthread_mutex_t fileLock = PTHREAD_MUTEX_INITIALIZER;

static int64_t now(void) {
  struct timespec t;
  clock_gettime(CLOCK_REALTIME, &t);
  return t.tv_sec * 1000000000LL + t.tv_nsec;
}

/* ---- objects ---- */

static void moduleDestroy(CvObject *o) {
  Module *m = (Module *)o;
  free(m->name), free(m->version), free(m->path), free(m);
}
static void mapFree(Map *m) { cvobj_release(m->module), free(m->attrs); }
static void spanDestroy(CvObject *o) { mapFree((Map *)o), free(((Span *)o)->name), free(o); }
static void logDestroy(CvObject *o) { mapFree((Map *)o), free(o); }

static void *as(void *h, void (*destroy)(CvObject *), void (*or)(CvObject *), const char *what) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && (((CvObject *)h)->destroy == destroy || ((CvObject *)h)->destroy == or)) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no telemetry %s", h, what);
  return NULL;
}

static void *newMap(size_t size, void (*destroy)(CvObject *), Module *m) {
  Map *p = cvobj_alloc(size, CVOBJ_KIND_OTHER, destroy);
  if (!p) return CvStubSetError(E_MEMORY, "out of memory"), NULL;
  cvobj_share(m);
  p->module = m;
  return p;
}

/* ---- lines ---- */

static void jstr(FILE *f, const char *s) {
  fputc('"', f);
  for (; s && *s; s++)
    if (*s == '"' || *s == '\\') fprintf(f, "\\%c", *s);
    else if ((unsigned char)*s < 32) fprintf(f, "\\u%04x", *s);
    else fputc(*s, f);
  fputc('"', f);
}
static void hex(FILE *f, const char *key, const uint8_t *b, int n) {
  fprintf(f, ",\"%s\":\"", key);
  for (int i = 0; i < n; i++) fprintf(f, "%02x", b[i]);
  fputc('"', f);
}

/* starts a line in a memory stream: its kind and module */
static FILE *line(char **text, size_t *len, const char *kind, Module *m) {
  FILE *f = open_memstream(text, len);
  fprintf(f, "{\"kind\":\"%s\",\"module\":", kind), jstr(f, m->name);
  fputs(",\"version\":", f), jstr(f, m->version);
  return f;
}
/* ends it with the message and attributes and appends it to the module's file */
static void emit(FILE *f, char **text, Map *m, const char *message) {
  fputs(",\"message\":", f), jstr(f, message);
  fprintf(f, ",\"attributes\":{%s}}\n", m->attrs ? m->attrs : "");
  fclose(f);
  pthread_mutex_lock(&fileLock);
  FILE *out = fopen(m->module->path, "a");
  if (out) fputs(*text, out), fclose(out);
  pthread_mutex_unlock(&fileLock);
  free(*text);
}

/* ---- entry points ---- */

void CVTGetModule(const char *name, const char *version, void **module, ModuleConfig *config) {
  const char *path = getenv("CVTELEMETRY_FILE");
  if (!module || !config) {
    CvStubSetError(E_PARAMETER, "no module or configuration address");
    return;
  }
  Module *m = cvobj_alloc(sizeof(Module), CVOBJ_KIND_OTHER, moduleDestroy);
  if (!m) CvStubSetError(E_MEMORY, "out of memory");
  else {
    m->name = strdup(name ? name : ""), m->version = strdup(version ? version : "");
    m->path = path && *path ? strdup(path) : NULL;
  }
  int on = m && m->path ? ON : OFF; /* tracing and logging */
  *module = m, *config = (ModuleConfig){on, on, 0};
}

void CVTPropagateContext(const Ids *ids) {
  static const Ids none;
  hasCurrent = ids && memcmp(ids->trace, none.trace, sizeof none.trace);
  if (hasCurrent) current = *ids;
}

void CVTModuleStartSpan(void *module, const char *name, void **span) {
  Module *m = as(module, moduleDestroy, NULL, "module");
  if (!span) {
    CvStubSetError(E_PARAMETER, "no span address");
    return;
  }
  Span *s = m ? newMap(sizeof(Span), spanDestroy, m) : NULL;
  if (s) {
    s->name = strdup(name ? name : ""), s->start = now(), s->hasParent = hasCurrent;
    if (hasCurrent) s->parent = current, memcpy(s->ids.trace, current.trace, sizeof current.trace);
    else getrandom(s->ids.trace, sizeof s->ids.trace, 0);
    getrandom(s->ids.span, sizeof s->ids.span, 0);
    current = s->ids, hasCurrent = 1;
  }
  *span = s;
}

void CVTSpanEnd(void *span, int status, const char *message) {
  Span *s = as(span, spanDestroy, NULL, "span");
  if (!s) return;
  if (status < 0 || status > 2) {
    CvStubSetError(E_PARAMETER, "unknown span status %d", status);
    return;
  }
  if (!memcmp(&current, &s->ids, sizeof current)) current = s->parent, hasCurrent = s->hasParent;
  if (!s->map.module->path) return;
  char *text;
  size_t len;
  FILE *f = line(&text, &len, "span", s->map.module);
  fputs(",\"name\":", f), jstr(f, s->name);
  hex(f, "trace", s->ids.trace, 16), hex(f, "span", s->ids.span, 8);
  if (s->hasParent) hex(f, "parent", s->parent.span, 8);
  fprintf(f, ",\"start\":%lld,\"end\":%lld,\"status\":\"%s\"", (long long)s->start, (long long)now(), statuses[status]);
  emit(f, &text, &s->map, message);
}

void CVTCreateLog(void *module, int level, void **log) {
  Module *m = as(module, moduleDestroy, NULL, "module");
  Log *l = NULL;
  if (!log) {
    CvStubSetError(E_PARAMETER, "no log address");
    return;
  }
  if (m && (level < 0 || level > 4)) CvStubSetError(E_PARAMETER, "unknown log level %d", level);
  else if (m && (l = newMap(sizeof(Log), logDestroy, m))) l->level = level;
  *log = l;
}

void CVTSendLog(void *log, const char *message) {
  Log *l = as(log, logDestroy, NULL, "log");
  if (!l || !l->map.module->path) return;
  char *text;
  size_t len;
  FILE *f = line(&text, &len, "log", l->map.module);
  fprintf(f, ",\"level\":\"%s\",\"time\":%lld", levels[l->level], (long long)now());
  if (hasCurrent) hex(f, "trace", current.trace, 16), hex(f, "span", current.span, 8);
  emit(f, &text, &l->map, message);
}

/* appends the attributes to the log's or span's JSON members */
void CVTAttributeMapStore(void *map, const Attribute *attributes, size_t count) {
  Map *m = as(map, spanDestroy, logDestroy, "log or span");
  if (!m) return;
  if (count && !attributes) {
    CvStubSetError(E_PARAMETER, "no attributes");
    return;
  }
  char *text;
  size_t len;
  FILE *f = open_memstream(&text, &len);
  fputs(m->attrs ? m->attrs : "", f);
  for (size_t i = 0; i < count; i++) {
    const Attribute *a = &attributes[i];
    double d;
    int64_t v;
    fputs(ftell(f) ? "," : "", f), jstr(f, a->name), fputc(':', f);
    switch (a->data ? a->type : 0) {
    case ATTR_STRING: jstr(f, a->data); break;
    case ATTR_BOOL: fputs(*(const uint8_t *)a->data ? "true" : "false", f); break;
    case ATTR_INT64: memcpy(&v, a->data, 8), fprintf(f, "%lld", (long long)v); break;
    case ATTR_DOUBLE: memcpy(&d, a->data, 8), fprintf(f, isfinite(d) ? "%.17g" : "\"%g\"", d); break;
    default: fputs("null", f);
    }
  }
  fclose(f);
  free(m->attrs), m->attrs = text;
}

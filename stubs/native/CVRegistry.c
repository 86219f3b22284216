/* Stand-in, not the vendor runtime: libCVRegistry.so stands in for the native GenICam XML file
 * registry "CVRegistry" behind EditBindings' CVRegistryLib. The database is a folder: the
 * environment variable CVREGISTRY_DIR, else ~/.evtetix/registry. An XML file added to it is copied
 * in as <UID>.xml, its UID made of the vendor, model and version in its RegisterDescription header
 * (read with libxml2); bindings (device serial number -> file UID) and links (device version ->
 * file UID) are kept in their order in registry.index (a small XML text file, rewritten on every
 * change), so they last from run to run. Handles are CvObjects (cvobject.h) freed by libCVCImg's
 * ReleaseObject; a binding or link handle is a copy of its entry. The last error goes through
 * CvStubSetError (cvcimg.h). Strings are Ansi char*, zero-terminated (the lengths passed in are
 * not needed); outputs use size-then-fill: a NULL buffer only reports the size (characters
 * including the terminating zero). */
#include <errno.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <sys/stat.h>
#include <libxml/parser.h>
#include <libxml/tree.h>
#include "cvobject.h"
#include "cvcimg.h"

/* the fields of a binding (BindingParam) and of a link (LinkParam), in their order */
enum { NFIELD = 6, FIELD_FILEID = 4 };
static const char *const fieldNames[2][NFIELD] = {
  {"TLType", "TLModule", "DeviceModel", "DeviceVendor", "FileID", "DeviceUID"},
  {"TLType", "TLModule", "DeviceModel", "DeviceVendor", "FileID", "DeviceVersion"}};
/* FileParam */
enum { F_REGISTERED, F_UID, F_TYPE, F_NAME, F_VMAJOR, F_VMINOR, F_VSUB, F_NAMESPACE, F_SMAJOR, F_SMINOR,
       F_VENDOR, F_MODEL, F_INUSE, F_COUNT };

typedef struct { int link; char *f[NFIELD]; } Rec;
typedef struct { CvObject obj; char *dir; Rec *recs; int n; } Db;
typedef struct { CvObject obj; Db *db; Rec rec; } Entry;
typedef struct { CvObject obj; Db *db; char *path; char *v[F_COUNT]; } File;

static void freeRec(Rec *r) { for (int i = 0; i < NFIELD; i++) free(r->f[i]); }
static void dbDestroy(CvObject *o) {
  Db *db = (Db *)o;
  for (int i = 0; i < db->n; i++) freeRec(&db->recs[i]);
  free(db->recs); free(db->dir); free(db);
}
static void entryDestroy(CvObject *o) {
  Entry *e = (Entry *)o;
  freeRec(&e->rec); cvobj_release(e->db); free(e);
}
static void fileDestroy(CvObject *o) {
  File *f = (File *)o;
  for (int i = 0; i < F_COUNT; i++) free(f->v[i]);
  free(f->path); cvobj_release(f->db); free(f);
}
/* the handle as the object that `destroy` frees, else NULL with an error */
static void *as(void *h, void (*destroy)(CvObject *)) {
  if (cvobj_is(h, CVOBJ_KIND_REGISTRY) && ((CvObject *)h)->destroy == destroy) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no registry %s", h,
                 destroy == dbDestroy ? "database" : destroy == fileDestroy ? "file" : "entry");
  return NULL;
}

/* CvStubPutA, but a buffer too small is an error (as CVRegistryLib documents) */
static int put(const char *s, char *buf, intptr_t *size) {
  intptr_t k = (intptr_t)strlen(s) + 1;
  if (!size) return CvStubSetError(E_PARAMETER, "no size given");
  if (buf && *size < k)
    return *size = k, CvStubSetError(E_PARAMETER, "buffer too small: %ld characters needed", (long)k);
  return CvStubPutA(s, buf, size);
}

/* <dir>/<name><ext>; the caller frees it */
static char *dbPath(Db *db, const char *name, const char *ext) {
  char *p = malloc(strlen(db->dir) + strlen(name) + strlen(ext) + 2);
  return sprintf(p, "%s/%s%s", db->dir, name, ext), p;
}

static int save(Db *db) {
  xmlDoc *doc = xmlNewDoc((const xmlChar *)"1.0");
  xmlNode *root = xmlNewNode(NULL, (const xmlChar *)"registry");
  xmlDocSetRootElement(doc, root);
  for (int i = 0; i < db->n; i++) {
    Rec *r = &db->recs[i];
    xmlNode *c = xmlNewChild(root, NULL, (const xmlChar *)(r->link ? "link" : "binding"), NULL);
    for (int j = 0; j < NFIELD; j++) xmlSetProp(c, (const xmlChar *)fieldNames[r->link][j], (const xmlChar *)r->f[j]);
  }
  char *p = dbPath(db, "registry", ".index");
  int ok = xmlSaveFormatFileEnc(p, doc, "UTF-8", 1) >= 0;
  if (!ok) CvStubSetError(E_FILEIO, "cannot write %s", p);
  xmlFreeDoc(doc); free(p);
  return ok ? 0 : E_FILEIO;
}

static void load(Db *db) {
  char *p = dbPath(db, "registry", ".index");
  xmlDoc *doc = xmlReadFile(p, NULL, XML_PARSE_NONET | XML_PARSE_NOERROR | XML_PARSE_NOWARNING);
  xmlNode *root = doc ? xmlDocGetRootElement(doc) : NULL;
  for (xmlNode *c = root ? root->children : NULL; c; c = c->next) {
    if (c->type != XML_ELEMENT_NODE) continue;
    db->recs = realloc(db->recs, (db->n + 1) * sizeof(Rec));
    Rec *r = &db->recs[db->n++];
    r->link = !strcmp((const char *)c->name, "link");
    for (int j = 0; j < NFIELD; j++) {
      xmlChar *v = xmlGetProp(c, (const xmlChar *)fieldNames[r->link][j]);
      r->f[j] = strdup(v ? (char *)v : "");
      xmlFree(v);
    }
  }
  xmlFreeDoc(doc); free(p);
}

void *CVROpenDatabase(void) {
  const char *env = getenv("CVREGISTRY_DIR"), *home = getenv("HOME");
  char dir[PATH_MAX], full[PATH_MAX];
  if (env && *env) snprintf(dir, sizeof dir, "%s", env);
  else snprintf(dir, sizeof dir, "%s/.evtetix/registry", home ? home : ".");
  for (char *s = dir + 1; *s; s++) if (*s == '/') { *s = 0; mkdir(dir, 0777); *s = '/'; }
  if ((mkdir(dir, 0777) && errno != EEXIST) || !realpath(dir, full)) {
    CvStubSetError(E_FILEIO, "cannot create the registry folder %s: %s", dir, strerror(errno));
    return NULL;
  }
  Db *db = cvobj_alloc(sizeof(Db), CVOBJ_KIND_REGISTRY, dbDestroy);
  db->dir = strdup(full);
  load(db);
  return db;
}

/* ---- bindings and links ---- */

/* position in db->recs of the index-th binding (link = 0) or link (link = 1), else -1 */
static int nth(Db *db, int link, int64_t index) {
  for (int i = 0; i < db->n; i++) if (db->recs[i].link == link && index-- == 0) return i;
  return -1;
}

static int count(void *hDB, int link) {
  Db *db = as(hDB, dbDestroy);
  if (!db) return E_WRONGOBJ;
  int c = 0;
  for (int i = 0; i < db->n; i++) c += db->recs[i].link == link;
  return c;
}
int CVRBindingCount(void *hDB) { return count(hDB, 0); }
int CVRLinkCount(void *hDB) { return count(hDB, 1); }

static Entry *newEntry(Db *db, const Rec *r) {
  Entry *e = cvobj_alloc(sizeof(Entry), CVOBJ_KIND_REGISTRY, entryDestroy);
  e->rec.link = r->link;
  for (int i = 0; i < NFIELD; i++) e->rec.f[i] = strdup(r->f[i]);
  cvobj_share(db);
  e->db = db;
  return e;
}

static void *get(void *hDB, int link, int64_t index) {
  Db *db = as(hDB, dbDestroy);
  int i = db ? nth(db, link, index) : -1;
  if (db && i < 0) CvStubSetError(E_INDEX, "there is no %s #%lld", link ? "link" : "binding", (long long)index);
  return i < 0 ? NULL : newEntry(db, &db->recs[i]);
}
void *CVRBindingGet(void *hDB, int64_t index) { return get(hDB, 0, index); }
void *CVRLinkGet(void *hDB, int64_t index) { return get(hDB, 1, index); }

/* last: the device serial number (binding) or device version (link) */
static void *create(void *hDB, int link, const char *tlType, const char *moduleType, const char *vendor,
                    const char *model, const char *last, void *fileHandle) {
  Db *db = as(hDB, dbDestroy);
  File *f = db ? as(fileHandle, fileDestroy) : NULL;
  if (!f) return NULL;
  if (!tlType || !moduleType || !vendor || !model || !last) {
    CvStubSetError(E_PARAMETER, "a %s needs TL type, module, vendor, model and %s", link ? "link" : "binding",
                   link ? "device version" : "device UID");
    return NULL;
  }
  const char *v[NFIELD] = {tlType, moduleType, model, vendor, f->v[F_UID], last};
  db->recs = realloc(db->recs, (db->n + 1) * sizeof(Rec));
  Rec *r = &db->recs[db->n++];
  r->link = link;
  for (int i = 0; i < NFIELD; i++) r->f[i] = strdup(v[i]);
  if (save(db) < 0) { freeRec(&db->recs[--db->n]); return NULL; }
  return newEntry(db, &db->recs[db->n - 1]);
}
void *CVRCreateBinding(void *hDB, const char *tlType, intptr_t tlTypeLength, const char *moduleType,
                       intptr_t moduleTypeLength, const char *vendor, intptr_t vendorLength, const char *model,
                       intptr_t modelLength, const char *uid, intptr_t uidLength, void *fileHandle) {
  return create(hDB, 0, tlType, moduleType, vendor, model, uid, fileHandle);
}
void *CVRCreateLink(void *hDB, const char *tlType, intptr_t tlTypeLength, const char *moduleType,
                    intptr_t moduleTypeLength, const char *vendor, intptr_t vendorLength, const char *model,
                    intptr_t modelLength, const char *version, intptr_t versionLength, void *fileHandle) {
  return create(hDB, 1, tlType, moduleType, vendor, model, version, fileHandle);
}

/* removes the (first) entry equal to the handle's copy */
static int del(void *h, int link) {
  Entry *e = as(h, entryDestroy);
  if (!e) return E_WRONGOBJ;
  Db *db = e->db;
  for (int i = 0; i < db->n; i++) {
    Rec *r = &db->recs[i];
    int same = r->link == link;
    for (int j = 0; same && j < NFIELD; j++) same = !strcmp(r->f[j], e->rec.f[j]);
    if (!same) continue;
    Rec old = *r;
    memmove(r, r + 1, (db->n - i - 1) * sizeof(Rec));
    db->n--;
    int res = save(db);
    if (res < 0) { memmove(r + 1, r, (db->n++ - i) * sizeof(Rec)); *r = old; return res; }
    freeRec(&old);
    return 0;
  }
  return CvStubSetError(E_NOTPRESENT, "the %s is no longer in the registry", link ? "link" : "binding");
}
int CVRBindingDelete(void *hBinding) { return del(hBinding, 0); }
int CVRLinkDelete(void *hLink) { return del(hLink, 1); }

static int entryParam(void *h, int link, int param, char *value, intptr_t *valueLength) {
  Entry *e = as(h, entryDestroy);
  if (!e) return E_WRONGOBJ;
  if (e->rec.link != link || param < 0 || param >= NFIELD)
    return CvStubSetError(E_PARAMETER, "no %s parameter %d", link ? "link" : "binding", param);
  return put(e->rec.f[param], value, valueLength);
}
int CVRBindingGetParamAsString(void *hBinding, int param, char *value, intptr_t *valueLength) {
  return entryParam(hBinding, 0, param, value, valueLength);
}
int CVRLinkGetParamAsString(void *hLink, int param, char *value, intptr_t *valueLength) {
  return entryParam(hLink, 1, param, value, valueLength);
}

/* ---- files ---- */

/* reads the RegisterDescription header of an XML file into v (FileParam slots) */
static int readHeader(const char *path, char **v) {
  static const struct { int p; const char *a, *def; } attrs[] = {
    {F_VENDOR, "VendorName", ""}, {F_MODEL, "ModelName", ""}, {F_VMAJOR, "MajorVersion", "0"},
    {F_VMINOR, "MinorVersion", "0"}, {F_VSUB, "SubMinorVersion", "0"}, {F_NAMESPACE, "StandardNameSpace", ""},
    {F_SMAJOR, "SchemaMajorVersion", "0"}, {F_SMINOR, "SchemaMinorVersion", "0"}};
  FILE *fp = fopen(path, "rb");
  if (!fp) return CvStubSetError(E_FILEIO, "cannot open %s: %s", path, strerror(errno));
  fclose(fp);
  xmlResetLastError();
  xmlDoc *doc = xmlReadFile(path, NULL, XML_PARSE_NONET | XML_PARSE_NOERROR | XML_PARSE_NOWARNING);
  xmlNode *root = doc ? xmlDocGetRootElement(doc) : NULL;
  if (!root || strcmp((const char *)root->name, "RegisterDescription")) {
    xmlError *x = xmlGetLastError();
    if (!doc && x && x->message)
      CvStubSetError(E_FILEIO, "%s, line %d: %.*s", path, x->line, (int)strcspn(x->message, "\n"), x->message);
    else CvStubSetError(E_FILEIO, "%s is no GenICam XML file (no RegisterDescription)", path);
    xmlFreeDoc(doc);
    return E_FILEIO;
  }
  for (size_t i = 0; i < sizeof attrs / sizeof *attrs; i++) {
    xmlChar *s = xmlGetProp(root, (const xmlChar *)attrs[i].a);
    v[attrs[i].p] = strdup(s ? (char *)s : attrs[i].def);
    xmlFree(s);
  }
  xmlFreeDoc(doc);
  return 0;
}

/* the handle of the registry's file <dir>/<uid>.xml */
static File *openFile(Db *db, const char *uid) {
  File *f = cvobj_alloc(sizeof(File), CVOBJ_KIND_REGISTRY, fileDestroy);
  cvobj_share(db);
  f->db = db;
  f->path = dbPath(db, uid, ".xml");
  if (readHeader(f->path, f->v) < 0) {
    ReleaseObject((void **)&f);
    return NULL;
  }
  f->v[F_REGISTERED] = strdup("1");
  f->v[F_UID] = strdup(uid);
  f->v[F_TYPE] = strdup("GenApi");
  f->v[F_NAME] = strdup(f->path + strlen(db->dir) + 1);
  return f;
}

void *CVRFindFileForID(void *hDB, const char *fileID, intptr_t fileIDLength) {
  Db *db = as(hDB, dbDestroy);
  if (!db) return NULL;
  if (!fileID || !*fileID) return CvStubSetError(E_PARAMETER, "no file ID"), NULL;
  char *p = dbPath(db, fileID, ".xml");
  struct stat st;
  int there = !stat(p, &st);
  free(p);
  if (!there) return CvStubSetError(E_NOTPRESENT, "no file with ID %s in the registry", fileID), NULL;
  return openFile(db, fileID);
}

/* the registry's file with the UID of the file at filepath; the file is copied in if it is new */
void *CVRCreateOrOpenGenApiXMLFileFromFile(void *hDB, const char *filepath, intptr_t filepathLength) {
  Db *db = as(hDB, dbDestroy);
  char *v[F_COUNT] = {0}, uid[512], *dest;
  if (!db) return NULL;
  if (!filepath) return CvStubSetError(E_PARAMETER, "no file path"), NULL;
  if (readHeader(filepath, v) < 0) return NULL;
  snprintf(uid, sizeof uid, "%s_%s_%s_%s_%s", v[F_VENDOR], v[F_MODEL], v[F_VMAJOR], v[F_VMINOR], v[F_VSUB]);
  for (int i = 0; i < F_COUNT; i++) free(v[i]);
  for (char *s = uid; *s; s++) if (!isalnum((unsigned char)*s)) *s = '_';
  dest = dbPath(db, uid, ".xml");
  FILE *in, *out = NULL;
  struct stat st;
  int ok = !stat(dest, &st);
  if (!ok && (in = fopen(filepath, "rb"))) {
    char buf[65536];
    size_t k;
    if ((out = fopen(dest, "wb"))) {
      ok = 1;
      while ((k = fread(buf, 1, sizeof buf, in)) > 0) ok &= fwrite(buf, 1, k, out) == k;
      ok &= !ferror(in) & !fclose(out);
    }
    fclose(in);
    if (!ok) remove(dest);
  }
  if (!ok) CvStubSetError(E_FILEIO, "cannot copy %s to %s: %s", filepath, dest, strerror(errno));
  free(dest);
  return ok ? openFile(db, uid) : NULL;
}

int CVRFileGetParamAsString(void *hFile, int param, char *value, intptr_t *valueLength) {
  File *f = as(hFile, fileDestroy);
  if (!f) return E_WRONGOBJ;
  if (param < 0 || param >= F_COUNT) return CvStubSetError(E_PARAMETER, "no file parameter %d", param);
  if (param != F_INUSE) return put(f->v[param], value, valueLength);
  int used = 0;
  for (int i = 0; i < f->db->n; i++) used |= !strcmp(f->db->recs[i].f[FIELD_FILEID], f->v[F_UID]);
  return put(used ? "1" : "0", value, valueLength);
}

int CVRFileGetParamAsInt(void *hFile, int param, int *value) {
  char s[64], *end;
  intptr_t size = sizeof s;
  int r = CVRFileGetParamAsString(hFile, param, s, &size);
  if (r < 0) return r;
  long v = strtol(s, &end, 10);
  if (!*s || *end) return CvStubSetError(E_PARAMETER, "file parameter %d is no number: '%s'", param, s);
  *value = (int)v;
  return 0;
}

int CVRFileGetPath(void *hFile, char *path, intptr_t *pathLength) {
  File *f = as(hFile, fileDestroy);
  return f ? put(f->path, path, pathLength) : E_WRONGOBJ;
}

int CVRGetLastErrorString(char *buffer, intptr_t *bufferLength) {
  const char *text = NULL;
  CvStubGetError(&text);
  return put(text ? text : "", buffer, bufferLength);
}

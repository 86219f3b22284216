/* Stand-in, not the vendor runtime: libCVOpcUa.so stands in for the native OPC UA library
 * "CVOpcUa" behind Evtetix.Cvb.Foundation's OpcUaLib (OpcUaServer, ServerNodes, ClientObjects). A plain stand-in: no
 * network. A server keeps its namespaces and its node tree in memory: the namespace 0 folders and
 * base types, then the objects, variables, methods and types the caller adds (a node's id is the
 * string id of its name; a folder organizes its children, a type has subtypes, anything else has
 * components; objects and variables carry their base type as type definition). Start puts the
 * server in a process-wide list by its endpoint URL "opc.tcp://<host name>:<port>" (state 1, 0 when
 * stopped); a client connects to a started server of this process by that URL and gets its own
 * node objects, which reach the server's node of the same id on every call: reading a value raises
 * the server node's read callbacks first, writing raises its write callbacks after, and a method
 * call hands the client's input arguments to the server's node, raises its method callbacks
 * (the delegates' function pointers as given) and hands the outputs back. Browsing follows the
 * references by direction, reference type (with subtypes) and node class. Values keep their node's
 * data type: numbers convert, strings are UTF-8 (Ansi entry points) or UTF-16 (W). The variable
 * type argument is not used. Handles are CvObjects (cvobject.h) released by libCVCImg's
 * ReleaseObject; failures return -1 (or NULL) with the error set through CvStubSetError. */
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include "cvobject.h"
#include "cvcimg.h"

enum { ID_NUMERIC, ID_STRING, ID_GUID, ID_BYTES };                      /* NodeIdType */
enum { NC_OBJECT = 1, NC_VARIABLE = 2, NC_METHOD = 4, NC_OBJECTTYPE = 8, NC_VARIABLETYPE = 16 };
enum { A_BROWSENAME = 3, A_DESCRIPTION = 5, A_ISABSTRACT = 8, A_VALUE = 13, A_DATATYPE = 14 };
enum { DT_INT64 = 8, DT_DOUBLE = 11, DT_STRING = 12 };                  /* DataType */
/* namespace 0 ids: reference types, base types, folders */
enum { R_HIERARCHICAL = 33, R_HASCHILD, R_ORGANIZES, R_HASTYPEDEFINITION = 40, R_AGGREGATES = 44,
       R_HASSUBTYPE, R_HASPROPERTY, R_HASCOMPONENT, T_BASEOBJECT = 58, T_FOLDER = 61,
       T_BASEVARIABLE, T_BASEDATAVARIABLE };

typedef void (*NodeCb)(void *node, void *priv);
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } Guid;
typedef struct { CvObject obj; int type; uint16_t ns; uint32_t num; size_t len; uint8_t *bytes; } NodeId;
typedef struct { int dt; int64_t i; double f; char *s; } Value;
typedef struct { char *name; Value def, val; } Param;
typedef struct { intptr_t id; NodeCb cb[2]; void *priv; } Reg; /* cb: read or method call, write */
typedef struct Server Server;
typedef struct { CvObject obj; char *url; long serial; } Client; /* serial: the server's start */
typedef struct {
  CvObject obj;
  int cls, ref, isAbstract;  /* ref: the reference from its parent */
  NodeId *id, *parent, *type;
  char *text[3];             /* BrowseName, DisplayName, Description */
  Value value;               /* variables */
  Param *args[2];            /* methods: input, output */
  size_t nargs[2];
  Reg *regs;
  int nregs;
  Server *server;            /* the server holding it */
  Client *client;            /* a client's node: the client it reaches the server through */
} Node;
struct Server {
  CvObject obj;
  int running;
  long serial;
  char *url, **ns;
  int nns;
  Node **nodes;
  size_t n;
  Server *next;              /* in the list of started servers */
};
typedef struct { CvObject obj; NodeId **ids; size_t n; } Browsed;
/* BrowseFilter.Data; IncludeSubType is Yes 0, No 1 */
typedef struct { int direction, ref, max, noSubtypes, classes; } Filter;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Server *started;
static long serials, regIds;

/* sets the error and returns -1 */
static int fail(int code, const char *format, ...) {
  char text[512];
  va_list ap;
  va_start(ap, format);
  vsnprintf(text, sizeof text, format, ap);
  va_end(ap);
  CvStubSetError(code, "%s", text);
  return -1;
}
#define FAILNULL(...) (fail(__VA_ARGS__), (void *)NULL)
/* expr (of any type) run with the UTF-16 text w as UTF-8 in s */
#define W8(s, w, expr) ({ char *s = CvStubUtf16ToUtf8(w); __typeof__(expr) r_ = (expr); free(s); r_; })

static void idDestroy(CvObject *o) { free(((NodeId *)o)->bytes); free(o); }
static void nodeDestroy(CvObject *o);
static void serverDestroy(CvObject *o);
static void clientDestroy(CvObject *o) { free(((Client *)o)->url); free(o); }
static void browsedDestroy(CvObject *o) {
  Browsed *b = (Browsed *)o;
  for (size_t i = 0; i < b->n; i++) cvobj_release(b->ids[i]);
  free(b->ids); free(b);
}

/* the handle as the object that `destroy` frees, else NULL with an error */
static void *as(void *h, void (*destroy)(CvObject *), const char *what) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == destroy) return h;
  return FAILNULL(E_WRONGOBJ, "handle %p is no OPC UA %s", h, what);
}
#define asId(h) ((NodeId *)as(h, idDestroy, "node id"))
#define asNode(h) ((Node *)as(h, nodeDestroy, "node"))
#define asServer(h) ((Server *)as(h, serverDestroy, "server"))
#define asClient(h) ((Client *)as(h, clientDestroy, "client"))

/* ---- node ids ---- */

static NodeId *newId(int type, uint16_t ns, uint32_t num, const void *bytes, size_t len) {
  NodeId *id = cvobj_alloc(sizeof(NodeId), CVOBJ_KIND_OTHER, idDestroy);
  id->type = type, id->ns = ns, id->num = num, id->len = len;
  id->bytes = calloc(len + 1, 1); /* zero-terminated: string ids are text */
  if (len) memcpy(id->bytes, bytes, len);
  return id;
}

static int idEqual(const NodeId *a, const NodeId *b) {
  return a->type == b->type && a->ns == b->ns && a->num == b->num && a->len == b->len &&
         !memcmp(a->bytes, b->bytes, a->len);
}

/* the id as text, "ns=2;s=Name" (ns= left out for namespace 0); the caller frees it */
static char *idText(const NodeId *id) {
  static const char b64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
  char *t = malloc(64 + 2 * id->len), *p = t;
  const uint8_t *b = id->bytes;
  if (id->ns) p += sprintf(p, "ns=%u;", id->ns);
  if (id->type == ID_NUMERIC) sprintf(p, "i=%u", id->num);
  else if (id->type == ID_STRING) sprintf(p, "s=%s", (const char *)b);
  else if (id->type == ID_GUID) {
    Guid g;
    memcpy(&g, b, sizeof g);
    sprintf(p, "g=%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x", g.d1, g.d2, g.d3, g.d4[0],
            g.d4[1], g.d4[2], g.d4[3], g.d4[4], g.d4[5], g.d4[6], g.d4[7]);
  } else {
    p += sprintf(p, "b=");
    for (size_t i = 0; i < id->len; i += 3) {
      uint32_t v = b[i] << 16 | (i + 1 < id->len ? b[i + 1] << 8 : 0) | (i + 2 < id->len ? b[i + 2] : 0);
      for (size_t k = 0; k < 4; k++) *p++ = k <= id->len - i ? b64[v >> (18 - 6 * k) & 63] : '=';
    }
    *p = 0;
  }
  return t;
}

void *CreateCVOPCNodeId(int namespace0ID) { return newId(ID_NUMERIC, 0, (uint32_t)namespace0ID, NULL, 0); }

void *CreateCVOPCNodeIdNumeric(uint16_t ns, uint32_t identifier) { return newId(ID_NUMERIC, ns, identifier, NULL, 0); }

void *CreateCVOPCNodeIdString(uint16_t ns, const char *identifier) {
  if (!identifier) return FAILNULL(E_PARAMETER, "no identifier given");
  return newId(ID_STRING, ns, 0, identifier, strlen(identifier));
}

void *CreateCVOPCNodeIdStringW(uint16_t ns, const uint16_t *identifier) {
  return W8(s, identifier, CreateCVOPCNodeIdString(ns, s));
}

void *CreateCVOPCNodeIdGUID(uint16_t ns, Guid identifier) {
  return newId(ID_GUID, ns, 0, &identifier, sizeof identifier);
}

void *CreateCVOPCNodeIdByteString(uint16_t ns, const uint8_t *identifier, size_t length) {
  if (!identifier && length) return FAILNULL(E_PARAMETER, "no identifier given");
  return newId(ID_BYTES, ns, 0, identifier, length);
}

int CVOPCGetNamespaceIndex(void *nodeId, uint16_t *ns) {
  NodeId *id = asId(nodeId);
  return id ? (*ns = id->ns, 0) : -1;
}

int CVOPCIdType(void *nodeId, int *type) {
  NodeId *id = asId(nodeId);
  return id ? (*type = id->type, 0) : -1;
}

/* the id if it is of the type, else NULL with an error */
static NodeId *idOf(void *nodeId, int type) {
  NodeId *id = asId(nodeId);
  if (id && id->type != type)
    return FAILNULL(E_NOTSUPPORTED, "node id is no %s id", (const char *[]){"numeric", "string", "GUID", "byte string"}[type]);
  return id;
}

int CVOPCNodeIdAsInteger(void *nodeId, uint32_t *identifier) {
  NodeId *id = idOf(nodeId, ID_NUMERIC);
  return id ? (*identifier = id->num, 0) : -1;
}

int CVOPCNodeIdAsString(void *nodeId, char *identifier, intptr_t *length) {
  NodeId *id = idOf(nodeId, ID_STRING);
  return id ? CvStubPutA((char *)id->bytes, identifier, length) : -1;
}

int CVOPCNodeIdAsStringW(void *nodeId, uint16_t *identifier, intptr_t *length) {
  NodeId *id = idOf(nodeId, ID_STRING);
  return id ? CvStubPutW((char *)id->bytes, identifier, length) : -1;
}

int CVOPCNodeIdAsGUID(void *nodeId, Guid *identifier) {
  NodeId *id = idOf(nodeId, ID_GUID);
  return id ? (memcpy(identifier, id->bytes, sizeof *identifier), 0) : -1;
}

/* a null buffer asks for the length; else the buffer of *length bytes gets the identifier */
int CVOPCNodeIdAsByteString(void *nodeId, uint8_t *identifier, size_t *length) {
  NodeId *id = idOf(nodeId, ID_BYTES);
  if (!id) return -1;
  if (identifier && *length < id->len) return fail(E_PARAMETER, "buffer of %zu bytes too small", *length);
  if (identifier) memcpy(identifier, id->bytes, id->len);
  *length = id->len;
  return 0;
}

int CVOPCGetNodeIdExpandedText(void *nodeId, char *text, intptr_t *length) {
  NodeId *id = asId(nodeId);
  if (!id) return -1;
  char *t = idText(id);
  int r = CvStubPutA(t, text, length);
  free(t);
  return r;
}

/* ---- values: numbers convert between integer and floating types, strings don't ---- */

static int kindOf(int dt) { return dt >= 1 && dt <= 9 ? 'i' : dt == 10 || dt == 11 ? 'f' : dt >= 12 && dt <= 17 ? 's' : 0; }
#define VI(x) ((Value){DT_INT64, .i = (x)})
#define VF(x) ((Value){DT_DOUBLE, .f = (x)})
#define VS(x) ((Value){DT_STRING, .s = (char *)(x)})

/* puts src into dst, which keeps its data type */
static int valPut(Value *dst, const Value *src) {
  int k = kindOf(dst->dt), ks = kindOf(src->dt);
  if (!k || (k == 's') != (ks == 's'))
    return fail(E_DATATYPE, "a value of data type %d does not fit data type %d", src->dt, dst->dt);
  if (k == 'i') dst->i = ks == 'i' ? src->i : (int64_t)llround(src->f);
  else if (k == 'f') dst->f = ks == 'f' ? src->f : (double)src->i;
  else {
    char *s = strdup(src->s ? src->s : "");
    free(dst->s);
    dst->s = s;
  }
  return 0;
}

/* ---- nodes ---- */

static void nodeDestroy(CvObject *o) {
  Node *n = (Node *)o;
  cvobj_release(n->id); cvobj_release(n->parent); cvobj_release(n->type); cvobj_release(n->client);
  for (int i = 0; i < 3; i++) free(n->text[i]);
  free(n->value.s);
  for (int k = 0; k < 2; k++) {
    for (size_t i = 0; i < n->nargs[k]; i++) free(n->args[k][i].name), free(n->args[k][i].def.s), free(n->args[k][i].val.s);
    free(n->args[k]);
  }
  free(n->regs); free(n);
}

/* a node owning id, parent and type (NULL for none) */
static Node *newNode(int cls, NodeId *id, const char *name, NodeId *parent, NodeId *type) {
  Node *n = cvobj_alloc(sizeof(Node), CVOBJ_KIND_OTHER, nodeDestroy);
  n->cls = cls, n->id = id, n->parent = parent, n->type = type;
  n->text[0] = strdup(name), n->text[1] = strdup(name), n->text[2] = strdup("");
  return n;
}

/* a node named `name` in namespace ns, below the node of parentId */
static Node *create(int cls, uint16_t ns, const char *name, void *parentId, uint32_t type) {
  NodeId *p = asId(parentId);
  if (!p) return NULL;
  if (!name) return FAILNULL(E_PARAMETER, "no name given");
  cvobj_share(p);
  return newNode(cls, newId(ID_STRING, ns, 0, name, strlen(name)), name, p,
                 type ? newId(ID_NUMERIC, 0, type, NULL, 0) : NULL);
}

static Node *variable(uint16_t ns, const char *name, void *parentId, int dataType, Value v) {
  if (!kindOf(dataType) || kindOf(dataType) != kindOf(v.dt))
    return FAILNULL(E_DATATYPE, "data type %d does not fit the value given", dataType);
  Node *n = create(NC_VARIABLE, ns, name, parentId, T_BASEDATAVARIABLE);
  if (n) n->value.dt = dataType, valPut(&n->value, &v);
  return n;
}

void *CreateCVOPCVariableInteger(uint16_t ns, const char *name, void *parentId, int varType, int dataType, int64_t value) {
  return variable(ns, name, parentId, dataType, VI(value));
}
void *CreateCVOPCVariableIntegerW(uint16_t ns, const uint16_t *name, void *parentId, int varType, int dataType, int64_t value) {
  return W8(s, name, variable(ns, s, parentId, dataType, VI(value)));
}
void *CreateCVOPCVariableFloat(uint16_t ns, const char *name, void *parentId, int varType, int dataType, double value) {
  return variable(ns, name, parentId, dataType, VF(value));
}
void *CreateCVOPCVariableFloatW(uint16_t ns, const uint16_t *name, void *parentId, int varType, int dataType, double value) {
  return W8(s, name, variable(ns, s, parentId, dataType, VF(value)));
}
void *CreateCVOPCVariableString(uint16_t ns, const char *name, void *parentId, int varType, int dataType, const char *value) {
  return variable(ns, name, parentId, dataType, VS(value));
}
void *CreateCVOPCVariableStringW(uint16_t ns, const uint16_t *name, void *parentId, int varType, int dataType, const uint16_t *value) {
  return W8(s, name, W8(v, value, variable(ns, s, parentId, dataType, VS(v))));
}

void *CreateCVOPCMethod(uint16_t ns, const char *name, void *parentId) { return create(NC_METHOD, ns, name, parentId, 0); }
void *CreateCVOPCMethodW(uint16_t ns, const uint16_t *name, void *parentId) {
  return W8(s, name, create(NC_METHOD, ns, s, parentId, 0));
}

void *CreateCVOPCObject(uint16_t ns, const char *name, void *parentId) { return create(NC_OBJECT, ns, name, parentId, T_BASEOBJECT); }
void *CreateCVOPCObjectW(uint16_t ns, const uint16_t *name, void *parentId) {
  return W8(s, name, create(NC_OBJECT, ns, s, parentId, T_BASEOBJECT));
}

/* an object whose type definition is the node of typeId */
void *CreateCVOPCObjectFromType(uint16_t ns, const char *name, void *parentId, void *typeId) {
  NodeId *t = asId(typeId);
  Node *n = t ? create(NC_OBJECT, ns, name, parentId, 0) : NULL;
  if (n) cvobj_share(t), n->type = t;
  return n;
}
void *CreateCVOPCObjectFromTypeW(uint16_t ns, const uint16_t *name, void *parentId, void *typeId) {
  return W8(s, name, CreateCVOPCObjectFromType(ns, s, parentId, typeId));
}

static Node *type(int cls, uint16_t ns, const char *name, void *parentId, int isAbstract) {
  Node *n = create(cls, ns, name, parentId, 0);
  if (n) n->isAbstract = isAbstract != 0;
  return n;
}
void *CreateCVOPCVariableType(uint16_t ns, const char *name, void *parentId, int isAbstract) {
  return type(NC_VARIABLETYPE, ns, name, parentId, isAbstract);
}
void *CreateCVOPCVariableTypeW(uint16_t ns, const uint16_t *name, void *parentId, int isAbstract) {
  return W8(s, name, type(NC_VARIABLETYPE, ns, s, parentId, isAbstract));
}
void *CreateCVOPCObjectType(uint16_t ns, const char *name, void *parentId, int isAbstract) {
  return type(NC_OBJECTTYPE, ns, name, parentId, isAbstract);
}
void *CreateCVOPCObjectTypeW(uint16_t ns, const uint16_t *name, void *parentId, int isAbstract) {
  return W8(s, name, type(NC_OBJECTTYPE, ns, s, parentId, isAbstract));
}

int CVOPCNodeGetNodeId(void *node, void **nodeId) {
  Node *n = asNode(node);
  return n ? (cvobj_share(n->id), *nodeId = n->id, 0) : -1;
}

int CVOPCNodeGetNodeClass(void *node, int *nodeClass) {
  Node *n = asNode(node);
  return n ? (*nodeClass = n->cls, 0) : -1;
}

/* ---- servers ---- */

static Node *findNode(Server *s, const NodeId *id) {
  for (size_t i = 0; i < s->n; i++) if (idEqual(s->nodes[i]->id, id)) return s->nodes[i];
  return NULL;
}

/* takes the node into the server below its parent p */
static void attach(Server *s, Node *n, Node *p) {
  int folder = p && p->type && p->type->ns == 0 && p->type->type == ID_NUMERIC && p->type->num == T_FOLDER;
  n->ref = folder ? R_ORGANIZES : n->cls & (NC_OBJECTTYPE | NC_VARIABLETYPE) ? R_HASSUBTYPE : R_HASCOMPONENT;
  n->server = s;
  s->nodes = realloc(s->nodes, (s->n + 1) * sizeof(Node *));
  s->nodes[s->n++] = n;
}

/* drops the node and everything below it from the server */
static void detach(Server *s, Node *n) {
  for (size_t i = 0; i < s->n; i++)
    if (s->nodes[i] == n) { memmove(s->nodes + i, s->nodes + i + 1, (--s->n - i) * sizeof(Node *)); break; }
  for (size_t i = 0; i < s->n; i++)
    if (s->nodes[i]->parent && idEqual(s->nodes[i]->parent, n->id)) detach(s, s->nodes[i]), i = (size_t)-1;
  n->server = NULL;
  cvobj_release(n);
}

static void unlist(Server *s) {
  pthread_mutex_lock(&lock);
  for (Server **p = &started; *p; p = &(*p)->next)
    if (*p == s) { *p = s->next; break; }
  s->running = 0;
  pthread_mutex_unlock(&lock);
}

static void serverDestroy(CvObject *o) {
  Server *s = (Server *)o;
  if (s->running) unlist(s);
  while (s->n) detach(s, s->nodes[0]);
  for (int i = 0; i < s->nns; i++) free(s->ns[i]);
  free(s->ns); free(s->nodes); free(s->url); free(s);
}

/* namespace 0: the folders and base types, each below the one before it that it names */
static const struct { uint32_t id, parent; int cls; uint32_t type; const char *name; } ns0[] = {
  {84, 0, NC_OBJECT, T_FOLDER, "Root"}, {85, 84, NC_OBJECT, T_FOLDER, "Objects"},
  {86, 84, NC_OBJECT, T_FOLDER, "Types"}, {87, 84, NC_OBJECT, T_FOLDER, "Views"},
  {88, 86, NC_OBJECT, T_FOLDER, "ObjectTypes"}, {89, 86, NC_OBJECT, T_FOLDER, "VariableTypes"},
  {90, 86, NC_OBJECT, T_FOLDER, "DataTypes"}, {91, 86, NC_OBJECT, T_FOLDER, "ReferenceTypes"},
  {3048, 86, NC_OBJECT, T_FOLDER, "EventTypes"}, {T_BASEOBJECT, 88, NC_OBJECTTYPE, 0, "BaseObjectType"},
  {T_FOLDER, T_BASEOBJECT, NC_OBJECTTYPE, 0, "FolderType"},
  {T_BASEVARIABLE, 89, NC_VARIABLETYPE, 0, "BaseVariableType"},
  {T_BASEDATAVARIABLE, T_BASEVARIABLE, NC_VARIABLETYPE, 0, "BaseDataVariableType"}};

void *CreateCVOPCServer(uint16_t port) {
  Server *s = cvobj_alloc(sizeof(Server), CVOBJ_KIND_OTHER, serverDestroy);
  char host[256] = "localhost", url[300];
  gethostname(host, sizeof host - 1);
  snprintf(url, sizeof url, "opc.tcp://%s:%u", host, port);
  s->url = strdup(url);
  s->ns = malloc(2 * sizeof(char *));
  s->ns[0] = strdup("http://opcfoundation.org/UA/"), s->ns[1] = strdup(s->url), s->nns = 2;
  for (size_t i = 0; i < sizeof ns0 / sizeof ns0[0]; i++) {
    NodeId *p = ns0[i].parent ? newId(ID_NUMERIC, 0, ns0[i].parent, NULL, 0) : NULL;
    Node *n = newNode(ns0[i].cls, newId(ID_NUMERIC, 0, ns0[i].id, NULL, 0), ns0[i].name, p,
                      ns0[i].type ? newId(ID_NUMERIC, 0, ns0[i].type, NULL, 0) : NULL);
    attach(s, n, p ? findNode(s, p) : NULL);
  }
  return s;
}

int CVOPCServerGetState(void *server, int *state) {
  Server *s = asServer(server);
  return s ? (*state = s->running, 0) : -1;
}

int CVOPCServerGetDisoveryURL(void *server, char *url, intptr_t *length) {
  Server *s = asServer(server);
  return s ? CvStubPutA(s->url, url, length) : -1;
}
int CVOPCServerGetDisoveryURLW(void *server, uint16_t *url, intptr_t *length) {
  Server *s = asServer(server);
  return s ? CvStubPutW(s->url, url, length) : -1;
}

/* an URL already known gives its index */
int CVOPCServerAddNameSpace(void *server, const char *name, uint16_t *index) {
  Server *s = asServer(server);
  if (!s) return -1;
  if (!name) return fail(E_PARAMETER, "no namespace name given");
  int i = 0;
  while (i < s->nns && strcmp(s->ns[i], name)) i++;
  if (i > UINT16_MAX) return fail(E_INDEX, "no namespace index left");
  if (i == s->nns) {
    s->ns = realloc(s->ns, (s->nns + 1) * sizeof(char *));
    s->ns[s->nns++] = strdup(name);
  }
  *index = (uint16_t)i;
  return 0;
}
int CVOPCServerAddNameSpaceW(void *server, const uint16_t *name, uint16_t *index) {
  return CVSTUB_UTF8(s, name, CVOPCServerAddNameSpace(server, s, index));
}

int CVOPCServerAddNode(void *server, void *node) {
  Server *s = asServer(server);
  Node *n = s ? asNode(node) : NULL;
  if (!n) return -1;
  if (n->server || n->client) return fail(E_PARAMETER, "node %s is %s", n->text[0], n->client ? "a client's" : "in a server already");
  if (n->id->ns >= s->nns) return fail(E_PARAMETER, "node %s: namespace %u is not on the server", n->text[0], n->id->ns);
  Node *p = n->parent ? findNode(s, n->parent) : NULL;
  const char *why = findNode(s, n->id) ? "its id is taken" : !p ? "its parent is not on the server"
                    : n->type && !findNode(s, n->type) ? "its type is not on the server" : NULL;
  if (why) return fail(E_PARAMETER, "node %s cannot be added: %s", n->text[0], why);
  cvobj_share(n);
  attach(s, n, p);
  return 0;
}

/* the node is shared: the caller releases it */
int CVOPCServerGetNode(void *server, void *nodeId, void **node) {
  Server *s = asServer(server);
  NodeId *id = s ? asId(nodeId) : NULL;
  if (!id) return -1;
  Node *n = findNode(s, id);
  if (!n) {
    char *t = idText(id);
    fail(E_NOTPRESENT, "no node %s on the server", t);
    free(t);
    return -1;
  }
  cvobj_share(n);
  *node = n;
  return 0;
}

int CVOPCServerDeleteNodeEx(void *server, void *node) {
  Server *s = asServer(server);
  Node *n = s ? asNode(node) : NULL;
  if (!n) return -1;
  if (n->server != s) return fail(E_NOTPRESENT, "node %s is not on the server", n->text[0]);
  detach(s, n);
  return 0;
}

int CVOPCServerStart(void *server) {
  Server *s = asServer(server);
  if (!s) return -1;
  if (s->running) return fail(E_BUSY, "the server at %s is running already", s->url);
  pthread_mutex_lock(&lock);
  Server *o = started;
  while (o && strcasecmp(o->url, s->url)) o = o->next;
  if (!o) s->running = 1, s->serial = ++serials, s->next = started, started = s;
  pthread_mutex_unlock(&lock);
  return o ? fail(E_BUSY, "another server is running at %s", s->url) : 0;
}

int CVOPCServerStop(void *server) {
  Server *s = asServer(server);
  if (!s) return -1;
  if (!s->running) return fail(E_ERROR, "the server at %s is not running", s->url);
  unlist(s);
  return 0;
}

/* ---- clients ---- */

void *CreateCVOPCClient(void) { return cvobj_alloc(sizeof(Client), CVOBJ_KIND_OTHER, clientDestroy); }

/* URLs alike but for case and trailing slashes */
static int sameUrl(const char *a, const char *b) {
  size_t m = strlen(a), n = strlen(b);
  while (m && a[m - 1] == '/') m--;
  while (n && b[n - 1] == '/') n--;
  return m == n && !strncasecmp(a, b, m);
}

/* the started server of the client's connection, else NULL */
static Server *session(Client *c) {
  pthread_mutex_lock(&lock);
  Server *s = started;
  while (s && s->serial != c->serial) s = s->next;
  pthread_mutex_unlock(&lock);
  return s;
}

int CVOPCClientConnect(void *client, const char *url) {
  Client *c = asClient(client);
  if (!c) return -1;
  if (!url) return fail(E_PARAMETER, "no URL given");
  pthread_mutex_lock(&lock);
  Server *s = started;
  while (s && !sameUrl(s->url, url)) s = s->next;
  c->serial = s ? s->serial : 0;
  pthread_mutex_unlock(&lock);
  free(c->url);
  c->url = strdup(url);
  return s ? 0 : fail(E_NOTPRESENT, "no OPC UA server is running at %s", url);
}
int CVOPCClientConnectW(void *client, const uint16_t *url) {
  return CVSTUB_UTF8(s, url, CVOPCClientConnect(client, s));
}

/* ClientState: Connected 1, Faulted 2 (its server stopped), Error 3 (not connected) */
int CVOPCClientGetState(void *client, int *state) {
  Client *c = asClient(client);
  return c ? (*state = session(c) ? 1 : c->serial ? 2 : 3, 0) : -1;
}

/* a client's node: its own method arguments, everything else read from the server's node */
int CVOPCClientGetNode(void *client, void *nodeId, void **node) {
  Client *c = asClient(client);
  NodeId *id = c ? asId(nodeId) : NULL;
  if (!id) return -1;
  Server *s = session(c);
  if (!s) return fail(E_NOTPRESENT, "the client is not connected to %s", c->url ? c->url : "a server");
  Node *t = findNode(s, id);
  if (!t) {
    char *text = idText(id);
    fail(E_NOTPRESENT, "no node %s on %s", text, s->url);
    free(text);
    return -1;
  }
  cvobj_share(id);
  Node *n = newNode(t->cls, id, t->text[0], NULL, NULL);
  for (int k = 0; k < 2; k++) {
    n->args[k] = calloc(t->nargs[k] + 1, sizeof(Param));
    for (size_t i = 0; i < t->nargs[k]; i++) {
      Param *p = &n->args[k][i], *q = &t->args[k][i];
      p->name = strdup(q->name), p->def.dt = p->val.dt = q->def.dt;
      valPut(&p->def, &q->def), valPut(&p->val, &q->def);
    }
    n->nargs[k] = t->nargs[k];
  }
  cvobj_share(c);
  n->client = c;
  *node = n;
  return 0;
}

/* the server's node that a handle stands for: itself, or for a client's node the node of its id */
static Node *target(void *h) {
  Node *n = asNode(h);
  if (!n || !n->client) return n;
  Server *s = session(n->client);
  if (!s) return FAILNULL(E_NOTPRESENT, "the client is not connected to %s", n->client->url);
  Node *t = findNode(s, n->id);
  return t ? t : FAILNULL(E_NOTPRESENT, "node %s is gone from %s", n->text[0], s->url);
}

/* ---- callbacks ---- */

/* raises slot k (0 read or method call, 1 write) of every registration; returns how many ran */
static int fire(Node *n, int k) {
  int ran = 0;
  for (int i = 0; i < n->nregs; i++)
    if (n->regs[i].cb[k]) n->regs[i].cb[k](n, n->regs[i].priv), ran++;
  return ran;
}

static int reg(void *node, int cls, NodeCb a, NodeCb b, void *priv, intptr_t *id) {
  Node *n = asNode(node);
  if (!n) return -1;
  if (n->client || n->cls != cls)
    return fail(E_NOTSUPPORTED, "node %s is no server %s", n->text[0], cls == NC_METHOD ? "method" : "variable");
  n->regs = realloc(n->regs, (n->nregs + 1) * sizeof(Reg));
  n->regs[n->nregs++] = (Reg){*id = __atomic_add_fetch(&regIds, 1, __ATOMIC_SEQ_CST), {a, b}, priv};
  return 0;
}

static int unreg(void *node, intptr_t id) {
  Node *n = asNode(node);
  if (!n) return -1;
  for (int i = 0; i < n->nregs; i++)
    if (n->regs[i].id == id) return memmove(n->regs + i, n->regs + i + 1, (--n->nregs - i) * sizeof(Reg)), 0;
  return fail(E_PARAMETER, "no callback %ld on node %s", (long)id, n->text[0]);
}

int CVOPCNodeRegisterVariableCallback(void *node, NodeCb readCallback, NodeCb writeCallback, void *priv, intptr_t *id) {
  return reg(node, NC_VARIABLE, readCallback, writeCallback, priv, id);
}
int CVOPCNodeRegisterMethodCallback(void *node, NodeCb callback, void *priv, intptr_t *id) {
  return reg(node, NC_METHOD, callback, NULL, priv, id);
}
int CVOPCNodeDeregisterVariableCallback(void *node, intptr_t id) { return unreg(node, id); }
int CVOPCNodeDeregisterMethodCallback(void *node, intptr_t id) { return unreg(node, id); }

/* ---- attributes: names and description (strings), IsAbstract of types, DataType, Value ---- */

static int getAttr(void *node, int attr, Value *out) {
  Node *t = target(node);
  if (!t) return -1;
  Value v;
  if (attr >= A_BROWSENAME && attr <= A_DESCRIPTION) v = VS(t->text[attr - A_BROWSENAME]);
  else if (attr == A_ISABSTRACT && t->cls & (NC_OBJECTTYPE | NC_VARIABLETYPE)) v = VI(t->isAbstract);
  else if (attr == A_DATATYPE && t->cls & (NC_VARIABLE | NC_VARIABLETYPE)) v = VI(t->value.dt);
  else if (attr == A_VALUE && t->cls == NC_VARIABLE) {
    if (t != node) fire(t, 0);
    v = t->value;
  } else return fail(E_NOTSUPPORTED, "node %s has no attribute %d", t->text[0], attr);
  return valPut(out, &v);
}

static int setAttr(void *node, int attr, Value v) {
  Node *t = target(node);
  if (!t) return -1;
  if (attr >= A_BROWSENAME && attr <= A_DESCRIPTION) {
    Value d = VS(t->text[attr - A_BROWSENAME]);
    int r = valPut(&d, &v);
    return t->text[attr - A_BROWSENAME] = d.s, r;
  }
  if (attr == A_ISABSTRACT && t->cls & (NC_OBJECTTYPE | NC_VARIABLETYPE)) {
    Value d = VI(0);
    int r = valPut(&d, &v);
    return r ? r : (t->isAbstract = d.i != 0, 0);
  }
  if (attr == A_VALUE && t->cls == NC_VARIABLE) {
    int r = valPut(&t->value, &v);
    if (!r && t != node) fire(t, 1);
    return r;
  }
  return fail(E_NOTSUPPORTED, "attribute %d of node %s cannot be written", attr, t->text[0]);
}

int CVOPCNodeGetAttributeAsInteger(void *node, int attr, int64_t *value) {
  Value v = VI(0);
  return getAttr(node, attr, &v) ? -1 : (*value = v.i, 0);
}
int CVOPCNodeGetAttributeAsFloat(void *node, int attr, double *value) {
  Value v = VF(0);
  return getAttr(node, attr, &v) ? -1 : (*value = v.f, 0);
}
static int getAttrText(void *node, int attr, void *buf, intptr_t *length, int wide) {
  Value v = VS(NULL);
  int r = getAttr(node, attr, &v);
  if (!r) r = wide ? CvStubPutW(v.s, buf, length) : CvStubPutA(v.s, buf, length);
  free(v.s);
  return r;
}
int CVOPCNodeGetAttributeAsString(void *node, int attr, char *value, intptr_t *length) {
  return getAttrText(node, attr, value, length, 0);
}
int CVOPCNodeGetAttributeAsStringW(void *node, int attr, uint16_t *value, intptr_t *length) {
  return getAttrText(node, attr, value, length, 1);
}
int CVOPCNodeSetAttributeAsInteger(void *node, int attr, int64_t value) { return setAttr(node, attr, VI(value)); }
int CVOPCNodeSetAttributeAsFloat(void *node, int attr, double value) { return setAttr(node, attr, VF(value)); }
int CVOPCNodeSetAttributeAsString(void *node, int attr, const char *value) {
  return value ? setAttr(node, attr, VS(value)) : fail(E_PARAMETER, "no value given");
}
int CVOPCNodeSetAttributeAsStringW(void *node, int attr, const uint16_t *value) {
  return CVSTUB_UTF8(s, value, CVOPCNodeSetAttributeAsString(node, attr, s));
}

/* ---- method arguments: a node's own (a client's node has its own copies) ---- */

static Node *method(void *node, int ptype) {
  Node *n = asNode(node);
  if (n && (n->cls != NC_METHOD || (ptype != 0 && ptype != 1)))
    return FAILNULL(E_PARAMETER, "node %s has no %s arguments", n->text[0], n->cls == NC_METHOD ? "such" : "method");
  return n;
}

static Param *arg(void *node, int ptype, size_t pos) {
  Node *n = method(node, ptype);
  if (n && pos >= n->nargs[ptype])
    return FAILNULL(E_INDEX, "method %s has no %s argument %zu", n->text[0], ptype ? "output" : "input", pos);
  return n ? &n->args[ptype][pos] : NULL;
}

static int addArg(void *node, const char *name, int ptype, int dataType, Value def) {
  Node *n = method(node, ptype);
  if (!n) return -1;
  if (n->client) return fail(E_NOTSUPPORTED, "the arguments of %s are the server's", n->text[0]);
  if (!name) return fail(E_PARAMETER, "no argument name given");
  if (!kindOf(dataType) || kindOf(dataType) != kindOf(def.dt))
    return fail(E_DATATYPE, "data type %d does not fit the default given", dataType);
  Param p = {strdup(name), {dataType}, {dataType}};
  valPut(&p.def, &def), valPut(&p.val, &def);
  n->args[ptype] = realloc(n->args[ptype], (n->nargs[ptype] + 1) * sizeof(Param));
  n->args[ptype][n->nargs[ptype]++] = p;
  return 0;
}

int CVOPCNodeAddMethodArgAsInteger(void *node, const char *name, int ptype, int dataType, int64_t def) {
  return addArg(node, name, ptype, dataType, VI(def));
}
int CVOPCNodeAddMethodArgAsIntegerW(void *node, const uint16_t *name, int ptype, int dataType, int64_t def) {
  return CVSTUB_UTF8(s, name, addArg(node, s, ptype, dataType, VI(def)));
}
int CVOPCNodeAddMethodArgAsFloat(void *node, const char *name, int ptype, int dataType, double def) {
  return addArg(node, name, ptype, dataType, VF(def));
}
int CVOPCNodeAddMethodArgAsFloatW(void *node, const uint16_t *name, int ptype, int dataType, double def) {
  return CVSTUB_UTF8(s, name, addArg(node, s, ptype, dataType, VF(def)));
}
int CVOPCNodeAddMethodArgAsString(void *node, const char *name, int ptype, int dataType, const char *def) {
  return addArg(node, name, ptype, dataType, VS(def));
}
int CVOPCNodeAddMethodArgAsStringW(void *node, const uint16_t *name, int ptype, int dataType, const uint16_t *def) {
  return CVSTUB_UTF8(s, name, CVSTUB_UTF8(d, def, addArg(node, s, ptype, dataType, VS(d))));
}

int CVOPCNodeGetMethodArgCount(void *node, int ptype, size_t *count) {
  Node *n = method(node, ptype);
  return n ? (*count = n->nargs[ptype], 0) : -1;
}

int CVOPCNodeGetMethodArgDataType(void *node, int ptype, size_t pos, int *dataType) {
  Param *p = arg(node, ptype, pos);
  return p ? (*dataType = p->val.dt, 0) : -1;
}

int CVOPCNodeGetMethodArgAsInteger(void *node, int ptype, size_t pos, int64_t *value) {
  Param *p = arg(node, ptype, pos);
  Value v = VI(0);
  return !p || valPut(&v, &p->val) ? -1 : (*value = v.i, 0);
}
int CVOPCNodeGetMethodArgAsFloat(void *node, int ptype, size_t pos, double *value) {
  Param *p = arg(node, ptype, pos);
  Value v = VF(0);
  return !p || valPut(&v, &p->val) ? -1 : (*value = v.f, 0);
}
int CVOPCNodeGetMethodArgAsString(void *node, int ptype, size_t pos, char *value, intptr_t *length) {
  Param *p = arg(node, ptype, pos);
  if (p && kindOf(p->val.dt) != 's') return fail(E_DATATYPE, "argument %zu is no string", pos);
  return p ? CvStubPutA(p->val.s, value, length) : -1;
}
int CVOPCNodeGetMethodArgAsStringW(void *node, int ptype, size_t pos, uint16_t *value, intptr_t *length) {
  Param *p = arg(node, ptype, pos);
  if (p && kindOf(p->val.dt) != 's') return fail(E_DATATYPE, "argument %zu is no string", pos);
  return p ? CvStubPutW(p->val.s, value, length) : -1;
}
int CVOPCNodeSetMethodArgAsInteger(void *node, int ptype, size_t pos, int64_t value) {
  Param *p = arg(node, ptype, pos);
  return p ? valPut(&p->val, &VI(value)) : -1;
}
int CVOPCNodeSetMethodArgAsFloat(void *node, int ptype, size_t pos, double value) {
  Param *p = arg(node, ptype, pos);
  return p ? valPut(&p->val, &VF(value)) : -1;
}
int CVOPCNodeSetMethodArgAsString(void *node, int ptype, size_t pos, const char *value) {
  Param *p = arg(node, ptype, pos);
  return p ? valPut(&p->val, &VS(value)) : -1;
}
int CVOPCNodeSetMethodArgAsStringW(void *node, int ptype, size_t pos, const uint16_t *value) {
  return CVSTUB_UTF8(s, value, CVOPCNodeSetMethodArgAsString(node, ptype, pos, s));
}

/* calls the server's method: a client's node hands its inputs over and gets the outputs back;
 * the outputs start from their defaults */
int CVOPCNodeCallMethod(void *node) {
  Node *n = method(node, 0), *t = n ? target(node) : NULL;
  if (!t) return -1;
  if (t->cls != NC_METHOD || t->nargs[0] != n->nargs[0] || t->nargs[1] != n->nargs[1])
    return fail(E_PARAMETER, "the arguments of method %s changed on the server", t->text[0]);
  for (size_t i = 0; i < t->nargs[0]; i++)
    if (t != n && valPut(&t->args[0][i].val, &n->args[0][i].val)) return -1;
  for (size_t i = 0; i < t->nargs[1]; i++) valPut(&t->args[1][i].val, &t->args[1][i].def);
  if (!fire(t, 0)) return fail(E_NOTSUPPORTED, "method %s has no callback on the server", t->text[0]);
  for (size_t i = 0; i < t->nargs[1]; i++)
    if (t != n) valPut(&n->args[1][i].val, &t->args[1][i].val);
  return 0;
}

/* ---- browsing ---- */

static int refParent(int r) {
  return r == R_HASCHILD || r == R_ORGANIZES ? R_HIERARCHICAL : r == R_AGGREGATES || r == R_HASSUBTYPE ? R_HASCHILD
         : r == R_HASPROPERTY || r == R_HASCOMPONENT ? R_AGGREGATES : 0;
}

/* the references of every node, its parent's (parent -> node) and its type definition's
 * (node -> type), followed from the start node in the filter's direction */
int CVOPCNodeBrowse(void *node, const Filter *f, void **results) {
  Node *t = target(node);
  if (!t) return -1;
  Server *s = t->server;
  if (!s) return fail(E_NOTPRESENT, "node %s is on no server", t->text[0]);
  Browsed *b = cvobj_alloc(sizeof(Browsed), CVOBJ_KIND_OTHER, browsedDestroy);
  for (size_t i = 0; i < s->n && (f->max <= 0 || b->n < (size_t)f->max); i++) {
    Node *c = s->nodes[i];
    for (int k = 0; k < 2 && (f->max <= 0 || b->n < (size_t)f->max); k++) {
      NodeId *src = k ? c->id : c->parent, *dst = k ? c->type : c->id;
      int r = k ? R_HASTYPEDEFINITION : c->ref;
      while (r && r != f->ref && !f->noSubtypes) r = refParent(r);
      if (!src || !dst || r != f->ref || !idEqual(f->direction ? dst : src, t->id)) continue;
      Node *o = findNode(s, f->direction ? src : dst);
      if (!o || (f->classes && !(o->cls & f->classes))) continue;
      b->ids = realloc(b->ids, (b->n + 1) * sizeof(NodeId *));
      cvobj_share(o->id);
      b->ids[b->n++] = o->id;
    }
  }
  *results = b;
  return 0;
}

int CVOPCBLResultCount(void *results, size_t *count) {
  Browsed *b = as(results, browsedDestroy, "browse result");
  return b ? (*count = b->n, 0) : -1;
}

/* the id is shared: the caller releases it */
int CVOPCBLGetNodeId(void *results, size_t index, void **nodeId) {
  Browsed *b = as(results, browsedDestroy, "browse result");
  if (b && index >= b->n) return fail(E_INDEX, "no browse result %zu of %zu", index, b->n);
  return b ? (cvobj_share(b->ids[index]), *nodeId = b->ids[index], 0) : -1;
}

/* ---- last error: UTF-16 in both forms ---- */

int CVOPCGetLastErrorString(uint16_t *text, intptr_t *length) {
  const char *t;
  CvStubGetError(&t);
  return CvStubPutW(t, text, length);
}
int CVOPCGetLastErrorStringW(uint16_t *text, intptr_t *length) { return CVOPCGetLastErrorString(text, length); }

/* Stand-in, not the vendor runtime: libCVGevServer.so stands in for the native GigE Vision server
 * library "CVGevServer" behind Evtetix.Cvb.GevServer's GevServerLib. A plain stand-in: a server keeps the node map
 * the application builds (nodes with their info, links and lists, and values; register nodes read
 * and write the server's register memory, big-endian as on GigE Vision; an IntSwissKnife computes
 * its formula over its variables), its state (configuration until GSStartIPv4, started until
 * GSStop; the node map is fixed while started) and its stream: a block sent is checked against the
 * server's size and pixel format (and against the buffer it is described in), then held as the
 * last one sent, with as many before it as there are packet-resend buffers, until newer blocks,
 * GSStop or the server's release push it out and its release callback runs.
 * Starting binds a UDP socket on the GVCP port (3956) of a loopback address (127.x.x.x); no
 * packet is ever sent and no client connects, so the connection and acquisition callbacks and the
 * nodes' read and write callbacks are kept but never called, and no GenApi event is active.
 * Only the socket driver exists. Nodes and servers are CvObjects (cvobject.h). Ansi entry points
 * take UTF-8 char*, the ...W ones UTF-16; string outputs are size-then-fill. */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <ctype.h>
#include <errno.h>
#include <float.h>
#include <ifaddrs.h>
#include <math.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>
#include "cvobject.h"
#include "cvcimg.h"

#define GVCP_PORT 3956
#define MAXDEPTH 16       /* links followed before a chain counts as a circle */
#define EVENT_BASE 0x9000 /* first GenApi event id (device-specific range) */

/* GevServerLib.NodeType, NodeInfo, NodeList; GenApi.AccessMode */
enum { NT_Category = 1, NT_IntReg, NT_StringReg, NT_Integer, NT_Boolean, NT_Command, NT_Enumeration,
       NT_EnumEntry, NT_IntSwissKnife, NT_String, NT_Float, NT_FloatReg };
enum { NI_NAME, NI_DISPLAYNAME, NI_ACCESS, NI_MAX, NI_MIN, NI_INC, NI_NUMENUM, NI_STREAM, NI_CACHE,
       NI_TOOLTIP, NI_DESCR, NI_VIS, NI_POLL, NI_EVENTID, NI_NS, NI_LENGTH, NI_ADDRESS, NI_REPR,
       NI_VALUE, NI_ON, NI_OFF, NI_FORMULA, NI_IMPOSED, NI_ISIMPL, NI_ISAVAIL, NI_ISLOCKED, NI_ALIAS,
       NI_SIGN, NI_UNIT, NI_PREC, NI_LAST };
enum { L_CHILD, L_SELECTED, L_INVALIDATOR, L_ADDRESSES };
enum { AM_NI, AM_NA, AM_RO, AM_WO, AM_RW };

#define M(t) (1u << NT_##t)
enum {
  ALL = M(Category) | M(IntReg) | M(Integer) | M(Boolean) | M(Command) | M(Enumeration) | M(EnumEntry) |
        M(IntSwissKnife) | M(String) | M(Float) | M(FloatReg),
  VALS = ALL & ~(M(Category) | M(EnumEntry)),
  INTS = M(IntReg) | M(Integer) | M(IntSwissKnife),
  FLTS = M(Float) | M(FloatReg),
  REGS = M(IntReg) | M(FloatReg),
  LINKS = M(Integer) | M(Float) | M(String) | M(Boolean) | M(Command) | M(Enumeration)
};
enum { TAG_NODE = 0x47536e64, TAG_SERVER = 0x47537376, TAG_IFLIST = 0x4753696c };

/* the init and block headers of GevServerLib (Pack = 4) */
#pragma pack(push, 4)
typedef struct {
  uint32_t type, pixfmt;
  const char *pixname;
  uint32_t width, height;
  size_t payload; /* not used: each block sent is checked by its own description */
} FixedInit;
typedef struct { FixedInit base; uint32_t maxw, maxh; } DynInit;
typedef struct { uint32_t type, pixfmt, width, height, xoff, yoff, xpad, ypad, actual; } ImageBlock;
typedef struct { ImageBlock base; uint32_t chunk, layout; } ChunkBlock;
#pragma pack(pop)
enum { INIT_FIXED = 1, INIT_DYNAMIC = 2, PT_IMAGE = 1, PT_CHUNK = 0x4001, DRV_AUTO = -1, DRV_SOCKET, DRV_FILTER };

typedef struct Node Node;
typedef struct Server Server;
typedef struct { int64_t i; double f; char *s; Node *n; } Slot; /* n: a linked node, shared */
typedef struct { char *key; Node *n; } Entry;
typedef struct { Entry *e; int n; } List;
typedef struct Cb { struct Cb *next; int ev; void (*fn)(void); void *priv; } Cb;
struct Node {
  CvObject obj;
  unsigned tag;
  Server *srv; /* the server whose node map holds it */
  int type, ns;
  char *name;
  Slot info[NI_LAST];
  List list[4];
  Cb *cbs; /* read and write callbacks: a client's access would call them */
};
typedef struct { void (*release)(void *); void *priv, *image; } Block;
typedef struct { uint64_t base; uint8_t b[256]; } Page;
struct Server {
  CvObject obj;
  unsigned tag;
  int stream, dynamic;
  uint32_t pixfmt, width, height; /* dynamic: the maximum size */
  char pixname[64];
  int sock, started;
  Node **nodes; int n;
  Page *pages; int npages; /* register memory */
  int64_t xml[3]; char *user; /* Info: XML version, user version */
  int resend; Block *held; int nheld;
  char **events; int nevents;
  Cb *cbs; /* connection and acquisition callbacks */
};
typedef struct { CvObject obj; unsigned tag; int n; uint32_t (*a)[2]; } IfList; /* address, mask */

typedef struct { CvObject obj; unsigned tag; } Head;
static void *as(void *h, int kind, unsigned tag, const char *what) {
  if (cvobj_is(h, kind) && ((Head *)h)->tag == tag) return h;
  CvStubSetError(E_PARAMETER, "%p is no %s", h, what);
  return NULL;
}
#define NODE(h) ((Node *)as(h, CVOBJ_KIND_NODE, TAG_NODE, "GevServer node"))
#define SERVER(h) ((Server *)as(h, CVOBJ_KIND_OTHER, TAG_SERVER, "GevServer"))
#define ERR() CvStubGetError(NULL) /* the code a failed helper has just set */
/* a W entry point returning a pointer: the Ansi one on the text as UTF-8 */
#define UTF8_PTR(s, w, expr) ({ char *s = CvStubUtf16ToUtf8(w); void *r_ = (expr); free(s); r_; })

static int ident(const char *s) {
  if (!s || !(isalpha((unsigned char)*s) || *s == '_')) return 0;
  while (isalnum((unsigned char)*s) || *s == '_') s++;
  return !*s;
}
/* a node's name, bare or with the prefix of its namespace (Std::, Cust::, Priv::) */
static int named(Node *n, const char *s) {
  static const char *pre[] = {"Std::", "Cust::", "Priv::"};
  for (int i = 0; i < 3; i++) {
    size_t k = strlen(pre[i]);
    if (!strncmp(s, pre[i], k)) return i == n->ns && !strcmp(s + k, n->name);
  }
  return !strcmp(s, n->name);
}
static int depth_err(Node *n) { return CvStubSetError(E_PARAMETER, "the links from %s go round in a circle", n->name); }
/* node map, links and lists are fixed while the server runs */
static int srv_fixed(Server *s) {
  return s && s->started ? CvStubSetError(E_BUSY, "the server is started: stop it to change its node map") : 0;
}

/* ---- register memory ---- */

static uint8_t *mem_at(Server *s, uint64_t a) {
  uint64_t base = a & ~(uint64_t)255;
  for (int i = 0; i < s->npages; i++) if (s->pages[i].base == base) return &s->pages[i].b[a & 255];
  s->pages = realloc(s->pages, ++s->npages * sizeof(Page));
  Page *p = &s->pages[s->npages - 1];
  p->base = base;
  memset(p->b, 0, sizeof p->b);
  return &p->b[a & 255];
}
static int read_int(Node *n, int d, int64_t *o);
/* the fixed address plus the values of the address nodes */
static int reg_addr(Node *n, int d, uint64_t *a) {
  List *l = &n->list[L_ADDRESSES];
  int64_t base = n->info[NI_ADDRESS].i, v;
  if (!n->srv) return CvStubSetError(E_NOTSUPPORTED, "register %s is in no server's node map, so it has no memory", n->name);
  if (base < 0 && !l->n) return CvStubSetError(E_NOTSUPPORTED, "register %s has no address", n->name);
  *a = base < 0 ? 0 : (uint64_t)base;
  for (int i = 0, r; i < l->n; i++) {
    if ((r = read_int(l->e[i].n, d + 1, &v)) < 0) return r;
    *a += (uint64_t)v;
  }
  return 0;
}
/* the register's bytes as one big-endian number */
static int reg_io(Node *n, int d, uint64_t *bits, int write) {
  uint64_t a = 0;
  int len = (int)n->info[NI_LENGTH].i, r = reg_addr(n, d, &a);
  if (r < 0) return r;
  if (!write) *bits = 0;
  for (int i = 0; i < len; i++) {
    uint8_t *b = mem_at(n->srv, a + i);
    if (write) *b = (uint8_t)(*bits >> 8 * (len - 1 - i));
    else *bits = *bits << 8 | *b;
  }
  return 0;
}
static void reg_range(Node *n, int64_t *lo, int64_t *hi) {
  int b = 8 * (int)n->info[NI_LENGTH].i, sg = n->info[NI_SIGN].i != 0;
  *lo = !sg ? 0 : b >= 64 ? INT64_MIN : -(INT64_C(1) << (b - 1));
  *hi = b >= 64 ? INT64_MAX : sg ? (INT64_C(1) << (b - 1)) - 1 : (INT64_C(1) << b) - 1;
}

/* ---- IntSwissKnife formulas: integers, ( ), unary - + ~ !, ** * / % + - << >> < <= > >= = <>
 * & ^ | && || ?:, variables named by the node's Child list keys ---- */

typedef struct { const char *p; Node *sk; int d, check, err; } Ev;
static const struct { const char *op; int prec; } ops[] = {
  {"**", 12}, {"<<", 9}, {">>", 9}, {"<=", 8}, {">=", 8}, {"<>", 7}, {"&&", 3}, {"||", 2}, {"*", 11},
  {"/", 11}, {"%", 11}, {"+", 10}, {"-", 10}, {"<", 8}, {">", 8}, {"=", 7}, {"&", 6}, {"^", 5}, {"|", 4},
  {"?", 1}};

static void ev_err(Ev *e, const char *what) {
  if (!e->err) e->err = CvStubSetError(E_PARAMETER, "formula of %s: %s at '%s'", e->sk->name, what, e->p);
}
static void ev_ws(Ev *e) { while (isspace((unsigned char)*e->p)) e->p++; }
static int64_t ev_expr(Ev *e, int min);
static int64_t ev_atom(Ev *e) {
  int64_t v = 0;
  ev_ws(e);
  char c = *e->p;
  if (c && strchr("-+~!", c)) {
    e->p++;
    v = ev_atom(e);
    return c == '-' ? (int64_t)(0 - (uint64_t)v) : c == '~' ? ~v : c == '!' ? !v : v;
  }
  if (c == '(') {
    e->p++;
    v = ev_expr(e, 0);
    ev_ws(e);
    if (*e->p == ')') e->p++; else ev_err(e, "')' missing");
    return v;
  }
  if (isdigit((unsigned char)c)) {
    char *end;
    v = (int64_t)strtoull(e->p, &end, 0);
    e->p = end;
    return v;
  }
  if (isalpha((unsigned char)c) || c == '_') {
    const char *b = e->p;
    while (isalnum((unsigned char)*e->p) || *e->p == '_') e->p++;
    if (e->check) return 1;
    List *l = &e->sk->list[L_CHILD];
    for (int i = 0, r; i < l->n; i++)
      if (strlen(l->e[i].key) == (size_t)(e->p - b) && !strncmp(l->e[i].key, b, e->p - b)) {
        if ((r = read_int(l->e[i].n, e->d + 1, &v)) < 0 && !e->err) e->err = r;
        return v;
      }
    e->p = b;
    ev_err(e, "unknown variable");
    return 0;
  }
  ev_err(e, "a value expected");
  return 0;
}
static int64_t ev_apply(Ev *e, const char *op, int64_t l, int64_t r) {
  uint64_t a = (uint64_t)l, b = (uint64_t)r;
  if ((*op == '/' || *op == '%') && !r) {
    if (!e->check) ev_err(e, "division by zero");
    return 0;
  }
  switch (*op) {
  case '*':
    if (op[1]) { /* power by squaring; negative exponents give 0 */
      uint64_t p = 1;
      for (; r > 0; r >>= 1, a *= a) if (r & 1) p *= a;
      return r < 0 ? 0 : (int64_t)p;
    }
    return (int64_t)(a * b);
  case '/': return l / r;
  case '%': return l % r;
  case '+': return (int64_t)(a + b);
  case '-': return (int64_t)(a - b);
  case '<': return op[1] == '<' ? (int64_t)(a << (r & 63)) : op[1] == '=' ? l <= r : op[1] == '>' ? l != r : l < r;
  case '>': return op[1] == '>' ? l >> (r & 63) : op[1] == '=' ? l >= r : l > r;
  case '=': return l == r;
  case '&': return op[1] ? l && r : l & r;
  case '|': return op[1] ? l || r : l | r;
  }
  return l ^ r;
}
static int64_t ev_expr(Ev *e, int min) {
  int64_t l = ev_atom(e), a, r;
  for (;;) {
    int i, n = sizeof ops / sizeof *ops;
    ev_ws(e);
    for (i = 0; i < n && strncmp(e->p, ops[i].op, strlen(ops[i].op)); i++) ;
    if (i == n || ops[i].prec < min || e->err) return l;
    e->p += strlen(ops[i].op);
    if (*ops[i].op == '?') {
      a = ev_expr(e, 1);
      ev_ws(e);
      if (*e->p != ':') { ev_err(e, "':' missing"); return 0; }
      e->p++;
      r = ev_expr(e, 1);
      l = l ? a : r;
      continue;
    }
    r = ev_expr(e, ops[i].prec + (strcmp(ops[i].op, "**") != 0)); /* ** binds to the right */
    l = ev_apply(e, ops[i].op, l, r);
  }
}
/* check: syntax only, every variable counts as 1 */
static int formula(Node *n, const char *f, int d, int check, int64_t *o) {
  Ev e = {f ? f : "", n, d, check, 0};
  if (!f || !*f) return CvStubSetError(E_NOTSUPPORTED, "%s has no formula", n->name);
  int64_t v = ev_expr(&e, 0);
  ev_ws(&e);
  if (*e.p) ev_err(&e, "unexpected text");
  if (o) *o = v;
  return e.err;
}

/* ---- values; a Value link hands the value on to the linked node ---- */

static int read_int(Node *n, int d, int64_t *o) {
  uint64_t bits;
  int r, b;
  if (d > MAXDEPTH) return depth_err(n);
  switch (n->type) {
  case NT_IntReg:
    if ((r = reg_io(n, d, &bits, 0)) < 0) return r;
    b = 8 * (int)n->info[NI_LENGTH].i;
    *o = b < 64 && n->info[NI_SIGN].i && bits >> (b - 1) & 1 ? (int64_t)(bits | ~((UINT64_C(1) << b) - 1)) : (int64_t)bits;
    return 0;
  case NT_IntSwissKnife: return formula(n, n->info[NI_FORMULA].s, d, 0, o);
  case NT_EnumEntry: *o = n->info[NI_VALUE].i; return 0;
  case NT_Integer: case NT_Enumeration: case NT_Boolean: case NT_Command:
    if (n->info[NI_VALUE].n) return read_int(n->info[NI_VALUE].n, d + 1, o);
    *o = n->info[NI_VALUE].i;
    return 0;
  }
  return CvStubSetError(E_NOTSUPPORTED, "%s has no integer value", n->name);
}
static int read_flt(Node *n, int d, double *o) {
  uint64_t bits;
  int r;
  if (d > MAXDEPTH) return depth_err(n);
  if (n->type == NT_FloatReg) {
    if ((r = reg_io(n, d, &bits, 0)) < 0) return r;
    if (n->info[NI_LENGTH].i == 4) { uint32_t u = (uint32_t)bits; float f; memcpy(&f, &u, 4); *o = f; }
    else memcpy(o, &bits, 8);
    return 0;
  }
  if (n->type != NT_Float) return CvStubSetError(E_NOTSUPPORTED, "%s has no float value", n->name);
  if (n->info[NI_VALUE].n) return read_flt(n->info[NI_VALUE].n, d + 1, o);
  *o = n->info[NI_VALUE].f;
  return 0;
}

/* Min, Max, Inc: linked, set, or what the register can hold */
static int lim_int(Node *n, int k, int d, int64_t *o) {
  int64_t lo, hi;
  if (n->type == NT_Integer) return n->info[k].n ? read_int(n->info[k].n, d + 1, o) : (*o = n->info[k].i, 0);
  if (n->type == NT_IntReg && k != NI_INC) return reg_range(n, &lo, &hi), *o = k == NI_MIN ? lo : hi, 0;
  *o = k == NI_MIN ? INT64_MIN : k == NI_MAX ? INT64_MAX : 1;
  return 0;
}
static int lim_flt(Node *n, int k, int d, double *o) {
  double m = n->info[NI_LENGTH].i == 4 ? FLT_MAX : DBL_MAX;
  if (n->type == NT_Float) return n->info[k].n ? read_flt(n->info[k].n, d + 1, o) : (*o = n->info[k].f, 0);
  *o = k == NI_MIN ? -m : k == NI_MAX ? m : 0;
  return 0;
}

static int write_int(Node *n, int d, int64_t v) {
  int64_t lo, hi, inc;
  int r;
  if (d > MAXDEPTH) return depth_err(n);
  switch (n->type) {
  case NT_IntReg: {
    reg_range(n, &lo, &hi);
    if (v < lo || v > hi)
      return CvStubSetError(E_PARAMETER, "%lld does not fit the %d-byte register %s", (long long)v,
                            (int)n->info[NI_LENGTH].i, n->name);
    uint64_t bits = (uint64_t)v;
    return reg_io(n, d, &bits, 1);
  }
  case NT_Integer:
    if ((r = lim_int(n, NI_MIN, d, &lo)) < 0 || (r = lim_int(n, NI_MAX, d, &hi)) < 0 ||
        (r = lim_int(n, NI_INC, d, &inc)) < 0)
      return r;
    if (v < lo || v > hi || (inc > 1 && ((uint64_t)v - (uint64_t)lo) % (uint64_t)inc))
      return CvStubSetError(E_PARAMETER, "%lld is not a value of %s (%lld to %lld, step %lld)", (long long)v, n->name,
                            (long long)lo, (long long)hi, (long long)inc);
    /* fall through */
  case NT_Enumeration: case NT_Boolean: case NT_Command:
    if (n->info[NI_VALUE].n) return write_int(n->info[NI_VALUE].n, d + 1, v);
    n->info[NI_VALUE].i = v;
    return 0;
  }
  return CvStubSetError(E_ACCESS, "%s cannot be written as an integer", n->name);
}
static int write_flt(Node *n, int d, double v) {
  double lo, hi;
  int r;
  if (d > MAXDEPTH) return depth_err(n);
  if (n->type != NT_Float && n->type != NT_FloatReg)
    return CvStubSetError(E_ACCESS, "%s cannot be written as a float", n->name);
  if ((r = lim_flt(n, NI_MIN, d, &lo)) < 0 || (r = lim_flt(n, NI_MAX, d, &hi)) < 0) return r;
  if (!(v >= lo && v <= hi)) return CvStubSetError(E_PARAMETER, "%g is not a value of %s (%g to %g)", v, n->name, lo, hi);
  if (n->type == NT_FloatReg) {
    uint64_t bits;
    if (n->info[NI_LENGTH].i == 4) { float f = (float)v; uint32_t u; memcpy(&u, &f, 4); bits = u; }
    else memcpy(&bits, &v, 8);
    return reg_io(n, d, &bits, 1);
  }
  if (n->info[NI_VALUE].n) return write_flt(n->info[NI_VALUE].n, d + 1, v);
  n->info[NI_VALUE].f = v;
  return 0;
}
static int read_str(Node *n, int d, const char **o) {
  if (d > MAXDEPTH) return depth_err(n);
  if (n->info[NI_VALUE].n) return read_str(n->info[NI_VALUE].n, d + 1, o);
  *o = n->info[NI_VALUE].s ? n->info[NI_VALUE].s : "";
  return 0;
}
static int write_str(Node *n, int d, const char *v) {
  if (d > MAXDEPTH) return depth_err(n);
  if (n->info[NI_VALUE].n) return write_str(n->info[NI_VALUE].n, d + 1, v);
  free(n->info[NI_VALUE].s);
  n->info[NI_VALUE].s = strdup(v);
  return 0;
}

static const char *symbolic(Node *e) { return e->info[NI_VALUE].s ? e->info[NI_VALUE].s : e->name; }
/* the enumeration's entry of that symbolic name, or of that value */
static Node *entry(Node *n, const char *sym, int64_t v) {
  List *l = &n->list[L_CHILD];
  for (int i = 0; i < l->n; i++)
    if (sym ? !strcmp(symbolic(l->e[i].n), sym) : l->e[i].n->info[NI_VALUE].i == v) return l->e[i].n;
  return NULL;
}
/* a Boolean's OnValue, a Command's command value */
static int on_value(Node *n, int64_t *o) {
  return n->info[NI_ON].n ? read_int(n->info[NI_ON].n, 1, o) : (*o = n->info[NI_ON].i, 0);
}

typedef struct { char t; int64_t i; double f; const char *s; } Var; /* t: i, f, b, s */
static int get_var(Node *n, Var *v) {
  int64_t on;
  int r;
  switch (n->type) {
  case NT_Float: case NT_FloatReg: v->t = 'f'; return read_flt(n, 0, &v->f);
  case NT_String: v->t = 's'; return read_str(n, 0, &v->s);
  case NT_Boolean: case NT_Command:
    if ((r = read_int(n, 0, &v->i)) < 0 || (r = on_value(n, &on)) < 0) return r;
    /* a command is done once its value no longer holds the command value */
    v->t = 'b'; v->i = n->type == NT_Boolean ? v->i == on : v->i != on;
    return 0;
  case NT_Category: case NT_EnumEntry: return CvStubSetError(E_NOTSUPPORTED, "%s has no value", n->name);
  }
  v->t = 'i';
  return read_int(n, 0, &v->i);
}

static int parse_int(const char *s, int64_t *o) {
  char *e;
  if (!s || !*s) return E_PARAMETER;
  *o = strtoll(s, &e, 0);
  return *e ? E_PARAMETER : 0;
}
static int var_int(Var *v, int64_t *o) {
  if (v->t == 's') return parse_int(v->s, o);
  *o = v->t == 'f' ? (int64_t)v->f : v->i;
  return 0;
}
static int var_flt(Var *v, double *o) {
  char *e;
  if (v->t != 's') return *o = v->t == 'f' ? v->f : (double)v->i, 0;
  *o = strtod(v->s, &e);
  return *v->s && !*e ? 0 : E_PARAMETER;
}
static int var_bool(Var *v, int64_t *o) {
  if (v->t == 's' && (!strcasecmp(v->s, "true") || !strcasecmp(v->s, "false"))) return *o = *v->s == 't' || *v->s == 'T', 0;
  if (v->t == 's') return parse_int(v->s, o) ? E_PARAMETER : (*o = *o != 0, 0);
  *o = v->t == 'f' ? v->f != 0 : v->i != 0;
  return 0;
}
static const char *var_str(Var *v, char *t) {
  if (v->t == 's') return v->s;
  if (v->t == 'f') snprintf(t, 64, "%.17g", v->f); else snprintf(t, 64, "%lld", (long long)v->i);
  return t;
}
static int conv_err(Node *n, Var *v) {
  char t[64];
  return CvStubSetError(E_PARAMETER, "'%s' is no value for %s", var_str(v, t), n->name);
}

static int set_var(Node *n, Var *v) {
  int64_t i, on;
  double f;
  char t[64];
  Node *e;
  int r;
  switch (n->type) {
  case NT_Float: case NT_FloatReg: return var_flt(v, &f) ? conv_err(n, v) : write_flt(n, 0, f);
  case NT_String: return write_str(n, 0, var_str(v, t));
  case NT_Boolean: case NT_Command:
    if (var_bool(v, &i)) return conv_err(n, v);
    if (n->type == NT_Command && !i) return 0; /* false executes nothing */
    if ((r = on_value(n, &on)) < 0) return r;
    return write_int(n, 0, i ? on : n->info[NI_OFF].i);
  case NT_Enumeration:
    if (v->t == 's') e = entry(n, v->s, 0);
    else if (var_int(v, &i)) return conv_err(n, v);
    else e = entry(n, NULL, i);
    if (!e) return CvStubSetError(E_PARAMETER, "%s has no entry '%s'", n->name, var_str(v, t));
    return write_int(n, 0, e->info[NI_VALUE].i);
  case NT_IntSwissKnife: return CvStubSetError(E_ACCESS, "%s is computed by its formula", n->name);
  case NT_Category: case NT_EnumEntry: return CvStubSetError(E_NOTSUPPORTED, "%s has no value", n->name);
  }
  return var_int(v, &i) ? conv_err(n, v) : write_int(n, 0, i);
}
/* value as text: an enumeration gives the symbolic name of its entry */
static int get_text(Node *n, const char **s, char *t) {
  Var v;
  Node *e;
  int r = get_var(n, &v);
  if (r < 0) return r;
  if (n->type != NT_Enumeration) return *s = var_str(&v, t), 0;
  if ((e = entry(n, NULL, v.i))) return *s = symbolic(e), 0;
  return CvStubSetError(E_NOTSUPPORTED, "%s holds %lld, which no entry has", n->name, (long long)v.i);
}

/* ---- node info (GevServerLib.NodeInfo): which node types take which info in which form ---- */

enum { F_I, F_F, F_S, F_N };
static const struct { unsigned get[4], set[4]; } rules[NI_LAST] = {
  [NI_NAME] = {{0, 0, ALL}},
  [NI_ACCESS] = {{ALL}, {REGS}},
  [NI_MAX] = {{INTS, FLTS, 0, M(Integer) | M(Float)}, {M(Integer), M(Float), 0, M(Integer) | M(Float)}},
  [NI_MIN] = {{INTS, FLTS, 0, M(Integer) | M(Float)}, {M(Integer), M(Float), 0, M(Integer) | M(Float)}},
  [NI_INC] = {{INTS, FLTS, 0, M(Integer) | M(Float)}, {M(Integer), M(Float), 0, M(Integer) | M(Float)}},
  [NI_STREAM] = {{VALS}, {VALS}},
  [NI_CACHE] = {{ALL}, {REGS}},
  [NI_TOOLTIP] = {{0, 0, ALL}, {0, 0, ALL}},
  [NI_DESCR] = {{0, 0, ALL}, {0, 0, ALL}},
  [NI_VIS] = {{ALL}, {ALL}},
  [NI_POLL] = {{VALS}, {VALS}},
  [NI_NS] = {{ALL}},
  [NI_LENGTH] = {{REGS}},
  [NI_ADDRESS] = {{REGS}},
  [NI_REPR] = {{INTS | FLTS}, {INTS | FLTS}},
  [NI_VALUE] = {{M(Enumeration) | M(Command) | M(EnumEntry), 0, M(EnumEntry), LINKS},
                {M(Boolean) | M(Command) | M(EnumEntry), 0, M(EnumEntry), LINKS}},
  [NI_ON] = {{M(Boolean) | M(Command), 0, 0, M(Command)}, {M(Boolean) | M(Command), 0, 0, M(Command)}},
  [NI_OFF] = {{M(Boolean)}, {M(Boolean)}},
  [NI_FORMULA] = {{0, 0, M(IntSwissKnife)}, {0, 0, M(IntSwissKnife)}},
  [NI_IMPOSED] = {{ALL}, {ALL}},
  [NI_ISIMPL] = {{0, 0, 0, ALL}, {0, 0, 0, ALL}},
  [NI_ISAVAIL] = {{0, 0, 0, ALL}, {0, 0, 0, ALL}},
  [NI_ISLOCKED] = {{0, 0, 0, ALL}, {0, 0, 0, ALL}},
  [NI_ALIAS] = {{0, 0, 0, ALL}, {0, 0, 0, ALL}},
  [NI_SIGN] = {{REGS}, {REGS}},
  [NI_UNIT] = {{0, 0, FLTS}, {0, 0, FLTS}},
  [NI_PREC] = {{0, M(Float)}, {0, M(Float)}},
};
static Node *info_node(void *h, int cmd, int form, int set) {
  static const char *fn[] = {"an integer", "a float", "text", "a node"};
  Node *n = NODE(h);
  if (!n) return NULL;
  if (cmd < 0 || cmd >= NI_LAST || !((set ? rules[cmd].set : rules[cmd].get)[form] & 1u << n->type)) {
    CvStubSetError(E_NOTSUPPORTED, "%s: node info %d cannot be %s as %s", n->name, cmd, set ? "set" : "read", fn[form]);
    return NULL;
  }
  return set && srv_fixed(n->srv) < 0 ? NULL : n;
}
/* a set value replaces a link */
static void unlink_slot(Slot *s) {
  if (s->n) cvobj_release(s->n);
  s->n = NULL;
}

static int access_of(Node *n, int d) {
  int64_t v;
  Node *t;
  if (d > MAXDEPTH) return AM_NA;
  int am = n->type == NT_Category || n->type == NT_EnumEntry || n->type == NT_IntSwissKnife ? AM_RO
         : n->type == NT_Command ? AM_WO
         : REGS & 1u << n->type ? (int)n->info[NI_ACCESS].i
         : (t = n->info[NI_VALUE].n) ? access_of(t, d + 1) : AM_RW;
  if ((t = n->info[NI_ISIMPL].n) && read_int(t, d + 1, &v) >= 0 && !v) return AM_NI;
  if ((t = n->info[NI_ISAVAIL].n) && read_int(t, d + 1, &v) >= 0 && !v) return AM_NA;
  int im = (int)n->info[NI_IMPOSED].i;
  if (im >= 0 && (am == AM_RW || im < AM_RO)) am = im;
  if ((t = n->info[NI_ISLOCKED].n) && read_int(t, d + 1, &v) >= 0 && v) am = am == AM_RW ? AM_RO : am == AM_WO ? AM_NA : am;
  return am;
}

/* ---- nodes ---- */

static void node_destroy(CvObject *o) {
  Node *n = (Node *)o;
  for (int i = 0; i < NI_LAST; i++) { free(n->info[i].s); unlink_slot(&n->info[i]); }
  for (int l = 0; l < 4; l++) {
    for (int i = 0; i < n->list[l].n; i++) { free(n->list[l].e[i].key); cvobj_release(n->list[l].e[i].n); }
    free(n->list[l].e);
  }
  for (Cb *c = n->cbs, *nx; c; c = nx) { nx = c->next; free(c); }
  free(n->name);
  free(n);
}
static Node *node_new(const char *name, int ns, int type, int64_t address, int length) {
  if (!ident(name) || ns < 0 || ns > 2) {
    CvStubSetError(E_PARAMETER, "'%s' in namespace %d is no node name", name ? name : "", ns);
    return NULL;
  }
  Node *n = cvobj_alloc(sizeof(Node), CVOBJ_KIND_NODE, node_destroy);
  Slot *s = n->info;
  n->tag = TAG_NODE; n->type = type; n->ns = ns; n->name = strdup(name);
  s[NI_ACCESS].i = AM_RW; s[NI_CACHE].i = 1; /* WriteThrough */
  s[NI_POLL].i = -1; s[NI_IMPOSED].i = -1; s[NI_REPR].i = 3; /* PureNumber */ s[NI_PREC].f = 6;
  s[NI_MIN].i = INT64_MIN; s[NI_MAX].i = INT64_MAX; s[NI_INC].i = 1;
  s[NI_MIN].f = -DBL_MAX; s[NI_MAX].f = DBL_MAX;
  s[NI_ON].i = 1;
  s[NI_ADDRESS].i = address; s[NI_LENGTH].i = length;
  return n;
}

#define CREATE(Fn, Wfn, type)                                                               \
  void *Fn(const char *name, int ns) { return node_new(name, ns, type, -1, 0); }            \
  void *Wfn(const uint16_t *name, int ns) { return UTF8_PTR(s, name, Fn(s, ns)); }
CREATE(CreateGSCategoryNode, CreateGSCategoryNodeW, NT_Category)
CREATE(CreateGSStringNodeEx, CreateGSStringNodeWEx, NT_String)
CREATE(CreateGSIntegerNode, CreateGSIntegerNodeW, NT_Integer)
CREATE(CreateGSFloatNode, CreateGSFloatNodeW, NT_Float)
CREATE(CreateGSBooleanNode, CreateGSBooleanNodeW, NT_Boolean)
CREATE(CreateGSCommandNode, CreateGSCommandNodeW, NT_Command)
CREATE(CreateGSEnumEntryNode, CreateGSEnumEntryNodeW, NT_EnumEntry)
CREATE(CreateGSEnumerationNode, CreateGSEnumerationNodeW, NT_Enumeration)
CREATE(CreateGSIntSwissKnifeNode, CreateGSIntSwissKnifeNodeW, NT_IntSwissKnife)
/* registers: an address of -1 means the address nodes alone give it */
#define CREATE_REG(Fn, Wfn, type, len)                                                                 \
  void *Fn(const char *name, int ns, int64_t address) { return node_new(name, ns, type, address, len); } \
  void *Wfn(const uint16_t *name, int ns, int64_t address) { return UTF8_PTR(s, name, Fn(s, ns, address)); }
CREATE_REG(CreateGSInt32Node, CreateGSInt32NodeW, NT_IntReg, 4)
CREATE_REG(CreateGSInt64Node, CreateGSInt64NodeW, NT_IntReg, 8)
CREATE_REG(CreateGSFloat32Node, CreateGSFloat32NodeW, NT_FloatReg, 4)
CREATE_REG(CreateGSFloat64Node, CreateGSFloat64NodeW, NT_FloatReg, 8)

int GSNType(void *node, int *type) {
  Node *n = NODE(node);
  if (!n || !type) return E_PARAMETER;
  *type = n->type;
  return 0;
}

static int node_get(void *h, Var *v) { Node *n = NODE(h); return n ? get_var(n, v) : E_PARAMETER; }
static int node_set(void *h, Var v) { Node *n = NODE(h); return n ? set_var(n, &v) : E_PARAMETER; }
int GSNGetAsInteger(void *node, int64_t *value) {
  Var v; int r = node_get(node, &v);
  return r < 0 ? r : var_int(&v, value) ? conv_err(node, &v) : 0;
}
int GSNGetAsFloat(void *node, double *value) {
  Var v; int r = node_get(node, &v);
  return r < 0 ? r : var_flt(&v, value) ? conv_err(node, &v) : 0;
}
int GSNGetAsBoolean(void *node, int *value) {
  Var v; int64_t b; int r = node_get(node, &v);
  if (r < 0) return r;
  if (var_bool(&v, &b)) return conv_err(node, &v);
  *value = b != 0;
  return 0;
}
static int node_text(void *h, const char **s, char *t) { Node *n = NODE(h); return n ? get_text(n, s, t) : E_PARAMETER; }
int GSNGetAsString(void *node, char *value, intptr_t *size) {
  const char *s; char t[64]; int r = node_text(node, &s, t);
  return r < 0 ? r : CvStubPutA(s, value, size);
}
int GSNGetAsStringW(void *node, uint16_t *value, intptr_t *size) {
  const char *s; char t[64]; int r = node_text(node, &s, t);
  return r < 0 ? r : CvStubPutW(s, value, size);
}
int GSNSetAsInteger(void *node, int64_t value) { return node_set(node, (Var){'i', value, 0, NULL}); }
int GSNSetAsFloat(void *node, double value) { return node_set(node, (Var){'f', 0, value, NULL}); }
int GSNSetAsBoolean(void *node, int value) { return node_set(node, (Var){'b', value != 0, 0, NULL}); }
int GSNSetAsString(void *node, const char *value) {
  return value ? node_set(node, (Var){'s', 0, 0, value}) : CvStubSetError(E_PARAMETER, "no value");
}
int GSNSetAsStringW(void *node, const uint16_t *value) { return CVSTUB_UTF8(s, value, GSNSetAsString(node, s)); }

int GSNGetInfoAsInteger(void *node, int cmd, int64_t *info) {
  Node *n = info_node(node, cmd, F_I, 0);
  if (!n || !info) return n ? E_PARAMETER : ERR();
  switch (cmd) {
  case NI_ACCESS: *info = access_of(n, 0); return 0;
  case NI_MAX: case NI_MIN: case NI_INC: return lim_int(n, cmd, 0, info);
  case NI_NS: *info = n->ns; return 0;
  case NI_VALUE: return read_int(n, 0, info);
  case NI_ON: return on_value(n, info);
  }
  *info = n->info[cmd].i;
  return 0;
}
int GSNSetInfoAsInteger(void *node, int cmd, int64_t info) {
  static const struct { int cmd; int64_t lo, hi; } range[] = {
    {NI_ACCESS, AM_NI, AM_RW}, {NI_CACHE, 0, 2}, {NI_VIS, -1, 2}, {NI_REPR, 0, 6}, {NI_IMPOSED, -1, AM_RW},
    {NI_INC, 1, INT64_MAX}};
  Node *n = info_node(node, cmd, F_I, 1);
  if (!n) return ERR();
  for (size_t i = 0; i < sizeof range / sizeof *range; i++)
    if (range[i].cmd == cmd && (info < range[i].lo || info > range[i].hi))
      return CvStubSetError(E_PARAMETER, "%lld is out of range for node info %d of %s", (long long)info, cmd, n->name);
  unlink_slot(&n->info[cmd]);
  n->info[cmd].i = cmd == NI_SIGN || cmd == NI_STREAM ? info != 0 : info;
  return 0;
}
int GSNGetInfoAsFloat(void *node, int cmd, double *info) {
  Node *n = info_node(node, cmd, F_F, 0);
  if (!n || !info) return n ? E_PARAMETER : ERR();
  if (cmd == NI_PREC) return *info = n->info[cmd].f, 0;
  return lim_flt(n, cmd, 0, info);
}
int GSNSetInfoAsFloat(void *node, int cmd, double info) {
  Node *n = info_node(node, cmd, F_F, 1);
  if (!n) return ERR();
  if (isnan(info) || ((cmd == NI_INC || cmd == NI_PREC) && info < 0))
    return CvStubSetError(E_PARAMETER, "%g is out of range for node info %d of %s", info, cmd, n->name);
  unlink_slot(&n->info[cmd]);
  n->info[cmd].f = info;
  return 0;
}
static int info_text(void *node, int cmd, const char **s) {
  Node *n = info_node(node, cmd, F_S, 0);
  if (!n) return ERR();
  *s = cmd == NI_NAME ? n->name : cmd == NI_VALUE ? symbolic(n) : n->info[cmd].s ? n->info[cmd].s : "";
  return 0;
}
int GSNGetInfoAsString(void *node, int cmd, char *info, intptr_t *size) {
  const char *s = ""; int r = info_text(node, cmd, &s);
  return r < 0 ? r : CvStubPutA(s, info, size);
}
int GSNGetInfoAsStringW(void *node, int cmd, uint16_t *info, intptr_t *size) {
  const char *s = ""; int r = info_text(node, cmd, &s);
  return r < 0 ? r : CvStubPutW(s, info, size);
}
int GSNSetInfoAsString(void *node, int cmd, const char *info) {
  Node *n = info_node(node, cmd, F_S, 1);
  int r;
  if (!n) return ERR();
  if (!info || (cmd == NI_VALUE && !ident(info)))
    return CvStubSetError(E_PARAMETER, "'%s' is no symbolic name for %s", info ? info : "", n->name);
  if (cmd == NI_FORMULA && (r = formula(n, info, 0, 1, NULL)) < 0) return r;
  free(n->info[cmd].s);
  n->info[cmd].s = strdup(info);
  return 0;
}
int GSNSetInfoAsStringW(void *node, int cmd, const uint16_t *info) {
  return CVSTUB_UTF8(s, info, GSNSetInfoAsString(node, cmd, s));
}
/* hands out a shared reference (NULL: no link) */
int GSNGetInfoAsNode(void *node, int cmd, void **info) {
  Node *n = info_node(node, cmd, F_N, 0);
  if (!n || !info) return n ? E_PARAMETER : ERR();
  if ((*info = n->info[cmd].n)) cvobj_share(*info);
  return 0;
}
/* links a node (NULL unlinks): Value and limits to nodes of the own kind, Alias to any node,
 * the rest to integer nodes */
int GSNSetInfoAsNode(void *node, int cmd, void *info) {
  Node *n = info_node(node, cmd, F_N, 1), *t = NULL;
  if (!n || (info && !(t = NODE(info)))) return ERR();
  if (info) {
    int own = cmd == NI_VALUE || cmd == NI_MAX || cmd == NI_MIN || cmd == NI_INC;
    unsigned kinds = cmd == NI_ALIAS ? ALL : own && n->type == NT_Float ? FLTS
                   : own && n->type == NT_String ? M(String) : INTS;
    if (t == n || !(kinds & 1u << t->type))
      return CvStubSetError(E_PARAMETER, "%s cannot be linked to %s as node info %d", n->name, t->name, cmd);
    if (n->srv && t->srv && n->srv != t->srv)
      return CvStubSetError(E_PARAMETER, "%s and %s belong to different servers", n->name, t->name);
    cvobj_share(t);
  }
  unlink_slot(&n->info[cmd]);
  n->info[cmd].n = info;
  return 0;
}

/* ---- node lists (GevServerLib.NodeList): Child of categories, enumerations (their entries) and
 * swiss knives (their variables, keyed by name), Selected, Invalidator, Addresses ---- */

static List *list_of(void *node, int l, Node **owner) {
  static const unsigned owners[4] = {M(Category) | M(Enumeration) | M(IntSwissKnife), INTS | FLTS | M(Enumeration),
                                     REGS, REGS};
  Node *n = NODE(node);
  if (!n) return NULL;
  if (l < 0 || l > 3 || !(owners[l] & 1u << n->type)) {
    CvStubSetError(E_NOTSUPPORTED, "%s has no node list %d", n->name, l);
    return NULL;
  }
  if (owner) *owner = n;
  return &n->list[l];
}
/* an entry's key, or its node's name */
static Entry *list_find(List *L, const char *s) {
  for (int i = 0; s && i < L->n; i++) if (!strcmp(L->e[i].key, s) || named(L->e[i].n, s)) return &L->e[i];
  return NULL;
}
static int list_at(void *node, int l, intptr_t idx, Entry **e) {
  List *L = list_of(node, l, NULL);
  if (!L) return ERR();
  if (idx < 0 || idx >= L->n) return CvStubSetError(E_INDEX, "no entry %ld in node list %d", (long)idx, l);
  *e = &L->e[idx];
  return 0;
}

int GSNListCount(void *node, int l, intptr_t *count) {
  List *L = list_of(node, l, NULL);
  if (!L || !count) return L ? E_PARAMETER : ERR();
  *count = L->n;
  return 0;
}
int GSNList(void *node, int l, intptr_t idx, char *name, intptr_t *size) {
  Entry *e = NULL; int r = list_at(node, l, idx, &e);
  return r < 0 ? r : CvStubPutA(e->n->name, name, size);
}
int GSNListW(void *node, int l, intptr_t idx, uint16_t *name, intptr_t *size) {
  Entry *e = NULL; int r = list_at(node, l, idx, &e);
  return r < 0 ? r : CvStubPutW(e->n->name, name, size);
}
int GSNListEx(void *node, int l, intptr_t idx, char *name, intptr_t *nsize, char *key, intptr_t *ksize) {
  Entry *e = NULL; int r = list_at(node, l, idx, &e);
  return r < 0 || (r = CvStubPutA(e->n->name, name, nsize)) < 0 ? r : CvStubPutA(e->key, key, ksize);
}
int GSNListExW(void *node, int l, intptr_t idx, uint16_t *name, intptr_t *nsize, uint16_t *key, intptr_t *ksize) {
  Entry *e = NULL; int r = list_at(node, l, idx, &e);
  return r < 0 || (r = CvStubPutW(e->n->name, name, nsize)) < 0 ? r : CvStubPutW(e->key, key, ksize);
}
/* hands out a shared reference */
int GSNGetNode(void *node, int l, const char *name, void **child) {
  List *L = list_of(node, l, NULL);
  Entry *e;
  if (!L || !child) return L ? E_PARAMETER : ERR();
  if (!(e = list_find(L, name)))
    return *child = NULL, CvStubSetError(E_NOTPRESENT, "node list %d has no '%s'", l, name ? name : "");
  cvobj_share(e->n);
  *child = e->n;
  return 0;
}
int GSNGetNodeW(void *node, int l, const uint16_t *name, void **child) {
  return CVSTUB_UTF8(s, name, GSNGetNode(node, l, s, child));
}
int GSNAddNodeEx(void *node, int l, const char *key, void *add) {
  static const char *what[] = {"its children", "selected nodes", "invalidators", "address nodes"};
  Node *p, *c;
  List *L = list_of(node, l, &p);
  int r;
  if (!L || !(c = NODE(add))) return ERR();
  if ((r = srv_fixed(p->srv)) < 0) return r;
  unsigned kinds = l == L_CHILD ? (p->type == NT_Enumeration ? M(EnumEntry) : p->type == NT_IntSwissKnife ? INTS : ALL)
                 : l == L_SELECTED ? VALS : l == L_INVALIDATOR ? ALL : INTS;
  if (c == p || !(kinds & 1u << c->type) || !key || !*key || (p->type == NT_IntSwissKnife && !ident(key)))
    return CvStubSetError(E_PARAMETER, "%s cannot take %s under '%s' as one of %s", p->name, c->name, key ? key : "",
                          what[l]);
  if (p->srv && c->srv && p->srv != c->srv)
    return CvStubSetError(E_PARAMETER, "%s and %s belong to different servers", p->name, c->name);
  for (int i = 0; i < L->n; i++)
    if (L->e[i].n == c || !strcmp(L->e[i].key, key))
      return CvStubSetError(E_PARAMETER, "%s already lists '%s'", p->name, key);
  L->e = realloc(L->e, (L->n + 1) * sizeof(Entry));
  L->e[L->n++] = (Entry){strdup(key), c};
  cvobj_share(c);
  return 0;
}
int GSNAddNodeExW(void *node, int l, const uint16_t *key, void *add) {
  return CVSTUB_UTF8(s, key, GSNAddNodeEx(node, l, s, add));
}
int GSNRemoveNodeEx(void *node, int l, const char *key) {
  Node *p;
  List *L = list_of(node, l, &p);
  Entry *e;
  int r;
  if (!L) return ERR();
  if ((r = srv_fixed(p->srv)) < 0) return r;
  if (!(e = list_find(L, key))) return CvStubSetError(E_NOTPRESENT, "%s does not list '%s'", p->name, key ? key : "");
  free(e->key);
  cvobj_release(e->n);
  memmove(e, e + 1, (L->e + --L->n - e) * sizeof(Entry));
  return 0;
}
int GSNRemoveNodeExW(void *node, int l, const uint16_t *key) {
  return CVSTUB_UTF8(s, key, GSNRemoveNodeEx(node, l, s));
}

/* read (0) and write (1) callbacks of a node: only a client's access would call them */
int GSNRegisterEventWithStatus(void *node, int ev, void (*cb)(int *status, void *priv), void *priv, void **id) {
  Node *n = NODE(node);
  if (!n) return E_PARAMETER;
  if (ev < 0 || ev > 1 || !cb || !id) return CvStubSetError(E_PARAMETER, "no node event %d or no callback", ev);
  Cb *c = calloc(1, sizeof(Cb));
  *c = (Cb){n->cbs, ev, (void (*)(void))cb, priv};
  n->cbs = *id = c;
  return 0;
}
int GSNUnregisterEvent(void *node, int ev, void *id) {
  Node *n = NODE(node);
  if (!n) return E_PARAMETER;
  for (Cb **pp = &n->cbs; *pp; pp = &(*pp)->next)
    if (*pp == id && (*pp)->ev == ev) { Cb *c = *pp; *pp = c->next; free(c); return 0; }
  return CvStubSetError(E_PARAMETER, "%s has no callback %p for event %d", n->name, id, ev);
}

/* ---- servers ---- */

/* releases the oldest blocks held until keep remain: their release callbacks run */
static void held_release(Server *s, int keep) {
  while (s->nheld > keep) {
    Block b = s->held[0];
    memmove(s->held, s->held + 1, --s->nheld * sizeof(Block));
    if (b.image) ReleaseObject(&b.image);
    if (b.release) b.release(b.priv);
  }
}
static void server_destroy(CvObject *o) {
  Server *s = (Server *)o;
  if (s->sock >= 0) close(s->sock);
  held_release(s, 0);
  for (int i = 0; i < s->n; i++) { s->nodes[i]->srv = NULL; cvobj_release(s->nodes[i]); }
  for (int i = 0; i < s->nevents; i++) free(s->events[i]);
  for (Cb *c = s->cbs, *nx; c; c = nx) { nx = c->next; free(c); }
  free(s->nodes); free(s->pages); free(s->user); free(s->events); free(s->held); free(s);
}
static Server *server_new(int stream) {
  Server *s = cvobj_alloc(sizeof(Server), CVOBJ_KIND_OTHER, server_destroy);
  s->tag = TAG_SERVER; s->sock = -1; s->stream = stream; s->xml[0] = 1;
  return s;
}
/* a server without a stream */
void *CreateGevServer(void) { return server_new(0); }
/* a server with a stream of the size (dynamic: at most the size) and pixel format of the init block */
void *CreateGevServer2(int driver, const void *init) {
  const FixedInit *f = init;
  if (driver != DRV_AUTO && driver != DRV_SOCKET) {
    CvStubSetError(driver == DRV_FILTER ? E_NOTSUPPORTED : E_PARAMETER,
                   "driver %d is not available: only the socket driver is", driver);
    return NULL;
  }
  if (!f || (f->type != INIT_FIXED && f->type != INIT_DYNAMIC)) {
    CvStubSetError(E_PARAMETER, "no init block of a known type");
    return NULL;
  }
  uint32_t w = f->type == INIT_DYNAMIC ? ((const DynInit *)f)->maxw : f->width;
  uint32_t h = f->type == INIT_DYNAMIC ? ((const DynInit *)f)->maxh : f->height;
  if (!w || !h || !(f->pixfmt >> 16 & 0xFF)) {
    CvStubSetError(E_PARAMETER, "a %u x %u stream of pixel format 0x%08x cannot be served", w, h, f->pixfmt);
    return NULL;
  }
  Server *s = server_new(1);
  s->dynamic = f->type == INIT_DYNAMIC; s->pixfmt = f->pixfmt; s->width = w; s->height = h;
  snprintf(s->pixname, sizeof s->pixname, "%s", f->pixname ? f->pixname : "");
  return s;
}

/* connection and acquisition callbacks: a client would cause them, and none connects */
int GSRegisterEvent(void *server, int id, void (*cb)(void *), void *priv, void **cbid) {
  Server *s = SERVER(server);
  if (!s) return E_PARAMETER;
  if (id < 0 || id > 4 || !cb || !cbid) return CvStubSetError(E_PARAMETER, "no server event %d or no callback", id);
  Cb *c = calloc(1, sizeof(Cb));
  *c = (Cb){s->cbs, id, (void (*)(void))cb, priv};
  s->cbs = *cbid = c;
  return 0;
}

/* binds the GVCP port of the address (host byte order), which must be a loopback address */
int GSStartIPv4(void *server, int ipv4) {
  Server *s = SERVER(server);
  uint32_t a = (uint32_t)ipv4;
  if (!s) return E_PARAMETER;
  if (s->started) return CvStubSetError(E_BUSY, "the server is already started");
  if (a >> 24 != 127)
    return CvStubSetError(E_NOTSUPPORTED, "%u.%u.%u.%u is no loopback address: this stand-in serves on this machine only",
                          a >> 24, a >> 16 & 255, a >> 8 & 255, a & 255);
  struct sockaddr_in sa = {.sin_family = AF_INET, .sin_port = htons(GVCP_PORT), .sin_addr.s_addr = htonl(a)};
  int fd = socket(AF_INET, SOCK_DGRAM | SOCK_CLOEXEC, 0);
  if (fd < 0 || bind(fd, (struct sockaddr *)&sa, sizeof sa) < 0) {
    int e = errno;
    if (fd >= 0) close(fd);
    return CvStubSetError(e == EADDRINUSE ? E_BUSY : E_ERROR, "cannot bind UDP port %d of %s: %s", GVCP_PORT,
                          inet_ntoa(sa.sin_addr), strerror(e));
  }
  s->sock = fd;
  s->started = 1;
  return 0;
}
/* closes the socket and releases the blocks held */
int GSStop(void *server) {
  Server *s = SERVER(server);
  if (!s) return E_PARAMETER;
  if (!s->started) return CvStubSetError(E_ERROR, "the server is not started");
  close(s->sock);
  s->sock = -1;
  s->started = 0;
  held_release(s, 0);
  return 0;
}

/* the socket driver is the only one there is */
int GSDriverType(void *server, int *type) {
  if (!SERVER(server) || !type) return E_PARAMETER;
  *type = DRV_SOCKET;
  return 0;
}

/* Info 0-2: XML version major, minor, subminor; 3: the user's version text */
int GSGetInfoAsInteger(void *server, int cmd, int64_t *info) {
  Server *s = SERVER(server);
  if (!s || !info) return E_PARAMETER;
  if (cmd < 0 || cmd > 2) return CvStubSetError(E_NOTSUPPORTED, "server info %d is no integer", cmd);
  *info = s->xml[cmd];
  return 0;
}
int GSSetInfoAsInteger(void *server, int cmd, int64_t info) {
  Server *s = SERVER(server);
  int r;
  if (!s) return E_PARAMETER;
  if (cmd < 0 || cmd > 2) return CvStubSetError(E_NOTSUPPORTED, "server info %d is no integer", cmd);
  if ((r = srv_fixed(s)) < 0) return r;
  s->xml[cmd] = info;
  return 0;
}
static int srv_text(void *server, int cmd, const char **out, char *t) {
  Server *s = SERVER(server);
  if (!s) return E_PARAMETER;
  if (cmd < 0 || cmd > 3) return CvStubSetError(E_NOTSUPPORTED, "no server info %d", cmd);
  if (cmd < 3) snprintf(t, 32, "%lld", (long long)s->xml[cmd]);
  *out = cmd < 3 ? t : s->user ? s->user : "";
  return 0;
}
int GSGetInfoAsString(void *server, int cmd, char *info, intptr_t *size) {
  const char *s; char t[32]; int r = srv_text(server, cmd, &s, t);
  return r < 0 ? r : CvStubPutA(s, info, size);
}
int GSGetInfoAsStringW(void *server, int cmd, uint16_t *info, intptr_t *size) {
  const char *s; char t[32]; int r = srv_text(server, cmd, &s, t);
  return r < 0 ? r : CvStubPutW(s, info, size);
}
int GSSetInfoAsString(void *server, int cmd, const char *info) {
  Server *s = SERVER(server);
  int64_t v;
  if (!s) return E_PARAMETER;
  if (cmd < 3)
    return parse_int(info, &v) ? CvStubSetError(E_PARAMETER, "'%s' is no number", info ? info : "")
                               : GSSetInfoAsInteger(server, cmd, v);
  if (cmd > 3 || !info) return CvStubSetError(E_NOTSUPPORTED, "no server info %d or no text", cmd);
  int r = srv_fixed(s);
  if (r < 0) return r;
  free(s->user);
  s->user = strdup(info);
  return 0;
}
int GSSetInfoAsStringW(void *server, int cmd, const uint16_t *info) {
  return CVSTUB_UTF8(s, info, GSSetInfoAsString(server, cmd, s));
}

/* the bound address and port; 0 while not started */
int GSGetLocalIPv4(void *server, int *ipv4, uint16_t *port) {
  Server *s = SERVER(server);
  struct sockaddr_in sa = {0};
  socklen_t len = sizeof sa;
  if (!s || !ipv4 || !port) return E_PARAMETER;
  if (s->started && getsockname(s->sock, (struct sockaddr *)&sa, &len) < 0)
    return CvStubSetError(E_ERROR, "getsockname: %s", strerror(errno));
  *ipv4 = (int)ntohl(sa.sin_addr.s_addr);
  *port = ntohs(sa.sin_port);
  return 0;
}
/* the client's address: no client connects, so there is none (0) */
int GSGetRemoteIPv4(void *server, int *ipv4, uint16_t *port) {
  if (!SERVER(server) || !ipv4 || !port) return E_PARAMETER;
  *ipv4 = 0;
  *port = 0;
  return 0;
}

/* ---- stream ---- */

static Server *stream_of(void *server) {
  Server *s = SERVER(server);
  if (s && !s->stream) CvStubSetError(E_NOTSUPPORTED, "this server was created without a stream");
  return s && s->stream ? s : NULL;
}
int GSGetPacketResendBuffers(void *server, int *count) {
  Server *s = stream_of(server);
  if (!s || !count) return s ? E_PARAMETER : ERR();
  *count = s->resend;
  return 0;
}
int GSSetPacketResendBuffers(void *server, int count) {
  Server *s = stream_of(server);
  if (!s) return ERR();
  if (count < 0) return CvStubSetError(E_PARAMETER, "%d resend buffers", count);
  s->resend = count;
  held_release(s, count + 1);
  return 0;
}
static int stream_check(Server *s, uint32_t w, uint32_t h) {
  if (!s->started) return CvStubSetError(E_NOTSUPPORTED, "the server is not started");
  if (w && h && (s->dynamic ? w <= s->width && h <= s->height : w == s->width && h == s->height)) return 0;
  return CvStubSetError(E_PARAMETER, "a %u x %u image does not fit the server's %s%u x %u", w, h,
                        s->dynamic ? "maximum " : "", s->width, s->height);
}
/* the block is the last one sent; older ones beyond the resend buffers are released */
static int hold(Server *s, void (*release)(void *), void *priv, void *image) {
  s->held = realloc(s->held, (s->nheld + 1) * sizeof(Block));
  s->held[s->nheld++] = (Block){release, priv, image};
  held_release(s, s->resend + 1);
  return 0;
}
/* an image whose planes together have the pixel format's bits per pixel (mono: one plane) */
int GSSendImageCB(void *server, void *image, void (*release)(void *), void *priv) {
  Server *s = stream_of(server);
  int r, planes, bits = 0;
  if (!s) return ERR();
  if (!IsImage(image)) return CvStubSetError(E_NOIMAGE, "%p is no image", image);
  if ((r = stream_check(s, (uint32_t)ImageWidth(image), (uint32_t)ImageHeight(image))) < 0) return r;
  planes = ImageDimension(image);
  for (int p = 0; p < planes; p++) bits += 8 * BytesPerPixel(ImageDatatype(image, p));
  if ((uint32_t)bits != (s->pixfmt >> 16 & 0xFF) || (s->pixfmt >> 24 == 1 && planes != 1))
    return CvStubSetError(E_DATATYPE, "an image of %d planes, %d bits per pixel, is no %s image", planes, bits, s->pixname);
  ShareObject(image);
  return hold(s, release, priv, image);
}
/* an image or chunk-image block: the server's pixel format, a size it takes, and a buffer that
 * holds the described lines (with their padding); a chunk payload holds the image and its chunks */
int GSSendBlock(void *server, const void *info, void *data, size_t size, void (*release)(void *), void *priv) {
  Server *s = stream_of(server);
  const ImageBlock *b = info;
  int r;
  if (!s) return ERR();
  if (!b || (b->type != PT_IMAGE && b->type != PT_CHUNK))
    return CvStubSetError(E_NOTSUPPORTED, "payload type 0x%x is not served", b ? b->type : 0);
  if (b->pixfmt != s->pixfmt)
    return CvStubSetError(E_DATATYPE, "pixel format 0x%08x is not the server's %s", b->pixfmt, s->pixname);
  if ((r = stream_check(s, b->width, b->height)) < 0) return r;
  uint64_t need = ((uint64_t)b->width * (b->pixfmt >> 16 & 0xFF) + 7) / 8 + b->xpad;
  need = need * b->height + b->ypad;
  uint64_t total = b->type == PT_CHUNK ? ((const ChunkBlock *)b)->chunk : need;
  if (!data || total < need || total > size)
    return CvStubSetError(E_PARAMETER, "a %zu-byte buffer does not hold the %llu bytes described (%llu of image)", size,
                          (unsigned long long)total, (unsigned long long)need);
  return hold(s, release, priv, NULL);
}

/* GenApi events get ids from 0x9000 on, one per name; only a client turns one on, and none connects */
int GSRegisterGenApiEvent(void *server, const char *name, int ns, uint16_t *id) {
  Server *s = SERVER(server);
  int r;
  if (!s) return E_PARAMETER;
  if (!ident(name) || ns < 0 || ns > 2 || !id)
    return CvStubSetError(E_PARAMETER, "'%s' in namespace %d is no event name", name ? name : "", ns);
  if ((r = srv_fixed(s)) < 0) return r;
  for (int i = 0; i < s->nevents; i++)
    if (!strcmp(s->events[i], name)) return *id = (uint16_t)(EVENT_BASE + i), 0; /* registered already */
  s->events = realloc(s->events, (s->nevents + 1) * sizeof(char *));
  s->events[s->nevents] = strdup(name);
  *id = (uint16_t)(EVENT_BASE + s->nevents++);
  return 0;
}
static Server *event_of(void *server, unsigned id) {
  Server *s = SERVER(server);
  if (s && (id < EVENT_BASE || id - EVENT_BASE >= (unsigned)s->nevents)) {
    CvStubSetError(E_PARAMETER, "no GenApi event 0x%04x", id);
    return NULL;
  }
  return s;
}
int GSIsGenApiEventActive(void *server, uint16_t id, int *active) {
  if (!event_of(server, id) || !active) return E_PARAMETER;
  *active = 0;
  return 0;
}
/* an event no client turned on is not sent */
int GSSendEvent(void *server, uint16_t id) {
  Server *s = event_of(server, id);
  if (!s) return E_PARAMETER;
  return s->started ? 0 : CvStubSetError(E_NOTSUPPORTED, "the server is not started");
}

/* ---- the server's node map: node names are unique without their namespace prefix ---- */

static Node *srv_find(Server *s, const char *name) {
  for (int i = 0; name && i < s->n; i++) if (named(s->nodes[i], name)) return s->nodes[i];
  return NULL;
}
int GSAddNode(void *server, void *node) {
  Server *s = SERVER(server);
  Node *n = s ? NODE(node) : NULL;
  int r;
  if (!n) return E_PARAMETER;
  if ((r = srv_fixed(s)) < 0) return r;
  if (n->srv) return CvStubSetError(E_PARAMETER, "%s already belongs to a node map", n->name);
  if (srv_find(s, n->name)) return CvStubSetError(E_PARAMETER, "the node map already has a node %s", n->name);
  s->nodes = realloc(s->nodes, (s->n + 1) * sizeof(Node *));
  s->nodes[s->n++] = n;
  n->srv = s;
  cvobj_share(n);
  return 0;
}
int GSRemoveNode(void *server, void *node) {
  Server *s = SERVER(server);
  Node *n = s ? NODE(node) : NULL;
  int r;
  if (!n) return E_PARAMETER;
  if ((r = srv_fixed(s)) < 0) return r;
  for (int i = 0; i < s->n; i++)
    if (s->nodes[i] == n) {
      memmove(s->nodes + i, s->nodes + i + 1, (--s->n - i) * sizeof(Node *));
      n->srv = NULL;
      cvobj_release(n);
      return 0;
    }
  return CvStubSetError(E_PARAMETER, "%s is not in this node map", n->name);
}
int GSNodeCount(void *server, intptr_t *count) {
  Server *s = SERVER(server);
  if (!s || !count) return E_PARAMETER;
  *count = s->n;
  return 0;
}
static int srv_list(void *server, intptr_t idx, const char **name) {
  Server *s = SERVER(server);
  if (!s) return E_PARAMETER;
  if (idx < 0 || idx >= s->n) return CvStubSetError(E_INDEX, "no node %ld in the node map", (long)idx);
  *name = s->nodes[idx]->name;
  return 0;
}
int GSNodeList(void *server, intptr_t idx, char *name, intptr_t *size) {
  const char *s; int r = srv_list(server, idx, &s);
  return r < 0 ? r : CvStubPutA(s, name, size);
}
int GSNodeListW(void *server, intptr_t idx, uint16_t *name, intptr_t *size) {
  const char *s; int r = srv_list(server, idx, &s);
  return r < 0 ? r : CvStubPutW(s, name, size);
}
/* hands out a shared reference */
int GSGetNode(void *server, const char *name, void **node) {
  Server *s = SERVER(server);
  Node *n;
  if (!s || !node) return E_PARAMETER;
  if (!(n = srv_find(s, name)))
    return *node = NULL, CvStubSetError(E_NOTPRESENT, "the node map has no node '%s'", name ? name : "");
  cvobj_share(n);
  *node = n;
  return 0;
}
int GSGetNodeW(void *server, const uint16_t *name, void **node) {
  return CVSTUB_UTF8(s, name, GSGetNode(server, s, node));
}

/* the last error of the calling thread (all stand-ins share it) */
int GSGetLastErrorString(char *buf, intptr_t *size) {
  const char *t;
  CvStubGetError(&t);
  return CvStubPutA(t, buf, size);
}

/* ---- the machine's IPv4 interfaces (getifaddrs), host byte order ---- */

static void iflist_destroy(CvObject *o) { free(((IfList *)o)->a); free(o); }
void *CreateInterfaceList(void) {
  struct ifaddrs *ifs;
  if (getifaddrs(&ifs) < 0) {
    CvStubSetError(E_ERROR, "getifaddrs: %s", strerror(errno));
    return NULL;
  }
  IfList *l = cvobj_alloc(sizeof(IfList), CVOBJ_KIND_OTHER, iflist_destroy);
  l->tag = TAG_IFLIST;
  for (struct ifaddrs *i = ifs; i; i = i->ifa_next)
    if (i->ifa_addr && i->ifa_addr->sa_family == AF_INET) {
      l->a = realloc(l->a, (l->n + 1) * sizeof *l->a);
      l->a[l->n][0] = ntohl(((struct sockaddr_in *)i->ifa_addr)->sin_addr.s_addr);
      l->a[l->n++][1] = i->ifa_netmask ? ntohl(((struct sockaddr_in *)i->ifa_netmask)->sin_addr.s_addr) : 0;
    }
  freeifaddrs(ifs);
  return l;
}
intptr_t ILCount(void *list) {
  IfList *l = as(list, CVOBJ_KIND_OTHER, TAG_IFLIST, "interface list");
  return l ? l->n : 0;
}
static int il_get(void *list, intptr_t idx, int k, int *out) {
  IfList *l = as(list, CVOBJ_KIND_OTHER, TAG_IFLIST, "interface list");
  if (!l || !out) return E_PARAMETER;
  if (idx < 0 || idx >= l->n) return CvStubSetError(E_INDEX, "no interface %ld", (long)idx);
  *out = (int)l->a[idx][k];
  return 0;
}
int ILIPv4Address(void *list, intptr_t idx, int *ipv4) { return il_get(list, idx, 0, ipv4); }
int ILIPv4SubnetMask(void *list, intptr_t idx, int *mask) { return il_get(list, idx, 1, mask); }

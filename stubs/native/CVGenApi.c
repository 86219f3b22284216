/* Stand-in, not the vendor runtime: libCVGenApi, the GenICam node maps behind the wrappers' GenApiLib
 * and EditBindings' CVGenApiLib. A node map is really loaded from a GenICam XML file (libxml2);
 * nodes are CvObjects (cvobject.h, freed by libCVCImg's ReleaseObject). There is no device behind
 * it: values live in the nodes themselves (pValue/pMin/pMax/pInc/pIs* links are followed), a Port
 * holds the memory of the registers on it, each FileSelector entry a file's bytes. Feature sets
 * are saved and loaded as text (the streamable values), node map streams dump values as JSON.
 * Ansi entry points take UTF-8 char*, the ...W ones UTF-16. String outputs use size-then-fill: a
 * NULL buffer only reports the size (characters including the terminating zero). */
#include <ctype.h>
#include <float.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <libxml/parser.h>
#include <libxml/hash.h>
#include "cvobject.h"
#include "cvcimg.h"

enum { NT_Boolean = 1, NT_Category, NT_Command, NT_Enumeration, NT_EnumEntry, NT_Float, NT_Integer,
       NT_String, NT_Port, NT_Node };
enum { AM_NI, AM_NA, AM_RO, AM_WO, AM_RW };

typedef struct { char *k, *v; } Prop;
typedef struct Reg { void (*cb)(void *node, void *priv); void *priv; struct Reg *next; } Reg;
typedef struct NodeMap NodeMap;
typedef struct Node {
  CvObject obj;
  NodeMap *map; /* NULL once the map is gone */
  int type, idx, verify;
  char *name, *sym; /* sym: symbolic name of an EnumEntry */
  Prop *p; int np;  /* child elements of the XML node, in order */
  int64_t ival; double fval; char *sval;
  long polled;
  Reg *regs;
  unsigned char *mem; int64_t memlen; /* a Port's memory, a FileSelector entry's file */
} Node;
struct NodeMap {
  CvObject obj;
  Node **nodes; int n, cap;
  xmlHashTablePtr byname;
  Prop *attrs; int nattrs; /* attributes of RegisterDescription */
};
typedef struct { char t; int64_t i; double f; const char *s; } Var; /* t: i, f, b, s */

static const char *prop(Prop *p, int np, const char *k) {
  for (int i = 0; i < np; i++) if (!strcmp(p[i].k, k)) return p[i].v;
  return NULL;
}
static void add_prop(Prop **p, int *np, const char *k, const char *v) {
  *p = realloc(*p, (*np + 1) * sizeof(Prop));
  (*p)[*np].k = strdup(k); (*p)[*np].v = strdup(v); (*np)++;
}
static void free_props(Prop *p, int np) {
  for (int i = 0; i < np; i++) { free(p[i].k); free(p[i].v); }
  free(p);
}
#define NPROP(n, k) prop((n)->p, (n)->np, k)

static Node *find(NodeMap *m, const char *name) {
  return m && m->byname && name ? xmlHashLookup(m->byname, (const xmlChar *)name) : NULL;
}
static Node *link_(Node *n, const char *k) { return n->map ? find(n->map, NPROP(n, k)) : NULL; }
/* the node that holds the value: follows pValue */
static Node *cell(Node *n) {
  Node *t;
  for (int d = 0; d < 8 && (t = link_(n, "pValue")); d++) n = t;
  return n;
}

static int parse_int(const char *s, int64_t *o) {
  char *e;
  if (!s || !*s) return E_PARAMETER;
  *o = strtoll(s, &e, 0);
  return *e ? E_PARAMETER : 0;
}
static int parse_flt(const char *s, double *o) {
  char *e;
  if (!s || !*s) return E_PARAMETER;
  *o = strtod(s, &e);
  return *e ? E_PARAMETER : 0;
}
static int parse_bool(const char *s, int64_t *o) {
  static const char *t[] = {"1", "true", "yes", "on"}, *f[] = {"0", "false", "no", "off"};
  for (int i = 0; i < 4; i++) {
    if (s && !strcasecmp(s, t[i])) return *o = 1, 0;
    if (s && !strcasecmp(s, f[i])) return *o = 0, 0;
  }
  return parse_int(s, o);
}
static int word(const char *s, const char *const *w, int nw, int first, int def) {
  for (int i = 0; s && i < nw; i++) if (!strcmp(s, w[i])) return first + i;
  return def;
}

static int64_t cell_int(Node *c) {
  int64_t v = 0;
  if (c->type == NT_Float) return (int64_t)c->fval;
  if (c->type == NT_String) parse_int(c->sval, &v); else v = c->ival;
  return v;
}
static double cell_flt(Node *c) {
  double v = 0;
  if (c->type == NT_Float) return c->fval;
  if (c->type == NT_String) parse_flt(c->sval, &v); else v = (double)c->ival;
  return v;
}
static void cell_put(Node *c, int64_t i, double f, int isf) {
  char t[64];
  if (c->type == NT_Float) c->fval = isf ? f : (double)i;
  else if (c->type == NT_String) {
    isf ? snprintf(t, sizeof t, "%.15g", f) : snprintf(t, sizeof t, "%lld", (long long)i);
    free(c->sval); c->sval = strdup(t);
  } else c->ival = isf ? (int64_t)f : i;
}

static int access_mode(Node *n, int d) {
  Node *t;
  if ((t = link_(n, "pIsImplemented")) && !cell_int(cell(t))) return AM_NI;
  if ((t = link_(n, "pIsAvailable")) && !cell_int(cell(t))) return AM_NA;
  int am = n->type == NT_Category || n->type == NT_EnumEntry ? AM_RO : n->type == NT_Command ? AM_WO : AM_RW;
  if (d < 8 && (t = link_(n, "pValue"))) am = access_mode(t, d + 1);
  static const char *ams[] = {"NI", "NA", "RO", "WO", "RW"};
  const char *s = NPROP(n, "ImposedAccessMode");
  int im = word(s ? s : NPROP(n, "AccessMode"), ams, 5, AM_NI, -1);
  if (im >= 0 && (am == AM_RW || im < AM_RO)) am = im;
  if ((t = link_(n, "pIsLocked")) && cell_int(cell(t))) am = am == AM_RW ? AM_RO : am == AM_WO ? AM_NA : am;
  return am;
}

/* limits: the p-link, else the element, else the default */
static int64_t lim_int(Node *n, const char *k, int64_t def) {
  char pk[16]; Node *t; int64_t v;
  snprintf(pk, sizeof pk, "p%s", k);
  if ((t = link_(n, pk))) return cell_int(cell(t));
  return parse_int(NPROP(n, k), &v) ? def : v;
}
static int lim_flt(Node *n, const char *k, double def, double *o) {
  char pk[16]; Node *t;
  snprintf(pk, sizeof pk, "p%s", k);
  if ((t = link_(n, pk))) return *o = cell_flt(cell(t)), 0;
  if (!parse_flt(NPROP(n, k), o)) return 0;
  *o = def;
  return E_NOTSUPPORTED;
}

static Node *entry_at(Node *e, int idx, int *count) {
  Node *r = NULL; int c = 0;
  for (int i = 0; i < e->np; i++)
    if (!strcmp(e->p[i].k, "EnumEntry") && c++ == idx) r = find(e->map, e->p[i].v);
  if (count) *count = c;
  return r;
}
static Node *entry_by(Node *e, const char *sym, int64_t val) {
  Node *x;
  for (int i = 0; (x = entry_at(e, i, NULL)); i++)
    if (sym ? !strcmp(x->sym, sym) || !strcmp(x->name, sym) : x->ival == val) return x;
  return NULL;
}

/* ---- values ---- */
static int read_value(Node *n, Var *v) {
  Node *c = cell(n);
  switch (n->type) {
  case NT_Integer: case NT_Enumeration: v->t = 'i'; v->i = cell_int(c); return 0;
  case NT_EnumEntry: v->t = 'i'; v->i = n->ival; return 0;
  case NT_Float: v->t = 'f'; v->f = cell_flt(c); return 0;
  case NT_Boolean: {
    int64_t on = 1;
    if (c == n) { v->t = 'b'; v->i = n->ival != 0; return 0; }
    parse_int(NPROP(n, "OnValue"), &on);
    v->t = 'b'; v->i = cell_int(c) == on; return 0;
  }
  case NT_String:
    if (c->type != NT_String) return E_NOTSUPPORTED;
    v->t = 's'; v->s = c->sval ? c->sval : ""; return 0;
  case NT_Command: v->t = 'b'; v->i = 1; return 0; /* executes at once, so always done */
  }
  return E_NOTSUPPORTED;
}
static int var_int(Var *v, int64_t *o) {
  if (v->t == 's') return parse_int(v->s, o);
  *o = v->t == 'f' ? (int64_t)v->f : v->i;
  return 0;
}
static int var_flt(Var *v, double *o) {
  if (v->t == 's') return parse_flt(v->s, o);
  *o = v->t == 'f' ? v->f : (double)v->i;
  return 0;
}
static int var_bool(Var *v, int64_t *o) {
  if (v->t == 's') return parse_bool(v->s, o);
  *o = v->t == 'f' ? v->f != 0 : v->i != 0;
  return 0;
}
/* the result r of a read into v, else v as the output's type into o */
static int out_int(int r, Var *v, int64_t *o) { return r < 0 ? r : var_int(v, o) ? E_NOTSUPPORTED : 0; }
static int out_flt(int r, Var *v, double *o) { return r < 0 ? r : var_flt(v, o) ? E_NOTSUPPORTED : 0; }
static int out_bool(int r, Var *v, int *o) { /* a 32-bit 0/1 */
  int64_t b;
  if (r < 0) return r;
  if (var_bool(v, &b)) return E_NOTSUPPORTED;
  *o = b != 0;
  return 0;
}
static const char *var_str(Var *v, char *t) {
  if (v->t == 's') return v->s;
  if (v->t == 'f') snprintf(t, 64, "%.15g", v->f); else snprintf(t, 64, "%lld", (long long)v->i);
  return t;
}

static void fire(Node *n) {
  for (Reg *r = n->regs, *nx; r; r = nx) { nx = r->next; r->cb(n, r->priv); }
}
/* calls the update callbacks of n, of its value node and of nodes that depend on those */
static void notify(Node *n) {
  static const char *deps[] = {"pValue", "pMin", "pMax", "pInc", "pIsAvailable", "pIsImplemented",
                               "pIsLocked", "pInvalidator", "pVariable"};
  NodeMap *m = n->map;
  if (!m) { fire(n); return; }
  char *hit = calloc(m->n, 1);
  hit[n->idx] = 1; hit[cell(n)->idx] = 1;
  for (int pass = 0, more = 1; more && pass < 4; pass++) {
    more = 0;
    for (int j = 0; j < m->n; j++) {
      Node *x = m->nodes[j], *t;
      for (int i = 0; !hit[j] && i < x->np; i++)
        if (word(x->p[i].k, deps, 9, 1, 0) && (t = find(m, x->p[i].v)) && hit[t->idx]) hit[j] = more = 1;
    }
  }
  for (int j = 0; j < m->n; j++) if (hit[j]) fire(m->nodes[j]);
  free(hit);
}

/* checks v for n and, unless dry, stores it and calls the update callbacks */
static int write_value(Node *n, Var *v, int dry) {
  Node *c = cell(n), *e;
  int64_t i = 0, on = 1, off = 0; double f = 0, lo, hi; int r, isf = 0;
  char t[64]; const char *s = NULL;
  switch (n->type) {
  case NT_Integer:
    if ((r = var_int(v, &i))) return r;
    int64_t mn = lim_int(n, "Min", INT64_MIN), inc = lim_int(n, "Inc", 1);
    if (i < mn || i > lim_int(n, "Max", INT64_MAX) || (inc > 1 && (i - mn) % inc)) return E_PARAMETER;
    break;
  case NT_Float:
    if ((r = var_flt(v, &f))) return r;
    lim_flt(n, "Min", -DBL_MAX, &lo); lim_flt(n, "Max", DBL_MAX, &hi);
    if (f < lo || f > hi) return E_PARAMETER;
    isf = 1; break;
  case NT_Boolean:
    if ((r = var_bool(v, &i))) return r;
    parse_int(NPROP(n, "OnValue"), &on); parse_int(NPROP(n, "OffValue"), &off);
    i = c == n ? i != 0 : i ? on : off; break;
  case NT_String:
    if (c->type != NT_String) return E_NOTSUPPORTED;
    s = var_str(v, t); break;
  case NT_Enumeration:
    if (v->t == 's') e = entry_by(n, v->s, 0);
    else if ((r = var_int(v, &i))) return r;
    else e = entry_by(n, NULL, i);
    if (!e || access_mode(e, 0) < AM_RO) return E_PARAMETER;
    i = e->ival; break;
  case NT_Command:
    if ((r = var_bool(v, &i))) return r;
    if (!i) return 0;
    i = 1; parse_int(NPROP(n, "CommandValue"), &i); break;
  default: return E_NOTSUPPORTED;
  }
  if (dry) return 0;
  if (s) { char *d = strdup(s); free(c->sval); c->sval = d; }
  else if (n->type != NT_Command || c != n) cell_put(c, i, f, isf);
  notify(n);
  return 0;
}

static int get_value(void *h, Var *v) {
  Node *n = h;
  if (!cvobj_is(n, CVOBJ_KIND_NODE)) return E_PARAMETER;
  int am = n->type == NT_Command ? AM_RO : access_mode(n, 0);
  if (am != AM_RO && am != AM_RW) return E_ACCESS;
  return read_value(n, v);
}
/* dry: only checks that the value would be taken */
static int assign(void *h, Var v, int dry) {
  Node *n = h;
  if (!cvobj_is(n, CVOBJ_KIND_NODE)) return E_PARAMETER;
  int am = access_mode(n, 0);
  if (am != AM_WO && am != AM_RW) return CvStubSetError(E_ACCESS, "%s is not writable", n->name);
  int r = write_value(n, &v, dry);
  if (r < 0) CvStubSetError(r, "%s: value not accepted", n->name);
  return r;
}
static int set_value(void *h, Var v) { return assign(h, v, 0); }
/* value as text: enumerations and entries give their symbolic name */
static int get_text(void *h, const char **s, char *t) {
  Var v; Node *n = h, *e;
  int r = get_value(h, &v);
  if (r < 0) return r;
  if (n->type == NT_EnumEntry) return *s = n->sym, 0;
  if (n->type == NT_Enumeration) return (e = entry_by(n, NULL, v.i)) ? (*s = e->sym, 0) : E_NOTSUPPORTED;
  *s = var_str(&v, t);
  return 0;
}

/* ---- node info (ids as in the wrappers' NodeInfo / TNodeInfo) ---- */
static int info(void *h, int cmd, Var *v) {
  static const char *vis[] = {"Beginner", "Expert", "Guru"}, *cache[] = {"NoCache", "WriteThrough", "WriteAround"},
                    *rep[] = {"Linear", "Logarithmic", "Boolean", "PureNumber", "HexNumber", "IPV4Address", "MACAddress"};
  Node *n = h; const char *s; int c;
  if (!cvobj_is(n, CVOBJ_KIND_NODE)) return E_PARAMETER;
  v->t = 'i'; v->i = 0;
  switch (cmd) {
  case 0: v->t = 's'; v->s = n->name; return 0;
  case 1: v->t = 's'; v->s = (s = NPROP(n, "DisplayName")) ? s : n->name; return 0;
  case 2: v->i = access_mode(n, 0); return 0;
  case 3: case 4: case 5: {
    static const char *k[] = {"Max", "Min", "Inc"};
    static const int64_t d[] = {INT64_MAX, INT64_MIN, 1};
    if (n->type == NT_Integer) { v->i = lim_int(n, k[cmd - 3], d[cmd - 3]); return 0; }
    if (n->type != NT_Float) return E_NOTSUPPORTED;
    v->t = 'f';
    return lim_flt(n, k[cmd - 3], cmd == 3 ? DBL_MAX : -DBL_MAX, &v->f) && cmd == 5 ? E_NOTSUPPORTED : 0;
  }
  case 6: if (n->type != NT_Enumeration) return E_NOTSUPPORTED;
    entry_at(n, -1, &c); v->i = c; return 0;
  case 7: v->t = 'b'; v->i = (s = NPROP(n, "Streamable")) && !strcmp(s, "Yes"); return 0;
  case 8: v->i = word(NPROP(n, "Cachable"), cache, 3, 0, 1); return 0;
  case 9: case 10: case 13: case 17: {
    const char *k = cmd == 9 ? "ToolTip" : cmd == 10 ? "Description" : cmd == 13 ? "EventID" : "Unit";
    v->t = 's'; v->s = (s = NPROP(n, k)) ? s : ""; return 0;
  }
  case 11: v->i = (s = NPROP(n, "Visibility")) && !strcmp(s, "Invisible") ? -1 : word(s, vis, 3, 0, 0); return 0;
  case 12: v->i = -1; parse_int(NPROP(n, "PollingTime"), &v->i); return 0;
  case 14: parse_int(NPROP(n, "Address"), &v->i); return 0;
  case 15: if (n->type == NT_Port) v->i = n->memlen; else parse_int(NPROP(n, "Length"), &v->i); return 0;
  case 16: v->i = word(NPROP(n, "Representation"), rep, 7, 0, 3); return 0;
  case 18: v->t = 's'; v->s = (s = NPROP(n, "pAlias")) ? s : ""; return 0;
  case 19: v->t = 'b'; v->i = (s = NPROP(n, "IsDeprecated")) && !strcmp(s, "Yes"); return 0;
  case 20: /* a feature: listed by some category */
    v->t = 'b';
    for (int j = 0; n->map && j < n->map->n; j++) {
      Node *x = n->map->nodes[j];
      for (int i = 0; i < x->np; i++) if (!strcmp(x->p[i].k, "pFeature") && !strcmp(x->p[i].v, n->name)) v->i = 1;
    }
    return 0;
  }
  return E_PARAMETER;
}

/* ---- node lists: 0 children of a category, 1 selected, 2 enum entries, 3 selecting ---- */
static int list_item(void *h, int list, int idx, const char **name, int *count) {
  static const char *key[] = {"pFeature", "pSelected", "EnumEntry"};
  Node *n = h; int c = 0;
  if (!cvobj_is(n, CVOBJ_KIND_NODE) || list < 0 || list > 3) return E_PARAMETER;
  *name = NULL;
  if ((list == 0 && n->type != NT_Category) || (list == 2 && n->type != NT_Enumeration)) {
    if (count) *count = 0;
    return E_WRONGOBJ;
  }
  if (list < 3) {
    for (int i = 0; i < n->np; i++) if (!strcmp(n->p[i].k, key[list]) && c++ == idx) *name = n->p[i].v;
  } else {
    for (int j = 0; n->map && j < n->map->n; j++) {
      Node *x = n->map->nodes[j];
      for (int i = 0; i < x->np; i++)
        if (!strcmp(x->p[i].k, "pSelected") && !strcmp(x->p[i].v, n->name)) { if (c++ == idx) *name = x->name; break; }
    }
  }
  if (count) *count = c;
  return count || *name ? 0 : E_PARAMETER;
}

/* ---- loading ---- */
static void node_destroy(CvObject *o) {
  Node *n = (Node *)o;
  for (Reg *r = n->regs, *nx; r; r = nx) { nx = r->next; free(r); }
  free_props(n->p, n->np);
  free(n->name); free(n->sym); free(n->sval); free(n->mem); free(n);
}
static void map_clear(NodeMap *m) {
  for (int i = 0; i < m->n; i++) { m->nodes[i]->map = NULL; cvobj_release(m->nodes[i]); }
  free(m->nodes); m->nodes = NULL; m->n = m->cap = 0;
  if (m->byname) xmlHashFree(m->byname, NULL);
  m->byname = NULL;
  free_props(m->attrs, m->nattrs); m->attrs = NULL; m->nattrs = 0;
}
static void map_destroy(CvObject *o) { map_clear((NodeMap *)o); free(o); }

static int node_type(const char *el) {
  static const struct { const char *e; int t; } tab[] = {
    {"Boolean", NT_Boolean}, {"Category", NT_Category}, {"Command", NT_Command}, {"Enumeration", NT_Enumeration},
    {"EnumEntry", NT_EnumEntry}, {"Float", NT_Float}, {"FloatReg", NT_Float}, {"SwissKnife", NT_Float},
    {"Converter", NT_Float}, {"Integer", NT_Integer}, {"IntReg", NT_Integer}, {"MaskedIntReg", NT_Integer},
    {"IntSwissKnife", NT_Integer}, {"IntConverter", NT_Integer}, {"StructEntry", NT_Integer},
    {"String", NT_String}, {"StringReg", NT_String}, {"Port", NT_Port}};
  for (size_t i = 0; i < sizeof tab / sizeof *tab; i++) if (!strcmp(el, tab[i].e)) return tab[i].t;
  return NT_Node;
}
static char *trimmed(xmlNode *c) {
  char *s = (char *)xmlNodeGetContent(c), *b = s, *e;
  if (!s) return strdup("");
  while (isspace((unsigned char)*b)) b++;
  for (e = b + strlen(b); e > b && isspace((unsigned char)e[-1]); e--) ;
  char *r = strndup(b, e - b);
  xmlFree(s);
  return r;
}

static int load_node(NodeMap *m, xmlNode *e, const char *owner) {
  const char *el = (const char *)e->name;
  if (!strcmp(el, "Group") || !strcmp(el, "StructReg")) {
    for (xmlNode *c = e->children; c; c = c->next)
      if (c->type == XML_ELEMENT_NODE && load_node(m, c, NULL) < 0) return E_ERROR;
    return 0;
  }
  xmlChar *nm = xmlGetProp(e, (const xmlChar *)"Name");
  if (!nm) return 0;
  Node *n = cvobj_alloc(sizeof(Node), CVOBJ_KIND_NODE, node_destroy);
  n->name = strdup((char *)nm);
  xmlFree(nm);
  n->map = m; n->type = node_type(el); n->idx = m->n;
  if (m->n == m->cap) m->nodes = realloc(m->nodes, (m->cap = m->cap * 2 + 64) * sizeof(Node *));
  m->nodes[m->n++] = n;
  if (xmlHashAddEntry(m->byname, (const xmlChar *)n->name, n))
    return CvStubSetError(E_ERROR, "node %s is defined twice", n->name);
  for (xmlNode *c = e->children; c; c = c->next) {
    if (c->type != XML_ELEMENT_NODE) continue;
    if (!strcmp((const char *)c->name, "EnumEntry")) {
      if (load_node(m, c, n->name) < 0) return E_ERROR;
      xmlChar *en = xmlGetProp(c, (const xmlChar *)"Name");
      if (en) { add_prop(&n->p, &n->np, "EnumEntry", (char *)en); xmlFree(en); }
      continue;
    }
    char *t = trimmed(c);
    add_prop(&n->p, &n->np, (const char *)c->name, t);
    free(t);
  }
  const char *v = NPROP(n, "Value");
  if (n->type == NT_Float) parse_flt(v, &n->fval);
  else if (n->type == NT_String) n->sval = strdup(v ? v : "");
  else if (n->type == NT_Boolean) parse_bool(v, &n->ival);
  else parse_int(v, &n->ival);
  if (n->type == NT_EnumEntry) {
    const char *s = NPROP(n, "Symbolic");
    size_t k = owner ? strlen(owner) : 0;
    if (!s && owner && !strncmp(n->name, "EnumEntry_", 10) && !strncmp(n->name + 10, owner, k) && n->name[10 + k] == '_')
      s = n->name + 11 + k;
    n->sym = strdup(s ? s : n->name);
  }
  return 0;
}

static int load_doc(NodeMap *m, xmlDoc *doc) {
  xmlNode *root = doc ? xmlDocGetRootElement(doc) : NULL;
  if (!root || strcmp((const char *)root->name, "RegisterDescription")) {
    xmlError *x = xmlGetLastError();
    if (doc) return CvStubSetError(E_ERROR, "the root element is not RegisterDescription");
    if (x && x->message) return CvStubSetError(E_ERROR, "line %d: %.*s", x->line, (int)strcspn(x->message, "\n"), x->message);
    return CvStubSetError(E_ERROR, "not XML");
  }
  map_clear(m);
  m->byname = xmlHashCreate(256);
  for (xmlAttr *a = root->properties; a; a = a->next) {
    xmlChar *v = xmlNodeGetContent((xmlNode *)a);
    add_prop(&m->attrs, &m->nattrs, (const char *)a->name, v ? (char *)v : "");
    xmlFree(v);
  }
  for (xmlNode *c = root->children; c; c = c->next)
    if (c->type == XML_ELEMENT_NODE && load_node(m, c, NULL) < 0) return map_clear(m), E_ERROR;
  /* every node reference (pValue, pFeature, ...) must name a node */
  for (int j = 0; j < m->n; j++) {
    Node *x = m->nodes[j];
    for (int i = 0; i < x->np; i++)
      if (x->p[i].k[0] == 'p' && isupper((unsigned char)x->p[i].k[1]) && !find(m, x->p[i].v))
        return CvStubSetError(E_ERROR, "node %s: %s refers to the unknown node '%s'", x->name, x->p[i].k,
                              x->p[i].v), map_clear(m), E_ERROR;
  }
  /* a port's memory reaches to the end of the registers on it (pPort, Address, Length) */
  for (int j = 0; j < m->n; j++) {
    Node *x = m->nodes[j], *port = link_(x, "pPort");
    int64_t a, l;
    if (port && port->type == NT_Port && !parse_int(NPROP(x, "Address"), &a) && !parse_int(NPROP(x, "Length"), &l)
        && a >= 0 && l > 0 && a + l > port->memlen)
      port->memlen = a + l;
  }
  return 0;
}

/* ==== exported entry points ==== */

/* the GenApi schema version this stand-in reads */
int GetGenApiVersion(int *major, int *minor, int *subMinor) {
  *major = 1; *minor = 1; *subMinor = 0;
  return 0;
}

int CreateNodeMap(void **nodeMap) {
  if (!nodeMap) return E_PARAMETER;
  *nodeMap = cvobj_alloc(sizeof(NodeMap), CVOBJ_KIND_NODEMAP, map_destroy);
  return *nodeMap ? 0 : E_ERROR;
}

int NMLoadXMLFile(void *nodeMap, const char *fileName) {
  if (!cvobj_is(nodeMap, CVOBJ_KIND_NODEMAP) || !fileName) return E_PARAMETER;
  FILE *f = fopen(fileName, "rb");
  if (!f) return CvStubSetError(E_FILEIO, "cannot open %s", fileName);
  fclose(f);
  xmlResetLastError();
  xmlDoc *doc = xmlReadFile(fileName, NULL, XML_PARSE_NONET | XML_PARSE_NOERROR | XML_PARSE_NOWARNING);
  int r = load_doc(nodeMap, doc);
  xmlFreeDoc(doc);
  return r;
}

int IsNodeMap(void *nodeMap) { return cvobj_is(nodeMap, CVOBJ_KIND_NODEMAP); }
int IsNode(void *node) { return cvobj_is(node, CVOBJ_KIND_NODE); }

int NMNodeCount(void *nodeMap, int *count) {
  if (!cvobj_is(nodeMap, CVOBJ_KIND_NODEMAP)) return E_PARAMETER;
  *count = ((NodeMap *)nodeMap)->n;
  return 0;
}

static int nm_list(void *nodeMap, int index, const char **s) {
  NodeMap *m = nodeMap;
  if (!cvobj_is(m, CVOBJ_KIND_NODEMAP) || index < 0 || index >= m->n) return E_PARAMETER;
  *s = m->nodes[index]->name;
  return 0;
}
int NMListNode(void *nodeMap, int index, char *name, intptr_t *size) {
  const char *s; int r = nm_list(nodeMap, index, &s);
  return r < 0 ? r : CvStubPutA(s, name, size);
}
int NMListNodeW(void *nodeMap, int index, uint16_t *name, intptr_t *size) {
  const char *s; int r = nm_list(nodeMap, index, &s);
  return r < 0 ? r : CvStubPutW(s, name, size);
}

/* hands out a shared reference: the caller releases it with ReleaseObject */
int NMGetNode(void *nodeMap, const char *name, void **node) {
  Node *n;
  if (node) *node = NULL;
  if (!cvobj_is(nodeMap, CVOBJ_KIND_NODEMAP) || !name || !node) return E_PARAMETER;
  if (!(n = find(nodeMap, name))) return E_NOTPRESENT;
  cvobj_share(n);
  *node = n;
  return 0;
}
int NMGetNodeW(void *nodeMap, const uint16_t *name, void **node) {
  return CVSTUB_UTF8(s, name, NMGetNode(nodeMap, s, node));
}

/* node map info: 0 vendor, 1 model, 2-4 schema version, 5-7 device version, 8 namespace,
 * 9 product GUID, 10 version GUID, 11 tooltip */
static int nm_info(void *nodeMap, int cmd, Var *v) {
  static const char *attr[] = {"VendorName", "ModelName", "SchemaMajorVersion", "SchemaMinorVersion",
    "SchemaSubMinorVersion", "MajorVersion", "MinorVersion", "SubMinorVersion", "StandardNameSpace",
    "ProductGuid", "VersionGuid", "ToolTip"};
  NodeMap *m = nodeMap;
  if (!cvobj_is(m, CVOBJ_KIND_NODEMAP) || cmd < 0 || cmd > 11) return E_PARAMETER;
  const char *s = prop(m->attrs, m->nattrs, attr[cmd]);
  v->t = 's'; v->s = s ? s : "";
  if (cmd >= 2 && cmd <= 7) { v->t = 'i'; v->i = 0; parse_int(s, &v->i); }
  return 0;
}
int NMInfoAsInteger(void *nodeMap, int cmd, int64_t *info) { Var v; return out_int(nm_info(nodeMap, cmd, &v), &v, info); }
int NMInfoAsFloat(void *nodeMap, int cmd, double *info) { Var v; return out_flt(nm_info(nodeMap, cmd, &v), &v, info); }
int NMInfoAsBoolean(void *nodeMap, int cmd, int *info) { Var v; return out_bool(nm_info(nodeMap, cmd, &v), &v, info); }
int NMInfoAsString(void *nodeMap, int cmd, char *info, intptr_t *size) {
  Var v; char t[64]; int r = nm_info(nodeMap, cmd, &v);
  return r < 0 ? r : CvStubPutA(var_str(&v, t), info, size);
}
int NMInfoAsStringW(void *nodeMap, int cmd, uint16_t *info, intptr_t *size) {
  Var v; char t[64]; int r = nm_info(nodeMap, cmd, &v);
  return r < 0 ? r : CvStubPutW(var_str(&v, t), info, size);
}

/* nodes with a PollingTime get their update callbacks once that time has passed */
int NMPollNodes(void *nodeMap, int deltaMs) {
  NodeMap *m = nodeMap;
  int64_t pt;
  if (!cvobj_is(m, CVOBJ_KIND_NODEMAP)) return E_PARAMETER;
  for (int j = 0; j < m->n; j++) {
    Node *n = m->nodes[j];
    if (parse_int(NPROP(n, "PollingTime"), &pt) || pt <= 0) continue;
    if ((n->polled += deltaMs) >= pt) { n->polled = 0; notify(n); }
  }
  return 0;
}

int NType(void *node, int *type) {
  if (!cvobj_is(node, CVOBJ_KIND_NODE)) return E_PARAMETER;
  *type = ((Node *)node)->type;
  return 0;
}

/* nothing is cached, so there is nothing to invalidate */
int NInvalidate(void *node) { return cvobj_is(node, CVOBJ_KIND_NODE) ? 0 : E_PARAMETER; }

int NRegisterUpdate(void *node, void (*callback)(void *, void *), void *priv, void **handle) {
  Node *n = node;
  if (!cvobj_is(n, CVOBJ_KIND_NODE) || !callback || !handle) return E_PARAMETER;
  Reg *r = calloc(1, sizeof(Reg));
  r->cb = callback; r->priv = priv; r->next = n->regs; n->regs = r;
  *handle = r;
  return 0;
}
int NDeregisterUpdate(void *node, void *handle) {
  Node *n = node;
  if (!cvobj_is(n, CVOBJ_KIND_NODE)) return E_PARAMETER;
  for (Reg **pp = &n->regs; *pp; pp = &(*pp)->next)
    if (*pp == handle) { Reg *r = *pp; *pp = r->next; free(r); return 0; }
  return E_PARAMETER;
}

int NInfoAsInteger(void *node, int cmd, int64_t *out) { Var v; return out_int(info(node, cmd, &v), &v, out); }
int NInfoAsFloat(void *node, int cmd, double *out) { Var v; return out_flt(info(node, cmd, &v), &v, out); }
int NInfoAsBoolean(void *node, int cmd, int *out) { Var v; return out_bool(info(node, cmd, &v), &v, out); }
int NInfoAsString(void *node, int cmd, char *out, intptr_t *size) {
  Var v; char t[64]; int r = info(node, cmd, &v);
  return r < 0 ? r : CvStubPutA(var_str(&v, t), out, size);
}
int NInfoAsStringW(void *node, int cmd, uint16_t *out, intptr_t *size) {
  Var v; char t[64]; int r = info(node, cmd, &v);
  return r < 0 ? r : CvStubPutW(var_str(&v, t), out, size);
}

/* the index-th entry of an enumeration: its value and symbolic name */
static int info_enum(void *node, int index, int64_t *value, Node **e) {
  Node *n = node;
  if (!cvobj_is(n, CVOBJ_KIND_NODE)) return E_PARAMETER;
  if (n->type != NT_Enumeration) return E_NOTSUPPORTED;
  if (!(*e = entry_at(n, index, NULL))) return E_PARAMETER;
  *value = (*e)->ival;
  return 0;
}
int NInfoEnumW(void *node, int index, int64_t *value, uint16_t *s, intptr_t *size) {
  Node *e; int r = info_enum(node, index, value, &e);
  return r < 0 ? r : CvStubPutW(e->sym, s, size);
}

int NListCount(void *node, int list, int *count) {
  const char *s;
  if (!count) return E_PARAMETER;
  return list_item(node, list, -1, &s, count);
}
int NList(void *node, int list, int index, char *entry, intptr_t *size) {
  const char *s; int r = list_item(node, list, index, &s, NULL);
  return r < 0 ? r : CvStubPutA(s, entry, size);
}
int NListW(void *node, int list, int index, uint16_t *entry, intptr_t *size) {
  const char *s; int r = list_item(node, list, index, &s, NULL);
  return r < 0 ? r : CvStubPutW(s, entry, size);
}

int NGetAsInteger(void *node, int64_t *value) { Var v; return out_int(get_value(node, &v), &v, value); }
int NGetAsFloat(void *node, double *value) { Var v; return out_flt(get_value(node, &v), &v, value); }
int NGetAsBoolean(void *node, int *value) { Var v; return out_bool(get_value(node, &v), &v, value); }
int NGetAsString(void *node, char *value, intptr_t *size) {
  const char *s; char t[64]; int r = get_text(node, &s, t);
  return r < 0 ? r : CvStubPutA(s, value, size);
}
int NGetAsStringW(void *node, uint16_t *value, intptr_t *size) {
  const char *s; char t[64]; int r = get_text(node, &s, t);
  return r < 0 ? r : CvStubPutW(s, value, size);
}

int NSetAsInteger(void *node, int64_t value) { return set_value(node, (Var){'i', value, 0, NULL}); }
int NSetAsFloat(void *node, double value) { return set_value(node, (Var){'f', 0, value, NULL}); }
int NSetAsBoolean(void *node, int value) { return set_value(node, (Var){'b', value != 0, 0, NULL}); }
int NSetAsString(void *node, const char *value) {
  return value ? set_value(node, (Var){'s', 0, 0, value}) : E_PARAMETER;
}
int NSetAsStringW(void *node, const uint16_t *value) {
  return CVSTUB_UTF8(s, value, NSetAsString(node, s));
}

/* verify modes 0 none .. 3 read and write; kept with the node */
int NGetVerifyMode(void *node, int *mode) {
  if (!cvobj_is(node, CVOBJ_KIND_NODE)) return E_PARAMETER;
  *mode = ((Node *)node)->verify;
  return 0;
}
int NSetVerifyMode(void *node, int mode) {
  if (!cvobj_is(node, CVOBJ_KIND_NODE)) return E_PARAMETER;
  ((Node *)node)->verify = mode;
  return 0;
}

/* ---- memory: a port's bytes, or a register's part of them (Address, Length on its pPort) ---- */
static int mem_at(void *h, int64_t addr, intptr_t len, const void *buf, int write, unsigned char **p) {
  Node *n = h, *port;
  int64_t base = 0, size;
  if (!cvobj_is(n, CVOBJ_KIND_NODE) || len < 0 || (len > 0 && !buf)) return E_PARAMETER;
  int am = access_mode(n, 0);
  if (write ? am != AM_WO && am != AM_RW : am != AM_RO && am != AM_RW)
    return CvStubSetError(E_ACCESS, "%s is not %s", n->name, write ? "writable" : "readable");
  port = n->type == NT_Port ? n : link_(n, "pPort");
  if (!port || port->type != NT_Port) return CvStubSetError(E_NOTSUPPORTED, "%s has no memory", n->name);
  size = port->memlen;
  if (port != n && (parse_int(NPROP(n, "Address"), &base) || parse_int(NPROP(n, "Length"), &size)))
    return CvStubSetError(E_NOTSUPPORTED, "%s has no fixed Address and Length", n->name);
  if (addr < 0 || addr > size - len)
    return CvStubSetError(E_PARAMETER, "%s: %lld bytes at %lld are outside its %lld bytes", n->name, (long long)len,
                          (long long)addr, (long long)size);
  if (!port->mem && !(port->mem = calloc(port->memlen > 0 ? port->memlen : 1, 1))) return E_MEMORY;
  *p = port->mem + base + addr;
  return 0;
}
int NGetAsMemory(void *node, int64_t address, void *buffer, intptr_t size) {
  unsigned char *p;
  int r = mem_at(node, address, size, buffer, 0, &p);
  if (r == 0 && size > 0) memcpy(buffer, p, size);
  return r;
}
int NSetAsMemory(void *node, int64_t address, const void *buffer, intptr_t size) {
  unsigned char *p;
  int r = mem_at(node, address, size, buffer, 1, &p);
  if (r == 0 && size > 0) memcpy(p, buffer, size), notify(node);
  return r;
}

/* ---- host files and text buffers ---- */
typedef struct { char *p; size_t n, cap; } Buf;
static void bput(Buf *b, const char *s, size_t k) {
  if (b->n + k + 1 > b->cap) {
    size_t c = (b->n + k + 1) * 2;
    char *q = realloc(b->p, c);
    if (!q) return;
    b->p = q, b->cap = c;
  }
  memcpy(b->p + b->n, s, k);
  b->p[b->n += k] = 0;
}
static void bstr(Buf *b, const char *s) { bput(b, s, strlen(s)); }

/* the whole file with a zero after it; NULL (error set) if it cannot be read */
static char *slurp(const char *path, int64_t *n) {
  FILE *f = path ? fopen(path, "rb") : NULL;
  char *b = NULL;
  long k = -1;
  if (f && !fseek(f, 0, SEEK_END) && (k = ftell(f)) >= 0 && !fseek(f, 0, SEEK_SET) && (b = malloc(k + 1)) &&
      fread(b, 1, k, f) == (size_t)k)
    b[*n = k] = 0;
  else
    free(b), b = NULL, CvStubSetError(E_FILEIO, "cannot read %s", path ? path : "");
  if (f) fclose(f);
  return b;
}
static int spill(const char *path, const void *data, int64_t n) {
  FILE *f = path ? fopen(path, "wb") : NULL;
  int ok = f && fwrite(data, 1, n, f) == (size_t)n;
  if (f && fclose(f)) ok = 0;
  return ok ? 0 : CvStubSetError(E_FILEIO, "cannot write %s", path ? path : "");
}

/* ---- files of the device: each entry of the FileSelector holds its file's bytes. Upload goes from
 * the host to the device, download from the device to the host. ---- */
static int file_entry(void *nodeMap, const char *name, Node **e) {
  Node *sel = cvobj_is(nodeMap, CVOBJ_KIND_NODEMAP) ? find(nodeMap, "FileSelector") : NULL;
  if (!sel || sel->type != NT_Enumeration) return CvStubSetError(E_NOTSUPPORTED, "the node map has no FileSelector");
  if (!name || !(*e = entry_by(sel, name, 0)) || access_mode(*e, 0) < AM_RO)
    return CvStubSetError(E_NOTPRESENT, "the FileSelector has no file '%s'", name ? name : "");
  return 0;
}
static int file_put(void *nodeMap, const char *name, const void *data, int64_t n) {
  Node *e;
  int r = file_entry(nodeMap, name, &e);
  unsigned char *copy = r < 0 ? NULL : malloc(n > 0 ? n : 1);
  if (!copy) return r < 0 ? r : E_MEMORY;
  if (n > 0) memcpy(copy, data, n);
  free(e->mem);
  e->mem = copy, e->memlen = n;
  return 0;
}
int NMUploadFile(void *nodeMap, const char *entry, const char *fileName) {
  int64_t n;
  char *b = slurp(fileName, &n);
  int r = b ? file_put(nodeMap, entry, b, n) : E_FILEIO;
  free(b);
  return r;
}
int NMUploadFileW(void *nodeMap, const uint16_t *entry, const uint16_t *fileName) {
  return CVSTUB_UTF8(e, entry, CVSTUB_UTF8(f, fileName, NMUploadFile(nodeMap, e, f)));
}
int NMUploadFileMemoryW(void *nodeMap, const uint16_t *entry, const void *buffer, intptr_t size) {
  if (size < 0 || (size > 0 && !buffer)) return E_PARAMETER;
  return CVSTUB_UTF8(e, entry, file_put(nodeMap, e, buffer, size));
}
int NMDownloadFile(void *nodeMap, const char *entry, const char *fileName) {
  Node *e;
  int r = file_entry(nodeMap, entry, &e);
  return r < 0 ? r : spill(fileName, e->mem, e->memlen);
}
int NMDownloadFileW(void *nodeMap, const uint16_t *entry, const uint16_t *fileName) {
  return CVSTUB_UTF8(e, entry, CVSTUB_UTF8(f, fileName, NMDownloadFile(nodeMap, e, f)));
}
/* size-then-fill: a NULL buffer only reports the file's size */
static int download_mem(void *nodeMap, const char *entry, void *buffer, intptr_t *size) {
  Node *e;
  int r = file_entry(nodeMap, entry, &e);
  if (r < 0 || !size) return r < 0 ? r : E_PARAMETER;
  int small = buffer && *size < e->memlen;
  if (buffer && !small && e->memlen > 0) memcpy(buffer, e->mem, e->memlen);
  *size = e->memlen;
  return small ? CvStubSetError(E_PARAMETER, "%s has %lld bytes, more than the buffer", entry, (long long)e->memlen) : 0;
}
int NMDownloadFileMemoryW(void *nodeMap, const uint16_t *entry, void *buffer, intptr_t *size) {
  return CVSTUB_UTF8(e, entry, download_mem(nodeMap, e, buffer, size));
}

/* ---- feature sets: a "Name<TAB>Value" line per node (the value as NGetAsString gives it, with
 * \ tab newline return escaped as \\ \t \n \r); lines starting with # are comments ---- */
typedef int (*NodeProc)(void *node, int reason, void *priv);
static const char plain[] = "\\\t\n\r", escaped[] = "\\tnr";

static void put_escaped(Buf *b, const char *s) {
  for (const char *k; *s; s++)
    if ((k = strchr(plain, *s))) bput(b, (char[]){'\\', escaped[k - plain]}, 2);
    else bput(b, s, 1);
}
static void unescape(char *s) {
  char *o = s, *k;
  for (; *s; s++) *o++ = *s == '\\' && s[1] ? ((k = strchr(escaped, *++s)) ? plain[k - escaped] : *s) : *s;
  *o = 0;
}
/* the next name of a node list, "A|B" or "A;B"; NULL at its end */
static const char *next_name(const char *p, char *name, size_t cap) {
  p += strspn(p, "|; \t");
  size_t k = strcspn(p, "|; \t");
  if (!k) return NULL;
  snprintf(name, cap, "%.*s", (int)k, p);
  return p + k;
}
/* a node failed: the set goes on if the callback says so, else it stops with r */
static int go_on(NodeProc cb, void *priv, Node *n, int r) { return cb && cb(n, r, priv) ? 0 : r; }

/* the listed nodes, or else every streamable read/write one */
static int save_set(NodeMap *m, const char *list, NodeProc cb, void *priv, Buf *b) {
  char name[256], t[64];
  const char *s, *p = list, *vendor, *model;
  if (!cvobj_is(m, CVOBJ_KIND_NODEMAP)) return E_PARAMETER;
  vendor = prop(m->attrs, m->nattrs, "VendorName"), model = prop(m->attrs, m->nattrs, "ModelName");
  bstr(b, "# GenICam feature set of "), bstr(b, vendor ? vendor : "?"), bstr(b, " "), bstr(b, model ? model : "?");
  bstr(b, "\n");
  for (int j = 0; list ? (p = next_name(p, name, sizeof name)) != NULL : j < m->n; j++) {
    Node *n = list ? find(m, name) : m->nodes[j];
    if (!list && (!(s = NPROP(n, "Streamable")) || strcmp(s, "Yes") || access_mode(n, 0) != AM_RW)) continue;
    int r = !n ? E_NOTPRESENT : n->type == NT_Command ? E_NOTSUPPORTED : get_text(n, &s, t);
    if (r < 0) {
      if ((r = go_on(cb, priv, n, r))) return CvStubSetError(r, "feature set: %s cannot be saved", n ? n->name : name);
      continue;
    }
    bstr(b, n->name), bstr(b, "\t"), put_escaped(b, s), bstr(b, "\n");
  }
  return 0;
}
/* sets the values in the set's order; validate: all are checked before any is set */
static int load_set(NodeMap *m, const char *text, int validate, NodeProc cb, void *priv) {
  if (!cvobj_is(m, CVOBJ_KIND_NODEMAP) || !text) return E_PARAMETER;
  for (int dry = validate != 0; dry >= 0; dry--)
    for (const char *p = text + strspn(text, "\r\n"); *p; p += strspn(p, "\r\n")) {
      size_t k = strcspn(p, "\r\n");
      char *line = strndup(p, k), *v = line + strcspn(line, "\t");
      p += k;
      if (*v) *v++ = 0;
      unescape(v);
      Node *n = find(m, line);
      int r = *line == '#' ? 0 : n ? assign(n, (Var){'s', 0, 0, v}, dry)
                                   : CvStubSetError(E_NOTPRESENT, "feature set: no node %s", line);
      free(line);
      if (r < 0 && (dry || (r = go_on(cb, priv, n, r)))) return r;
    }
  return 0;
}
static int save_file(void *nodeMap, const char *fileName, const char *list, NodeProc cb, void *priv) {
  Buf b = {0};
  int r = save_set(nodeMap, list, cb, priv, &b);
  if (r == 0) r = spill(fileName, b.p, b.n);
  free(b.p);
  return r;
}
static int save_string(void *nodeMap, const char *list, uint16_t *buf, intptr_t *size, NodeProc cb, void *priv) {
  Buf b = {0};
  int r = save_set(nodeMap, list, cb, priv, &b);
  if (r == 0) r = CvStubPutW(b.p ? b.p : "", buf, size);
  free(b.p);
  return r;
}
static int load_file(void *nodeMap, const char *fileName, int validate, NodeProc cb, void *priv) {
  int64_t n;
  char *text = slurp(fileName, &n);
  int r = text ? load_set(nodeMap, text, validate, cb, priv) : E_FILEIO;
  free(text);
  return r;
}
int NMSaveSet(void *nodeMap, const char *fileName, NodeProc cb, void *priv) {
  return save_file(nodeMap, fileName, NULL, cb, priv);
}
int NMSaveSetW(void *nodeMap, const uint16_t *fileName, NodeProc cb, void *priv) {
  return CVSTUB_UTF8(f, fileName, save_file(nodeMap, f, NULL, cb, priv));
}
int NMSaveSetEx(void *nodeMap, const char *fileName, const char *nodeList, NodeProc cb, void *priv) {
  return nodeList ? save_file(nodeMap, fileName, nodeList, cb, priv) : E_PARAMETER;
}
int NMSaveSetExW(void *nodeMap, const uint16_t *fileName, const uint16_t *nodeList, NodeProc cb, void *priv) {
  return CVSTUB_UTF8(f, fileName, CVSTUB_UTF8(l, nodeList, NMSaveSetEx(nodeMap, f, l, cb, priv)));
}
int NMSaveSetStringW(void *nodeMap, uint16_t *settings, intptr_t *size, NodeProc cb, void *priv) {
  return save_string(nodeMap, NULL, settings, size, cb, priv);
}
int NMSaveSetStringExW(void *nodeMap, uint16_t *settings, intptr_t *size, const uint16_t *nodeList, NodeProc cb, void *priv) {
  return nodeList ? CVSTUB_UTF8(l, nodeList, save_string(nodeMap, l, settings, size, cb, priv)) : E_PARAMETER;
}
int NMLoadSet(void *nodeMap, const char *fileName, NodeProc cb, void *priv) {
  return load_file(nodeMap, fileName, 0, cb, priv);
}
int NMLoadSetW(void *nodeMap, const uint16_t *fileName, NodeProc cb, void *priv) {
  return CVSTUB_UTF8(f, fileName, load_file(nodeMap, f, 0, cb, priv));
}
int NMLoadSetExW(void *nodeMap, const uint16_t *fileName, int validate, NodeProc cb, void *priv) {
  return CVSTUB_UTF8(f, fileName, load_file(nodeMap, f, validate, cb, priv));
}
int NMLoadSetStringW(void *nodeMap, const uint16_t *settings, int validate, NodeProc cb, void *priv) {
  return CVSTUB_UTF8(s, settings, load_set(nodeMap, s, validate, cb, priv));
}

/* ---- node map streams: the pushed nodes with their values then, dumped as one JSON object ---- */
typedef struct { CvObject obj; NodeMap *map; Buf json; } NMStream;

static void nmstream_destroy(CvObject *o) {
  NMStream *s = (NMStream *)o;
  cvobj_release(s->map);
  free(s->json.p);
  free(s);
}
static NMStream *nmstream(void *h) {
  return cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == nmstream_destroy ? h : NULL;
}
static void put_json(Buf *b, const char *s) {
  char u[8];
  bstr(b, "\"");
  for (; *s; s++)
    if (*s == '"' || *s == '\\') bput(b, (char[]){'\\', *s}, 2);
    else if ((unsigned char)*s < 0x20) snprintf(u, sizeof u, "\\u%04x", *s), bstr(b, u);
    else bput(b, s, 1);
  bstr(b, "\"");
}

/* the only stream type (0) */
int NMCreateStream(void *nodeMap, int type, void **stream) {
  NMStream *s;
  if (stream) *stream = NULL;
  if (!cvobj_is(nodeMap, CVOBJ_KIND_NODEMAP) || !stream) return E_PARAMETER;
  if (type != 0) return CvStubSetError(E_NOTSUPPORTED, "no node map stream of type %d", type);
  if (!(s = cvobj_alloc(sizeof *s, CVOBJ_KIND_OTHER, nmstream_destroy))) return E_MEMORY;
  cvobj_share(nodeMap);
  s->map = nodeMap;
  *stream = s;
  return 0;
}
/* numbers stay numbers, booleans become true/false, other values strings */
int NMStreamPush(void *stream, void *node) {
  NMStream *s = nmstream(stream);
  Node *n = node;
  const char *v;
  char t[64];
  if (!s || !cvobj_is(n, CVOBJ_KIND_NODE) || n->map != s->map) return E_PARAMETER;
  int r = n->type == NT_Command ? E_NOTSUPPORTED : get_text(n, &v, t);
  if (r < 0) return CvStubSetError(r, "%s has no value to stream", n->name);
  bstr(&s->json, s->json.n ? "," : ""), put_json(&s->json, n->name), bstr(&s->json, ":");
  if (n->type == NT_Integer || n->type == NT_Float) bstr(&s->json, v);
  else if (n->type == NT_Boolean) bstr(&s->json, strcmp(v, "0") ? "true" : "false");
  else put_json(&s->json, v);
  return 0;
}
static int stream_dump(void *stream, int wide, void *buf, intptr_t *size) {
  NMStream *s = nmstream(stream);
  Buf b = {0};
  if (!s) return E_PARAMETER;
  bstr(&b, "{"), bstr(&b, s->json.n ? s->json.p : ""), bstr(&b, "}");
  int r = wide ? CvStubPutW(b.p, buf, size) : CvStubPutA(b.p, buf, size);
  free(b.p);
  return r;
}
int NMStreamDump(void *stream, char *settings, intptr_t *size) { return stream_dump(stream, 0, settings, size); }
int NMStreamDumpW(void *stream, uint16_t *settings, intptr_t *size) { return stream_dump(stream, 1, settings, size); }

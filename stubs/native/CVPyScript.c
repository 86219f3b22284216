/* Stand-in, not the vendor runtime: libCVPyScript.so stands in for the native Python scripting
 * library "CVPyScript" behind the PyScriptLib P/Invoke class (Evtetix.Cvb.PyScript). A plain stand-in that hands the
 * work on to CPython, embedded from Debian's python3-dev: the one context is the __main__ module of
 * an interpreter started on the first CreateOrGetContext (no signal handlers) and kept until the
 * process ends. Eval evaluates an expression, or runs statements (giving None) when the text is no
 * expression; GetItem reads a name of __main__; Import imports a module; objects are references to
 * Python objects (CvObjects released by ReleaseObject). Objects are made from and read into the
 * basic types (bool, 64-bit integers, double, UTF-8/UTF-16 text, None, tuples and lists of None
 * to fill); text is read as str() of any object, bool as a 32-bit 0/1. Not done: the library's own
 * types (images, nodes, geometry) are not converted. Every call holds the GIL, so any thread may
 * call; a Python exception becomes the last error ("Type: message"). */
#include <Python.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include "cvobject.h"
#include "cvcimg.h"

enum { T_UNKNOWN, T_LIST, T_TUPLE, T_NONE, T_BOOL, T_INT64, T_UINT64, T_FLOAT64, T_STRING, T_WSTRING };

typedef struct { CvObject obj; PyObject *globals; } Ctx;
typedef struct { CvObject obj; PyObject *o; } PyObj;

static Ctx *context; /* the one context while it has references */
static pthread_mutex_t contextLock = PTHREAD_MUTEX_INITIALIZER;

#define WITH_GIL(expr) \
  ({ PyGILState_STATE g_ = PyGILState_Ensure(); int r_ = (expr); PyGILState_Release(g_); r_; })

/* ---- objects ---- */

static void ctxDestroy(CvObject *o) {
  pthread_mutex_lock(&contextLock);
  if (context == (Ctx *)o) context = NULL;
  pthread_mutex_unlock(&contextLock);
  WITH_GIL((Py_DECREF(((Ctx *)o)->globals), 0));
  free(o);
}
static void objDestroy(CvObject *o) {
  WITH_GIL((Py_DECREF(((PyObj *)o)->o), 0));
  free(o);
}
static Ctx *asCtx(void *h) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == ctxDestroy) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no Python context", h);
  return NULL;
}
static PyObject *asObj(void *h) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == objDestroy) return ((PyObj *)h)->o;
  CvStubSetError(E_WRONGOBJ, "handle %p is no Python object", h);
  return NULL;
}

/* the pending Python exception as the last error */
static int pyFail(void) {
  PyObject *type, *value, *tb;
  PyErr_Fetch(&type, &value, &tb);
  PyErr_NormalizeException(&type, &value, &tb);
  PyObject *s = value ? PyObject_Str(value) : NULL;
  const char *text = s ? PyUnicode_AsUTF8(s) : NULL;
  CvStubSetError(E_ERROR, "%s: %s", type ? ((PyTypeObject *)type)->tp_name : "Python error", text ? text : "");
  Py_XDECREF(s), Py_XDECREF(type), Py_XDECREF(value), Py_XDECREF(tb);
  PyErr_Clear();
  return E_ERROR;
}

/* hands out the new reference o (NULL: the pending exception) as an object handle */
static int wrap(PyObject *o, void **out) {
  if (!o) return pyFail();
  PyObj *h = cvobj_alloc(sizeof(PyObj), CVOBJ_KIND_OTHER, objDestroy);
  if (!h) return Py_DECREF(o), CvStubSetError(E_MEMORY, "out of memory");
  h->o = o, *out = h;
  return 0;
}

/* ---- context ---- */

static void startPython(void) {
  /* extension modules of lib-dynload find the interpreter's symbols only when it is global */
  Dl_info di;
  if (dladdr((void *)Py_InitializeEx, &di) && di.dli_fname) dlopen(di.dli_fname, RTLD_NOW | RTLD_GLOBAL | RTLD_NOLOAD);
  Py_InitializeEx(0);
  PyEval_SaveThread(); /* the GIL is taken by each call */
}

/* increments the reference count unless it already fell to zero */
static int shareIfAlive(CvObject *o) {
  long n = __atomic_load_n(&o->refcount, __ATOMIC_SEQ_CST);
  while (n > 0)
    if (__atomic_compare_exchange_n(&o->refcount, &n, n + 1, 0, __ATOMIC_SEQ_CST, __ATOMIC_SEQ_CST)) return 1;
  return 0;
}

int CVPYSCreateOrGetContext(int *version, void **out) {
  if (!version || !out) return CvStubSetError(E_PARAMETER, "no version or context address");
  pthread_mutex_lock(&contextLock);
  if (!Py_IsInitialized()) startPython();
  if (!context || !shareIfAlive(&context->obj)) {
    context = cvobj_alloc(sizeof(Ctx), CVOBJ_KIND_OTHER, ctxDestroy);
    if (context) {
      PyGILState_STATE g = PyGILState_Ensure();
      context->globals = Py_NewRef(PyModule_GetDict(PyImport_AddModule("__main__")));
      PyGILState_Release(g);
    }
  }
  Ctx *c = context;
  pthread_mutex_unlock(&contextLock);
  if (!c) return CvStubSetError(E_MEMORY, "out of memory");
  sscanf(Py_GetVersion(), "%d.%d.%d", &version[0], &version[1], &version[2]);
  *out = c;
  return 0;
}

#define NEED(cond, what) if (!(cond)) return CvStubSetError(E_PARAMETER, "no %s given", what)

static int eval(Ctx *c, const char *file, const char *code, void **out) {
  PyObject *k = Py_CompileString(code, file, Py_eval_input);
  if (!k && PyErr_ExceptionMatches(PyExc_SyntaxError)) PyErr_Clear(), k = Py_CompileString(code, file, Py_file_input);
  PyObject *r = k ? PyEval_EvalCode(k, c->globals, c->globals) : NULL;
  Py_XDECREF(k);
  return wrap(r, out);
}

static int getItem(Ctx *c, const char *name, void **out) {
  PyObject *o = PyDict_GetItemString(c->globals, name);
  return o ? wrap(Py_NewRef(o), out) : CvStubSetError(E_NOTPRESENT, "the context has no item %s", name);
}

static int sysPathAppend(const char *path) {
  PyObject *list = PySys_GetObject("path"), *s = PyUnicode_FromString(path);
  int r = s && list && !PyList_Append(list, s) ? 0 : pyFail();
  Py_XDECREF(s);
  return r;
}

int CVPYSContextEval(void *ctx, const char *fileName, const char *code, void **out) {
  Ctx *c = asCtx(ctx);
  if (!c) return E_WRONGOBJ;
  NEED(code && out, "code or object address");
  return WITH_GIL(eval(c, fileName ? fileName : "<string>", code, out));
}
int CVPYSContextEvalW(void *ctx, const uint16_t *fileName, const uint16_t *code, void **out) {
  char *f = CvStubUtf16ToUtf8(fileName);
  int r = CVSTUB_UTF8(s, code, CVPYSContextEval(ctx, f, s, out));
  free(f);
  return r;
}

int CVPYSContextGetItem(void *ctx, const char *name, void **out) {
  Ctx *c = asCtx(ctx);
  if (!c) return E_WRONGOBJ;
  NEED(name && out, "name or object address");
  return WITH_GIL(getItem(c, name, out));
}
int CVPYSContextGetItemW(void *ctx, const uint16_t *name, void **out) {
  return CVSTUB_UTF8(s, name, CVPYSContextGetItem(ctx, s, out));
}

int CVPYSContextImport(void *ctx, const char *name, void **out) {
  if (!asCtx(ctx)) return E_WRONGOBJ;
  NEED(name && out, "module name or object address");
  return WITH_GIL(wrap(PyImport_ImportModule(name), out));
}
int CVPYSContextImportW(void *ctx, const uint16_t *name, void **out) {
  return CVSTUB_UTF8(s, name, CVPYSContextImport(ctx, s, out));
}

int CVPYSContextSysPathAppend(void *ctx, const char *path) {
  if (!asCtx(ctx)) return E_WRONGOBJ;
  NEED(path, "path");
  return WITH_GIL(sysPathAppend(path));
}
int CVPYSContextSysPathAppendW(void *ctx, const uint16_t *path) {
  return CVSTUB_UTF8(s, path, CVPYSContextSysPathAppend(ctx, s));
}

/* ---- objects: attributes, calls, elements ---- */

static int run(PyObject *f, PyObject *args, void **out) {
  PyObject *a = !args ? NULL : PyTuple_Check(args) ? Py_NewRef(args) : PyTuple_Pack(1, args);
  if (args && !a) return pyFail();
  PyObject *r = PyObject_CallObject(f, a);
  Py_XDECREF(a);
  return wrap(r, out);
}

/* element i of c: read into *out, or set to the object set */
static int element(PyObject *c, size_t i, PyObject *set, void **out) {
  Py_ssize_t n = PyObject_Length(c);
  if (n < 0) return pyFail();
  if (i >= (size_t)n) return CvStubSetError(E_INDEX, "index %zu outside the %zd elements", i, n);
  if (!set) return wrap(PySequence_GetItem(c, i), out);
  if (PyTuple_Check(c)) return PyTuple_SetItem(c, i, Py_NewRef(set)) ? pyFail() : 0;
  return PySequence_SetItem(c, i, set) ? pyFail() : 0;
}

static int count(PyObject *c, size_t *n) {
  Py_ssize_t k = PyObject_Length(c);
  return k < 0 ? pyFail() : (*n = k, 0);
}

int CVPYSObjGetAttribute(void *obj, const char *name, void **out) {
  PyObject *o = asObj(obj);
  if (!o) return E_WRONGOBJ;
  NEED(name && out, "name or object address");
  return WITH_GIL(wrap(PyObject_GetAttrString(o, name), out));
}

/* args: a tuple of arguments, another object as the one argument, or none (NULL) */
int CVPYSObjRun(void *obj, void *args, void **out) {
  PyObject *f = asObj(obj), *a = args ? asObj(args) : NULL;
  if (!f || (args && !a)) return E_WRONGOBJ;
  NEED(out, "object address");
  return WITH_GIL(run(f, a, out));
}

int CVPYSObjElementCount(void *obj, size_t *n) {
  PyObject *o = asObj(obj);
  if (!o) return E_WRONGOBJ;
  NEED(n, "count address");
  return WITH_GIL(count(o, n));
}

int CVPYSObjElementGet(void *container, size_t index, void **out) {
  PyObject *c = asObj(container);
  if (!c) return E_WRONGOBJ;
  NEED(out, "object address");
  return WITH_GIL(element(c, index, NULL, out));
}

int CVPYSObjElementSet(void *container, size_t index, void *obj) {
  PyObject *c = asObj(container), *o = asObj(obj);
  if (!c || !o) return E_WRONGOBJ;
  return WITH_GIL(element(c, index, o, NULL));
}

/* ---- conversion from and to the basic types ---- */

static int create(int type, const void *b, size_t size, void **out) {
  static const size_t need[] = {[T_BOOL] = 1, [T_INT64] = 8, [T_UINT64] = 8, [T_FLOAT64] = 8};
  union { int64_t i; uint64_t u; double d; } v;
  if (type >= T_BOOL && type <= T_FLOAT64) {
    if (!b || size < need[type]) return CvStubSetError(E_PARAMETER, "%zu bytes are too few for type %d", b ? size : 0, type);
    memcpy(&v, b, need[type]);
  }
  if ((type == T_STRING || type == T_WSTRING) && !b && size) return CvStubSetError(E_PARAMETER, "no text buffer given");
  PyObject *o;
  int order = -1; /* UTF-16 little endian */
  switch (type) {
  case T_LIST: case T_TUPLE:
    o = type == T_LIST ? PyList_New(size) : PyTuple_New(size);
    for (size_t i = 0; o && i < size; i++)
      if (type == T_LIST) PyList_SET_ITEM(o, i, Py_NewRef(Py_None)); else PyTuple_SET_ITEM(o, i, Py_NewRef(Py_None));
    break;
  case T_NONE: o = Py_NewRef(Py_None); break;
  case T_BOOL: o = PyBool_FromLong(*(const uint8_t *)b); break;
  case T_INT64: o = PyLong_FromLongLong(v.i); break;
  case T_UINT64: o = PyLong_FromUnsignedLongLong(v.u); break;
  case T_FLOAT64: o = PyFloat_FromDouble(v.d); break;
  case T_STRING: o = PyUnicode_DecodeUTF8(b, size, "strict"); break;
  case T_WSTRING: o = PyUnicode_DecodeUTF16(b, size, "strict", &order); break;
  default: return CvStubSetError(E_NOTSUPPORTED, "the stand-in makes no Python object of type 0x%x", type);
  }
  return wrap(o, out);
}

/* *type unknown: the object's own basic type; text is str(o) with its terminating zero */
static int toBuffer(PyObject *o, int *type, uint8_t *buf, size_t *size) {
  if (*type == T_UNKNOWN)
    *type = PyBool_Check(o) ? T_BOOL : PyLong_Check(o) ? T_INT64 : PyFloat_Check(o) ? T_FLOAT64
          : PyUnicode_Check(o) ? T_STRING : o == Py_None ? T_NONE : PyTuple_Check(o) ? T_TUPLE : PyList_Check(o) ? T_LIST : T_UNKNOWN;
  union { int32_t b; int64_t i; uint64_t u; double d; } v;
  const void *data = &v;
  size_t len = 8, zeros = 0;
  PyObject *bytes = NULL, *s;
  switch (*type) {
  case T_BOOL: v.b = PyObject_IsTrue(o), len = 4; break;
  case T_INT64: v.i = PyLong_AsLongLong(o); break;
  case T_UINT64: v.u = PyLong_AsUnsignedLongLong(o); break;
  case T_FLOAT64: v.d = PyFloat_AsDouble(o); break;
  case T_STRING: case T_WSTRING:
    s = PyObject_Str(o);
    bytes = s ? PyUnicode_AsEncodedString(s, *type == T_STRING ? "utf-8" : "utf-16-le", "strict") : NULL;
    Py_XDECREF(s);
    if (bytes) data = PyBytes_AS_STRING(bytes), len = PyBytes_GET_SIZE(bytes), zeros = *type == T_STRING ? 1 : 2;
    break;
  default: return CvStubSetError(E_NOTSUPPORTED, "the stand-in reads no Python object as type 0x%x", *type);
  }
  if (PyErr_Occurred()) return Py_XDECREF(bytes), pyFail();
  int r = 0;
  if (!buf) *size = len + zeros;
  else if (*size < len + zeros)
    r = CvStubSetError(E_PARAMETER, "a buffer of %zu bytes is too small for %zu", *size, len + zeros), *size = len + zeros;
  else memcpy(buf, data, len), memset(buf + len, 0, zeros), *size = len + zeros;
  Py_XDECREF(bytes);
  return r;
}

int CVPYSCreateObj(void *ctx, int type, const void *buffer, size_t size, void **out) {
  if (!asCtx(ctx)) return E_WRONGOBJ;
  NEED(out, "object address");
  return WITH_GIL(create(type, buffer, size, out));
}

int CVPYSObjToBuffer(void *obj, int *type, void *buffer, size_t *size) {
  PyObject *o = asObj(obj);
  if (!o) return E_WRONGOBJ;
  NEED(type && size, "type or size");
  return WITH_GIL(toBuffer(o, type, buffer, size));
}

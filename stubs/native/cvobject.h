/* Stand-in, not the vendor runtime: the object model shared by every native stand-in under
 * stubs/native/. Each handle the stand-ins hand out (image, device, stream, node map, registry
 * object, ...) starts with a CvObject header. libCVCImg's ReleaseObject/ShareObject work on any of
 * them through this header: the reference count drops to zero and the object's destroy runs. */
#ifndef CVOBJECT_H
#define CVOBJECT_H

#include <stdlib.h>

#define CVOBJ_MAGIC 0x43764f62u /* "CvOb" */

typedef struct CvObject {
  unsigned int magic;
  int kind;                              /* one of the CVOBJ_KIND_* values */
  long refcount;
  void (*destroy)(struct CvObject *self); /* frees the object; NULL means free() */
} CvObject;

enum {
  CVOBJ_KIND_IMAGE = 1,
  CVOBJ_KIND_DEVICE,
  CVOBJ_KIND_STREAM,
  CVOBJ_KIND_NODEMAP,
  CVOBJ_KIND_NODE,
  CVOBJ_KIND_REGISTRY,
  CVOBJ_KIND_OTHER,
  CVOBJ_KIND_POINTCLOUD /* of the 3D core (CVCore3D.c); CVCore counts them as plane enums */
};

static inline void *cvobj_alloc(size_t size, int kind, void (*destroy)(CvObject *)) {
  CvObject *o = (CvObject *)calloc(1, size);
  if (!o) return NULL;
  o->magic = CVOBJ_MAGIC;
  o->kind = kind;
  o->refcount = 1;
  o->destroy = destroy;
  return o;
}

static inline int cvobj_is(const void *p, int kind) {
  const CvObject *o = (const CvObject *)p;
  return o && o->magic == CVOBJ_MAGIC && (kind == 0 || o->kind == kind);
}

static inline long cvobj_share(void *p) {
  CvObject *o = (CvObject *)p;
  if (!cvobj_is(o, 0)) return -1;
  return __atomic_add_fetch(&o->refcount, 1, __ATOMIC_SEQ_CST);
}

static inline long cvobj_release(void *p) {
  CvObject *o = (CvObject *)p;
  if (!cvobj_is(o, 0)) return -1;
  long left = __atomic_sub_fetch(&o->refcount, 1, __ATOMIC_SEQ_CST);
  if (left == 0) {
    o->magic = 0;
    if (o->destroy) o->destroy(o); else free(o);
  }
  return left;
}

#endif

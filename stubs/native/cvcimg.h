/* Stand-in, not the vendor runtime: the C interface of the image core stand-in (CVCImg.c, built
 * into out/libCVCImg.so) for the other stand-ins: images, objects, result codes, the last error and
 * string output. Link them with
 * $(LINK_CVCIMG) (see the Makefile). Bools are returned as 32-bit 0/1. */
#ifndef CVCIMG_H
#define CVCIMG_H

#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>

/* result codes (the library's ErrorCodes, Evtetix.Cvb ErrorCodes.cs) */
enum {
  E_ERROR = (int)0x80000001, E_PARAMETER = (int)0x80000002, E_FILEIO = (int)0x80000003,
  E_TIMEOUT = (int)0x80000004, E_MEMORY = (int)0x80000005, E_INVALIDPLANE = (int)0x80000006,
  E_DATATYPE = (int)0x80000007, E_CAMERAPORT = (int)0x80000008, E_NOIMAGE = (int)0x80000010,
  E_NOINTERFACE = (int)0x80000011, E_BUSY = (int)0x80000012, E_NOTSUPPORTED = (int)0x80000013,
  E_ABORTED = (int)0x80000014, E_WRONGOBJ = (int)0x8000001D, E_ACCESS = (int)0x8000002D,
  E_NOTPRESENT = (int)0x8000002E, E_INDEX = (int)0x80000030
};

/* Data type descriptor: bits per pixel in the low byte, flags ORed on top. */
enum { CVDT_BITS = 0xFF, CVDT_SIGNED = 256, CVDT_FLOAT = 512, CVDT_OVERLAY = 1024 };

/* One VPAT entry: entry i holds the byte offset of column i (x) and of line i (y). */
typedef struct CvVpaEntry { intptr_t x, y; } CvVpaEntry;

int CreateGenericImageDT(int planes, int width, int height, int datatype, void **image);
int IsImage(void *handle);
int ImageWidth(void *image);
int ImageHeight(void *image);
int ImageDimension(void *image);
int ImageDatatype(void *image, int plane);
int BitsPerPixel(int datatype);
int BytesPerPixel(int datatype);
/* pixel (x, y) of a plane is at base + vpat[x].x + vpat[y].y */
int GetImageVPA(void *image, int plane, void **base, void **vpat);
/* address of pixel (x, y) of a plane with its data type, NULL (error set) outside the image */
void *CvStubPixelAt(void *image, int plane, int x, int y, int *datatype);
/* a pixel of any data type as double; writing rounds and clamps integer types to their range */
double CvStubReadPixel(const void *p, int datatype);
void CvStubWritePixel(void *p, int datatype, double value);
/* the same for pixel (x, y) of a plane, which must lie in the image */
double CvStubGetPixel(void *image, int plane, int x, int y);
void CvStubSetPixel(void *image, int plane, int x, int y, double value);
/* planes plane .. plane + count - 1 as width * height doubles each, plane after plane, line by line
 * (the caller frees them); NULL with the error set */
double *CvStubPlanesToDoubles(void *image, int plane, int count);
/* writes width * height doubles, line by line, into a plane (rounded and clamped to its type) */
void CvStubDoublesToPlane(void *image, int plane, const double *values);
int ShareObject(void *handle);
int ReleaseObject(void **handle);

/* last error of the calling thread, read back through CVCore's CVCGetLastErrorW; returns code */
int CvStubSetError(int code, const char *format, ...);
int CvStubGetError(const char **text); /* returns the code, 0 if none */

/* UTF-16 (2-byte units) to UTF-8, NULL gives NULL; the caller frees the result */
char *CvStubUtf16ToUtf8(const uint16_t *s);
/* UTF-8 to UTF-16: with out and cap > 0 writes the text cut to cap - 1 units and a zero; returns
 * the units of the whole text without the zero (size-then-fill: a size of that + 1) */
size_t CvStubUtf8ToUtf16(const char *s, uint16_t *out, size_t cap);
/* string outputs, size-then-fill: a NULL buffer only reports the size (characters including the
 * zero); else *size is the buffer's size and the text is copied cut to fit. 0, or E_PARAMETER
 * without size. ...W writes UTF-16. */
int CvStubPutA(const char *s, char *buf, intptr_t *size);
int CvStubPutW(const char *s, uint16_t *buf, intptr_t *size);
/* the int result of expr, run with the UTF-16 text w as UTF-8 in char *s (freed after) */
#define CVSTUB_UTF8(s, w, expr) \
  ({ char *s = CvStubUtf16ToUtf8(w); int r_ = (expr); free(s); r_; })

#endif

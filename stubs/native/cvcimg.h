/* Stand-in, not the vendor runtime: the C interface of the image core stand-in (CVCImg.c, built
 * into out/libCVCImg.so) for the other stand-ins that make, read or release images. Link them with
 * $(LINK_CVCIMG) (see the Makefile). Bools are returned as 32-bit 0/1. */
#ifndef CVCIMG_H
#define CVCIMG_H

#include <stddef.h>
#include <stdint.h>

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
int ShareObject(void *handle);
int ReleaseObject(void **handle);

/* last error of the calling thread, read back through CVCore's CVCGetLastErrorW */
void CvStubSetError(int code, const char *format, ...);
int CvStubGetError(const char **text); /* returns the code, 0 if none */

/* UTF-16 (2-byte units) to UTF-8, NULL gives NULL; the caller frees the result */
char *CvStubUtf16ToUtf8(const uint16_t *s);
/* UTF-8 to UTF-16: with out and cap > 0 writes the text cut to cap - 1 units and a zero; returns
 * the units of the whole text without the zero (size-then-fill: a size of that + 1) */
size_t CvStubUtf8ToUtf16(const char *s, uint16_t *out, size_t cap);

#endif

/* Stand-in, not the vendor runtime: libCVCFile.so stands in for the native image file library
 * "CVCFile" behind the FileLib P/Invoke class (a small working replacement). Files are read and
 * written by the image core (libCVCImg's LoadImageFile/WriteImageFile: Windows .bmp, and a .vin
 * driver file opens its device); there are no other codecs, so lossy formats are unknown here. The
 * format strings list what is read or written besides the .bmp and .mio entries the callers put
 * first: a .vin driver is read, nothing else is written. GetImage/SaveImage, whose file the
 * runtime picks (a file dialog in the vendor's), use the default image file of libCVCUtilities. */
#include <string.h>
#include "cvcimg.h"

/* libCVCImg and libCVCUtilities */
int LoadImageFile(const char *name, void **image);
int WriteImageFile(void *image, const char *name);
int GetDefaultImageFile(char *file, intptr_t max);

/* description and pattern of each format besides .bmp/.mio: read ones, then the written ones */
static const char *const loadFormats[][2] = {{"Video Interface Driver (*.vin)", "*.vin"}};
enum { LOAD_COUNT = sizeof loadFormats / sizeof *loadFormats, SAVE_COUNT = 0 };

/* the entries "description|pattern|" with sep for '|'; the text's length, -1 if it did not fit */
static int formatString(const char *const (*formats)[2], int count, char *buf, int size, char sep) {
  int len = 0;
  for (int i = 0; i < count; i++)
    for (int k = 0; k < 2; k++) {
      int n = (int)strlen(formats[i][k]);
      if (buf && len + n + 1 < size) memcpy(buf + len, formats[i][k], n), buf[len + n] = sep;
      len += n + 1;
    }
  if (buf && size > 0) buf[len < size ? len : size - 1] = 0;
  return !buf || len < size ? len : -1;
}

int GetCompleteFormatStringLength(void) { return formatString(loadFormats, LOAD_COUNT, NULL, 0, '|'); }

int GetCompleteFormatString(char *buf, int size, char sep) {
  if (formatString(loadFormats, LOAD_COUNT, buf, size, sep) >= 0) return 1;
  return CvStubSetError(E_PARAMETER, "buffer of %d characters too small", size), 0;
}

int GetSaveFormatStringLength(void) { return formatString(NULL, SAVE_COUNT, NULL, 0, '|'); }

int GetSaveFormatString(char *buf, int size, char sep) {
  if (formatString(NULL, SAVE_COUNT, buf, size, sep) >= 0) return 1;
  return CvStubSetError(E_PARAMETER, "buffer of %d characters too small", size), 0;
}

/* the image of the default image file, NULL (error set) without one */
void *GetImage(void) {
  char file[4096];
  void *image = NULL;
  return GetDefaultImageFile(file, sizeof file) && LoadImageFile(file, &image) ? image : NULL;
}

/* writes the image to the default image file */
int SaveImage(void *image) {
  char file[4096];
  return GetDefaultImageFile(file, sizeof file) && WriteImageFile(image, file);
}

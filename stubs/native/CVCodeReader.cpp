/* Stand-in, not the vendor runtime: libCVCodeReader.so stands in for the native code reader
 * library "CVCodeReader" behind the CodeReaderLib P/Invoke class (Evtetix.Cvb.CodeReader Decoder, Result). A decoder
 * keeps its integer properties (ids 0..1023, all starting at 0: no symbology enabled, no time
 * limit). Decoding hands the area of the plane (as 8 bit grey) to the served zxing-cpp (Debian
 * libzxing-dev, ZXing::ReadBarcodes) with the enabled symbologies it knows (Code 128, 39, 93,
 * Codabar, Interleaved 2 of 5, EAN-8/13, UPC-A/E, GS1 DataBar and Expanded, QR, Micro QR, Data
 * Matrix, PDF417, Aztec, MaxiCode), Code 39 full ASCII and check digit, and keeps the codes whose
 * text length is within the symbology's minimum and maximum length (0: no limit). A result has
 * the text, the symbology, the corners (zxing-cpp's order: top left, top right, bottom right,
 * bottom left) and their mean as centre, the status DecodeSuccess, and whether decoding took
 * longer than the time limit (the timeout argument, or TimeLimitDecode for the parallelizable
 * call; zxing-cpp is not stopped). zxing-cpp reports no symbol size, quality or error correction
 * figures: those result properties answer "not supported". */
#define ZX_USE_UTF8
#include <ZXing/ReadBarcode.h>
#include <algorithm>
#include <chrono>
#include <cmath>
#include <cstring>
#include <vector>
extern "C" {
#include "cvobject.h"
#include "cvcimg.h"
}

using namespace ZXing;

namespace {

enum { NPROPS = 1024, TIME_LIMIT = 310, DECODE_SUCCESS = 100 };
enum { C39_CHECKSUM = 0xC8, C39_FULLASCII = 0xCB };
enum { R_SYMBOLOGY, R_EXTENDED, R_STATUS };

/* enable property, zxing-cpp format, result symbology (CVCRValueSymbology), min/max length properties */
const struct { int enable; BarcodeFormat format; int symbology, minLen, maxLen; } Symbologies[] = {
    {0x65, BarcodeFormat::DataMatrix, 2, 0, 0},    {0x66, BarcodeFormat::QRCode, 4, 0, 0},
    {0x67, BarcodeFormat::Aztec, 8, 0, 0},         {0x68, BarcodeFormat::MaxiCode, 16, 0, 0},
    {0x69, BarcodeFormat::PDF417, 32, 0, 0},       {0x6E, BarcodeFormat::Code128, 8192, 0x1F6, 0x20A},
    {0x6F, BarcodeFormat::Code39, 1024, 0x1F4, 0x208}, {0x70, BarcodeFormat::Code93, 16384, 0x1F7, 0x20B},
    {0x71, BarcodeFormat::ITF, 2048, 204, 519},    {0x72, BarcodeFormat::Codabar, 4096, 0, 0},
    {0x73, BarcodeFormat::UPCA, 32768, 0, 0},      {0x74, BarcodeFormat::UPCE, 65536, 0, 0},
    {0x75, BarcodeFormat::EAN13, 131072, 0, 0},    {0x76, BarcodeFormat::EAN8, 262144, 0, 0},
    {0x77, BarcodeFormat::DataBar, 524288, 0, 0},  {0x7A, BarcodeFormat::DataBarExpanded, 4194304, 0, 0},
    {0x80, BarcodeFormat::MicroQRCode, 33554432, 0, 0}};

const char DECODER_TAG[] = "decoder", RESULT_TAG[] = "decoder result";

struct Decoder { CvObject obj; const char *tag; int props[NPROPS]; };
struct Code { char *text; int symbology; int corners[8]; };
struct CodeList { CvObject obj; const char *tag; int n, limitReached; Code *codes; };
struct Point2D { int x, y; }; /* C# Point2D */

void resultsDestroy(CvObject *o) {
  CodeList *r = (CodeList *)o;
  for (int i = 0; i < r->n; i++) free(r->codes[i].text);
  free(r->codes);
  free(r);
}

template <typename T> T *as(void *h, const char *tag) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((T *)h)->tag == tag) return (T *)h;
  CvStubSetError(E_PARAMETER, "%p is no %s", h, tag);
  return nullptr;
}

/* the code of result `index`, nullptr with the error set */
Code *code(void *result, int index) {
  CodeList *r = as<CodeList>(result, RESULT_TAG);
  if (r && (index < 0 || index >= r->n)) CvStubSetError(E_INDEX, "no code %d of %d", index, r->n);
  return r && index >= 0 && index < r->n ? &r->codes[index] : nullptr;
}

int decode(void *decoder, void *img, int plane, int l, int t, int r, int b, int timeLimit, int numSymbols, void **result) {
  Decoder *d = as<Decoder>(decoder, DECODER_TAG);
  if (!d || !result) return E_PARAMETER;
  *result = nullptr;
  if (!IsImage(img)) return CvStubSetError(E_NOIMAGE, "%p is no image", img);
  if (plane < 0 || plane >= ImageDimension(img)) return CvStubSetError(E_INVALIDPLANE, "no plane %d", plane);
  l = std::max(l, 0), t = std::max(t, 0), r = std::min(r, ImageWidth(img) - 1), b = std::min(b, ImageHeight(img) - 1);
  if (l > r || t > b) return CvStubSetError(E_PARAMETER, "the area lies outside the image");
  int w = r - l + 1, h = b - t + 1, dt = ImageDatatype(img, plane), shift = std::max(0, BitsPerPixel(dt) - 8);
  std::vector<uint8_t> g((size_t)w * h);
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double v = CvStubGetPixel(img, plane, l + x, t + y);
      if (!(dt & (CVDT_FLOAT | CVDT_SIGNED))) v = std::ldexp(v, -shift);
      g[(size_t)y * w + x] = (uint8_t)std::min(255.0, std::max(0.0, v));
    }
  BarcodeFormats formats;
  for (auto &s : Symbologies)
    if (d->props[s.enable]) formats |= s.format;
  DecodeHints hints;
  hints.setFormats(formats).setMaxNumberOfSymbols((uint8_t)(numSymbols > 0 && numSymbols < 255 ? numSymbols : 255));
  hints.setTryCode39ExtendedMode(d->props[C39_FULLASCII] != 0).setValidateCode39CheckSum(d->props[C39_CHECKSUM] != 0);
  auto start = std::chrono::steady_clock::now();
  Results found = formats.empty() ? Results() : ReadBarcodes(ImageView(g.data(), w, h, ImageFormat::Lum), hints);
  auto ms = std::chrono::duration_cast<std::chrono::milliseconds>(std::chrono::steady_clock::now() - start).count();
  auto *res = (CodeList *)cvobj_alloc(sizeof(CodeList), CVOBJ_KIND_OTHER, resultsDestroy);
  if (!res || !(res->codes = (Code *)calloc(found.size() + 1, sizeof(Code)))) {
    if (res) cvobj_release(res);
    return CvStubSetError(E_MEMORY, "out of memory for the results");
  }
  res->tag = RESULT_TAG, res->limitReached = timeLimit > 0 && ms > timeLimit;
  for (auto &f : found)
    for (auto &s : Symbologies) {
      int len = (int)f.text().size();
      if (!f.isValid() || s.format != f.format() || (s.minLen && d->props[s.minLen] > len) ||
          (s.maxLen && d->props[s.maxLen] > 0 && d->props[s.maxLen] < len))
        continue;
      Code &c = res->codes[res->n++];
      c.text = strdup(f.text().c_str()), c.symbology = s.symbology;
      for (int i = 0; i < 4; i++) c.corners[2 * i] = f.position()[i].x + l, c.corners[2 * i + 1] = f.position()[i].y + t;
    }
  *result = res;
  return 0;
}

} // namespace

extern "C" {

int CVCRCreateDecoder(void **decoder) {
  if (!decoder) return E_PARAMETER;
  auto *d = (Decoder *)cvobj_alloc(sizeof(Decoder), CVOBJ_KIND_OTHER, nullptr);
  if (d) d->tag = DECODER_TAG;
  *decoder = d;
  return d ? 0 : CvStubSetError(E_MEMORY, "out of memory for a decoder");
}

int CVCRGetPropertyInt(void *decoder, int property, int *value) {
  Decoder *d = as<Decoder>(decoder, DECODER_TAG);
  if (!d || !value) return E_PARAMETER;
  if (property < 0 || property >= NPROPS) return CvStubSetError(E_PARAMETER, "no property %d", property);
  *value = d->props[property];
  return 0;
}

int CVCRSetPropertyInt(void *decoder, int property, int value) {
  Decoder *d = as<Decoder>(decoder, DECODER_TAG);
  if (!d) return E_PARAMETER;
  if (property < 0 || property >= NPROPS) return CvStubSetError(E_PARAMETER, "no property %d", property);
  d->props[property] = value;
  return 0;
}

int CVCRDecodeMultiImageWithResultRect(void *decoder, void *img, int plane, int l, int t, int r, int b, int timeout,
                                       int numSymbols, void **result) {
  return decode(decoder, img, plane, l, t, r, b, timeout, numSymbols, result);
}

int CVCRDecodeMultiImageParallelizableRect(void *decoder, void *img, int plane, int l, int t, int r, int b, int numSymbols,
                                           void **result) {
  Decoder *d = as<Decoder>(decoder, DECODER_TAG);
  return d ? decode(decoder, img, plane, l, t, r, b, d->props[TIME_LIMIT], numSymbols, result) : E_PARAMETER;
}

int CVCRGetDecoderResultCount(void *result, int *count) {
  CodeList *r = as<CodeList>(result, RESULT_TAG);
  if (!r || !count) return E_PARAMETER;
  *count = r->n;
  return 0;
}

int CVCRGetDecoderResultTimeLimitReached(void *result, int *reached) {
  CodeList *r = as<CodeList>(result, RESULT_TAG);
  if (!r || !reached) return E_PARAMETER;
  *reached = r->limitReached;
  return 0;
}

int CVCRGetDecoderResultInt(void *result, int index, int property, int *value) {
  Code *c = code(result, index);
  if (!c || !value) return c ? E_PARAMETER : CvStubGetError(nullptr);
  if (property < 0 || property > R_STATUS)
    return CvStubSetError(E_NOTSUPPORTED, "zxing-cpp does not report result property %d", property);
  *value = property == R_SYMBOLOGY ? c->symbology : property == R_EXTENDED ? 0 : DECODE_SUCCESS;
  return 0;
}

int CVCRGetDecoderResultDouble(void *result, int index, int property, double *value) {
  Code *c = code(result, index);
  if (!c || !value) return c ? E_PARAMETER : CvStubGetError(nullptr);
  return CvStubSetError(E_NOTSUPPORTED, "zxing-cpp does not report the symbol size (property %d)", property);
}

int CVCRGetDecoderResultCorners(void *result, int index, Point2D *corners) {
  Code *c = code(result, index);
  if (!c || !corners) return c ? E_PARAMETER : CvStubGetError(nullptr);
  for (int i = 0; i < 4; i++) corners[i] = Point2D{c->corners[2 * i], c->corners[2 * i + 1]};
  return 0;
}

int CVCRGetDecoderResultCenter(void *result, int index, Point2D *center) {
  Code *c = code(result, index);
  if (!c || !center) return c ? E_PARAMETER : CvStubGetError(nullptr);
  int sx = 0, sy = 0;
  for (int i = 0; i < 4; i++) sx += c->corners[2 * i], sy += c->corners[2 * i + 1];
  *center = Point2D{(int)std::lround(sx / 4.0), (int)std::lround(sy / 4.0)};
  return 0;
}

int CVCRGetDecoderResultData(void *result, int index, char *value, intptr_t *size) {
  Code *c = code(result, index);
  return c ? CvStubPutA(c->text, value, size) : CvStubGetError(nullptr);
}

int CVCRGetDecoderResultDataW(void *result, int index, uint16_t *value, intptr_t *size) {
  Code *c = code(result, index);
  return c ? CvStubPutW(c->text, value, size) : CvStubGetError(nullptr);
}

} // extern "C"

/* Stand-in, not the vendor runtime: libZXBarcode.so stands in for the native ZXing library
 * "ZXBarcode" behind the ZXBarcodeLib P/Invoke class (Evtetix.Cvb.Foundation ZxBarcode). Codes are read by the
 * served zxing-cpp (Debian libzxing-dev, ZXing::ReadBarcode(s)) from the area of the plane (as 8
 * bit grey: wider integer types shifted down, others clamped), with the formats asked for (the
 * ZxBarcodeSymbology flags; QR as the flag 0x100000), its global histogram (0) or local average
 * (1) binarizer and, for TryHarder, its harder and rotated search. A result has the text (UTF-8,
 * cut to fit), the format and its name, and the four corners in image coordinates; no code found
 * gives an empty result (format None). Binarize, which zxing-cpp does not export, is done here:
 * 0 a global threshold in the valley between the two highest peaks of a 32-bin histogram, 1 the
 * mean of the 41 x 41 neighbourhood; dark pixels become 0, the others 255. */
#define ZX_USE_UTF8
#include <ZXing/ReadBarcode.h>
#include <algorithm>
#include <cmath>
#include <cstring>
#include <vector>
extern "C" {
#include "cvcimg.h"
}

using namespace ZXing;

namespace {

const int MaxText = 7090, MaxFormatName = 128;

#pragma pack(push, 1)
struct NativeResult { /* C# ZxBarcode.NativeResult, Pack = 1 */
  float x[4], y[4];
  int32_t format;
  char text[MaxText];
  char formatName[MaxFormatName];
};
#pragma pack(pop)

/* ZxBarcodeSymbology flag <-> zxing-cpp format */
const struct { int32_t flag; BarcodeFormat format; } Formats[] = {
    {1, BarcodeFormat::Codabar},       {2, BarcodeFormat::Code39},  {4, BarcodeFormat::Code93},
    {8, BarcodeFormat::Code128},       {16, BarcodeFormat::EAN8},   {32, BarcodeFormat::EAN13},
    {64, BarcodeFormat::ITF},          {128, BarcodeFormat::DataBar}, {256, BarcodeFormat::DataBarExpanded},
    {512, BarcodeFormat::UPCA},        {1024, BarcodeFormat::UPCE}, {65536, BarcodeFormat::Aztec},
    {131072, BarcodeFormat::DataMatrix}, {262144, BarcodeFormat::MaxiCode}, {524288, BarcodeFormat::PDF417},
    {0x100000, BarcodeFormat::QRCode}};
const int32_t UpcEanExtension = 2048;

/* the AOI of the plane as 8 bit grey (left, top, width and height in *area), or an error code */
int grey(void *img, int plane, int l, int t, int r, int b, std::vector<uint8_t> &out, int area[4]) {
  if (!IsImage(img)) return CvStubSetError(E_NOIMAGE, "%p is no image", img);
  if (plane < 0 || plane >= ImageDimension(img)) return CvStubSetError(E_INVALIDPLANE, "no plane %d", plane);
  l = std::max(l, 0), t = std::max(t, 0), r = std::min(r, ImageWidth(img) - 1), b = std::min(b, ImageHeight(img) - 1);
  if (l > r || t > b) return CvStubSetError(E_PARAMETER, "the area lies outside the image");
  int w = r - l + 1, h = b - t + 1, dt = ImageDatatype(img, plane), shift = std::max(0, BitsPerPixel(dt) - 8);
  out.resize((size_t)w * h);
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double v = CvStubGetPixel(img, plane, l + x, t + y);
      if (!(dt & (CVDT_FLOAT | CVDT_SIGNED))) v = std::ldexp(v, -shift);
      out[(size_t)y * w + x] = (uint8_t)std::min(255.0, std::max(0.0, v));
    }
  area[0] = l, area[1] = t, area[2] = w, area[3] = h;
  return 0;
}

DecodeHints hints(int binarizer, int thorough, int32_t formats) {
  BarcodeFormats f;
  for (auto &m : Formats)
    if (formats & m.flag) f |= m.format;
  DecodeHints h;
  h.setFormats(f).setTryHarder(thorough != 0).setTryRotate(thorough != 0);
  h.setBinarizer(binarizer == 0 ? Binarizer::GlobalHistogram : Binarizer::LocalAverage);
  h.setEanAddOnSymbol(formats & UpcEanExtension ? EanAddOnSymbol::Read : EanAddOnSymbol::Ignore);
  return h;
}

/* the codes zxing-cpp finds, none if no format is asked for (zxing-cpp would take that as all) */
Results read(const std::vector<uint8_t> &g, const int area[4], const DecodeHints &h, int max) {
  if (h.formats().empty()) return {};
  DecodeHints hm = h;
  hm.setMaxNumberOfSymbols((uint8_t)std::min(max, 255));
  Results all = ReadBarcodes(ImageView(g.data(), area[2], area[3], ImageFormat::Lum), hm), valid;
  for (auto &r : all)
    if (r.isValid()) valid.push_back(r);
  return valid;
}

void fill(const Result &r, const int area[4], NativeResult &out) {
  memset(&out, 0, sizeof out);
  for (auto &m : Formats)
    if (m.format == r.format()) out.format = m.flag;
  for (int i = 0; i < 4; i++) out.x[i] = (float)(r.position()[i].x + area[0]), out.y[i] = (float)(r.position()[i].y + area[1]);
  strncpy(out.text, r.text().c_str(), MaxText - 1);
  strncpy(out.formatName, ToString(r.format()), MaxFormatName - 1);
}

} // namespace

extern "C" {

int32_t ZXReadCode(void *img, int32_t plane, int32_t l, int32_t t, int32_t r, int32_t b, int32_t binarizer, int32_t thorough,
                   int32_t formats, NativeResult *result) {
  std::vector<uint8_t> g;
  int area[4], e = result ? grey(img, plane, l, t, r, b, g, area) : E_PARAMETER;
  if (e) return e;
  Results found = read(g, area, hints(binarizer, thorough, formats), 1);
  if (found.empty()) memset(result, 0, sizeof *result);
  else fill(found[0], area, *result);
  return 0;
}

/* *maxResults: in the room of results, out the number of codes found */
int32_t ZXReadMultipleCodes(void *img, int32_t plane, int32_t l, int32_t t, int32_t r, int32_t b, int32_t binarizer,
                            int32_t thorough, int32_t formats, uintptr_t *maxResults, NativeResult *results) {
  std::vector<uint8_t> g;
  int area[4], e = maxResults && results ? grey(img, plane, l, t, r, b, g, area) : E_PARAMETER;
  if (e) return e;
  Results found = read(g, area, hints(binarizer, thorough, formats), (int)std::min<uintptr_t>(*maxResults, 255));
  size_t n = std::min<size_t>(found.size(), *maxResults);
  for (size_t i = 0; i < n; i++) fill(found[i], area, results[i]);
  *maxResults = n;
  return 0;
}

int32_t ZXBinarize(void *img, int32_t plane, int32_t l, int32_t t, int32_t r, int32_t b, int32_t binarizer, void **out) {
  std::vector<uint8_t> g;
  int area[4], e = out ? grey(img, plane, l, t, r, b, g, area) : E_PARAMETER;
  if (e) return e;
  int w = area[2], h = area[3], global = 0;
  if (binarizer != 0 && binarizer != 1) return CvStubSetError(E_PARAMETER, "unknown binarizer %d", binarizer);
  if (!CreateGenericImageDT(1, w, h, 8, out)) return E_MEMORY;
  std::vector<double> sum((size_t)(w + 1) * (h + 1)); /* integral image for the local mean */
  if (binarizer == 0) {
    int bins[32] = {0}, p1 = 0, p2 = 0, valley;
    for (uint8_t v : g) bins[v >> 3]++;
    for (int i = 1; i < 32; i++)
      if (bins[i] > bins[p1]) p1 = i;
    for (int i = 0; i < 32; i++) /* the second peak, favouring distance from the first */
      if ((double)bins[i] * (i - p1) * (i - p1) > (double)bins[p2] * (p2 - p1) * (p2 - p1)) p2 = i;
    valley = std::min(p1, p2);
    for (int i = std::min(p1, p2); i <= std::max(p1, p2); i++)
      if (bins[i] < bins[valley]) valley = i;
    global = valley * 8 + 4;
  } else
    for (int y = 0; y < h; y++)
      for (int x = 0; x < w; x++)
        sum[(size_t)(y + 1) * (w + 1) + x + 1] = g[(size_t)y * w + x] + sum[(size_t)y * (w + 1) + x + 1] +
                                                 sum[(size_t)(y + 1) * (w + 1) + x] - sum[(size_t)y * (w + 1) + x];
  for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++) {
      double thr = global;
      if (binarizer == 1) {
        int x0 = std::max(0, x - 20), y0 = std::max(0, y - 20), x1 = std::min(w, x + 21), y1 = std::min(h, y + 21);
        thr = (sum[(size_t)y1 * (w + 1) + x1] - sum[(size_t)y0 * (w + 1) + x1] - sum[(size_t)y1 * (w + 1) + x0] +
               sum[(size_t)y0 * (w + 1) + x0]) / ((x1 - x0) * (y1 - y0));
      }
      CvStubSetPixel(*out, 0, x, y, g[(size_t)y * w + x] < thr ? 0 : 255);
    }
  return 0;
}

} // extern "C"

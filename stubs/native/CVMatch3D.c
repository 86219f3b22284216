/* Stand-in, not the vendor runtime: libCVMatch3D.so stands in for the native 3D matching library
 * "CVMatch3D" behind the CVMatch3DLib P/Invoke class (Evtetix.Cvb.Match3D Align). A plain stand-in: no ICP. The
 * match is the translation that moves the scene's centre of gravity onto the model's (identity
 * rotation, one iteration), taken over the valid points, every k-th point where a point limit is
 * set; the RMS distance is computed for real, from each scene point to its nearest model point
 * (brute force). Point clouds are read through libCVCore3D's entry points. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include "cvcimg.h"

typedef struct { double t[3], m[9]; } Affine; /* AffineMatrix3D */

/* Align.MatchParameters (Pack = 4) */
typedef struct __attribute__((packed)) {
  int64_t major, minor;
  int maxIterations;
  double tolerance, minImprovement, correspondenceThreshold, convergenceRadius;
  int prealign, correspondenceMethod;
} MatchParameters;

int CVC3DPointCloudGetDatatype(void *pointCloud, int *datatype);
int CVC3DPointCloudGetPointComponentsPointers(void *pointCloud, void **xs, intptr_t *xInc, void **ys, intptr_t *yInc,
                                              void **zs, intptr_t *zInc, void **ws, intptr_t *wInc, size_t *numPoints);

/* the valid points (every step-th one, step from the limit max; 0: all) as x, y, z triples */
static int readPoints(void *pointCloud, int64_t max, double **points, size_t *count) {
  uint8_t *base[4];
  intptr_t inc[4];
  size_t n;
  int dt, r = CVC3DPointCloudGetDatatype(pointCloud, &dt);
  if (!r) r = CVC3DPointCloudGetPointComponentsPointers(pointCloud, (void **)&base[0], &inc[0], (void **)&base[1], &inc[1],
                                                        (void **)&base[2], &inc[2], (void **)&base[3], &inc[3], &n);
  if (r) return r;
  size_t step = max > 0 && (size_t)max < n ? (n + max - 1) / max : 1, k = 0;
  double *p = malloc((n / step + 1) * 3 * sizeof(double));
  if (!p) return CvStubSetError(E_MEMORY, "out of memory for %zu points", n);
  for (size_t i = 0; i < n; i += step) {
    for (int c = 0; c < 3; c++) p[3 * k + c] = CvStubReadPixel(base[c] + (intptr_t)i * inc[c], dt);
    k += isfinite(p[3 * k]) && isfinite(p[3 * k + 1]) && isfinite(p[3 * k + 2]);
  }
  if (!k) {
    free(p);
    return CvStubSetError(E_PARAMETER, "the point cloud has no valid point");
  }
  *points = p, *count = k;
  return 0;
}

/* the RMS of the distances of the scene points, moved by t, to their nearest model points */
static double rms(const double *scene, size_t ns, const double *t, const double *model, size_t nm) {
  double sum = 0;
  for (size_t i = 0; i < ns; i++) {
    double best = INFINITY;
    for (size_t j = 0; j < nm; j++) {
      double d = 0;
      for (int c = 0; c < 3; c++) d += pow(scene[3 * i + c] + t[c] - model[3 * j + c], 2);
      best = fmin(best, d);
    }
    sum += best;
  }
  return sqrt(sum / ns);
}

static void centre(const double *p, size_t n, double *c) {
  c[0] = c[1] = c[2] = 0;
  for (size_t i = 0; i < n; i++)
    for (int k = 0; k < 3; k++) c[k] += p[3 * i + k] / n;
}

int CVM3DMatchPointCloudsAdvanced(void *scene, int64_t maxScenePoints, void *model, int64_t maxModelPoints,
                                  const MatchParameters *parameters, double *finalNorm, int *iterations, Affine *trafo) {
  if (!parameters || !finalNorm || !iterations || !trafo) return CvStubSetError(E_PARAMETER, "no parameters or output address");
  double *s = NULL, *m = NULL, cs[3], cm[3];
  size_t ns, nm;
  int r = readPoints(scene, maxScenePoints, &s, &ns);
  if (!r) r = readPoints(model, maxModelPoints, &m, &nm);
  if (!r) {
    centre(s, ns, cs), centre(m, nm, cm);
    *trafo = (Affine){{cm[0] - cs[0], cm[1] - cs[1], cm[2] - cs[2]}, {1, 0, 0, 0, 1, 0, 0, 0, 1}};
    *finalNorm = rms(s, ns, trafo->t, m, nm), *iterations = 1;
  }
  free(s), free(m);
  return r;
}

int CVM3DRmsDistanceOfPointClouds(void *scene, void *model, double *rmsDistance) {
  if (!rmsDistance) return CvStubSetError(E_PARAMETER, "no output address");
  double *s = NULL, *m = NULL, none[3] = {0, 0, 0};
  size_t ns, nm;
  int r = readPoints(scene, 0, &s, &ns);
  if (!r) r = readPoints(model, 0, &m, &nm);
  if (!r) *rmsDistance = rms(s, ns, none, m, nm);
  free(s), free(m);
  return r;
}

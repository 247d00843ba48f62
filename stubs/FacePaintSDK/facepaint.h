/* Stand-in for the native FacePaintSDK library (libFacePaintSDK.so): shared declarations. */
#ifndef FP_STANDIN_H
#define FP_STANDIN_H

#include <stdint.h>

#define FP_EXPORT __attribute__((visibility("default")))

/* IImage.Format, in the order of the C# enum (src/swig/FacePaintSDK/IImage.cs). */
enum {
	FP_BGRX8888, FP_RGBX8888, FP_BGR888, FP_RGB888, FP_INTENSITY8, FP_INTENSITY16,
	FP_YUV_UYVY, FP_YUV_YUY2, FP_YUV_YVYU, FP_YUV_NV12, FP_YUV_NV21, FP_YUV_YV12, FP_YUV_IYUV,
	FP_FORMAT_COUNT
};

void fp_rotate_plane(const uint8_t *src, int sw, int sh, int bpp, uint8_t *dst, int rotation, int flip);
void fp_bgra_to_yuv420(const uint8_t *bgra, uint8_t *yuv, int w, int h, int chroma);
void fp_yuv_to_bgrx(int y, int u, int v, uint8_t *out);
void fp_any_to_bgrx(const uint8_t *src, int format, int w, int h, uint8_t *dst);

#endif

/*
 * Stand-in for the image routines of the native FacePaintSDK library (libFacePaintSDK.so):
 * the camera's in-place YUV rotate/flip calls, BGRA to YUV for the video encoder, the watermark
 * blend and the copy of an engine image into an Android bitmap's pixels.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "facepaint.h"

/* ---- planes ---------------------------------------------------------------------------------- */

/* Writes src (sw x sh pixels of bpp bytes) turned clockwise by rotation degrees, then mirrored
 * left-right if flip. */
void fp_rotate_plane(const uint8_t *src, int sw, int sh, int bpp, uint8_t *dst, int rotation, int flip)
{
	int dw = (rotation == 90 || rotation == 270) ? sh : sw;
	int dh = (rotation == 90 || rotation == 270) ? sw : sh;
	for (int dy = 0; dy < dh; dy++) {
		uint8_t *row = dst + (size_t)dy * dw * bpp;
		for (int dx = 0; dx < dw; dx++) {
			int x = flip ? dw - 1 - dx : dx;
			int sx, sy;
			switch (rotation) {
			case 90:  sx = dy;          sy = sh - 1 - x;  break;
			case 180: sx = sw - 1 - x;  sy = sh - 1 - dy; break;
			case 270: sx = sw - 1 - dy; sy = x;           break;
			default:  sx = x;           sy = dy;          break;
			}
			memcpy(row + (size_t)dx * bpp, src + ((size_t)sy * sw + sx) * bpp, bpp);
		}
	}
}

/*
 * The camera hands NV21 (Y plane, then V/U interleaved); the app tags the result as I420, so the
 * buffer is rewritten in place as I420, turned and mirrored.
 */
static void nv21_to_i420_in_place(uint8_t *buf, int w, int h, int rotation, int flip)
{
	size_t ysize = (size_t)w * h;
	int cw = w / 2, ch = h / 2;
	size_t csize = (size_t)cw * ch;
	uint8_t *tmp = malloc(ysize + 2 * csize);
	if (tmp == NULL)
		return;
	uint8_t *u = tmp + ysize, *v = u + csize;
	memcpy(tmp, buf, ysize);
	const uint8_t *vu = buf + ysize;
	for (size_t i = 0; i < csize; i++) {
		v[i] = vu[2 * i];
		u[i] = vu[2 * i + 1];
	}
	fp_rotate_plane(tmp, w, h, 1, buf, rotation, flip);
	fp_rotate_plane(u, cw, ch, 1, buf + ysize, rotation, flip);
	fp_rotate_plane(v, cw, ch, 1, buf + ysize + csize, rotation, flip);
	free(tmp);
}

FP_EXPORT void flipYUVBufferHorizontalNative(void *b, int w, int h) { nv21_to_i420_in_place(b, w, h, 0, 1); }
FP_EXPORT void rotateYUVBuffer2ReversePortraitFlipHorizontalNative(void *b, int w, int h) { nv21_to_i420_in_place(b, w, h, 90, 1); }
FP_EXPORT void rotateYUVBuffer2ReverseLandscapeFlipHorizontalNative(void *b, int w, int h) { nv21_to_i420_in_place(b, w, h, 180, 1); }
FP_EXPORT void rotateYUVBuffer2PortraitFlipHorizontalNative(void *b, int w, int h) { nv21_to_i420_in_place(b, w, h, 270, 1); }
FP_EXPORT void copyYUVBufferNative(void *b, int w, int h) { nv21_to_i420_in_place(b, w, h, 0, 0); }
FP_EXPORT void rotateYUVBuffer2ReversePortraitNative(void *b, int w, int h) { nv21_to_i420_in_place(b, w, h, 90, 0); }
FP_EXPORT void rotateYUVBuffer2ReverseLandscapeNative(void *b, int w, int h) { nv21_to_i420_in_place(b, w, h, 180, 0); }
FP_EXPORT void rotateYUVBuffer2PortraitNative(void *b, int w, int h) { nv21_to_i420_in_place(b, w, h, 270, 0); }

/* ---- colour (BT.601, video range) ---------------------------------------------------------- */

static uint8_t clamp8(int v) { return (uint8_t)(v < 0 ? 0 : v > 255 ? 255 : v); }

static void bgr_to_yuv(int b, int g, int r, int *y, int *u, int *v)
{
	*y = ((66 * r + 129 * g + 25 * b + 128) >> 8) + 16;
	*u = ((-38 * r - 74 * g + 112 * b + 128) >> 8) + 128;
	*v = ((112 * r - 94 * g - 18 * b + 128) >> 8) + 128;
}

void fp_yuv_to_bgrx(int y, int u, int v, uint8_t *out)
{
	int c = y - 16, d = u - 128, e = v - 128;
	out[0] = clamp8((298 * c + 516 * d + 128) >> 8);
	out[1] = clamp8((298 * c - 100 * d - 208 * e + 128) >> 8);
	out[2] = clamp8((298 * c + 409 * e + 128) >> 8);
	out[3] = 255;
}

/*
 * chroma: 0 planar with U first (I420), 1 planar with V first (YV12), 2 interleaved UV (NV12),
 * 3 interleaved VU (NV21).
 */
void fp_bgra_to_yuv420(const uint8_t *bgra, uint8_t *yuv, int w, int h, int chroma)
{
	int cw = w / 2, ch = h / 2;
	uint8_t *yp = yuv, *cp = yuv + (size_t)w * h;
	for (int j = 0; j < h; j++)
		for (int i = 0; i < w; i++) {
			const uint8_t *p = bgra + ((size_t)j * w + i) * 4;
			int y, u, v;
			bgr_to_yuv(p[0], p[1], p[2], &y, &u, &v);
			yp[(size_t)j * w + i] = clamp8(y);
		}
	for (int j = 0; j < ch; j++)
		for (int i = 0; i < cw; i++) {
			int sb = 0, sg = 0, sr = 0;
			for (int k = 0; k < 4; k++) {
				const uint8_t *p = bgra + ((size_t)(2 * j + k / 2) * w + 2 * i + k % 2) * 4;
				sb += p[0]; sg += p[1]; sr += p[2];
			}
			int y, u, v;
			bgr_to_yuv(sb / 4, sg / 4, sr / 4, &y, &u, &v);
			size_t c = (size_t)j * cw + i;
			switch (chroma) {
			case 0: cp[c] = clamp8(u); cp[(size_t)cw * ch + c] = clamp8(v); break;
			case 1: cp[c] = clamp8(v); cp[(size_t)cw * ch + c] = clamp8(u); break;
			case 2: cp[2 * c] = clamp8(u); cp[2 * c + 1] = clamp8(v); break;
			default: cp[2 * c] = clamp8(v); cp[2 * c + 1] = clamp8(u); break;
			}
		}
}

FP_EXPORT void convertBGRAToI420(void *bgra, void *yuv, int w, int h) { fp_bgra_to_yuv420(bgra, yuv, w, h, 0); }
FP_EXPORT void convertBGRAToNV21(void *bgra, void *yuv, int w, int h) { fp_bgra_to_yuv420(bgra, yuv, w, h, 3); }
FP_EXPORT void convertBGRAToNV12(void *bgra, void *yuv, int w, int h) { fp_bgra_to_yuv420(bgra, yuv, w, h, 2); }

/* Any YUV 4:2:0 or packed layout the engine accepts, to BGRX. */
void fp_any_to_bgrx(const uint8_t *src, int format, int w, int h, uint8_t *dst)
{
	int cw = w / 2, ch = h / 2;
	const uint8_t *yp = src, *cp = src + (size_t)w * h;
	for (int j = 0; j < h; j++)
		for (int i = 0; i < w; i++) {
			uint8_t *o = dst + ((size_t)j * w + i) * 4;
			const uint8_t *p;
			size_t c = (size_t)(j / 2) * cw + i / 2;
			switch (format) {
			case FP_BGRX8888: p = src + ((size_t)j * w + i) * 4; o[0] = p[0]; o[1] = p[1]; o[2] = p[2]; o[3] = 255; break;
			case FP_RGBX8888: p = src + ((size_t)j * w + i) * 4; o[0] = p[2]; o[1] = p[1]; o[2] = p[0]; o[3] = 255; break;
			case FP_BGR888: p = src + ((size_t)j * w + i) * 3; o[0] = p[0]; o[1] = p[1]; o[2] = p[2]; o[3] = 255; break;
			case FP_RGB888: p = src + ((size_t)j * w + i) * 3; o[0] = p[2]; o[1] = p[1]; o[2] = p[0]; o[3] = 255; break;
			case FP_INTENSITY8: p = src + (size_t)j * w + i; o[0] = o[1] = o[2] = p[0]; o[3] = 255; break;
			case FP_INTENSITY16: p = src + ((size_t)j * w + i) * 2; o[0] = o[1] = o[2] = p[1]; o[3] = 255; break;
			case FP_YUV_UYVY: case FP_YUV_YUY2: case FP_YUV_YVYU: {
				p = src + ((size_t)j * w + (i & ~1)) * 2;
				int y, u, v;
				if (format == FP_YUV_UYVY) { u = p[0]; v = p[2]; y = (i & 1) ? p[3] : p[1]; }
				else if (format == FP_YUV_YUY2) { u = p[1]; v = p[3]; y = (i & 1) ? p[2] : p[0]; }
				else { v = p[1]; u = p[3]; y = (i & 1) ? p[2] : p[0]; }
				fp_yuv_to_bgrx(y, u, v, o);
				break;
			}
			case FP_YUV_NV12: fp_yuv_to_bgrx(yp[(size_t)j * w + i], cp[2 * c], cp[2 * c + 1], o); break;
			case FP_YUV_NV21: fp_yuv_to_bgrx(yp[(size_t)j * w + i], cp[2 * c + 1], cp[2 * c], o); break;
			case FP_YUV_YV12: fp_yuv_to_bgrx(yp[(size_t)j * w + i], cp[(size_t)cw * ch + c], cp[c], o); break;
			default: /* FP_YUV_IYUV */ fp_yuv_to_bgrx(yp[(size_t)j * w + i], cp[c], cp[(size_t)cw * ch + c], o); break;
			}
		}
}

/* ---- watermark ------------------------------------------------------------------------------ */

/*
 * Blends the watermark into the bottom-right corner of a BGRX image, in place. The watermark holds
 * an Android ARGB_8888 bitmap's pixels as Bitmap.CopyPixelsToBuffer gives them: R, G, B, A bytes,
 * alpha premultiplied.
 */
FP_EXPORT void addWatermarkNative(void *image, void *watermark, int iw, int ih, int ww, int wh)
{
	uint8_t *img = image;
	const uint8_t *wm = watermark;
	if (img == NULL || wm == NULL)
		return;
	int ox = iw - ww, oy = ih - wh;
	for (int j = 0; j < wh; j++) {
		int y = oy + j;
		if (y < 0 || y >= ih)
			continue;
		for (int i = 0; i < ww; i++) {
			int x = ox + i;
			if (x < 0 || x >= iw)
				continue;
			const uint8_t *s = wm + ((size_t)j * ww + i) * 4;
			uint8_t *d = img + ((size_t)y * iw + x) * 4;
			int inv = 255 - s[3];
			d[0] = clamp8(s[2] + (d[0] * inv + 127) / 255);
			d[1] = clamp8(s[1] + (d[1] * inv + 127) / 255);
			d[2] = clamp8(s[0] + (d[2] * inv + 127) / 255);
		}
	}
}

/* ---- bitmap --------------------------------------------------------------------------------- */

/*
 * The Android stand-in's Bitmap.Handle (stubs/Mono.Android, class Android.Graphics.Bitmap) points
 * at this block: the bitmap's size, row stride, pixel format and pixel memory.
 */
typedef struct {
	int32_t width;
	int32_t height;
	int32_t stride;
	int32_t format; /* 1 RGBA_8888, 4 RGB_565, as Android's bitmap formats */
	uint8_t *pixels;
} fp_bitmap_info;

FP_EXPORT void Java_com_selrebex_facepaintsdk_ImageUtils_facePaintImageBuffer2BitmapNative(void *env, void *jclass, int64_t buffer, void *bitmap)
{
	(void)env; (void)jclass;
	const fp_bitmap_info *bm = bitmap;
	const uint8_t *src = (const uint8_t *)(intptr_t)buffer;
	if (bm == NULL || bm->pixels == NULL || src == NULL)
		return;
	for (int j = 0; j < bm->height; j++) {
		uint8_t *row = bm->pixels + (size_t)j * bm->stride;
		for (int i = 0; i < bm->width; i++) {
			const uint8_t *p = src + ((size_t)j * bm->width + i) * 4;
			if (bm->format == 4) {
				uint16_t px = (uint16_t)(((p[2] >> 3) << 11) | ((p[1] >> 2) << 5) | (p[0] >> 3));
				memcpy(row + (size_t)i * 2, &px, 2);
			} else {
				uint8_t *o = row + (size_t)i * 4;
				o[0] = p[2]; o[1] = p[1]; o[2] = p[0]; o[3] = 255;
			}
		}
	}
}

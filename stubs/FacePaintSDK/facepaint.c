/*
 * Stand-in for the native FacePaintSDK engine (libFacePaintSDK.so) behind the SWIG bindings in
 * src/swig/FacePaintSDK. It keeps the engine's state, takes the app's callbacks, turns each input
 * frame into a BGRX output image of the same size, and reports through the logging callbacks what
 * it is asked to load (tracking model, masks, effects, assets). It tracks no face and paints nothing.
 * The licence string is kept as given; no licence is checked, so none is claimed. The gesture a trigger
 * stands for comes from the phone (FacePaintStandIn_FireTrigger).
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "facepaint.h"

typedef int fp_bool;

/* ---- images --------------------------------------------------------------------------------- */

typedef struct {
	int format, width, height, origin, modifiability;
	int length;
	size_t capacity;
	uint8_t *data;
} fp_image;

static int fp_length(int format, int w, int h)
{
	switch (format) {
	case FP_BGRX8888: case FP_RGBX8888: return w * h * 4;
	case FP_BGR888: case FP_RGB888: return w * h * 3;
	case FP_INTENSITY8: return w * h;
	case FP_INTENSITY16: case FP_YUV_UYVY: case FP_YUV_YUY2: case FP_YUV_YVYU: return w * h * 2;
	case FP_YUV_NV12: case FP_YUV_NV21: case FP_YUV_YV12: case FP_YUV_IYUV: return w * h * 3 / 2;
	default: return 0;
	}
}

static int fp_image_reserve(fp_image *img, size_t n)
{
	if (n > img->capacity) {
		uint8_t *d = realloc(img->data, n);
		if (d == NULL)
			return 0;
		img->data = d;
		img->capacity = n;
	}
	return 1;
}

static int fp_image_set(fp_image *img, const void *data, int format, int w, int h, int origin)
{
	int n = (w > 0 && h > 0) ? fp_length(format, w, h) : 0;
	if (n <= 0 || data == NULL || !fp_image_reserve(img, (size_t)n))
		return 0;
	memcpy(img->data, data, (size_t)n);
	img->format = format; img->width = w; img->height = h; img->origin = origin; img->length = n;
	return 1;
}

static void fp_image_copy(fp_image *dst, const fp_image *src)
{
	if (src->length == 0) {
		dst->length = 0; dst->width = dst->height = 0;
		return;
	}
	fp_image_set(dst, src->data, src->format, src->width, src->height, src->origin);
}

static void fp_image_free(fp_image *img)
{
	free(img->data);
	memset(img, 0, sizeof *img);
}

/* ---- points, rectangles, frames ------------------------------------------------------------ */

typedef struct { float x, y; } fp_point;
typedef struct { int count; fp_point *points; } fp_point_list;
typedef struct { float left, top, width, height; } fp_rect;

typedef struct {
	fp_image source;
	fp_image background;
} fp_input_frame;

typedef struct {
	fp_image source;
	fp_image painted;
	int64_t timestamp;
	int image_number;
	int64_t processing_time;
	fp_bool succeeded;
	fp_point_list points;
	fp_rect face_box;
} fp_output_frame;

/* ---- directors (the app's callbacks) -------------------------------------------------------- */

typedef void (*fp_void_fn)(void);
typedef void (*fp_string_fn)(const char *);

enum { FP_LOGGING, FP_OUTPUT, FP_CALIBRATION, FP_PREPROCESSING, FP_TRIGGER, FP_KINDS };

typedef struct {
	int kind;
	void *fn[3];
} fp_director;

typedef struct {
	int count, capacity;
	fp_director **items;
} fp_director_list;

/* ---- engine --------------------------------------------------------------------------------- */

#define FP_SLOTS 8

typedef struct fp_engine {
	struct fp_engine *next;
	pthread_mutex_t lock;
	char *licence;
	char *tracking_model;
	char *output_path;
	char *effect;
	char **masks;
	int mask_count;
	fp_director_list callbacks[FP_KINDS];
	fp_bool started, calibrating, calibrated, preprocessing, preprocessed;
	fp_bool background_loading, low_power, paint_half;
	fp_bool node_enabled[5];
	float failure_threshold[FP_SLOTS];
	int tracking_quality[FP_SLOTS], num_starts[FP_SLOTS];
	int processing_mode;
	char *record_input_dir, *record_output_dir;
	fp_output_frame latest;
	int image_number;
	int64_t last_timestamp, last_input_time, last_output_time;
	double video_fps, output_fps;
} fp_engine;

static int64_t fp_now_us(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_REALTIME, &ts);
	return (int64_t)ts.tv_sec * 1000000 + ts.tv_nsec / 1000;
}

static char *fp_strdup(const char *s)
{
	return s ? strdup(s) : NULL;
}

static void fp_set_string(char **field, const char *value)
{
	free(*field);
	*field = fp_strdup(value);
}

/* Copies the callbacks of one kind, so they can be called without the engine lock held. */
static int fp_snapshot(fp_engine *e, int kind, fp_director ***out)
{
	pthread_mutex_lock(&e->lock);
	fp_director_list *l = &e->callbacks[kind];
	int n = l->count;
	*out = n ? malloc(sizeof(fp_director *) * n) : NULL;
	if (n && *out)
		memcpy(*out, l->items, sizeof(fp_director *) * n);
	else
		n = 0;
	pthread_mutex_unlock(&e->lock);
	return n;
}

static void fp_fire(fp_engine *e, int kind, int method, const char *arg)
{
	fp_director **ds;
	int n = fp_snapshot(e, kind, &ds);
	for (int i = 0; i < n; i++) {
		void *fn = ds[i]->fn[method];
		if (fn == NULL)
			continue;
		if (kind == FP_LOGGING || kind == FP_TRIGGER)
			((fp_string_fn)fn)(arg);
		else
			((fp_void_fn)fn)();
	}
	free(ds);
}

static void fp_log(fp_engine *e, int level, const char *fmt, const char *a, const char *b)
{
	char msg[4096];
	snprintf(msg, sizeof msg, fmt, a ? a : "", b ? b : "");
	fp_fire(e, FP_LOGGING, level, msg);
}

#define LOG_INFO 0
#define LOG_WARNING 1
#define LOG_ERROR 2

/* Reports a file the engine was asked to load, and whether it can be read. */
static void fp_report_file(fp_engine *e, const char *what, const char *path)
{
	fp_log(e, LOG_INFO, "Loading %s: %s", what, path);
	FILE *f = path ? fopen(path, "rb") : NULL;
	if (f == NULL) {
		fp_log(e, LOG_ERROR, "Cannot open %s: %s", what, path);
		return;
	}
	fseek(f, 0, SEEK_END);
	long size = ftell(f);
	fclose(f);
	char bytes[32];
	snprintf(bytes, sizeof bytes, "%ld", size);
	fp_log(e, LOG_INFO, "Loaded %s (%s bytes); this engine paints nothing", what, bytes);
}

static void fp_begin_loading(fp_engine *e)
{
	pthread_mutex_lock(&e->lock);
	e->preprocessing = 1;
	pthread_mutex_unlock(&e->lock);
	fp_fire(e, FP_PREPROCESSING, 0, NULL);
}

static void fp_end_loading(fp_engine *e)
{
	pthread_mutex_lock(&e->lock);
	e->preprocessing = 0;
	e->preprocessed = 1;
	pthread_mutex_unlock(&e->lock);
	fp_fire(e, FP_PREPROCESSING, 1, NULL);
}

static void fp_add_mask_path(fp_engine *e, const char *path)
{
	pthread_mutex_lock(&e->lock);
	char **m = realloc(e->masks, sizeof(char *) * (e->mask_count + 1));
	if (m != NULL) {
		e->masks = m;
		e->masks[e->mask_count++] = fp_strdup(path);
	}
	pthread_mutex_unlock(&e->lock);
	fp_report_file(e, "mask", path);
}

static void fp_clear_masks(fp_engine *e)
{
	pthread_mutex_lock(&e->lock);
	for (int i = 0; i < e->mask_count; i++)
		free(e->masks[i]);
	free(e->masks);
	e->masks = NULL;
	e->mask_count = 0;
	pthread_mutex_unlock(&e->lock);
}

/* Reads the strings of a JSON array such as ["a.imbin","b.osgb"] and adds each as a mask. */
static void fp_add_masks_from_json(fp_engine *e, const char *json)
{
	const char *p = json ? strchr(json, '[') : NULL;
	if (p == NULL) {
		fp_log(e, LOG_ERROR, "Masks are not a JSON array: %s", json, NULL);
		return;
	}
	size_t cap = strlen(p) + 1;
	char *buf = malloc(cap);
	while (buf != NULL && *p) {
		while (*p && *p != '"' && *p != ']')
			p++;
		if (*p != '"')
			break;
		p++;
		size_t n = 0;
		while (*p && *p != '"') {
			char c = *p++;
			if (c == '\\' && *p) {
				c = *p++;
				switch (c) {
				case 'n': c = '\n'; break;
				case 't': c = '\t'; break;
				case 'r': c = '\r'; break;
				case 'b': c = '\b'; break;
				case 'f': c = '\f'; break;
				case 'u': {
					unsigned v = 0;
					for (int k = 0; k < 4 && *p; k++, p++)
						v = v * 16 + (unsigned)(*p <= '9' ? *p - '0' : (*p | 32) - 'a' + 10);
					if (v < 0x80) buf[n++] = (char)v;
					else if (v < 0x800) { buf[n++] = (char)(0xC0 | v >> 6); buf[n++] = (char)(0x80 | (v & 0x3F)); }
					else { buf[n++] = (char)(0xE0 | v >> 12); buf[n++] = (char)(0x80 | ((v >> 6) & 0x3F)); buf[n++] = (char)(0x80 | (v & 0x3F)); }
					continue;
				}
				default: break;
				}
			}
			buf[n++] = c;
		}
		buf[n] = 0;
		if (*p == '"')
			p++;
		fp_add_mask_path(e, buf);
	}
	free(buf);
}

/* ---- module ---------------------------------------------------------------------------------- */

/* The engines alive, newest first, for the phone to reach (FacePaintStandIn_FireTrigger). */
static pthread_mutex_t fp_engines_lock = PTHREAD_MUTEX_INITIALIZER;
static fp_engine *fp_engines;

static fp_engine *fp_create(const char *licence)
{
	fp_engine *e = calloc(1, sizeof *e);
	if (e == NULL)
		return NULL;
	pthread_mutex_init(&e->lock, NULL);
	e->licence = fp_strdup(licence);
	for (int i = 0; i < 5; i++)
		e->node_enabled[i] = 1;
	for (int i = 0; i < FP_SLOTS; i++) {
		e->failure_threshold[i] = 0.5f;
		e->tracking_quality[i] = 1;
		e->num_starts[i] = 1;
	}
	pthread_mutex_lock(&fp_engines_lock);
	e->next = fp_engines;
	fp_engines = e;
	pthread_mutex_unlock(&fp_engines_lock);
	return e;
}

static void fp_destroy(fp_engine *e)
{
	if (e == NULL)
		return;
	pthread_mutex_lock(&fp_engines_lock);
	for (fp_engine **p = &fp_engines; *p != NULL; p = &(*p)->next)
		if (*p == e) {
			*p = e->next;
			break;
		}
	pthread_mutex_unlock(&fp_engines_lock);
	fp_clear_masks(e);
	free(e->licence); free(e->tracking_model); free(e->output_path); free(e->effect);
	free(e->record_input_dir); free(e->record_output_dir);
	for (int k = 0; k < FP_KINDS; k++)
		free(e->callbacks[k].items);
	fp_image_free(&e->latest.source);
	fp_image_free(&e->latest.painted);
	pthread_mutex_destroy(&e->lock);
	free(e);
}

#define API FP_EXPORT

API fp_engine *CSharp_CreateFacePaint(const char *licence) { return fp_create(licence); }
API fp_engine *CSharp_CreateFacePaintInternal(const char *licence) { return fp_create(licence); }
API void CSharp_DestroyFacePaint(fp_engine *e) { fp_destroy(e); }

API void *CSharp_IFacePaintInternal_SWIGUpcast(void *p) { return p; }
API void CSharp_delete_IFacePaint(fp_engine *e) { fp_destroy(e); }
API void CSharp_delete_IFacePaintInternal(fp_engine *e) { fp_destroy(e); }

/* ---- callbacks --------------------------------------------------------------------------------- */

static void fp_list_add(fp_engine *e, int kind, fp_director *d)
{
	if (e == NULL || d == NULL)
		return;
	pthread_mutex_lock(&e->lock);
	fp_director_list *l = &e->callbacks[kind];
	int present = 0;
	for (int i = 0; i < l->count; i++)
		present |= l->items[i] == d;
	if (!present) {
		if (l->count == l->capacity) {
			int cap = l->capacity ? l->capacity * 2 : 4;
			fp_director **items = realloc(l->items, sizeof(fp_director *) * cap);
			if (items != NULL) { l->items = items; l->capacity = cap; }
		}
		if (l->count < l->capacity)
			l->items[l->count++] = d;
	}
	pthread_mutex_unlock(&e->lock);
}

static void fp_list_remove(fp_engine *e, int kind, fp_director *d)
{
	if (e == NULL)
		return;
	pthread_mutex_lock(&e->lock);
	fp_director_list *l = &e->callbacks[kind];
	for (int i = 0; i < l->count; i++)
		if (l->items[i] == d) {
			memmove(l->items + i, l->items + i + 1, sizeof(fp_director *) * (l->count - i - 1));
			l->count--;
			break;
		}
	pthread_mutex_unlock(&e->lock);
}

static void fp_list_clear(fp_engine *e, int kind)
{
	if (e == NULL)
		return;
	pthread_mutex_lock(&e->lock);
	e->callbacks[kind].count = 0;
	pthread_mutex_unlock(&e->lock);
}

#define CALLBACK_API(Name, KIND) \
	API void CSharp_IFacePaint_Add##Name##Callback(fp_engine *e, fp_director *d) { fp_list_add(e, KIND, d); } \
	API void CSharp_IFacePaint_Remove##Name##Callback(fp_engine *e, fp_director *d) { fp_list_remove(e, KIND, d); } \
	API void CSharp_IFacePaint_Clear##Name##Callbacks(fp_engine *e) { fp_list_clear(e, KIND); }

CALLBACK_API(Logging, FP_LOGGING)
CALLBACK_API(Output, FP_OUTPUT)
CALLBACK_API(Calibration, FP_CALIBRATION)
CALLBACK_API(Preprocessing, FP_PREPROCESSING)
CALLBACK_API(TriggerFire, FP_TRIGGER)

static fp_director *fp_new_director(int kind)
{
	fp_director *d = calloc(1, sizeof *d);
	if (d != NULL)
		d->kind = kind;
	return d;
}

static void fp_connect(fp_director *d, void *a, void *b, void *c)
{
	if (d == NULL)
		return;
	d->fn[0] = a; d->fn[1] = b; d->fn[2] = c;
}

/* The callback base classes do nothing; only an app override (a director) acts. */
#define DIRECTOR_API(Name, KIND) \
	API fp_director *CSharp_new_##Name(void) { return fp_new_director(KIND); } \
	API void CSharp_delete_##Name(fp_director *d) { free(d); }

DIRECTOR_API(ILoggingCallback, FP_LOGGING)
DIRECTOR_API(IOutputCallback, FP_OUTPUT)
DIRECTOR_API(ICalibrationCallback, FP_CALIBRATION)
DIRECTOR_API(IPreprocessingCallback, FP_PREPROCESSING)
DIRECTOR_API(ITriggerFireCallback, FP_TRIGGER)

API void CSharp_ILoggingCallback_director_connect(fp_director *d, void *info, void *warning, void *error) { fp_connect(d, info, warning, error); }
API void CSharp_IOutputCallback_director_connect(fp_director *d, void *frame) { fp_connect(d, frame, NULL, NULL); }
API void CSharp_ICalibrationCallback_director_connect(fp_director *d, void *reset, void *started, void *finished) { fp_connect(d, started, finished, reset); }
API void CSharp_IPreprocessingCallback_director_connect(fp_director *d, void *started, void *finished) { fp_connect(d, started, finished, NULL); }
API void CSharp_ITriggerFireCallback_director_connect(fp_director *d, void *fired) { fp_connect(d, fired, NULL, NULL); }

API void CSharp_ILoggingCallback_LogInfo(fp_director *d, const char *m) { (void)d; (void)m; }
API void CSharp_ILoggingCallback_LogWarning(fp_director *d, const char *m) { (void)d; (void)m; }
API void CSharp_ILoggingCallback_LogError(fp_director *d, const char *m) { (void)d; (void)m; }
API void CSharp_IOutputCallback_OnFrameAvailable(fp_director *d) { (void)d; }
API void CSharp_ICalibrationCallback_OnCalibrationReset(fp_director *d) { (void)d; }
API void CSharp_ICalibrationCallback_OnCalibrationStarted(fp_director *d) { (void)d; }
API void CSharp_ICalibrationCallback_OnCalibrationFinished(fp_director *d) { (void)d; }
API void CSharp_IPreprocessingCallback_OnPreprocessingStarted(fp_director *d) { (void)d; }
API void CSharp_IPreprocessingCallback_OnPreprocessingFinished(fp_director *d) { (void)d; }
API void CSharp_ITriggerFireCallback_OnTriggerFired(fp_director *d, const char *n) { (void)d; (void)n; }

/*
 * Not an engine API: the phone (stubs/Device, action "trigger") makes the gesture this engine cannot see.
 * Each started engine fires the trigger of that name to its trigger callbacks, as the engine does when it
 * sees the gesture. Returns how many engines fired it.
 */
API int FacePaintStandIn_FireTrigger(const char *name)
{
	int fired = 0;
	pthread_mutex_lock(&fp_engines_lock);
	for (fp_engine *e = fp_engines; e != NULL; e = e->next)
		if (e->started) {
			fp_fire(e, FP_TRIGGER, 0, name);
			fired++;
		}
	pthread_mutex_unlock(&fp_engines_lock);
	return fired;
}

/* Calibration callbacks are stored as started, finished, reset. */
#define CAL_STARTED 0
#define CAL_FINISHED 1

/* ---- frames ---------------------------------------------------------------------------------- */

API fp_input_frame *CSharp_IFacePaint_CreateInputFrame(fp_engine *e) { (void)e; return calloc(1, sizeof(fp_input_frame)); }

API void CSharp_IFacePaint_DestroyInputFrame(fp_engine *e, fp_input_frame *f)
{
	(void)e;
	if (f == NULL)
		return;
	fp_image_free(&f->source);
	fp_image_free(&f->background);
	free(f);
}

API void CSharp_delete_IInputFrameFacePaint(fp_input_frame *f) { CSharp_IFacePaint_DestroyInputFrame(NULL, f); }
API fp_image *CSharp_IInputFrameFacePaint_SourceImage(fp_input_frame *f) { return f ? &f->source : NULL; }
API fp_image *CSharp_IInputFrameFacePaint_BackgroundImage(fp_input_frame *f) { return f ? &f->background : NULL; }

API fp_output_frame *CSharp_IFacePaint_CreateOutputFrame(fp_engine *e) { (void)e; return calloc(1, sizeof(fp_output_frame)); }

API void CSharp_IFacePaint_DestroyOutputFrame(fp_engine *e, fp_output_frame *f)
{
	(void)e;
	if (f == NULL)
		return;
	fp_image_free(&f->source);
	fp_image_free(&f->painted);
	free(f->points.points);
	free(f);
}

API void CSharp_delete_IOutputFrameFacePaint(fp_output_frame *f) { CSharp_IFacePaint_DestroyOutputFrame(NULL, f); }
API fp_bool CSharp_IOutputFrameFacePaint_FacePaintSucceeded(fp_output_frame *f) { return f ? f->succeeded : 0; }
API fp_image *CSharp_IOutputFrameFacePaint_GetSourceImage(fp_output_frame *f) { return f ? &f->source : NULL; }
API fp_image *CSharp_IOutputFrameFacePaint_GetFacePaintImage(fp_output_frame *f) { return f ? &f->painted : NULL; }
API int64_t CSharp_IOutputFrameFacePaint_GetTimeStamp(fp_output_frame *f) { return f ? f->timestamp : 0; }
API int CSharp_IOutputFrameFacePaint_GetImageNumber(fp_output_frame *f) { return f ? f->image_number : 0; }
API fp_point_list *CSharp_IOutputFrameFacePaint_GetPoints(fp_output_frame *f) { return f ? &f->points : NULL; }
API fp_rect *CSharp_IOutputFrameFacePaint_GetFaceBox(fp_output_frame *f) { return f ? &f->face_box : NULL; }
API int64_t CSharp_IOutputFrameFacePaint_GetProcessingTime(fp_output_frame *f) { return f ? f->processing_time : 0; }

API void CSharp_delete_IPointList(fp_point_list *l) { (void)l; }
API int CSharp_IPointList_GetCount(fp_point_list *l) { return l ? l->count : 0; }
API fp_point *CSharp_IPointList_GetPoint(fp_point_list *l, int i) { return (l && i >= 0 && i < l->count) ? &l->points[i] : NULL; }
API void CSharp_delete_IPoint(fp_point *p) { (void)p; }
API float CSharp_IPoint_GetValueX(fp_point *p) { return p ? p->x : 0; }
API float CSharp_IPoint_GetValueY(fp_point *p) { return p ? p->y : 0; }
API void CSharp_delete_IRect(fp_rect *r) { (void)r; }
API float CSharp_IRect_GetValueLeft(fp_rect *r) { return r ? r->left : 0; }
API float CSharp_IRect_GetValueTop(fp_rect *r) { return r ? r->top : 0; }
API float CSharp_IRect_GetValueWidth(fp_rect *r) { return r ? r->width : 0; }
API float CSharp_IRect_GetValueHeight(fp_rect *r) { return r ? r->height : 0; }

/* ---- images ---------------------------------------------------------------------------------- */

API void CSharp_delete_IImage(fp_image *img) { (void)img; /* images belong to their frames */ }

/* Encoded images (JPEG, PNG) need a decoder this engine does not have. */
API fp_bool CSharp_IImage_SetFromImageFile(fp_image *img, const char *file) { (void)img; (void)file; return 0; }
API fp_bool CSharp_IImage_SetFromImageBuffer(fp_image *img, void *data, int length) { (void)img; (void)data; (void)length; return 0; }

API fp_bool CSharp_IImage_SetFromRawBuffer(fp_image *img, void *data, int format, int w, int h, int origin)
{
	return img ? fp_image_set(img, data, format, w, h, origin) : 0;
}

API void CSharp_IImage_Clear(fp_image *img)
{
	if (img == NULL)
		return;
	img->length = 0; img->width = 0; img->height = 0;
}

API int CSharp_IImage_GetLength(fp_image *img) { return img ? img->length : 0; }
API int CSharp_IImage_GetFormat(fp_image *img) { return img ? img->format : 0; }
API int CSharp_IImage_GetWidth(fp_image *img) { return img ? img->width : 0; }
API int CSharp_IImage_GetHeight(fp_image *img) { return img ? img->height : 0; }
API int CSharp_IImage_GetOrigin(fp_image *img) { return img ? img->origin : 0; }
API void *CSharp_IImage_GetBuffer(fp_image *img) { return (img && img->length) ? img->data : NULL; }
API fp_bool CSharp_IImage_IsEmpty(fp_image *img) { return img == NULL || img->length == 0; }
API void CSharp_IImage_SetModifiability(fp_image *img, int m) { if (img) img->modifiability = m; }
API int CSharp_IImage_GetModifiability(fp_image *img) { return img ? img->modifiability : 0; }

API void CSharp_IImage_GetBufferCopy(fp_image *img, void *dst)
{
	if (img && dst && img->length)
		memcpy(dst, img->data, (size_t)img->length);
}

static int fp_is_yuv420(int f) { return f == FP_YUV_IYUV || f == FP_YUV_YV12; }

static int fp_bpp(int f)
{
	switch (f) {
	case FP_BGRX8888: case FP_RGBX8888: return 4;
	case FP_BGR888: case FP_RGB888: return 3;
	case FP_INTENSITY8: return 1;
	case FP_INTENSITY16: return 2;
	default: return 0;
	}
}

/* rotation: IImage.ImageRotation, quarter turns clockwise. Packed and semi-planar YUV are kept. */
API void CSharp_IImage_RotateImage(fp_image *img, int rotation)
{
	if (img == NULL || img->length == 0 || rotation <= 0 || rotation > 3)
		return;
	int bpp = fp_bpp(img->format);
	if (bpp == 0 && !fp_is_yuv420(img->format))
		return;
	uint8_t *out = malloc((size_t)img->length);
	if (out == NULL)
		return;
	int w = img->width, h = img->height, deg = rotation * 90;
	if (bpp) {
		fp_rotate_plane(img->data, w, h, bpp, out, deg, 0);
	} else {
		size_t y = (size_t)w * h, c = (size_t)(w / 2) * (h / 2);
		fp_rotate_plane(img->data, w, h, 1, out, deg, 0);
		fp_rotate_plane(img->data + y, w / 2, h / 2, 1, out + y, deg, 0);
		fp_rotate_plane(img->data + y + c, w / 2, h / 2, 1, out + y + c, deg, 0);
	}
	memcpy(img->data, out, (size_t)img->length);
	free(out);
	if (rotation != 2) {
		img->width = h;
		img->height = w;
	}
}

static int fp_yuv_target(int f)
{
	switch (f) {
	case FP_YUV_IYUV: return 0;
	case FP_YUV_YV12: return 1;
	case FP_YUV_NV12: return 2;
	case FP_YUV_NV21: return 3;
	default: return -1;
	}
}

API fp_bool CSharp_IImage_CanConvertColor(fp_image *img, int format)
{
	if (img == NULL || format < 0 || format >= FP_FORMAT_COUNT)
		return 0;
	if (format == img->format || format == FP_BGRX8888)
		return 1;
	return img->format == FP_BGRX8888 && fp_yuv_target(format) >= 0;
}

/* Converts to BGRX from any format, and from BGRX to the 4:2:0 YUV layouts. */
static void fp_convert(fp_image *img, int format)
{
	if (img->length == 0 || format == img->format)
		return;
	int w = img->width, h = img->height;
	int n = fp_length(format, w, h);
	uint8_t *out = malloc((size_t)n);
	if (out == NULL)
		return;
	if (format == FP_BGRX8888)
		fp_any_to_bgrx(img->data, img->format, w, h, out);
	else
		fp_bgra_to_yuv420(img->data, out, w, h, fp_yuv_target(format));
	free(img->data);
	img->data = out;
	img->capacity = (size_t)n;
	img->length = n;
	img->format = format;
}

API void CSharp_IImage_ConvertColor(fp_image *img, int format)
{
	if (CSharp_IImage_CanConvertColor(img, format))
		fp_convert(img, format);
}

/* ---- engine settings ----------------------------------------------------------------------- */

API void CSharp_IFacePaint_SetCurrentTrackingModel(fp_engine *e, const char *path)
{
	pthread_mutex_lock(&e->lock);
	fp_set_string(&e->tracking_model, path);
	pthread_mutex_unlock(&e->lock);
	fp_begin_loading(e);
	fp_report_file(e, "tracking model", path);
	fp_end_loading(e);
}

API char *CSharp_IFacePaint_GetCurrentTrackingModel(fp_engine *e)
{
	pthread_mutex_lock(&e->lock);
	char *s = strdup(e->tracking_model ? e->tracking_model : "");
	pthread_mutex_unlock(&e->lock);
	return s;
}

API void CSharp_IFacePaint_AddMask(fp_engine *e, const char *path)
{
	fp_begin_loading(e);
	fp_add_mask_path(e, path);
	fp_end_loading(e);
}

API void CSharp_IFacePaint_SetMasks(fp_engine *e, const char *json)
{
	fp_begin_loading(e);
	fp_clear_masks(e);
	fp_add_masks_from_json(e, json);
	fp_end_loading(e);
}

API void CSharp_IFacePaint_ClearMasks(fp_engine *e)
{
	fp_clear_masks(e);
	fp_log(e, LOG_INFO, "Masks cleared", NULL, NULL);
}

API void CSharp_IFacePaint_SetOutputPath(fp_engine *e, const char *path)
{
	pthread_mutex_lock(&e->lock);
	fp_set_string(&e->output_path, path);
	pthread_mutex_unlock(&e->lock);
}

API void CSharp_IFacePaint_SetLoadingAssetInBackground(fp_engine *e, fp_bool v) { e->background_loading = v; }
API void CSharp_IFacePaint_SetOptimizeForLowPowerDevices(fp_engine *e, fp_bool v) { e->low_power = v; }

API void CSharp_IFacePaint_SetFailureThreshold(fp_engine *e, float v, int i) { if (i >= 0 && i < FP_SLOTS) e->failure_threshold[i] = v; }
API float CSharp_IFacePaint_GetFailureThreshold(fp_engine *e, int i) { return (i >= 0 && i < FP_SLOTS) ? e->failure_threshold[i] : 0; }

API fp_bool CSharp_IFacePaint_Start(fp_engine *e)
{
	pthread_mutex_lock(&e->lock);
	e->started = 1;
	pthread_mutex_unlock(&e->lock);
	return 1;
}

API fp_bool CSharp_IFacePaint_Stop(fp_engine *e)
{
	pthread_mutex_lock(&e->lock);
	e->started = 0;
	pthread_mutex_unlock(&e->lock);
	return 1;
}

API fp_bool CSharp_IFacePaint_ResetTracking(fp_engine *e)
{
	pthread_mutex_lock(&e->lock);
	int was = e->calibrated || e->calibrating;
	e->calibrated = 0;
	e->calibrating = 0;
	pthread_mutex_unlock(&e->lock);
	if (was)
		fp_fire(e, FP_CALIBRATION, 2, NULL);
	return 1;
}

/* Calibration starts now and finishes on the next frame the engine processes. */
API fp_bool CSharp_IFacePaint_Calibrate(fp_engine *e)
{
	pthread_mutex_lock(&e->lock);
	e->calibrating = 1;
	e->calibrated = 0;
	pthread_mutex_unlock(&e->lock);
	fp_fire(e, FP_CALIBRATION, CAL_STARTED, NULL);
	return 1;
}

API fp_bool CSharp_IFacePaint_IsCalibrating(fp_engine *e) { return e->calibrating; }
API fp_bool CSharp_IFacePaint_IsCalibrated(fp_engine *e) { return e->calibrated; }
API fp_bool CSharp_IFacePaint_IsPreprocessing(fp_engine *e) { return e->preprocessing; }
API fp_bool CSharp_IFacePaint_IsPreprocessed(fp_engine *e) { return e->preprocessed; }

static double fp_rate(double fps, int64_t *last, int64_t now)
{
	int64_t dt = now - *last;
	*last = now;
	if (dt <= 0 || dt > 5000000)
		return fps;
	double r = 1e6 / (double)dt;
	return fps <= 0 ? r : fps * 0.9 + r * 0.1;
}

/*
 * Takes one input frame: its source image becomes the latest output, as the same picture in BGRX
 * with the same size. Then the output callbacks run. Returns the output's image number, or 0 when
 * nothing was taken (no frame, an empty frame, or the engine stopped).
 */
API int64_t CSharp_IFacePaint_Process(fp_engine *e, fp_input_frame *in)
{
	if (e == NULL || in == NULL)
		return 0;
	int64_t start = fp_now_us();
	pthread_mutex_lock(&e->lock);
	if (!e->started || in->source.length == 0) {
		pthread_mutex_unlock(&e->lock);
		return 0;
	}
	e->video_fps = fp_rate(e->video_fps, &e->last_input_time, start);
	fp_output_frame *o = &e->latest;
	fp_image_copy(&o->source, &in->source);
	fp_image_copy(&o->painted, &in->source);
	fp_convert(&o->painted, FP_BGRX8888);
	int64_t now = fp_now_us();
	o->timestamp = now > e->last_timestamp ? now : e->last_timestamp + 1;
	e->last_timestamp = o->timestamp;
	o->image_number = ++e->image_number;
	o->processing_time = now - start;
	o->succeeded = 0;
	o->points.count = 0;
	memset(&o->face_box, 0, sizeof o->face_box);
	e->output_fps = fp_rate(e->output_fps, &e->last_output_time, now);
	int finish_calibration = e->calibrating;
	if (finish_calibration) {
		e->calibrating = 0;
		e->calibrated = 1;
	}
	int number = o->image_number;
	pthread_mutex_unlock(&e->lock);
	if (finish_calibration)
		fp_fire(e, FP_CALIBRATION, CAL_FINISHED, NULL);
	fp_fire(e, FP_OUTPUT, 0, NULL);
	return number;
}

API void CSharp_IFacePaint_GetLatestOutput(fp_engine *e, fp_output_frame *out)
{
	if (e == NULL || out == NULL)
		return;
	pthread_mutex_lock(&e->lock);
	fp_output_frame *o = &e->latest;
	fp_image_copy(&out->source, &o->source);
	fp_image_copy(&out->painted, &o->painted);
	out->timestamp = o->timestamp;
	out->image_number = o->image_number;
	out->processing_time = o->processing_time;
	out->succeeded = o->succeeded;
	out->points.count = 0;
	out->face_box = o->face_box;
	pthread_mutex_unlock(&e->lock);
}

API void CSharp_IFacePaint_ProcessAndWait(fp_engine *e, fp_input_frame *in, fp_output_frame *out)
{
	CSharp_IFacePaint_Process(e, in);
	CSharp_IFacePaint_GetLatestOutput(e, out);
}

API double CSharp_IFacePaint_GetVideoFps(fp_engine *e) { return e->video_fps; }
API double CSharp_IFacePaint_GetOutputFps(fp_engine *e) { return e->output_fps; }
API char *CSharp_IFacePaint_GetVersion(fp_engine *e) { (void)e; return strdup("stand-in"); }

API void CSharp_IFacePaint_AddEffect(fp_engine *e, const char *name)
{
	pthread_mutex_lock(&e->lock);
	fp_set_string(&e->effect, name);
	pthread_mutex_unlock(&e->lock);
	fp_log(e, LOG_INFO, "Effect: %s", name, NULL);
}

API void CSharp_IFacePaint_AddEffectWithSource(fp_engine *e, const char *vertex, const char *fragment)
{
	char sizes[64];
	snprintf(sizes, sizeof sizes, "%zu and %zu", vertex ? strlen(vertex) : 0, fragment ? strlen(fragment) : 0);
	pthread_mutex_lock(&e->lock);
	fp_set_string(&e->effect, "<shader source>");
	pthread_mutex_unlock(&e->lock);
	fp_log(e, LOG_INFO, "Effect from shader source (%s characters)", sizes, NULL);
}

API void CSharp_IFacePaint_AddEffectWithFile(fp_engine *e, const char *path)
{
	pthread_mutex_lock(&e->lock);
	fp_set_string(&e->effect, path);
	pthread_mutex_unlock(&e->lock);
	fp_begin_loading(e);
	fp_report_file(e, "effect", path);
	fp_end_loading(e);
}

/* ---- IFacePaintInternal --------------------------------------------------------------------- */

API fp_bool CSharp_IFacePaintInternal_IsLicensed(fp_engine *e) { (void)e; return 0; }
API void CSharp_IFacePaintInternal_CalibrateObjectTrack(fp_engine *e) { fp_log(e, LOG_INFO, "Object tracking calibration requested", NULL, NULL); }
API void CSharp_IFacePaintInternal_CalibrateObjectCalibrate(fp_engine *e) { fp_log(e, LOG_INFO, "Object calibration requested", NULL, NULL); }
API int CSharp_IFacePaintInternal_GetProcessingMode(fp_engine *e) { return e->processing_mode; }
API void CSharp_IFacePaintInternal_SetProcessingMode(fp_engine *e, int m) { e->processing_mode = m; }

API void CSharp_IFacePaintInternal_SetTrackingQuality__SWIG_0(fp_engine *e, int v, int i) { if (i >= 0 && i < FP_SLOTS) e->tracking_quality[i] = v; }
API void CSharp_IFacePaintInternal_SetTrackingQuality__SWIG_1(fp_engine *e, int v) { for (int i = 0; i < FP_SLOTS; i++) e->tracking_quality[i] = v; }
API int CSharp_IFacePaintInternal_GetTrackingQuality__SWIG_0(fp_engine *e, int i) { return (i >= 0 && i < FP_SLOTS) ? e->tracking_quality[i] : 0; }
API int CSharp_IFacePaintInternal_GetTrackingQuality__SWIG_1(fp_engine *e) { return e->tracking_quality[0]; }
API void CSharp_IFacePaintInternal_SetNumStarts__SWIG_0(fp_engine *e, int v, int i) { if (i >= 0 && i < FP_SLOTS) e->num_starts[i] = v; }
API void CSharp_IFacePaintInternal_SetNumStarts__SWIG_1(fp_engine *e, int v) { for (int i = 0; i < FP_SLOTS; i++) e->num_starts[i] = v; }
API int CSharp_IFacePaintInternal_GetNumStarts__SWIG_0(fp_engine *e, int i) { return (i >= 0 && i < FP_SLOTS) ? e->num_starts[i] : 0; }
API int CSharp_IFacePaintInternal_GetNumStarts__SWIG_1(fp_engine *e) { return e->num_starts[0]; }

/* Only the image conversion node runs here; detection, tracking and painting do not. */
API double CSharp_IFacePaintInternal_GetImageConvNodeFps(fp_engine *e) { return e->node_enabled[1] ? e->output_fps : 0; }
API double CSharp_IFacePaintInternal_GetFaceDetectionNodeFps(fp_engine *e) { (void)e; return 0; }
API double CSharp_IFacePaintInternal_GetIntegralImageNodeFps(fp_engine *e) { (void)e; return 0; }
API double CSharp_IFacePaintInternal_GetTrackingNodeFps(fp_engine *e) { (void)e; return 0; }
API double CSharp_IFacePaintInternal_GetAnimationNodeFps(fp_engine *e) { (void)e; return 0; }
API double CSharp_IFacePaintInternal_GetPaintingNodeFps(fp_engine *e) { (void)e; return 0; }

API void CSharp_IFacePaintInternal_SetFaceDetectionEnabled(fp_engine *e, fp_bool v) { e->node_enabled[0] = v; }
API void CSharp_IFacePaintInternal_SetImageConvNodeEnabled(fp_engine *e, fp_bool v) { e->node_enabled[1] = v; }
API void CSharp_IFacePaintInternal_SetIntegralImageNodeEnabled(fp_engine *e, fp_bool v) { e->node_enabled[2] = v; }
API void CSharp_IFacePaintInternal_SetTrackingNodeEnabled(fp_engine *e, fp_bool v) { e->node_enabled[3] = v; }
API void CSharp_IFacePaintInternal_SetPaintingNodeEnabled(fp_engine *e, fp_bool v) { e->node_enabled[4] = v; }

API void CSharp_IFacePaintInternal_AddEffect(fp_engine *e, const char *name) { CSharp_IFacePaint_AddEffect(e, name); }
API void CSharp_IFacePaintInternal_AddEffectWithSource(fp_engine *e, const char *v, const char *f) { CSharp_IFacePaint_AddEffectWithSource(e, v, f); }

API void CSharp_IFacePaintInternal_AddMask(fp_engine *e, const char *name, const char *path)
{
	fp_log(e, LOG_INFO, "Mask %s", name, NULL);
	CSharp_IFacePaint_AddMask(e, path);
}

API fp_bool CSharp_IFacePaintInternal_GetPaintHalf(fp_engine *e) { return e->paint_half; }
API void CSharp_IFacePaintInternal_SetPaintHalf(fp_engine *e, fp_bool v) { e->paint_half = v; }

static fp_bool fp_report_text(fp_engine *e, const char *what, const char *text)
{
	char size[32];
	snprintf(size, sizeof size, "%zu", text ? strlen(text) : 0);
	fp_log(e, LOG_INFO, "Loading %s (%s characters)", what, size);
	return text != NULL;
}

static fp_bool fp_report_folder(fp_engine *e, const char *what, const char *folder)
{
	fp_log(e, LOG_INFO, "Loading %s: %s", what, folder);
	return folder != NULL;
}

API fp_bool CSharp_IFacePaintInternal_AddProductDefinitions(fp_engine *e, const char *json) { return fp_report_text(e, "product definitions", json); }
API fp_bool CSharp_IFacePaintInternal_AddRegionAssets(fp_engine *e, const char *dir) { return fp_report_folder(e, "region assets", dir); }
API fp_bool CSharp_IFacePaintInternal_AddDeviceProfile(fp_engine *e, const char *dir) { return fp_report_folder(e, "device profile", dir); }
API fp_bool CSharp_IFacePaintInternal_AddTextureAssets(fp_engine *e, const char *dir) { return fp_report_folder(e, "texture assets", dir); }
API fp_bool CSharp_IFacePaintInternal_ApplyLookToModel(fp_engine *e, const char *json) { return fp_report_text(e, "look", json); }
API void CSharp_IFacePaintInternal_PurgeTextureCache(fp_engine *e) { fp_log(e, LOG_INFO, "Texture cache purged", NULL, NULL); }

API void CSharp_IFacePaintInternal_StartRecordingInputImages(fp_engine *e, const char *dir) { fp_set_string(&e->record_input_dir, dir); fp_log(e, LOG_INFO, "Asked to record input images to %s; this engine records none", dir, NULL); }
API void CSharp_IFacePaintInternal_StopRecordingInputImages(fp_engine *e) { fp_set_string(&e->record_input_dir, NULL); }
API void CSharp_IFacePaintInternal_StartRecordingOutputImages(fp_engine *e, const char *dir) { fp_set_string(&e->record_output_dir, dir); fp_log(e, LOG_INFO, "Asked to record output images to %s; this engine records none", dir, NULL); }
API void CSharp_IFacePaintInternal_StopRecordingOutputImages(fp_engine *e) { fp_set_string(&e->record_output_dir, NULL); }

API fp_bool CSharp_IFacePaintInternal_Nails_ApplyLook(fp_engine *e, const char *json) { return fp_report_text(e, "nails look", json); }
API fp_bool CSharp_IFacePaintInternal_Nails_UpdateProductDefinitions(fp_engine *e, const char *json) { return fp_report_text(e, "nails product definitions", json); }
API void CSharp_IFacePaintInternal_Nails_SetAssetDir(fp_engine *e, const char *dir) { fp_report_folder(e, "nails assets", dir); }

/*
 * libgeobase stand-in: the raster map's projection and style VM (GBInterop: LatLontoXY,
 * GeoBaseVMCreate/VMInit/VMDestroy). The projection math is real: LatLontoXY is the forward of
 * the managed inverses Mercator.XYtoLatLon and Lambert.XYtoLatLon over the same map_query_t.
 * The VM is a plain stand-in: it keeps the program and the view values it is handed and runs
 * nothing, since nothing is drawn.
 */
#include <stdlib.h>
#include <string.h>
#include "geobase.h"

/* Zennetia.GeoBase.MapQuery (Wrapper.cs), sequential, pack 8. */
typedef struct {
	uint32_t x1, y1, x2, y2;	/* Rectangle query */
	gb_latlon map_size;	/* x: width, y: height, in pixels */
	gb_latlon topleft, topright, bottomleft, bottomright, center, topcenter, bottomcenter,
		leftcenter, rightcenter;
	double rel_proj_x, rel_proj_y, phi1, lambda0, cos_phi1, sin_phi1, easting, radius, northing,
		b, psm, rotation;
	void *context;
	double cr, sr;
	int projected, pack, recenter_x, recenter_y, retry_negatives;
	int perspective;	/* MapPerspective: 0 TwoD, 1 TwoPointFiveD */
	double perspective_angle, perspective_shift;
	int big_r;
} map_query_t;

typedef struct { float x, y; } point_f;	/* System.Drawing.PointF */

enum { MAP_PERSPECTIVE_TWO_POINT_FIVE_D = 1 };

/* The inverse of ProjectionBase.AdjustForTwoPointFiveD: a flat-map offset from the centre
 * (x right, y up) to the tilted screen's. */
static void raster_tilt(const map_query_t *q, double *rx, double *ry)
{
	double height = q->map_size.y, pc = cos(q->perspective_angle), ps = sin(q->perspective_angle);
	double shift = q->perspective_shift * height;
	double k = -height * (pc + ps * q->perspective_shift);
	double scaled_y = (*ry + shift) * pc - shift;	/* ry * r */
	double y = -scaled_y * height * pc / (k - scaled_y * ps);
	double r = k / (-height * pc + y * ps);
	*rx /= r;
	*ry = y;
}

/* From an offset on the unturned map (x right, y up, pixels from the centre) to the screen. */
static point_f raster_to_screen(const map_query_t *q, double x, double y)
{
	double width = q->map_size.x, height = q->map_size.y;
	double rx = x * q->cr - y * q->sr, ry = x * q->sr + y * q->cr;
	point_f p;

	if (q->perspective == MAP_PERSPECTIVE_TWO_POINT_FIVE_D)
		raster_tilt(q, &rx, &ry);
	p.x = (float)(rx + width * 0.5);
	p.y = (float)(height * 0.5 - ry);
	return p;
}

/* Mercator: the world is radius pixels to a radian, shifted by easting/northing. */
static point_f raster_mercator(const map_query_t *q, double lat, double lon)
{
	double phi = lat * M_PI / 180;
	double x = lon * M_PI / 180 * q->radius - q->easting;
	double y = log(tan(M_PI / 4 + phi / 2)) * q->radius - q->northing;
	return raster_to_screen(q, x, y);
}

/* Lambert azimuthal equal-area about (phi1, lambda0) (Lambert.Project), the extent scaled to
 * the half window, then the recentring offset. */
static point_f raster_lambert(const map_query_t *q, double lat, double lon)
{
	double width = q->map_size.x, height = q->map_size.y;
	double phi = lat < -89.999999 ? -1.5707963093416042 : lat * M_PI / 180;
	double dl = lon * M_PI / 180 - q->lambda0;
	double k = sqrt(2.0 / (1.0 + q->sin_phi1 * sin(phi) + q->cos_phi1 * cos(phi) * cos(dl)));
	double north = k * (q->cos_phi1 * sin(phi) - q->sin_phi1 * cos(phi) * cos(dl));
	double east = k * cos(phi) * sin(dl);
	double sx = east / q->rel_proj_x * (width / 2) + q->recenter_x;
	double sy = north / q->rel_proj_y * (height / 2) - q->recenter_y;
	return raster_to_screen(q, sx, sy);
}

/* forReal is accepted as the managed callers pass it; the stand-in projects the same way for
 * both. With retryNegatives set, a point that falls left of the map (Mercator) is tried again a
 * world further east, so views across the date line see it. */
void _interop_LatLontoXY(point_f *p, uint32_t lat, uint32_t lon, int forReal, map_query_t *info,
	GBError *error, char **message)
{
	double la = gb_fixed_to_degrees(lat), lo = gb_fixed_to_degrees(lon);

	gb_ok(error, message);
	(void)forReal;
	if (!info || !p) {
		gb_fail(error, message, GB_InvalidArgument, "LatLontoXY needs a map query.");
		return;
	}
	if (info->projected) {
		*p = raster_lambert(info, la, lo);
		return;
	}
	if (!(info->radius > 0)) {
		gb_fail(error, message, GB_InvalidState, "The map query has no scale (radius %g).", info->radius);
		return;
	}
	*p = raster_mercator(info, la, lo);
	if (info->retry_negatives && p->x < 0)
		*p = raster_mercator(info, la, lo + 360);
}

/* ---- the style VM ---------------------------------------------------------------------------- */

typedef void (*add_layer_overlay)(int source, int target, int alpha, int mode);

typedef struct {
	uint8_t *program;
	int length;
	int values[9];	/* the view slots Vm.Init fills: 1 scale, 2 quality, 3-4 centre, 5 global
			 * data, 6 platform, 7 zoom, 8 equatorial pixel size */
	int initialised;
	add_layer_overlay add_layer_overlay;
	float display_scale;
} mdl_vm;

mdl_vm *_interop_GeoBaseVMCreate(const uint8_t *bytecodes, int len, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!bytecodes || len <= 0 || len % 4) {
		gb_fail(error, message, GB_InvalidArgument, "A style program is whole 32-bit words (%d bytes).", len);
		return NULL;
	}
	mdl_vm *vm = calloc(1, sizeof *vm);
	vm->program = malloc(len);
	memcpy(vm->program, bytecodes, len);
	vm->length = len;
	return vm;
}

void _interop_GeoBaseVMInit(mdl_vm *hVM, const int *values, add_layer_overlay layerOverlayDel,
	float displayScale, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!hVM || !values) {
		gb_fail(error, message, GB_InvalidArgument, "VMInit needs a VM and its values.");
		return;
	}
	memcpy(hVM->values, values, sizeof hVM->values);
	hVM->add_layer_overlay = layerOverlayDel;
	hVM->display_scale = displayScale;
	hVM->initialised = 1;
}

void _interop_GeoBaseVMDestroy(mdl_vm *hVM, GBError *error, char **message)
{
	gb_ok(error, message);
	if (hVM) {
		free(hVM->program);
		free(hVM);
	}
}

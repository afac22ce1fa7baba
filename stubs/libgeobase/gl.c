/*
 * libgeobase stand-in: the OpenGL map world (OpenGL/World.cs, Camera.cs, Site.cs, Icon.cs,
 * BillboardIcon.cs, Circle.cs, Internal_GL.cs). A renderer, so a plain stand-in: it keeps the
 * state the managed map view hands it (the camera and its gestures, the route path, the
 * accuracy circle, the icons, billboards and sites added and removed, their visibility, sizes and
 * colours) and draws nothing. The camera's screen projection is real: a top-down view of the
 * camera's centre, `altitude` metres of ground across the window's height (the managed
 * Map.GetAltitudeFor sizes views by the same rule), turned by the camera's rotation. Tilt is
 * kept but does not foreshorten the view.
 *
 * Only the entry points the managed map code reaches are here (see README.md). The names are
 * the DllImport names; each takes the instance first (except the constructors and the static
 * getters), then the managed "out GBError, out IntPtr" pair, then the arguments.
 */
#include <stdlib.h>
#include <string.h>
#include "geobase.h"

#define GL_EARTH_RADIUS_M 6378137.0
#define GL_MIN_ALTITUDE_M 50.0
#define GL_MAX_ALTITUDE_M 20000000.0

typedef struct { float r, g, b, a; } gl_color;	/* OpenGL.Color */
typedef struct { double x, y; } gl_xy;	/* Xamarin.Forms.Point */

typedef struct {
	gb_point center;
	double altitude, scale, tilt, rotation;	/* rotation: radians, the bearing at the top */
	int width, height;
	int animating;
	int locked;
	gb_point target;
	int panning, pinching;
	gb_point anchor;	/* the ground point held under the finger(s) */
	double pinch_distance, pinch_angle, pinch_altitude, pinch_rotation;
} gl_camera;

typedef struct {
	gb_point *points;
	int npoints;
	float pixel_ratio;
	gl_color color;
	int has_turn_arrow, has_inferred;
	gb_point turn_arrow, inferred_start, inferred_end;
} gl_route_path;

typedef struct {
	gb_point location;
	double radius;	/* metres; 0 draws none */
} gl_circle;

typedef struct {
	char *texture;
	gb_point location;
	int size, visible;
	double heading;
} gl_icon;

typedef struct {
	char *texture;
	gb_point location;
	float width, height;
	int visible;
} gl_billboard;

typedef struct {
	char *texture;
	float width, height;
} gl_icon_image;

typedef struct {
	gl_icon_image *image;	/* borrowed */
	gb_point location;
	double heading;
} gl_gate;

typedef struct {
	gb_point *points;
	int npoints;
} gl_path;

typedef struct {
	int is_circle;
	gb_point circle_center;
	double circle_radius;
	gl_path geometry;
	gl_path *entries, *departures;
	int nentries, ndepartures;
	gl_gate *gates;
	int ngates;
	int entry_visible, departure_visible;
	int street_width, street_outline_width, border_width;
	gl_color fill, border, entry, entry_background, departure, departure_background;
} gl_site;

typedef struct {
	char *name;
	int value;
} gl_param;

enum { GL_ICON, GL_BILLBOARD, GL_SITE_OBJECT };

typedef struct {
	void *object;
	int kind;
} gl_object;

typedef struct {
	char *style;
	double pixel_ratio;
	gl_camera *camera;
	gl_route_path *route_path;
	gl_circle *circle;
	gl_object *objects;	/* the icons, billboards and sites this world made */
	int nobjects;
	gl_param *params;
	int nparams;
	long frames;
} gl_world;

static char *gl_strdup(const char *s)
{
	return strdup(s ? s : "");
}

static gb_point gl_point(gb_latlon p)
{
	return gb_latlon_to_point(p);
}

static double gl_clamp_altitude(double altitude)
{
	if (!(altitude > GL_MIN_ALTITUDE_M))
		return GL_MIN_ALTITUDE_M;
	return altitude < GL_MAX_ALTITUDE_M ? altitude : GL_MAX_ALTITUDE_M;
}

static double gl_normal_angle(double a)
{
	a = fmod(a, 2 * M_PI);
	return a < 0 ? a + 2 * M_PI : a;
}

/* Copies count managed LatLons into a new array. */
static gb_point *gl_points(const gb_latlon *latlons, int count)
{
	gb_point *points = malloc(sizeof(gb_point) * (count > 0 ? count : 1));
	for (int i = 0; i < count; i++)
		points[i] = gl_point(latlons[i]);
	return points;
}

/* ---- camera projection ------------------------------------------------------------------- */

static double gl_metres_per_pixel(const gl_camera *c)
{
	return c->altitude / (c->height > 0 ? c->height : 1);
}

static gb_point gl_screen_to_ground(const gl_camera *c, double x, double y)
{
	double m = gl_metres_per_pixel(c), dx = (x - c->width / 2.0) * m, up = (c->height / 2.0 - y) * m;
	double cr = cos(c->rotation), sr = sin(c->rotation);
	double east = dx * cr + up * sr, north = -dx * sr + up * cr;
	gb_point p;
	p.lat = c->center.lat + north / GL_EARTH_RADIUS_M * 180 / M_PI;
	p.lon = c->center.lon + east / (GL_EARTH_RADIUS_M * cos(c->center.lat * M_PI / 180)) * 180 / M_PI;
	return p;
}

static gl_xy gl_ground_to_screen(const gl_camera *c, gb_point p)
{
	double m = gl_metres_per_pixel(c);
	double north = (p.lat - c->center.lat) * M_PI / 180 * GL_EARTH_RADIUS_M;
	double east = (p.lon - c->center.lon) * M_PI / 180 * GL_EARTH_RADIUS_M * cos(c->center.lat * M_PI / 180);
	double cr = cos(c->rotation), sr = sin(c->rotation);
	gl_xy s = { c->width / 2.0 + (east * cr - north * sr) / m, c->height / 2.0 - (east * sr + north * cr) / m };
	return s;
}

/* Moves the centre so that the ground point `p` lies under the screen point (x, y). */
static void gl_hold_under(gl_camera *c, gb_point p, double x, double y)
{
	for (int i = 0; i < 3; i++) {	/* the scale east-west depends a little on the centre */
		gb_point seen = gl_screen_to_ground(c, x, y);
		c->center.lat += p.lat - seen.lat;
		c->center.lon += p.lon - seen.lon;
	}
}

static gl_camera *gl_camera_new(gb_point location, double altitude, double scale)
{
	gl_camera *c = calloc(1, sizeof *c);
	c->center = location;
	c->altitude = gl_clamp_altitude(altitude);
	c->scale = scale;
	return c;
}

#define GL_CAMERA(instance, error, message) \
	gb_ok(error, message); \
	gl_camera *c = instance; \
	if (!c) { gb_fail(error, message, GB_InvalidArgument, "No camera."); }

double _Camera_GetMaxAltitude_out_GBError_error__out_IntPtr_errorMessage(GBError *error, char **message)
{
	gb_ok(error, message);
	return GL_MAX_ALTITUDE_M;
}

double _Camera_GetMinAltitude_out_GBError_error__out_IntPtr_errorMessage(GBError *error, char **message)
{
	gb_ok(error, message);
	return GL_MIN_ALTITUDE_M;
}

double _Camera_GetAltitude_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_camera *instance, GBError *error, char **message)
{
	GL_CAMERA(instance, error, message)
	return c ? c->altitude : 0;
}

void _Camera_SetAltitude_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_altitude(gl_camera *instance, GBError *error, char **message, double altitude)
{
	GL_CAMERA(instance, error, message)
	if (c)
		c->altitude = gl_clamp_altitude(altitude);
}

double _Camera_GetTilt_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_camera *instance, GBError *error, char **message)
{
	GL_CAMERA(instance, error, message)
	return c ? c->tilt : 0;
}

void _Camera_SetTilt_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_tilt(gl_camera *instance, GBError *error, char **message, double tilt)
{
	GL_CAMERA(instance, error, message)
	if (c)
		c->tilt = tilt;
}

double _Camera_GetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_camera *instance, GBError *error, char **message)
{
	GL_CAMERA(instance, error, message)
	return c ? c->rotation : 0;
}

void _Camera_SetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_rotate(gl_camera *instance, GBError *error, char **message, double rotate)
{
	GL_CAMERA(instance, error, message)
	if (c)
		c->rotation = gl_normal_angle(rotate);
}

void _Camera_GetCenter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_camera *instance, GBError *error, char **message, gb_latlon *result)
{
	GL_CAMERA(instance, error, message)
	if (c)
		*result = gb_latlon_from_point(c->center);
}

void _Camera_SetCenter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_value(gl_camera *instance, GBError *error, char **message, gb_latlon value)
{
	GL_CAMERA(instance, error, message)
	if (c)
		c->center = gl_point(value);
}

double _Camera_WindowWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_camera *instance, GBError *error, char **message)
{
	GL_CAMERA(instance, error, message)
	return c ? c->width : 0;
}

double _Camera_WindowHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_camera *instance, GBError *error, char **message)
{
	GL_CAMERA(instance, error, message)
	return c ? c->height : 0;
}

int _Camera_GetIsAnimating_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_camera *instance, GBError *error, char **message)
{
	GL_CAMERA(instance, error, message)
	return c ? c->animating : 0;
}

void _Camera_CancelAnimation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_camera *instance, GBError *error, char **message)
{
	GL_CAMERA(instance, error, message)
	if (c)
		c->animating = 0;
}

void _Camera_ScreenToLatLon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Xamarin_Forms_Point_point(gl_camera *instance, GBError *error, char **message, gl_xy point, gb_latlon *result)
{
	GL_CAMERA(instance, error, message)
	if (c)
		*result = gb_latlon_from_point(gl_screen_to_ground(c, point.x, point.y));
}

void _Camera_LatLonToScreen_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_point(gl_camera *instance, GBError *error, char **message, gb_latlon point, gl_xy *result)
{
	GL_CAMERA(instance, error, message)
	if (c)
		*result = gl_ground_to_screen(c, gl_point(point));
}

/* While locked, the camera keeps the target in the middle of the view: pinches zoom and turn
 * about it, and each frame centres it again unless the user is panning. */
void _Camera_LockOnTarget_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_locked__LatLon_location(gl_camera *instance, GBError *error, char **message, int locked, gb_latlon location)
{
	GL_CAMERA(instance, error, message)
	if (c) {
		c->locked = locked;
		c->target = gl_point(location);
	}
}

/* A pan holds the ground point first touched under the finger as it moves. */
void _Camera_PanStarted_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x__double_y(gl_camera *instance, GBError *error, char **message, double x, double y)
{
	GL_CAMERA(instance, error, message)
	if (c) {
		c->panning = 1;
		c->pinching = 0;
		c->animating = 0;
		c->anchor = gl_screen_to_ground(c, x, y);
	}
}

void _Camera_PanMoved_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x__double_y(gl_camera *instance, GBError *error, char **message, double x, double y)
{
	GL_CAMERA(instance, error, message)
	if (c && c->panning)
		gl_hold_under(c, c->anchor, x, y);
}

/* A pinch scales the altitude by the change in the fingers' distance and turns the view with
 * their angle, holding the ground point between them (the target, while locked) in place. */
void _Camera_PinchStarted_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x1__double_y1__double_x2__double_y2(gl_camera *instance, GBError *error, char **message, double x1, double y1, double x2, double y2)
{
	GL_CAMERA(instance, error, message)
	if (!c)
		return;
	c->pinching = 1;
	c->panning = 0;
	c->animating = 0;
	c->pinch_distance = hypot(x2 - x1, y2 - y1);
	c->pinch_angle = atan2(y2 - y1, x2 - x1);
	c->pinch_altitude = c->altitude;
	c->pinch_rotation = c->rotation;
	c->anchor = c->locked ? c->target : gl_screen_to_ground(c, (x1 + x2) / 2, (y1 + y2) / 2);
}

void _Camera_PinchMoved_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x1__double_y1__double_x2__double_y2(gl_camera *instance, GBError *error, char **message, double x1, double y1, double x2, double y2)
{
	GL_CAMERA(instance, error, message)
	if (!c || !c->pinching)
		return;
	double distance = hypot(x2 - x1, y2 - y1);
	if (distance > 0 && c->pinch_distance > 0)
		c->altitude = gl_clamp_altitude(c->pinch_altitude * c->pinch_distance / distance);
	c->rotation = gl_normal_angle(c->pinch_rotation - (atan2(y2 - y1, x2 - x1) - c->pinch_angle));
	if (c->locked)
		c->center = c->target;
	else
		gl_hold_under(c, c->anchor, (x1 + x2) / 2, (y1 + y2) / 2);
}

void _Camera_TouchesEnded_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_camera *instance, GBError *error, char **message)
{
	GL_CAMERA(instance, error, message)
	if (c)
		c->panning = c->pinching = 0;
}

/* ---- the accuracy circle and the route path ----------------------------------------------- */

void _Circle_SetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_location(gl_circle *instance, GBError *error, char **message, gb_latlon location)
{
	gb_ok(error, message);
	if (!instance)
		gb_fail(error, message, GB_InvalidArgument, "No circle.");
	else
		instance->location = gl_point(location);
}

double _Circle_GetRadius_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_circle *instance, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!instance)
		return gb_fail(error, message, GB_InvalidArgument, "No circle.");
	return instance->radius;
}

void _Circle_SetRadius_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_value(gl_circle *instance, GBError *error, char **message, double value)
{
	gb_ok(error, message);
	if (!instance)
		gb_fail(error, message, GB_InvalidArgument, "No circle.");
	else if (value < 0)
		gb_fail(error, message, GB_InvalidArgument, "A circle's radius can't be negative (%g).", value);
	else
		instance->radius = value;
}

void _RoutePath_Clear_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_route_path *instance, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!instance) {
		gb_fail(error, message, GB_InvalidArgument, "No route path.");
		return;
	}
	free(instance->points);
	instance->points = NULL;
	instance->npoints = 0;
	instance->has_turn_arrow = 0;
}

void _RoutePath_SetPath_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(gl_route_path *instance, GBError *error, char **message, const gb_latlon *ptr, int count)
{
	gb_ok(error, message);
	if (!instance || count < 0 || (count > 0 && !ptr)) {
		gb_fail(error, message, GB_InvalidArgument, "A route path takes count (%d) points.", count);
		return;
	}
	free(instance->points);
	instance->points = gl_points(ptr, count);
	instance->npoints = count;
}

void _RoutePath_SetInferredSegment_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_start__LatLon_end(gl_route_path *instance, GBError *error, char **message, gb_latlon start, gb_latlon end)
{
	gb_ok(error, message);
	if (!instance) {
		gb_fail(error, message, GB_InvalidArgument, "No route path.");
		return;
	}
	instance->has_inferred = 1;
	instance->inferred_start = gl_point(start);
	instance->inferred_end = gl_point(end);
}

void _RoutePath_ClearInferredSegment_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_route_path *instance, GBError *error, char **message)
{
	gb_ok(error, message);
	if (!instance)
		gb_fail(error, message, GB_InvalidArgument, "No route path.");
	else
		instance->has_inferred = 0;
}

void _RoutePath_SetColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_value(gl_route_path *instance, GBError *error, char **message, gl_color value)
{
	gb_ok(error, message);
	if (!instance)
		gb_fail(error, message, GB_InvalidArgument, "No route path.");
	else
		instance->color = value;
}

void _RoutePath_SetTurnArrow_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_turn(gl_route_path *instance, GBError *error, char **message, gb_latlon turn)
{
	gb_ok(error, message);
	if (!instance)
		gb_fail(error, message, GB_InvalidArgument, "No route path.");
	else {
		instance->has_turn_arrow = 1;
		instance->turn_arrow = gl_point(turn);
	}
}

/* ---- icons, billboards, icon images ------------------------------------------------------- */

void _Icon_SetSize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_value(gl_icon *instance, GBError *error, char **message, int value)
{
	gb_ok(error, message);
	if (!instance || value < 0)
		gb_fail(error, message, GB_InvalidArgument, "An icon's size is a count of pixels (%d).", value);
	else
		instance->size = value;
}

void _Icon_SetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_value(gl_icon *instance, GBError *error, char **message, gb_latlon value)
{
	gb_ok(error, message);
	if (!instance)
		gb_fail(error, message, GB_InvalidArgument, "No icon.");
	else
		instance->location = gl_point(value);
}

void _Icon_SetHeading_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_value(gl_icon *instance, GBError *error, char **message, double value)
{
	gb_ok(error, message);
	if (!instance)
		gb_fail(error, message, GB_InvalidArgument, "No icon.");
	else
		instance->heading = value;
}

void _Icon_SetIsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(gl_icon *instance, GBError *error, char **message, int value)
{
	gb_ok(error, message);
	if (!instance)
		gb_fail(error, message, GB_InvalidArgument, "No icon.");
	else
		instance->visible = value != 0;
}

void _BillboardIcon_SetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_value(gl_billboard *instance, GBError *error, char **message, gb_latlon value)
{
	gb_ok(error, message);
	if (!instance)
		gb_fail(error, message, GB_InvalidArgument, "No billboard icon.");
	else
		instance->location = gl_point(value);
}

void _BillboardIcon_SetIsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(gl_billboard *instance, GBError *error, char **message, int value)
{
	gb_ok(error, message);
	if (!instance)
		gb_fail(error, message, GB_InvalidArgument, "No billboard icon.");
	else
		instance->visible = value != 0;
}

void _BillboardIcon_SetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_width(gl_billboard *instance, GBError *error, char **message, float width)
{
	gb_ok(error, message);
	if (!instance || width < 0)
		gb_fail(error, message, GB_InvalidArgument, "A billboard's width can't be negative (%g).", width);
	else
		instance->width = width;
}

void _BillboardIcon_SetHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_height(gl_billboard *instance, GBError *error, char **message, float height)
{
	gb_ok(error, message);
	if (!instance || height < 0)
		gb_fail(error, message, GB_InvalidArgument, "A billboard's height can't be negative (%g).", height);
	else
		instance->height = height;
}

gl_icon_image *_IconImage_New0_out_GBError_error__out_IntPtr_errorMessage__string_path(GBError *error, char **message, const char *path)
{
	gb_ok(error, message);
	if (!path || !*path) {
		gb_fail(error, message, GB_InvalidFileName, "An icon image needs a texture path.");
		return NULL;
	}
	gl_icon_image *image = calloc(1, sizeof *image);
	image->texture = gl_strdup(path);
	return image;
}

void _IconImage_Delete(gl_icon_image *instance, GBError *error, char **message)
{
	gb_ok(error, message);
	if (instance) {
		free(instance->texture);
		free(instance);
	}
}

void _IconImage_SetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_width(gl_icon_image *instance, GBError *error, char **message, float width)
{
	gb_ok(error, message);
	if (!instance || width < 0)
		gb_fail(error, message, GB_InvalidArgument, "An icon image's width can't be negative (%g).", width);
	else
		instance->width = width;
}

void _IconImage_SetHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_height(gl_icon_image *instance, GBError *error, char **message, float height)
{
	gb_ok(error, message);
	if (!instance || height < 0)
		gb_fail(error, message, GB_InvalidArgument, "An icon image's height can't be negative (%g).", height);
	else
		instance->height = height;
}

/* ---- sites ---------------------------------------------------------------------------------- */

static void gl_site_free(gl_site *s)
{
	free(s->geometry.points);
	for (int i = 0; i < s->nentries; i++)
		free(s->entries[i].points);
	for (int i = 0; i < s->ndepartures; i++)
		free(s->departures[i].points);
	free(s->entries);
	free(s->departures);
	free(s->gates);
	free(s);
}

#define GL_SITE(instance, error, message) \
	gb_ok(error, message); \
	if (!instance) { gb_fail(error, message, GB_InvalidArgument, "No site."); return; }

void _Site_SetCircle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_location__double_radius(gl_site *instance, GBError *error, char **message, gb_latlon location, double radius)
{
	GL_SITE(instance, error, message)
	if (radius < 0) {
		gb_fail(error, message, GB_InvalidArgument, "A site's radius can't be negative (%g).", radius);
		return;
	}
	instance->is_circle = 1;
	instance->circle_center = gl_point(location);
	instance->circle_radius = radius;
}

void _Site_SetGeometry_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(gl_site *instance, GBError *error, char **message, const gb_latlon *ptr, int count)
{
	GL_SITE(instance, error, message)
	if (count < 0 || (count > 0 && !ptr)) {
		gb_fail(error, message, GB_InvalidArgument, "A site's yard takes count (%d) points.", count);
		return;
	}
	free(instance->geometry.points);
	instance->geometry.points = gl_points(ptr, count);
	instance->geometry.npoints = count;
	instance->is_circle = 0;
}

static void gl_add_path(gl_path **paths, int *npaths, const gb_latlon *ptr, int count)
{
	*paths = realloc(*paths, sizeof(gl_path) * (*npaths + 1));
	(*paths)[*npaths].points = gl_points(ptr, count);
	(*paths)[*npaths].npoints = count;
	(*npaths)++;
}

void _Site_AddEntryPaths_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(gl_site *instance, GBError *error, char **message, const gb_latlon *ptr, int count)
{
	GL_SITE(instance, error, message)
	if (count < 2 || !ptr) {
		gb_fail(error, message, GB_InvalidArgument, "An entry path needs two or more points (%d).", count);
		return;
	}
	gl_add_path(&instance->entries, &instance->nentries, ptr, count);
}

void _Site_AddDeparturePaths_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(gl_site *instance, GBError *error, char **message, const gb_latlon *ptr, int count)
{
	GL_SITE(instance, error, message)
	if (count < 2 || !ptr) {
		gb_fail(error, message, GB_InvalidArgument, "A departure path needs two or more points (%d).", count);
		return;
	}
	gl_add_path(&instance->departures, &instance->ndepartures, ptr, count);
}

void _Site_AddGateWithHeading_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_image__LatLon_location__double_heading(gl_site *instance, GBError *error, char **message, gl_icon_image *image, gb_latlon location, double heading)
{
	GL_SITE(instance, error, message)
	if (!image) {
		gb_fail(error, message, GB_InvalidArgument, "A gate needs an icon image.");
		return;
	}
	instance->gates = realloc(instance->gates, sizeof(gl_gate) * (instance->ngates + 1));
	instance->gates[instance->ngates].image = image;
	instance->gates[instance->ngates].location = gl_point(location);
	instance->gates[instance->ngates].heading = heading;
	instance->ngates++;
}

void _Site_SetEntryPathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible(gl_site *instance, GBError *error, char **message, int isVisible)
{
	GL_SITE(instance, error, message)
	instance->entry_visible = isVisible != 0;
}

void _Site_SetDeparturePathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible(gl_site *instance, GBError *error, char **message, int isVisible)
{
	GL_SITE(instance, error, message)
	instance->departure_visible = isVisible != 0;
}

void _Site_SetStreetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width(gl_site *instance, GBError *error, char **message, int width)
{
	GL_SITE(instance, error, message)
	instance->street_width = width;
}

void _Site_SetStreetOutlineWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width(gl_site *instance, GBError *error, char **message, int width)
{
	GL_SITE(instance, error, message)
	instance->street_outline_width = width;
}

void _Site_SetBorderWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width(gl_site *instance, GBError *error, char **message, int width)
{
	GL_SITE(instance, error, message)
	instance->border_width = width;
}

#define GL_SITE_COLOR(name, field) \
void _Site_Set##name##_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(gl_site *instance, GBError *error, char **message, gl_color color) \
{ \
	GL_SITE(instance, error, message) \
	instance->field = color; \
}

GL_SITE_COLOR(FillColor, fill)
GL_SITE_COLOR(BorderColor, border)
GL_SITE_COLOR(EntryPathColor, entry)
GL_SITE_COLOR(EntryPathBackgroundColor, entry_background)
GL_SITE_COLOR(DeparturePathColor, departure)
GL_SITE_COLOR(DeparturePathBackgroundColor, departure_background)

/* ---- the world -------------------------------------------------------------------------------- */

#define GL_WORLD(instance, error, message, fail) \
	gb_ok(error, message); \
	gl_world *w = instance; \
	if (!w) { gb_fail(error, message, GB_InvalidArgument, "No world."); return fail; }

static void *gl_world_add(gl_world *w, void *object, int kind)
{
	w->objects = realloc(w->objects, sizeof(gl_object) * (w->nobjects + 1));
	w->objects[w->nobjects].object = object;
	w->objects[w->nobjects++].kind = kind;
	return object;
}

/* Takes `object` out of the world's objects; 0 when the world did not make it as a `kind`. */
static int gl_world_remove(gl_world *w, void *object, int kind)
{
	for (int i = 0; i < w->nobjects; i++)
		if (w->objects[i].object == object && w->objects[i].kind == kind) {
			w->objects[i] = w->objects[--w->nobjects];
			return 1;
		}
	return 0;
}

gl_world *_World_New0_out_GBError_error__out_IntPtr_errorMessage__string_stylePath__int_width__int_height__double_pixelRatio(GBError *error, char **message, const char *stylePath, int width, int height, double pixelRatio)
{
	gb_ok(error, message);
	if (width < 0 || height < 0 || !(pixelRatio > 0)) {
		gb_fail(error, message, GB_InvalidArgument, "A world of %dx%d pixels at ratio %g can't be made.", width, height, pixelRatio);
		return NULL;
	}
	gl_world *w = calloc(1, sizeof *w);
	gb_point origin = { 0, 0 };
	w->style = gl_strdup(stylePath);
	w->pixel_ratio = pixelRatio;
	w->camera = gl_camera_new(origin, GL_MAX_ALTITUDE_M, pixelRatio);
	w->camera->width = width;
	w->camera->height = height;
	w->route_path = calloc(1, sizeof(gl_route_path));
	w->route_path->pixel_ratio = (float)pixelRatio;
	w->circle = calloc(1, sizeof(gl_circle));
	return w;
}

void _World_Delete(gl_world *instance, GBError *error, char **message)
{
	GL_WORLD(instance, error, message, )
	for (int i = 0; i < w->nparams; i++)
		free(w->params[i].name);
	free(w->params);
	free(w->objects);	/* the objects were freed as they were destroyed; the rest leak with their wrappers */
	free(w->route_path->points);
	free(w->route_path);
	free(w->circle);
	free(w->camera);
	free(w->style);
	free(w);
}

gl_camera *_World_GetCamera_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_world *instance, GBError *error, char **message)
{
	GL_WORLD(instance, error, message, NULL)
	return w->camera;
}

gl_route_path *_World_GetRoutePath_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_world *instance, GBError *error, char **message)
{
	GL_WORLD(instance, error, message, NULL)
	return w->route_path;
}

gl_circle *_World_GetCircle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_world *instance, GBError *error, char **message)
{
	GL_WORLD(instance, error, message, NULL)
	return w->circle;
}

void _World_SetStyle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_stylePath(gl_world *instance, GBError *error, char **message, const char *stylePath)
{
	GL_WORLD(instance, error, message, )
	free(w->style);
	w->style = gl_strdup(stylePath);
}

void _World_SetStyleParameter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_parameter__int_value(gl_world *instance, GBError *error, char **message, const char *parameter, int value)
{
	GL_WORLD(instance, error, message, )
	if (!parameter || !*parameter) {
		gb_fail(error, message, GB_InvalidArgument, "A style parameter needs a name.");
		return;
	}
	for (int i = 0; i < w->nparams; i++)
		if (!strcmp(w->params[i].name, parameter)) {
			w->params[i].value = value;
			return;
		}
	w->params = realloc(w->params, sizeof(gl_param) * (w->nparams + 1));
	w->params[w->nparams].name = gl_strdup(parameter);
	w->params[w->nparams].value = value;
	w->nparams++;
}

void _World_Resize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width__int_height(gl_world *instance, GBError *error, char **message, int width, int height)
{
	GL_WORLD(instance, error, message, )
	if (width < 0 || height < 0) {
		gb_fail(error, message, GB_InvalidArgument, "A world can't be %dx%d pixels.", width, height);
		return;
	}
	w->camera->width = width;
	w->camera->height = height;
}

/* One frame: a camera locked on its target centres it (unless a pan holds the view). Nothing
 * is drawn. */
void _World_Render_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_world *instance, GBError *error, char **message)
{
	GL_WORLD(instance, error, message, )
	if (w->camera->locked && !w->camera->panning)
		w->camera->center = w->camera->target;
	w->frames++;
}

/* The last frame's pixels, RGBA, bottom row first, width x height of the window: nothing is
 * drawn, so every pixel is clear (all zero). */
void _World_ReadImageData_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_buffer(gl_world *instance, GBError *error, char **message, void *buffer)
{
	GL_WORLD(instance, error, message, )
	if (!buffer) {
		gb_fail(error, message, GB_InvalidArgument, "No buffer to read the image into.");
		return;
	}
	memset(buffer, 0, (size_t)w->camera->width * w->camera->height * 4);
}

gl_icon *_World_CreateIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_path(gl_world *instance, GBError *error, char **message, const char *path)
{
	GL_WORLD(instance, error, message, NULL)
	if (!path || !*path) {
		gb_fail(error, message, GB_InvalidFileName, "An icon needs a texture path.");
		return NULL;
	}
	gl_icon *icon = calloc(1, sizeof *icon);
	icon->texture = gl_strdup(path);
	return gl_world_add(w, icon, GL_ICON);
}

void _World_DestroyIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_icon(gl_world *instance, GBError *error, char **message, gl_icon *icon)
{
	GL_WORLD(instance, error, message, )
	if (!gl_world_remove(w, icon, GL_ICON)) {
		gb_fail(error, message, GB_InvalidArgument, "The icon is not in this world.");
		return;
	}
	free(icon->texture);
	free(icon);
}

gl_billboard *_World_CreateBillboardIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_path(gl_world *instance, GBError *error, char **message, const char *path)
{
	GL_WORLD(instance, error, message, NULL)
	if (!path || !*path) {
		gb_fail(error, message, GB_InvalidFileName, "A billboard icon needs a texture path.");
		return NULL;
	}
	gl_billboard *billboard = calloc(1, sizeof *billboard);
	billboard->texture = gl_strdup(path);
	return gl_world_add(w, billboard, GL_BILLBOARD);
}

void _World_DestroyBillboardIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_icon(gl_world *instance, GBError *error, char **message, gl_billboard *icon)
{
	GL_WORLD(instance, error, message, )
	if (!gl_world_remove(w, icon, GL_BILLBOARD)) {
		gb_fail(error, message, GB_InvalidArgument, "The billboard icon is not in this world.");
		return;
	}
	free(icon->texture);
	free(icon);
}

gl_site *_World_CreateSite_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(gl_world *instance, GBError *error, char **message)
{
	GL_WORLD(instance, error, message, NULL)
	return gl_world_add(w, calloc(1, sizeof(gl_site)), GL_SITE_OBJECT);
}

void _World_DestroySite_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_site(gl_world *instance, GBError *error, char **message, gl_site *site)
{
	GL_WORLD(instance, error, message, )
	if (!gl_world_remove(w, site, GL_SITE_OBJECT)) {
		gb_fail(error, message, GB_InvalidArgument, "The site is not in this world.");
		return;
	}
	gl_site_free(site);
}

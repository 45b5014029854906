/*
 * Stand-in for libxidcusb, the native driver of the USB motor controller, and for the controllers
 * themselves: neither can be had here. It exports the driver's entry points that src/flags.cs
 * declares, over in-memory controllers, so that tests/ and example/ can run the C# binding.
 * It is not the driver and not part of the library; see shared/stand-in.md.
 * The ports are read from the environment variable XIDCUSB_PORTS, separated by ';'; a name that
 * begins "xi-com:" is a controller. A port's id is its position in that list.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { RESULT_OK = 0, RESULT_ERROR = -1, RESULT_DATA_ERROR = -3, RESULT_NO_DEVICE = -4 };
enum { DEV_OFF = 0x00, DEV_STOP = 0x01 };
enum { PWM_OFF = 0x00, PWM_BRAKING = 0x01 };
enum { STATE_RIGHT_EDGE = 0x0001, STATE_LEFT_EDGE = 0x0002, STATE_POWER_DISABLE = 0x0020 };
enum { BORDER_STOP_LEFT = 0x0002, BORDER_STOP_RIGHT = 0x0004 };

/* The struct layouts of src/api.cs, field for field. */
typedef struct {
    int32_t device_state, pwm_state;
    uint32_t flags, current_position;
    int32_t current_rpm, current_input, current_engine_voltage, current_power_voltage, current_temp;
} state_t;
typedef struct {
    int32_t amp_vout1, amp_vout2, amp_vext, amp_vkey, amp_engcur, amp_tempkey;
    int32_t off_vout1, off_vout2, off_vext, off_vkey, off_engcur, off_tempkey;
} calibration_settings_t;
typedef struct { uint32_t nom_voltage, nom_current, nom_rpm, flags; int32_t antiplay; } engine_settings_t;
typedef struct {
    int32_t adc_va1, adc_va2, adc_vb1, adc_vext, adc_vsup, adc_acur, adc_bcur, adc_fullcur, adc_pot, adc_tempkey;
    int32_t cdc_va1, cdc_va2, cdc_vb1, cdc_vext, cdc_vsup, cdc_acur, cdc_bcur, cdc_fullcur, cdc_tempkey, cdc_dutycycle;
} analog_data_t;
typedef struct {
    int32_t winding_voltage_a, winding_voltage_b, winding_voltage_c;
    int32_t winding_current_a, winding_current_b, winding_current_c, current_temp;
} chart_data_t;
typedef struct { int32_t fast_home, slow_home; uint32_t delta, flags; } home_settings_t;
typedef struct { uint32_t gains[21]; } pid_settings_t;
typedef struct {
    uint32_t setup_flags, syncin_flags, syncout_flags;
    int32_t sync_pin_mode;
    uint32_t impulse_time, impulse_period;
} sync_settings_t;

typedef struct {
    uint32_t pwm_freq, ips, feedback_flags, rpm, accel, tuneup_threshold;
    engine_settings_t engine;
    uint32_t critical_curr, critical_voltage, critical_temp;
    int32_t border_flags, enders_flags, left, right;
    pid_settings_t pid;
    sync_settings_t sync;
    home_settings_t home;
    calibration_settings_t calibration;
} settings_t;

typedef struct {
    int open, unlocked, has_key, has_firmware;
    uint32_t key, serial, version[3];
    int32_t device_state;
    uint32_t position;
    settings_t working, flash;
} controller_t;

/* The simulated board's raw A/D readings. */
static const analog_data_t raw_readings = {
    .adc_va1 = 1210, .adc_va2 = 1220, .adc_vb1 = 1230, .adc_vext = 2400, .adc_vsup = 2500,
    .adc_acur = 310, .adc_bcur = 320, .adc_fullcur = 630, .adc_pot = 2048, .adc_tempkey = 350,
};

#define MAX_PORTS 32
static char *port_names[MAX_PORTS];
static controller_t ports[MAX_PORTS];
static int port_count = -1;

static int find_ports(void)
{
    if (port_count < 0) {
        const char *list = getenv("XIDCUSB_PORTS");
        char *copy = strdup(list ? list : "");
        port_count = 0;
        for (char *name = strtok(copy, ";"); name && port_count < MAX_PORTS; name = strtok(NULL, ";"))
            port_names[port_count++] = name;
    }
    return port_count;
}

static int port_index(const char *name)
{
    for (int i = 0; i < find_ports(); i++)
        if (strcmp(port_names[i], name) == 0)
            return i;
    return -1;
}

static int is_controller(int index)
{
    return strncmp(port_names[index], "xi-com:", 7) == 0;
}

static int is_open(int id)
{
    return id >= 0 && id < find_ports() && ports[id].open;
}

/* Starts each controller call: c is the open controller of id, or the call returns. */
#define CONTROLLER(id) \
    if (!is_open(id)) return RESULT_NO_DEVICE; \
    if (!is_controller(id)) return RESULT_ERROR; \
    controller_t *c = &ports[id];

/* Starts each motion command: the driver must be on. */
#define DRIVER_ON(id) \
    CONTROLLER(id) \
    if (c->device_state == DEV_OFF) return RESULT_ERROR;

int enumerate_devices(int *name_count, char ***names, int probe_devices)
{
    *name_count = 0;
    *names = NULL;
    for (int i = 0; i < find_ports(); i++) {
        if (probe_devices && !is_controller(i))
            continue;
        if (*names == NULL)
            *names = malloc(sizeof(char *) * port_count);
        (*names)[(*name_count)++] = strdup(port_names[i]);
    }
    return RESULT_OK;
}

int free_enumerate_devices(int name_count, char **names)
{
    for (int i = 0; i < name_count; i++)
        free(names[i]);
    free(names);
    return RESULT_OK;
}

int probe_device(const char *name)
{
    int index = port_index(name);
    return index >= 0 && is_controller(index) ? RESULT_OK : RESULT_NO_DEVICE;
}

int open_raw_device(const char *name)
{
    int index = port_index(name);
    if (index < 0 || ports[index].open)
        return -1;
    controller_t *c = &ports[index];
    c->open = 1;
    c->working = c->flash;
    c->device_state = DEV_OFF;
    return index;
}

int open_device(const char *name)
{
    return probe_device(name) == RESULT_OK ? open_raw_device(name) : -1;
}

int close_device(int id)
{
    if (!is_open(id))
        return RESULT_NO_DEVICE;
    ports[id].open = 0;
    ports[id].unlocked = 0;
    return RESULT_OK;
}

int init_device(int id) { CONTROLLER(id) c->device_state = DEV_STOP; return RESULT_OK; }
int deinit_device(int id) { CONTROLLER(id) c->device_state = DEV_OFF; return RESULT_OK; }

int get_device_information(int id, char **manufacturer, char **manufacturer_id, char **product_description)
{
    CONTROLLER(id)
    char description[256];
    snprintf(description, sizeof description, "Motor controller stand-in on %s", port_names[c - ports]);
    *manufacturer = strdup("xidcusb stand-in");
    *manufacturer_id = strdup("STUB");
    *product_description = strdup(description);
    return RESULT_OK;
}

int get_serial_number(int id, uint32_t *serial) { CONTROLLER(id) *serial = c->serial; return RESULT_OK; }
int has_firmware(int id, uint8_t *ret) { CONTROLLER(id) *ret = (uint8_t)c->has_firmware; return RESULT_OK; }

int get_firmware_version(int id, uint32_t *major, uint32_t *minor, uint32_t *release)
{
    CONTROLLER(id)
    *major = c->version[0];
    *minor = c->version[1];
    *release = c->version[2];
    return RESULT_OK;
}

/* Key-protected calls. */
int write_key(int id, uint32_t key)
{
    CONTROLLER(id)
    if (!c->has_key) {
        c->key = key;
        c->has_key = 1;
    }
    if (key != c->key)
        return RESULT_ERROR;
    c->unlocked = 1;
    return RESULT_OK;
}

int reset_locks(int id) { CONTROLLER(id) c->unlocked = 0; return RESULT_OK; }

int set_serial_number(int id, uint32_t serial, uint32_t key)
{
    CONTROLLER(id)
    if (!c->unlocked || key != c->key)
        return RESULT_ERROR;
    c->serial = serial;
    return RESULT_OK;
}

int command_update_firmware(int id, const uint8_t *data, uint32_t data_size)
{
    CONTROLLER(id)
    if (!c->unlocked)
        return RESULT_ERROR;
    if (data_size == 0)
        return RESULT_DATA_ERROR;
    for (uint32_t i = 0; i < 3; i++)
        c->version[i] = i < data_size ? data[i] : 0;
    c->has_firmware = 1;
    return RESULT_OK;
}

/* Motion: a move ends at once; a side whose border stop bit is set stops it at that edge. */
static void move_to(controller_t *c, int64_t target)
{
    const settings_t *s = &c->working;
    if ((s->border_flags & BORDER_STOP_LEFT) && target < s->left)
        target = s->left;
    if ((s->border_flags & BORDER_STOP_RIGHT) && target > s->right)
        target = s->right;
    c->position = (uint32_t)target;
    c->device_state = DEV_STOP;
}

int command_move(int id, uint32_t pos) { DRIVER_ON(id) move_to(c, pos); return RESULT_OK; }
int command_movr(int id, int32_t offset) { DRIVER_ON(id) move_to(c, (int64_t)c->position + offset); return RESULT_OK; }
int command_left(int id) { DRIVER_ON(id) move_to(c, c->working.left); return RESULT_OK; }
int command_right(int id) { DRIVER_ON(id) move_to(c, c->working.right); return RESULT_OK; }
int command_stop(int id) { DRIVER_ON(id) c->device_state = DEV_STOP; return RESULT_OK; }

/* Home mode: the motor finds the ratchet at 0, then travels delta away from it. */
int command_zero(int id)
{
    DRIVER_ON(id)
    c->position = c->working.home.delta;
    c->device_state = DEV_STOP;
    return RESULT_OK;
}

/* Sensors: each converted value is the raw reading times its channel's gain plus its offset. */
static analog_data_t read_analog(const controller_t *c)
{
    const calibration_settings_t *k = &c->working.calibration;
    analog_data_t ad = raw_readings;
    ad.cdc_va1 = ad.adc_va1 * k->amp_vout1 + k->off_vout1;
    ad.cdc_va2 = ad.adc_va2 * k->amp_vout2 + k->off_vout2;
    ad.cdc_vb1 = ad.adc_vb1 * k->amp_vout2 + k->off_vout2;
    ad.cdc_vext = ad.adc_vext * k->amp_vext + k->off_vext;
    ad.cdc_vsup = ad.adc_vsup * k->amp_vkey + k->off_vkey;
    ad.cdc_acur = ad.adc_acur * k->amp_engcur + k->off_engcur;
    ad.cdc_bcur = ad.adc_bcur * k->amp_engcur + k->off_engcur;
    ad.cdc_fullcur = ad.adc_fullcur * k->amp_engcur + k->off_engcur;
    ad.cdc_tempkey = ad.adc_tempkey * k->amp_tempkey + k->off_tempkey;
    ad.cdc_dutycycle = 0;
    return ad;
}

int get_analog_data(int id, analog_data_t *ad) { CONTROLLER(id) *ad = read_analog(c); return RESULT_OK; }

int get_chart_data(int id, chart_data_t *cd)
{
    CONTROLLER(id)
    analog_data_t ad = read_analog(c);
    *cd = (chart_data_t){ ad.cdc_va1, ad.cdc_va2, ad.cdc_vb1, ad.cdc_acur, ad.cdc_bcur, ad.cdc_fullcur, ad.cdc_tempkey };
    return RESULT_OK;
}

int command_calibrate(int id)
{
    CONTROLLER(id)
    calibration_settings_t *k = &c->working.calibration;
    k->amp_vout1 = k->amp_vout2 = k->amp_vext = k->amp_vkey = k->amp_engcur = k->amp_tempkey = 1;
    k->off_vout1 = k->off_vout2 = k->off_vext = k->off_vkey = k->off_engcur = k->off_tempkey = 0;
    return RESULT_OK;
}

int get_status(int id, state_t *state)
{
    CONTROLLER(id)
    const settings_t *s = &c->working;
    analog_data_t ad = read_analog(c);
    int off = c->device_state == DEV_OFF;
    uint32_t flags = off ? STATE_POWER_DISABLE : 0;
    if ((s->border_flags & BORDER_STOP_LEFT) && (int64_t)c->position <= s->left)
        flags |= STATE_LEFT_EDGE;
    if ((s->border_flags & BORDER_STOP_RIGHT) && (int64_t)c->position >= s->right)
        flags |= STATE_RIGHT_EDGE;
    *state = (state_t){ c->device_state, off ? PWM_OFF : PWM_BRAKING, flags, c->position, 0,
                        ad.cdc_vsup, ad.cdc_va1, ad.cdc_vext, ad.cdc_tempkey };
    return RESULT_OK;
}

/* Settings: each set_ stores into the working settings, each get_ returns them. */
int command_save_settings(int id) { CONTROLLER(id) c->flash = c->working; return RESULT_OK; }
int command_read_settings(int id) { CONTROLLER(id) c->working = c->flash; return RESULT_OK; }

int command_reset(int id)
{
    CONTROLLER(id)
    c->working = c->flash;
    c->device_state = DEV_OFF;
    c->unlocked = 0;
    c->position = 0;
    return RESULT_OK;
}

int get_pwm_freq(int id, uint32_t *freq) { CONTROLLER(id) *freq = c->working.pwm_freq; return RESULT_OK; }
int set_pwm_freq(int id, uint32_t freq) { CONTROLLER(id) c->working.pwm_freq = freq; return RESULT_OK; }

int get_feedback_settings(int id, uint32_t *ips, uint32_t *feedback_flags)
{
    CONTROLLER(id)
    *ips = c->working.ips;
    *feedback_flags = c->working.feedback_flags;
    return RESULT_OK;
}

int set_feedback_settings(int id, uint32_t ips, uint32_t feedback_flags)
{
    CONTROLLER(id)
    c->working.ips = ips;
    c->working.feedback_flags = feedback_flags;
    return RESULT_OK;
}

int get_move_settings(int id, uint32_t *rpm, uint32_t *accel, uint32_t *tuneup_threshold)
{
    CONTROLLER(id)
    *rpm = c->working.rpm;
    *accel = c->working.accel;
    *tuneup_threshold = c->working.tuneup_threshold;
    return RESULT_OK;
}

int set_move_settings(int id, uint32_t rpm, uint32_t accel, uint32_t tuneup_threshold)
{
    CONTROLLER(id)
    c->working.rpm = rpm;
    c->working.accel = accel;
    c->working.tuneup_threshold = tuneup_threshold;
    return RESULT_OK;
}

int get_secure_settings(int id, uint32_t *critical_curr, uint32_t *critical_voltage, uint32_t *critical_temp)
{
    CONTROLLER(id)
    *critical_curr = c->working.critical_curr;
    *critical_voltage = c->working.critical_voltage;
    *critical_temp = c->working.critical_temp;
    return RESULT_OK;
}

int set_secure_settings(int id, uint32_t critical_curr, uint32_t critical_voltage, uint32_t critical_temp)
{
    CONTROLLER(id)
    c->working.critical_curr = critical_curr;
    c->working.critical_voltage = critical_voltage;
    c->working.critical_temp = critical_temp;
    return RESULT_OK;
}

int get_edges_settings(int id, int32_t *border_flags, int32_t *enders_flags, int32_t *left, int32_t *right)
{
    CONTROLLER(id)
    *border_flags = c->working.border_flags;
    *enders_flags = c->working.enders_flags;
    *left = c->working.left;
    *right = c->working.right;
    return RESULT_OK;
}

int set_edges_settings(int id, int32_t border_flags, int32_t enders_flags, int32_t left, int32_t right)
{
    CONTROLLER(id)
    c->working.border_flags = border_flags;
    c->working.enders_flags = enders_flags;
    c->working.left = left;
    c->working.right = right;
    return RESULT_OK;
}

int get_engine_settings(int id, engine_settings_t *es) { CONTROLLER(id) *es = c->working.engine; return RESULT_OK; }
int set_engine_settings(int id, const engine_settings_t *es) { CONTROLLER(id) c->working.engine = *es; return RESULT_OK; }
int get_pid_settings(int id, pid_settings_t *ps) { CONTROLLER(id) *ps = c->working.pid; return RESULT_OK; }
int set_pid_settings(int id, const pid_settings_t *ps) { CONTROLLER(id) c->working.pid = *ps; return RESULT_OK; }
int get_sync_settings(int id, sync_settings_t *ss) { CONTROLLER(id) *ss = c->working.sync; return RESULT_OK; }
int set_sync_settings(int id, const sync_settings_t *ss) { CONTROLLER(id) c->working.sync = *ss; return RESULT_OK; }
int get_home_settings(int id, home_settings_t *hs) { CONTROLLER(id) *hs = c->working.home; return RESULT_OK; }
int set_home_settings(int id, const home_settings_t *hs) { CONTROLLER(id) c->working.home = *hs; return RESULT_OK; }

int get_calibration_coeffs(int id, calibration_settings_t *cs)
{
    CONTROLLER(id)
    *cs = c->working.calibration;
    return RESULT_OK;
}

int set_calibration_coeffs(int id, const calibration_settings_t *cs)
{
    CONTROLLER(id)
    c->working.calibration = *cs;
    return RESULT_OK;
}

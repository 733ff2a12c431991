/* Stand-in for the vendor's driver DLL, ObsalinMtApi.dll, built as libObsalinMtApi.so. Its touch
   screens and monitors come from the device file named by the environment variable
   OBSALIN_DEVICES (the format is in the README, a sample in devices.txt), read at the first call
   and again whenever OBSALIN_DEVICES names another file; setters change the state in memory. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>
#include <sys/wait.h>

#define MAX_DEVICES 16
#define ERROR_INVALID_PARAMETER 87

int stub_spawn(const char *file, const char *params, const char *dir, int search, pid_t *pid);

typedef struct {
    int calibrated, enabled;
    unsigned windows_monitor, diagnostics[3];
} touch_t;

typedef struct {
    unsigned windows_monitor, brightness, brightness_min, brightness_max;
    unsigned contrast, contrast_min, contrast_max, power, cpu_temp, ambient_temp;
    unsigned char version, revision;
    char serial[32];
} monitor_t;

static touch_t touches[MAX_DEVICES];
static monitor_t monitors[MAX_DEVICES], factory[MAX_DEVICES];
static int touch_count, monitor_count, beep = 1;
static char loaded[4096];

static void load(void)
{
    const char *path = getenv("OBSALIN_DEVICES");
    char line[512];
    FILE *f;

    if (!path || !strcmp(path, loaded))
        return;
    snprintf(loaded, sizeof loaded, "%s", path);
    touch_count = monitor_count = 0;
    beep = 1;
    if (!(f = fopen(path, "r")))
        return;
    while (fgets(line, sizeof line, f)) {
        touch_t *t = &touches[touch_count];
        monitor_t *m = &monitors[monitor_count];
        if (touch_count < MAX_DEVICES && sscanf(line, "touch %d %u %d %u %u %u", &t->calibrated, &t->windows_monitor,
                &t->enabled, &t->diagnostics[0], &t->diagnostics[1], &t->diagnostics[2]) == 6)
            touch_count++;
        else if (monitor_count < MAX_DEVICES && sscanf(line, "monitor %u %31s %u %u %u %u %u %u %u %hhu %hhu %u %u",
                &m->windows_monitor, m->serial, &m->brightness, &m->brightness_min, &m->brightness_max, &m->contrast,
                &m->contrast_min, &m->contrast_max, &m->power, &m->version, &m->revision, &m->cpu_temp, &m->ambient_temp) == 13)
            factory[monitor_count++] = *m;
    }
    fclose(f);
}

static touch_t *touch(int index)
{
    load();
    return index >= 0 && index < touch_count ? &touches[index] : NULL;
}

static monitor_t *monitor(int index)
{
    load();
    return index >= 0 && index < monitor_count ? &monitors[index] : NULL;
}

/* Runs file for real; when waiting, tells whether it exited with 0, else whether it started. */
int ObsalinExecute(const char *file, const char *params, const char *dir, int wait)
{
    pid_t pid;
    int status;

    if (stub_spawn(file, params, dir, 0, &pid))
        return 0;
    if (!wait)
        return 1;
    return waitpid(pid, &status, 0) == pid && WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

/* This machine is not rebooted. */
unsigned ObsalinRebootSystem(void)
{
    fprintf(stderr, "ObsalinMtApi stand-in: a reboot of the system was asked for\n");
    return 0;
}

int ObsalinGetScreenCount(void)
{
    load();
    return touch_count;
}

int ObsalinGetCalData(int index, unsigned *windows_monitor)
{
    touch_t *t = touch(index);
    if (!t || !t->calibrated)
        return 0;
    *windows_monitor = t->windows_monitor;
    return 1;
}

int ObsalinGetMonitorIndexByWinMonNum(int windows_monitor)
{
    load();
    for (int i = 0; i < monitor_count; i++)
        if (monitors[i].windows_monitor == (unsigned)windows_monitor)
            return i;
    return -1;
}

int ObsalinGetDiagnosticsData(int index, unsigned *diagnostics)
{
    touch_t *t = touch(index);
    if (!t)
        return 0;
    memcpy(diagnostics, t->diagnostics, sizeof t->diagnostics);
    return 1;
}

int ObsalinEnableBeep(int enable)
{
    load();
    beep = enable;
    return 1;
}

int ObsalinEnableTouch(int index, int enable)
{
    touch_t *t = touch(index);
    if (t)
        t->enabled = enable;
    return t != NULL;
}

int ObsalinIsTouchEnabled(int index)
{
    touch_t *t = touch(index);
    return t && t->enabled;
}

unsigned ObsalinVideoGetMonitorCount(void)
{
    load();
    return monitor_count;
}

/* The value a monitor call reads: 87 when the index names no monitor. */
#define READ(name, expr) \
    unsigned name(int index, unsigned *value) \
    { \
        monitor_t *m = monitor(index); \
        if (!m) \
            return ERROR_INVALID_PARAMETER; \
        *value = m->expr; \
        return 0; \
    }

READ(ObsalinVideoGetMonitorPowerStatus, power)
READ(ObsalinVideoGetBrightness, brightness)
READ(ObsalinVideoGetContrast, contrast)
READ(ObsalinVideoGetCPUTemperature, cpu_temp)
READ(ObsalinVideoGetMonitorAmbientTemperature, ambient_temp)

/* The range of a monitor setting, and its setter, which refuses a value outside that range. */
#define SETTING(get_range, setter, name) \
    unsigned get_range(int index, unsigned *min, unsigned *max) \
    { \
        monitor_t *m = monitor(index); \
        if (!m) \
            return ERROR_INVALID_PARAMETER; \
        *min = m->name##_min; \
        *max = m->name##_max; \
        return 0; \
    } \
    unsigned setter(int index, unsigned value) \
    { \
        monitor_t *m = monitor(index); \
        if (!m || value < m->name##_min || value > m->name##_max) \
            return ERROR_INVALID_PARAMETER; \
        m->name = value; \
        return 0; \
    }

SETTING(ObsalinVideoGetBrightnessRange, ObsalinVideoSetBrightness, brightness)
SETTING(ObsalinVideoGetContrastRange, ObsalinVideoSetContrast, contrast)

static unsigned set_power(int index, unsigned on)
{
    monitor_t *m = monitor(index);
    if (!m)
        return ERROR_INVALID_PARAMETER;
    m->power = on;
    return 0;
}

unsigned ObsalinVideoTurnMonitorOn(int index)
{
    return set_power(index, 1);
}

unsigned ObsalinVideoTurnMonitorOff(int index)
{
    return set_power(index, 0);
}

unsigned ObsalinVideoGetFirmwareVersion(int index, unsigned char *version, unsigned char *revision)
{
    monitor_t *m = monitor(index);
    if (!m)
        return ERROR_INVALID_PARAMETER;
    *version = m->version;
    *revision = m->revision;
    return 0;
}

/* The serial, zero-padded to len bytes; one that fills them all has no zero. */
unsigned ObsalinVideoGetMonitorSN(int index, unsigned char *data, int len)
{
    monitor_t *m = monitor(index);
    if (!m || len < 0)
        return ERROR_INVALID_PARAMETER;
    strncpy((char *)data, m->serial, len);
    return 0;
}

unsigned ObsalinVideoRestoreFactoryDefaults(int index)
{
    monitor_t *m = monitor(index);
    if (!m)
        return ERROR_INVALID_PARAMETER;
    *m = factory[m - monitors];
    return 0;
}

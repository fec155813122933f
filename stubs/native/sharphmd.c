/* Stand-in for the headset's native library (sharphmd): every sh* function that
   XrostellalinkVR1 imports, over a key=value state file named by SHARPHMD_STATE, read again
   when it changes. Values the launcher sets are written back. After shSetUpgradeMode the
   progress rises by upgrade_step (default 10) on each read and passes 100 when done; a negative
   upgrade_progress makes the update fail. A TC request is recorded as tc_request; the result is
   tc_result (default 1). Keys: status run_status run_mode volume mute luminance user_height
   tracking temp play_area polygons audio_preview upgrade upgrade_progress upgrade_step upgrading
   upgrade_mode reconnect detach tc_request tc_result l_pair r_pair l_connect r_connect l_battery
   r_battery l_charging r_charging ctrl_update press_x press_a ver_mcu ver_rgb ver_ste ver_fpga1
   ver_fpga2 ver_dpcont ver_codecf ver_codecr ver_usbmux ver_rf ver_lct ver_rct (a.b.c) imu_prox
   imu_accel imu_gyro (x,y,z) cam_updates. */
#include "state.h"
#include <stdint.h>

static state_t st = STATE_INIT("SHARPHMD_STATE");

#define LOCKED(expr) do { pthread_mutex_lock(&st.lock); state_refresh(&st); expr; pthread_mutex_unlock(&st.lock); } while (0)

static int get_i(const char *k, int def) { return state_read_int(&st, k, def); }
static void set_i(const char *k, int v) { LOCKED(state_set_int(&st, k, v)); }

typedef struct {
    int ver_mcu, ver_rgb, ver_ste, ver_fpga1, ver_fpga2, ver_dpcont, ver_codecf, ver_codecr, ver_usbmux;
    int ver_rf[3], ver_lct[3], ver_rct[3];
} sShmVersions;

static void triple(const char *k, int out[3])
{
    const char *v = state_get(&st, k);
    out[0] = out[1] = out[2] = 0;
    if (v) sscanf(v, "%d.%d.%d", &out[0], &out[1], &out[2]);
}

static void noop_render(int event) { (void)event; }

void *shSHMCamImageForUnityNativeGLCall(void *l, void *r, void *rgb)
{
    (void)l; (void)r; (void)rgb;
    LOCKED(state_set_int(&st, "cam_updates", state_int(&st, "cam_updates", 0) + 1));
    return (void *)noop_render;
}

int shSHMReaderOpen(void)
{
    int ok;
    LOCKED(ok = st.loaded);
    fprintf(stderr, "[sharphmd] reader open: %s\n", ok ? "ok" : "no state file");
    fflush(stderr);
    return ok ? 1 : 0;
}
int shSHMReaderClose(void) { return 1; }

void shSHMGetImuData28byte(uint8_t *p)
{
    float a[3] = {0}, g[3] = {0};
    int prox, up, down, pass;
    pthread_mutex_lock(&st.lock);
    state_refresh(&st);
    prox = state_int(&st, "imu_prox", 0);
    const char *v = state_get(&st, "imu_accel");
    if (v) sscanf(v, "%f,%f,%f", &a[0], &a[1], &a[2]);
    v = state_get(&st, "imu_gyro");
    if (v) sscanf(v, "%f,%f,%f", &g[0], &g[1], &g[2]);
    up = state_int(&st, "btn_volup", 0);
    down = state_int(&st, "btn_voldown", 0);
    pass = state_int(&st, "btn_passthrough", 0);
    pthread_mutex_unlock(&st.lock);
    p[0] = (uint8_t)prox;
    memcpy(p + 1, a, 12);
    memcpy(p + 13, g, 12);
    p[25] = (uint8_t)up; p[26] = (uint8_t)down; p[27] = (uint8_t)pass;
}

int shSHMGetHMDRunStatus(void) { return get_i("run_status", 0); }
int shSHMCheckHMDStatus(float deltatime) { (void)deltatime; return get_i("status", 0); }
int shSHMGetHMDRunMode(void) { return get_i("run_mode", 0); }

int shAudioOpen(void) { return 1; }
int shAudioClose(void) { return 1; }
void shAudioSetMute(int mute) { set_i("mute", mute); }
int shAudioGetMute(void) { return get_i("mute", 0); }
void shAudioSetVolume(float vol) { LOCKED(state_set_float(&st, "volume", vol)); }
float shAudioGetVolume(void) { float v; LOCKED(v = state_float(&st, "volume", 0.5f)); return v; }

void shLuminanceSetVolume(int vol) { set_i("luminance", vol); }
int shLuminanceGetVolume(void) { return get_i("luminance", 3); }

sShmVersions shHmdGetVersion(void)
{
    sShmVersions v;
    pthread_mutex_lock(&st.lock);
    state_refresh(&st);
    v.ver_mcu = state_int(&st, "ver_mcu", 0);
    v.ver_rgb = state_int(&st, "ver_rgb", 0);
    v.ver_ste = state_int(&st, "ver_ste", 0);
    v.ver_fpga1 = state_int(&st, "ver_fpga1", 0);
    v.ver_fpga2 = state_int(&st, "ver_fpga2", 0);
    v.ver_dpcont = state_int(&st, "ver_dpcont", 0);
    v.ver_codecf = state_int(&st, "ver_codecf", 0);
    v.ver_codecr = state_int(&st, "ver_codecr", 0);
    v.ver_usbmux = state_int(&st, "ver_usbmux", 0);
    triple("ver_rf", v.ver_rf);
    triple("ver_lct", v.ver_lct);
    triple("ver_rct", v.ver_rct);
    pthread_mutex_unlock(&st.lock);
    return v;
}

int shGetTrackingQLevel(void) { return get_i("tracking", 0); }
void shUserHeightSetVolume(int vol) { set_i("user_height", vol); }
int shUserHeightGetVolume(void) { return get_i("user_height", 170); }
int shTempLimitationGetVolume(void) { return get_i("temp", 0); }
void shSetChapPlayAreaSize(int cm) { set_i("play_area", cm); }
int shGetChapPlayAreaSize(void) { return get_i("play_area", 200); }
void shSetChapNumPolygon(int n) { set_i("polygons", n); }
int shGetChapNumPolygon(void) { return get_i("polygons", 100); }
void shSetAudioPreview(int enable) { set_i("audio_preview", enable ? 1 : 0); }
int shGetAudioPreview(void) { return get_i("audio_preview", 0); }

/* 1 pairing start, 2 pairing stop, 3 pairing clear (the controllers are forgotten). */
void shTCSystemRequest(int req)
{
    pthread_mutex_lock(&st.lock);
    state_refresh(&st);
    state_set_int(&st, "tc_request", req);
    if (req == 3) {
        state_set_int(&st, "l_pair", 0); state_set_int(&st, "r_pair", 0);
        state_set_int(&st, "l_connect", 0); state_set_int(&st, "r_connect", 0);
    }
    pthread_mutex_unlock(&st.lock);
}

int shTCSystemResult(void) { return get_i("tc_result", 1); }

int shTCGetControllerState(int req)
{
    switch (req) {
    case 10: return get_i("l_pair", 0);
    case 11: return get_i("r_pair", 0);
    case 12: return get_i("l_battery", 0);
    case 13: return get_i("r_battery", 0);
    case 14: return get_i("l_charging", 0);
    case 15: return get_i("r_charging", 0);
    case 16: return get_i("ctrl_update", 0);
    case 17: return get_i("upgrading", 0);
    case 18: return get_i("l_connect", 0);
    case 19: return get_i("r_connect", 0);
    case 30: return get_i("press_x", 0);
    case 31: return get_i("press_a", 0);
    default: return -1;
    }
}

int shGetUpgradeNotification(void) { return get_i("upgrade", 0); }

int shSetUpgradeMode(int select)
{
    pthread_mutex_lock(&st.lock);
    state_refresh(&st);
    state_set_int(&st, "upgrade_mode", select);
    state_set_int(&st, "upgrade_progress", 0);
    state_set_int(&st, "upgrading", 1);
    pthread_mutex_unlock(&st.lock);
    return 1;
}

int shGetUpgradeProgress(void)
{
    int p;
    pthread_mutex_lock(&st.lock);
    state_refresh(&st);
    p = state_int(&st, "upgrade_progress", 0);
    if (p >= 0 && p <= 100 && state_int(&st, "upgrading", 0)) {
        p += state_int(&st, "upgrade_step", 10);
        state_set_int(&st, "upgrade_progress", p);
        if (p > 100) state_set_int(&st, "upgrading", 0);
    }
    pthread_mutex_unlock(&st.lock);
    return p;
}

int shGetReconnectCableRequest(void) { return get_i("reconnect", 0); }
int shSetHmdDetachRequest(int value) { set_i("detach", value ? 1 : 0); return 1; }

/* Stand-in for the Steam client library (SteamApi64), over a key=value state file named by
   STEAMAPI_STATE: running, logged_on, persona, nick, installed (app ids, comma separated),
   purchases (id:unixtime, comma separated), avatar (size in pixels). It is a store: an app
   not listed in purchases answers "not bought" (0). PrintLog and the store overlay write to
   standard error. */
#include "state.h"

static state_t st = STATE_INIT("STEAMAPI_STATE");
typedef void (*callback_t)(const char *);
static callback_t callback;
static char persona[256], nick[256];

static int listed(const char *list, int id, long *value)
{
    if (!list) return 0;
    const char *p = list;
    while (*p) {
        char *end;
        long v = strtol(p, &end, 10);
        if (end == p) { p++; continue; }
        long extra = 0;
        if (*end == ':') extra = strtol(end + 1, &end, 10);
        if (v == id) { if (value) *value = extra; return 1; }
        p = end;
    }
    return 0;
}

int SteamApi_Init(void) { return state_read_int(&st, "running", 0) ? 0 : 1; }

void SteamApi_Shutdown(void) { }

int BLoggedOn(void) { return state_read_int(&st, "running", 0) && state_read_int(&st, "logged_on", 0); }
int BIsSteamRunning(void) { return state_read_int(&st, "running", 0); }
const char *GetPersonalName(void) { return state_read_text(&st, "persona", persona, sizeof persona); }
const char *GetUserNickname(void) { return state_read_text(&st, "nick", nick, sizeof nick); }

int BIsAppInstalled(int appId)
{
    int v;
    pthread_mutex_lock(&st.lock);
    state_refresh(&st);
    v = listed(state_get(&st, "installed"), appId, NULL);
    pthread_mutex_unlock(&st.lock);
    return v;
}

long long GetEarliestPurchaseUnixTime(int appId)
{
    long t = 0;
    pthread_mutex_lock(&st.lock);
    state_refresh(&st);
    if (!listed(state_get(&st, "purchases"), appId, &t)) t = 0;
    pthread_mutex_unlock(&st.lock);
    return t;
}

/* An RGBA image of the configured size: a plain grey square. */
int GetFriendAvatar(unsigned char **image, int *width, int *height, int size)
{
    (void)size;
    int n = state_read_int(&st, "logged_on", 0) ? state_read_int(&st, "avatar", 0) : 0;
    *image = NULL; *width = *height = 0;
    if (n <= 0) return 0;
    unsigned char *p = malloc((size_t)n * n * 4);
    for (int i = 0; i < n * n; i++) { p[i * 4] = p[i * 4 + 1] = p[i * 4 + 2] = 128; p[i * 4 + 3] = 255; }
    *image = p; *width = n; *height = n;
    return 1;
}

void FreeData(void *image) { free(image); }

void ActivateGameOverlayToStore(int appId)
{
    fprintf(stderr, "[steamapi] overlay store %d\n", appId);
    fflush(stderr);
}

/* Nothing is queued for the callback, so there is nothing to deliver. */
int RunSteamCallbacks(void) { return callback != NULL; }
int RegisterUnityCallback(callback_t cb) { callback = cb; return 1; }

void PrintLog(const char *msg)
{
    fprintf(stderr, "[steamapi] %s\n", msg);
    fflush(stderr);
}

/* Stand-in helper: a key=value state file, read again when it changes on disk, written back when
   a value is set. Shared by the headset and Steam library stand-ins. */
#ifndef STUB_STATE_H
#define STUB_STATE_H
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define MAX_KEYS 128

typedef struct {
    const char *env;
    char keys[MAX_KEYS][64];
    char vals[MAX_KEYS][256];
    int count;
    struct timespec mtime;
    off_t size;
    int loaded;
    pthread_mutex_t lock;
} state_t;

#define STATE_INIT(envname) { envname, {{0}}, {{0}}, 0, {0, 0}, 0, 0, PTHREAD_MUTEX_INITIALIZER }

static const char *state_path(state_t *s) { return getenv(s->env); }

/* Reads the file again when its time or size changed; returns 0 when there is no file. */
static int state_refresh(state_t *s)
{
    const char *path = state_path(s);
    struct stat st;
    if (!path || stat(path, &st) != 0) { s->count = 0; s->loaded = 0; return 0; }
    /* File times are coarse: two writes in one tick can leave time and size alike, so a file
       changed within the last second is read again each time. */
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);
    int recent = now.tv_sec - st.st_mtim.tv_sec < 2;
    if (s->loaded && !recent && st.st_mtim.tv_sec == s->mtime.tv_sec && st.st_mtim.tv_nsec == s->mtime.tv_nsec && st.st_size == s->size) return 1;
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    char line[400];
    s->count = 0;
    while (fgets(line, sizeof line, f) && s->count < MAX_KEYS) {
        char *eq = strchr(line, '=');
        if (!eq || line[0] == '#') continue;
        *eq = 0;
        char *v = eq + 1;
        v[strcspn(v, "\r\n")] = 0;
        char *k = line;
        while (*k == ' ') k++;
        snprintf(s->keys[s->count], 64, "%s", k);
        snprintf(s->vals[s->count], 256, "%s", v);
        s->count++;
    }
    fclose(f);
    s->mtime = st.st_mtim;
    s->size = st.st_size;
    s->loaded = 1;
    return 1;
}

static const char *state_get(state_t *s, const char *key)
{
    for (int i = 0; i < s->count; i++)
        if (strcmp(s->keys[i], key) == 0) return s->vals[i];
    return NULL;
}

static void state_save(state_t *s)
{
    const char *path = state_path(s);
    if (!path) return;
    FILE *f = fopen(path, "w");
    if (!f) return;
    for (int i = 0; i < s->count; i++) fprintf(f, "%s=%s\n", s->keys[i], s->vals[i]);
    fclose(f);
    struct stat st;
    if (stat(path, &st) == 0) { s->mtime = st.st_mtim; s->size = st.st_size; }
}

static void state_set(state_t *s, const char *key, const char *val)
{
    for (int i = 0; i < s->count; i++)
        if (strcmp(s->keys[i], key) == 0) {
            if (strcmp(s->vals[i], val) == 0) return;
            snprintf(s->vals[i], 256, "%s", val);
            state_save(s);
            return;
        }
    if (s->count >= MAX_KEYS) return;
    snprintf(s->keys[s->count], 64, "%s", key);
    snprintf(s->vals[s->count], 256, "%s", val);
    s->count++;
    state_save(s);
}

static int state_int(state_t *s, const char *key, int def)
{
    const char *v = state_get(s, key);
    return v ? (int)strtol(v, NULL, 0) : def;
}

/* The value of a key, read again from the file when it changed, under the lock. */
static int state_read_int(state_t *s, const char *key, int def)
{
    pthread_mutex_lock(&s->lock);
    state_refresh(s);
    int v = state_int(s, key, def);
    pthread_mutex_unlock(&s->lock);
    return v;
}

/* Copies a text value into buf under the lock; NULL when the key is missing. */
static const char *state_read_text(state_t *s, const char *key, char *buf, size_t n)
{
    pthread_mutex_lock(&s->lock);
    state_refresh(s);
    const char *v = state_get(s, key);
    snprintf(buf, n, "%s", v ? v : "");
    pthread_mutex_unlock(&s->lock);
    return v ? buf : NULL;
}

static float state_float(state_t *s, const char *key, float def)
{
    const char *v = state_get(s, key);
    return v ? strtof(v, NULL) : def;
}

static void state_set_int(state_t *s, const char *key, int v)
{
    char buf[32];
    snprintf(buf, sizeof buf, "%d", v);
    state_set(s, key, buf);
}

static void state_set_float(state_t *s, const char *key, float v)
{
    char buf[32];
    snprintf(buf, sizeof buf, "%g", v);
    state_set(s, key, buf);
}
#endif

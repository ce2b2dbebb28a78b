/*
 * Stand-in for the waitable-timer functions of Windows' Kernel32.dll (CreateWaitableTimer,
 * SetWaitableTimer, CancelWaitableTimer), the three that Utility.WaitableTimerHandle P/Invokes.
 * Mono loads this library in Kernel32.dll's place through the dllmap in Utility.dll.config.
 *
 * A timer is a System.Threading.EventWaitHandle made through Mono's embedding API (auto-reset, or
 * manual-reset when asked); CreateWaitableTimer returns its Handle, so WaitHandle.WaitOne on the
 * WaitableTimerHandle waits on a handle Mono knows. SetWaitableTimer arms it with the Windows rules
 * (dueTime 0: at once; negative: relative, in 100 ns units; positive: absolute FILETIME; period in
 * ms, 0 fires once) and a thread of this library sets the event at each due time.
 * CancelWaitableTimer disarms it.
 *
 * Build: gcc -shared -fPIC -O2 -o libKernel32.so Kernel32.c $(pkg-config --cflags mono-2) -lpthread
 * (no -lmono: the mono_* functions are those of the mono process that loads the library).
 */
#include <mono/jit/jit.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>
#include <mono/metadata/threads.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

typedef struct timer {
    struct timer *next;
    void *handle;           /* the event's Handle, the value the caller waits on */
    uint32_t event;         /* GC handle of the EventWaitHandle */
    int armed;
    int generation;         /* changed by every Set and Cancel */
    int thread_running;
    struct timespec due;    /* CLOCK_REALTIME */
    int period;             /* ms */
} timer;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static timer *timers;
static MonoDomain *domain;

static MonoMethod *method(const char *ns, const char *cls, const char *name, int params)
{
    MonoClass *klass = mono_class_from_name(mono_get_corlib(), ns, cls);
    return klass ? mono_class_get_method_from_name(klass, name, params) : NULL;
}

static timer *find(void *handle)
{
    timer *t;
    for (t = timers; t && t->handle != handle; t = t->next)
        ;
    return t;
}

static void add_ms(struct timespec *ts, long long ms)
{
    ts->tv_sec += ms / 1000;
    ts->tv_nsec += (ms % 1000) * 1000000L;
    if (ts->tv_nsec >= 1000000000L) {
        ts->tv_sec++;
        ts->tv_nsec -= 1000000000L;
    }
}

static int reached(const struct timespec *due)
{
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);
    return now.tv_sec > due->tv_sec || (now.tv_sec == due->tv_sec && now.tv_nsec >= due->tv_nsec);
}

/*
 * The event is set from a short-lived thread attached to the runtime, so the timer thread itself is
 * never known to the runtime, which then neither waits for it nor has to stop it.
 */
static void *set_event(void *arg)
{
    timer *t = arg;
    MonoThread *self = mono_thread_attach(domain);
    MonoObject *exc = NULL;
    mono_runtime_invoke(method("System.Threading", "EventWaitHandle", "Set", 0), mono_gchandle_get_target(t->event), NULL, &exc);
    mono_thread_detach(self);
    return NULL;
}

static void fire(timer *t)
{
    pthread_t thread;
    if (pthread_create(&thread, NULL, set_event, t) == 0)
        pthread_join(thread, NULL);
}

static void *run(void *arg)
{
    timer *t = arg;

    pthread_mutex_lock(&lock);
    while (t->armed) {
        if (!reached(&t->due)) {
            pthread_cond_timedwait(&changed, &lock, &t->due);
            continue;
        }
        int generation = t->generation;
        pthread_mutex_unlock(&lock);
        fire(t);
        pthread_mutex_lock(&lock);
        if (generation == t->generation) {
            if (t->period > 0)
                add_ms(&t->due, t->period);
            else
                t->armed = 0;
        }
    }
    t->thread_running = 0;
    pthread_mutex_unlock(&lock);
    return NULL;
}

void *CreateWaitableTimer(void *attributes, int manualReset, const char *name)
{
    MonoClass *klass = mono_class_from_name(mono_get_corlib(), "System.Threading", "EventWaitHandle");
    MonoObject *event = mono_object_new(mono_domain_get(), klass);
    mono_bool initialState = 0;
    int32_t mode = manualReset ? 1 : 0; /* EventResetMode.ManualReset : AutoReset */
    void *args[] = { &initialState, &mode };
    MonoObject *exc = NULL;
    timer *t;

    mono_runtime_invoke(mono_class_get_method_from_name(klass, ".ctor", 2), event, args, &exc);
    if (exc)
        return NULL;
    MonoObject *handle = mono_runtime_invoke(method("System.Threading", "WaitHandle", "get_Handle", 0), event, NULL, &exc);
    if (exc || !handle)
        return NULL;

    t = calloc(1, sizeof *t);
    t->handle = *(void **)mono_object_unbox(handle);
    t->event = mono_gchandle_new(event, 0);
    pthread_mutex_lock(&lock);
    domain = mono_get_root_domain();
    t->next = timers;
    timers = t;
    pthread_mutex_unlock(&lock);
    return t->handle;
}

int SetWaitableTimer(void *handle, const int64_t *dueTime, int period, void *completionRoutine,
                     void *completionArgument, int resume)
{
    pthread_t thread;
    int ok = 1;

    pthread_mutex_lock(&lock);
    timer *t = find(handle);
    if (!t) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    if (*dueTime > 0) {
        /* FILETIME: 100 ns units since 1601-01-01 */
        int64_t unix100ns = *dueTime - 116444736000000000LL;
        t->due.tv_sec = unix100ns / 10000000;
        t->due.tv_nsec = (unix100ns % 10000000) * 100;
    } else {
        clock_gettime(CLOCK_REALTIME, &t->due);
        t->due.tv_nsec += (-*dueTime % 10000000) * 100;
        t->due.tv_sec += -*dueTime / 10000000 + t->due.tv_nsec / 1000000000L;
        t->due.tv_nsec %= 1000000000L;
    }
    t->period = period;
    t->armed = 1;
    t->generation++;
    if (!t->thread_running) {
        pthread_attr_t attr;
        pthread_attr_init(&attr);
        pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
        t->thread_running = pthread_create(&thread, &attr, run, t) == 0;
        pthread_attr_destroy(&attr);
        ok = t->thread_running;
    }
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return ok;
}

int CancelWaitableTimer(void *handle)
{
    pthread_mutex_lock(&lock);
    timer *t = find(handle);
    if (t) {
        t->armed = 0;
        t->generation++;
        pthread_cond_broadcast(&changed);
    }
    pthread_mutex_unlock(&lock);
    return t != NULL;
}

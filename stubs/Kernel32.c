/* Stand-in for the one Kernel32 function that SimpleServiceManager calls, SetConsoleCtrlHandler.
   The Windows console hands Ctrl+C to the handler routine on a thread of its own; here SIGINT
   (CTRL_C_EVENT) and SIGTERM (CTRL_CLOSE_EVENT) do. The signal handler only writes the signal
   to a pipe: a thread reads it and calls the routine, which is managed code. */
#include <pthread.h>
#include <signal.h>
#include <unistd.h>

typedef int (*HandlerRoutine)(int ctrlType);

static HandlerRoutine handler;
static int signals[2];

static void on_signal(int sig)
{
    char c = (char)sig;
    write(signals[1], &c, 1);
}

/* The runtime ends this thread in the routine only when the program ends: end it now, as
   Windows ends the routine's thread with the process */
static void ended(void *arg)
{
    _exit(0);
}

static void *dispatch(void *arg)
{
    char sig;
    pthread_cleanup_push(ended, 0);
    while (read(signals[0], &sig, 1) == 1) {
        /* A routine that does not handle the event leaves it to the default: the program ends */
        if (!handler(sig == SIGINT ? 0 : 2)) {
            signal(sig, SIG_DFL);
            raise(sig);
        }
    }
    pthread_cleanup_pop(0);
    return arg;
}

int SetConsoleCtrlHandler(HandlerRoutine routine, int add)
{
    pthread_t thread;
    if (add && !handler) {
        pipe(signals);
        pthread_create(&thread, 0, dispatch, 0);
    }
    if (add) {
        handler = routine;
        signal(SIGINT, on_signal);
        signal(SIGTERM, on_signal);
    }
    return 1;
}

/* Stand-in for the Windows user32 function SendMessage (built as libuser32.so beside the programs that call it).
   There are no windows here: the host program registers the window procedure of its window handle with
   RegisterWindowProc (this stand-in's own export), and SendMessage calls that procedure synchronously on the
   caller's thread, so the message is handled before SendMessage returns, as on Windows. */
#include <pthread.h>
#include <stdint.h>

typedef intptr_t (*WNDPROC)(void *hwnd, unsigned int msg, uintptr_t wparam, intptr_t lparam);

#define MAX_WINDOWS 64

static struct { void *hwnd; WNDPROC proc; } windows[MAX_WINDOWS];
static int window_count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int find(void *hwnd)
{
    int i;
    for (i = 0; i < window_count; i++)
        if (windows[i].hwnd == hwnd) return i;
    return -1;
}

/* Sets the window procedure of hwnd (NULL removes it). Returns 1, or 0 when no more windows fit. */
int RegisterWindowProc(void *hwnd, WNDPROC proc)
{
    int i, ok = 1;
    pthread_mutex_lock(&lock);
    i = find(hwnd);
    if (i < 0 && proc) {
        if (window_count < MAX_WINDOWS) {
            i = window_count++;
            windows[i].hwnd = hwnd;
        } else {
            ok = 0;
        }
    }
    if (i >= 0) {
        if (proc) {
            windows[i].proc = proc;
        } else {
            windows[i] = windows[--window_count];
        }
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Delivers msg to the window procedure of hwnd and returns its result; 0 when hwnd is no window. */
intptr_t SendMessage(void *hwnd, unsigned int msg, uintptr_t wparam, intptr_t lparam)
{
    WNDPROC proc = 0;
    int i;
    pthread_mutex_lock(&lock);
    i = find(hwnd);
    if (i >= 0) proc = windows[i].proc;
    pthread_mutex_unlock(&lock);
    return proc ? proc(hwnd, msg, wparam, lparam) : 0;
}

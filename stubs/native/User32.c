/*
 * Stand-in for the Windows calls that the code makes through DllImport and that Mono lacks.
 * Built with soname libUser32.so and loaded through LD_PRELOAD by run.sh, it answers:
 *  - kernel32's QueryPerformanceFrequency and QueryPerformanceCounter, from the monotonic clock
 *    in nanoseconds (both StopWatch classes use them);
 *  - User32's MessageBeep, reporting the beep type on standard error;
 * and it wraps ioctl, so that TIOCMGET and TIOCMSET, which a pseudo-terminal refuses with ENOTTY,
 * answer success with no modem lines set (Mono's SerialPort.Open needs that to open a pty).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <sys/ioctl.h>
#include <time.h>

int QueryPerformanceFrequency(long long *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(long long *count)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    *count = now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}

int MessageBeep(int type)
{
    fprintf(stderr, "MessageBeep: type %d\n", type);
    return 1;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list arguments;
    void *argument;
    int result;

    va_start(arguments, request);
    argument = va_arg(arguments, void *);
    va_end(arguments);
    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, argument);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET))
    {
        if (request == TIOCMGET)
            *(int *)argument = 0;
        return 0;
    }
    return result;
}

/*
 * Stand-in for the modem lines of the serial line to the TNC. There is no serial device here:
 * a socat pseudo-terminal pair stands in for the line, and Mono's SerialPort.Open sets DTR/RTS
 * with ioctls that a pty refuses with ENOTTY. Loaded with LD_PRELOAD, this ioctl() calls the
 * real one and, only when that fails with ENOTTY for TIOCMGET, TIOCMSET, TIOCMBIS or TIOCMBIC,
 * returns 0 (TIOCMGET storing 0: no modem line set).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}

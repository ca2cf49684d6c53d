/*
 * Stand-in for a serial port's modem lines. Mono's SerialPort.Open sets the RTS and DTR lines
 * with TIOCM* ioctls, which a Linux pseudo-terminal refuses ("Inappropriate ioctl for device"),
 * so no pseudo-terminal opens as a port. Preloaded (LD_PRELOAD), this library makes TIOCMGET,
 * TIOCMSET, TIOCMBIS and TIOCMBIC succeed when the real call fails, keeping the lines' state
 * itself, and changes nothing else.
 * Build: gcc -shared -fPIC -o serial-lines.so serial-lines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int modem_lines = TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    int *lines = va_arg(args, int *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, lines);
    if (result == 0)
        return result;

    switch (request) {
    case TIOCMGET:
        *lines = modem_lines;
        return 0;
    case TIOCMSET:
        modem_lines = *lines;
        return 0;
    case TIOCMBIS:
        modem_lines |= *lines;
        return 0;
    case TIOCMBIC:
        modem_lines &= ~*lines;
        return 0;
    }
    return result;
}

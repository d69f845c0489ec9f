/*
 * Stand-in for the modem control lines of a serial port (DTR, RTS, CTS, DSR, CD) on a
 * pseudo-terminal, which has none. Preloaded (LD_PRELOAD) into the tests so that .NET's
 * SerialPort, whose native shim calls ioctl(TIOCMBIS/TIOCMBIC/TIOCMSET/TIOCMGET), can set
 * DtrEnable/RtsEnable on the stand-in drive's pty. The lines are kept per process in one word.
 * Build: gcc -shared -fPIC -o libptymodem.so ptymodem.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

static int lines = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY && arg != 0 &&
        (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET || request == TIOCMGET))
    {
        /* only for terminals (a pty is one); other files keep their ENOTTY */
        struct termios t;
        if (tcgetattr(fd, &t) != 0)
        {
            errno = ENOTTY;
            return -1;
        }
        int *bits = (int *)arg;
        if (request == TIOCMBIS) lines |= *bits;
        else if (request == TIOCMBIC) lines &= ~*bits;
        else if (request == TIOCMSET) lines = *bits;
        else *bits = lines;
        return 0;
    }
    return rc;
}

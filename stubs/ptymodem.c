/* Stand-in for the modem lines (DTR, RTS, ...) that a pseudo-terminal lacks, for the serial
 * stand-ins on a pty (stubs/mbus_meter.py). Mono's SerialPort.Open sets DTR and RTS with
 * ioctl(TIOCMGET/TIOCMSET) and fails when the port refuses them, as a pty does. Loaded with
 * LD_PRELOAD, this passes every ioctl on; when a terminal refuses a modem-line request, it keeps
 * the lines in a word of its own instead. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    int *value = va_arg(args, int *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, value);
    int error = errno;
    if (result == -1 && (error == ENOTTY || error == EINVAL) && isatty(fd))
    {
        switch (request)
        {
        case TIOCMGET: *value = lines; return 0;
        case TIOCMSET: lines = *value; return 0;
        case TIOCMBIS: lines |= *value; return 0;
        case TIOCMBIC: lines &= ~*value; return 0;
        }
    }
    errno = error;
    return result;
}

/* Serial-port stand-in, part 2 (part 1 is a socat pty pair, see README): a pty has no modem
 * lines, so Mono's SerialPort fails on the modem-line ioctls. Loaded with LD_PRELOAD, this shim
 * passes every ioctl on, and answers TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC itself where the device
 * refuses them, keeping the lines' state per file descriptor. Built by TelsaLia.csproj as
 * libserialshim.so. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

static int lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (real_ioctl == NULL) real_ioctl = dlsym(RTLD_NEXT, "ioctl");
    int ret = real_ioctl(fd, request, arg);
    if (ret == 0 || fd < 0 || fd >= 1024 || (errno != ENOTTY && errno != EINVAL)) return ret;
    int *bits = arg;
    switch (request)
    {
    case TIOCMGET: *bits = lines[fd]; return 0;
    case TIOCMSET: lines[fd] = *bits; return 0;
    case TIOCMBIS: lines[fd] |= *bits; return 0;
    case TIOCMBIC: lines[fd] &= ~*bits; return 0;
    default: return ret;
    }
}

/* Stand-in plumbing, not project code: an LD_PRELOAD shim for tests on Linux.
 * Mono's SerialPort sets and reads the modem lines (DTR/RTS) with ioctl when it opens a port;
 * a pseudo-terminal has no modem lines, so the kernel answers ENOTTY/EINVAL and Open throws.
 * This shim lets those modem-line ioctls succeed on any fd (reporting no lines set), so the
 * program's code can open the slave side of a pty that a stand-in device in stubs/Serial serves.
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rc;
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return rc;
}

/*
 * Stand-in for M-Bus meters on a serial line: lets Mono's SerialPort open a pseudo-terminal.
 * A pty has no modem lines and cannot keep the parity bit, so Mono's Open fails there. Loaded
 * with LD_PRELOAD, this library turns exactly those failures into success: the modem-line
 * ioctls (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) that fail with ENOTTY, and tcsetattr failing
 * with EINVAL. Every other call goes through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    int modem = request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC;
    if (result < 0 && modem && (errno == ENOTTY || errno == EINVAL))
    {
        if (request == TIOCMGET && arg) *(int *)arg = 0;
        return 0;
    }
    return result;
}

int tcsetattr(int fd, int optional_actions, const struct termios *termios_p)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    if (!real_tcsetattr) real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");

    int result = real_tcsetattr(fd, optional_actions, termios_p);
    if (result < 0 && errno == EINVAL) return 0;
    return result;
}

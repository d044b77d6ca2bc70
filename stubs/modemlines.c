/*
 * Stand-in for a serial port's modem lines, for pseudo-terminals (socat links), which have none.
 * Mono's SerialPort.Open reads the lines with ioctl TIOCMGET and fails where the device answers
 * ENOTTY. Preloaded (LD_PRELOAD), this ioctl answers TIOCMGET there with no line set and hands
 * every other call to the real ioctl.
 * Build: gcc -shared -fPIC -o libmodemlines.so modemlines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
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
    if (!real_ioctl)
    {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && request == TIOCMGET)
    {
        *(int *)arg = 0;
        return 0;
    }
    return result;
}

/*
 * Stand-in for the modem lines of a null-modem cable, loaded with LD_PRELOAD.
 * Mono's SerialPort.Open sets DTR and RTS, which a pseudo-terminal refuses with ENOTTY
 * ("Inappropriate ioctl for device"). Where the device refuses them, the four modem-line
 * ioctls succeed here as on a cable without modem lines. A pseudo-terminal has no parity or
 * character size either: it keeps CS8, and glibc's tcsetattr reports that as EINVAL once the line
 * has been set before, so a second SerialPort.Open fails; where only those bits differ, it succeeds.
 * Every other call is left as it is.
 * Build: cc -shared -fPIC -o stubs/nullmodem.so stubs/nullmodem.c -ldl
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
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *)) dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *) arg = 0;
        return 0;
    }
    return result;
}

int tcsetattr(int fd, int actions, const struct termios *termios)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    struct termios line;
    int result;

    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *)) dlsym(RTLD_NEXT, "tcsetattr");
    result = real_tcsetattr(fd, actions, termios);
    if (result == -1 && errno == EINVAL && tcgetattr(fd, &line) == 0
        && (line.c_cflag & ~(CSIZE | PARENB)) == (termios->c_cflag & ~(CSIZE | PARENB)))
        return 0;
    return result;
}

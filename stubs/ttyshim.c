/* Stand-in for the modem lines of a real serial cable. Loaded with LD_PRELOAD (see stubs/sim.sh):
 * Mono's SerialPort sets and reads DTR/RTS with TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC, which a
 * pseudo-terminal refuses. On a pty these requests are answered here from a per-descriptor line
 * state; every other ioctl, and every other descriptor, goes to the C library unchanged.
 * Build: gcc -shared -fPIC -O2 -o bin/ttyshim.so stubs/ttyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define MAX_FD 4096
/* Lines a connected cable shows until the program sets its own. */
static int lines[MAX_FD];
static char touched[MAX_FD];

static int is_pty(int fd)
{
    struct stat st;
    if (fd < 0 || fd >= MAX_FD || fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
        return 0;
    /* Unix98 pty slaves (/dev/pts/N) use majors 136-143. */
    return major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) && is_pty(fd))
    {
        int *bits = (int *)arg;
        if (!touched[fd])
        {
            lines[fd] = TIOCM_DSR | TIOCM_CTS | TIOCM_CAR;
            touched[fd] = 1;
        }
        switch (request)
        {
        case TIOCMGET: *bits = lines[fd]; break;
        case TIOCMSET: lines[fd] = *bits; break;
        case TIOCMBIS: lines[fd] |= *bits; break;
        case TIOCMBIC: lines[fd] &= ~*bits; break;
        }
        return 0;
    }
    return real_ioctl(fd, request, arg);
}

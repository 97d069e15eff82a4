/* Stand-in: modem lines for pseudo-terminals (test-only LD_PRELOAD library).
 *
 * A Linux pseudo-terminal has no modem lines: TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC answer
 * ENOTTY, and Mono's SerialPort.Open fails with "Inappropriate ioctl for device". This library
 * wraps ioctl(): when one of these calls fails on a pseudo-terminal slave, it answers instead.
 * TIOCMGET gives the lines the stand-in sets (CTS, DSR, CD, RI) plus DTR and RTS as last set
 * through this fd. The stand-in sets its lines in the file $PTYSHIM_DIR/pts<N> (default dir
 * /tmp/ptyshim; N = the slave's number), as words "CTS DSR CD RI"; no file = CTS DSR CD.
 * Everything else goes to the real ioctl.
 *
 * Build: make (or gcc -shared -fPIC -o libptyshim.so ptyshim.c -ldl)
 * Use:   LD_PRELOAD=/path/to/libptyshim.so mono program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define MAX_FD 4096

static int (*real_ioctl)(int, unsigned long, ...);
static struct { dev_t dev; int lines; } fds[MAX_FD];

/* Number N of /dev/pts/N, or -1 if fd is not a pseudo-terminal slave (majors 136-143). */
static int pts_number(int fd, dev_t *dev)
{
  struct stat st;
  if (fd < 0 || fd >= MAX_FD || fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
    return -1;
  if (major(st.st_rdev) < 136 || major(st.st_rdev) > 143)
    return -1;
  *dev = st.st_rdev;
  return (int)((major(st.st_rdev) - 136) * 256 + minor(st.st_rdev));
}

/* Lines driven by the far end, from the stand-in's state file. */
static int far_lines(int n)
{
  char path[512], buf[64];
  const char *dir = getenv("PTYSHIM_DIR");
  snprintf(path, sizeof path, "%s/pts%d", dir && *dir ? dir : "/tmp/ptyshim", n);
  FILE *f = fopen(path, "r");
  if (!f)
    return TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
  size_t len = fread(buf, 1, sizeof buf - 1, f);
  fclose(f);
  buf[len] = 0;
  return (strstr(buf, "CTS") ? TIOCM_CTS : 0) | (strstr(buf, "DSR") ? TIOCM_DSR : 0)
    | (strstr(buf, "CD") ? TIOCM_CD : 0) | (strstr(buf, "RI") ? TIOCM_RI : 0);
}

int ioctl(int fd, unsigned long req, ...)
{
  va_list ap;
  va_start(ap, req);
  void *arg = va_arg(ap, void *);
  va_end(ap);
  if (!real_ioctl)
    real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
  int rc = real_ioctl(fd, req, arg);
  if (rc == 0 || (errno != ENOTTY && errno != EINVAL) || arg == NULL
      || (req != TIOCMGET && req != TIOCMSET && req != TIOCMBIS && req != TIOCMBIC))
    return rc;
  dev_t dev;
  int n = pts_number(fd, &dev);
  if (n < 0)
    return rc;
  if (fds[fd].dev != dev)
  {
    /* A new tty on this fd: DTR and RTS up, as the kernel raises them on open. */
    fds[fd].dev = dev;
    fds[fd].lines = TIOCM_DTR | TIOCM_RTS;
  }
  int *v = (int *)arg, own = TIOCM_DTR | TIOCM_RTS;
  switch (req)
  {
    case TIOCMGET: *v = (fds[fd].lines & own) | far_lines(n); break;
    case TIOCMSET: fds[fd].lines = *v & own; break;
    case TIOCMBIS: fds[fd].lines |= *v & own; break;
    case TIOCMBIC: fds[fd].lines &= ~(*v & own); break;
  }
  errno = 0;
  return 0;
}

/*
 * Stand-in for a serial line's modem-control lines (DTR, RTS, CTS, DSR, CD), loaded with
 * LD_PRELOAD. Mono's SerialPort.Open sets DTR and RTS through these ioctls, which a
 * pseudo-terminal refuses; where the real call fails, TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC
 * are answered from one set of lines kept here, as a serial line with a device on it would.
 * Every other call goes to the real ioctl untouched.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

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
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result != -1)
		return result;

	switch (request) {
	case TIOCMGET:
		*(int *)arg = lines;
		return 0;
	case TIOCMSET:
		lines = *(int *)arg;
		return 0;
	case TIOCMBIS:
		lines |= *(int *)arg;
		return 0;
	case TIOCMBIC:
		lines &= ~*(int *)arg;
		return 0;
	}
	return result;
}

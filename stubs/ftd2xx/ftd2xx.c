/* Replaces the FTDI D2XX driver library (libftd2xx), which cannot be had here. It exports the FT_* calls the
   program makes; its one "USB device" is a TCP link to the device stand-in on 127.0.0.1:$LDD_USB_PORT
   (no variable -> no device). Handles are pointers, status 0 = FT_OK. */
#include <stdlib.h>
#include <unistd.h>
#include <poll.h>
#include <time.h>
#include <sys/socket.h>
#include <netinet/in.h>
#include <netinet/tcp.h>

typedef unsigned int DWORD;
typedef struct { int fd; DWORD baud, rto; } Dev;
enum { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR };

static int Port(void) { const char *p = getenv("LDD_USB_PORT"); return p ? atoi(p) : 0; }

DWORD FT_CreateDeviceInfoList(DWORD *n) { *n = Port() > 0; return FT_OK; }

DWORD FT_Open(int i, void **h)
{
    struct sockaddr_in a = { 0 };
    int fd, one = 1;
    if (i != 0 || Port() <= 0) return FT_DEVICE_NOT_FOUND;
    a.sin_family = AF_INET;
    a.sin_port = htons(Port());
    a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0 || connect(fd, (struct sockaddr *)&a, sizeof a)) { if (fd >= 0) close(fd); return FT_DEVICE_NOT_OPENED; }
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    Dev *d = calloc(1, sizeof *d);
    d->fd = fd;
    d->rto = 1000;
    *h = d;
    return FT_OK;
}

DWORD FT_SetBaudRate(void *h, DWORD b) { if (!h) return FT_INVALID_HANDLE; ((Dev *)h)->baud = b; return FT_OK; }

DWORD FT_SetTimeouts(void *h, DWORD r, DWORD w) { if (!h) return FT_INVALID_HANDLE; ((Dev *)h)->rto = r; return FT_OK; }

DWORD FT_Purge(void *h, DWORD mask)   /* 1 = receive buffer */
{
    char b[256];
    if (!h) return FT_INVALID_HANDLE;
    if (mask & 1) while (recv(((Dev *)h)->fd, b, sizeof b, MSG_DONTWAIT) > 0) {}
    return FT_OK;
}

DWORD FT_Write(void *h, unsigned char *b, DWORD n, DWORD *w)
{
    ssize_t r;
    *w = 0;
    if (!h) return FT_INVALID_HANDLE;
    r = send(((Dev *)h)->fd, b, n, MSG_NOSIGNAL);
    if (r < 0) return FT_IO_ERROR;
    *w = (DWORD)r;
    return FT_OK;
}

static long long Ms(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec * 1000LL + t.tv_nsec / 1000000; }

/* Waits up to the read time-out for n bytes; fewer on time-out; a closed link is an I/O error */
DWORD FT_Read(void *h, unsigned char *b, DWORD n, DWORD *got)
{
    Dev *d = h;
    long long end = Ms() + (d ? d->rto : 0), left;
    *got = 0;
    if (!d) return FT_INVALID_HANDLE;
    while (*got < n && (left = end - Ms()) >= 0)
    {
        struct pollfd p = { d->fd, POLLIN, 0 };
        if (poll(&p, 1, (int)left) <= 0) break;
        ssize_t r = recv(d->fd, b + *got, n - *got, 0);
        if (r <= 0) return FT_IO_ERROR;
        *got += (DWORD)r;
    }
    return FT_OK;
}

DWORD FT_ResetPort(void *h) { return h ? FT_OK : FT_INVALID_HANDLE; }

DWORD FT_Close(void *h)
{
    if (!h) return FT_INVALID_HANDLE;
    close(((Dev *)h)->fd);
    free(h);
    return FT_OK;
}

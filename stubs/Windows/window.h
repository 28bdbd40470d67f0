/* Part of the stand-in for Windows' windows, which this machine lacks: a window is a Unix-domain
 * socket named by its title, in the folder that WINAPI_WINDOWS names, else the temp folder. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/socket.h>
#include <sys/un.h>

#define WM_COPYDATA 0x004A

/* What SendMessage writes to a window ahead of the cbData bytes; the window answers an int. */
struct message { unsigned message; intptr_t dwData; int cbData; };

static struct sockaddr_un window_address(const char *title)
{
    struct sockaddr_un address = { .sun_family = AF_UNIX };
    const char *folder = getenv("WINAPI_WINDOWS");
    if (!folder) folder = getenv("TMPDIR");
    snprintf(address.sun_path, sizeof address.sun_path, "%s/%s", folder ? folder : "/tmp", title);
    return address;
}

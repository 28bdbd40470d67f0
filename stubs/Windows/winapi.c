/* Stand-in for the calls the add-ins import from user32.dll (FindWindow, SendMessage with
 * WM_COPYDATA) and shell32.dll (ShellExecute), which this machine lacks; Mono maps both names to
 * this library by dllmap.config. Windows are sockets, as window.h says. */
#include <string.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>
#include "window.h"

typedef struct { intptr_t dwData; int cbData; void *lpData; } COPYDATASTRUCT;

/* A window handle is an index into the titles found so far, plus one. */
static char *titles[64];
static int title_count;

intptr_t FindWindow(const char *class_name, const char *title)
{
    struct sockaddr_un address = window_address(title);
    struct stat info;
    if (stat(address.sun_path, &info) != 0 || !S_ISSOCK(info.st_mode)) return 0;
    for (int i = 0; i < title_count; i++)
        if (strcmp(titles[i], title) == 0) return i + 1;
    if (title_count == 64) return 0;
    titles[title_count] = strdup(title);
    return ++title_count;
}

/* Hands the bytes to the window and returns its answer once it has handled them; 0 on failure. */
int SendMessage(intptr_t window, unsigned message, int wParam, COPYDATASTRUCT *data)
{
    int answer = 0;
    if (window < 1 || window > title_count || message != WM_COPYDATA) return 0;
    struct sockaddr_un address = window_address(titles[window - 1]);
    struct message header = { message, data->dwData, data->cbData };
    int connection = socket(AF_UNIX, SOCK_STREAM, 0);
    if (connect(connection, (struct sockaddr *)&address, sizeof address) == 0
        && write(connection, &header, sizeof header) == sizeof header
        && write(connection, data->lpData, data->cbData) == data->cbData)
        recv(connection, &answer, sizeof answer, MSG_WAITALL);
    close(connection);
    return answer;
}

/* Starts the file with its parameters (as one argument) and does not wait for it: above 32 when
 * started, 2 (file not found) when the file can't be run. */
intptr_t ShellExecute(intptr_t window, const char *operation, const char *file, const char *parameters,
                      const char *directory, int show)
{
    if (access(file, X_OK) != 0) return 2;
    pid_t child = fork();
    if (child == 0)
    {
        /* The grandchild runs the file, so that no zombie is left behind. */
        if (fork() == 0)
        {
            if (directory && chdir(directory) != 0) _exit(127);
            execl(file, file, parameters, (char *)NULL);
        }
        _exit(127);
    }
    waitpid(child, NULL, 0);
    return 42;
}

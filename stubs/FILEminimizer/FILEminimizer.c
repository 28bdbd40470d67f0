/* Stand-in for FILEminimizer.exe, which this machine lacks: started with /SHELL it opens the window
 * TDGPPTCopyDataForm, takes one WM_COPYDATA, prints the bytes it got as one line, records them in
 * <this program>.copydata, answers 1, closes the window and exits. */
#include <string.h>
#include <unistd.h>
#include "../Windows/window.h"

int main(int argc, char **argv)
{
    if (argc < 2 || strcmp(argv[1], "/SHELL") != 0) return 0;
    /* The window is made under another name and then renamed, so that it accepts once found. */
    struct sockaddr_un address = window_address("TDGPPTCopyDataForm"), opening = address;
    snprintf(opening.sun_path, sizeof opening.sun_path, "%s.%d", address.sun_path, (int)getpid());
    int window = socket(AF_UNIX, SOCK_STREAM, 0);
    if (bind(window, (struct sockaddr *)&opening, sizeof opening) || listen(window, 8)
        || rename(opening.sun_path, address.sun_path))
    {
        perror("FILEminimizer");
        return 1;
    }
    for (;;)
    {
        int peer = accept(window, NULL, NULL);
        struct message header;
        char *bytes;
        if (recv(peer, &header, sizeof header, MSG_WAITALL) != sizeof header || header.message != WM_COPYDATA
            || !(bytes = malloc(header.cbData + 1)) || recv(peer, bytes, header.cbData, MSG_WAITALL) != header.cbData)
        {
            close(peer);
            continue;
        }
        printf("FILEminimizer received: %.*s\n", header.cbData, bytes);
        fflush(stdout);
        char record[4096];
        snprintf(record, sizeof record, "%s.copydata", argv[0]);
        FILE *file = fopen(record, "wb");
        fwrite(bytes, 1, header.cbData, file);
        fclose(file);
        int answer = 1;
        write(peer, &answer, sizeof answer);
        close(peer);
        break;
    }
    unlink(address.sun_path);
    return 0;
}

/* Stand-in for the headset server (xrostellalinkserver) and SteamVR (vrmonitor): a program with
   that name that runs until it is killed or its parent ends. */
#include <signal.h>
#include <stdio.h>
#include <sys/prctl.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    (void)argc;
    pid_t parent = getppid();
    prctl(PR_SET_PDEATHSIG, SIGTERM);
    fprintf(stderr, "[%s] started, pid %d\n", argv[0], (int)getpid());
    while (getppid() == parent) sleep(1);
    return 0;
}

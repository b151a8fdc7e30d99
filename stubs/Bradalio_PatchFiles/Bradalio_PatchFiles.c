/* Stand-in for the gateway's patch program: a native executable (so it is seen by its name while it runs) that
   writes Bradalio_PatchVersion.ini with its version beside itself, as the patch does when it ends. */
#include <libgen.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define PATCH_VERSION "1.0.0.1"

int main(void)
{
    char exe[4096], ini[4200];
    ssize_t n = readlink("/proc/self/exe", exe, sizeof exe - 1);
    FILE *f;

    if (n < 0) return 1;
    exe[n] = 0;
    snprintf(ini, sizeof ini, "%s/Bradalio_PatchVersion.ini", dirname(exe));
    sleep(1);
    f = fopen(ini, "w");
    if (!f) return 1;
    fprintf(f, "[게이트웨이]\r\n버전=%s\r\n", PATCH_VERSION);
    fclose(f);
    return 0;
}

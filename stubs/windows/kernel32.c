/* Stand-in for kernel32.dll off Windows: only GetSystemDefaultLCID, the one call the checkers make
   that Mono lacks. The system locale's LCID comes from the environment variable SYSTEM_LCID
   (decimal: 1033 en-US, 2057 en-GB, 1031 de-DE); unset, it gives 0, which names no culture. */
#include <stdlib.h>

int GetSystemDefaultLCID(void)
{
    const char *lcid = getenv("SYSTEM_LCID");
    return lcid ? atoi(lcid) : 0;
}

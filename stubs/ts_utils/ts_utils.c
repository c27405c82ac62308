/*
 * Stand-in for ts_utils.dll, the floating licence library that Security/LicenseManager.cs calls.
 * It always refuses: every request (1 acquire, 2 heartbeat, 3 release) answers non-zero, so the
 * program runs in standard mode.
 *
 * Linux (tests under Mono): gcc -shared -fPIC -o libts_utils.so ts_utils.c
 * Windows:                  cl /LD ts_utils.c   (gives ts_utils.dll, placed beside UnifiedGUI.exe)
 */
#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT
#endif

EXPORT int ts_utils(int type)
{
    (void)type;
    return 1;
}

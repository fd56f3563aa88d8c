/*
 * Stand-in for the Win32 calls PEMSCommon makes to set the clock and to log off, restart or
 * power off (kernel32.dll, advapi32.dll and user32.dll). Setting the clock and switching the
 * machine off are the operating system's work: nothing here touches them. Each call appends one
 * line with the values it received to the file named by PEMS_WIN32_LOG, and answers success.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct {
    uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

/* TokPriv1Luid as PEMSCommon lays it out, with Pack = 1. */
typedef struct __attribute__((packed)) {
    int32_t Count;
    int64_t Luid;
    int32_t Attr;
} TOKPRIV1LUID;

static void record(const char *format, ...)
{
    const char *path = getenv("PEMS_WIN32_LOG");
    FILE *f = path ? fopen(path, "a") : NULL;
    va_list args;
    if (!f)
        return;
    va_start(args, format);
    vfprintf(f, format, args);
    va_end(args);
    fputc('\n', f);
    fclose(f);
}

int SetLocalTime(const SYSTEMTIME *st)
{
    record("SetLocalTime %u %u %u %u %u %u %u %u", st->wYear, st->wMonth, st->wDayOfWeek, st->wDay,
           st->wHour, st->wMinute, st->wSecond, st->wMilliseconds);
    return 1;
}

void *GetCurrentProcess(void)
{
    record("GetCurrentProcess");
    return (void *)(intptr_t)-1;
}

int OpenProcessToken(void *process, int access, void **token)
{
    record("OpenProcessToken %d", access);
    *token = (void *)(intptr_t)1;
    return 1;
}

int LookupPrivilegeValueA(const char *host, const char *name, int64_t *luid)
{
    record("LookupPrivilegeValue %s", name);
    *luid = 19;
    return 1;
}

int LookupPrivilegeValue(const char *host, const char *name, int64_t *luid)
{
    return LookupPrivilegeValueA(host, name, luid);
}

int AdjustTokenPrivileges(void *token, int disableAll, const TOKPRIV1LUID *state, int length,
                          void *previous, void *returnLength)
{
    record("AdjustTokenPrivileges %d %lld %d", state->Count, (long long)state->Luid, state->Attr);
    return 1;
}

int ExitWindowsEx(int flags, int reason)
{
    record("ExitWindowsEx %d", flags);
    return 1;
}

int CloseHandle(void *handle)
{
    record("CloseHandle %d", (int)(intptr_t)handle);
    return 1;
}

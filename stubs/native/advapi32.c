/* 替身：advapi32.dll。只实现 Win32.DoExitWindows 调用的提权函数：这里没有令牌与特权，一律答成功。 */
#include <stdint.h>

int OpenProcessToken(void *process, int access, void **token)
{
    *token = (void *)1;
    return 1;
}

int LookupPrivilegeValue(const char *host, const char *name, int64_t *luid)
{
    *luid = 19; /* SeShutdownPrivilege */
    return 1;
}

int AdjustTokenPrivileges(void *token, int disableAll, void *newState, int length, void *previous, void *returnLength)
{
    return 1;
}

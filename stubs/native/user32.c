/* 替身：user32.dll。ExitWindowsEx 不关任何东西，只把请求的标志追加记录到环境变量 EXITWINDOWS_RECORD 指定的文件
 * （缺省 /tmp/sollevo-exitwindows.log），每次一行："ExitWindowsEx flags=0x08 reason=0x00000000"。 */
#include <stdio.h>
#include <stdlib.h>

int ExitWindowsEx(unsigned int flags, unsigned int reason)
{
    const char *path = getenv("EXITWINDOWS_RECORD");
    FILE *file = fopen(path ? path : "/tmp/sollevo-exitwindows.log", "a");
    if (!file)
    {
        return 0;
    }
    fprintf(file, "ExitWindowsEx flags=0x%02X reason=0x%08X\n", flags, reason);
    fclose(file);
    return 1;
}

/* 替身：tools/iocontrolcmos.exe（厂商的 CMOS 命令行工具），与 WinIo64 替身共用同一个 CMOS 文件（见 cmos.h）。
 *   iocontrolcmos -r b0 0x05        打印 "b0 0x05 = <十进制值>"
 *   iocontrolcmos -w b0 0x05 0x18   写入后打印 "SUCCESS" */
#include <string.h>
#include "cmos.h"

int main(int argc, char **argv)
{
    if (argc < 4 || (strcmp(argv[2], "b0") != 0 && strcmp(argv[2], "b1") != 0))
    {
        printf("FAIL: iocontrolcmos -r|-w b0|b1 <index> [value]\n");
        return 1;
    }
    int bank = argv[2][1] - '0';
    int index = (int)strtol(argv[3], NULL, 16);
    if (strcmp(argv[1], "-r") == 0)
    {
        printf("%s %s = %d\n", argv[2], argv[3], cmos_read(bank, index));
        return 0;
    }
    if (strcmp(argv[1], "-w") == 0 && argc > 4 && cmos_write(bank, index, (int)strtol(argv[4], NULL, 16)))
    {
        printf("SUCCESS\n");
        return 0;
    }
    printf("FAIL\n");
    return 1;
}

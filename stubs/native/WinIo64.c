/* 替身：WinIo64.dll（端口读写驱动）。只实现 SOLLEVO.RTC 调用的四个函数，且只认 CMOS 的端口：
 * 0x70/0x72 写入要访问的字节序号，0x71/0x73 读写该字节；字节保存在文件里（见 cmos.h）。 */
#include <stdint.h>
#include "cmos.h"

static int selected[2];

int InitializeWinIo(void)
{
    return 1;
}

void ShutdownWinIo(void)
{
}

int GetPortVal(intptr_t port, int *value, unsigned char size)
{
    if (port != 0x71 && port != 0x73)
    {
        return 0;
    }
    int bank = port == 0x73;
    *value = cmos_read(bank, selected[bank]);
    return 1;
}

int SetPortVal(uint32_t port, intptr_t value, unsigned char size)
{
    switch (port)
    {
    case 0x70:
    case 0x72:
        selected[port == 0x72] = (int)value & 0x7F;
        return 1;
    case 0x71:
    case 0x73:
        return cmos_write(port == 0x73, selected[port == 0x73], (int)value & 0xFF);
    default:
        return 0;
    }
}

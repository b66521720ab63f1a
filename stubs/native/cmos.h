/* 替身共用：CMOS 的两个存储体（bank 0：端口 0x70/0x71，bank 1：端口 0x72/0x73），各 128 字节，
 * 保存在环境变量 CMOS_FILE 指定的文件里（缺省 /tmp/sollevo-cmos.bin），一个进程写下的闹钟下一个进程能读到。 */
#include <stdio.h>
#include <stdlib.h>

static const char *cmos_path(void)
{
    const char *path = getenv("CMOS_FILE");
    return path ? path : "/tmp/sollevo-cmos.bin";
}

static int cmos_read(int bank, int index)
{
    unsigned char value = 0;
    FILE *file = fopen(cmos_path(), "rb");
    if (file)
    {
        fseek(file, bank * 128 + (index & 0x7F), SEEK_SET);
        if (fread(&value, 1, 1, file) != 1)
        {
            value = 0;
        }
        fclose(file);
    }
    return value;
}

static int cmos_write(int bank, int index, int value)
{
    unsigned char bytes[256] = { 0 };
    FILE *file = fopen(cmos_path(), "rb");
    if (file)
    {
        if (fread(bytes, 1, sizeof bytes, file) == 0)
        {
            bytes[0] = 0;
        }
        fclose(file);
    }
    bytes[bank * 128 + (index & 0x7F)] = (unsigned char)value;
    file = fopen(cmos_path(), "wb");
    if (!file)
    {
        return 0;
    }
    fwrite(bytes, 1, sizeof bytes, file);
    fclose(file);
    return 1;
}

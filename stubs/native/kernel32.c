/* 替身：kernel32.dll 中本项目调用的函数（经 Dss.Business.dll.config 与 Win.AppConfig.dll.config 的 dllmap 找到）。
 * GetPrivateProfileStringW / WritePrivateProfileStringW 真实读写 INI 文件：节名与键名不分大小写，已有的值就地替换，
 * 缺少的节或键补上；带 BOM 的 UTF-16LE 文件按 UTF-16LE 读写，其余按 UTF-8 纯文本读写。GetCurrentProcess 返回伪句柄。 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar;

typedef struct
{
    wchar *text;
    size_t length;
    int unicode;
} Ini;

typedef struct
{
    int found;
    size_t sectionEnd;
    size_t lineStart, lineEnd;
    size_t valueStart, valueEnd;
} Match;

void *GetCurrentProcess(void)
{
    return (void *)(intptr_t)-1;
}

static size_t wide_length(const wchar *text)
{
    size_t length = 0;
    while (text[length])
    {
        length++;
    }
    return length;
}

static char *to_utf8(const wchar *text, size_t length, size_t *outLength)
{
    char *out = malloc(length * 3 + 1);
    size_t o = 0;
    for (size_t i = 0; i < length; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        }
        if (c < 0x80)
        {
            out[o++] = (char)c;
        }
        else if (c < 0x800)
        {
            out[o++] = (char)(0xC0 | c >> 6);
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            out[o++] = (char)(0xE0 | c >> 12);
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            out[o++] = (char)(0xF0 | c >> 18);
            out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
    if (outLength)
    {
        *outLength = o;
    }
    return out;
}

static wchar *from_utf8(const unsigned char *bytes, size_t count, size_t *outLength)
{
    wchar *out = malloc((count + 1) * sizeof(wchar));
    size_t o = 0;
    for (size_t i = 0; i < count;)
    {
        uint32_t c = bytes[i++];
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more == 3 ? 0x07 : more == 2 ? 0x0F : more == 1 ? 0x1F : 0xFF;
        while (more-- > 0 && i < count)
        {
            c = c << 6 | (bytes[i++] & 0x3F);
        }
        if (c >= 0x10000)
        {
            c -= 0x10000;
            out[o++] = (wchar)(0xD800 + (c >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        out[o++] = (wchar)c;
    }
    *outLength = o;
    return out;
}

static int load(const wchar *file, Ini *ini)
{
    char *path = to_utf8(file, wide_length(file), NULL);
    FILE *stream = fopen(path, "rb");
    free(path);
    ini->text = NULL;
    ini->length = 0;
    ini->unicode = 0;
    if (!stream)
    {
        return 0;
    }
    fseek(stream, 0, SEEK_END);
    size_t count = (size_t)ftell(stream);
    fseek(stream, 0, SEEK_SET);
    unsigned char *bytes = malloc(count + 2);
    count = fread(bytes, 1, count, stream);
    fclose(stream);
    if (count >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE)
    {
        ini->unicode = 1;
        ini->length = (count - 2) / 2;
        ini->text = malloc((ini->length + 1) * sizeof(wchar));
        memcpy(ini->text, bytes + 2, ini->length * sizeof(wchar));
    }
    else
    {
        size_t skip = count >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF ? 3 : 0;
        ini->text = from_utf8(bytes + skip, count - skip, &ini->length);
    }
    free(bytes);
    return 1;
}

static int save(const wchar *file, const Ini *ini)
{
    char *path = to_utf8(file, wide_length(file), NULL);
    FILE *stream = fopen(path, "wb");
    free(path);
    if (!stream)
    {
        return 0;
    }
    if (ini->unicode)
    {
        fwrite("\xFF\xFE", 1, 2, stream);
        fwrite(ini->text, sizeof(wchar), ini->length, stream);
    }
    else
    {
        size_t count;
        char *bytes = to_utf8(ini->text, ini->length, &count);
        fwrite(bytes, 1, count, stream);
        free(bytes);
    }
    fclose(stream);
    return 1;
}

static void trim(const wchar *text, size_t *start, size_t *end)
{
    while (*start < *end && (text[*start] == ' ' || text[*start] == '\t'))
    {
        (*start)++;
    }
    while (*end > *start && (text[*end - 1] == ' ' || text[*end - 1] == '\t' || text[*end - 1] == '\r'))
    {
        (*end)--;
    }
}

static int same_name(const wchar *text, size_t length, const wchar *name)
{
    if (wide_length(name) != length)
    {
        return 0;
    }
    for (size_t i = 0; i < length; i++)
    {
        wchar a = text[i] >= 'A' && text[i] <= 'Z' ? text[i] + 32 : text[i];
        wchar b = name[i] >= 'A' && name[i] <= 'Z' ? name[i] + 32 : name[i];
        if (a != b)
        {
            return 0;
        }
    }
    return 1;
}

/* 找节与键：found 时给出整行与值的位置；节存在时 sectionEnd 是该节最后一个非空行之后的位置，否则为 SIZE_MAX */
static Match find(const Ini *ini, const wchar *section, const wchar *key)
{
    Match match = { 0, SIZE_MAX, 0, 0, 0, 0 };
    const wchar *text = ini->text;
    int inSection = 0;
    for (size_t position = 0; position < ini->length;)
    {
        size_t end = position;
        while (end < ini->length && text[end] != '\n')
        {
            end++;
        }
        size_t next = end < ini->length ? end + 1 : end;
        size_t start = position;
        trim(text, &start, &end);
        if (start < end && text[start] == '[')
        {
            if (inSection)
            {
                break;
            }
            size_t nameStart = start + 1, nameEnd = text[end - 1] == ']' ? end - 1 : end;
            trim(text, &nameStart, &nameEnd);
            inSection = same_name(text + nameStart, nameEnd - nameStart, section);
            if (inSection)
            {
                match.sectionEnd = next;
            }
        }
        else if (inSection && start < end)
        {
            match.sectionEnd = next;
            size_t equal = start;
            while (equal < end && text[equal] != '=')
            {
                equal++;
            }
            size_t keyEnd = equal;
            trim(text, &start, &keyEnd);
            if (equal < end && same_name(text + start, keyEnd - start, key))
            {
                match.found = 1;
                match.lineStart = start;
                match.lineEnd = end;
                match.valueStart = equal + 1;
                match.valueEnd = end;
                trim(text, &match.valueStart, &match.valueEnd);
                return match;
            }
        }
        position = next;
    }
    return match;
}

uint32_t GetPrivateProfileStringW(const wchar *section, const wchar *key, const wchar *defaultValue,
                                  wchar *buffer, uint32_t size, const wchar *file)
{
    static const wchar empty[1] = { 0 };
    Ini ini;
    const wchar *value = defaultValue ? defaultValue : empty;
    size_t length = wide_length(value);
    if (section && key && load(file, &ini))
    {
        Match match = find(&ini, section, key);
        if (match.found)
        {
            value = ini.text + match.valueStart;
            length = match.valueEnd - match.valueStart;
        }
    }
    else
    {
        ini.text = NULL;
    }
    if (size == 0)
    {
        free(ini.text);
        return 0;
    }
    if (length > size - 1)
    {
        length = size - 1;
    }
    memcpy(buffer, value, length * sizeof(wchar));
    buffer[length] = 0;
    free(ini.text);
    return (uint32_t)length;
}

static void append(wchar **out, size_t *length, const wchar *text, size_t count)
{
    memcpy(*out + *length, text, count * sizeof(wchar));
    *length += count;
}

int64_t WritePrivateProfileStringW(const wchar *section, const wchar *key, const wchar *value, const wchar *file)
{
    static const wchar newLine[2] = { '\r', '\n' }, equal[1] = { '=' }, open[1] = { '[' }, close[1] = { ']' };
    if (!section || !key || !value)
    {
        return 0;
    }
    Ini ini;
    load(file, &ini);
    Match match = find(&ini, section, key);
    size_t sectionLength = wide_length(section), keyLength = wide_length(key), valueLength = wide_length(value);
    wchar *out = malloc((ini.length + sectionLength + keyLength + valueLength + 10) * sizeof(wchar));
    size_t length = 0;
    if (match.found)
    {
        append(&out, &length, ini.text, match.lineStart);
        append(&out, &length, key, keyLength);
        append(&out, &length, equal, 1);
        append(&out, &length, value, valueLength);
        append(&out, &length, ini.text + match.lineEnd, ini.length - match.lineEnd);
    }
    else
    {
        size_t at = match.sectionEnd == SIZE_MAX ? ini.length : match.sectionEnd;
        append(&out, &length, ini.text, at);
        if (at > 0 && ini.text[at - 1] != '\n')
        {
            append(&out, &length, newLine, 2);
        }
        if (match.sectionEnd == SIZE_MAX)
        {
            append(&out, &length, open, 1);
            append(&out, &length, section, sectionLength);
            append(&out, &length, close, 1);
            append(&out, &length, newLine, 2);
        }
        append(&out, &length, key, keyLength);
        append(&out, &length, equal, 1);
        append(&out, &length, value, valueLength);
        append(&out, &length, newLine, 2);
        append(&out, &length, ini.text + at, ini.length - at);
    }
    free(ini.text);
    ini.text = out;
    ini.length = length;
    int saved = save(file, &ini);
    free(out);
    return saved;
}

/* A plain stand-in for Windows' user32.dll, which Linux lacks. It holds only MessageBox, which
   writes "caption: text" to standard error as UTF-8 in place of a dialog. */
#include <stdint.h>
#include <stdio.h>

/* Writes a NUL-terminated UTF-16 string as UTF-8. */
static void put_utf16(const uint16_t *s)
{
    while (*s)
    {
        uint32_t c = *s++;
        if (c >= 0xD800 && c < 0xDC00 && *s >= 0xDC00 && *s < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*s++ - 0xDC00);
        }
        /* The count of continuation bytes; the lead byte carries that many high bits plus one. */
        int more = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        fputc(more == 0 ? (int)c : (0xF00 >> (more + 1) & 0xFF) | (int)(c >> 6 * more), stderr);
        while (more-- > 0)
        {
            fputc(0x80 | (c >> 6 * more & 0x3F), stderr);
        }
    }
}

int MessageBox(void *owner, const uint16_t *text, const uint16_t *caption, unsigned type)
{
    (void)owner;
    (void)type;
    put_utf16(caption);
    fputs(": ", stderr);
    put_utf16(text);
    fputc('\n', stderr);
    return 1; /* IDOK */
}

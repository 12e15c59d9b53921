/* Stand-in for the Windows DLLs that FlickrEngine.dll calls (msvcrt.dll, kernel32.dll, wininet.dll),
 * so that it runs under Mono on Linux. FlickrEngine.dll.config maps each DllImport to a function here.
 * Strings are Windows' 16-bit (UTF-16) ones. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

/* msvcrt.dll: operator new, new[], delete, delete[] */
void *op_new(unsigned int size) { return malloc(size ? size : 1); }
void op_delete(void *p) { free(p); }

uint16_t *wcscpy16(uint16_t *dst, const uint16_t *src) {
    uint16_t *d = dst;
    while ((*d++ = *src++) != 0) {
    }
    return dst;
}

/* _wtoi and _wtof read the string as the C runtime reads a narrow one: its ASCII part is enough. */
static void narrow(const uint16_t *s, char *out, size_t size) {
    size_t i = 0;
    for (; i + 1 < size && s[i] != 0 && s[i] < 128; i++) {
        out[i] = (char)s[i];
    }
    out[i] = 0;
}

int _wtoi(const uint16_t *s) {
    char text[256];
    narrow(s, text, sizeof text);
    return atoi(text);
}

double _wtof(const uint16_t *s) {
    char text[256];
    narrow(s, text, sizeof text);
    return atof(text);
}

/* kernel32.dll */
void OutputDebugStringW(const uint16_t *s) {
    for (; *s != 0; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        }
        if (c < 0x80) {
            fputc((int)c, stderr);
        } else if (c < 0x800) {
            fputc(0xC0 | (c >> 6), stderr);
            fputc(0x80 | (c & 0x3F), stderr);
        } else if (c < 0x10000) {
            fputc(0xE0 | (c >> 12), stderr);
            fputc(0x80 | ((c >> 6) & 0x3F), stderr);
            fputc(0x80 | (c & 0x3F), stderr);
        } else {
            fputc(0xF0 | (c >> 18), stderr);
            fputc(0x80 | ((c >> 12) & 0x3F), stderr);
            fputc(0x80 | ((c >> 6) & 0x3F), stderr);
            fputc(0x80 | (c & 0x3F), stderr);
        }
    }
    fflush(stderr);
}

/* The id that Mono's AppDomain.GetCurrentThreadId() gives the same thread. */
unsigned int GetCurrentThreadId(void) { return (unsigned int)(uintptr_t)pthread_self(); }

/* wininet.dll: no browser runs here, so there is no session whose cookies would need dropping;
 * ending the browser session (option 42) succeeds, as on Windows. */
int InternetSetOptionW(void *internet, unsigned int option, void *buffer, unsigned int length) {
    return option == 42;
}

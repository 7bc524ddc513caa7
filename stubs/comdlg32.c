/* Stand-in for Windows' comdlg32.dll: GetOpenFileName answers with the path in the environment
   variable LOOTBEAMS_OPEN_FILE, or as a cancel (0) when it is unset. The struct is the one that
   src/NativeFileDialog.cs marshals: pointer-sized handles and UTF-16 strings. */
#include <stdint.h>
#include <stdlib.h>

typedef struct {
    int32_t lStructSize;
    void *hwndOwner, *hInstance;
    uint16_t *lpstrFilter, *lpstrCustomFilter;
    int32_t nMaxCustFilter, nFilterIndex;
    uint16_t *lpstrFile;
    int32_t nMaxFile;
    /* The rest of the struct is not read. */
} OpenFileName;

int GetOpenFileName(OpenFileName *ofn)
{
    const unsigned char *s = (const unsigned char *)getenv("LOOTBEAMS_OPEN_FILE");
    if (!s || !*s || !ofn->lpstrFile)
        return 0;
    int n = 0;
    /* UTF-8 to UTF-16; code points past the BMP become surrogate pairs. */
    while (*s && n < ofn->nMaxFile - 2) {
        uint32_t c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more)
            c &= 0x3F >> more;
        while (more-- && (*s & 0xC0) == 0x80)
            c = (c << 6) | (*s++ & 0x3F);
        if (c >= 0x10000) {
            ofn->lpstrFile[n++] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        ofn->lpstrFile[n++] = (uint16_t)c;
    }
    ofn->lpstrFile[n] = 0;
    return 1;
}

/* Stand-in for the Windows DLLs that DranoRex calls (kernel32, user32, gdi32, shell32), built as
   libWindowsHost.so and reached through the dllmap in DranoRex.dll.config. The desktop is the X
   display's root window; a bitmap is a libgdiplus bitmap, which Mono's Image.FromHbitmap takes. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/types.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define IDC_ARROW 32512
#define PixelFormat32bppRGB 0x00022009

int stub_spawn(const char *file, const char *params, const char *dir, int search, pid_t *pid);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);
int GdipBitmapSetPixel(void *bitmap, int x, int y, unsigned argb);
int GdipDisposeImage(void *image);

/* A device context: the window it reads from, or the bitmap selected into it. */
typedef struct {
    Window window;
    void *bitmap;
} dc_t;

static char dll_directory[4096];
static void *cursor = (void *)IDC_ARROW;
static int cursor_count;

/* kernel32: keeps the folder; nothing here loads DLLs from it. */
int SetDllDirectory(const char *path)
{
    snprintf(dll_directory, sizeof dll_directory, "%s", path ? path : "");
    return 1;
}

/* user32: a system cursor's handle is its id. */
void *LoadCursor(void *instance, int id)
{
    return (void *)(intptr_t)id;
}

void *SetCursor(void *new_cursor)
{
    void *previous = cursor;
    cursor = new_cursor;
    return previous;
}

/* The cursor is shown while this display counter is 0 or more. */
int ShowCursor(int show)
{
    return show ? ++cursor_count : --cursor_count;
}

static Display *display(void)
{
    static Display *x;
    if (!x)
        x = XOpenDisplay(NULL);
    return x;
}

void *GetDesktopWindow(void)
{
    return display() ? (void *)DefaultRootWindow(display()) : NULL;
}

void *GetWindowDC(void *window)
{
    dc_t *dc = calloc(1, sizeof *dc);
    dc->window = (Window)window;
    return dc;
}

int ReleaseDC(void *window, void *hdc)
{
    free(hdc);
    return 1;
}

/* gdi32 */
void *CreateCompatibleDC(void *hdc)
{
    return calloc(1, sizeof(dc_t));
}

void *CreateCompatibleBitmap(void *hdc, int width, int height)
{
    void *bitmap = NULL;
    GdipCreateBitmapFromScan0(width, height, 0, PixelFormat32bppRGB, NULL, &bitmap);
    return bitmap;
}

void *SelectObject(void *hdc, void *object)
{
    dc_t *dc = hdc;
    void *previous = dc->bitmap;
    dc->bitmap = object;
    return previous;
}

/* Copies the region of the source window into the destination's bitmap (SRCCOPY). */
int BitBlt(void *hdc, int x, int y, int width, int height, void *source_dc, int x1, int y1, unsigned rop)
{
    dc_t *dest = hdc, *source = source_dc;
    XImage *image;

    if (!display() || !dest->bitmap || !source->window)
        return 0;
    if (!(image = XGetImage(display(), source->window, x1, y1, width, height, AllPlanes, ZPixmap)))
        return 0;
    for (int row = 0; row < height; row++)
        for (int col = 0; col < width; col++)
            GdipBitmapSetPixel(dest->bitmap, x + col, y + row, 0xFF000000u | (unsigned)XGetPixel(image, col, row));
    XDestroyImage(image);
    return 1;
}

int DeleteDC(void *hdc)
{
    free(hdc);
    return 1;
}

int DeleteObject(void *object)
{
    return GdipDisposeImage(object) == 0;
}

/* shell32: starts the file without waiting; above 32 when it started, 2 when it was not found. */
void *ShellExecute(void *hwnd, const char *operation, const char *file, const char *params, const char *dir, int show)
{
    pid_t pid;
    int err = stub_spawn(file, params, dir, 1, &pid);
    return (void *)(intptr_t)(!err ? 33 : err == ENOENT ? 2 : 5);
}

/* Stand-in for the Windows DLLs that DranoRex calls (kernel32, user32, gdi32, shell32), built as
   libWindowsHost.so and reached through the dllmap in DranoRex.dll.config. */

static char dll_directory[4096];

/* kernel32: keeps the folder; nothing here loads DLLs from it. */
int SetDllDirectory(const char *path)
{
    int i = 0;
    for (; path && path[i] && i < (int)sizeof dll_directory - 1; i++)
        dll_directory[i] = path[i];
    dll_directory[i] = 0;
    return 1;
}

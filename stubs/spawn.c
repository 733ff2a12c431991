/* Part of the stand-ins for the vendor's driver DLL and the Windows DLLs: starts a program for
   ObsalinExecute and ShellExecute. */
#define _GNU_SOURCE
#include <errno.h>
#include <spawn.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

extern char **environ;

/* Starts file with params split on spaces, in the folder dir unless it is empty. A file named
   without a folder is looked up on PATH when search is set; any other relative name is taken
   from the caller's folder. Returns 0 and the child's pid, or the error that kept it from
   starting. */
int stub_spawn(const char *file, const char *params, const char *dir, int search, pid_t *pid)
{
    char path[8192], args[4096], *argv[64], *save = NULL;
    int argc = 0, err;
    posix_spawn_file_actions_t actions;

    search = search && !strchr(file, '/');
    if (search || file[0] == '/')
        snprintf(path, sizeof path, "%s", file);
    else if (getcwd(args, sizeof args))
        snprintf(path, sizeof path, "%s/%s", args, file);
    else
        return errno;
    snprintf(args, sizeof args, "%s", params ? params : "");
    argv[argc++] = path;
    for (char *arg = strtok_r(args, " ", &save); arg && argc < 63; arg = strtok_r(NULL, " ", &save))
        argv[argc++] = arg;
    argv[argc] = NULL;

    posix_spawn_file_actions_init(&actions);
    if (dir && dir[0])
        posix_spawn_file_actions_addchdir_np(&actions, dir);
    err = search ? posix_spawnp(pid, path, &actions, NULL, argv, environ)
                 : posix_spawn(pid, path, &actions, NULL, argv, environ);
    posix_spawn_file_actions_destroy(&actions);
    return err;
}

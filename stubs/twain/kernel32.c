/*
 * Stand-in for the Win32 functions TwainLib imports from kernel32.dll and user32.dll
 * (LoadLibrary, GetProcAddress, FreeLibrary, GlobalAlloc/Lock/Unlock/Free, GetMessagePos,
 * GetMessageTime). Mono reaches it through the dllmap in TwainLib.dll.config.
 *
 * LoadLibrary takes the file name after the last backslash and loads it from the folder in the
 * TWAIN_DSM_DIR setting (default: this library's own folder). A global memory handle points to a
 * small header in front of the data, so a handle is not the pointer GlobalLock gives.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define GMEM_ZEROINIT 0x40
#define HANDLE_MAGIC 0x484D454DU

typedef struct {
    uint32_t magic;
    int32_t locks;
    size_t size;
} GlobalBlock;

void *LoadLibraryW(const uint16_t *fileName)
{
    char name[256];
    size_t n = 0;
    for (const uint16_t *c = fileName; *c; c++) {
        if (*c == '\\' || *c == '/')
            n = 0;
        else if (n < sizeof(name) - 1)
            name[n++] = (char)*c;
    }
    name[n] = 0;

    char dir[1024];
    const char *setting = getenv("TWAIN_DSM_DIR");
    if (setting && *setting) {
        snprintf(dir, sizeof(dir), "%s", setting);
    } else {
        Dl_info info;
        dladdr((void *)LoadLibraryW, &info);
        snprintf(dir, sizeof(dir), "%s", info.dli_fname);
        char *slash = strrchr(dir, '/');
        if (slash)
            *slash = 0;
        else
            strcpy(dir, ".");
    }

    char path[1400];
    snprintf(path, sizeof(path), "%s/%s", dir, name);
    return dlopen(path, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, intptr_t procId)
{
    /* The data source manager exports DSM_Entry as ordinal 1. */
    if (procId == 1)
        return dlsym(module, "DSM_Entry");
    return NULL;
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}

void *GlobalAlloc(int flags, int size)
{
    if (size < 0)
        return NULL;
    GlobalBlock *block = (flags & GMEM_ZEROINIT) ? calloc(1, sizeof(GlobalBlock) + size)
                                                 : malloc(sizeof(GlobalBlock) + size);
    if (!block)
        return NULL;
    block->magic = HANDLE_MAGIC;
    block->locks = 0;
    block->size = (size_t)size;
    return block;
}

void *GlobalLock(void *handle)
{
    GlobalBlock *block = handle;
    if (!block || block->magic != HANDLE_MAGIC)
        return NULL;
    block->locks++;
    return block + 1;
}

int GlobalUnlock(void *handle)
{
    GlobalBlock *block = handle;
    if (!block || block->magic != HANDLE_MAGIC || block->locks == 0)
        return 0;
    return --block->locks > 0;
}

void *GlobalFree(void *handle)
{
    GlobalBlock *block = handle;
    if (!block)
        return NULL;
    if (block->magic != HANDLE_MAGIC)
        return handle;
    block->magic = 0;
    free(block);
    return NULL;
}

int GetMessagePos(void)
{
    return 0;
}

int GetMessageTime(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (int)(now.tv_sec * 1000 + now.tv_nsec / 1000000);
}

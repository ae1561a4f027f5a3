/*
 * A stand-in for the memory module reader's native library (MMDownloadWrapper.dll), which drives
 * a USB reader device. No device is attached here: the module's memory is read from the image
 * file named by the environment variable MM_IMAGE (for example a .zmod saved earlier).
 */
#include <stdio.h>
#include <stdlib.h>

#define MM_DATA_SIZE 0x80000

static FILE *module;

/* 0 when the module (the image file) can be opened; 1 when MM_IMAGE is unset, 2 when the file
 * cannot be opened. */
int Init_MM_FTDI(void)
{
    const char *path = getenv("MM_IMAGE");
    if (path == NULL)
        return 1;
    module = fopen(path, "rb");
    if (module == NULL)
        return 2;
    return 0;
}

/* Copies the module's first MM_DATA_SIZE bytes into data; 0 on success, 1 when the image is
 * shorter or cannot be read. */
int Download_MM(unsigned char *data)
{
    if (module == NULL || fseek(module, 0, SEEK_SET) != 0)
        return 1;
    if (fread(data, 1, MM_DATA_SIZE, module) != MM_DATA_SIZE)
        return 1;
    return 0;
}

void Cleanup_MM_FTDI(void)
{
    if (module != NULL)
        fclose(module);
    module = NULL;
}

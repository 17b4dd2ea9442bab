/*
 * Stand-in for uDiskDLL.dll, the native library of the encrypted USB disk's maker, which
 * ReadDataFromUSB and UsbDiskComNew import. The device is the file that the environment variable
 * UDISK_IMAGE names: its 512-byte blocks are the reserved area, and its password lives beside it,
 * in the same name with ".pwd". Without the variable, or without the file, there is no device.
 * BOOL is int, a drive letter one byte, strings char*, buffers byte*.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define BLOCK 512
#define LETTER 'U'

static int unlocked = 0;

static const char *image(void)
{
    const char *path = getenv("UDISK_IMAGE");
    FILE *file = path ? fopen(path, "rb") : NULL;
    if (!file)
        return NULL;
    fclose(file);
    return path;
}

static int device(char letter)
{
    return letter == LETTER && image() != NULL;
}

static FILE *open_password(const char *mode)
{
    char path[4096];
    snprintf(path, sizeof path, "%s.pwd", image());
    return fopen(path, mode);
}

int GetCDROMLetterDLL(unsigned char *letter)
{
    if (!image())
        return 0;
    *letter = LETTER;
    return 1;
}

int CheckPasswdExistDLL(char letter)
{
    FILE *file = device(letter) ? open_password("rb") : NULL;
    if (!file)
        return 0;
    fclose(file);
    return 1;
}

int CheckPasswordDLL(const char *password, char letter)
{
    char stored[256] = "";
    FILE *file = device(letter) ? open_password("rb") : NULL;
    if (!file)
        return 0;
    size_t length = fread(stored, 1, sizeof stored - 1, file);
    fclose(file);
    stored[length] = '\0';
    unlocked = strcmp(stored, password) == 0;
    return unlocked;
}

int ChangePasswordDLL(const char *oldPassword, const char *newPassword, const char *hint, char letter)
{
    if (!device(letter) || (CheckPasswdExistDLL(letter) && !CheckPasswordDLL(oldPassword, letter)))
        return 0;
    FILE *file = open_password("wb");
    if (!file)
        return 0;
    fputs(newPassword, file);
    fclose(file);
    return 1;
}

/* Copies nLength blocks from block nBeginLBA; what lies past the end of the image reads as 0. */
int ResvAreaReadDLL(char letter, unsigned int nBeginLBA, unsigned int nLength, unsigned char *buffer)
{
    FILE *file = device(letter) ? fopen(image(), "rb") : NULL;
    if (!file)
        return 0;
    memset(buffer, 0, (size_t)nLength * BLOCK);
    if (fseek(file, (long)nBeginLBA * BLOCK, SEEK_SET) == 0)
        fread(buffer, 1, (size_t)nLength * BLOCK, file);
    fclose(file);
    return 1;
}

/* Writing needs the password checked first; the text fills nLength blocks from nBeginLBA. */
int ResvAreaWriteDLL(char letter, unsigned int nBeginLBA, unsigned int nLength, const char *text)
{
    FILE *file = device(letter) && unlocked ? fopen(image(), "r+b") : NULL;
    if (!file)
        return 0;
    unsigned char *blocks = calloc(nLength, BLOCK);
    size_t length = strlen(text);
    memcpy(blocks, text, length < (size_t)nLength * BLOCK ? length : (size_t)nLength * BLOCK);
    fseek(file, (long)nBeginLBA * BLOCK, SEEK_SET);
    size_t written = fwrite(blocks, BLOCK, nLength, file);
    free(blocks);
    fclose(file);
    return written == nLength;
}

/* The user partition and the CD-ROM part are not stood in for: these only answer for the device. */
int DoSinglePartitionFormatDLL(char letter, unsigned char nWhichOne)
{
    return device(letter) && unlocked;
}

int ReOpenHandleDLL(int oc)
{
    return image() != NULL;
}

int WriteToCDROMDLL(const char *filePathName, int blockingMode, char letter, const char *pWnd)
{
    return device(letter) && unlocked;
}

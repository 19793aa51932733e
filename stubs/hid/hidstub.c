/* Stand-in for the Win32 HID calls (kernel32, setupapi, hid, user32) and one simulated LC.
 *
 * Settings (environment, read again whenever one of them changes):
 *   HIDSTUB_MODE   app | boot | none (default none): how the LC is attached.
 *   HIDSTUB_FLASH  its flash file (default lcflash.bin in the current folder). A missing file is
 *                  an application image carrying version 1.2; a new file is a new LC.
 * Resets switch the mode: app -> boot on 0x09, boot -> app on 0x08; the handles opened before die.
 *
 * Reports are 64 bytes (65 with the report id 0 first); the first byte is the command.
 * Application (PID 003f):
 *   0x01 version: reply [1] major, [2] minor, the bytes at VERSION_ADDRESS of the flash.
 *   0x09 restart into the bootloader.
 * Bootloader (PID 003c):
 *   0x02 query: reply [1] bytes per packet, [2] device family, then 9-byte regions
 *        type, address (4 LE), size in addresses (4 LE); type 0xFF ends.
 *   0x03 config [1] 0 unlock, 1 lock; 0x04 erase program memory; 0x05 program [1..4] address,
 *   [5] count, data right-aligned at the end; 0x06 program complete (locks);
 *   0x07 get data, same layout, the reply carries the data; 0x08 reset into the application.
 * Flash: program memory 0x000000-0x0001FF and config 0x300000-0x300007, one byte per address. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PROGRAM_SIZE 0x200
#define CONFIG_ADDRESS 0x300000
#define CONFIG_SIZE 8
#define VERSION_ADDRESS 0x1F0
#define PACKET_BYTES 56

enum { NONE, APP, BOOT };
static const char *paths[] = {
    "\\\\?\\hid#vid_046d&pid_c077#7&2f4e1a3b&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}",
    "\\\\?\\hid#vid_04d8&pid_003f#7&1c0ff2e8&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}",
    "\\\\?\\hid#vid_04d8&pid_003c#7&1c0ff2e8&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}" };
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static __thread unsigned int last_error;
static int mode, generation = 1, unlocked, has_reply;
static char seen[512] = "\1";
static unsigned char flash[PROGRAM_SIZE + CONFIG_SIZE], reply[64];

static const char *flash_path(void)
{
    const char *path = getenv("HIDSTUB_FLASH");
    return path ? path : "lcflash.bin";
}

/* Takes the mode from the environment when a setting has changed since the last call. */
static void refresh(void)
{
    char now[512];
    const char *value = getenv("HIDSTUB_MODE");
    snprintf(now, sizeof now, "%s|%s", value ? value : "", flash_path());
    if (strcmp(now, seen) == 0)
        return;
    strcpy(seen, now);
    mode = !value ? NONE : !strcmp(value, "app") ? APP : !strcmp(value, "boot") ? BOOT : NONE;
    generation++;
    unlocked = has_reply = 0;
}

static void load(void)
{
    FILE *file = fopen(flash_path(), "rb");
    if (file && fread(flash, 1, sizeof flash, file) == sizeof flash)
    {
        fclose(file);
        return;
    }
    if (file)
        fclose(file);
    memset(flash, 0xFF, sizeof flash);
    flash[VERSION_ADDRESS] = 1;
    flash[VERSION_ADDRESS + 1] = 2;
}

static void save(void)
{
    FILE *file = fopen(flash_path(), "wb");
    if (file)
    {
        fwrite(flash, 1, sizeof flash, file);
        fclose(file);
    }
}

/* The flash byte at a device address, or NULL outside the regions. */
static unsigned char *cell(uint32_t address)
{
    if (address < PROGRAM_SIZE)
        return &flash[address];
    if (address >= CONFIG_ADDRESS && address < CONFIG_ADDRESS + CONFIG_SIZE)
        return &flash[PROGRAM_SIZE + address - CONFIG_ADDRESS];
    return NULL;
}

static void put32(unsigned char *p, uint32_t v)
{
    for (int i = 0; i < 4; i++)
        p[i] = (unsigned char)(v >> (8 * i));
}

static void command(const unsigned char *r)
{
    uint32_t address = r[1] | r[2] << 8 | r[3] << 16 | (uint32_t)r[4] << 24;
    int count = r[5] > PACKET_BYTES ? PACKET_BYTES : r[5];
    unsigned char *p;
    load();
    memset(reply, 0, sizeof reply);
    reply[0] = r[0];
    if (mode == APP && r[0] == 0x01)
    {
        reply[1] = flash[VERSION_ADDRESS];
        reply[2] = flash[VERSION_ADDRESS + 1];
        has_reply = 1;
    }
    else if (mode == APP && r[0] == 0x09)
    {
        mode = BOOT;
        generation++;
    }
    else if (mode == BOOT && r[0] == 0x02)
    {
        reply[1] = PACKET_BYTES;
        reply[2] = 1;
        reply[3] = 1;
        put32(reply + 4, 0);
        put32(reply + 8, PROGRAM_SIZE);
        reply[12] = 3;
        put32(reply + 13, CONFIG_ADDRESS);
        put32(reply + 17, CONFIG_SIZE);
        reply[21] = 0xFF;
        has_reply = 1;
    }
    else if (mode == BOOT && r[0] == 0x03)
        unlocked = r[1] == 0;
    else if (mode == BOOT && r[0] == 0x04)
    {
        memset(flash, 0xFF, PROGRAM_SIZE);
        save();
    }
    else if (mode == BOOT && r[0] == 0x05)
    {
        /* Program memory can only clear bits until it is erased; config bytes are written whole. */
        for (int i = 0; i < count; i++)
            if ((p = cell(address + i)) != NULL && p < flash + PROGRAM_SIZE)
                *p &= r[64 - count + i];
            else if (p != NULL && unlocked)
                *p = r[64 - count + i];
        save();
    }
    else if (mode == BOOT && r[0] == 0x06)
        unlocked = 0;
    else if (mode == BOOT && r[0] == 0x07)
    {
        memcpy(reply + 1, r + 1, 5);
        for (int i = 0; i < count; i++)
            reply[64 - count + i] = (p = cell(address + i)) != NULL ? *p : 0xFF;
        has_reply = 1;
    }
    else if (mode == BOOT && r[0] == 0x08)
    {
        mode = APP;
        generation++;
    }
}

unsigned int GetLastError(void) { return last_error; }

void HidD_GetHidGuid(unsigned char *guid)
{
    static const unsigned char hid[16] = { 0xB2, 0x55, 0x1E, 0x4D, 0x6F, 0xF1, 0xCF, 0x11,
                                           0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };
    memcpy(guid, hid, 16);
}

/* The device set remembers the LC's mode when it was taken: a mouse, then the LC if attached. */
void *SetupDiGetClassDevsA(const void *guid, const char *enumerator, void *parent, unsigned flags)
{
    pthread_mutex_lock(&lock);
    refresh();
    intptr_t set = 0x1000 + mode;
    pthread_mutex_unlock(&lock);
    return (void *)set;
}

int SetupDiEnumDeviceInterfaces(void *set, void *info, const void *guid, unsigned index, unsigned char *data)
{
    int present = ((intptr_t)set & 0xF) != NONE;
    if (index > (unsigned)present)
    {
        last_error = 259; /* ERROR_NO_MORE_ITEMS */
        return 0;
    }
    memcpy(data + 4, guid, 16);
    *(unsigned *)(data + 20) = 1;
    *(uintptr_t *)(data + 24) = index ? (uintptr_t)((intptr_t)set & 0xF) : 0;
    return 1;
}

int SetupDiGetDeviceInterfaceDetailA(void *set, unsigned char *data, unsigned char *detail, unsigned size,
                                     unsigned *required, void *info)
{
    const char *path = paths[*(uintptr_t *)(data + 24)];
    unsigned need = 4 + (unsigned)strlen(path) + 1;
    if (required)
        *required = need;
    if (!detail || size < need)
    {
        last_error = 122; /* ERROR_INSUFFICIENT_BUFFER */
        return 0;
    }
    strcpy((char *)detail + 4, path);
    return 1;
}

int SetupDiDestroyDeviceInfoList(void *set) { return 1; }

void *RegisterDeviceNotificationA(void *window, void *filter, unsigned flags) { return (void *)1; }

void *CreateFileA(const char *name, unsigned access, unsigned share, void *security, unsigned disposition,
                  unsigned flags, void *template_file)
{
    void *handle = (void *)-1;
    pthread_mutex_lock(&lock);
    refresh();
    last_error = 2; /* ERROR_FILE_NOT_FOUND */
    if (mode != NONE && strcmp(name, paths[mode]) == 0)
    {
        handle = (void *)(intptr_t)(generation * 4 + mode);
        last_error = 0;
    }
    pthread_mutex_unlock(&lock);
    return handle;
}

int CloseHandle(void *handle) { return 1; }

/* A handle lives while the LC stays in the mode it was opened in. */
static int alive(void *handle)
{
    refresh();
    if ((intptr_t)handle == (intptr_t)(generation * 4 + mode) && mode != NONE)
        return 1;
    last_error = 1167; /* ERROR_DEVICE_NOT_CONNECTED */
    return 0;
}

int WriteFile(void *handle, const unsigned char *buffer, unsigned size, unsigned *written, void *overlapped)
{
    pthread_mutex_lock(&lock);
    int ok = alive(handle) && size == 65;
    if (ok)
    {
        command(buffer + 1);
        *written = size;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int ReadFile(void *handle, unsigned char *buffer, unsigned size, unsigned *read, void *overlapped)
{
    pthread_mutex_lock(&lock);
    int ok = alive(handle) && size == 65 && has_reply;
    if (ok)
    {
        buffer[0] = 0;
        memcpy(buffer + 1, reply, 64);
        *read = size;
        has_reply = 0;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

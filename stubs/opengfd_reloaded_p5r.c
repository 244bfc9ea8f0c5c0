/* Stand-in for the native library opengfd_reloaded_p5r, which is not part of this project: the game's main module
   is the block of memory that the host stand-in (example/) hands it through set_main_module. */
#include <stdarg.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*logger_t)(const char *text, intptr_t length, int32_t color, int32_t level, uint8_t prefix);
static logger_t logger, logger_newline;
static int32_t logger_color = (int32_t)0xFFFFFFFF;
static void *get_directory_for_mod, *get_config_directory, *free_csharp_string, *find_pattern;
static uint8_t *given_module, *main_module;
static bool platform_steam;
static uint8_t *gfd_global, *keyboard_device;
static void (*create_sys_keyboard_device)(uint8_t *instance);
static bool (*gfd_device_pad_get_data)(uint32_t id, uint8_t *result, uint8_t *a3);
static uint32_t pad_buttons[16];

static void log_line(const char *format, ...)
{
    char text[256];
    va_list args;
    va_start(args, format);
    int length = vsnprintf(text, sizeof text, format, args);
    va_end(args);
    if (logger_newline) logger_newline(text, length, logger_color, 0, 1);
}

void set_main_module(uint8_t *base, size_t size) { given_module = base; }
void set_current_process(void) { main_module = given_module; }

#define KEEP(setter, callback) uintptr_t setter(void *function) { callback = function; return 0; }
KEEP(set_reloaded_logger, logger)
KEEP(set_reloaded_logger_newline, logger_newline)
KEEP(set_get_directory_for_mod, get_directory_for_mod)
KEEP(set_get_config_directory, get_config_directory)
KEEP(set_free_csharp_string, free_csharp_string)
void set_find_pattern(void *callback) { find_pattern = callback; }

bool set_logger_color(const char *name)
{
    if (strlen(name) != 7 || name[0] != '#' || strspn(name + 1, "0123456789abcdefABCDEF") != 6) return false;
    logger_color = (int32_t)(0xFF000000u | strtoul(name + 1, NULL, 16));
    return true;
}

void init_set_steam_check(void)
{
    platform_steam = true;
    log_line("Platform: Steam");
}

/* The code at offset loads the global through a 32-bit displacement from the end of its 7-byte instruction. */
uint8_t *set_gfd_global_hook(uintptr_t offset)
{
    int32_t displacement;
    memcpy(&displacement, main_module + offset + 3, sizeof displacement);
    uint8_t *address = main_module + offset + 7 + displacement;
    log_line("gfdGlobal at %p", (void *)address);
    return address;
}

void __HOOK_SET_GFD_GLOBAL(uint8_t *address) { gfd_global = address; }

static uint8_t *function_at(const char *name, uintptr_t offset)
{
    log_line("%s at %p", name, (void *)(main_module + offset));
    return main_module + offset;
}

uint8_t *setCreateSysKeyboardDevice(uintptr_t offset) { return function_at("CreateSysKeyboardDevice", offset); }
uint8_t *set_device_pad_get_data(uintptr_t offset) { return function_at("gfdDevicePadGetData", offset); }
void __HOOK_SET_CREATESYSKEYBOARDDEVICE(void *function) { create_sys_keyboard_device = function; }
void __HOOK_SET_GFDDEVICEPADGETDATA(void *function) { gfd_device_pad_get_data = function; }

void CreateSysKeyboardDevice(uint8_t *instance)
{
    create_sys_keyboard_device(instance);
    keyboard_device = instance;
    log_line("Keyboard device created: %p", (void *)instance);
}

bool gfdDevicePadGetData(uint32_t id, uint8_t *result, uint8_t *a3)
{
    bool read = gfd_device_pad_get_data(id, result, a3);
    if (read && id < 16)
    {
        memcpy(&pad_buttons[id], result, sizeof pad_buttons[id]);
        log_line("Pad %u read: buttons %08x", id, pad_buttons[id]);
    }
    return read;
}

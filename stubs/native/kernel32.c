/*
 * Stand-in for the kernel32.dll calls the library makes, answered from this machine: the firmware is
 * UEFI when /sys/firmware/efi exists, installed memory is the physical memory the kernel reports, and a
 * volume's serial number is its file system id.
 */
#include <errno.h>
#include <stdint.h>
#include <string.h>
#include <sys/statvfs.h>
#include <unistd.h>

enum { FIRMWARE_TYPE_BIOS = 1, FIRMWARE_TYPE_UEFI = 2 };

int32_t GetFirmwareType(int32_t* firmware_type) {
  *firmware_type = access("/sys/firmware/efi", F_OK) == 0 ? FIRMWARE_TYPE_UEFI : FIRMWARE_TYPE_BIOS;
  return 1;
}

int32_t GetPhysicallyInstalledSystemMemory(uint64_t* kilobytes) {
  long pages = sysconf(_SC_PHYS_PAGES);
  long page_size = sysconf(_SC_PAGESIZE);
  if (pages <= 0 || page_size <= 0) {
    return 0;
  }
  *kilobytes = (uint64_t)pages * (uint64_t)page_size / 1024;
  return 1;
}

int32_t GetVolumeInformationA(const char* root, char* name, uint32_t name_size, uint32_t* serial,
                              uint32_t* max_component_length, uint32_t* flags, char* fs_name,
                              uint32_t fs_name_size) {
  struct statvfs info;
  if (statvfs(root, &info) != 0) {
    return 0;
  }
  if (name != NULL && name_size > 0) name[0] = 0;
  if (fs_name != NULL && fs_name_size > 0) fs_name[0] = 0;
  if (serial != NULL) *serial = (uint32_t)info.f_fsid;
  if (max_component_length != NULL) *max_component_length = (uint32_t)info.f_namemax;
  if (flags != NULL) *flags = 0;
  return 1;
}

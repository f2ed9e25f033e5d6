/*
 * Stand-in for HardwareInfoSourceNative.dll: the disks are this machine's block devices in /sys/block
 * (loop, ram and zram devices left out), or in the directory of that layout named by
 * HARDWAREINFO_SYS_BLOCK, with the mount table in /proc/self/mounts or the file named by
 * HARDWAREINFO_MOUNTS. Media comes from queue/rotational, the bus from the device
 * name and its sysfs path, and the "drive letters" are the first characters of the disk's mount points,
 * so the root file system's disk has "/", the name Linux gives that drive. Log lines go to the callback.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { MEDIA_UNKNOWN = 0, MEDIA_HDD = 1, MEDIA_SSD = 2 };
enum { BUS_UNKNOWN = 0, BUS_SCSI = 1, BUS_USB = 7, BUS_RAID = 8, BUS_SATA = 11, BUS_MMC = 13, BUS_VIRTUAL = 14, BUS_NVME = 17 };
enum { LOG_DEBUG, LOG_INFO, LOG_WARN, LOG_ERROR, LOG_FATAL };

typedef void (*log_callback)(int severity, const char* message);
static log_callback callback;

typedef struct {
  char* name;
  int32_t media_type;
  int32_t bus_type;
  uint64_t size_bytes;
  char* drive_letters;
  char* device_id;
} disk_info;

typedef struct {
  uint32_t count;
  disk_info disks[64];
} disk_collection;

static void log_line(int severity, const char* message) {
  if (callback != NULL) {
    callback(severity, message);
  }
}

void SetLogCallback(log_callback new_callback) {
  callback = new_callback;
}

void LogTest(void) {
  log_line(LOG_INFO, "HardwareInfoSourceNative log test");
}

static int read_line(const char* path, char* out, size_t size) {
  FILE* f = fopen(path, "r");
  if (f == NULL || fgets(out, (int)size, f) == NULL) {
    if (f != NULL) fclose(f);
    return 0;
  }
  fclose(f);
  out[strcspn(out, "\n")] = 0;
  return 1;
}

static const char* path_or(const char* variable, const char* path) {
  const char* value = getenv(variable);
  return value != NULL && value[0] != 0 ? value : path;
}

static int32_t bus_of(const char* sys_block, const char* name) {
  char link[512], target[512] = "";
  snprintf(link, sizeof(link), "%s/%s", sys_block, name);
  if (realpath(link, target) == NULL) target[0] = 0;
  if (strncmp(name, "nvme", 4) == 0) return BUS_NVME;
  if (strncmp(name, "mmcblk", 6) == 0) return BUS_MMC;
  if (strncmp(name, "md", 2) == 0) return BUS_RAID;
  if (strncmp(name, "vd", 2) == 0) return BUS_VIRTUAL;
  if (strstr(target, "/usb") != NULL) return BUS_USB;
  if (strstr(target, "/ata") != NULL) return BUS_SATA;
  if (strncmp(name, "sd", 2) == 0) return BUS_SCSI;
  return BUS_UNKNOWN;
}

/* First characters of the mount points of the disk and its partitions, each once. */
static char* letters_of(const char* name) {
  char letters[64] = "", device[300], source[512], mount[512];
  snprintf(device, sizeof(device), "/dev/%s", name);
  FILE* mounts = fopen(path_or("HARDWAREINFO_MOUNTS", "/proc/self/mounts"), "r");
  while (mounts != NULL && fscanf(mounts, "%511s %511s %*[^\n]", source, mount) == 2) {
    if (strncmp(source, device, strlen(device)) == 0 && strchr(letters, mount[0]) == NULL &&
        strlen(letters) < sizeof(letters) - 1) {
      size_t length = strlen(letters);
      letters[length] = mount[0];
      letters[length + 1] = 0;
    }
  }
  if (mounts != NULL) fclose(mounts);
  return strdup(letters);
}

void* CreateDiskInfoCollection(void) {
  disk_collection* collection = calloc(1, sizeof(disk_collection));
  const char* sys_block = path_or("HARDWAREINFO_SYS_BLOCK", "/sys/block");
  DIR* dir = opendir(sys_block);
  struct dirent* entry;
  while (dir != NULL && (entry = readdir(dir)) != NULL && collection->count < 64) {
    const char* name = entry->d_name;
    if (name[0] == '.' || strncmp(name, "loop", 4) == 0 || strncmp(name, "ram", 3) == 0 ||
        strncmp(name, "zram", 4) == 0) {
      continue;
    }
    char path[512], value[256], id[16];
    disk_info* disk = &collection->disks[collection->count];
    snprintf(path, sizeof(path), "%s/%s/device/model", sys_block, name);
    disk->name = strdup(read_line(path, value, sizeof(value)) ? value : name);
    snprintf(path, sizeof(path), "%s/%s/queue/rotational", sys_block, name);
    disk->media_type = read_line(path, value, sizeof(value)) ? (value[0] == '1' ? MEDIA_HDD : MEDIA_SSD) : MEDIA_UNKNOWN;
    disk->bus_type = bus_of(sys_block, name);
    snprintf(path, sizeof(path), "%s/%s/size", sys_block, name);
    disk->size_bytes = read_line(path, value, sizeof(value)) ? strtoull(value, NULL, 10) * 512 : 0;
    disk->drive_letters = letters_of(name);
    snprintf(id, sizeof(id), "%u", collection->count);
    disk->device_id = strdup(id);
    collection->count++;
  }
  if (dir != NULL) closedir(dir);
  char message[64];
  snprintf(message, sizeof(message), "Found %u disks", collection->count);
  log_line(LOG_DEBUG, message);
  return collection;
}

void DestroyDiskInfoCollection(void* handle) {
  disk_collection* collection = handle;
  for (uint32_t i = 0; collection != NULL && i < collection->count; i++) {
    free(collection->disks[i].name);
    free(collection->disks[i].drive_letters);
    free(collection->disks[i].device_id);
  }
  free(collection);
}

uint32_t GetDiskInfoCollectionCount(void* handle) {
  return ((disk_collection*)handle)->count;
}

/* The strings handed out are fresh copies: the caller frees them. */
int32_t GetDiskInfoAtIndex(void* handle, uint32_t index, disk_info* out) {
  disk_collection* collection = handle;
  if (index >= collection->count) {
    return 0;
  }
  *out = collection->disks[index];
  out->name = strdup(out->name);
  out->drive_letters = strdup(out->drive_letters);
  out->device_id = strdup(out->device_id);
  return 1;
}

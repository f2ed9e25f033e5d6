/*
 * Stand-in for hardware_compatibility.dll. When HARDWAREINFO_DXGI_ADAPTERS names a readable file, the
 * adapters (V1 and V6 alike) and their flip-model support come from it, one adapter a line:
 *   name,luid,vendor id,device id,subsystem id,revision,dedicated video memory,dedicated system memory,
 *   uma,software,driver version,output count,flip model
 * with the four ids in hex and the flags 0 or 1; a line that does not hold all thirteen is skipped.
 * Otherwise adapters are this machine's Vulkan physical devices (see vulkan_devices.h); a CPU device
 * counts as a software adapter, an integrated or CPU one as UMA, the driver version is the Vulkan one
 * as major.minor.patch and every adapter supports the flip model. CPUID runs the real instruction on
 * x86. There is no display to read a refresh rate from, so that call fails.
 */
#include <inttypes.h>
#include <stdio.h>
#include <stdlib.h>
#if defined(__x86_64__) || defined(__i386__)
#include <cpuid.h>
#endif
#include "vulkan_devices.h"

#define S_OK 0
#define E_FAIL ((int)0x80004005)
#define E_NOTIMPL ((int)0x80004001)
#define E_INVALIDARG ((int)0x80070057)

typedef struct {
  char* name;
  int64_t luid;
  uint32_t vendor_id;
  uint32_t device_id;
  uint32_t sub_sys_id;
  uint32_t revision;
  uint64_t dedicated_video_memory;
  uint64_t dedicated_system_memory;
  uint8_t uma;
  uint8_t software;
  char* driver_version;
  uint64_t output_count;
} raw_adapter;

typedef struct {
  uint32_t eax, ebx, ecx, edx;
} cpuid_registers;

typedef struct {
  raw_adapter adapter;
  char name[128];
  char driver_version[64];
  uint8_t flip_model;
} file_adapter;

/* Fills adapters from the file and returns their count; -1 when there is no file to read. */
static int read_file_adapters(file_adapter* adapters) {
  const char* path = getenv("HARDWAREINFO_DXGI_ADAPTERS");
  FILE* f = path != NULL && path[0] != 0 ? fopen(path, "r") : NULL;
  if (f == NULL) {
    return -1;
  }
  char line[512];
  int count = 0;
  while (count < MAX_DEVICES && fgets(line, sizeof(line), f) != NULL) {
    file_adapter* a = &adapters[count];
    raw_adapter* r = &a->adapter;
    memset(a, 0, sizeof(*a));
    if (sscanf(line,
               "%127[^,],%" SCNi64 ",%" SCNx32 ",%" SCNx32 ",%" SCNx32 ",%" SCNx32 ",%" SCNu64 ",%" SCNu64
               ",%hhu,%hhu,%63[^,],%" SCNu64 ",%hhu",
               a->name, &r->luid, &r->vendor_id, &r->device_id, &r->sub_sys_id, &r->revision,
               &r->dedicated_video_memory, &r->dedicated_system_memory, &r->uma, &r->software,
               a->driver_version, &r->output_count, &a->flip_model) == 13) {
      count++;
    }
  }
  fclose(f);
  return count;
}

int adapter_count(uint32_t* count) {
  file_adapter adapters[MAX_DEVICES];
  int file_count = read_file_adapters(adapters);
  vulkan_device devices[MAX_DEVICES];
  *count = file_count >= 0 ? (uint32_t)file_count : list_vulkan_devices(devices);
  return S_OK;
}

int adapter_count_v6(uint32_t* count) {
  return adapter_count(count);
}

/* Strings are malloc'd: the caller frees them. */
int get_adapter(uint32_t index, raw_adapter* adapter) {
  file_adapter adapters[MAX_DEVICES];
  int file_count = read_file_adapters(adapters);
  if (file_count >= 0) {
    if (index >= (uint32_t)file_count) {
      return E_INVALIDARG;
    }
    *adapter = adapters[index].adapter;
    adapter->name = strdup(adapters[index].name);
    adapter->driver_version = strdup(adapters[index].driver_version);
    return S_OK;
  }
  vulkan_device devices[MAX_DEVICES];
  uint32_t count = list_vulkan_devices(devices);
  if (index >= count) {
    return E_INVALIDARG;
  }
  vulkan_device* d = &devices[index];
  VkPhysicalDeviceType type = d->properties.deviceType;
  uint64_t local_memory = 0;
  for (uint32_t i = 0; i < d->memory.memoryHeapCount; i++) {
    if (d->memory.memoryHeaps[i].flags & VK_MEMORY_HEAP_DEVICE_LOCAL_BIT) {
      local_memory += d->memory.memoryHeaps[i].size;
    }
  }
  char version[64];
  uint32_t v = d->properties.driverVersion;
  snprintf(version, sizeof(version), "%u.%u.%u", VK_VERSION_MAJOR(v), VK_VERSION_MINOR(v), VK_VERSION_PATCH(v));
  memset(adapter, 0, sizeof(*adapter));
  adapter->name = strdup(d->properties.deviceName);
  adapter->luid = d->luid;
  adapter->vendor_id = d->properties.vendorID;
  adapter->device_id = d->properties.deviceID;
  adapter->uma = type == VK_PHYSICAL_DEVICE_TYPE_INTEGRATED_GPU || type == VK_PHYSICAL_DEVICE_TYPE_CPU;
  adapter->software = type == VK_PHYSICAL_DEVICE_TYPE_CPU;
  if (adapter->uma) {
    adapter->dedicated_system_memory = local_memory;
  } else {
    adapter->dedicated_video_memory = local_memory;
  }
  adapter->driver_version = strdup(version);
  adapter->output_count = 0;
  return S_OK;
}

int get_adapter_v6(uint32_t index, raw_adapter* adapter) {
  return get_adapter(index, adapter);
}

int get_cpuid(uint32_t function, uint32_t subfunction, cpuid_registers* registers) {
#if defined(__x86_64__) || defined(__i386__)
  __cpuid_count(function, subfunction, registers->eax, registers->ebx, registers->ecx, registers->edx);
  return S_OK;
#else
  (void)function;
  (void)subfunction;
  (void)registers;
  return E_NOTIMPL;
#endif
}

int get_highest_active_refresh_rate(uint32_t* refresh_rate) {
  (void)refresh_rate;
  return E_FAIL;
}

int get_dxgi_flip_model_supported(int64_t luid) {
  file_adapter adapters[MAX_DEVICES];
  int file_count = read_file_adapters(adapters);
  for (int i = 0; i < file_count; i++) {
    if (adapters[i].adapter.luid == luid) {
      return adapters[i].flip_model ? S_OK : E_FAIL;
    }
  }
  if (file_count >= 0) {
    return E_INVALIDARG;
  }
  vulkan_device devices[MAX_DEVICES];
  uint32_t count = list_vulkan_devices(devices);
  for (uint32_t i = 0; i < count; i++) {
    if (devices[i].luid == luid) {
      return S_OK;
    }
  }
  return E_INVALIDARG;
}

int get_dxgi_flip_model_supported_v6(int64_t luid) {
  return get_dxgi_flip_model_supported(luid);
}

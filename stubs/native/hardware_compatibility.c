/*
 * Stand-in for hardware_compatibility.dll. Adapters are this machine's Vulkan physical devices (see
 * vulkan_devices.h); a CPU device counts as a software adapter, an integrated or CPU one as UMA. The
 * driver version is the Vulkan one as major.minor.patch. CPUID runs the real instruction on x86. There
 * is no display to read a refresh rate from, so that call fails.
 */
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

int adapter_count(uint32_t* count) {
  vulkan_device devices[MAX_DEVICES];
  *count = list_vulkan_devices(devices);
  return S_OK;
}

int adapter_count_v6(uint32_t* count) {
  return adapter_count(count);
}

/* Strings are malloc'd: the caller frees them. */
int get_adapter(uint32_t index, raw_adapter* adapter) {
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

/* Flip model presentation is there for every adapter that exists. */
int get_dxgi_flip_model_supported(int64_t luid) {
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

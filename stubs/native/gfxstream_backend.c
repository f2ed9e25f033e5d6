/*
 * Stand-in for the renderer's gfxstream_backend.dll (a plain stand-in, not a renderer): the supported
 * GPUs are this machine's Vulkan devices, and the best one is the first of the given identifiers whose
 * device ranks highest: discrete, then integrated, then virtual, then CPU.
 */
#include <stdbool.h>
#include "vulkan_devices.h"

typedef struct {
  uint8_t device_uuid[VK_UUID_SIZE];
  uint8_t driver_uuid[VK_UUID_SIZE];
} gpu_identifier;

bool stream_renderer_get_vulkan_supported_gpus(gpu_identifier* gpus, uint32_t* length) {
  vulkan_device devices[MAX_DEVICES];
  uint32_t count = list_vulkan_devices(devices);
  if (gpus != NULL) {
    count = count < *length ? count : *length;
    for (uint32_t i = 0; i < count; i++) {
      memcpy(gpus[i].device_uuid, devices[i].ids.deviceUUID, VK_UUID_SIZE);
      memcpy(gpus[i].driver_uuid, devices[i].ids.driverUUID, VK_UUID_SIZE);
    }
  }
  *length = count;
  return count > 0;
}

static int rank(VkPhysicalDeviceType type) {
  switch (type) {
    case VK_PHYSICAL_DEVICE_TYPE_DISCRETE_GPU: return 4;
    case VK_PHYSICAL_DEVICE_TYPE_INTEGRATED_GPU: return 3;
    case VK_PHYSICAL_DEVICE_TYPE_VIRTUAL_GPU: return 2;
    case VK_PHYSICAL_DEVICE_TYPE_CPU: return 1;
    default: return 0;
  }
}

int stream_renderer_get_vulkan_best_gpu(const gpu_identifier* gpus, uint32_t length) {
  vulkan_device devices[MAX_DEVICES];
  uint32_t count = list_vulkan_devices(devices);
  int best = -1;
  int best_rank = -1;
  for (uint32_t i = 0; i < length; i++) {
    for (uint32_t d = 0; d < count; d++) {
      if (memcmp(gpus[i].device_uuid, devices[d].ids.deviceUUID, VK_UUID_SIZE) == 0 &&
          memcmp(gpus[i].driver_uuid, devices[d].ids.driverUUID, VK_UUID_SIZE) == 0 &&
          rank(devices[d].properties.deviceType) > best_rank) {
        best = (int)i;
        best_rank = rank(devices[d].properties.deviceType);
      }
    }
  }
  return best;
}

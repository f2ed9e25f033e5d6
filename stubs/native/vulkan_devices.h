/*
 * Shared by the native stand-ins: this machine's Vulkan physical devices through the system loader
 * (libvulkan.so.1; Debian's mesa-vulkan-drivers gives a software device). A device without a LUID gets
 * one from the first eight bytes of its device UUID, as the C# Vulkan binding stand-in does.
 */
#ifndef VULKAN_DEVICES_H
#define VULKAN_DEVICES_H

#include <stdint.h>
#include <string.h>
#include <vulkan/vulkan.h>

#define MAX_DEVICES 16

typedef struct {
  VkPhysicalDeviceProperties properties;
  VkPhysicalDeviceIDProperties ids;
  VkPhysicalDeviceMemoryProperties memory;
  int64_t luid;
} vulkan_device;

/* Fills devices and returns their count; 0 when Vulkan is missing or has no devices. */
static uint32_t list_vulkan_devices(vulkan_device* devices) {
  VkApplicationInfo app = {VK_STRUCTURE_TYPE_APPLICATION_INFO, NULL, "stand-in", 0, NULL, 0, VK_API_VERSION_1_1};
  VkInstanceCreateInfo info = {VK_STRUCTURE_TYPE_INSTANCE_CREATE_INFO, NULL, 0, &app, 0, NULL, 0, NULL};
  VkInstance instance;
  if (vkCreateInstance(&info, NULL, &instance) != VK_SUCCESS) {
    return 0;
  }
  VkPhysicalDevice handles[MAX_DEVICES];
  uint32_t count = MAX_DEVICES;
  if (vkEnumeratePhysicalDevices(instance, &count, handles) < 0) {
    count = 0;
  }
  for (uint32_t i = 0; i < count; i++) {
    vulkan_device* d = &devices[i];
    memset(d, 0, sizeof(*d));
    d->ids.sType = VK_STRUCTURE_TYPE_PHYSICAL_DEVICE_ID_PROPERTIES;
    VkPhysicalDeviceProperties2 props2 = {VK_STRUCTURE_TYPE_PHYSICAL_DEVICE_PROPERTIES_2, &d->ids};
    vkGetPhysicalDeviceProperties2(handles[i], &props2);
    d->properties = props2.properties;
    vkGetPhysicalDeviceMemoryProperties(handles[i], &d->memory);
    memcpy(&d->luid, d->ids.deviceLUIDValid ? d->ids.deviceLUID : d->ids.deviceUUID, sizeof(d->luid));
  }
  vkDestroyInstance(instance, NULL);
  return count;
}

#endif

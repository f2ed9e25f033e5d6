/*
 * Stand-in for the Windows Hypervisor Platform (WinHvPlatform.dll), a plain stand-in: the only
 * capability answered is whether a hypervisor is present, which here means /dev/kvm exists.
 */
#include <stdint.h>
#include <unistd.h>

#define S_OK 0
#define E_INVALIDARG 0x80070057u
#define WHV_CAPABILITY_CODE_HYPERVISOR_PRESENT 0

uint32_t WHvGetCapability(uint32_t code, void* buffer, uint32_t size, uint32_t* written) {
  if (code != WHV_CAPABILITY_CODE_HYPERVISOR_PRESENT || size < sizeof(int32_t)) {
    return E_INVALIDARG;
  }
  *(int32_t*)buffer = access("/dev/kvm", F_OK) == 0;
  if (written != NULL) {
    *written = sizeof(int32_t);
  }
  return S_OK;
}

/*
 * Stand-in for oem_db.dll, which reads and writes OEM firmware settings (a plain stand-in for the
 * firmware): no OEM database covers this machine, so a UEFI machine answers UNSUPPORTED_OEM and any
 * other NOT_UEFI, the codes OemDb checks. The numbers are those of OemReturnCode.
 */
#include <stdint.h>
#include <unistd.h>

#define NOT_UEFI 8u
#define UNSUPPORTED_OEM 13u

static uint32_t answer(void) {
  return access("/sys/firmware/efi", F_OK) == 0 ? UNSUPPORTED_OEM : NOT_UEFI;
}

uint32_t EnableVirtualizationForStage(int32_t stage) {
  (void)stage;
  return answer();
}

uint32_t IsAutomaticVirtualizationSupportedForStage(int32_t stage) {
  (void)stage;
  return answer();
}

/*
 * STAND-IN for the few Windows API entries of Kernel32.dll that CyviNo calls and Mono lacks:
 * SetErrorMode (Program.Run), GetVersionEx and GetNativeSystemInfo (CyviNo.OS's static
 * constructor). Built by CyviNo.csproj with gcc as libcalvenix-kernel32.so and mapped to
 * "Kernel32.dll" by the dllmap entries in CyviNo.dll.config. It is not Windows: GetVersionEx
 * reports no Windows version (it fails, as the code allows), and GetNativeSystemInfo describes
 * this machine's processor in Windows' terms.
 */
#include <stdint.h>
#include <string.h>
#include <unistd.h>

typedef struct {
    uint16_t wProcessorArchitecture;
    uint16_t wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress;
    void *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors;
    uint32_t dwProcessorType;
    uint32_t dwAllocationGranularity;
    uint16_t wProcessorLevel;
    uint16_t wProcessorRevision;
} SYSTEM_INFO;

static uint32_t error_mode;

/* Keeps the mode and returns the one before, as Windows does. */
uint32_t SetErrorMode(uint32_t mode)
{
    uint32_t previous = error_mode;
    error_mode = mode;
    return previous;
}

/* There is no Windows version to report: FALSE, and the caller keeps its defaults. */
int GetVersionEx(void *version_info)
{
    (void)version_info;
    return 0;
}

void GetNativeSystemInfo(SYSTEM_INFO *info)
{
    long processors = sysconf(_SC_NPROCESSORS_ONLN);
    memset(info, 0, sizeof(*info));
#if defined(__x86_64__)
    info->wProcessorArchitecture = 9;   /* PROCESSOR_ARCHITECTURE_AMD64 */
#elif defined(__i386__)
    info->wProcessorArchitecture = 0;   /* PROCESSOR_ARCHITECTURE_INTEL */
#elif defined(__aarch64__)
    info->wProcessorArchitecture = 12;  /* PROCESSOR_ARCHITECTURE_ARM64 */
#elif defined(__arm__)
    info->wProcessorArchitecture = 5;   /* PROCESSOR_ARCHITECTURE_ARM */
#else
    info->wProcessorArchitecture = 0xFFFF;
#endif
    info->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    info->dwAllocationGranularity = 65536;
    info->dwNumberOfProcessors = processors > 0 ? (uint32_t)processors : 1;
    info->dwActiveProcessorMask = info->dwNumberOfProcessors >= sizeof(uintptr_t) * 8 ? ~(uintptr_t)0 : (((uintptr_t)1 << info->dwNumberOfProcessors) - 1);
}

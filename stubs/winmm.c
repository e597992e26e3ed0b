/* Stand-in for timeGetTime of Windows' winmm.dll, which Mono on Linux loads as libwinmm.so:
   milliseconds of CLOCK_MONOTONIC, wrapping as a 32-bit unsigned value. */
#include <stdint.h>
#include <time.h>

uint32_t timeGetTime(void)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (uint32_t)(now.tv_sec * 1000 + now.tv_nsec / 1000000);
}

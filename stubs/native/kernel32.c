/* Stand-in for the two Kernel32.dll calls of HighPerfTimer (a Windows host library, none off Windows):
   QueryPerformanceCounter and QueryPerformanceFrequency on a monotonic clock that counts nanoseconds.
   Built into the install folder as libkernel32.so; AutoPrintLib.dll.config maps the two entries to it. */
#include <stdint.h>
#include <time.h>

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	*count = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

/* Stand-in for the Win32 HID calls and the LC device (skeleton: no device present). */
#include <stdint.h>
static __thread unsigned int last_error;
unsigned int GetLastError(void) { return last_error; }
void *CreateFileA(const char *n, unsigned a, unsigned s, void *sa, unsigned d, unsigned f, void *t) { last_error = 2; return (void *)-1; }
int CloseHandle(void *h) { return 1; }

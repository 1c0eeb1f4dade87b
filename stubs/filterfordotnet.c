/*
 * STAND-IN for libfilterfordotnet, the engine's .NET helper library. It has the one export the
 * .NET library calls: FilterFreeMemory, which frees a text buffer that libkvfilter.so (the
 * engine stand-in) allocated with malloc.
 */
#include <stdlib.h>

int FilterFreeMemory(void *pOutputByte)
{
    free(pOutputByte);
    return 0;
}

/* Stand-in for the game's native utilities plug-in "UnityUtilities": zlib decompression as its callers
   describe it, and the debug-logging hook, which keeps the callbacks it is given. */
#include <stdbool.h>
#include <zlib.h>

static void *debugLog, *debugLogWarning, *debugLogError, *debugLogSuccess;

bool DecompressData(unsigned char *compressedData, unsigned char *uncompressedData, unsigned int compressedSize, unsigned int uncompressedSize)
{
    uLongf size = uncompressedSize;
    return uncompress(uncompressedData, &size, compressedData, compressedSize) == Z_OK;
}

void SetDebugLogging(void *log, void *warning, void *error, void *success)
{
    debugLog = log; debugLogWarning = warning; debugLogError = error; debugLogSuccess = success;
}

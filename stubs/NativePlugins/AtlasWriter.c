/* Stand-in for the game's native renderer plug-in "AtlasWriter": there is no GPU here, so it reports the
   OpenGL device, has no render-event function and accepts sprites into an atlas without drawing them. */
#include <stdbool.h>
#include <stdint.h>

int GetRenderingDevice(void) { return 0; /* OpenGL */ }
void *GetRenderEventFunc(void) { return 0; }
int GetTexturePointer(void) { return 0; }
bool AddSpriteToNativeTexture(void *nativePtr, float x, float y, int w, int h, int pixFmt, int sz, const uint8_t *data)
{
    return data != 0 && w > 0 && h > 0 && sz > 0;
}

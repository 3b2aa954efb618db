/* Stand-in for the few Win32 calls (USER32.dll, KERNEL32.dll) that the module makes under Mono.
 * LoadIconW gives the system's predefined icons as blank 32x32 libgdiplus bitmaps, which is what
 * an HICON is to Mono's Icon.FromHandle; EncodePointer and DecodePointer undo each other. */
#include <stdint.h>
#include <stddef.h>

typedef struct
{
	uint32_t GdiplusVersion;
	void *DebugEventCallback;
	int SuppressBackgroundThread;
	int SuppressExternalCodecs;
} GdiplusStartupInput;

extern int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);

#define PixelFormat32bppARGB 0x26200A
#define IDI_FIRST 32512
#define IDI_LAST 32518

void *LoadIconW(void *hInstance, const uint16_t *lpIconName)
{
	static uintptr_t token;
	GdiplusStartupInput input = { 1, NULL, 0, 0 };
	void *bitmap = NULL;
	uintptr_t id = (uintptr_t)lpIconName;
	if (hInstance != NULL || id < IDI_FIRST || id > IDI_LAST)
	{
		return NULL;
	}
	if (token == 0 && GdiplusStartup(&token, &input, NULL) != 0)
	{
		return NULL;
	}
	if (GdipCreateBitmapFromScan0(32, 32, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
	{
		return NULL;
	}
	return bitmap;
}

#define POINTER_COOKIE ((uintptr_t)0x5DEECE66DA3B9F41ull)

void *EncodePointer(void *ptr)
{
	return (void *)((uintptr_t)ptr ^ POINTER_COOKIE);
}

void *DecodePointer(void *ptr)
{
	return (void *)((uintptr_t)ptr ^ POINTER_COOKIE);
}

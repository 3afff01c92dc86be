/* Shared pieces of the stand-in for the native remote-desktop engine (NowNative.dll.so), which
 * also plays the connected remote machine. See ../shared/STANDIN.md. */
#ifndef NOW_H
#define NOW_H

#include <pthread.h>
#include <stdint.h>
#include <winpr/synch.h>

#define TIE_TRUE 1
#define TIE_FALSE 0

typedef struct
{
	uint16_t width, height, xHotSpot, yHotSpot;
} NowCursor;

typedef struct
{
	uint16_t surfaceId, flags;
	int16_t x, y;
	uint16_t width, height;
} NowSurfaceDef;

typedef struct
{
	void* fn;
	void* param;
} NowInputCallback;

typedef struct
{
	NowInputCallback onMousePosition, onMouseCursor, onMouseState;
	BOOL viewOnly;
} NowInput;

typedef struct
{
	NowSurfaceDef surfaces[16];
	uint16_t count;
} NowSurfaceManager;

typedef struct
{
	char* friendlyName;
	char* friendlyText;
} NowPfp;

typedef struct NowClipboardChannel NowClipboardChannel;
typedef struct NowFileTransferChannel NowFileTransferChannel;

/* A connected session; its parts are never at its own address, so each has a context of its own. */
typedef struct
{
	BOOL connected;
	NowInput input;
	NowSurfaceManager surfaceManager;
	NowPfp pfp;
	NowClipboardChannel* clipboard;
	NowFileTransferChannel* fileTransfer;
} NowSession;

/* The stand-in's lock, never held while a callback runs. */
extern pthread_mutex_t now_lock;

/* Frees *dst and puts a copy of src (or NULL) in its place. */
void now_set_string(char** dst, const char* src);

NowClipboardChannel* now_clipboard_new(void);
NowFileTransferChannel* now_file_transfer_new(void);

#endif

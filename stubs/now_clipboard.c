/* Stand-in for the native remote-desktop engine (NowNative.dll.so): the clipboard channel, and
 * the remote user who copies and pastes through it (Peer_ClipboardCopy, Peer_ClipboardPaste). */
#include <stdlib.h>
#include <string.h>
#include <time.h>

#include "now.h"

typedef struct
{
	uint8_t len;
	uint8_t str[256];
} NowClipboardFormatName;

typedef struct
{
	uint32_t id;
	NowClipboardFormatName name;
} NowClipboardFormatDef;

typedef struct
{
	uint32_t count;
	NowClipboardFormatDef items[256];
} NowClipboardFormatList;

typedef struct
{
	uint8_t subtype, flags;
	uint16_t sequenceId;
	NowClipboardFormatList formats;
} NowClipboardFormatListReq;

typedef struct
{
	uint8_t subtype, flags;
	uint16_t sequenceId;
} NowClipboardFormatListRsp;

typedef struct
{
	uint8_t subtype, flags;
	uint16_t sequenceId;
	uint32_t formatId;
} NowClipboardFormatDataReq;

typedef struct
{
	uint8_t subtype, flags;
	uint16_t sequenceId;
	uint32_t formatId, formatSize;
	void* formatData;
} NowClipboardFormatDataRsp;

#define FLAG_FAILED 128

static const char* callbackNames[] = { "RecvFormatListReq", "RecvFormatDataReq",
	                                   "RecvFormatDataRsp" };
enum
{
	LIST_REQ,
	DATA_REQ,
	DATA_RSP
};

static const char* standardNames[] = { "CF_TEXT",         "CF_BITMAP",      "CF_METAFILEPICT",
	                                   "CF_SYLK",         "CF_DIF",         "CF_TIFF",
	                                   "CF_OEMTEXT",      "CF_DIB",         "CF_PALETTE",
	                                   "CF_PENDATA",      "CF_RIFF",        "CF_WAVE",
	                                   "CF_UNICODETEXT",  "CF_ENHMETAFILE", "CF_HDROP",
	                                   "CF_LOCALE",       "CF_DIBV5" };

typedef int (*fnClipboardRecv)(void* channel, void* message);

typedef struct QueuedMessage
{
	int kind;
	void* message;
	struct QueuedMessage* next;
} QueuedMessage;

struct NowClipboardChannel
{
	fnClipboardRecv callbacks[3];
	HANDLE event; /* set while messages from the remote side wait */
	QueuedMessage *head, *tail;
	pthread_cond_t answered;
	uint16_t sequenceId;

	/* The remote side's clipboard: one format, and the ids it gave names. */
	uint32_t remoteFormatId;
	void* remoteData;
	uint32_t remoteSize;
	char* remoteNames[256];
	int remoteNameCount;

	/* What this side said last. */
	NowClipboardFormatList localFormats;
	BOOL listAnswered, dataAnswered;
	uint8_t listFlags, dataFlags;
	void* data;
	uint32_t dataSize;
};

NowClipboardChannel* now_clipboard_new(void)
{
	NowClipboardChannel* channel = calloc(1, sizeof(NowClipboardChannel));

	if (channel)
	{
		channel->event = CreateEventA(NULL, TRUE, FALSE, NULL);
		pthread_cond_init(&channel->answered, NULL);
	}
	return channel;
}

const char* NowClipboard_GetStandardFormatName(uint32_t formatId)
{
	return (formatId >= 1 && formatId <= 17) ? standardNames[formatId - 1] : NULL;
}

BOOL NowClipboard_IsStandardFormatName(const char* name)
{
	for (uint32_t id = 1; name && id <= 17; id++)
		if (!strcmp(name, standardNames[id - 1]))
			return TRUE;
	return FALSE;
}

int NowTie_SetClipboardCallback(NowClipboardChannel* channel, const char* name, void* fn)
{
	for (int i = 0; channel && name && i < 3; i++)
	{
		if (!strcmp(name, callbackNames[i]))
		{
			pthread_mutex_lock(&now_lock);
			channel->callbacks[i] = (fnClipboardRecv)fn;
			pthread_mutex_unlock(&now_lock);
			return 1;
		}
	}
	return 0;
}

void* NowClipboardChannel_GetEventHandle(NowClipboardChannel* channel)
{
	return channel ? channel->event : NULL;
}

int NowClipboardChannel_GetControlState(NowClipboardChannel* channel)
{
	return channel ? 1 : 0;
}

/* With the lock held: queues a message from the remote side and sets the event. */
static void now_queue(NowClipboardChannel* channel, int kind, void* message)
{
	QueuedMessage* queued = calloc(1, sizeof(QueuedMessage));

	queued->kind = kind;
	queued->message = message;
	if (channel->tail)
		channel->tail->next = queued;
	else
		channel->head = queued;
	channel->tail = queued;
	SetEvent(channel->event);
}

/* Delivered messages are kept: the library reads some of them on other threads after the
 * callback has returned. */
int NowClipboardChannel_CheckEventHandle(NowClipboardChannel* channel)
{
	QueuedMessage* queued;

	if (!channel)
		return 0;
	pthread_mutex_lock(&now_lock);
	ResetEvent(channel->event);
	queued = channel->head;
	channel->head = channel->tail = NULL;
	pthread_mutex_unlock(&now_lock);
	for (; queued; queued = queued->next)
	{
		fnClipboardRecv fn;

		pthread_mutex_lock(&now_lock);
		fn = channel->callbacks[queued->kind];
		pthread_mutex_unlock(&now_lock);
		if (fn)
			fn(channel, queued->message);
	}
	return 1;
}

int NowClipboardChannel_SendFormatListReq(NowClipboardChannel* channel,
                                          const NowClipboardFormatListReq* request)
{
	if (!channel || !request)
		return 0;
	pthread_mutex_lock(&now_lock);
	channel->localFormats = request->formats;
	pthread_cond_broadcast(&channel->answered);
	pthread_mutex_unlock(&now_lock);
	return 1;
}

int NowClipboardChannel_SendFormatListRsp(NowClipboardChannel* channel,
                                          const NowClipboardFormatListRsp* response)
{
	if (!channel || !response)
		return 0;
	pthread_mutex_lock(&now_lock);
	channel->listFlags = response->flags;
	channel->listAnswered = TRUE;
	pthread_cond_broadcast(&channel->answered);
	pthread_mutex_unlock(&now_lock);
	return 1;
}

/* The remote side answers at once with what its clipboard holds under that id. */
int NowClipboardChannel_SendFormatDataReq(NowClipboardChannel* channel,
                                          const NowClipboardFormatDataReq* request)
{
	NowClipboardFormatDataRsp* response;

	if (!channel || !request || !(response = calloc(1, sizeof(NowClipboardFormatDataRsp))))
		return 0;
	pthread_mutex_lock(&now_lock);
	*response = (NowClipboardFormatDataRsp){ 12, FLAG_FAILED, request->sequenceId, request->formatId };
	if (channel->remoteData && request->formatId == channel->remoteFormatId &&
	    (response->formatData = malloc(channel->remoteSize)))
	{
		memcpy(response->formatData, channel->remoteData, channel->remoteSize);
		response->formatSize = channel->remoteSize;
		response->flags = 0;
	}
	now_queue(channel, DATA_RSP, response);
	pthread_mutex_unlock(&now_lock);
	return 1;
}

int NowClipboardChannel_SendFormatDataRsp(NowClipboardChannel* channel,
                                          const NowClipboardFormatDataRsp* response)
{
	if (!channel || !response)
		return 0;
	pthread_mutex_lock(&now_lock);
	free(channel->data);
	channel->data = NULL;
	channel->dataSize = 0;
	if (response->formatSize && response->formatData &&
	    (channel->data = malloc(response->formatSize)))
	{
		memcpy(channel->data, response->formatData, response->formatSize);
		channel->dataSize = response->formatSize;
	}
	channel->dataFlags = response->flags;
	channel->dataAnswered = TRUE;
	pthread_cond_broadcast(&channel->answered);
	pthread_mutex_unlock(&now_lock);
	return 1;
}

/* With the lock held: waits up to 5 s for *flag, and says whether it came. */
static BOOL now_wait(NowClipboardChannel* channel, const BOOL* flag)
{
	struct timespec deadline;

	clock_gettime(CLOCK_REALTIME, &deadline);
	deadline.tv_sec += 5;
	while (!*flag && pthread_cond_timedwait(&channel->answered, &now_lock, &deadline) == 0)
		;
	return *flag;
}

/* With the lock held: the remote id of a format name. */
static uint32_t now_remote_id(NowClipboardChannel* channel, const char* name)
{
	for (uint32_t id = 1; id <= 17; id++)
		if (!strcmp(name, standardNames[id - 1]))
			return id;
	for (int i = 0; i < channel->remoteNameCount; i++)
		if (!strcmp(name, channel->remoteNames[i]))
			return 0xC100 + i;
	if (channel->remoteNameCount >= 256)
		return 0;
	channel->remoteNames[channel->remoteNameCount] = strdup(name);
	return 0xC100 + channel->remoteNameCount++;
}

int Peer_ClipboardCopy(NowClipboardChannel* channel, const char* formatName, const void* data,
                       uint32_t size)
{
	NowClipboardFormatListReq* request;
	NowClipboardFormatDef* def;
	size_t length = formatName ? strlen(formatName) : 0;
	int result;

	if (!channel || !length || length > 255 || !(request = calloc(1, sizeof(*request))))
		return -1;
	pthread_mutex_lock(&now_lock);
	free(channel->remoteData);
	channel->remoteData = malloc(size ? size : 1);
	memcpy(channel->remoteData, data, size);
	channel->remoteSize = size;
	channel->remoteFormatId = now_remote_id(channel, formatName);

	request->subtype = 9;
	request->sequenceId = channel->sequenceId++;
	request->formats.count = 1;
	def = &request->formats.items[0];
	def->id = channel->remoteFormatId;
	def->name.len = (uint8_t)length;
	memcpy(def->name.str, formatName, length);
	channel->listAnswered = FALSE;
	now_queue(channel, LIST_REQ, request);
	result = now_wait(channel, &channel->listAnswered) ? channel->listFlags : -1;
	pthread_mutex_unlock(&now_lock);
	return result;
}

/* With the lock held: the id under which this side's last list names formatName, or 0. */
static uint32_t now_local_id(NowClipboardChannel* channel, const char* formatName)
{
	size_t length = strlen(formatName);

	for (uint32_t i = 0; i < channel->localFormats.count && i < 256; i++)
	{
		NowClipboardFormatDef* def = &channel->localFormats.items[i];

		if (def->name.len == length && !memcmp(def->name.str, formatName, length))
			return def->id;
	}
	return 0;
}

int Peer_ClipboardPaste(NowClipboardChannel* channel, const char* formatName, void* buffer,
                        uint32_t size)
{
	NowClipboardFormatDataReq* request;
	struct timespec deadline;
	uint32_t formatId;
	int result = -1;

	if (!channel || !formatName || !(request = calloc(1, sizeof(*request))))
		return -1;
	clock_gettime(CLOCK_REALTIME, &deadline);
	deadline.tv_sec += 5;
	pthread_mutex_lock(&now_lock);
	while (!(formatId = now_local_id(channel, formatName)) &&
	       pthread_cond_timedwait(&channel->answered, &now_lock, &deadline) == 0)
		;
	if (!formatId)
	{
		pthread_mutex_unlock(&now_lock);
		free(request);
		return -1;
	}
	*request = (NowClipboardFormatDataReq){ 11, 0, channel->sequenceId, formatId };
	channel->dataAnswered = FALSE;
	now_queue(channel, DATA_REQ, request);
	if (now_wait(channel, &channel->dataAnswered) && !(channel->dataFlags & FLAG_FAILED))
	{
		memcpy(buffer, channel->data, channel->dataSize < size ? channel->dataSize : size);
		result = (int)channel->dataSize;
	}
	pthread_mutex_unlock(&now_lock);
	return result;
}

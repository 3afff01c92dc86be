/* Stand-in for the native remote-desktop engine (NowNative.dll.so): the file-transfer channel, its
 * sessions and the remote side's requests. A thread "sends" each active session's file by
 * reading it in chunks. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#include "now.h"

/* src/FileTransferState.cs */
enum
{
	COMPLETED = 0,
	ACTIVE = 1,
	CANCELED = 2,
	PAUSED = 3
};

static const char* callbackNames[] = { "OnUpdate",    "OnFinish",    "OnCancelRsp",
	                                   "OnCancelReq", "OnAbort",     "OnResumeRsp",
	                                   "OnResumeReq", "OnRetryRsp",  "OnSuspendRsp" };
enum
{
	ON_UPDATE,
	ON_FINISH,
	ON_CANCEL_RSP,
	ON_CANCEL_REQ,
	ON_ABORT,
	ON_RESUME_RSP,
	ON_RESUME_REQ,
	ON_RETRY_RSP,
	ON_SUSPEND_RSP,
	CALLBACK_COUNT
};

typedef int (*fnFileTransferCallback)(void* channel, void* session, void* message);

typedef struct NowFileTransferSession
{
	uint16_t id;
	uint32_t state;
	char* fileName;
	FILE* file;
	uint64_t fileSize, transferSize;
	struct NowFileTransferSession* next;
} NowFileTransferSession;

struct NowFileTransferChannel
{
	fnFileTransferCallback callbacks[CALLBACK_COUNT];
	BOOL started, stopping;
	pthread_t thread;
	NowFileTransferSession* sessions;
	uint16_t lastId;
};

NowFileTransferChannel* now_file_transfer_new(void)
{
	return calloc(1, sizeof(NowFileTransferChannel));
}

static void now_call(NowFileTransferChannel* channel, int callback, NowFileTransferSession* session)
{
	fnFileTransferCallback fn;

	pthread_mutex_lock(&now_lock);
	fn = channel->callbacks[callback];
	pthread_mutex_unlock(&now_lock);
	if (fn)
		fn(channel, session, NULL);
}

int NowTie_SetCallback(NowFileTransferChannel* channel, const char* name, void* fn)
{
	for (int i = 0; channel && name && i < CALLBACK_COUNT; i++)
	{
		if (!strcmp(name, callbackNames[i]))
		{
			pthread_mutex_lock(&now_lock);
			channel->callbacks[i] = (fnFileTransferCallback)fn;
			pthread_mutex_unlock(&now_lock);
			return TIE_TRUE;
		}
	}
	return TIE_FALSE;
}

/* Opens path for the session: its name is the path's last part, its size the file's. */
static BOOL now_open_file(NowFileTransferSession* session, const char* path)
{
	struct stat st;
	FILE* file = path ? fopen(path, "rb") : NULL;
	const char* name;

	if (!file || fstat(fileno(file), &st) || !S_ISREG(st.st_mode))
	{
		if (file)
			fclose(file);
		return FALSE;
	}
	if (session->file)
		fclose(session->file);
	name = strrchr(path, '/');
	now_set_string(&session->fileName, name ? name + 1 : path);
	session->file = file;
	session->fileSize = st.st_size;
	session->transferSize = 0;
	session->state = ACTIVE;
	return TRUE;
}

static void* now_transfer_thread(void* arg)
{
	NowFileTransferChannel* channel = arg;
	NowFileTransferSession* session;
	char* buffer = malloc(65536);
	BOOL stopping = FALSE;

	while (buffer && !stopping)
	{
		pthread_mutex_lock(&now_lock);
		stopping = channel->stopping;
		session = channel->sessions;
		pthread_mutex_unlock(&now_lock);

		/* Sessions are only ever added at the head, so the rest of the list stays as read. */
		for (; session && !stopping; session = session->next)
		{
			int events[2] = { -1, -1 };

			pthread_mutex_lock(&now_lock);
			if (session->state == ACTIVE)
			{
				uint64_t left = session->fileSize - session->transferSize;
				size_t want = left < 65536 ? left : 65536;
				size_t read = want ? fread(buffer, 1, want, session->file) : 0;

				session->transferSize += read;
				if (read < want)
				{
					session->state = CANCELED;
					events[0] = ON_ABORT;
				}
				else
				{
					events[0] = ON_UPDATE;
					if (session->transferSize >= session->fileSize)
					{
						session->state = COMPLETED;
						events[1] = ON_FINISH;
					}
				}
			}
			pthread_mutex_unlock(&now_lock);

			for (int i = 0; i < 2; i++)
				if (events[i] >= 0)
					now_call(channel, events[i], session);
		}
		usleep(1000);
	}
	free(buffer);
	return NULL;
}

void NowFileTransferChannel_Start(NowFileTransferChannel* channel)
{
	if (!channel || channel->started)
		return;
	channel->stopping = FALSE;
	channel->started = pthread_create(&channel->thread, NULL, now_transfer_thread, channel) == 0;
}

void NowFileTransferChannel_Stop(NowFileTransferChannel* channel)
{
	if (!channel || !channel->started)
		return;
	pthread_mutex_lock(&now_lock);
	channel->stopping = TRUE;
	pthread_mutex_unlock(&now_lock);
	pthread_join(channel->thread, NULL);
	channel->started = FALSE;
}

int NowFileTransferChannel_Create(NowFileTransferChannel* channel, void** result, const char* path)
{
	NowFileTransferSession* session;

	*result = NULL;
	if (!channel || !channel->started || !(session = calloc(1, sizeof(NowFileTransferSession))))
		return TIE_FALSE;
	pthread_mutex_lock(&now_lock);
	if (!now_open_file(session, path))
	{
		pthread_mutex_unlock(&now_lock);
		free(session);
		return TIE_FALSE;
	}
	session->id = ++channel->lastId;
	session->next = channel->sessions;
	channel->sessions = session;
	pthread_mutex_unlock(&now_lock);
	*result = session;
	return TIE_TRUE;
}

void* NowFileTransferChannel_GetSessionById(NowFileTransferChannel* channel, uint16_t id)
{
	NowFileTransferSession* session = channel ? channel->sessions : NULL;

	while (session && session->id != id)
		session = session->next;
	return session;
}

/* Moves a session whose state is in the mask (bit 1 << state) to another, then calls back. */
static int now_change_state(NowFileTransferChannel* channel, NowFileTransferSession* session,
                            int fromMask, uint32_t to, int callback)
{
	BOOL changed;

	if (!channel || !session)
		return TIE_FALSE;
	pthread_mutex_lock(&now_lock);
	if ((changed = ((1 << session->state) & fromMask) != 0))
		session->state = to;
	pthread_mutex_unlock(&now_lock);
	if (changed)
		now_call(channel, callback, session);
	return changed ? TIE_TRUE : TIE_FALSE;
}

int NowFileTransferChannel_Suspend(NowFileTransferChannel* channel, NowFileTransferSession* session)
{
	return now_change_state(channel, session, 1 << ACTIVE, PAUSED, ON_SUSPEND_RSP);
}

int NowFileTransferChannel_Resume(NowFileTransferChannel* channel, NowFileTransferSession* session)
{
	return now_change_state(channel, session, 1 << PAUSED, ACTIVE, ON_RESUME_RSP);
}

int NowFileTransferChannel_Cancel(NowFileTransferChannel* channel, NowFileTransferSession* session)
{
	return now_change_state(channel, session, 1 << ACTIVE | 1 << PAUSED, CANCELED, ON_CANCEL_RSP);
}

int NowFileTransferChannel_Retry(NowFileTransferChannel* channel, void** result, const char* path,
                                 uint16_t id)
{
	NowFileTransferSession* session = NowFileTransferChannel_GetSessionById(channel, id);
	BOOL reopened;

	*result = NULL;
	if (!session)
		return TIE_FALSE;
	pthread_mutex_lock(&now_lock);
	reopened = session->state == CANCELED && now_open_file(session, path);
	pthread_mutex_unlock(&now_lock);
	if (!reopened)
		return TIE_FALSE;
	now_call(channel, ON_RETRY_RSP, session);
	*result = session;
	return TIE_TRUE;
}

uint64_t NowFileTransferSessionContext_GetFileSize(NowFileTransferSession* session)
{
	return session ? session->fileSize : 0;
}

uint64_t NowFileTransferSessionContext_GetTransferSize(NowFileTransferSession* session)
{
	return session ? session->transferSize : 0;
}

const char* NowFileTransferSessionContext_GetFileName(NowFileTransferSession* session)
{
	return session ? session->fileName : NULL;
}

uint16_t NowFileTransferSessionContext_GetId(NowFileTransferSession* session)
{
	return session ? session->id : 0;
}

/* The remote side asks to cancel or resume one of the sessions. */
int Peer_FileTransferRequest(NowFileTransferChannel* channel, uint16_t id, const char* request)
{
	NowFileTransferSession* session = NowFileTransferChannel_GetSessionById(channel, id);

	if (request && !strcmp(request, "Cancel"))
		return now_change_state(channel, session, 1 << ACTIVE | 1 << PAUSED, CANCELED, ON_CANCEL_REQ);
	if (request && !strcmp(request, "Resume"))
		return now_change_state(channel, session, 1 << PAUSED, ACTIVE, ON_RESUME_REQ);
	return TIE_FALSE;
}

/* Stand-in for Windows' user32 (user32.dll.so): window classes and windows, per-thread message
 * queues, and the clipboard with delayed rendering and format listeners. Events and waits are
 * WinPR's. */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <winpr/synch.h>

#define WM_CREATE 0x0001
#define WM_DESTROY 0x0002
#define WM_RENDERFORMAT 0x0305
#define WM_RENDERALLFORMATS 0x0306
#define WM_CLIPBOARDUPDATE 0x031D
#define MAX_WINDOWS 256

typedef intptr_t (*WindowProc)(void* hwnd, uint32_t message, uintptr_t wParam, intptr_t lParam);

typedef struct
{
	uint32_t cbSize, style;
	WindowProc lpfnWndProc;
	int cbClsExtra, cbWndExtra;
	void *hInstance, *hIcon, *hCursor, *hbrBackground;
	const char *lpszMenuName, *lpszClassName;
	void* hIconSm;
} WindowClassEx;

typedef struct
{
	void *lpCreateParams, *hInstance, *hMenu, *hwndParent;
	int cy, cx, y, x;
	int style;
	const char *lpszName, *lpszClass;
	uint32_t dwExStyle;
} CreateStruct;

typedef struct
{
	void* hwnd;
	uint32_t message;
	uintptr_t wParam;
	intptr_t lParam;
	uint32_t time;
	int32_t x, y;
} Message;

/* A message sent from another thread: the sender waits for done. Whichever side lets go last
 * frees it. */
typedef struct
{
	intptr_t result;
	BOOL done;
	int refs;
} Sent;

typedef struct QueuedMessage
{
	Message message;
	Sent* sent;
	struct QueuedMessage* next;
} QueuedMessage;

typedef struct Queue
{
	pthread_t thread;
	HANDLE event; /* set while the queue is not empty */
	QueuedMessage *head, *tail;
	struct Queue* next;
} Queue;

typedef struct
{
	BOOL used;
	WindowProc proc;
	pthread_t thread;
	intptr_t userData;
} Window;

typedef struct
{
	char* name;
	WindowProc proc;
} WindowClass;

typedef struct
{
	uint32_t format;
	void* data; /* NULL: offered for delayed rendering */
} ClipboardFormat;

void* GlobalFree(void* hMem);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t replied = PTHREAD_COND_INITIALIZER;
static __thread Sent* dispatching;
static Queue* queues;
static Window windows[MAX_WINDOWS];
static int windowCount;
static WindowClass classes[32];
static int classCount;
static char* formatNames[256];
static int formatNameCount;

static struct
{
	BOOL open, changed;
	void *opener, *owner;
	ClipboardFormat formats[64];
	int count;
	void* listeners[32];
	int listenerCount;
} clipboard;

static Window* find_window(void* hwnd)
{
	intptr_t index = (intptr_t)hwnd;

	return (index > 0 && index <= windowCount && windows[index - 1].used) ? &windows[index - 1] : NULL;
}

/* With the lock held. */
static Queue* find_queue(pthread_t thread)
{
	Queue* queue;

	for (queue = queues; queue; queue = queue->next)
		if (pthread_equal(queue->thread, thread))
			return queue;
	if ((queue = calloc(1, sizeof(Queue))))
	{
		queue->thread = thread;
		queue->event = CreateEventA(NULL, TRUE, FALSE, NULL);
		queue->next = queues;
		queues = queue;
	}
	return queue;
}

/* With the lock held: queues a message for the window's thread. */
static BOOL post(void* hwnd, uint32_t message, uintptr_t wParam, Sent* sent)
{
	Window* window = find_window(hwnd);
	Queue* queue;
	QueuedMessage* queued;

	if (!window || !(queue = find_queue(window->thread)) || !(queued = calloc(1, sizeof(QueuedMessage))))
		return FALSE;
	queued->message = (Message){ hwnd, message, wParam, 0 };
	queued->sent = sent;
	if (queue->tail)
		queue->tail->next = queued;
	else
		queue->head = queued;
	queue->tail = queued;
	SetEvent(queue->event);
	return TRUE;
}

/* With the lock held. */
static void release(Sent* sent)
{
	if (--sent->refs == 0)
		free(sent);
}

uint16_t RegisterClassExA(const WindowClassEx* wc)
{
	uint16_t atom = 0;

	pthread_mutex_lock(&lock);
	for (int i = 0; i < classCount; i++)
		if (!strcmp(classes[i].name, wc->lpszClassName))
		{
			pthread_mutex_unlock(&lock);
			errno = ERROR_CLASS_ALREADY_EXISTS;
			return 0;
		}
	if (classCount < 32)
	{
		classes[classCount] = (WindowClass){ strdup(wc->lpszClassName), wc->lpfnWndProc };
		atom = 0xC000 + classCount++;
	}
	pthread_mutex_unlock(&lock);
	return atom;
}

void* CreateWindowExA(uint32_t exStyle, const char* className, const char* windowName,
                      uint32_t style, int x, int y, int width, int height, void* parent, void* menu,
                      void* instance, void* param)
{
	CreateStruct create = { param, instance, menu, parent, height, width, y, x, style, windowName,
		                    className, exStyle };
	WindowProc proc = NULL;
	void* hwnd = NULL;

	pthread_mutex_lock(&lock);
	for (int i = 0; i < classCount; i++)
		if (!strcmp(classes[i].name, className))
			proc = classes[i].proc;
	if (proc && windowCount < MAX_WINDOWS && find_queue(pthread_self()))
	{
		windows[windowCount] = (Window){ TRUE, proc, pthread_self(), 0 };
		hwnd = (void*)(intptr_t)++windowCount;
	}
	pthread_mutex_unlock(&lock);
	if (hwnd)
		proc(hwnd, WM_CREATE, 0, (intptr_t)&create);
	return hwnd;
}

BOOL DestroyWindow(void* hwnd)
{
	Window* window;
	WindowProc proc;

	pthread_mutex_lock(&lock);
	window = find_window(hwnd);
	proc = window ? window->proc : NULL;
	pthread_mutex_unlock(&lock);
	if (!proc)
		return FALSE;
	if (clipboard.owner == hwnd)
		proc(hwnd, WM_RENDERALLFORMATS, 0, 0);
	proc(hwnd, WM_DESTROY, 0, 0);
	pthread_mutex_lock(&lock);
	window->used = FALSE;
	if (clipboard.owner == hwnd)
		clipboard.owner = NULL;
	pthread_mutex_unlock(&lock);
	return TRUE;
}

intptr_t GetWindowLongPtrA(int hwnd, int index)
{
	Window* window;
	intptr_t value;

	pthread_mutex_lock(&lock);
	window = find_window((void*)(intptr_t)hwnd);
	value = (window && index == -21) ? window->userData : 0;
	pthread_mutex_unlock(&lock);
	return value;
}

intptr_t SetWindowLongPtrA(void* hwnd, int index, intptr_t value)
{
	Window* window;
	intptr_t previous = 0;

	pthread_mutex_lock(&lock);
	if ((window = find_window(hwnd)) && index == -21)
	{
		previous = window->userData;
		window->userData = value;
	}
	pthread_mutex_unlock(&lock);
	return previous;
}

intptr_t DefWindowProcA(void* hwnd, uint32_t message, uintptr_t wParam, intptr_t lParam)
{
	return 0;
}

BOOL TranslateMessage(const Message* message)
{
	return FALSE;
}

BOOL PeekMessageA(Message* message, void* hwnd, uint32_t filterMin, uint32_t filterMax,
                  uint32_t remove)
{
	Queue* queue;
	QueuedMessage* queued = NULL;

	pthread_mutex_lock(&lock);
	if ((queue = find_queue(pthread_self())) && (queued = queue->head))
	{
		if (!(queue->head = queued->next))
		{
			queue->tail = NULL;
			ResetEvent(queue->event);
		}
		*message = queued->message;
		dispatching = queued->sent;
		free(queued);
	}
	pthread_mutex_unlock(&lock);
	return queued != NULL;
}

intptr_t DispatchMessageA(const Message* message)
{
	Window* window;
	WindowProc proc;
	Sent* sent = dispatching;
	intptr_t result = 0;

	dispatching = NULL;
	pthread_mutex_lock(&lock);
	window = find_window(message->hwnd);
	proc = window ? window->proc : NULL;
	pthread_mutex_unlock(&lock);
	if (proc)
		result = proc(message->hwnd, message->message, message->wParam, message->lParam);
	if (sent)
	{
		pthread_mutex_lock(&lock);
		sent->result = result;
		sent->done = TRUE;
		pthread_cond_broadcast(&replied);
		release(sent);
		pthread_mutex_unlock(&lock);
	}
	return result;
}

uint32_t MsgWaitForMultipleObjectsEx(uint32_t count, const HANDLE* handles, uint32_t milliseconds,
                                     uint32_t wakeMask, uint32_t flags)
{
	HANDLE all[MAXIMUM_WAIT_OBJECTS];
	Queue* queue;

	if (count >= MAXIMUM_WAIT_OBJECTS)
		return WAIT_FAILED;
	pthread_mutex_lock(&lock);
	queue = find_queue(pthread_self());
	pthread_mutex_unlock(&lock);
	memcpy(all, handles, sizeof(HANDLE) * count);
	all[count] = queue->event;
	return WaitForMultipleObjects(count + 1, all, FALSE, milliseconds);
}

/* Clipboard */

BOOL OpenClipboard(void* hwnd)
{
	BOOL opened;

	pthread_mutex_lock(&lock);
	if ((opened = !clipboard.open))
	{
		clipboard.open = TRUE;
		clipboard.opener = hwnd;
	}
	pthread_mutex_unlock(&lock);
	return opened;
}

BOOL EmptyClipboard(void)
{
	BOOL open;

	pthread_mutex_lock(&lock);
	if ((open = clipboard.open))
	{
		for (int i = 0; i < clipboard.count; i++)
			GlobalFree(clipboard.formats[i].data);
		clipboard.count = 0;
		clipboard.owner = clipboard.opener;
		clipboard.changed = TRUE;
	}
	pthread_mutex_unlock(&lock);
	return open;
}

/* Rendering a format that is offered for delayed rendering does not change the content. */
void* SetClipboardData(uint32_t format, void* data)
{
	int i = 0;

	pthread_mutex_lock(&lock);
	if (!clipboard.open || format == 0)
	{
		pthread_mutex_unlock(&lock);
		return NULL;
	}
	while (i < clipboard.count && clipboard.formats[i].format != format)
		i++;
	if (i < clipboard.count)
	{
		clipboard.changed |= clipboard.formats[i].data != NULL;
		GlobalFree(clipboard.formats[i].data);
		clipboard.formats[i].data = data;
	}
	else if (i < 64)
	{
		clipboard.formats[clipboard.count++] = (ClipboardFormat){ format, data };
		clipboard.changed = TRUE;
	}
	else
		data = NULL;
	pthread_mutex_unlock(&lock);
	return data;
}

/* With the lock held. */
static ClipboardFormat* find_format(uint32_t format)
{
	for (int i = 0; i < clipboard.count; i++)
		if (clipboard.formats[i].format == format)
			return &clipboard.formats[i];
	return NULL;
}

void* GetClipboardData(uint32_t format)
{
	ClipboardFormat* entry;
	Window* owner;
	void* data = NULL;

	pthread_mutex_lock(&lock);
	if (!clipboard.open || !(entry = find_format(format)) || (data = entry->data) ||
	    !(owner = find_window(clipboard.owner)))
	{
		pthread_mutex_unlock(&lock);
		return data;
	}
	if (pthread_equal(owner->thread, pthread_self()))
	{
		WindowProc proc = owner->proc;
		void* hwnd = clipboard.owner;

		pthread_mutex_unlock(&lock);
		proc(hwnd, WM_RENDERFORMAT, format, 0);
		pthread_mutex_lock(&lock);
	}
	else
	{
		Sent* sent = calloc(1, sizeof(Sent));
		struct timespec deadline;

		clock_gettime(CLOCK_REALTIME, &deadline);
		deadline.tv_sec += 10;
		if (sent && (sent->refs = 2, post(clipboard.owner, WM_RENDERFORMAT, format, sent)))
		{
			while (!sent->done && pthread_cond_timedwait(&replied, &lock, &deadline) == 0)
				;
			release(sent);
		}
		else
			free(sent);
	}
	data = (entry = find_format(format)) ? entry->data : NULL;
	pthread_mutex_unlock(&lock);
	return data;
}

BOOL CloseClipboard(void)
{
	BOOL open;

	pthread_mutex_lock(&lock);
	if ((open = clipboard.open))
	{
		clipboard.open = FALSE;
		for (int i = 0; clipboard.changed && i < clipboard.listenerCount; i++)
			post(clipboard.listeners[i], WM_CLIPBOARDUPDATE, 0, NULL);
		clipboard.changed = FALSE;
	}
	pthread_mutex_unlock(&lock);
	return open;
}

void* GetClipboardOwner(void)
{
	return clipboard.owner;
}

BOOL AddClipboardFormatListener(void* hwnd)
{
	BOOL added;

	pthread_mutex_lock(&lock);
	if ((added = clipboard.listenerCount < 32))
		clipboard.listeners[clipboard.listenerCount++] = hwnd;
	pthread_mutex_unlock(&lock);
	return added;
}

BOOL RemoveClipboardFormatListener(void* hwnd)
{
	BOOL removed = FALSE;

	pthread_mutex_lock(&lock);
	for (int i = 0; i < clipboard.listenerCount; i++)
		if (clipboard.listeners[i] == hwnd)
		{
			clipboard.listeners[i--] = clipboard.listeners[--clipboard.listenerCount];
			removed = TRUE;
		}
	pthread_mutex_unlock(&lock);
	return removed;
}

/* FALSE, with the count needed, when the array is too small. */
BOOL GetUpdatedClipboardFormats(uint32_t* formats, uint32_t size, uint32_t* count)
{
	BOOL fits;

	pthread_mutex_lock(&lock);
	*count = clipboard.count;
	if ((fits = (uint32_t)clipboard.count <= size))
		for (int i = 0; i < clipboard.count; i++)
			formats[i] = clipboard.formats[i].format;
	pthread_mutex_unlock(&lock);
	return fits;
}

uint32_t RegisterClipboardFormatA(const char* name)
{
	uint32_t format = 0;

	if (!name || !*name)
		return 0;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < formatNameCount && !format; i++)
		if (!strcasecmp(formatNames[i], name))
			format = 0xC000 + i;
	if (!format && formatNameCount < 256)
	{
		formatNames[formatNameCount] = strdup(name);
		format = 0xC000 + formatNameCount++;
	}
	pthread_mutex_unlock(&lock);
	return format;
}

int GetClipboardFormatNameA(uint32_t format, char* name, int size)
{
	int length = 0;

	pthread_mutex_lock(&lock);
	if (size > 0 && format >= 0xC000 && format < 0xC000u + formatNameCount)
	{
		length = strlen(formatNames[format - 0xC000]);
		if (length > size - 1)
			length = size - 1;
		memcpy(name, formatNames[format - 0xC000], length);
		name[length] = 0;
	}
	pthread_mutex_unlock(&lock);
	return length;
}

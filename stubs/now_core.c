/* Stand-in for the native remote-desktop engine (NowNative.dll.so): events and waits (WinPR's),
 * settings, licence, i18n, invitation links, sessions with their input, screens and permission
 * prompt, and the remote machine's side of them (Peer_*). */
#include <stdlib.h>
#include <string.h>

#include "now.h"

pthread_mutex_t now_lock = PTHREAD_MUTEX_INITIALIZER;

void now_set_string(char** dst, const char* src)
{
	free(*dst);
	*dst = src ? strdup(src) : NULL;
}

HANDLE WinPR_CreateEvent(LPSECURITY_ATTRIBUTES attributes, BOOL manualReset, BOOL initialState,
                         LPCSTR name)
{
	return CreateEventA(attributes, manualReset, initialState, name);
}

BOOL WinPR_SetEvent(HANDLE event)
{
	return SetEvent(event);
}

BOOL WinPR_ResetEvent(HANDLE event)
{
	return ResetEvent(event);
}

BOOL WinPR_CloseHandle(HANDLE handle)
{
	return CloseHandle(handle);
}

DWORD NowTie_WaitForMultipleObjects(DWORD count, const HANDLE* handles, BOOL waitAll, DWORD timeout)
{
	return WaitForMultipleObjects(count, handles, waitAll, timeout);
}

/* Settings */

typedef struct
{
	uint32_t targetPort, qualityMode, loggingLevel, loginSessionType;
	char *targetHostname, *targetId, *targetUsername, *targetPassword;
	BOOL disableWallpaper, disableFullWindowDrag, disableMenuAnimations;
} NowSettings;

void* NowSettings_New(int argc, char** argv)
{
	(void)argc;
	(void)argv;
	return calloc(1, sizeof(NowSettings));
}

#define NOW_SETTING(name, type, field)                          \
	type NowSettings_Get##name(NowSettings* settings)           \
	{                                                           \
		return settings ? settings->field : 0;                  \
	}                                                           \
	void NowSettings_Set##name(NowSettings* settings, type value) \
	{                                                           \
		if (settings)                                           \
			settings->field = value;                            \
	}

#define NOW_STRING_SETTING(name, field)                                \
	const char* NowSettings_Get##name(NowSettings* settings)           \
	{                                                                  \
		return settings ? settings->field : NULL;                      \
	}                                                                  \
	void NowSettings_Set##name(NowSettings* settings, const char* value) \
	{                                                                  \
		if (settings)                                                  \
			now_set_string(&settings->field, value);                   \
	}

NOW_SETTING(TargetPort, uint32_t, targetPort)
NOW_SETTING(QualityMode, uint32_t, qualityMode)
NOW_SETTING(LoggingLevel, uint32_t, loggingLevel)
NOW_SETTING(PreferredLoginSessionType, uint32_t, loginSessionType)
NOW_SETTING(DisableWallpaper, BOOL, disableWallpaper)
NOW_SETTING(DisableFullWindowDrag, BOOL, disableFullWindowDrag)
NOW_SETTING(DisableMenuAnimations, BOOL, disableMenuAnimations)
NOW_STRING_SETTING(TargetHostname, targetHostname)
NOW_STRING_SETTING(TargetId, targetId)
NOW_STRING_SETTING(TargetUsername, targetUsername)
NOW_STRING_SETTING(TargetPassword, targetPassword)

/* Licence: the stand-in holds no keys, so no serial is ever parsed. */

typedef struct
{
	int count;
} NowLicense;

void* NowLicense_New(void)
{
	return calloc(1, sizeof(NowLicense));
}

void NowLicense_Free(NowLicense* license)
{
	free(license);
}

int NowLicense_Parse(NowLicense* license, const char* serial)
{
	(void)license;
	(void)serial;
	return TIE_FALSE;
}

int NowLicense_GetCount(NowLicense* license)
{
	return license ? license->count : 0;
}

BOOL NowLicense_IsExpired(NowLicense* license)
{
	return license ? TRUE : FALSE;
}

BOOL NowLicense_IsTrial(NowLicense* license)
{
	return FALSE;
}

BOOL NowLicense_IsLegacy(NowLicense* license)
{
	return FALSE;
}

uint32_t NowLicense_GetProduct(NowLicense* license)
{
	return 0;
}

uint32_t NowLicense_GetFlags(NowLicense* license)
{
	return 0;
}

uint32_t NowLicense_GetType(NowLicense* license)
{
	return 0;
}

BOOL NowLicense_GetExpirationDate(NowLicense* license, int* day, int* month, int* year)
{
	*day = *month = *year = 0;
	return FALSE;
}

/* I18n: one object for the process. */

typedef struct
{
	char* language;
} NowI18n;

static NowI18n* i18n;

void* NowI18n_Get(BOOL create)
{
	(void)create;
	pthread_mutex_lock(&now_lock);
	if (!i18n)
		i18n = calloc(1, sizeof(NowI18n));
	pthread_mutex_unlock(&now_lock);
	return i18n;
}

void NowI18n_SetLanguage(NowI18n* object, const char* language)
{
	if (object)
		now_set_string(&object->language, language);
}

int NowI18n_Init(NowI18n* object)
{
	return (object && object->language) ? TIE_TRUE : TIE_FALSE;
}

void NowI18n_Release(void)
{
	pthread_mutex_lock(&now_lock);
	if (i18n)
		free(i18n->language);
	free(i18n);
	i18n = NULL;
	pthread_mutex_unlock(&now_lock);
}

/* Invitation: wayk://<target id>?den=<den url> */

typedef struct
{
	char* targetId;
	char* denUrl;
} NowInvitation;

static BOOL now_parse_link(const char* link, char** targetId, char** denUrl)
{
	const char* prefix = "wayk://";
	const char* den;
	size_t start = strlen(prefix);

	if (!link || strncmp(link, prefix, start) || !(den = strstr(link + start, "?den=")) ||
	    den == link + start || !den[5])
		return FALSE;
	if (targetId)
		*targetId = strndup(link + start, den - link - start);
	if (denUrl)
		*denUrl = strdup(den + 5);
	return TRUE;
}

void* NowInvitation_New(void)
{
	return calloc(1, sizeof(NowInvitation));
}

void NowInvitation_SetWaykLink(NowInvitation* invitation, const char* link)
{
	if (!invitation)
		return;
	now_set_string(&invitation->targetId, NULL);
	now_set_string(&invitation->denUrl, NULL);
	now_parse_link(link, &invitation->targetId, &invitation->denUrl);
}

const char* NowInvitation_GetTargetId(NowInvitation* invitation)
{
	return invitation ? invitation->targetId : NULL;
}

const char* NowInvitation_GetDenUrl(NowInvitation* invitation)
{
	return invitation ? invitation->denUrl : NULL;
}

int NowInvitation_OpenLink(NowInvitation* invitation, const char* link)
{
	return (invitation && now_parse_link(link, NULL, NULL)) ? TIE_TRUE : TIE_FALSE;
}

/* Sessions */

void* Peer_Connect(void)
{
	NowSession* session = calloc(1, sizeof(NowSession));

	if (session)
		session->connected = TRUE;
	return session;
}

void* Peer_Open(NowSession* session, const char* name)
{
	void* object = NULL;

	if (!session || !name)
		return NULL;
	pthread_mutex_lock(&now_lock);
	if (!strcmp(name, "Pfp"))
		object = &session->pfp;
	else if (!strcmp(name, "Clipboard"))
		object = session->clipboard ? session->clipboard : (session->clipboard = now_clipboard_new());
	else if (!strcmp(name, "FileTransfer"))
		object = session->fileTransfer ? session->fileTransfer
		                               : (session->fileTransfer = now_file_transfer_new());
	pthread_mutex_unlock(&now_lock);
	return object;
}

void* NowShared_GetInput(NowSession* session)
{
	return session ? &session->input : NULL;
}

void* NowShared_GetSurfaceManager(NowSession* session)
{
	return session ? &session->surfaceManager : NULL;
}

/* Input */

typedef int (*fnMousePosition)(void* param, void* input, uint8_t flags, int16_t x, int16_t y);
typedef int (*fnMouseCursor)(void* param, void* input, NowCursor* cursor);
typedef int (*fnMouseState)(void* param, void* input, uint8_t state);

int NowInput_RegisterCallback(NowInput* input, const char* name, void* fn, void* param)
{
	NowInputCallback* callback = NULL;

	if (!input || !name)
		return TIE_FALSE;
	if (!strcmp(name, "OnMousePosition"))
		callback = &input->onMousePosition;
	else if (!strcmp(name, "OnMouseCursor"))
		callback = &input->onMouseCursor;
	else if (!strcmp(name, "OnMouseState"))
		callback = &input->onMouseState;
	else
		return TIE_FALSE;
	callback->fn = fn;
	callback->param = param;
	return TIE_TRUE;
}

void NowInput_Free(NowInput* input)
{
	if (input)
		input->onMousePosition = input->onMouseCursor = input->onMouseState = (NowInputCallback){ 0 };
}

BOOL NowInput_IsEnabled(NowInput* input)
{
	return input ? input->viewOnly : FALSE;
}

int NowInput_ToggleViewOnlyMode(NowInput* input)
{
	if (!input)
		return TIE_FALSE;
	input->viewOnly = !input->viewOnly;
	return input->viewOnly ? TIE_TRUE : TIE_FALSE;
}

void* NowTie_CreateCursorHandle(const NowCursor* cursor)
{
	NowCursor* handle;

	if (!cursor || !(handle = malloc(sizeof(NowCursor))))
		return NULL;
	*handle = *cursor;
	return handle;
}

int Peer_MouseCursor(NowSession* session, uint16_t width, uint16_t height, uint16_t xHotSpot,
                     uint16_t yHotSpot)
{
	NowCursor cursor = { width, height, xHotSpot, yHotSpot };
	NowInputCallback callback;

	if (!session || !(callback = session->input.onMouseCursor).fn)
		return TIE_FALSE;
	return ((fnMouseCursor)callback.fn)(callback.param, &session->input, &cursor);
}

int Peer_MouseMove(NowSession* session, uint8_t flags, int16_t x, int16_t y)
{
	NowInputCallback callback;

	if (!session || !(callback = session->input.onMousePosition).fn)
		return TIE_FALSE;
	return ((fnMousePosition)callback.fn)(callback.param, &session->input, flags, x, y);
}

int Peer_MouseState(NowSession* session, uint8_t state)
{
	NowInputCallback callback;

	if (!session || !(callback = session->input.onMouseState).fn)
		return TIE_FALSE;
	return ((fnMouseState)callback.fn)(callback.param, &session->input, state);
}

/* Surfaces: the remote machine's screens, side by side. */

void Peer_AddSurface(NowSession* session, uint16_t width, uint16_t height)
{
	NowSurfaceManager* manager;
	NowSurfaceDef* surface;
	int x = 0;

	if (!session || (manager = &session->surfaceManager)->count >= 16)
		return;
	for (int i = 0; i < manager->count; i++)
		x += manager->surfaces[i].width;
	surface = &manager->surfaces[manager->count];
	*surface = (NowSurfaceDef){ manager->count, manager->count ? 0 : 3, x, 0, width, height };
	manager->count++;
}

int NowSurfaceManager_GetSurfaceCount(NowSurfaceManager* manager)
{
	return manager ? manager->count : 0;
}

void* NowSurfaceManager_GetSurface(NowSurfaceManager* manager, uint16_t index)
{
	return (manager && index < manager->count) ? &manager->surfaces[index] : NULL;
}

int NowSurfaceManager_SelectSurface(NowSurfaceManager* manager, uint16_t surfaceId)
{
	int found = -1;

	if (!manager)
		return TIE_FALSE;
	for (int i = 0; i < manager->count; i++)
		if (manager->surfaces[i].surfaceId == surfaceId)
			found = i;
	if (found < 0)
		return TIE_FALSE;
	for (int i = 0; i < manager->count; i++)
		manager->surfaces[i].flags = (manager->surfaces[i].flags & ~2) | (i == found ? 2 : 0);
	return TIE_TRUE;
}

/* Pfp: the texts of the remote user's permission prompt. */

void NowPfp_SetFriendlyName(NowPfp* pfp, const char* name)
{
	if (pfp)
		now_set_string(&pfp->friendlyName, name);
}

void NowPfp_SetFriendlyText(NowPfp* pfp, const char* text)
{
	if (pfp)
		now_set_string(&pfp->friendlyText, text);
}

const char* Peer_GetFriendlyName(NowPfp* pfp)
{
	return pfp ? pfp->friendlyName : NULL;
}

const char* Peer_GetFriendlyText(NowPfp* pfp)
{
	return pfp ? pfp->friendlyText : NULL;
}

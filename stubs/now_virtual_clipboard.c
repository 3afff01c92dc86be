/* Stand-in for the native remote-desktop engine (NowNative.dll.so): the virtual clipboard. WinPR's
 * wClipboard keeps the formats and does the conversions; the stand-in keeps the aliases, the
 * sequence number and the data formats. */
#include <stdlib.h>
#include <string.h>
#include <winpr/clipboard.h>

#include "now.h"

typedef struct
{
	char* alias;
	UINT32 formatId;
} NowFormatAlias;

typedef struct
{
	wClipboard* clipboard;
	UINT32 sequenceNumber;
	UINT32 dataFormats[256];
	UINT32 dataFormatCount;
	NowFormatAlias aliases[64];
	int aliasCount;
} NowVirtualClipboard;

void* NowVirtualClipboard_New(void)
{
	NowVirtualClipboard* vc = calloc(1, sizeof(NowVirtualClipboard));

	if (vc && !(vc->clipboard = ClipboardCreate()))
	{
		free(vc);
		return NULL;
	}
	return vc;
}

void NowVirtualClipboard_Free(NowVirtualClipboard* vc)
{
	if (!vc)
		return;
	for (int i = 0; i < vc->aliasCount; i++)
		free(vc->aliases[i].alias);
	ClipboardDestroy(vc->clipboard);
	free(vc);
}

void NowVirtualClipboard_Lock(NowVirtualClipboard* vc)
{
	if (vc)
		ClipboardLock(vc->clipboard);
}

void NowVirtualClipboard_Unlock(NowVirtualClipboard* vc)
{
	if (vc)
		ClipboardUnlock(vc->clipboard);
}

UINT32 NowVirtualClipboard_GetSequenceNumber(NowVirtualClipboard* vc)
{
	return vc ? vc->sequenceNumber : 0;
}

void NowVirtualClipboard_SetSequenceNumber(NowVirtualClipboard* vc, UINT32 sequenceNumber)
{
	if (vc)
		vc->sequenceNumber = sequenceNumber;
}

UINT32 NowVirtualClipboard_RegisterFormat(NowVirtualClipboard* vc, const char* name)
{
	return (vc && name) ? ClipboardRegisterFormat(vc->clipboard, name) : 0;
}

UINT32 NowVirtualClipboard_GetFormatId(NowVirtualClipboard* vc, const char* name)
{
	if (!vc || !name)
		return 0;
	for (int i = 0; i < vc->aliasCount; i++)
		if (!strcmp(vc->aliases[i].alias, name))
			return vc->aliases[i].formatId;
	return ClipboardGetFormatId(vc->clipboard, name);
}

UINT32 NowVirtualClipboard_RegisterFormatAlias(NowVirtualClipboard* vc, const char* name,
                                               const char* alias)
{
	UINT32 formatId;

	if (!vc || !alias || vc->aliasCount >= 64 ||
	    !(formatId = NowVirtualClipboard_GetFormatId(vc, name)))
		return 0;
	vc->aliases[vc->aliasCount++] = (NowFormatAlias){ strdup(alias), formatId };
	return formatId;
}

const char* NowVirtualClipboard_GetFormatName(NowVirtualClipboard* vc, UINT32 formatId)
{
	return vc ? ClipboardGetFormatName(vc->clipboard, formatId) : NULL;
}

UINT32 NowVirtualClipboard_GetRegisteredFormats(NowVirtualClipboard* vc, UINT32* formatIds,
                                                UINT32 maxFormats)
{
	UINT32* ids = NULL;
	UINT32 count;

	if (!vc)
		return 0;
	count = ClipboardGetRegisteredFormatIds(vc->clipboard, &ids);
	if (formatIds)
		memcpy(formatIds, ids, sizeof(UINT32) * (count < maxFormats ? count : maxFormats));
	free(ids);
	return count;
}

BOOL NowVirtualClipboard_RegisterSynthesizer(NowVirtualClipboard* vc, UINT32 formatId,
                                             UINT32 syntheticId, CLIPBOARD_SYNTHESIZE_FN fn)
{
	return vc ? ClipboardRegisterSynthesizer(vc->clipboard, formatId, syntheticId, fn) : FALSE;
}

BOOL NowVirtualClipboard_RegisterSynthesizerByName(NowVirtualClipboard* vc, const char* formatName,
                                                   const char* syntheticName,
                                                   CLIPBOARD_SYNTHESIZE_FN fn)
{
	UINT32 formatId = NowVirtualClipboard_GetFormatId(vc, formatName);
	UINT32 syntheticId = NowVirtualClipboard_GetFormatId(vc, syntheticName);

	if (!formatId || !syntheticId)
		return FALSE;
	return NowVirtualClipboard_RegisterSynthesizer(vc, formatId, syntheticId, fn);
}

BOOL NowVirtualClipboard_Empty(NowVirtualClipboard* vc)
{
	if (!vc)
		return FALSE;
	vc->dataFormatCount = 0;
	vc->sequenceNumber++;
	return ClipboardEmpty(vc->clipboard);
}

BOOL NowVirtualClipboard_SetDataFormats(NowVirtualClipboard* vc, const UINT32* formatIds,
                                        UINT32 count)
{
	if (!vc || count > 256 || (count && !formatIds))
		return FALSE;
	if (count)
		memcpy(vc->dataFormats, formatIds, sizeof(UINT32) * count);
	vc->dataFormatCount = count;
	vc->sequenceNumber++;
	return TRUE;
}

UINT32 NowVirtualClipboard_GetDataFormats(NowVirtualClipboard* vc, UINT32* formatIds,
                                          UINT32 maxFormats)
{
	if (!vc)
		return 0;
	if (formatIds)
		memcpy(formatIds, vc->dataFormats,
		       sizeof(UINT32) * (vc->dataFormatCount < maxFormats ? vc->dataFormatCount : maxFormats));
	return vc->dataFormatCount;
}

/* src holds data in the first data format; WinPR's synthesizers turn it into formatId's data. */
UINT32 NowVirtualClipboard_ConvertDataFormat(NowVirtualClipboard* vc, UINT32 formatId,
                                             const void* src, UINT32 srcSize, void** dst,
                                             UINT32* dstSize)
{
	*dst = NULL;
	*dstSize = 0;
	if (!vc || !vc->dataFormatCount ||
	    !ClipboardSetData(vc->clipboard, vc->dataFormats[0], src, srcSize))
		return TIE_FALSE;
	*dst = ClipboardGetData(vc->clipboard, formatId, dstSize);
	if (!*dst)
		*dstSize = 0;
	return *dst ? TIE_TRUE : TIE_FALSE;
}

/* Stand-in for Windows' kernel32 (kernel32.dll.so): global memory blocks and the module handle.
 * WaitForSingleObject is WinPR's, reached through this library's link to libwinpr2. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* A movable block: the handle points at this record, not at the data. */
typedef struct
{
	void* data;
	size_t size;
	int locks;
} GlobalBlock;

void* GlobalAlloc(uint32_t flags, int bytes)
{
	GlobalBlock* block = calloc(1, sizeof(GlobalBlock));

	(void)flags;
	if (!block || bytes < 0 || !(block->data = calloc(1, bytes ? bytes : 1)))
	{
		free(block);
		return NULL;
	}
	block->size = bytes;
	return block;
}

void* GlobalLock(void* hMem)
{
	GlobalBlock* block = hMem;

	if (!block)
		return NULL;
	block->locks++;
	return block->data;
}

/* TRUE while the block stays locked, as Windows answers. */
int GlobalUnlock(void* hMem)
{
	GlobalBlock* block = hMem;

	if (!block || block->locks == 0)
		return 0;
	return --block->locks > 0;
}

uint32_t GlobalSize(void* hMem)
{
	return hMem ? (uint32_t)((GlobalBlock*)hMem)->size : 0;
}

void* GlobalFree(void* hMem)
{
	GlobalBlock* block = hMem;

	if (block)
	{
		free(block->data);
		free(block);
	}
	return NULL;
}

void CopyMemory(void* dest, const void* src, uint32_t count)
{
	memmove(dest, src, count);
}

/* Windows' kernel32 exports the copy as RtlMoveMemory; CopyMemory is a header macro. */
void RtlMoveMemory(void* dest, const void* src, uint32_t count) __attribute__((alias("CopyMemory")));

void* GetModuleHandle(const char* name)
{
	return dlopen(name, name ? RTLD_LAZY | RTLD_NOLOAD : RTLD_LAZY);
}

/*
 * Stand-in for Windows' Kernel32, which does not exist here: ReadProcessMemory and
 * WriteProcessMemory, copying with process_vm_readv / process_vm_writev and reporting the count
 * actually copied. Under Mono, Process.Handle points at Mono's handle record, whose "specific"
 * data starts with the process id.
 *
 * Build: gcc -shared -fPIC -o libKernel32.so kernel32.c
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <sys/types.h>
#include <sys/uio.h>

struct mono_handle {
	int type;
	unsigned ref;
	int signalled;
	int in_use;
	pthread_mutex_t signal_mutex;
	pthread_cond_t signal_cond;
	void *specific;
};

static pid_t pid_of(void *process)
{
	return *(pid_t *)((struct mono_handle *)process)->specific;
}

int ReadProcessMemory(void *process, void *address, void *buffer, int size, int *count)
{
	struct iovec local = { buffer, size }, remote = { address, size };
	ssize_t copied = process_vm_readv(pid_of(process), &local, 1, &remote, 1, 0);
	*count = copied < 0 ? 0 : (int)copied;
	return copied > 0;
}

int WriteProcessMemory(void *process, void *address, void *buffer, int size, int *count)
{
	struct iovec local = { buffer, size }, remote = { address, size };
	ssize_t copied = process_vm_writev(pid_of(process), &local, 1, &remote, 1, 0);
	*count = copied < 0 ? 0 : (int)copied;
	return copied > 0;
}

/*
 * Stand-in for appkit.dll, the native device layer that AppKitNet calls, which can't be had here.
 * It is not the real layer: it reads no hardware. It reports this machine's own pointer as device
 * 0, a mouse, and then replays the events of the file named by the environment variable
 * APPKIT_EVENTS (a FIFO works too), one event a line:
 *
 *     delay_ms index device_type event_type A B C
 *
 * in whole numbers, with the values of AppKitNet's DEVICE_TYPE and EVENT_TYPE. Lines of another
 * shape are skipped. The licence check always refuses. Built by the project's build into
 * libappkit.so, which Mono loads for DllImport("appkit.dll").
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MAX_DEVICES 1024
#define DEVICE_TYPE_MOUSE 2
#define EVENT_MOUSE_REL 10

typedef int (*appkit_callback)(int index, int event_type, int a, int b, int c);

static appkit_callback callback;
/* Each reader ends once this no longer holds the number it was started with. */
static volatile int generation;
static int max_users = MAX_DEVICES;
static int delivered_count;
static char delivered[MAX_DEVICES];
static int device_types[MAX_DEVICES];
static char masters[MAX_DEVICES];

static void deliver(int gen, int index, int type, int event_type, int a, int b, int c)
{
	if (gen != generation || index < 0 || index >= MAX_DEVICES)
		return;
	if (!delivered[index])
	{
		if (delivered_count >= max_users)
			return;
		delivered[index] = 1;
		delivered_count++;
	}
	device_types[index] = type;
	if (callback != NULL)
		callback(index, event_type, a, b, c);
}

static void *reader(void *arg)
{
	int gen = (int)(long)arg;
	const char *path = getenv("APPKIT_EVENTS");
	char line[256];
	int delay, index, type, event_type, a, b, c;
	FILE *f;

	deliver(gen, 0, DEVICE_TYPE_MOUSE, EVENT_MOUSE_REL, 0, 0, 0);

	if (path == NULL || (f = fopen(path, "r")) == NULL)
		return NULL;
	while (gen == generation && fgets(line, sizeof line, f) != NULL)
	{
		if (sscanf(line, "%d %d %d %d %d %d %d", &delay, &index, &type, &event_type, &a, &b, &c) != 7)
			continue;
		if (delay > 0)
			usleep(delay * 1000);
		deliver(gen, index, type, event_type, a, b, c);
	}
	fclose(f);
	return NULL;
}

int appkit_event_callback_set(appkit_callback cb)
{
	callback = cb;
	return 0;
}

int appkit_start_network(void)
{
	pthread_t thread;
	int gen = ++generation;

	memset(delivered, 0, sizeof delivered);
	delivered_count = 0;
	if (pthread_create(&thread, NULL, reader, (void *)(long)gen) != 0)
		return 1;
	pthread_detach(thread);
	return 0;
}

int appkit_stop(void)
{
	generation++;
	return 0;
}

int appkit_device_type(int index, int *type)
{
	if (index < 0 || index >= MAX_DEVICES || !delivered[index])
		return 1;
	*type = device_types[index];
	return 0;
}

int appkit_set_max_users(int max)
{
	max_users = max;
	return 0;
}

int appkit_sdk_verify(unsigned long long key, unsigned long long appkey)
{
	return 0;
}

const char *appkit_appcode(void)
{
	return "appkit stand-in";
}

int appkit_device_master(int index)
{
	if (index >= 0 && index < MAX_DEVICES)
		masters[index] = 1;
	return 0;
}

int appkit_device_unmaster(int index)
{
	if (index >= 0 && index < MAX_DEVICES)
		masters[index] = 0;
	return 0;
}

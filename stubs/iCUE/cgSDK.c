/* Stand-in for the Corsair iCUE Game SDK native library (cgSDK.x64_2019): every call succeeds; no device is driven. */
#include <stdlib.h>
#include <string.h>

/* The managed side marshals bool as a 4-byte BOOL and strings as UTF-8 char*. */
typedef int BOOL;

enum { CgSdkE_Success = 0, CgSdkE_InvalidArguments = 5 };

/* Returned by value; the runtime frees the two strings with free(), so they are malloc'ed copies. */
typedef struct {
    char *sdkVersion;
    char *serverVersion;
    int sdkProtocolVersion;
    int serverProtocolVersion;
    BOOL breakingChanges;
} CgSdkProtocolDetails;

static int last_error = CgSdkE_Success;

static BOOL ok_name(const char *name)
{
    last_error = name ? CgSdkE_Success : CgSdkE_InvalidArguments;
    return name != NULL;
}

static BOOL ok(void)
{
    last_error = CgSdkE_Success;
    return 1;
}

BOOL CgSdkSetState(const char *stateName) { return ok_name(stateName); }
BOOL CgSdkClearState(const char *stateName) { return ok_name(stateName); }
BOOL CgSdkSetStateWithKey(const char *stateName, int key) { (void)key; return ok_name(stateName); }
BOOL CgSdkClearStateWithKey(const char *stateName, int key) { (void)key; return ok_name(stateName); }
BOOL CgSdkClearAllStates(void) { return ok(); }
BOOL CgSdkSetEvent(const char *eventName) { return ok_name(eventName); }
BOOL CgSdkSetEventWithKey(const char *eventName, int key) { (void)key; return ok_name(eventName); }
BOOL CgSdkClearAllEvents(void) { return ok(); }
BOOL CgSdkShowProgressBar(const char *progressBarName) { return ok_name(progressBarName); }
BOOL CgSdkSetProgressBarValue(const char *progressBarName, int value) { (void)value; return ok_name(progressBarName); }
BOOL CgSdkHideProgressBar(const char *progressBarName) { return ok_name(progressBarName); }

CgSdkProtocolDetails CgSdkPerformProtocolHandshake(void)
{
    CgSdkProtocolDetails d;
    d.sdkVersion = strdup("3.0.0");
    d.serverVersion = strdup("3.0.0");
    d.sdkProtocolVersion = 3;
    d.serverProtocolVersion = 3;
    d.breakingChanges = 0;
    last_error = CgSdkE_Success;
    return d;
}

int CgSdkGetLastError(void) { return last_error; }
BOOL CgSdkRequestControl(void) { return ok(); }
BOOL CgSdkSetGame(const char *gameName) { return ok_name(gameName); }
BOOL CgSdkReleaseControl(void) { return ok(); }

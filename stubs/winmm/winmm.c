/* Stand-in for the joystick functions of winmm.dll (a Windows DLL; the joystick is a device).
 * The joystick is read from joystick.txt in the working folder: "X Y buttons", e.g.
 * "32767 32767 0" centred, "0 32767 0" X fully left, "32767 32767 2" button 2 held. Without the
 * file there is no joystick. Built by TMQuickControl.csproj as libwinmm.so. */
#include <stdio.h>
#include <string.h>

#define JOYERR_NOERROR 0
#define JOYERR_UNPLUGGED 167

typedef struct
{
    unsigned short wMid, wPid;
    char szPname[32];
    int wXmin, wXmax, wYmin, wYmax, wZmin, wZmax, wNumButtons, wPeriodMin, wPeriodMax;
    int wRmin, wRmax, wUmin, wUmax, wVmin, wVmax, wCaps, wMaxAxes, wNumAxes, wMaxButtons;
    char szRegKey[32];
    char szOEMVxD[260];
} JOYCAPS;

typedef struct { int wXpos, wYpos, wZpos, wButtons; } JOYINFO;

typedef struct
{
    int dwSize, dwFlags, dwXpos, dwYpos, dwZpos, dwRpos, dwUpos, dwVpos;
    int dwButtons, dwButtonNumber, dwPOV, dwReserved1, dwReserved2;
} JOYINFOEX;

static int read_stick(int id, int *x, int *y, int *buttons)
{
    FILE *f = id == 0 ? fopen("joystick.txt", "r") : NULL;
    if (f == NULL) return JOYERR_UNPLUGGED;
    int n = fscanf(f, "%d %d %d", x, y, buttons);
    fclose(f);
    return n == 3 ? JOYERR_NOERROR : JOYERR_UNPLUGGED;
}

int joyGetDevCaps(int id, JOYCAPS *caps, int size)
{
    int x, y, buttons;
    int ret = read_stick(id, &x, &y, &buttons);
    if (ret != JOYERR_NOERROR) return ret;
    memset(caps, 0, sizeof(JOYCAPS));
    strcpy(caps->szPname, "Stand-in joystick");
    caps->wXmax = caps->wYmax = caps->wZmax = 65535;
    caps->wNumButtons = caps->wMaxButtons = 8;
    caps->wNumAxes = caps->wMaxAxes = 2;
    caps->wCaps = 0x33;
    return JOYERR_NOERROR;
}

int joyGetPosEx(int id, JOYINFOEX *info)
{
    int x, y, buttons;
    int ret = read_stick(id, &x, &y, &buttons);
    if (ret != JOYERR_NOERROR) return ret;
    info->dwXpos = x;
    info->dwYpos = y;
    info->dwZpos = 32767;
    info->dwButtons = buttons;
    return JOYERR_NOERROR;
}

int joyGetPos(int id, JOYINFO *info)
{
    int x, y, buttons;
    int ret = read_stick(id, &x, &y, &buttons);
    if (ret != JOYERR_NOERROR) return ret;
    info->wXpos = x;
    info->wYpos = y;
    info->wZpos = 32767;
    info->wButtons = buttons;
    return JOYERR_NOERROR;
}

int joyConfigChanged(int flags)
{
    return JOYERR_NOERROR;
}

int joyReleaseCapture(int id)
{
    return JOYERR_NOERROR;
}

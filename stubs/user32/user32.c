/* Stand-in for Windows' user32.dll display-settings call EnumDisplaySettings, which
 * GDF.Forms.Configuration uses to list the display's resolutions. The display is a device: here
 * the modes come from the X display in $DISPLAY (Xvfb on this machine), through XRandR, or the
 * screen's size when XRandR lists none. Mono loads this as libuser32.so beside the assembly.
 * Build: gcc -shared -fPIC -o libuser32.so user32.c -lX11 -lXrandr */
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/extensions/Xrandr.h>

/* The layout that Configuration.DEVMODE marshals (sequential, natural alignment). */
typedef struct
{
    char dmDeviceName[32];
    int16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    int32_t dmFields, dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    char dmFormName[32];
    int16_t dmLogPixels;
    int32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    int32_t dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2;
    int32_t dmPanningWidth, dmPanningHeight;
} DEVMODE;

/* Fills the width and height of mode modeNum of the default screen; returns 0 past the last
 * mode, for the negative "current"/"registry" numbers (which no caller uses), and when dmSize
 * does not hold the structure's size, as the call requires. */
int EnumDisplaySettings(const char *deviceName, int modeNum, DEVMODE *devMode)
{
    (void)deviceName;
    Display *display = XOpenDisplay(NULL);
    if (display == NULL || modeNum < 0 || devMode->dmSize != sizeof(DEVMODE))
    {
        if (display != NULL)
            XCloseDisplay(display);
        return 0;
    }
    int screen = DefaultScreen(display), count = 0, found = 0, events, errors;
    XRRScreenSize *sizes = XRRQueryExtension(display, &events, &errors) ? XRRSizes(display, screen, &count) : NULL;
    if (count > 0 && modeNum < count)
    {
        devMode->dmPelsWidth = sizes[modeNum].width;
        devMode->dmPelsHeight = sizes[modeNum].height;
        found = 1;
    }
    else if (count == 0 && modeNum == 0)
    {
        devMode->dmPelsWidth = DisplayWidth(display, screen);
        devMode->dmPelsHeight = DisplayHeight(display, screen);
        found = 1;
    }
    XCloseDisplay(display);
    return found;
}

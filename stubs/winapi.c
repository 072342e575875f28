/*
 * Stand-in for the parts of Windows' user32.dll, kernel32.dll, setupapi.dll and winusb.dll that USBC-Copier calls,
 * for running it under Mono on Linux (Mono finds this library through the dllmap entries that dllmap.sh writes).
 *
 * - The clipboard viewer chain: the X CLIPBOARD selection is watched with XFixes; each change (a burst of owner
 *   changes counts once) is posted to the first viewer as WM_DRAWCLIPBOARD, the way Mono's own PostMessage does it:
 *   an X ClientMessage of type _SWF_PostMessageAtom with l[0..3] = hwnd, message, wParam, lParam.
 * - Device notifications: while a window is registered, the device's presence is watched and WM_DEVICECHANGE is
 *   posted with DBT_DEVICEARRIVAL or DBT_DEVICEREMOVECOMPLETE.
 * - The USB Clipboard device is the program device.py on the Unix socket named by USBC_DEVICE_SOCKET. SetupAPI
 *   shows one device interface of its class while that socket answers; CreateFile connects to it, and each
 *   WinUSB transfer is one request to it: op, bRequest, a 32-bit length and the OUT data; the answer is a status
 *   byte, a 32-bit length and the IN data. Reads that find nothing ask again until the pipe's timeout.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <time.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/extensions/Xfixes.h>

#define WM_DEVICECHANGE 0x0219
#define WM_DRAWCLIPBOARD 0x0308
#define DBT_DEVICEARRIVAL 0x8000
#define DBT_DEVICEREMOVECOMPLETE 0x8004
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_GEN_FAILURE 31
#define ERROR_SEM_TIMEOUT 121
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define PIPE_TRANSFER_TIMEOUT 0x03

typedef int BOOL;

/* The USB Clipboard device: its interface class and the path SetupAPI gives for it */
static const unsigned char DeviceClass[16] = {0x6F, 0xBB, 0x45, 0x0F, 0xB5, 0xD4, 0xAD, 0x43,
                                              0x94, 0x9F, 0x20, 0xB5, 0x6E, 0xE4, 0xCA, 0x6B};
static const char DevicePath[] = "\\\\?\\usb#vid_21d1&pid_000f#usbclipboard#{0f45bb6f-d4b5-43ad-949f-20b56ee4ca6b}";
static const unsigned char BulkIn = 0x81, BulkOut = 0x02, InterruptIn = 0x83;

static pthread_mutex_t StateLock = PTHREAD_MUTEX_INITIALIZER;

/* ---- Posting messages to Mono's windows ---- */

static void PostToWindow(Display *Connection, long Hwnd, long Message, long WParam, long LParam)
{
    XEvent Event;
    memset(&Event, 0, sizeof(Event));
    Event.xclient.type = ClientMessage;
    Event.xclient.window = (Window)Hwnd;
    Event.xclient.message_type = XInternAtom(Connection, "_SWF_PostMessageAtom", False);
    Event.xclient.format = 32;
    Event.xclient.data.l[0] = Hwnd;
    Event.xclient.data.l[1] = Message;
    Event.xclient.data.l[2] = WParam;
    Event.xclient.data.l[3] = LParam;
    XSendEvent(Connection, (Window)Hwnd, False, NoEventMask, &Event);
    XFlush(Connection);
}

static int IgnoreXErrors(Display *Connection, XErrorEvent *Error)
{
    (void)Connection;
    (void)Error;
    return 0;
}

static Display *OpenDisplay(void)
{
    XSetErrorHandler(IgnoreXErrors);
    return XOpenDisplay(NULL);
}

/* ---- user32: the clipboard viewer chain ---- */

static long FirstViewer;
static int ClipboardWatcherStarted;

static void *WatchClipboard(void *Unused)
{
    (void)Unused;
    Display *Connection = OpenDisplay();
    if (Connection == NULL)
    {
        return NULL;
    }
    int EventBase, ErrorBase;
    XFixesQueryExtension(Connection, &EventBase, &ErrorBase);
    XFixesSelectSelectionInput(Connection, DefaultRootWindow(Connection), XInternAtom(Connection, "CLIPBOARD", False),
                               XFixesSetSelectionOwnerNotifyMask);
    for (;;)
    {
        XEvent Event;
        XNextEvent(Connection, &Event);
        if (Event.type != EventBase + XFixesSelectionNotify)
        {
            continue;
        }
        /* One copy can change the owner several times: wait for the burst to end */
        do
        {
            usleep(150000);
        } while (XCheckTypedEvent(Connection, EventBase + XFixesSelectionNotify, &Event));
        pthread_mutex_lock(&StateLock);
        long Viewer = FirstViewer;
        pthread_mutex_unlock(&StateLock);
        if (Viewer != 0)
        {
            PostToWindow(Connection, Viewer, WM_DRAWCLIPBOARD, 0, 0);
        }
    }
    return NULL;
}

long SetClipboardViewer(long Hwnd)
{
    pthread_mutex_lock(&StateLock);
    long Previous = FirstViewer;
    FirstViewer = Hwnd;
    if (!ClipboardWatcherStarted)
    {
        pthread_t Thread;
        ClipboardWatcherStarted = pthread_create(&Thread, NULL, WatchClipboard, NULL) == 0;
    }
    pthread_mutex_unlock(&StateLock);
    /* Windows tells a new viewer of the clipboard at once */
    Display *Connection = OpenDisplay();
    if (Connection != NULL)
    {
        PostToWindow(Connection, Hwnd, WM_DRAWCLIPBOARD, 0, 0);
        XCloseDisplay(Connection);
    }
    return Previous;
}

BOOL ChangeClipboardChain(long Remove, long Next)
{
    pthread_mutex_lock(&StateLock);
    if (FirstViewer == Remove)
    {
        FirstViewer = Next;
    }
    pthread_mutex_unlock(&StateLock);
    return 1;
}

/* Messages between windows are only passed on along the viewer chain: they are posted */
int SendMessage(long Hwnd, int Message, long WParam, long LParam)
{
    Display *Connection = OpenDisplay();
    if (Connection != NULL && Hwnd != 0)
    {
        PostToWindow(Connection, Hwnd, Message, WParam, LParam);
    }
    if (Connection != NULL)
    {
        XCloseDisplay(Connection);
    }
    return 0;
}

/* ---- The device's socket ---- */

static int ConnectDevice(void)
{
    const char *Path = getenv("USBC_DEVICE_SOCKET");
    if (Path == NULL || strlen(Path) >= sizeof(((struct sockaddr_un *)0)->sun_path))
    {
        return -1;
    }
    struct sockaddr_un Address;
    memset(&Address, 0, sizeof(Address));
    Address.sun_family = AF_UNIX;
    strcpy(Address.sun_path, Path);
    int Socket = socket(AF_UNIX, SOCK_STREAM, 0);
    if (Socket >= 0 && connect(Socket, (struct sockaddr *)&Address, sizeof(Address)) != 0)
    {
        close(Socket);
        Socket = -1;
    }
    return Socket;
}

static int DevicePresent(void)
{
    int Socket = ConnectDevice();
    if (Socket < 0)
    {
        return 0;
    }
    close(Socket);
    return 1;
}

/* ---- user32: device notifications ---- */

#define MaxNotified 16
static long NotifiedWindows[MaxNotified];
static int PresenceWatcherStarted;

static void *WatchPresence(void *Unused)
{
    (void)Unused;
    Display *Connection = OpenDisplay();
    int WasPresent = DevicePresent();
    while (Connection != NULL)
    {
        usleep(300000);
        int Present = DevicePresent();
        if (Present == WasPresent)
        {
            continue;
        }
        WasPresent = Present;
        pthread_mutex_lock(&StateLock);
        for (int i = 0; i < MaxNotified; i++)
        {
            if (NotifiedWindows[i] != 0)
            {
                PostToWindow(Connection, NotifiedWindows[i], WM_DEVICECHANGE, Present ? DBT_DEVICEARRIVAL : DBT_DEVICEREMOVECOMPLETE, 0);
            }
        }
        pthread_mutex_unlock(&StateLock);
    }
    return NULL;
}

void *RegisterDeviceNotification(long Hwnd, void *Filter, int Flags)
{
    (void)Filter;
    (void)Flags;
    void *Registration = NULL;
    pthread_mutex_lock(&StateLock);
    for (int i = 0; i < MaxNotified && Registration == NULL; i++)
    {
        if (NotifiedWindows[i] == 0)
        {
            NotifiedWindows[i] = Hwnd;
            Registration = &NotifiedWindows[i];
        }
    }
    if (!PresenceWatcherStarted)
    {
        pthread_t Thread;
        PresenceWatcherStarted = pthread_create(&Thread, NULL, WatchPresence, NULL) == 0;
    }
    pthread_mutex_unlock(&StateLock);
    return Registration;
}

BOOL UnregisterDeviceNotification(long *Registration)
{
    pthread_mutex_lock(&StateLock);
    *Registration = 0;
    pthread_mutex_unlock(&StateLock);
    return 1;
}

/* ---- setupapi: one device interface of the USB Clipboard class while the device answers ---- */

typedef struct
{
    uint32_t cbSize;
    unsigned char InterfaceClassGuid[16];
    uint32_t Flags;
    void *Reserved;
} SP_DEVICE_INTERFACE_DATA;

static int DeviceInfoSet;

void *SetupDiGetClassDevs(const unsigned char *ClassGuid, void *Enumerator, void *Parent, int Flags)
{
    (void)ClassGuid;
    (void)Enumerator;
    (void)Parent;
    (void)Flags;
    return &DeviceInfoSet;
}

BOOL SetupDiEnumDeviceInterfaces(void *Set, void *DeviceInfo, const unsigned char *ClassGuid, int Index, SP_DEVICE_INTERFACE_DATA *Data)
{
    (void)Set;
    (void)DeviceInfo;
    if (Index != 0 || memcmp(ClassGuid, DeviceClass, 16) != 0 || !DevicePresent())
    {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    memcpy(Data->InterfaceClassGuid, DeviceClass, 16);
    Data->Flags = 1;
    return 1;
}

BOOL SetupDiGetDeviceInterfaceDetail(void *Set, SP_DEVICE_INTERFACE_DATA *Data, unsigned char *Detail, int DetailSize, int *RequiredSize, void *DeviceInfo)
{
    (void)Set;
    (void)Data;
    (void)DeviceInfo;
    int Needed = 4 + (int)sizeof(DevicePath);
    if (RequiredSize != NULL)
    {
        *RequiredSize = Needed;
    }
    if (Detail == NULL || DetailSize < Needed)
    {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy(Detail + 4, DevicePath, sizeof(DevicePath));
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(void *Set)
{
    (void)Set;
    return 1;
}

/* ---- kernel32 ---- */

long CreateFile(const char *Name, unsigned Access, unsigned Share, void *Security, unsigned Disposition, unsigned Flags, void *Template)
{
    (void)Access;
    (void)Share;
    (void)Security;
    (void)Disposition;
    (void)Flags;
    (void)Template;
    int Socket = (strcmp(Name, DevicePath) == 0) ? ConnectDevice() : -1;
    if (Socket < 0)
    {
        errno = ERROR_FILE_NOT_FOUND;
        return -1;
    }
    return Socket;
}

BOOL CloseHandle(long Handle)
{
    return close((int)Handle) == 0;
}

/* ---- winusb ---- */

typedef struct
{
    int Socket;                 /* -1 once freed */
    pthread_mutex_t Lock;       /* One request and its answer at a time */
    unsigned Timeout[256];      /* Milliseconds, by pipe ID; 0 waits for ever */
} Interface;

typedef struct
{
    unsigned char bLength, bDescriptorType, bInterfaceNumber, bAlternateSetting, bNumEndpoints;
    unsigned char bInterfaceClass, bInterfaceSubClass, bInterfaceProtocol, iInterface;
} USB_INTERFACE_DESCRIPTOR;

typedef struct
{
    int PipeType;
    unsigned char PipeId;
    unsigned short MaximumPacketSize;
    unsigned char Interval;
} WINUSB_PIPE_INFORMATION;

typedef struct __attribute__((packed))
{
    unsigned char RequestType;
    unsigned char Request;
    unsigned short Value;
    unsigned short Index;
    unsigned short Length;
} WINUSB_SETUP_PACKET;

static int SendAll(int Socket, const void *Buffer, size_t Length)
{
    const char *Next = Buffer;
    while (Length > 0)
    {
        ssize_t Sent = send(Socket, Next, Length, MSG_NOSIGNAL);
        if (Sent <= 0)
        {
            return 0;
        }
        Next += Sent;
        Length -= (size_t)Sent;
    }
    return 1;
}

static int ReceiveAll(int Socket, void *Buffer, size_t Length)
{
    char *Next = Buffer;
    while (Length > 0)
    {
        ssize_t Received = recv(Socket, Next, Length, 0);
        if (Received <= 0)
        {
            return 0;
        }
        Next += Received;
        Length -= (size_t)Received;
    }
    return 1;
}

/* One request to the device: OUT data for 'C' and 'B', else the most IN bytes wanted; returns the IN bytes or -1 */
static long Request(Interface *Device, char Op, unsigned char Code, const unsigned char *Out, uint32_t Length, unsigned char *In)
{
    long Result = -1;
    pthread_mutex_lock(&Device->Lock);
    unsigned char Header[6] = {(unsigned char)Op, Code};
    memcpy(Header + 2, &Length, 4);
    unsigned char Answer = 0;
    uint32_t InLength = 0;
    if (Device->Socket >= 0 && SendAll(Device->Socket, Header, 6) && (Out == NULL || SendAll(Device->Socket, Out, Length)) &&
        ReceiveAll(Device->Socket, &Answer, 1) && ReceiveAll(Device->Socket, &InLength, 4) && InLength <= Length &&
        (InLength == 0 || ReceiveAll(Device->Socket, In, InLength)) && Answer == 1)
    {
        Result = InLength;
    }
    pthread_mutex_unlock(&Device->Lock);
    return Result;
}

static long Milliseconds(void)
{
    struct timespec Now;
    clock_gettime(CLOCK_MONOTONIC, &Now);
    return Now.tv_sec * 1000L + Now.tv_nsec / 1000000L;
}

BOOL WinUsb_Initialize(long DeviceHandle, Interface **InterfaceHandle)
{
    int Socket = dup((int)DeviceHandle);
    if (Socket < 0)
    {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    Interface *Device = calloc(1, sizeof(Interface));
    Device->Socket = Socket;
    pthread_mutex_init(&Device->Lock, NULL);
    *InterfaceHandle = Device;
    return 1;
}

BOOL WinUsb_QueryInterfaceSettings(Interface *Device, unsigned char Alternate, USB_INTERFACE_DESCRIPTOR *Descriptor)
{
    (void)Device;
    if (Alternate != 0)
    {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    memset(Descriptor, 0, sizeof(*Descriptor));
    Descriptor->bLength = sizeof(*Descriptor);
    Descriptor->bDescriptorType = 4;
    Descriptor->bNumEndpoints = 3;
    Descriptor->bInterfaceClass = 0xFF;
    return 1;
}

BOOL WinUsb_QueryPipe(Interface *Device, unsigned char Alternate, unsigned char Index, WINUSB_PIPE_INFORMATION *Pipe)
{
    static const unsigned char Ids[3] = {0x81, 0x02, 0x83};
    static const int Types[3] = {2, 2, 3};
    (void)Device;
    if (Alternate != 0 || Index > 2)
    {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    Pipe->PipeType = Types[Index];
    Pipe->PipeId = Ids[Index];
    Pipe->MaximumPacketSize = 64;
    Pipe->Interval = (Types[Index] == 3) ? 1 : 0;
    return 1;
}

BOOL WinUsb_SetPipePolicy(Interface *Device, unsigned char Pipe, unsigned Policy, unsigned Length, unsigned *Value)
{
    if (Policy == PIPE_TRANSFER_TIMEOUT && Length == sizeof(unsigned))
    {
        Device->Timeout[Pipe] = *Value;
    }
    return 1;
}

BOOL WinUsb_ControlTransfer(Interface *Device, WINUSB_SETUP_PACKET Setup, unsigned char *Buffer, unsigned Length, unsigned *Transferred, void *Overlapped)
{
    (void)Overlapped;
    int In = (Setup.RequestType & 0x80) != 0;
    long Done = Request(Device, In ? 'c' : 'C', Setup.Request, In ? NULL : Buffer, Length, Buffer);
    if (Done < 0)
    {
        errno = ERROR_GEN_FAILURE;
        *Transferred = 0;
        return 0;
    }
    *Transferred = In ? (unsigned)Done : Length;
    return 1;
}

BOOL WinUsb_ReadPipe(Interface *Device, unsigned char Pipe, unsigned char *Buffer, unsigned Length, unsigned *Transferred, void *Overlapped)
{
    (void)Overlapped;
    char Op = (Pipe == InterruptIn) ? 'I' : 'b';
    long Deadline = Milliseconds() + Device->Timeout[Pipe];
    *Transferred = 0;
    if (Pipe != InterruptIn && Pipe != BulkIn)
    {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    for (;;)
    {
        long Done = Request(Device, Op, 0, NULL, Length, Buffer);
        if (Done < 0)
        {
            errno = ERROR_GEN_FAILURE;
            return 0;
        }
        if (Done > 0)
        {
            *Transferred = (unsigned)Done;
            return 1;
        }
        if (Device->Timeout[Pipe] != 0 && Milliseconds() >= Deadline)
        {
            errno = ERROR_SEM_TIMEOUT;
            return 0;
        }
        usleep(2000);
    }
}

BOOL WinUsb_WritePipe(Interface *Device, unsigned char Pipe, unsigned char *Buffer, unsigned Length, unsigned *Transferred, void *Overlapped)
{
    (void)Overlapped;
    if (Pipe != BulkOut || Request(Device, 'B', 0, Buffer, Length, NULL) < 0)
    {
        errno = ERROR_GEN_FAILURE;
        *Transferred = 0;
        return 0;
    }
    *Transferred = Length;
    return 1;
}

/* The interface stays allocated, closed, for a thread that may still hold it */
BOOL WinUsb_Free(Interface *Device)
{
    pthread_mutex_lock(&Device->Lock);
    if (Device->Socket >= 0)
    {
        close(Device->Socket);
        Device->Socket = -1;
    }
    pthread_mutex_unlock(&Device->Lock);
    return 1;
}

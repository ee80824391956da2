using System;
using System.Runtime.InteropServices;

/// <summary>
/// Global state of the service software, shared by Form1 and the msclr.interop helpers.
/// </summary>
public static unsafe class Module1
{
    public static bool isServiceComValid;       /* link to the device is open */
    public static bool isDeviceConnected;       /* connected to a supported device */
    public static bool isWrongVersionConnected; /* connected, but wrong device or version */
    public static bool isBootloaderConnected;   /* device is in its bootloader */
    public static bool isEthernetSelected;      /* else USB */
    public static bool isBootloaderMode;        /* short waits */
    public static bool isResetPending;
    public static bool isTimerComEnabled = true;
    public static bool isSeSoTCP_Enabled;       /* local TCP command server on */
    public static bool isBootloader_Running;    /* firmware update running */
    public static bool isApplyLicense_Request;
    public static int DeviceAddress = 1;
    public static int SeSoTCP_Port;
    public static int SeSoTCP_State;
    public static int ke;
    public static uint ReplyTimeout;            /* in ms */
    public static uint TotalTimeout;            /* in ms */
    public static uint bSeSoTimerHandle = 7777u;   /* 7777 = not set */
    public static void* ftHandle;   /* D2XX handle of the USB device */

    /* Requests from the GUI and the local TCP interface, served by timer_com */
    public static bool ReadConfig_RequestGui;
    public static bool WriteConfig_RequestGui;
    public static bool ResetDevice_RequestGui;
    public static bool PAR_ReadRequest_RequestGui;
    public static bool isTxRequest_Float32;
    public static bool isTxRequest_Int32;
    public static bool WriteResetDevice_RequestGui;
    public static bool isMeParCom_ReadRequest;
    public static bool isMeComStringTxRequest;
    public static bool isBootloader_StartCommand_FromGui;
    public static bool isBootloader_StartUpdateRequest;
    public static bool WriteServiceCommAdress_RequestGui;
    public static bool isLUT_Request;
    public static bool isLogin_Request_enablePasswordProtectedContentInCode;
    public static bool isStartMeasurement_Status;

    static readonly Random random = new Random();

    public static int rand()
    {
        return random.Next(0x8000);
    }

    /* Frees native memory taken with Marshal.AllocHGlobal */
    public static void FreeNativeMemory(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    [DllImport("winmm.dll")]
    public static extern uint timeEndPeriod(uint uPeriod);

    /* FTDI D2XX driver library */
    [DllImport("ftd2xx")]
    public static extern uint FT_CreateDeviceInfoList(uint* lpdwNumDevs);
    [DllImport("ftd2xx")]
    public static extern uint FT_Open(int deviceNumber, void** pHandle);
    [DllImport("ftd2xx")]
    public static extern uint FT_SetBaudRate(void* ftHandle, uint dwBaudRate);
    [DllImport("ftd2xx")]
    public static extern uint FT_SetTimeouts(void* ftHandle, uint dwReadTimeout, uint dwWriteTimeout);
    [DllImport("ftd2xx")]
    public static extern uint FT_Purge(void* ftHandle, uint dwMask);
    [DllImport("ftd2xx")]
    public static extern uint FT_Write(void* ftHandle, byte* lpBuffer, uint dwBytesToWrite, uint* lpdwBytesWritten);
    [DllImport("ftd2xx")]
    public static extern uint FT_Read(void* ftHandle, byte* lpBuffer, uint dwBytesToRead, uint* lpdwBytesReturned);
    [DllImport("ftd2xx")]
    public static extern uint FT_ResetPort(void* ftHandle);
    [DllImport("ftd2xx")]
    public static extern uint FT_Close(void* ftHandle);
}

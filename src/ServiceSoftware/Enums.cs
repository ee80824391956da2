namespace ServiceSoftware
{
    /* Error codes carried in the error byte of a device reply (0 = no error) */
    enum EER : byte
    {
        EER_CMD_NOT_AVAILABLE = 1,
        EER_DEVICE_BUSY = 2,
        ERR_GENERAL_COM = 3,
        EER_FORMAT = 4,
        EER_PAR_NOT_AVAILABLE = 5,
        EER_PAR_NOT_WRITABLE = 6,
        EER_PAR_OUT_OF_RANGE = 7,
        EER_PAR_INST_NOT_AVAILABLE = 8,
        ERR_PAR_GENERAL_FAILURE = 9
    }

    /* Time-out sets of CommSetTimeout */
    enum STimeout
    {
        STIME_NORMAL,
        STIME_READBACK,
        STIME_THROTTLE,
        STIME_LONG
    }

    /* Firmware update state reported over the local TCP interface */
    enum BootloaderSeSoTcpStatuses
    {
        Idle,
        Running,
        Done,
        Error
    }

    /* Error flags the device's bootloader answers at the end of an update */
    [System.Flags]
    enum BootloaderErrorStatuses
    {
        FLAG_ERROR = 0x001,
        FLAG_CRC_ERROR = 0x002,
        FLAG_SERVICE_ID_STRING_ERROR = 0x004,
        FLAG_FIRMWAREBRANCH_ERROR = 0x008,
        FLAG_VERSION_TOO_OLD = 0x010,
        FLAG_AES_DECRYPTION_ERROR = 0x020,
        FLAG_SERT_VERSION_ERROR = 0x040,
        FLAG_TOO_OLD_FW = 0x080,
        FLAG_TOO_OLD_FW_RESTRICTION = 0x100,
        FLAG_TOO_NEW_FW_RESTRICTION = 0x200
    }
}

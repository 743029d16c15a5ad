// Stand-in for the enums of Encore's media controller (Encore.MediaController.Common), the card-reader
// software of a workstation, which no package registry serves: written from Encore's callers.
namespace Encore.MediaController.Common
{
    /// <summary>The ways a prescription or therapy data travels between Encore and a device.</summary>
    public enum MCTransportTypes
    {
        CF,
        Com,
        USB,
        Internet
    }

    /// <summary>The outcome of a media operation.</summary>
    public enum MediaControllerStatus
    {
        None,
        Succeeded,
        Success = Succeeded,
        NoMedia,
        Failed
    }

    /// <summary>The kind of card a device takes.</summary>
    public enum DeviceMediaClass
    {
        None,
        CompactFlash
    }

    /// <summary>The device properties a card reader reads from the media.</summary>
    public enum MCDevicePropertyNames
    {
        BlowerHours,
        HumidifierSetting,
        ModemVersion
    }

    /// <summary>Which settings a SetConfig packet carries.</summary>
    public enum MediaControllerSettingType
    {
        Prescription,
        Clock
    }
}

/*
 * Declares an IME mode enum and types shaped like the SetupAPI structures used to change a
 * device's state (DIF_*, DICS_*, SP_DEVINFO_DATA, SP_PROPCHANGE_PARAMS). In those structures the
 * Size field must be set to the marshalled size of the structure before it is passed to SetupAPI.
 */
using System;
using System.Runtime.InteropServices;

namespace CstmFrickBrd.Util
{

    public enum ImeMode
    {
        None = 0,
        Japanese = 1,
        English = 2
    }
    
    /// <summary>
    /// Flags, so scopes can be combined with bitwise OR.
    /// </summary>
    [Flags]
    internal enum Scopes
    {
        Global = 1,
        ConfigSpecific = 2,
        ConfigGeneral = 4
    }

    /// <summary>
    /// SetupAPI installation function codes (DIF_*).
    /// </summary>
    internal enum DiFunction
    {
        PropertyChange = 0x12
    }

    /// <summary>
    /// SetupAPI state changes of a device (DICS_*).
    /// </summary>
    internal enum StateChangeAction
    {
        Enable = 1,
        Disable = 2,
        PropChange = 3,
        Start = 4,
        Stop = 5
    }

    internal struct DeviceInfoData
    {
        public int Size;
        public Guid ClassGuid;
        public int DevInst;
        public IntPtr Reserved;
    }

    /// <summary>
    /// Size and DiFunction form the class-install header at the start of SP_PROPCHANGE_PARAMS,
    /// followed by the state change, scope and hardware profile.
    /// </summary>
    internal struct PropertyChangeParameters
    {
        public int Size;
        public DiFunction DiFunction;
        public StateChangeAction StateChange;
        public Scopes Scope;
        public int HwProfile;
    }
}

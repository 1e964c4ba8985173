/*
 * Numbered states of a TWAIN session, and the results of checking a window message against a data
 * source.
 */
namespace TwainLib
{
    public enum TwainState
    {
        None = 0,
        DSMOpen = 1,
        DSOpen = 2,
        DSEnabled = 3,
        DSSelect = 4
    }

    public enum TwainMsgReturn
    {
        NotDSEvent = 0,
        DSNull = 1,
        DSTransferReady = 2,
        DSCloseRequest = 3,
        DSCloseOK = 4,
        DSDeviceEvent = 5,
    }
}

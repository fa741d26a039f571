/*
 * Two option flags, each a distinct bit, so they combine with bitwise OR.
 */
namespace Microsoft.MobileDevices.Utils.TTracker
{
    public enum TTrackerOptions : uint
    {
        TTrackerThreads = 0x00000001,
        TTrackerProcess = 0x00000002
    }
}

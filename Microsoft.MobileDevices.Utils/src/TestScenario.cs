/*
 * Six test scenario kinds, numbered from 0 in declaration order.
 */
namespace Microsoft.MobileDevices.Utils
{
    public enum TestScenario
    {
        General, Filename, Network, ConvertRoundTrip, WhitespaceProcessing, TextDisplay
    }
}

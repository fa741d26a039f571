/*
 * Four kinds of problem character, numbered from 0 in declaration order.
 */
namespace Microsoft.MobileDevices.Utils
{
    public enum ProblemCharacterType
    {
        SpecialSymbol,
        TrailByte,
        BoundaryCharacter,
        DoubleByteSpace
    }
}

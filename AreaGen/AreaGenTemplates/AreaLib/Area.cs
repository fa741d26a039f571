using System;

namespace Microsoft.MobileDevices.Areas.{0}
{
    /// <summary>
    /// Area library of {0}: the steps that the {0} tests share
    /// </summary>
    public class {0}Area
    {
    }
}

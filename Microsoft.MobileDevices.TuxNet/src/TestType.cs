namespace Microsoft.MobileDevices.TuxNet
{
	/// <summary>
	/// Summary description for TestType.
	/// </summary>
	public enum TestType
	{
		BVT = 0,
		Functional,
		Stress,
		UnitTest,
		VisualDiff,
		Performance
	}
}

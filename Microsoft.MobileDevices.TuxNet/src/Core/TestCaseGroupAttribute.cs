/*
 * Tags a class or method with one TestGroup flag value and maps a group name given as text to that
 * flag, with at most one such attribute per target.
 */
using System;

namespace Microsoft.MobileDevices.TuxNet.Core
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple=false)]
	[Obsolete("Use TestCaseAttribute.Groups instead")]
	public class TestCaseGroupAttribute : Attribute 
    {
         /// <summary>
         /// Values are powers of two so groups combine with |: ExitCriteria is 1 and LogoTestKit is
         /// 2.
         /// </summary>
         [Flags]
         public enum TestGroup {ExitCriteria = 1, LogoTestKit = ExitCriteria * 2};
         private const TestGroup AllGroups = TestGroup.ExitCriteria | TestGroup.LogoTestKit;
		
         private TestGroup group;
         static public TestGroup StringToTestGroup(string type)
         {
             // Walks the single-bit values by doubling, 1 then 2, stopping before LogoTestKit * 2
             // = 4, and compares names case-insensitively, so "logotestkit" yields LogoTestKit; a
             // name matching neither value ends in ArgumentException, and type must not be null.
             for (int groupValue = (int)TestGroup.ExitCriteria; groupValue < (int)TestGroup.LogoTestKit*2; groupValue*=2)
             {
                 TestGroup g = (TestGroup)groupValue;
                 if (type.ToLower() == g.ToString().ToLower())
                     return g;
             } 
           
             throw new ArgumentException("Invalid TestType: "+type);
         }

        public TestCaseGroupAttribute(TestGroup group)
        {
		    this.group = group;
		}

		
		public TestGroup Group
		{
			get {return group;}
            set {group = value;}
		}
		
		public override string ToString()
		{
			return "Test Group = "+ group;
		}
	}
}

/*
 * Wraps a test method's MethodInfo and reads test metadata from its attributes: the single
 * TestCaseAttribute for ID, weight and groups, device descriptor attributes, and default parameter
 * values. The TestCaseAttribute is looked up in the constructor and cached. Constructing a manager
 * for a method without exactly one TestCaseAttribute therefore throws ArgumentException.
 */
#region Using Directives
using System;
using System.Reflection;
using Microsoft.WindowsCE.Logging;

using Microsoft.MobileDevices.Utils;
using Microsoft.MobileDevices.TuxNet.Core;
#endregion

namespace Microsoft.MobileDevices.TuxNet
{
	//********************************************************
	/// <summary>
	/// A TestCaseManager is a helper class which provides extra information about
	/// TestCases to the TestHarness
	/// </summary>
	public class TestCaseManager
	{
        public TestCaseManager(MethodInfo method)
		{
			this.method = method;
            // Called for its validation and caching side effect; the returned attribute is
            // discarded here.
            GetTestCaseAttribute();
		}

        public string SuiteName
        {
            get
            {
                // Uses the type the method was obtained from, which can be a derived suite rather
                // than the type that declares the method.
                return method.ReflectedType.Name;
            }
        }

        public MethodInfo Method
        {
            get
            {
                return method;
            }
        }

        public string Name
        {
            get
            {
                return method.Name;
            }
        }

        public override string ToString()
        {
            return GetTestCaseAttribute().ToString();
        }

        public Type[] GetParameterTypes()
        {
            ParameterInfo[] parameterList = method.GetParameters();
            int count = parameterList.Length;
            Type[] result = new Type[count];

            for (int index = 0; index < count; ++index)
            {
                result[index] = parameterList[index].ParameterType;
            }

            return result;
        }

        public double Weight
        {
            get { return GetTestCaseAttribute().Weight; }
        }

        public int ID
        {
            get { return GetTestCaseAttribute().ID; }
        }

        /// <summary>
        /// Builds arguments for the method. With no ParameterAttribute each parameter gets a
        /// default value; with one, the attribute's single-value list is used as is.
        /// </summary>
        public object[] DefaultParameters
        {
            get
            {
                object[] parameterAttribute = method.GetCustomAttributes(typeof(ParameterAttribute), false);

                object[] result = new object[0];

                if (parameterAttribute.Length == 0)
                {
                    ParameterInfo[] parameterList = method.GetParameters();
                    int count = parameterList.Length;
                    result = new object[count];

                    for (int i = 0; i < count; ++i)
                    {
                        // string is special-cased because it has no parameterless constructor, so
                        // Activator would throw. Other types without one throw here too.
                        result[i] = parameterList[i].ParameterType == typeof(string) ? "" : Activator.CreateInstance(parameterList[i].ParameterType);
                    }
                }
                else if (parameterAttribute.Length == 1)
                {
                    ParameterAttribute attribute = (ParameterAttribute)parameterAttribute[0];
                    result = attribute.ParameterList;
                }
                else if (parameterAttribute.Length > 1)
                {
                    throw new ArgumentException(method.Name + " Should contain no more than one ParameterAttribute");
                }

                return result;
            }
        }

        public DeviceDescriptorAttribute[] GetTestCaseDeviceAttributes()
        {
            return (DeviceDescriptorAttribute[])method.GetCustomAttributes(
                        typeof(DeviceDescriptorAttribute), false);
        }

        public string[] Groups
        {
            get
            {
                return GetTestCaseAttribute().Groups;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against the attribute's group names. The result is false
        /// when the test has no groups.
        /// </summary>
        public bool IsInGroup(string groupToFind)
        {
            bool result = false;

            foreach (string group in Groups)
            {
                if (group == groupToFind)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        //----------------------------------------
        private TestCaseAttribute GetTestCaseAttribute()
        {
            // Cached after the first successful lookup, so later property reads skip reflection.
            if (testCaseAttribute == null)
            {
                object[] tempAttribute = method.GetCustomAttributes(typeof(TestCaseAttribute), false);
                if (tempAttribute.Length == 1)
                {
                    testCaseAttribute = (TestCaseAttribute)tempAttribute[0];
                }
                else
                {
                    throw new ArgumentException(method.Name + " Should contain exactly one TestCaseAttribute");
                }
            }
            return testCaseAttribute;
        }


        private TestCaseAttribute testCaseAttribute;
        private MethodInfo method;
	}
}

/*
 * Finds the test methods of one suite type and selects the ones a run asks for. The constructor
 * calls GetTests() once. That call scans the public methods for a TestCaseAttribute, checks their
 * signatures and caches the result in testCaseList. Every other lookup reads this cache, so the
 * constructor has to finish first. BuildTestList merges the selections by type, group, name and
 * ID, and falls back to every test when the run gives no filters.
 */
using System;
using System.Reflection;
using System.Collections;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.TuxNet.Core
{
	/// <summary>
	/// Describe a test suite
	/// </summary>
	public class TestSuiteManager
	{
		public TestSuiteManager(Type testSuiteType)
		{
			this.testSuiteType = testSuiteType;
			// Fills testCaseList and drops the returned copy. A marked method with the wrong
			// signature makes this throw NotSupportedException.
			GetTests();
		}

		// a test suite can contain many test cases
		// a test case is marked by the TestCaseAttribute

		public MethodInfo[] GetTests(TestType testType)
		{
			ArrayList tests = new ArrayList();

			foreach(MethodInfo method in testCaseList)
			{				
				TestCaseAttribute attr = GetTestCaseAttribute(method);
				// Every cached method passed IsTestMethod, so attr is never null here.
				if (attr.Type == testType)
					tests.Add(method);
			}
			int count = tests.Count;
			MethodInfo[] meths = new MethodInfo[count];
			tests.CopyTo(meths);
			return meths;
		}

		public MethodInfo[] GetTestsById(string testId)
		{
			ArrayList tests = new ArrayList();

			foreach(MethodInfo method in testCaseList)
			{				
				TestCaseAttribute attr = GetTestCaseAttribute(method);
				// Compares the ID's decimal text, so "007" does not match ID 7.
				if (attr.ID.ToString() == testId)
					tests.Add(method);
			}
			int count = tests.Count;
			MethodInfo[] meths = new MethodInfo[count];
			tests.CopyTo(meths);
			return meths;
		}


		public MethodInfo[] GetTestsByGroup(string testGroup)
		{
			return GetTestsByGroup(testGroup, testCaseList);
		}

		/// <summary>Return a list of all queulified test cases in this test suite</summary>
		public MethodInfo[] GetTests()
		{
			MethodInfo[] ret = null;
			if (testCaseList == null)
			{
				ArrayList tests = new ArrayList();
				// GetMethods returns only public methods, including inherited ones.
				ret = testSuiteType.GetMethods();
				foreach(MethodInfo method in ret)
				{
					if (IsTestMethod(method))
					{
						tests.Add(method);
					}
				}
				testCaseList = new MethodInfo[tests.Count];
				tests.CopyTo(testCaseList);
			}
			// Callers get a copy, so changes to the returned array leave the cache as it is.
			ret = new MethodInfo[testCaseList.Length];
			testCaseList.CopyTo(ret,0);
			return ret;
		}

		public MethodInfo GetTest(string name)
		{
			foreach(MethodInfo method in testCaseList)
			{				
				if (method.Name == name)
					return method;
			}
			// An unknown name throws; DoesTestExist is the check that does not throw.
			throw new ArgumentException("Invalid Test Name: "+name);
		}

		public bool DoesTestExist(string name)
		{
			bool found = false;
			foreach(MethodInfo method in testCaseList)
			{				
				if (method.Name == name)
					found = true;
			}
			return found;
		}
		public MethodInfo[] BuildTestList(TestRunInfo runInfo)
		{
			ArrayList tests = new ArrayList();

			MethodInfo[] temp = new MethodInfo[0];
			
			foreach(string type in runInfo.TestTypes)
			{
				// An unknown type name throws ArgumentException from StringToTestType.
				TestType t = TestCaseAttribute.StringToTestType(type);
				
				temp = GetTests(t);
				// Unlike the filters below, this adds without a Contains check, so a type string
				// listed twice adds each of its methods twice.
				tests.AddRange(temp);
			}


			foreach(string type in runInfo.TestGroups)
			{
				temp = GetTestsByGroup(type);
				foreach(MethodInfo t in temp)
				{
					if (!tests.Contains(t))
						tests.Add(t);
				}
			}

			foreach(string name in runInfo.TestNames)
			{
				// Names that are not in this suite are skipped, so one run info can name tests
				// from several suites.
				if (DoesTestExist(name)) // in this assembly?
				{
					MethodInfo test = GetTest(name);
					if (!tests.Contains(test))
						tests.Add(test);
				}
			}

			foreach(string testId in runInfo.TestIds)
			{
				temp = GetTestsById(testId);
				foreach(MethodInfo test_case in temp)
				{
					if (!tests.Contains(test_case))
						tests.Add(test_case);
				}
			}

			// The test is on the filter lengths, not on the results: a filter that matches nothing
			// gives an empty list, not every test.
			if ((runInfo.TestNames.Length == 0) &&
				(runInfo.TestGroups.Length == 0) &&
				(runInfo.TestTypes.Length == 0) &&
				(runInfo.TestIds.Length == 0) )
			{
				tests.AddRange(GetTests());
			}

			temp = new MethodInfo[tests.Count];
			tests.CopyTo(temp);
			return temp;
		}

		public Type TestSuiteType
		{
			get { return testSuiteType; }

		}
		
		public DeviceDescriptorAttribute[] GetTestCaseDeviceAttributes()
		{
			return (DeviceDescriptorAttribute[])TestSuiteType.GetCustomAttributes(typeof(DeviceDescriptorAttribute), false);
		}
		
		private MethodInfo[] GetTestsByGroup(string testGroup, MethodInfo[] methodList)
		{
			ArrayList tests = new ArrayList();
				
			foreach(MethodInfo method in methodList)
			{
				// A TestCaseManager built for each method decides group membership.
				TestCaseManager tcm = new TestCaseManager(method);
				if (tcm.IsInGroup(testGroup))
				{
					tests.Add(method);
				}
			} 
			int count= tests.Count;
			MethodInfo[] meths = new MethodInfo[count];
			tests.CopyTo(meths);
			return meths;
		}

		private TestCaseAttribute GetTestCaseAttribute(MethodInfo method)
		{
			object[] attrs = method.GetCustomAttributes(typeof(TestCaseAttribute), false);
			TestCaseAttribute ret = null;
			// TestCaseAttribute forbids multiple use, so the length is 0 or 1, and 0 yields null.
			if (attrs.Length == 1)
			{
				ret = (TestCaseAttribute)attrs[0];
			}
			return ret;
		}

		/// <summary>Is this method a test?</summary>
		private bool IsTestMethod(MethodInfo method)
		{
			TestCaseAttribute attr;
			bool isTest = false;
			
			attr = GetTestCaseAttribute(method);

			if (attr != null)
			{
				// test method must return LogResult
				if (method.ReturnType != typeof (LogResult))
				{
					string error = method.Name + " does not return type Logging.LogResult";
					throw new NotSupportedException(error);
				}
				// only takes one parameter
				ParameterInfo[] parameters = method.GetParameters();
				// A test may take zero or one parameter; the parameter's type is not checked.
				if (parameters.Length > 1)
				{
					string error = "Test Case: " + method.ReflectedType.Name + "." + method.Name + " should not take more than one parameter";
					throw new NotSupportedException(error);
				}
				isTest = true;
			}
			return isTest;
		}

		Type testSuiteType;
		private MethodInfo[] testCaseList;

	}


	
} // namespace

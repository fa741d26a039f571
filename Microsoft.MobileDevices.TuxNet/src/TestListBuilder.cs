/*
 * Turns the test methods of a test assembly into a TestConfiguration holding one assembly entry,
 * its suites and their test cases. The two thinner overloads only gather methods, either every
 * test of every suite or the tests each named suite picks for a TestRunInfo, and pass them to the
 * MethodInfo[] overload, which groups them by suite.
 */
#region Using Directives
using System;
using System.Collections;
using System.Reflection;
using Microsoft.WindowsCE.Logging;

using Microsoft.MobileDevices.Utils;

using Microsoft.MobileDevices.TuxNet.Core;
#endregion


namespace Microsoft.MobileDevices.TuxNet
{
    //********************************************************
    /// <summary>
    /// A TestListBuilder creates test configurations from the test cases
    /// found in a test assembly
    /// </summary>
    public class TestListBuilder
    {
        public static TestConfiguration CreateTestList(MethodInfo[] testMethods, string assemblyName)
        {
            TestAssemblyManager manager = new TestAssemblyManager(assemblyName);
            TestConfiguration result = new TestConfiguration();

            TestAssemblyConfiguration assemblyConfiguration;

            //Add assembly
            assemblyConfiguration = result.CreateAssembly(assemblyName);

            // Suites are created when their name is first seen and reused afterwards, so suite
            // order follows each suite's first method; methods of A, B, A give suites A then B,
            // with two tests in A.
            foreach (MethodInfo test in testMethods)
            {
                //Find the suite
                TestCaseManager testCaseManager = new TestCaseManager(test);
                TestSuiteConfiguration suiteConfiguration = null;

                // create the suite if necessary
                if (assemblyConfiguration.DoesSuiteExist(testCaseManager.SuiteName))
                {
                    suiteConfiguration = assemblyConfiguration.GetSuite(testCaseManager.SuiteName);
                }
                else
                {
                    suiteConfiguration = assemblyConfiguration.CreateSuite(testCaseManager.SuiteName);
                }

                //add the test case
                TestCaseConfiguration testCaseConfiguration = suiteConfiguration.CreateTestCase(testCaseManager.Name);
                // Weight and default parameters come from the method's TestCaseManager.
                testCaseConfiguration.Weight = testCaseManager.Weight;

                Type[] parameterTypes = testCaseManager.GetParameterTypes();
                testCaseConfiguration.SetParameters(testCaseManager.DefaultParameters);
            }

            return result;
        }

        public static TestConfiguration CreateTestList(string assemblyName)
        {
            TestAssemblyManager assemblyManager = new TestAssemblyManager(assemblyName);
            ArrayList allTestMethods = new ArrayList();

            foreach (Type type in assemblyManager.SuiteList)
            {
                TestSuiteManager suiteManager = new TestSuiteManager(type);
                MethodInfo[] testMethods = suiteManager.GetTests();
                allTestMethods.AddRange(testMethods);
            }

            return CreateTestList((MethodInfo[])allTestMethods.ToArray(typeof(MethodInfo)), assemblyName);
        }

        public static TestConfiguration CreateTestList(TestRunInfo testRunInfo)
        {
            TestAssemblyManager assemblyManager = new TestAssemblyManager(testRunInfo.AssemblyName);
            ArrayList allTestMethods = new ArrayList();

            // An empty SuiteNames means all suites: it is filled with every suite type's name, and
            // the caller's testRunInfo keeps that list after the call; SuiteNames must not be
            // null.
            if (testRunInfo.SuiteNames.Length == 0)
            {
                Type[] types = assemblyManager.SuiteList;

                int count = types.Length;

                testRunInfo.SuiteNames = new string[count];

                for (int i = 0; i < count; ++i)
                {
                    testRunInfo.SuiteNames[i] = types[i].Name;
                }
            }

            foreach (string name in testRunInfo.SuiteNames)
            {
                TestSuiteManager suiteManager = new TestSuiteManager(assemblyManager[name]);
                // BuildTestList gets the whole testRunInfo to choose which of this suite's methods
                // to include.
                MethodInfo[] testMethods = suiteManager.BuildTestList(testRunInfo);
                allTestMethods.AddRange(testMethods);
            }

            return CreateTestList((MethodInfo[])allTestMethods.ToArray(typeof(MethodInfo)), testRunInfo.AssemblyName);
        }

    }
}

/*
 * Method attribute that carries one value as a test method's default parameter, exposed as a
 * one-element array so callers can use it directly as an argument list.
 */
using System;

namespace Microsoft.MobileDevices.TuxNet.Core
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ParameterAttribute : Attribute
    {
        private object[] parameterList;

        public ParameterAttribute(object parameter)
        {
            parameterList = new object[1];
            parameterList[0] = parameter;
        }

        public object[] ParameterList
        {
            get
            {
                return parameterList;
            }
        }
    }
}

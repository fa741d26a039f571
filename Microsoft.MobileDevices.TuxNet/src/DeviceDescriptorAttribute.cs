/*
 * Abstract base for attributes that may appear several times on one class or method; each subclass
 * supplies its own IsValidDevice result.
 */
using System;

namespace Microsoft.MobileDevices.TuxNet
{
	/// <summary>
	/// Summary description for DeviceDescriptorAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method,
		AllowMultiple=true)]
	public abstract class DeviceDescriptorAttribute : Attribute
	{
		public abstract bool IsValidDevice{get;}

		protected DeviceDescriptorAttribute()
		{
		}
	}
}

using System;
using System.Reflection;
using System.Diagnostics;
namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	///		Collection of Debug helper methods
	/// </summary>
	/// <example>
	///		<code>
	///		DebugMessageBox.Active = (bool) logger.GetParameter("ShowAsserts");
	///		DebugMessageBox.Title = string.Format(Strings.DebugTitle, logger.CurrentTestCaseName);			
	///		DebugMessageBox.Show(Strings.DebugMessage);
	///		</code>
	/// </example>
	public class DebugHelper
	{
		/// <summary>
		///		Default constructor
		/// </summary>
		private DebugHelper()
		{

		}

		/// <summary>
		/// Simple assert which uses message region to override detail message
		/// </summary>
		/// <param name="condition">conditional</param>
		public static void Assert(bool condition)
		{
			Assert(condition, "","");
		}

		/// <summary>
		/// Simple assert which uses message region to override detail message
		/// </summary>
		/// <param name="condition">conditional</param>
		/// <param name="message">message to additional user info</param>
		public static void Assert(bool condition, string message)
		{
			Assert(condition, message,"");
		}

		/// <summary>
		///		Asserts as long as the debugger is attached and the condition is false
		/// </summary>
		/// <param name="condition">conditional</param>
		/// <param name="message">message to overide message region</param>
		/// <param name="detailMessage">message to override detailMessage</param>
		public static void Assert(bool condition, string message, string detailMessage)
		{
			if (Debugger.IsAttached)
			{
				Debug.Assert(condition, message, detailMessage);
			}
		}
	
		/// <summary>
		///		Writes an object out by reflecting it's properites and members 
		/// </summary>
		/// <param name="obj"></param>
		public static void WriteObject(object obj)
		{
			Debug.WriteLine(obj);
			Type t = obj.GetType();
			MemberInfo[] fields = t.GetFields();
			Write(fields, obj);
			MemberInfo[] prop = t.GetProperties();
			Write(prop, obj);
		}

		/// <summary>
		///		Writes to the debugger a formated string
		/// </summary>
		/// <param name="format">composite format string</param>
		/// <param name="args">an object array of 0 or more objects to format</param>
		public static void WriteLine(string format, params object[] args)
		{
			string s = string.Format(format, args);
			Debug.WriteLine(s);
		}

		/// <summary>
		///		Writes out an array to the debugger
		/// </summary>
		/// <param name="array">array to write</param>
		public static void Write(Array array)
		{
			Debug.WriteLine(array);
			DebugHelper.WriteLine("Writing {0} items in array", array.Length);
			Debug.IndentLevel++;
			int i = 0;
			foreach (object item in array)
			{
				DebugHelper.WriteLine("[{0}] = {1}", i++, item);
			}
			Debug.IndentLevel--;			
		}
		

		/// <summary>
		///		Writes out memebers to debugger
		/// </summary>
		/// <param name="members">MemberInfo objects to reflect and write</param>
		/// <param name="obj">object whom owns the member</param>
		private static void Write(MemberInfo[] members, object obj)
		{
			if (members.Length > 0)
			{

				string s = string.Format("Found {0} members", members.Length);
				s += string.Format(" of type {0}", members[0].MemberType);
				DebugHelper.WriteLine(s);
				foreach (MemberInfo mi in members)
				{
					Write(mi, obj);
				}
			}
		}
		/// <summary>
		///		Writes out a member info to the debugger
		/// </summary>
		/// <param name="member">MemberInfo to write</param>
		/// <param name="user">object whom is the owner of the member</param>
		private static void Write(MemberInfo member, object user)
		{
			object o = null;
			switch (member.MemberType)
			{
				case MemberTypes.Field: 
				{
					FieldInfo fi = (FieldInfo)member;
					o = fi.GetValue(user);
					break;
				}					
				case MemberTypes.Property:
				{
					PropertyInfo pi = (PropertyInfo)member;
					if (pi.GetIndexParameters().Length > 0)
					{
						return; // an indexer has no value without its index
					}
					o = pi.GetValue(user,null);
					break;
				}
				default:
					throw new TypeLoadException(string.Format("Unknown member type {0}", member.MemberType));					
			}
			DebugHelper.WriteLine("{0} = {1}", member.Name, o);
		}
	}
}

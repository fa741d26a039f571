/*
 * Maps window class names to a small set of RCML element names, and those element names to
 * suffixes for generated control names. The static constructor fills both tables once, before any
 * member runs. GetRcmlName falls back to CONTROL for any class name it does not know, and
 * IsNamedControl treats only that fallback as unnamed. Every element constant, CONTROL included,
 * has a friendly-name entry, so GetFriendlyName succeeds on anything GetRcmlName returns.
 */
namespace Microsoft.MobileDevices.Tools.RcmlBuilder
{
	using System;
	using System.Collections;

	public class RcmlClassMap
	{
		public const string label = "LABEL";
		public const string edit = "EDIT";
		public const string listBox = "LISTBOX";
		public const string button = "BUTTON";
		public const string control = "CONTROL";
		public const string checkBox = "CHECKBOX";
		public const string comboBox = "COMBOBOX";
		public const string listView = "LISTVIEW";
		public const string radioButton = "RADIOBUTTON";
		public const string groupBox = "GROUPBOX";
		public const string progress = "PROGRESS";
		public const string slider = "SLIDER";
		public const string image = "IMAGE";
		public const string treeView = "TREEVIEW";
		public const string spinner = "SPINNER";

		/// <summary>
		/// Both tables are public static fields, so a caller that changes them affects every later
		/// lookup.
		/// </summary>
		public static Hashtable classNameToRcmlMap;
		public static Hashtable rcmlToDatkMap;

		/// <summary>
		/// Hashtable.Add throws on a duplicate key; here that would surface as a
		/// TypeInitializationException on first use of the class.
		/// </summary>
		static RcmlClassMap()
		{
			InitClassMap();
			InitRcmlToDatkMap();
		}

		/// <summary>
		/// Any string other than the exact CONTROL value returns true, even one found in neither
		/// table.
		/// </summary>
		public static bool IsNamedControl(string rcmlName)
		{
			if (rcmlName == control)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// String keys compare ordinally, so lookup is case-sensitive: "static" and "STATIC" map to
		/// LABEL, but "Static" falls back to CONTROL. A null class name makes ContainsKey throw
		/// ArgumentNullException.
		/// </summary>
		public static string GetRcmlName(string windowClass)
		{
			if (classNameToRcmlMap.ContainsKey(windowClass))
			{
				return (string)classNameToRcmlMap[windowClass];
			}
			else
			{
				return control;
			}
		}

		public static string GetFriendlyName(string rcmlName)
		{
			try
			{
				// The indexer returns null for a missing key, so the null check turns a miss into
				// KeyNotFoundException. That exception, or the ArgumentNullException from a null
				// key, is wrapped in an ArgumentException.
				return (string)rcmlToDatkMap[rcmlName] ?? throw new System.Collections.Generic.KeyNotFoundException(rcmlName);
			}
			catch( Exception e)
			{
				throw new ArgumentException("Could not find friendly name", e);
			}
		}

		private static void InitClassMap()
		{
			classNameToRcmlMap = new Hashtable();

			// Each casing needs its own entry because matching is exact; keys must stay unique or
			// Add throws.
			classNameToRcmlMap.Add("TTSTATIC", label);
			classNameToRcmlMap.Add("static", label);
			classNameToRcmlMap.Add("STATIC", label);
            // non-WinCE extension: some apps do this
            classNameToRcmlMap.Add(label, label);
			classNameToRcmlMap.Add("Label", label);

			classNameToRcmlMap.Add("Edit", edit);
			classNameToRcmlMap.Add("CAPEDIT", edit);
			classNameToRcmlMap.Add("TextBox", edit);
			classNameToRcmlMap.Add("sbedit", edit);

			classNameToRcmlMap.Add("ListBox", listBox);
			classNameToRcmlMap.Add("BOXSELECT", listBox);


			classNameToRcmlMap.Add("TTBUTTON", button);
			classNameToRcmlMap.Add("Button", button);
			// non-WinCE extension: some apps do this
			classNameToRcmlMap.Add(button, button);

			classNameToRcmlMap.Add("Checkbox", checkBox);
			classNameToRcmlMap.Add(checkBox, checkBox);
			classNameToRcmlMap.Add("combobox", comboBox);
			classNameToRcmlMap.Add("DropList", comboBox);

			classNameToRcmlMap.Add("ListView", listView);
			classNameToRcmlMap.Add(listView, listView);
			classNameToRcmlMap.Add("SysListView32", listView);

			classNameToRcmlMap.Add("RadioButton", radioButton);
			classNameToRcmlMap.Add(radioButton, radioButton);

			classNameToRcmlMap.Add("GroupBox", groupBox);
			classNameToRcmlMap.Add(groupBox, groupBox);

			classNameToRcmlMap.Add("ProgressBar", progress);
			classNameToRcmlMap.Add(progress, progress);

			classNameToRcmlMap.Add("msctls_trackbar32", slider);
			classNameToRcmlMap.Add(slider, slider);
			classNameToRcmlMap.Add("Slider", slider);

			classNameToRcmlMap.Add(image, image);

			classNameToRcmlMap.Add("SysTreeView32", treeView);
			classNameToRcmlMap.Add("TreeView", treeView);
			classNameToRcmlMap.Add(treeView, treeView);
			classNameToRcmlMap.Add("Tree", treeView);

			classNameToRcmlMap.Add("msctls_updown32", spinner);
			classNameToRcmlMap.Add("Spinner", spinner);
			classNameToRcmlMap.Add(spinner, spinner);
		}

		private static void InitRcmlToDatkMap()
		{
			rcmlToDatkMap = new Hashtable();

			rcmlToDatkMap.Add(label, "Label");
			rcmlToDatkMap.Add(edit, "TextBox");
			rcmlToDatkMap.Add(listBox, "ListBox");
			rcmlToDatkMap.Add(button, "Button");
			// CONTROL needs an entry so that unrecognised classes still get a friendly name.
			rcmlToDatkMap.Add(control, "TODORenameThis");

			rcmlToDatkMap.Add(checkBox, "CheckBox");
			rcmlToDatkMap.Add(comboBox, "ComboBox");
			rcmlToDatkMap.Add(listView, "ListView");
			rcmlToDatkMap.Add(radioButton, "RadioButton");
			rcmlToDatkMap.Add(groupBox, "GroupBox");
			rcmlToDatkMap.Add(progress, "Progress");
			rcmlToDatkMap.Add(slider, "Slider");
			rcmlToDatkMap.Add(image, "Image");
			rcmlToDatkMap.Add(treeView, "TreeView");
			rcmlToDatkMap.Add(spinner, "Spinner");

		}
	}
}

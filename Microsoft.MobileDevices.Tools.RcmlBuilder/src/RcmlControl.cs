/*
 * Wraps one live control as an RCML entry, taking its element name from the class map and building
 * a friendly name from its text. All values are set once in the constructor; the setters let
 * callers override them but ignore null.
 */
namespace Microsoft.MobileDevices.Tools.RcmlBuilder
{
	using System;
	using System.Text.RegularExpressions;
	using Microsoft.MobileDevices.Tools.RcmlBuilder;
	using Microsoft.WindowsCE.Datk;

	public class RcmlControl
	{
		private string element = "";
        private Control control;
		private int id;
		private string text = "";
		private string friendlyName = "";
		private string help = "";

		public RcmlControl(Control control)
		{
			this.control = control;

			int length;
			string controlName = "";

			// try to read text
			length = control.Text.Length > 30 ? 30 : control.Text.Length - 1;

			if (length > 0)
			{
				// fix casing
				controlName = control.Text.Substring(0, 1).ToUpper() + control.Text.Substring(1, length);
				// remove whitespace and colons
				controlName = Regex.Replace(controlName, @"\s+|:", "");
			}

			element = RcmlClassMap.GetRcmlName(control.ClassName);

			// A check box or radio button drawn with the BUTTON class gets the more specific
			// element and suffix.
			if (element == RcmlClassMap.button)
			{
				if (ButtonBase.IsCheckBox(control)) 
				{
					element = RcmlClassMap.checkBox;
				}
				else if(ButtonBase.IsRadioButton(control))
				{
					element = RcmlClassMap.radioButton;
				}
			}

			this.id = control.ControlID;
			this.text = control.Text;

			// For example, "Savefile" + "Button" gives "SavefileButton".
			this.friendlyName = controlName + RcmlClassMap.GetFriendlyName(element);

		}

		public bool IsNamedControl
		{
			get
            { 
                return RcmlClassMap.IsNamedControl(Element);
            }
		}

		public Control Control
		{
			get
			{ 
                return control;
            }
		}

		public string Element
		{
			get
			{ 
                return element;
            }
			set 
			{
				if (value != null)
				{
					element = value;
				}
			}
		}

		public string Id
		{
			get 
			{ 
                return id.ToString();
            }
		}

		public string Text
		{
			get 
			{ 
                return text;
            }
			set 
			{
				if (value != null)
				{
					text = value;
				}
			}
		}

		public string FriendlyName
		{
			get 
			{ 
                return friendlyName;
            }
			set 
			{
				if (value != null)
				{
					friendlyName = value;
				}
			}
		}

		public string Help
		{
			get 
			{ 
                return help;
            }
			set
			{
				if (value != null)
				{
					help = value;
				}
			}
		}
	} // class
} // namespace

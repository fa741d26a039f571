using System.Windows.Forms;
namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	///		Encapsulates message box popups, controlled via properties in DebugHelper
	/// </summary>
	public class DebugMessageBox
	{
		private static bool active = false;
		private static string title = "";

		/// <summary>
		///		Default constructor
		/// </summary>
		public DebugMessageBox()
		{
		}


		/// <summary>
		///		Show the debug message box
		/// </summary>
		/// <param name="s"></param>
		public static void Show(string s)
		{			
			if (DebugMessageBox.active == true)
			{				
				MessageBox.Show(s, DebugMessageBox.title);
			}
		}

		
		/// <summary>
		///		Displays user message box and returns results
		/// </summary>
		/// <param name="message">message to user</param>
		/// <returns>true if user said yes</returns>
		public static bool Verify(string message)
		{
			if (DebugMessageBox.active == true)
			{
				if (DialogResult.Yes == MessageBox.Show(message, DebugMessageBox.title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			return true; // if not active we assume true
		}

		/// <summary>
		///		Controls whether or not we active this debug menu
		/// </summary>
		public static bool Active
		{
			get
			{
				return DebugMessageBox.active;
			}
			set
			{
				DebugMessageBox.active = value;
			}
		}


		/// <summary>
		///		Gets or sets the title of the debug message box window
		/// </summary>
		public static string Title
		{
			get
			{
				return DebugMessageBox.title;
			}
			set
			{
				DebugMessageBox.title = value;
			}
		}
	}
}

/*
 * Collects RcmlControl wrappers for the controls under a chosen root, starting from the control
 * that was active when the walker was built. A positive ancestry climbs that many parents from the
 * innermost visible dialog; OutermostAncestry and EntireTree use the active control itself.
 * RootControl and RcmlControls are computed on first read and cached, so changing Ancestry later
 * does not affect them.
 */
namespace Microsoft.MobileDevices.Tools.RcmlBuilder
{
	using System;
	using System.Collections;
	using Microsoft.WindowsCE.Datk;
	using Microsoft.MobileDevices.MobilityToolKit;

	public class WindowWalker
	{
		/// <summary>
		/// Any other negative value makes FindRoot throw InvalidOperationException.
		/// </summary>
		public const int InnermostAncestry = 0;
		public const int OutermostAncestry = -1;
		public const int EntireTree = -2;

		private int ancestry;

		private Control innermostDialog;
		private Control parentControl;
		private Control rootControl;
		private ArrayList rcmlControls;

		public WindowWalker() : this(InnermostAncestry) {}

		public WindowWalker(int ancestry)
		{
			parentControl = WindowFinder.CurrentActiveControl;
			this.ancestry = ancestry;
		}
		
		public ArrayList RcmlControls 
		{
			get 
			{
				// The list must exist before the build, because the recursive overload adds to
				// this field. The build's closing read of this property then returns it without
				// rebuilding.
				if (rcmlControls == null)
				{
					rcmlControls = new ArrayList();
					BuildRcmlControlList();
				}
				return rcmlControls; 
			}
		}

		public Control ParentControl 
		{
			get 
			{
				return parentControl; 
			}
		}

		public Control RootControl 
		{
			get
			{
				if (rootControl == null)
				{
					rootControl = FindRoot();
				}
				return rootControl;
			}
		}

		public int Ancestry
		{
			get { return ancestry; }
			set { ancestry = value; }
		}

		private ArrayList BuildRcmlControlList()
		{
			if (rootControl == null)
			{
				rootControl = FindRoot();
			}

			BuildRcmlControlList(rootControl);

			return RcmlControls;
		}

		private void BuildRcmlControlList(Control currentControl)
		{
			ArrayList children = currentControl.ControlCollection;

			foreach(Control child in children)
			{
				// skip the dialog we don't want
				if ((ancestry == EntireTree) || !IsExcludedControl(child))
				{
					rcmlControls.Add(new RcmlControl(child));

					// Recurse for entire tree
					BuildRcmlControlList(child);
				}
			}
		}

		private Control FindRoot()
		{
			Control control = parentControl;
			innermostDialog = parentControl;

			if (ancestry == OutermostAncestry || ancestry == EntireTree)
			{
				return control;
			}
			else
			{
				if (ancestry < 0)
				{
					throw new InvalidOperationException("WindowWalker.FindRoot: ancestry value should be InnermostAncestry, OutermostAncestry, EntireTree, or a positive integer");
				}

				// Innermost ancestry, find the innermost visible dialog and walk up the given number of parents
				control = FindInnermost(control);

				for (int i = 0; i < ancestry; i++)
				{
					if (control.Parent == null)
					{
						break;
					}
					control = control.Parent;
				}
			}

			rootControl = control;
			return control;
		}

		private Control FindInnermost(Control currentControl)
		{
			ArrayList children = currentControl.ControlCollection;

			foreach (Control child in children)
			{
				// Later matches overwrite earlier ones, so the result is the last visible dialog
				// met in the walk, or the start control if there is none.
				if (IsExcludedControl(child) && child.Visible)
				{
					innermostDialog = child;
				}

				// Recurse to find innermostDialog
				FindInnermost(child);
			}

			return innermostDialog;
		}

		private bool IsExcludedControl(Control control)
		{
			bool exclude = false;

            if (control.ClassName == ClassNames.Dialog)
            {
                // Kill the dialog window found by NEMO, since its not needed & messes up the RCMLs IDs
                exclude = true;
            }

			return exclude;
		}
	}
}

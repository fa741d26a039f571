/*
 * Queues comment strings in one static list shared by all callers until Flush passes each, in
 * insertion order, to the global logger and clears it.
 */
using System.Collections;

namespace Microsoft.MobileDevices.TuxNet
{
	/// <summary>
	/// Summary description for CommentsList.
	/// </summary>
	class CommentsList
	{
		private static ArrayList commentsList = new ArrayList();

		public CommentsList()
		{
		}

		internal static void AddComment(string comment)
		{
			commentsList.Add(comment);
		}

		internal static void Flush()
		{
			foreach(string comment in commentsList)
			{
				Utils.GlobalLogger.AddComment(comment);
			}
			commentsList.Clear();
		}

	}
}

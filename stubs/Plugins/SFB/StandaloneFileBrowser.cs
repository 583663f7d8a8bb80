// Stand-in for the StandaloneFileBrowser (SFB) asset: desktop open/save file dialogs, answered from a queue that the Player's `file PATH` command and tests fill.
using System;
using System.Collections.Generic;

namespace SFB
{
	public static class StandaloneFileBrowser
	{
		/// <summary>
		/// Answers for the coming file dialogs, oldest first. Each open or save dialog (here or in
		/// NativeFilePicker) takes one; with none queued the user is taken to have cancelled. An empty
		/// answer also means cancel. Lock on the queue when touching it directly from another thread.
		/// </summary>
		public static readonly Queue<string> answers = new Queue<string> ();

		/// <summary>Queues the path the next file dialog will return.</summary>
		public static void answer (string path)
		{
			lock (answers) {
				answers.Enqueue (path);
			}
		}

		/// <summary>
		/// Open dialog: calls cb at once with the next queued path as a one-element array, or an empty
		/// array when nothing is queued (cancel). The path is given as typed; callers check it exists.
		/// </summary>
		public static void OpenFilePanelAsync (string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
		{
			string path = takeAnswer ();
			string[] paths = path == null ? new string[0] : new string[] { path };
			if (cb != null) {
				cb (paths);
			}
		}

		/// <summary>
		/// Save dialog: calls cb at once with the next queued path, or "" when nothing is queued (cancel).
		/// The path is given as typed, without adding the extension.
		/// </summary>
		public static void SaveFilePanelAsync (string title, string directory, string defaultName, string extension, Action<string> cb)
		{
			string path = takeAnswer ();
			if (cb != null) {
				cb (path ?? "");
			}
		}

		/// <summary>The next queued answer, or null when none is queued or it is empty (cancel).</summary>
		internal static string takeAnswer ()
		{
			string path = null;
			lock (answers) {
				if (answers.Count > 0) {
					path = answers.Dequeue ();
				}
			}
			return string.IsNullOrEmpty (path) ? null : path;
		}
	}
}

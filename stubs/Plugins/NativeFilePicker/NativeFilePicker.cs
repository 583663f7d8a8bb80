// Stand-in for the NativeFilePicker asset: the mobile file picker, answered from the same queue as the desktop dialogs (SFB.StandaloneFileBrowser.answers).
using System.Collections.Generic;

public static class NativeFilePicker
{
	/// <summary>Receives the picked path, or null when the user cancelled.</summary>
	public delegate void FilePickedCallback (string path);

	// Extension (lower case, no dot) to the MIME type the picker filters by.
	private static readonly Dictionary<string, string> fileTypes = new Dictionary<string, string> {
		{ "pdf", "application/pdf" },
		{ "doc", "application/msword" },
		{ "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
		{ "xls", "application/vnd.ms-excel" },
		{ "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
		{ "ppt", "application/vnd.ms-powerpoint" },
		{ "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
		{ "txt", "text/plain" },
		{ "zip", "application/zip" },
		{ "jpg", "image/jpeg" },
		{ "jpeg", "image/jpeg" },
		{ "png", "image/png" },
		{ "gif", "image/gif" },
		{ "mp3", "audio/mpeg" },
		{ "mp4", "video/mp4" },
	};

	/// <summary>
	/// The file type for an extension ("pdf" or ".pdf"): its MIME type, or "application/octet-stream" when
	/// the extension is not known.
	/// </summary>
	public static string ConvertExtensionToFileType (string extension)
	{
		string key = (extension ?? "").Trim ().TrimStart ('.').ToLowerInvariant ();
		string type;
		return fileTypes.TryGetValue (key, out type) ? type : "application/octet-stream";
	}

	/// <summary>
	/// Calls callback at once with the next queued dialog answer, or null when none is queued (cancel).
	/// The path is given as typed, whatever allowedFileTypes says; callers check it exists.
	/// </summary>
	public static void PickFile (FilePickedCallback callback, string[] allowedFileTypes)
	{
		string path = SFB.StandaloneFileBrowser.takeAnswer ();
		if (callback != null) {
			callback (path);
		}
	}
}

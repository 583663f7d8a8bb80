// Stand-in for the StandaloneFileBrowser (SFB) asset: a named group of file extensions offered by a file dialog.
namespace SFB
{
	public struct ExtensionFilter
	{
		public string Name;
		/// <summary>Extensions without the dot, e.g. "pdf".</summary>
		public string[] Extensions;

		public ExtensionFilter (string filterName, params string[] filterExtensions)
		{
			Name = filterName;
			Extensions = filterExtensions ?? new string[0];
		}
	}
}

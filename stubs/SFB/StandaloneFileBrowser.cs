// Stand-in for the StandaloneFileBrowser library (SFB). The operating system's file dialogs are a
// host: instead of asking, each panel answers with the path or paths that the environment variable
// STUDIO_FILE_DIALOG names (several separated by the path separator, ':' on Linux and macOS, ';'
// on Windows), or is cancelled when the variable is unset or empty. A cancelled open panel gives
// an empty array, a cancelled save panel an empty string, as the real dialogs do.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
	public struct ExtensionFilter
	{
		public string Name;
		public string[] Extensions;

		public ExtensionFilter(string filterName, params string[] filterExtensions)
		{
			Name = filterName;
			Extensions = filterExtensions;
		}
	}

	public class StandaloneFileBrowser
	{
		const string Variable = "STUDIO_FILE_DIALOG";

		static string[] Answer(bool multiselect)
		{
			string value = Environment.GetEnvironmentVariable(Variable);
			if (string.IsNullOrEmpty(value))
				return new string[0];
			string[] paths = value.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
			if (!multiselect && paths.Length > 1)
				return new[] { paths[0] };
			return paths;
		}

		/// <summary>
		/// Open file panel; extensions limit the choice in the real dialog.
		/// </summary>
		public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
		{
			return Answer(multiselect);
		}

		public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
		{
			return Answer(multiselect);
		}

		public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
		{
			var extensions = string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) };
			return SaveFilePanel(title, directory, defaultName, extensions);
		}

		/// <summary>
		/// Save file panel. Like the real dialog, a chosen name without an extension gets the
		/// first filter's first extension.
		/// </summary>
		public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
		{
			string path = Answer(false).FirstOrDefault() ?? string.Empty;
			if (path.Length > 0 && !Path.HasExtension(path) && extensions != null && extensions.Length > 0
				&& extensions[0].Extensions != null && extensions[0].Extensions.Length > 0 && extensions[0].Extensions[0] != "*")
			{
				path += "." + extensions[0].Extensions[0];
			}
			return path;
		}

		public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
		{
			cb(SaveFilePanel(title, directory, defaultName, extensions));
		}
	}
}

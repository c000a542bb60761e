/*
 * Copies a folder one level deep: each direct subfolder is recreated empty at the destination, and
 * only the files lying directly in the source folder are copied.
 */
using System.IO;

namespace DorriRo_3.Utils {
	public class FileUtils {
		public static void CloneFolder(string srcFolder, string destFolder) {
			string[] files = Directory.GetFiles(srcFolder);
			string[] subDirs = Directory.GetDirectories(srcFolder);

			foreach (string srcSubDir in subDirs) {
				string subDir = Path.GetFileName(srcSubDir);
				string destSubDir = Path.Combine(destFolder, subDir);
				Directory.CreateDirectory(destSubDir);
			}

			// Copy the files of the top folder to the new location.
			foreach (string srcFile in files) {
				string destFile = Path.Combine(destFolder, Path.GetFileName(srcFile));
				// File.Copy without overwrite throws if a file of that name already exists at the
				// destination.
				File.Copy(srcFile, destFile);
			}
		}

	}
}

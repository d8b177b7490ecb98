// Stand-in for the Google Play expansion-file (OBB) downloader plugin: not the plugin. Off Android by default;
// the settings below make it look in a folder for the main and patch files, and FetchOBB fills that folder
// (a simulated download).
using System.IO;

public static class GooglePlayDownloader
{
	public static bool Android = false;
	// The expansion files' folder; null = no storage.
	public static string ExpansionFilePath = null;
	public static string Package = "jp.example.koigame";

	public static bool RunningOnAndroid()
	{
		return Android;
	}

	public static string GetExpansionFilePath()
	{
		return ExpansionFilePath;
	}

	// The main file's path, or null when it is missing.
	public static string GetMainOBBPath(string expansionFilePath)
	{
		return Existing(expansionFilePath, "main");
	}

	public static string GetPatchOBBPath(string expansionFilePath)
	{
		return Existing(expansionFilePath, "patch");
	}

	public static void FetchOBB()
	{
		if (ExpansionFilePath == null)
		{
			return;
		}
		Directory.CreateDirectory(ExpansionFilePath);
		File.WriteAllBytes(FileName(ExpansionFilePath, "main"), new byte[0]);
		File.WriteAllBytes(FileName(ExpansionFilePath, "patch"), new byte[0]);
	}

	static string FileName(string folder, string kind)
	{
		return Path.Combine(folder, kind + ".1." + Package + ".obb");
	}

	static string Existing(string folder, string kind)
	{
		string path = FileName(folder, kind);
		return File.Exists(path) ? path : null;
	}
}

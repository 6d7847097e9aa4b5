using System;
using System.IO;
using Xunit;

// The tests share the one implementation instance of the process, its source table and its files.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrackIt.Core.Configuration.Tests
{
	/// <summary>
	/// Writes the configuration files the tests read, in the folders the test .config names.
	/// </summary>
	internal static class TestFiles
	{
		public static string ConfigurationFolder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration"); }
		}

		/// <summary>
		/// A component file holding the given XML in its root section.
		/// </summary>
		public static string Component(string content)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><rampComponent name=\"rampComponent\">"
				+ content + "</rampComponent></configuration>";
		}

		/// <returns>the path of the written file</returns>
		public static string Write(string relativePath, string content)
		{
			string path = Path.Combine(ConfigurationFolder, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			return path;
		}
	}
}

// Stand-in for the product's TrackIt.Utility.Common assembly, which is not part of this component:
// only the members the configuration component calls. The Adler-32 checksum is SharpZipLib's.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;

namespace TrackIt.Utility.Common
{
	public static class ValueUtility
	{
		public static bool IsEmptyOrNullString(string value)
		{
			return String.IsNullOrEmpty(value);
		}

		public static bool IsNotEmptyOrNullString(string value)
		{
			return !String.IsNullOrEmpty(value);
		}
	}

	public static class ChecksumUtility
	{
		/// <summary>
		/// The Adler-32 checksum of the stream's bytes from its current position to its end.
		/// </summary>
		public static int GetAdler32Value(Stream stream)
		{
			Adler32 adler32 = new Adler32();
			byte[] buffer = new byte[4096];
			int count;

			while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				adler32.Update(new ArraySegment<byte>(buffer, 0, count));
			}

			return (int)adler32.Value;
		}

		/// <summary>
		/// The Adler-32 checksum of the given bytes.
		/// </summary>
		public static int GetAdler32Value(byte[] data)
		{
			Adler32 adler32 = new Adler32();
			adler32.Update(data);
			return (int)adler32.Value;
		}
	}

	public static class SystemUtility
	{
		/// <summary>
		/// The version of the assembly that holds the object's type.
		/// </summary>
		public static string GetAssemblyVersionAsString(object value)
		{
			return value.GetType().Assembly.GetName().Version.ToString();
		}
	}
}

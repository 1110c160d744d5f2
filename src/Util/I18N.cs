using System.Collections;
using System.IO;
using System.Text;

namespace Almevex.Util
{
	/// <summary>Opens text files in UTF-8 or in the platform's default encoding.</summary>
	internal static class I18N
	{
		public static StreamReader CreateStreamReader(FileInfo file, bool utf8)
		{
			// This overload still detects a byte order mark, so a BOM overrides the chosen
			// encoding.
			return new StreamReader(file.FullName, utf8 ? Encoding.UTF8 : Encoding.Default);
		}
	}

	internal static class ArrayUtil
	{
		/// <summary>Writes the elements as "[a, b, c]".</summary>
		public static string ToString(IEnumerable items)
		{
			StringBuilder sb = new StringBuilder("[");
			string separator = "";
			foreach (object item in items)
			{
				// A null item appends nothing, giving "[a, , c]".
				sb.Append(separator).Append(item);
				separator = ", ";
			}
			return sb.Append(']').ToString();
		}
	}
}

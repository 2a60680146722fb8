/*
 * Returns the text after the last separator, or the whole string if there is none: "a.b.c" gives
 * "c".
 */
using System;

namespace JALVIVIK.MaterialGraph {
	static class StringBuilderExtensions {
		public static string GetLastPart(this string str, char separator = '.') {
			var index = str.LastIndexOf(separator);
			if (index > -1) {
				str = str.Substring(index + 1);
			}
			return str;
		}
	}
}

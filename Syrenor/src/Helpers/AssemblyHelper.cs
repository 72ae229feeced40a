/*
 * Caches embedded resource streams and their decoded text in one shared dictionary, so each
 * resource is opened and read once per process. The GetText overloads get their stream through the
 * matching GetStream, read it whole without closing it, then rewind it. Later GetStream callers
 * therefore receive that same stream object. A missing resource comes back from
 * GetManifestResourceStream as null and is cached as null, so it is never looked up again. The
 * Synchronized attribute serializes calls to each static method on the class.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Syrenor.Helpers
{
	internal static class AssemblyHelper
	{
		/// <summary>
		/// Shared by all four methods; the "GetStream_" and "GetText_" key prefixes keep the stream
		/// and text entries for one name apart.
		/// </summary>
		private static IDictionary<string, object> _dict = new Dictionary<string, object>();

		#region For current assembly.

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static Stream GetStream(string filename)
		{
			string key = string.Format("GetStream_{0}", filename);

			if (!_dict.ContainsKey(key))
			{
				Assembly asm = typeof(AssemblyHelper).Assembly;
				// Resources are looked up under the "Syrenor.Res." namespace prefix of this
				// assembly.
				Stream value = asm.GetManifestResourceStream(string.Format("Syrenor.Res.{0}", filename));
				_dict.Add(key, value);
			}

			return (Stream)_dict[key];
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static string GetText(string filename)
		{
			string key = string.Format("GetText_{0}", filename);

			if (!_dict.ContainsKey(key))
			{
				StringBuilder builder = new StringBuilder();
				// The reader leaves the cached stream open and it is rewound, so GetStream can still
				// hand it out.
				Stream stream = GetStream(filename);
				// Because detectEncodingFromByteOrderMarks is true, a byte order mark in the
				// resource overrides UTF-8.
				using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
				{
					builder.Append(reader.ReadToEnd());
				}
				stream.Position = 0;

				_dict.Add(key, builder.ToString());
			}

			return (string)_dict[key];
		}

		#endregion

		#region For specified assembly.

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static Stream GetStream(Type type, string name)
		{
			// The key includes the type, so two types from the same assembly asking for one name
			// get separate cache entries and separate streams.
			string key = string.Format("GetStream_{0}/{1}", type, name);

			if (!_dict.ContainsKey(key))
			{
				Assembly asm = type.Assembly;
				Stream value = asm.GetManifestResourceStream(name);
				_dict.Add(key, value);
			}

			return (Stream)_dict[key];
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static string GetText(Type type, string name, Encoding encoding)
		{
			string key = string.Format("GetText_{0}/{1}", type, name);

			if (!_dict.ContainsKey(key))
			{
				StringBuilder builder = new StringBuilder();
				Stream stream = GetStream(type, name);
				// The given encoding is only a fallback, since a byte order mark overrides it;
				// leaveOpen keeps the cached stream usable.
				using (StreamReader reader = new StreamReader(stream, encoding, true, 1024, true))
				{
					builder.Append(reader.ReadToEnd());
				}
				// Rewinds the cached stream so the next GetStream(type, name) caller starts
				// reading at byte 0.
				stream.Position = 0;

				_dict.Add(key, builder.ToString());
			}

			return (string)_dict[key];
		}

		#endregion
	}
}

/*
 * Formats an exception as labelled Message, Source and StackTrace sections separated by blank
 * lines. It then recurses into the inner exception, so the whole chain appears outermost first.
 */
using System;
using System.Linq;
using System.Text;

namespace Syrenor.Helpers
{
	internal static class ExceptionHelper
	{
		public static string ToString(Exception ex)
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("[Message]");
			builder.AppendLine(ex.Message);
			builder.AppendLine();
			builder.AppendLine("[Source]");
			builder.AppendLine(ex.Source);
			builder.AppendLine();
			builder.AppendLine("[StackTrace]");
			builder.AppendLine(ex.StackTrace);
			builder.AppendLine();

			if (ex.InnerException != null)
			{
				builder.Append(ExceptionHelper.ToString(ex.InnerException));
			}

			return builder.ToString();
		}
	}
}

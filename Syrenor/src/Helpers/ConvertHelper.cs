using System;
using System.Net;

namespace Syrenor.Helpers
{
	internal static class ConvertHelper
	{
		public static long Ip2Long(IPAddress ip)
		{
			// Only dotted IPv4 text has four parts; an IPv6 address yields one part, so indexing
			// strs[1] throws.
			string[] strs = ip.ToString().Split('.');
			return long.Parse(strs[0]) * 1000000000L +
					long.Parse(strs[1]) * 1000000L +
					long.Parse(strs[2]) * 1000L +
					long.Parse(strs[3]);
		}

		public static IPAddress Long2Ip(long ipdata)
		{
			long d = ipdata % 1000L;
			long c = ((ipdata % 1000000L) / 1000L);
			long b = ((ipdata % 1000000000L) / 1000000L);
			long a = ipdata / 1000000000L;

			return IPAddress.Parse(string.Format("{0}.{1}.{2}.{3}", a, b, c, d));
		}
	}
}

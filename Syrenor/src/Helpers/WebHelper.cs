using System;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;

namespace Syrenor.Helpers
{
	/// <summary>
    /// Web访问助手
    /// </summary>
	static class WebHelper
	{
		#region 字符串函数

		/// <summary>
		/// 以指定的编码方式下载资源为字符串
		/// </summary>
		/// <param name="url">资源路径</param>
		/// <returns>成功返回下载的字符串，否则抛出异常</returns>
		public static string Download(string url)
		{
			// The default cap is 512 KB, and maxSize is in kilobytes (x1024).
			return Download(url, 512);
		}

		/// <summary>
		/// 以指定的编码方式下载资源为字符串
		/// </summary>
		/// <param name="url">资源路径</param>
		/// <param name="maxSize">最大下载量（Kb）</param>
		/// <returns>成功返回下载的字符串，否则抛出异常</returns>
		public static string Download(string url, int maxSize)
		{
			return Download(url, maxSize, int.MaxValue);
		}

		/// <summary>
		/// 以指定的编码方式下载资源为字符串
		/// </summary>
		/// <param name="url">资源路径</param>
		/// <param name="maxSize">最大下载量（Kb）</param>
		/// <param name="timeout">超时时间（毫秒）</param>
		/// <returns>成功返回下载的字符串，否则抛出异常</returns>
		public static string Download(string url, int maxSize, int timeout)
		{
			// Callers without a proxy get the system default proxy.
			return Download(url, maxSize, timeout, WebProxy.GetDefaultProxy());
		}

		/// <summary>
		/// 以指定的编码方式下载资源为字符串
		/// </summary>
		/// <param name="url">资源路径</param>
		/// <param name="maxSize">最大下载量（Kb）</param>
		/// <param name="timeout">超时时间（毫秒）</param>
		/// <param name="proxy">代理</param>
		/// <returns>成功返回下载的字符串，否则抛出异常</returns>
		public static string Download(string url, int maxSize, int timeout, WebProxy proxy)
		{
			//结果缓冲区
			StringBuilder result = new StringBuilder();

			//下载长度记数器
			int total = 0;

			//创建支持代理的请求对象
			HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
			request.Proxy = proxy;
			// Redirects are followed so the final ResponseUri can be checked against the requested
			// host below.
			request.AllowAutoRedirect = true;
			// Timeout is in milliseconds. The overloads pass int.MaxValue when the caller gives
			// none.
			request.Timeout = timeout;

			//获取Http响应对象
			using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
			{
				//创建初始本站点正则表达式
				Regex regex = default(Regex);

				//创建最后响应地址变量
				string lastUri = default(string);
				
				//响应是否仍在本站点
				if (response.ResponseUri.Host.Equals(request.RequestUri.Host, StringComparison.CurrentCultureIgnoreCase))
				{
					//创建本站点正则表达式
					regex = new Regex(string.Format(@"http://{0}/?#*", response.ResponseUri.Host), RegexOptions.IgnoreCase | RegexOptions.Compiled);
				}
				else
				{
					// Any redirect that leaves the requested host is refused before the body is
					// read. The host check ignores case.
					throw new IOException("Url out of web site.");
				}

				//需要判断是否为外链
				if (regex.Match(url.Trim()).Value.Length != url.Trim().Length)
				{
					//被重定向到首页则视为防盗链
					lastUri = response.ResponseUri.ToString();
					if (regex.Match(lastUri.Trim()).Value.Length == lastUri.Trim().Length)
						throw new IOException("Against link steal.");
				}

				//获取响应流
				using (Stream stream = response.GetResponseStream())
				{
					//缓冲区
					byte[] buffer = new byte[1024];

					//创建编码
					Encoding encoding = default(Encoding);
					Decoder decoder = null;

					//循环读取数据
					while (true)
					{
						//读取流数据,转换编码，追加到结果中
						int n = stream.Read(buffer, 0, buffer.Length);
						// A read of zero bytes marks the end of the response body.
						if (n <= 0)
							break;
						// The encoding is taken from the first chunk only, at most 1024 bytes, and
						// reused for every later chunk.
						if (encoding == null)
						{
							encoding = EncodingHelper.GetEncoding(buffer, n);
							decoder = encoding.GetDecoder();
						}
						// The decoder keeps a character split between two reads for the next one.
						char[] chars = new char[encoding.GetMaxCharCount(n)];
						result.Append(chars, 0, decoder.GetChars(buffer, 0, n, chars, 0));
						// The cap counts raw response bytes, not characters. The result can go
						// over maxSize*1024 by up to one 1023-byte chunk, since the check runs
						// after appending.
						total += n;

						//总量大于允许的最大下载量
						if (total >= maxSize * 1024)
						{
							// Aborting the request stops the rest of the body from being fetched
							// once the cap is reached.
							request.Abort();
							break;
						}
					}
				}
			}

			//返回结果
			return result.ToString();
		}

		#endregion

		#region 文件函数

		/// <summary>
		/// 以指定的编码方式下载资源为文件
		/// </summary>
		/// <param name="url">资源路径</param>
		/// <param name="stream">输出流</param>
		/// <returns>成功返回下载字节数，否则抛出异常</returns>
		public static int Download(string url, Stream stream)
		{
			// Same defaults as the string overloads: 512 KB, no practical timeout, default proxy.
			return Download(url, stream, 512);
		}

		/// <summary>
		/// 以指定的编码方式下载资源为文件
		/// </summary>
		/// <param name="url">资源路径</param>
		/// <param name="stream">输出流</param>
		/// <param name="maxSize">最大下载量（Kb）</param>
		/// <returns>成功返回下载字节数，否则抛出异常</returns>
		public static int Download(string url, Stream stream, int maxSize)
		{
			return Download(url, stream, maxSize, int.MaxValue);
		}

		/// <summary>
		/// 以指定的编码方式下载资源为文件
		/// </summary>
		/// <param name="url">资源路径</param>
		/// <param name="stream">输出流</param>
		/// <param name="maxSize">最大下载量（Kb）</param>
		/// <param name="timeout">超时时间（毫秒）</param>
		/// <returns>成功返回下载字节数，否则抛出异常</returns>
		public static int Download(string url, Stream stream, int maxSize, int timeout)
		{
			return Download(url, stream, maxSize, timeout, WebProxy.GetDefaultProxy());
		}

		/// <summary>
		/// 以指定的编码方式下载资源为文件
		/// </summary>
		/// <param name="url">资源路径</param>
		/// <param name="stream">输出流</param>
		/// <param name="maxSize">最大下载量（Kb）</param>
		/// <param name="timeout">超时时间（毫秒）</param>
		/// <param name="proxy">代理</param>
		/// <returns>成功返回下载字节数，否则抛出异常</returns>
		public static int Download(string url, Stream stream, int maxSize, int timeout, WebProxy proxy)
		{
			//下载长度记数器
			int total = 0;

			//创建支持代理的请求对象
			HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
			request.Proxy = proxy;
			request.AllowAutoRedirect = true;
			request.Timeout = timeout;

			//获取Http响应对象
			using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
			{
				//创建初始本站点正则表达式
				Regex regex = default(Regex);

				//创建最后响应地址变量
				string lastUri = default(string);

				//响应是否仍在本站点
				if (response.ResponseUri.Host.Equals(request.RequestUri.Host, StringComparison.CurrentCultureIgnoreCase))
				{
					//创建本站点正则表达式
					regex = new Regex(string.Format(@"http://{0}/?#*", response.ResponseUri.Host), RegexOptions.IgnoreCase | RegexOptions.Compiled);
				}
				else
				{
					throw new IOException("Url out of web site.");
				}

				//需要判断是否为外链
				if (regex.Match(url.Trim()).Value.Length != url.Trim().Length)
				{
					//被重定向到首页则视为防盗链
					lastUri = response.ResponseUri.ToString();
					if (regex.Match(lastUri.Trim()).Value.Length == lastUri.Trim().Length)
						throw new IOException("Against link steal.");
				}

				//获取响应流
				using (Stream source = response.GetResponseStream())
				{
					//缓冲区
					byte[] buffer = new byte[1024];

					//写入缓冲区
					byte[] write = default(byte[]);

					//创建初始化编码变量
					Encoding encoding = null;
					Decoder decoder = null;

					//循环读取数据
					while (true)
					{
						//从数据源读取数据到缓冲区
						int n = source.Read(buffer, 0, buffer.Length);
						//到达数据末尾，则退出循环
						if (n <= 0)
							break;

						//获取网页编码
						if (encoding == null)
						{
							encoding = EncodingHelper.GetEncoding(buffer, n);
							decoder = encoding.GetDecoder();
						}

						//创建读取缓冲区
						write = buffer;

						//写入数据缓冲区为非UTF-8格式
						if (encoding != Encoding.UTF8)
						{
							// The decoder keeps a character split between two reads for the next one, and
							// the new array from GetBytes no longer aliases buffer.
							char[] chars = new char[encoding.GetMaxCharCount(n)];
							write = Encoding.UTF8.GetBytes(chars, 0, decoder.GetChars(buffer, 0, n, chars, 0));
							// From here on n is the converted UTF-8 length. For example, 1024
							// bytes of a two-byte encoding holding 512 CJK characters become about
							// 1536 bytes.
							n = write.Length;
						}

						//写入输出流
						stream.Write(write, 0, n);
						// The total and the cap measure bytes written after conversion, not bytes
						// received. The return value can therefore differ from the response size.
						total += n;

						//总量大于允许的最大下载量
						if (total >= maxSize * 1024)
						{
							request.Abort();
							break;
						}
					}

					//刷新缓冲
					stream.Flush();
				}
			}

			//返回下载总量
			return total;
		}

		#endregion
	}
}

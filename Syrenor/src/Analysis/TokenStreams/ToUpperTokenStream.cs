/*
 * Wraps another stream and uppercases each token's keyword in place by rewriting the _keyword
 * field of the wrapped stream's current Token.
 */
using System;

namespace Syrenor.Analysis.TokenStreams
{
    /// <summary>
    /// 将分词全部转换为大写
    /// </summary>
    [Serializable]
    internal class ToUpperTokenStream : ITokenStream
    {
		#region Fields

		private ITokenStream m_Stream = null;

		#endregion

		#region Constructors

		public ToUpperTokenStream(ITokenStream stream)
		{
			m_Stream = stream;
		}

		#endregion

		#region ITokenStream Members

		public bool Next()
		{
			try
			{
                // The finally block runs after this call even when it returns false, uppercasing
                // the new Current before the caller reads it; ToUpper uses the current culture.
                return m_Stream.Next();
			}
			finally
			{
				if (m_Stream.Current!=null)
				{
					m_Stream.Current._keyword = m_Stream.Current._keyword.ToUpper();
				}
			}
		}

		public Token Current
		{
			get { return m_Stream.Current; }
		}

		public void Close()
		{
			m_Stream.Close();
		}

		public void Dispose()
		{
			this.Close();
			m_Stream.Dispose();
		}

		#endregion
	}
}

/*
 * Wraps another stream and lowercases each token's keyword in place on the wrapped stream's own
 * Token object, so the change is also visible through the inner stream.
 */
using System;

namespace Syrenor.Analysis.TokenStreams
{
    /// <summary>
    /// 将分词全部转换为小写
    /// </summary>
    [Serializable]
    internal class ToLowerTokenStream:ITokenStream
    {
        #region Fields
        private ITokenStream m_Stream=null;
        #endregion
        #region Constructors
        public ToLowerTokenStream(ITokenStream stream)
        {
            m_Stream = stream;
        }
        #endregion
        #region ITokenStream Members

        public bool Next()
        {
            // The finally block runs after the inner Next returns, so the new current token is
            // lowercased before the caller sees it. At the end of input it lowercases the
            // remaining Current again, which changes nothing.
            try
            {
                return m_Stream.Next();
            }
            finally
            {
				if (m_Stream.Current != null)
				{
					// ToLower follows the current culture's casing rules.
					m_Stream.Current._keyword = m_Stream.Current._keyword.ToLower();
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

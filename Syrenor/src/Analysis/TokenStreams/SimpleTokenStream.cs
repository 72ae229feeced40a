/*
 * Returns the whole input text as one token at offset 0 with the text's length, then reports the
 * end.
 */
using System;
using System.Configuration.Assemblies;

namespace Syrenor.Analysis.TokenStreams
{
    /// <summary>
    /// 全部都认为是一个Token,属于直接透传的分词器。
    /// </summary>
    [Serializable]
    internal class SimpleTokenStream : ITokenStream
    {
        private Token m_Current = null;
        private bool m_Done = false;
        private string m_Text = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SimpleTokenStream(string text)
        {
            m_Text = text;
        }
        #region ITokenStream Members

        public bool Next()
        {
            // The flag limits the stream to one token. Close leaves it set, so the stream cannot
            // be replayed.
            if (!m_Done)
            {
                // A null text throws here when its Length is read.
                m_Current = new Token(m_Text, 0, m_Text.Length);
                m_Done = true;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 返回标记
        /// </summary>
        public Token Current
        {
            get { return m_Current; }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            this.Close();
        }

        #endregion
	}
}

/*
 * Splits each token of an inner stream into sub-tokens, one for every run that AcceptExpr matches
 * in its keyword. Sub-tokens are buffered in a queue and handed out one per Next, with offsets
 * moved from the parent keyword into the original text. The inner stream is only advanced once the
 * queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Text.RegularExpressions;

namespace Syrenor.Analysis.TokenStreams
{
    /// <summary>
    /// 将一个TokenStream进行拆分为语句。不处理标点，空格。
    /// </summary>
    [Serializable]
    internal class SentenceTokenStream : ITokenStream
    {
        #region Fields

        private System.Collections.Generic.Queue<Token> m_Tokens = null;
        private Token m_CurrentToken = null;
        private ITokenStream m_Stream = null;

        #endregion
        #region Properties
        public string AcceptExpr
        {
            get;
            set;
        }
        #endregion
        #region Constructors
        public SentenceTokenStream(ITokenStream stream)
        {
            m_Tokens = new Queue<Token>();
            m_Stream = stream;
            AcceptExpr = @"[\d\w-_#\s']+";
        }
        #endregion
        #region ITokenStream Members

        public bool Next()
        {
			// Buffered sub-tokens from the current parent are served first.
			if (m_Tokens.Count > 0)
			{
				m_CurrentToken = m_Tokens.Dequeue();
				return true;
			}
			if (m_Stream.Next())
			{
				MatchCollection matches = Regex.Matches(m_Stream.Current.Keyword, AcceptExpr, RegexOptions.IgnoreCase | RegexOptions.Compiled);
				foreach (Match match in matches)
				{
					// match.Index is relative to the parent keyword, so adding Start places the
					// sub-token in the original text. For a parent "ab, cd" at 10, the default
					// pattern yields "ab" at 10 and " cd" at 13.
					Token token = new Token(match.Value, m_Stream.Current.Start + match.Index, match.Length);
					m_Tokens.Enqueue(token);
				}
				// If a parent yields no matches the queue is still empty, so this call moves on to
				// the next parent; each such parent adds one level of recursion.
				return Next();
			}
			return false;
        }

        public Token Current
        {
            get { return m_CurrentToken; }
        }

        public void Close()
        {
            // The inner stream is closed as well as this stream's buffer.
            m_Stream.Close();
            m_CurrentToken = null;
            m_Tokens.Clear();
        }

        public void Dispose()
        {
            this.Close();
            m_Stream.Dispose();
            m_CurrentToken = null;
            m_Tokens = null;
            m_Stream = null;
        }

        #endregion
    }
}

/*
 * Splits text into lines: each token is a maximal run of characters other than carriage return and
 * line feed, with its offset and length in the text. Blank lines therefore produce no tokens.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Syrenor.Analysis.TokenStreams
{
    /// <summary>
    /// 段落分词器
    /// </summary>
    [Serializable]
    internal class ParagraphTokenStream : ITokenStream
    {
		#region Fields

		private Match m_Match = null;
		private Token m_CurrentToken = null;
        private Regex m_Reg = new Regex(@"[^\r\n]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		#endregion
        #region Constructors

        public ParagraphTokenStream(string text)
        {
            // The first match is found up front; Next then walks the remaining matches with
            // NextMatch.
            m_Match = m_Reg.Match(text);
        }

		#endregion

		#region ITokenStream Members

		public bool Next()
		{
            if (m_Match.Success)
            {
				// For "ab\r\n\r\ncd" the tokens are ("ab",0,2) then ("cd",6,2).
				m_CurrentToken = new Token(m_Match.Value, m_Match.Index, m_Match.Length);
				m_Match = m_Match.NextMatch();
				return true;
			}
            else
            {
                return false;
            }
		}

		public Token Current
		{
			get { return m_CurrentToken; }
		}

		public void Close()
		{
			m_CurrentToken = null;
			// With the match gone, Next must not be called after Close.
			m_Match = null;
			m_Reg = null;
		}

		public void Dispose()
		{
        }

		#endregion
	}

}

/*
 * Tokenizes text with a caller-supplied regular expression, returning each successive match as a
 * token with its value, offset and length. The default options ignore case and compile the
 * pattern.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Configuration.Assemblies;

namespace Syrenor.Analysis.TokenStreams
{
    /// <summary>
    /// 正则表达式分词器
    /// </summary>
    [Serializable]
    internal class RegexTokenStream : ITokenStream
    {
        #region Fields

        private Regex m_Reg = null;
        private Match m_Match = null;
        private Token m_CurrentToken = null;

        #endregion

        #region Contsructors

        /// <summary>
        /// 构造函数。凭借输入的正则表达式来进行分词。
        /// </summary>
        public RegexTokenStream(string text, string pattern, RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Compiled)
        {
            // The regex is built and the first match found in the constructor, so an invalid
            // pattern throws here rather than in Next.
            m_Reg = new Regex(pattern, options);
            m_Match = m_Reg.Match(text);
        }

        #endregion

        #region ITokenStream Members

        public bool Next()
        {
            if (m_Match.Success)
            {
				m_CurrentToken = new Token(m_Match.Value, m_Match.Index, m_Match.Length);
				// NextMatch resumes after the current match; with "\w+" on "hi there" the tokens
				// are ("hi",0,2) then ("there",3,5).
				m_Match = m_Match.NextMatch();
				return true;
			}
            return false;
        }

        public Token Current
        {
            get { return m_CurrentToken; }
        }

        public void Close()
        {
            m_CurrentToken = null;
            // The match is cleared, so Next must not be called after Close.
            m_Match = null;
            m_Reg = null;
        }

        public void Dispose()
        {
        }

        #endregion
    }
}

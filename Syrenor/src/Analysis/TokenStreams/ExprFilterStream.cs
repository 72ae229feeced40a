/*
 * Wraps another token stream and drops each token whose keyword the FilterExpr pattern matches,
 * passing only non-matching tokens through. Current and cleanup forward to the wrapped stream.
 */
using System;
using System.Text.RegularExpressions;

namespace Syrenor.Analysis.TokenStreams
{
    /// <summary>
    /// 正则表达式过滤结果
    /// </summary>
    [Serializable]
    internal class ExprFilterStream : ITokenStream
    {
        #region Fields
        private ITokenStream m_Stream = null;
        #endregion
        #region Properties
        public string FilterExpr
        {
            get;
            set;
        }
        #endregion
        #region Constructors
        public ExprFilterStream(ITokenStream stream)
        {
            m_Stream = stream;
        }
        #endregion
        #region ITokenStream Members

        public bool Next()
        {
            while (m_Stream.Next())
            {
                // Regex.Match searches anywhere in the keyword unless the pattern is anchored, so
                // the pattern "\d" drops "a1" as well as "12". FilterExpr must be set before Next,
                // since Regex.Match throws on a null pattern.
                Match match = Regex.Match(m_Stream.Current.Keyword, FilterExpr);
                if (match.Success)
                {
                    continue;
                }
                // The first kept token stays as the wrapped stream's Current, which is what this
                // stream's Current returns.
                return true;
            }
            return false;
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

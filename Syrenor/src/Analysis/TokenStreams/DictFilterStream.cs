/*
 * Wraps another token stream and skips every token whose keyword is a key in FilterDict, passing
 * the rest through unchanged. Current, Close and Dispose all forward to the wrapped stream, so the
 * token a caller sees is the wrapped stream's own object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syrenor.Analysis.TokenStreams
{
    /// <summary>
    /// 文本词典过滤
    /// </summary>
    [Serializable]
    internal class DictFilterStream : ITokenStream
    {
        #region Fields
        private ITokenStream m_Stream = null;
        #endregion
        #region Propertys
        public IDictionary FilterDict
        {
            get;
            set;
        }
        #endregion
        #region Constructors
        public DictFilterStream(ITokenStream stream)
        {
            m_Stream = stream;
        }
        #endregion
        #region ITokenStream Members

        /// <summary>
        /// Pulls from the wrapped stream until a keyword absent from the dictionary appears.
        /// FilterDict must be set before the first call.
        /// </summary>
        public bool Next()
        {
            while (m_Stream.Next())
            {
                // IDictionary.Contains tests keys, so matching follows the dictionary's key
                // comparison.
                if (FilterDict.Contains(m_Stream.Current.Keyword))
                {
                    continue;
                }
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

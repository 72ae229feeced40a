/*
 * Splits a string into one-character tokens, returned in order by successive Next calls; Current
 * stays null until the first Next.
 */
namespace Syrenor.Analysis.TokenStreams
{
    /// <summary>
    /// 字符分词器
    /// </summary>
    internal class CharTokenStream : ITokenStream
    {
		#region Fields

		private int m_Index = 0;
		private string m_Text = null;
		private Token m_CurrToken = null;

		#endregion

		#region Constructors

		public CharTokenStream(string value)
		{
			m_Text = value;
		}

		#endregion

		#region ITokenStream Members

		public bool Next()
		{
            if (m_Index < m_Text.Length)
            {
                // The post-increment passes the old index as the token start and then advances, so
                // "ab" yields ("a",0,1) then ("b",1,1).
                Current = new Token(m_Text[m_Index].ToString(), m_Index++, 1);
                return true;
            }
			return false;
		}

		public Token Current
		{
			get { return m_CurrToken; }
			private set { m_CurrToken = value; }
		}

		public void Close()
		{
		}

        public void Dispose() => m_Text = null;

        #endregion
	}
}

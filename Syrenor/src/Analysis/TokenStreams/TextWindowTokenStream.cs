using System.Collections.Generic;
using System.Linq;

namespace Syrenor.Analysis.TokenStreams
{
	/// <summary>
	/// TextWindowTokenStream provides a windowed view on the incoming token stream 
	/// by returning every windowSize long piece of text from each incoming Token
	/// as a separate Token, starting at the position of that piece.
	/// </summary>
    internal class TextWindowTokenStream : ITokenStream
    {
		#region Fields

		private ITokenStream m_Stream;
		private int m_WindowSize;
		private Queue<Token> m_Tokens;
		private Token m_CurrentToken;

		#endregion

		#region Constructors

		public TextWindowTokenStream(ITokenStream stream, int windowSize)
		{
			m_Stream = stream;
			m_WindowSize = windowSize;
			m_Tokens = new Queue<Token>();
		}

		#endregion

		#region ITokenStream Members
		/// <summary>
		/// Returns the next Token from the text window.
		/// </summary>
		public bool Next()
		{
			if (m_Tokens.Count > 0)
			{
				m_CurrentToken = m_Tokens.Dequeue();
				return true;
			}
			// Input tokens shorter than the window yield no windows, so the recursion moves on to
			// the next input token.
			if (m_Stream.Next())
			{
				int start = 0;
				// Produces Length - windowSize + 1 overlapping windows, e.g. "abcd" with size 2
				// gives "ab", "bc", "cd" at Start+0, +1, +2.
				while (start <= m_Stream.Current.Keyword.Length - m_WindowSize)
				{
					// A window size of zero or less makes Substring throw or loops far past the
					// keyword.
					Token token = new Token(m_Stream.Current.Keyword.Substring(start, m_WindowSize), m_Stream.Current.Start + start, m_WindowSize);
					m_Tokens.Enqueue(token);
					start++;
				}
				// Recursion depth grows with each consecutive input token that produces no
				// windows.
				return Next();
			}
			return false;
        }

		/// <summary>
		/// Returns the current Token.
		/// </summary>
		public Token Current
		{
			get { return m_CurrentToken; }
		}

		public void Close()
		{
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

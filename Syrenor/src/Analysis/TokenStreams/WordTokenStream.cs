/*
 * Splits each token from a wrapped token stream into dictionary words and returns them one at a
 * time as tokens. Next picks forward, backward or combined matching, and each mode drains a queue
 * of words before it pulls the next source token, so word offsets still refer to that token.
 * ForwardFMM and BackwardFMM cut the token text into windows of at most WordMaxLength characters
 * and segment each window greedily with a WordProcess overload. They then merge repeats, sort, and
 * drop words that IsContains finds covered by the previous kept word. Dict must be set before
 * Next, since WordProcess queries it for any non-empty text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Syrenor.Analysis.TokenStreams
{
	[Serializable]
	class WordTokenStream : ITokenStream
	{
		private WordProcessType m_Type;
		private ITokenStream m_Stream;
		private WordInfo m_WordInfo;
		private Token m_CurrentToken;
		/// <summary>
		/// Words segmented from the current source token and waiting to be returned; it must be
		/// empty before the source stream advances.
		/// </summary>
		private Queue<WordInfo> m_Buffer = new Queue<WordInfo>();

		public IDictionary Dict { get; set; }
		public IWordPreprocessor Preproc { get; set; }
		/// <summary>
		/// Window size for matching, which also caps word length; the default int.MaxValue makes
		/// the whole token one window.
		/// </summary>
		public int WordMaxLength { get; set; }
		/// <summary>
		/// When true, IsContains keeps words of two or more characters even if the previous kept
		/// word covers them.
		/// </summary>
		public bool EnableOverlapWords { get; set; }
		/// <summary>
		/// When true, consecutive windows overlap instead of abutting; see ForwardFMM and
		/// BackwardFMM.
		/// </summary>
		public bool EnableLookbehind { get; set; }

		public WordTokenStream(ITokenStream stream, WordProcessType type)
		{
			m_Stream = stream;
			m_Type = type;
			WordMaxLength = int.MaxValue;
		}

		public bool Next()
		{
			switch (m_Type)
			{
			case WordProcessType.Forward:
				if (!NextForward())
					return false;
				// Word starts are offsets within the source token's text, so adding the source
				// token's Start gives the absolute position.
				m_CurrentToken = new Token(m_WordInfo.Keyword,
					m_Stream.Current.Start + m_WordInfo.Start, m_WordInfo.Keyword.Length);
				break;
			case WordProcessType.Backward:
				if (!NextBackward())
					return false;
				m_CurrentToken = new Token(m_WordInfo.Keyword,
					m_Stream.Current.Start + m_WordInfo.Start, m_WordInfo.Keyword.Length);
				break;
			case WordProcessType.Both:
				if (!NextBoth())
					return false;
				m_CurrentToken = new Token(m_WordInfo.Keyword,
					m_Stream.Current.Start + m_WordInfo.Start, m_WordInfo.Keyword.Length);
				break;
			default:
				throw new Exception("Unknow processing type.");
			}
			return true;
		}

		private bool NextForward()
		{
			while (true)
			{
				if (m_Buffer.Count > 0)
				{
					m_WordInfo = m_Buffer.Dequeue();
					return true;
				}
				// Only reached once the queue is empty; a source token with empty text yields no
				// words, so the loop fetches the next one.
				if (!m_Stream.Next())
					return false;
				List<WordInfo> words = ForwardFMM(m_Stream.Current.Keyword);
				foreach (var w in words)
					m_Buffer.Enqueue(w);
			}
		}

		private List<WordInfo> ForwardFMM(string text)
		{
			// Collects words from all windows, merging repeats found again in overlapping windows.
			HashSet<WordInfo> tmp = new HashSet<WordInfo>();
			int startPos = 0;
			// With WordMaxLength 4 and 10 characters of text and no look-behind, windows start at
			// 0, 4 and 8, the last holding 2 characters.
			while (startPos < text.Length)
			{
				int length = Math.Min(text.Length - startPos, WordMaxLength);
				string posText = text.Substring(startPos, length);
				WordInfo[] words = WordProcess(posText, startPos);
				// A default WordInfo with a null Keyword marks that no word of two or more
				// characters was found in this window.
				WordInfo lastWordOfMaxLength = new WordInfo();
				foreach (var keyword in words)
				{
					if (tmp.Contains(keyword))
						continue;
					tmp.Add(keyword);
					if (keyword.Keyword.Length <= 1)
						continue;
					// Words come back left to right, so this ends as the rightmost multi-character
					// word.
					lastWordOfMaxLength = keyword;
				}
				if (EnableLookbehind)
				{
					// With look-behind, the next window starts right after the last word of two or
					// more characters; with none found, it steps back about half a window, but never
					// the whole window, so it always moves on.
					if (lastWordOfMaxLength.Keyword != null)
						startPos -= startPos + WordMaxLength - lastWordOfMaxLength.Start - lastWordOfMaxLength.Keyword.Length;
					else
						startPos -= Math.Min(WordMaxLength / 2 + 1, WordMaxLength - 1);
				}
				startPos += WordMaxLength;
			}
			List<WordInfo> list = new List<WordInfo>(tmp);
			// After sorting by WordInfo's own comparison, each word is checked only against the
			// last kept word, and any word it covers is dropped.
			list.Sort();
			List<WordInfo> result = new List<WordInfo>();
			WordInfo last = new WordInfo();
			foreach (var w in list)
			{
				if (IsContains(last, w))
					continue;
				result.Add(w);
				last = w;
			}
			return result;
		}

		private bool NextBackward()
		{
			while (true)
			{
				if (m_Buffer.Count > 0)
				{
					m_WordInfo = m_Buffer.Dequeue();
					return true;
				}
				if (!m_Stream.Next())
					return false;
				List<WordInfo> words = BackwardFMM(m_Stream.Current.Keyword);
				foreach (var w in words)
					m_Buffer.Enqueue(w);
			}
		}

		private List<WordInfo> BackwardFMM(string text)
		{
			HashSet<WordInfo> tmp = new HashSet<WordInfo>();
			int endPos = text.Length;
			while (endPos > 0)
			{
				int startPos = Math.Max(0, endPos - WordMaxLength);
				string posText = text.Substring(startPos, endPos - startPos);
				// Passing endPos as baseIndex makes each word's Start an absolute offset in text,
				// computed as end minus length.
				WordInfo[] words = WordProcess(posText, endPos, true);
				WordInfo lastWordOfMinLength = new WordInfo();
				foreach (var keyword in words)
				{
					if (tmp.Contains(keyword))
						continue;
					tmp.Add(keyword);
					if (keyword.Keyword.Length <= 1)
						continue;
					// Backward matching yields words right to left, so this ends as the leftmost
					// multi-character word in the window.
					lastWordOfMinLength = keyword;
				}
				// The next window ends where that word starts: a word at 5 in a window ending at 8
				// gives endPos 5; with none found, endPos drops by WordMaxLength - WordMaxLength/2
				// + 1, which is 3 for a size of 4.
				if (EnableLookbehind)
				{
					if (lastWordOfMinLength.Keyword != null)
						endPos += WordMaxLength - endPos + lastWordOfMinLength.Start;
					else
						endPos += WordMaxLength / 2 - 1;
				}
				endPos -= WordMaxLength;
			}
			List<WordInfo> list = new List<WordInfo>(tmp);
			list.Sort();
			List<WordInfo> result = new List<WordInfo>();
			WordInfo last = new WordInfo();
			foreach (var w in list)
			{
				if (IsContains(last, w))
					continue;
				result.Add(w);
				last = w;
			}
			return result;
		}

		private bool NextBoth()
		{ 
			while (true)
			{
				if (m_Buffer.Count > 0)
				{
					m_WordInfo = m_Buffer.Dequeue();
					return true;
				}
				if (!m_Stream.Next())
					return false;
                // Both directions segment the same token text; a set merges their words so one
                // found by both appears once.
                List<WordInfo> wf = ForwardFMM(m_Stream.Current.Keyword);
                List<WordInfo> wb = BackwardFMM(m_Stream.Current.Keyword);
                HashSet<WordInfo> sf = new HashSet<WordInfo>();
				foreach (var f in wf)
				{
					if (sf.Contains(f))
						continue;
					sf.Add(f);
				}
				foreach (var f in wb)
				{
					if (sf.Contains(f))
						continue;
					sf.Add(f);
				}
				List<WordInfo> wset = new List<WordInfo>(sf);
				wset.Sort();
				WordInfo last = new WordInfo();
				foreach (var f in wset)
				{
					if (IsContains(last, f))
						continue;
					m_Buffer.Enqueue(f);
					last = f;
				}
			}
		}

		private WordInfo[] WordProcess(string keyword, int baseIndex)
		{
			List<WordInfo> list = new List<WordInfo>();
			string word = "";
			int length = keyword.Length;
			// Shrinks the candidate prefix from the whole window down to one character, which
			// always matches; for "abc" with only "ab" in Dict, "ab" is taken at baseIndex and the
			// recursion gives "c" at baseIndex + 2.
			while (length > 0)
			{
				word = keyword.Substring(0, length);
				// The dictionary is queried in lower case while the word keeps its case; Preproc,
				// when set, can accept words the dictionary lacks.
				if (!Dict.Contains(word.ToLower()) && word.Length != 1 &&
					(Preproc == null || !Preproc.IsKeyword(word)))
				{
					length--;
					continue;
				}
				WordInfo w;
				w.Keyword = word;
				w.Start = baseIndex;
				list.Add(w);
				break;
			}
			if (keyword.Length > 0)
			{
				// Recurses on the rest of the word after the matched prefix; an empty string stops
				// the recursion.
				list.AddRange(WordProcess(keyword.Substring(word.Length), baseIndex + word.Length));
			}
			return list.ToArray();
		}

		private WordInfo[] WordProcess(string keyword, int baseIndex, bool backward)
		{
			List<WordInfo> list = new List<WordInfo>();
			string word = "";
			int start = 0;
			// Drops characters from the left to find the longest matching suffix; for "abc" with
			// only "bc" in Dict and baseIndex 3, "bc" gets Start 1 and the recursion gives "a" at
			// 0.
			while (start < keyword.Length)
			{
				word = keyword.Substring(start);
				if (!Dict.Contains(word.ToLower()) && word.Length != 1 &&
					(Preproc == null || !Preproc.IsKeyword(word)))
				{
					start++;
					continue;
				}
				WordInfo w;
				w.Keyword = word;
				w.Start = baseIndex - word.Length;
				list.Add(w);
				break;
			}
			if (keyword.Length > 0)
			{
				// Recurses on the text left of the match, with baseIndex moved to where the match
				// starts.
				list.AddRange(WordProcess(keyword.Substring(0, keyword.Length - word.Length), baseIndex - word.Length, backward));
			}
			return list.ToArray();
		}

		public Token Current
		{
			get { return m_CurrentToken; }
		}

		public void Close()
		{
			m_Stream.Close();
			// Clears buffered words too, so nothing segmented from the closed source is returned
			// later.
			m_Buffer.Clear();
		}

		public void Dispose()
		{
			Close();
			m_Stream = null;
			m_Buffer = null;
			m_CurrentToken = null;
		}

		/// <summary>
		/// Tells whether dest lies within source's span; for source "abcd" at 0 and dest "bc" at 1,
		/// 0 ≤ 1 and 4 ≥ 3, so dest is covered.
		/// </summary>
		internal bool IsContains(WordInfo source, WordInfo dest)
		{
			// A default WordInfo is the marker callers use before the first word is kept.
			if (source.Start == 0 && source.Keyword == null)
				return false;
			// Single characters are still treated as covered even when overlap words are enabled.
			if (EnableOverlapWords && dest.Keyword.Length > 1)
				return false;
			if (source.Start > dest.Start)
				return false;
			return source.Start + source.Keyword.Length >= dest.Start + dest.Keyword.Length;
		}
	}
}

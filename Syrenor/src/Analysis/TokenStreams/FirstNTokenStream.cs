/*
 * Passes through at most the first n tokens of another stream, then reports the end; the default
 * of int.MaxValue sets no practical limit.
 */
namespace Syrenor.Analysis.TokenStreams
{
    internal class FirstNTokenStream : ITokenStream
    {
        private int m_Count = 0;
        private int m_N = 0;
        private ITokenStream m_Stream = null;

        public FirstNTokenStream(ITokenStream stream, int n = int.MaxValue)
        {
            m_N = n;
            m_Stream = stream;
        }

        public bool Next()
        {
            // The counter rises on every call, so with n = 2 the first two calls forward and the
            // third returns false without touching the wrapped stream.
            int count = m_Count++;
            if (count < m_N)
            {
                return m_Stream.Next();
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
            // With both counter and limit zeroed, any later Next returns false.
            this.m_Count = this.m_N = 0;
        }

        public void Dispose()
        {
            this.Close();
            m_Stream.Dispose();
        }
    }
}

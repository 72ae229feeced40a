namespace Syrenor.Search.Parsers 
{
using Antlr.Runtime;
using System.Collections.Generic;

/** Splits a query string into the tokens of QueryParser.
 *  fieldName parts: EN [a-zA-Z]+, NBR [0-9]+, SYMBOL any other single character that is no
 *  operator, quote, bracket or white space; a value: CRITICAL '"' ~'"'* '"' (quotes kept);
 *  white space: WS on the hidden channel; the keywords and symbols T__11 to T__39 as tokenNames
 *  spells them, keywords only as whole words in upper or lower case.
 */
internal class QueryLexer : Lexer {
    public const int EN = 4;
    public const int NBR = 5;
    public const int SYMBOL = 6;
    public const int CRITICAL = 7;
    public const int WS = 10;

    /** The keyword and symbol spellings of T__11 to T__39, in order of their token types. */
    private static readonly string[] literalNames = new string[] {
        "IS", "is", "=", "IN", "in", "BETWEEN", "between", "[", ",", "]", "PREFIX", "prefix", "POSTFIX", "postfix", "WILDCARD", "wildcard", "REGEX", "regex", "(", ")", "AND", "and", "&", "OR", "or", "|", "!", "NOT", "not"
    };

    private static readonly Dictionary<string, int> literals = new Dictionary<string, int>();

    static QueryLexer()
    {
        for (int i = 0; i < literalNames.Length; i++)
        {
            literals[literalNames[i]] = 11 + i;
        }
    }

    public QueryLexer(ICharStream input)
    	: base(input, new RecognizerSharedState()) {
    }

    override public string GrammarFileName {
		get { return "Query.g"; }
    }

    private static bool IsSpace(int c) { return c == ' ' || c == '\t' || c == '\r' || c == '\n'; }

    private static bool IsLetter(int c) { return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'); }

    private static bool IsDigit(int c) { return c >= '0' && c <= '9'; }

    override public void mTokens()
    {
        int c = input.LA(1);
        int type;
        if (IsSpace(c))
        {
            mWS();
        }
        else if (c == '"')
        {
            mCRITICAL();
        }
        else if (IsLetter(c))
        {
            mEN();
        }
        else if (IsDigit(c))
        {
            mNBR();
        }
        else
        {
            state.type = literals.TryGetValue(((char)c).ToString(), out type) ? type : SYMBOL;
            MatchAny();
        }
    }

    // WS : ( ' ' | '\t' | '\r' | '\n' )+ { $channel = HIDDEN; } ;
    public void mWS()
    {
        do
        {
            MatchAny();
        } while (IsSpace(input.LA(1)));
        state.type = WS;
        state.channel = Hidden;
    }

    // CRITICAL : QUOTE ( ~QUOTE )* QUOTE ;
    public void mCRITICAL()
    {
        Match('"');
        while (input.LA(1) != '"' && input.LA(1) != CharStreamConstants.EndOfFile)
        {
            MatchAny();
        }
        Match('"');
        state.type = CRITICAL;
    }

    // EN : ( 'a'..'z' | 'A'..'Z' )+ ; a whole word spelt as a keyword is that keyword.
    public void mEN()
    {
        int start = CharIndex;
        do
        {
            MatchAny();
        } while (IsLetter(input.LA(1)));

        int type;
        state.type = literals.TryGetValue(input.Substring(start, CharIndex - start), out type) ? type : EN;
    }

    // NBR : ( '0'..'9' )+ ;
    public void mNBR()
    {
        do
        {
            MatchAny();
        } while (IsDigit(input.LA(1)));
        state.type = NBR;
    }
}
}

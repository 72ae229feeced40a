namespace Syrenor.Search.Parsers 
{
using System;
using Antlr.Runtime;
using System.Collections.Generic;

/** Splits a query string into the tokens of QueryParser.
 *  fieldName parts: EN [a-zA-Z]+, NBR [0-9]+, SYMBOL any other single character that is no
 *  operator, quote, bracket or white space; a value: CRITICAL '"' ~'"'* '"' (quotes kept);
 *  white space: WS on the hidden channel; the keywords and symbols T__11 to T__39 as tokenNames
 *  spells them, keywords only as whole words in upper or lower case.
 */
internal class QueryLexer : Lexer {
    public const int EOF = -1;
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

    public QueryLexer() {}

    public QueryLexer(ICharStream input)
    	: this(input, new RecognizerSharedState()) {
    }

    public QueryLexer(ICharStream input, RecognizerSharedState state)
    	: base(input, state) {
    }

    override public string GrammarFileName {
		get { return "Query.g"; }
    }

    override public void mTokens()
    {
        int c = input.LA(1);
        if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
        {
            mWS();
        }
        else if (c == '"')
        {
            mCRITICAL();
        }
        else if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
        {
            mEN();
        }
        else if (c >= '0' && c <= '9')
        {
            mNBR();
        }
        else if (literals.ContainsKey(((char)c).ToString()))
        {
            state.type = literals[((char)c).ToString()];
            MatchAny();
        }
        else
        {
            state.type = SYMBOL;
            MatchAny();
        }
    }

    // WS : ( ' ' | '\t' | '\r' | '\n' )+ { $channel = HIDDEN; } ;
    public void mWS()
    {
        do
        {
            MatchAny();
        } while (input.LA(1) == ' ' || input.LA(1) == '\t' || input.LA(1) == '\r' || input.LA(1) == '\n');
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
        } while ((input.LA(1) >= 'a' && input.LA(1) <= 'z') || (input.LA(1) >= 'A' && input.LA(1) <= 'Z'));

        int type;
        state.type = literals.TryGetValue(input.Substring(start, CharIndex - start), out type) ? type : EN;
    }

    // NBR : ( '0'..'9' )+ ;
    public void mNBR()
    {
        do
        {
            MatchAny();
        } while (input.LA(1) >= '0' && input.LA(1) <= '9');
        state.type = NBR;
    }
}
}

/*
 * Turns a token stream holding a textual search query into a Syrenor.Search.Query, and alongside
 * builds a flat CommonTree of the matched tokens through the ANTLR runtime. The entry rule query
 * reads booleanQuery operands joined by AND or OR words and folds them left to right. Each operand
 * is an optional negation word followed by a commonQuery: either a field comparison or a
 * parenthesised query. Each field comparison reads a name, an operator keyword and a CRITICAL
 * value token, strips the value's outer characters and converts it to the type of the same-named
 * field in SampleDoc; term values may also be split by Analyzer. SampleDoc must be set before
 * parsing, and every rule catches recognition errors, reports them, resynchronizes and returns an
 * error node rather than throwing.
 */
namespace Syrenor.Search.Parsers 
{
using System;
using Antlr.Runtime;
using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;
using Syrenor.Helpers;
using Syrenor.Documents;

/** Generate query tree for search on index.
 */
internal class QueryParser : Parser {
    /// <summary>
    /// Display names indexed by token type, so tokenNames[EN] is "EN" and tokenNames[T__11] is
    /// "'IS'"; TokenNames exposes this array, and the runtime uses it when it words error messages.
    /// </summary>
    public static readonly string[] tokenNames = new string[] {
        "<invalid>", "<EOR>", "<DOWN>", "<UP>", "EN", "NBR", "SYMBOL", "CRITICAL", "CN", "QUOTE", "WS", "'IS'", "'is'", "'='", "'IN'", "'in'", "'BETWEEN'", "'between'", "'['", "','", "']'", "'PREFIX'", "'prefix'", "'POSTFIX'", "'postfix'", "'WILDCARD'", "'wildcard'", "'REGEX'", "'regex'", "'('", "')'", "'AND'", "'and'", "'&'", "'OR'", "'or'", "'\\|'", "'!'", "'NOT'", "'not'"
    };
    /// <summary>
    /// Each T__n constant is the token type of the literal at index n of tokenNames, for example
    /// T__13 is '=' and T__29 is '('. The rules test contiguous ranges of these numbers, so
    /// renumbering them would change which keywords each rule accepts.
    /// </summary>
    public const int T__29 = 29;
    public const int T__28 = 28;
    public const int NBR = 5;
    public const int T__27 = 27;
    public const int SYMBOL = 6;
    public const int T__26 = 26;
    public const int T__25 = 25;
    public const int T__24 = 24;
    public const int T__23 = 23;
    public const int T__22 = 22;
    public const int T__21 = 21;
    public const int T__20 = 20;
    public const int CRITICAL = 7;
    /// <summary>
    /// -1 is the runtime's end-of-input token type.
    /// </summary>
    public const int EOF = -1;
    public const int T__30 = 30;
    public const int T__19 = 19;
    public const int QUOTE = 9;
    public const int T__31 = 31;
    public const int T__32 = 32;
    public const int WS = 10;
    public const int T__33 = 33;
    public const int T__16 = 16;
    public const int T__34 = 34;
    public const int T__15 = 15;
    public const int T__35 = 35;
    public const int T__18 = 18;
    public const int T__36 = 36;
    public const int T__17 = 17;
    public const int T__37 = 37;
    public const int T__12 = 12;
    public const int T__38 = 38;
    public const int T__11 = 11;
    public const int T__39 = 39;
    public const int T__14 = 14;
    public const int T__13 = 13;
    public const int EN = 4;
    public const int CN = 8;

    /// <summary>
    /// Convenience constructor that starts from a fresh RecognizerSharedState.
    /// </summary>
    public QueryParser(Antlr.Runtime.ITokenStream input)
    	: this(input, new RecognizerSharedState()) {
    }

    /// <summary>
    /// Passing a state object lets recognizers share error and follow-stack state.
    /// InitializeCyclicDFAs must run here, because commonQuery calls dfa4.Predict and would fail on
    /// a null dfa4.
    /// </summary>
    public QueryParser(Antlr.Runtime.ITokenStream input, RecognizerSharedState state)
    	: base(input, state) {
        InitializeCyclicDFAs();
    }
    
    /// <summary>
    /// Creates every node added to the parse trees. The rules cast nodes to CommonTree, so an
    /// adaptor supplied through TreeAdaptor must produce CommonTree nodes or those casts throw
    /// InvalidCastException.
    /// </summary>
    protected Antlr.Runtime.Tree.ITreeAdaptor adaptor = new Antlr.Runtime.Tree.CommonTreeAdaptor();

    public Antlr.Runtime.Tree.ITreeAdaptor TreeAdaptor {
      get { return this.adaptor; }
      set {
    	  this.adaptor = value;
    	}
    }
    
    override public string[] TokenNames {
		get { return QueryParser.tokenNames; }
    }

    override public string GrammarFileName {
		// Joins the application base directory with a relative path written with backslash
		// separators; the property only returns the string and nothing here opens the file.
		get { return System.AppDomain.CurrentDomain.BaseDirectory + "..\\..\\Search\\Queries\\Parsers\\Query.g"; }
    }

    

    /// <summary>
    /// Prediction automaton for the choice among the seven alternatives of commonQuery; it is
    /// created in InitializeCyclicDFAs and read only by commonQuery.
    /// </summary>
    protected DFA4 dfa4;
	/// <summary>
	/// Encoded state tables of the automaton; the static fields below unpack them once, and every
	/// DFA4 instance shares the result.
	/// </summary>
	const string DFA4_eotS = "\t\uffff";
	const string DFA4_eofS = "\t\uffff";
	const string DFA4_minS = "\x001\x004\x006\xffff";
	const string DFA4_maxS = "\x001\x017\x006\xffff";
	const string DFA4_acceptS = "\xffff\xffff\x001\x001\x002\x001\x003\x001\x004\x002\xffff";
	const string DFA4_specialS = "\t\uffff}>";
	static readonly string[] dfa_2s = {
		"", "", "", "", "", "", "", "", ""
	};

        	/// <summary>
        	/// These fields are static, so the tables are decoded once per type and not once per
        	/// parser.
        	/// </summary>
        	static readonly short[] DFA4_eot = DFA.UnpackEncodedString(DFA4_eotS);
	static readonly short[] DFA4_eof = DFA.UnpackEncodedString(DFA4_eofS);
	static readonly char[] DFA4_min = DFA.UnpackEncodedStringToUnsignedChars(DFA4_minS);
	static readonly char[] DFA4_max = DFA.UnpackEncodedStringToUnsignedChars(DFA4_maxS);
	static readonly short[] DFA4_accept = DFA.UnpackEncodedString(DFA4_acceptS);
	static readonly short[] DFA4_special = DFA.UnpackEncodedString(DFA4_specialS);

	/// <summary>
	/// Unpacks each transition string into a short array, one array per automaton state.
	/// </summary>
	static readonly short[][] dfa_3 = Array.ConvertAll(dfa_2s, DFA.UnpackEncodedString);
	/// <summary>
	/// Binds the shared tables to one recognizer so that Predict reads lookahead from that parser's
	/// input.
	/// </summary>
	protected class DFA4 : DFA
	{
		public DFA4(BaseRecognizer recognizer)
		{
			this.recognizer = recognizer;
			// The decision number identifies this choice point in the runtime's error reports.
			this.decisionNumber = 4;
			this.eot = DFA4_eot;
			this.eof = DFA4_eof;
			this.min = DFA4_min;
			this.max = DFA4_max;
			this.accept = DFA4_accept;
			this.special = DFA4_special;
			this.transition = dfa_3;

		}

		/// <summary>
		/// Text reported when prediction fails; it names the rule whose alternatives were being
		/// chosen.
		/// </summary>
		override public string Description {
			get { return "178:1: commonQuery returns [Query value] : ( termQuery | prefixQuery | postfixQuery | wildcardQuery | rangeQuery | regexQuery | '(' query ')' );"; }
		}

	}

	/// <summary>
	/// Called only from the constructor; it must run before any call to commonQuery.
	/// </summary>
	private void InitializeCyclicDFAs()
	{
		this.dfa4 = new DFA4(this);
	}

	/// <summary>
	/// Follow sets, one per rule call site, pushed with PushFollow before a sub-rule or passed to
	/// Match. The runtime reads them during error recovery to decide which tokens may resume the
	/// parse; bit n of the ulong marks token type n.
	/// </summary>
	public static readonly BitSet FOLLOW_set_in_fieldName51 = new BitSet(new ulong[]{114UL});
	public static readonly BitSet FOLLOW_CRITICAL_in_fieldValue67 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_fieldName_in_termQuery82 = new BitSet(new ulong[]{14336UL});
	public static readonly BitSet FOLLOW_set_in_termQuery84 = new BitSet(new ulong[]{128UL});
	public static readonly BitSet FOLLOW_fieldValue_in_termQuery92 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_fieldName_in_rangeQuery115 = new BitSet(new ulong[]{245760UL});
	public static readonly BitSet FOLLOW_set_in_rangeQuery117 = new BitSet(new ulong[]{262144UL});
	public static readonly BitSet FOLLOW_18_in_rangeQuery127 = new BitSet(new ulong[]{128UL});
	public static readonly BitSet FOLLOW_fieldValue_in_rangeQuery133 = new BitSet(new ulong[]{524288UL});
	public static readonly BitSet FOLLOW_19_in_rangeQuery135 = new BitSet(new ulong[]{128UL});
	public static readonly BitSet FOLLOW_fieldValue_in_rangeQuery141 = new BitSet(new ulong[]{1048576UL});
	public static readonly BitSet FOLLOW_20_in_rangeQuery143 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_fieldName_in_prefixQuery166 = new BitSet(new ulong[]{6291456UL});
	public static readonly BitSet FOLLOW_set_in_prefixQuery168 = new BitSet(new ulong[]{128UL});
	public static readonly BitSet FOLLOW_fieldValue_in_prefixQuery174 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_fieldName_in_postfixQuery197 = new BitSet(new ulong[]{25165824UL});
	public static readonly BitSet FOLLOW_set_in_postfixQuery199 = new BitSet(new ulong[]{128UL});
	public static readonly BitSet FOLLOW_fieldValue_in_postfixQuery205 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_fieldName_in_wildcardQuery228 = new BitSet(new ulong[]{100663296UL});
	public static readonly BitSet FOLLOW_set_in_wildcardQuery230 = new BitSet(new ulong[]{128UL});
	public static readonly BitSet FOLLOW_fieldValue_in_wildcardQuery236 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_fieldName_in_regexQuery259 = new BitSet(new ulong[]{402653184UL});
	public static readonly BitSet FOLLOW_set_in_regexQuery261 = new BitSet(new ulong[]{128UL});
	public static readonly BitSet FOLLOW_fieldValue_in_regexQuery267 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_booleanQuery_in_query292 = new BitSet(new ulong[]{135291469826UL});
	public static readonly BitSet FOLLOW_isAnd_in_query297 = new BitSet(new ulong[]{962609545328UL});
	public static readonly BitSet FOLLOW_booleanQuery_in_query303 = new BitSet(new ulong[]{135291469826UL});
	public static readonly BitSet FOLLOW_isNot_in_booleanQuery331 = new BitSet(new ulong[]{962609545328UL});
	public static readonly BitSet FOLLOW_commonQuery_in_booleanQuery334 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_termQuery_in_commonQuery355 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_prefixQuery_in_commonQuery362 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_postfixQuery_in_commonQuery369 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_wildcardQuery_in_commonQuery376 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_rangeQuery_in_commonQuery383 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_regexQuery_in_commonQuery390 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_29_in_commonQuery397 = new BitSet(new ulong[]{962609545328UL});
	public static readonly BitSet FOLLOW_query_in_commonQuery399 = new BitSet(new ulong[]{1073741824UL});
	public static readonly BitSet FOLLOW_30_in_commonQuery401 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_set_in_isAnd420 = new BitSet(new ulong[]{2UL});
	public static readonly BitSet FOLLOW_set_in_isNot453 = new BitSet(new ulong[]{2UL});

    /// <summary>
    /// Supplies the target type for each field value. Set it before parsing, because
    /// GetFieldValue(string, string) reads it for every value it converts.
    /// </summary>
    private Syrenor.Documents.Document sampleDoc;
    /// <summary>
    /// Optional; when null, term values stay whole instead of being split into keywords.
    /// </summary>
    private Syrenor.Analysis.IAnalyzer analyzer;

    /// <summary>
    /// Drops the first and the last character, so "\"red\"" becomes "red". The value needs at least
    /// two characters, otherwise Substring throws ArgumentOutOfRangeException.
    /// </summary>
    private string GetFieldValue(string value)
    {
        return value.Substring(1, value.Length - 2);
    }

    /// <summary>
    /// Converts query text to the runtime type of the value that SampleDoc holds for fieldName. For
    /// example, if that field holds an int, "42" is handed to ObjectConverter.ParseValue with
    /// typeof(int).
    /// </summary>
    private object GetFieldValue(string fieldName, string value)
    {
        object fieldValue;

        // The result of GetField is dereferenced directly, so fieldName must resolve to a field of
        // SampleDoc.
        Syrenor.Documents.Field field = this.SampleDoc.GetField(fieldName);
        
        // A sample field with a null value offers no type to convert to, so the text is parsed as
        // string instead.
        if (field.Value != null)
        {
            fieldValue = Syrenor.Helpers.ObjectConverter.ParseValue(field.Value.GetType(), value);
        }
        else
        {
            fieldValue = Syrenor.Helpers.ObjectConverter.ParseValue(typeof(string), value);
        }

        return fieldValue;
    }
    
    /// <summary>
    /// Builds the query for termQuery. With parse true and an analyzer set, each keyword from the
    /// analyzer becomes its own TermQuery, and these are combined with &amp; starting from
    /// Query.Empty. If the analyzer yields "quick" and "fox", the result is the conjunction of the
    /// two terms; if it yields nothing, the result stays Query.Empty. Otherwise the whole stripped
    /// value becomes one term.
    /// </summary>
    private Syrenor.Search.Query GetTermQuery(string fieldName, string fieldValue, bool parse)
    {
        Syrenor.Search.Query value = Syrenor.Search.Query.Empty;
        
        // The parameter is overwritten with the stripped text, so the value no longer has its
        // outer characters from here on.
        fieldValue = this.GetFieldValue(fieldValue);
        
        if ((parse == true) && (this.Analyzer != null))
        {
            // The using block disposes the analyzer's token stream after the last keyword, and
            // also when a conversion throws.
            using (Syrenor.Analysis.ITokenStream tokenStream = this.Analyzer.GetTokenStream(fieldValue))
            {
                while (tokenStream.Next() == true)
                {
                    string token = tokenStream.Current.Keyword;
                    
                    // Each keyword is converted to the field's type on its own, so a numeric field
                    // receives numbers rather than strings.
                    value &= (Syrenor.Search.Query)new Syrenor.Search.TermQuery(new Syrenor.Search.Term(fieldName, this.GetFieldValue(fieldName, token)));
                }
            }
        }
        else
        {
            value = new Syrenor.Search.TermQuery(new Syrenor.Search.Term(fieldName, this.GetFieldValue(fieldName, fieldValue)));
        }
        
        return value;
    }
    
    /// <summary>
    /// The parser only reads this property; callers assign it before starting a rule.
    /// </summary>
    public Syrenor.Documents.Document SampleDoc 
    { 
        get { return this.sampleDoc; }
        set { this.sampleDoc = value; }
    }
    
    public Syrenor.Analysis.IAnalyzer Analyzer 
    {
        get { return this.analyzer; }
        set { this.analyzer = value; }
    }
    
    // $ANTLR start "fieldName"
    // fieldName : ( SYMBOL | EN | NBR )+ ;
    public QueryParser.fieldName_return fieldName()
    {   
        // Start records the first token of the rule so that its text and tree span can be rebuilt
        // once matching ends.
        QueryParser.fieldName_return retval = new QueryParser.fieldName_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        Antlr.Runtime.IToken set1 = null;
        
        Antlr.Runtime.Tree.CommonTree set1_tree=null;
        
        try 
    	{
    	    {
    	    	// Nil creates an empty list root. Each matched token is added as a child, and
    	    	// RulePostProcessing later collapses a root with one child into that child.
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	// cnt1 counts matched tokens so that the loop can tell "no more name tokens" apart
    	    	// from "no name at all".
    	    	int cnt1 = 0;
    	    	do 
    	    	{
    	    	    int alt1 = 2;
    	    	    int LA1_0 = input.LA(1);
    	    	    
    	    	    // EN, NBR and SYMBOL have the adjacent types 4, 5 and 6, so one range test
    	    	    // accepts all three.
    	    	    if ( ((LA1_0 >= EN && LA1_0 <= SYMBOL)) )
    	    	    {
    	    	        alt1 = 1;
    	    	    }
    	    	    
    	    	    if (alt1 != 1)
    	    	    {
    	    	        // After at least one token, the name ends at the first token of any other
    	    	        // type, such as the operator keyword. With zero tokens the rule throws
    	    	        // EarlyExitException, which the catch below reports.
    	    	        if (cnt1 >= 1) break;
    	    	        EarlyExitException eee1 = new EarlyExitException(1, input);
    	    	        throw eee1;
    	    	    }
    	    	
    	    	    set1 = (Antlr.Runtime.IToken) input.LT(1);
    	    	    if ( (input.LA(1) >= EN && input.LA(1) <= SYMBOL) ) 
    	    	    {
    	    	        input.Consume();
    	    	        adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set1));
    	    	        // A successful match clears the recovery flag, so that later errors are
    	    	        // reported again rather than suppressed.
    	    	        state.errorRecovery = false;
    	    	    }
    	    	    else 
    	    	    {
    	    	        MismatchedSetException mse = new MismatchedSetException(null,input);
    	    	        throw mse;
    	    	    }
    	    	    
    	    	    cnt1++;
    	    	} while (true);
    	    	
    	    }
    	    
    	    // LT(-1) is the last consumed token, which closes the rule's span.
    	    retval.Stop = input.LT(-1);
    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    		// Token boundaries on the tree let callers map each node back to its range of input
    		// tokens.
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	
    	}
    	catch (RecognitionException e)
    	{
    		// Errors do not propagate. The error is reported, Recover skips tokens to
    		// resynchronize, and the rule returns an error node, so callers can receive partial
    		// results.
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "fieldName"

    public class fieldName_return : ParserRuleReturnScope<IToken>
    {
    	private Antlr.Runtime.Tree.CommonTree tree;
    	/// <summary>
    	/// Tree is typed object to fit the runtime's return-scope interface; the setter casts, so
    	/// only CommonTree values can be stored.
    	/// </summary>
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public fieldName_return() {}
    };


    // $ANTLR start "fieldValue"
    // fieldValue : CRITICAL ;
    public QueryParser.fieldValue_return fieldValue()
    {   
        // The rule accepts exactly one CRITICAL token as a value; all quoting and conversion
        // happen later in the query-building rules.
        QueryParser.fieldValue_return retval = new QueryParser.fieldValue_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        Antlr.Runtime.IToken CRITICAL2 = null;
        
        Antlr.Runtime.Tree.CommonTree CRITICAL2_tree=null;
        
        try 
    	{
    	    {
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	// Match consumes the expected CRITICAL token; on a mismatch the runtime uses the
    	    	// given follow set to recover or throws a recognition exception.
    	    	CRITICAL2=(IToken)Match(input,CRITICAL,FOLLOW_CRITICAL_in_fieldValue67); 
    	    		CRITICAL2_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(CRITICAL2);
    	    		adaptor.AddChild(root_0, CRITICAL2_tree);
    	    		
    	    	
    	    }
    	    
    	    retval.Stop = input.LT(-1);
    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "fieldValue"

    public class fieldValue_return : ParserRuleReturnScope<IToken>
    {
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public fieldValue_return() {}
    };


    // $ANTLR start "termQuery"
    // termQuery returns [Query value] : fieldName ( 'IS' | 'is' | '=' ) fieldValue ;
    public QueryParser.termQuery_return termQuery()
    {   
        // Parses a name, one of IS, is or =, and then a value, and builds the query through
        // GetTermQuery; it is the only rule that may send the value through the analyzer.
        QueryParser.termQuery_return retval = new QueryParser.termQuery_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        Antlr.Runtime.IToken set3 = null;
        QueryParser.fieldName_return fieldName4 = default(QueryParser.fieldName_return);
        
        QueryParser.fieldValue_return fieldValue5 = default(QueryParser.fieldValue_return);
        
        
        Antlr.Runtime.Tree.CommonTree set3_tree=null;
        
        string fieldValue6 = default(string);	
        
        
        	// fieldText receives the source text of the name tokens; parse decides whether the
        	// analyzer may split the value.
        	string fieldText = null;
        	bool parse = false;

        try 
    	{
    	    {
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	// Each PushFollow before a sub-rule call is paired with state._fsp-- after it,
    	    	// which keeps the follow stack balanced; dropping either one leaves stale sets
    	    	// behind that distort later error recovery.
    	    	PushFollow(FOLLOW_fieldName_in_termQuery82);
    	    	fieldName4 = fieldName();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, fieldName4.Tree);
    	    	
    	    	set3 = (IToken) input.LT(1);
    	    	// T__11 to T__13 are IS, is and =, the three spellings of the term operator.
    	    	if ( (input.LA(1) >= T__11 && input.LA(1) <= T__13) ) 
    	    	{
    	    	    input.Consume();
    	    	    adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set3));
    	    	    state.errorRecovery = false;
    	    	}
    	    	else 
    	    	{
    	    	    MismatchedSetException mse = new MismatchedSetException(null,input);
    	    	    throw mse;
    	    	}
    	    	
    	    	PushFollow(FOLLOW_fieldValue_in_termQuery92);
    	    	fieldValue5 = fieldValue();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, fieldValue5.Tree);
    	    	
    	    	// input.ToString over Start..Stop rebuilds the text of every token the sub-rule
    	    	// spanned, so a name matched as several tokens becomes one string.
    	    	fieldText = (fieldName4 != null ? input.ToString((IToken) fieldName4.Start, (IToken) fieldName4.Stop) : null);
    	    	fieldValue6 = (fieldValue5 != null ? input.ToString((IToken) fieldValue5.Start, (IToken) fieldValue5.Stop) : null);
    	    	// Analyzer splitting is on by default; an empty value turns it off.
    	    	parse = true;
    	    	if (string.IsNullOrEmpty(fieldValue6)) {
    	    		parse = false;
    	    	} else if (fieldValue6.StartsWith("\"[") && fieldValue6.EndsWith("]\"")) {
    	    		fieldValue6 = string.Format("\"{0}\"", fieldValue6.Substring(2, fieldValue6.Length - 4));
    	    		parse = false;
    	    	}
    	    	// The query is stored only here, so after a recognition error earlier in the rule
    	    	// retval.value stays null.
    	    	retval.value = this.GetTermQuery(fieldText, fieldValue6, parse);
    	    	
    	    }
    	    
    	    retval.Stop = input.LT(-1);
    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "termQuery"

    public class termQuery_return : ParserRuleReturnScope<IToken>
    {
    	/// <summary>
    	/// Query built by the rule; null when parsing failed before it was assigned.
    	/// </summary>
    	public Syrenor.Search.Query value;
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public termQuery_return() {}
    };


    // $ANTLR start "rangeQuery"
    // rangeQuery returns [Query value] : fieldName ( 'IN' | 'in' | 'BETWEEN' | 'between' ) '[' fieldValue ',' fieldValue ']' ;
    public QueryParser.rangeQuery_return rangeQuery()
    {   
        // Parses a name, one of IN, in, BETWEEN or between, and then '[' lower ',' upper ']', and
        // builds a RangeQuery from two terms on the same field.
        QueryParser.rangeQuery_return retval = new QueryParser.rangeQuery_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        Antlr.Runtime.IToken set7 = null;
        Antlr.Runtime.IToken char_literal8 = null;
        Antlr.Runtime.IToken char_literal10 = null;
        Antlr.Runtime.IToken char_literal12 = null;
        QueryParser.fieldValue_return from = default(QueryParser.fieldValue_return);
        
        QueryParser.fieldValue_return to = default(QueryParser.fieldValue_return);
        
        QueryParser.fieldName_return fieldName9 = default(QueryParser.fieldName_return);
        
        
        Antlr.Runtime.Tree.CommonTree set7_tree=null;
        Antlr.Runtime.Tree.CommonTree char_literal8_tree=null;
        Antlr.Runtime.Tree.CommonTree char_literal10_tree=null;
        Antlr.Runtime.Tree.CommonTree char_literal12_tree=null;
        
        try 
    	{
    	    {
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	PushFollow(FOLLOW_fieldName_in_rangeQuery115);
    	    	fieldName9 = fieldName();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, fieldName9.Tree);
    	    	
    	    	set7 = (IToken) input.LT(1);
    	    	// T__14 to T__17 are IN, in, BETWEEN and between.
    	    	if ( (input.LA(1) >= T__14 && input.LA(1) <= T__17) ) 
    	    	{
    	    	    input.Consume();
    	    	    adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set7));
    	    	    state.errorRecovery = false;
    	    	}
    	    	else 
    	    	{
    	    	    MismatchedSetException mse = new MismatchedSetException(null,input);
    	    	    throw mse;
    	    	}
    	    	
    	    	// Literal types 18, 19 and 20 are '[', ',' and ']', matched in that order around
    	    	// the two bounds.
    	    	char_literal8=(IToken)Match(input,18,FOLLOW_18_in_rangeQuery127); 
    	    		char_literal8_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(char_literal8);
    	    		adaptor.AddChild(root_0, char_literal8_tree);
    	    		
    	    	PushFollow(FOLLOW_fieldValue_in_rangeQuery133);
    	    	from = fieldValue();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, from.Tree);
    	    	char_literal10=(IToken)Match(input,19,FOLLOW_19_in_rangeQuery135); 
    	    		char_literal10_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(char_literal10);
    	    		adaptor.AddChild(root_0, char_literal10_tree);
    	    		
    	    	PushFollow(FOLLOW_fieldValue_in_rangeQuery141);
    	    	to = fieldValue();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, to.Tree);
    	    	char_literal12=(IToken)Match(input,20,FOLLOW_20_in_rangeQuery143); 
    	    		char_literal12_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(char_literal12);
    	    		adaptor.AddChild(root_0, char_literal12_tree);
    	    		
    	    	// Both bounds take the same path: the name's text, outer characters stripped, then
    	    	// conversion to the sample field's type. With an int field, the bounds "\"1\"" and
    	    	// "\"9\"" become the ints 1 and 9. No analyzer is applied, and the bounds are
    	    	// passed in the order they were written.
    	    	retval.value = new Syrenor.Search.RangeQuery(new Syrenor.Search.Term((fieldName9 != null ? input.ToString((IToken) fieldName9.Start, (IToken) fieldName9.Stop) : null), this.GetFieldValue((fieldName9 != null ? input.ToString((IToken) fieldName9.Start, (IToken) fieldName9.Stop) : null), this.GetFieldValue((from != null ? input.ToString((IToken) from.Start, (IToken) from.Stop) : null)))), new Syrenor.Search.Term((fieldName9 != null ? input.ToString((IToken) fieldName9.Start, (IToken) fieldName9.Stop) : null), this.GetFieldValue((fieldName9 != null ? input.ToString((IToken) fieldName9.Start, (IToken) fieldName9.Stop) : null), this.GetFieldValue((to != null ? input.ToString((IToken) to.Start, (IToken) to.Stop) : null)))));
    	    	
    	    }
    	    
    	    retval.Stop = input.LT(-1);
    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "rangeQuery"

    public class rangeQuery_return : ParserRuleReturnScope<IToken>
    {
    	public Syrenor.Search.Query value;
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public rangeQuery_return() {}
    };


    // $ANTLR start "prefixQuery"
    // prefixQuery returns [Query value] : fieldName ( 'PREFIX' | 'prefix' ) fieldValue ;
    public QueryParser.prefixQuery_return prefixQuery()
    {   
        // Has the same shape as termQuery, but uses the PREFIX keyword, and the value is never
        // split by the analyzer.
        QueryParser.prefixQuery_return retval = new QueryParser.prefixQuery_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        Antlr.Runtime.IToken set13 = null;
        QueryParser.fieldName_return fieldName14 = default(QueryParser.fieldName_return);
        
        QueryParser.fieldValue_return fieldValue15 = default(QueryParser.fieldValue_return);
        
        
        Antlr.Runtime.Tree.CommonTree set13_tree=null;
        
        try 
    	{
    	    {
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	PushFollow(FOLLOW_fieldName_in_prefixQuery166);
    	    	fieldName14 = fieldName();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, fieldName14.Tree);
    	    	
    	    	set13 = (IToken) input.LT(1);
    	    	// T__21 and T__22 are PREFIX and prefix.
    	    	if ( (input.LA(1) >= T__21 && input.LA(1) <= T__22) ) 
    	    	{
    	    	    input.Consume();
    	    	    adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set13));
    	    	    state.errorRecovery = false;
    	    	}
    	    	else 
    	    	{
    	    	    MismatchedSetException mse = new MismatchedSetException(null,input);
    	    	    throw mse;
    	    	}
    	    	
    	    	PushFollow(FOLLOW_fieldValue_in_prefixQuery174);
    	    	fieldValue15 = fieldValue();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, fieldValue15.Tree);
    	    	
    	    	// The whole stripped value, converted to the field's type, becomes the single term
    	    	// of a PrefixQuery.
    	    	retval.value = new Syrenor.Search.PrefixQuery(new Syrenor.Search.Term((fieldName14 != null ? input.ToString((IToken) fieldName14.Start, (IToken) fieldName14.Stop) : null), this.GetFieldValue((fieldName14 != null ? input.ToString((IToken) fieldName14.Start, (IToken) fieldName14.Stop) : null), this.GetFieldValue((fieldValue15 != null ? input.ToString((IToken) fieldValue15.Start, (IToken) fieldValue15.Stop) : null)))));
    	    	
    	    }
    	    
    	    retval.Stop = input.LT(-1);
    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "prefixQuery"

    public class prefixQuery_return : ParserRuleReturnScope<IToken>
    {
    	public Syrenor.Search.Query value;
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public prefixQuery_return() {}
    };


    // $ANTLR start "postfixQuery"
    // postfixQuery returns [Query value] : fieldName ( 'POSTFIX' | 'postfix' ) fieldValue ;
    public QueryParser.postfixQuery_return postfixQuery()
    {   
        // Mirrors prefixQuery with the POSTFIX keyword and builds a PostfixQuery.
        QueryParser.postfixQuery_return retval = new QueryParser.postfixQuery_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        Antlr.Runtime.IToken set16 = null;
        QueryParser.fieldName_return fieldName17 = default(QueryParser.fieldName_return);
        
        QueryParser.fieldValue_return fieldValue18 = default(QueryParser.fieldValue_return);
        
        
        Antlr.Runtime.Tree.CommonTree set16_tree=null;
        
        try 
    	{
    	    {
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	PushFollow(FOLLOW_fieldName_in_postfixQuery197);
    	    	fieldName17 = fieldName();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, fieldName17.Tree);
    	    	
    	    	set16 = (IToken) input.LT(1);
    	    	// T__23 and T__24 are POSTFIX and postfix.
    	    	if ( (input.LA(1) >= T__23 && input.LA(1) <= T__24) ) 
    	    	{
    	    	    input.Consume();
    	    	    adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set16));
    	    	    state.errorRecovery = false;
    	    	}
    	    	else 
    	    	{
    	    	    MismatchedSetException mse = new MismatchedSetException(null,input);
    	    	    throw mse;
    	    	}
    	    	
    	    	PushFollow(FOLLOW_fieldValue_in_postfixQuery205);
    	    	fieldValue18 = fieldValue();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, fieldValue18.Tree);
    	    	
    	    	// As with prefixQuery, the value is stripped and type-converted but never
    	    	// analyzed, so a value with several words stays one term.
    	    	retval.value = new Syrenor.Search.PostfixQuery(new Syrenor.Search.Term((fieldName17 != null ? input.ToString((IToken) fieldName17.Start, (IToken) fieldName17.Stop) : null), this.GetFieldValue((fieldName17 != null ? input.ToString((IToken) fieldName17.Start, (IToken) fieldName17.Stop) : null), this.GetFieldValue((fieldValue18 != null ? input.ToString((IToken) fieldValue18.Start, (IToken) fieldValue18.Stop) : null)))));
    	    	
    	    }
    	    
    	    retval.Stop = input.LT(-1);
    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "postfixQuery"

    public class postfixQuery_return : ParserRuleReturnScope<IToken>
    {
    	public Syrenor.Search.Query value;
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public postfixQuery_return() {}
    };


    // $ANTLR start "wildcardQuery"
    // wildcardQuery returns [Query value] : fieldName ( 'WILDCARD' | 'wildcard' ) fieldValue ;
    public QueryParser.wildcardQuery_return wildcardQuery()
    {   
        // Mirrors prefixQuery with the WILDCARD keyword and builds a WildcardQuery.
        QueryParser.wildcardQuery_return retval = new QueryParser.wildcardQuery_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        Antlr.Runtime.IToken set19 = null;
        QueryParser.fieldName_return fieldName20 = default(QueryParser.fieldName_return);
        
        QueryParser.fieldValue_return fieldValue21 = default(QueryParser.fieldValue_return);
        
        
        Antlr.Runtime.Tree.CommonTree set19_tree=null;
        
        try 
    	{
    	    {
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	PushFollow(FOLLOW_fieldName_in_wildcardQuery228);
    	    	fieldName20 = fieldName();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, fieldName20.Tree);
    	    	
    	    	set19 = (IToken) input.LT(1);
    	    	// T__25 and T__26 are WILDCARD and wildcard.
    	    	if ( (input.LA(1) >= T__25 && input.LA(1) <= T__26) ) 
    	    	{
    	    	    input.Consume();
    	    	    adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set19));
    	    	    state.errorRecovery = false;
    	    	}
    	    	else 
    	    	{
    	    	    MismatchedSetException mse = new MismatchedSetException(null,input);
    	    	    throw mse;
    	    	}
    	    	
    	    	PushFollow(FOLLOW_fieldValue_in_wildcardQuery236);
    	    	fieldValue21 = fieldValue();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, fieldValue21.Tree);
    	    	
    	    	// The pattern text passes through the same type conversion as any other value,
    	    	// using the type of the sample field's value.
    	    	retval.value = new Syrenor.Search.WildcardQuery(new Syrenor.Search.Term((fieldName20 != null ? input.ToString((IToken) fieldName20.Start, (IToken) fieldName20.Stop) : null), this.GetFieldValue((fieldName20 != null ? input.ToString((IToken) fieldName20.Start, (IToken) fieldName20.Stop) : null), this.GetFieldValue((fieldValue21 != null ? input.ToString((IToken) fieldValue21.Start, (IToken) fieldValue21.Stop) : null)))));
    	    	
    	    }
    	    
    	    retval.Stop = input.LT(-1);
    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "wildcardQuery"

    public class wildcardQuery_return : ParserRuleReturnScope<IToken>
    {
    	public Syrenor.Search.Query value;
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public wildcardQuery_return() {}
    };


    // $ANTLR start "regexQuery"
    // regexQuery returns [Query value] : fieldName ( 'REGEX' | 'regex' ) fieldValue ;
    public QueryParser.regexQuery_return regexQuery()
    {   
        // Mirrors prefixQuery with the REGEX keyword and builds a RegexQuery.
        QueryParser.regexQuery_return retval = new QueryParser.regexQuery_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        Antlr.Runtime.IToken set22 = null;
        QueryParser.fieldName_return fieldName23 = default(QueryParser.fieldName_return);
        
        QueryParser.fieldValue_return fieldValue24 = default(QueryParser.fieldValue_return);
        
        
        Antlr.Runtime.Tree.CommonTree set22_tree=null;
        
        try 
    	{
    	    {
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	PushFollow(FOLLOW_fieldName_in_regexQuery259);
    	    	fieldName23 = fieldName();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, fieldName23.Tree);
    	    	
    	    	set22 = (IToken) input.LT(1);
    	    	// T__27 and T__28 are REGEX and regex.
    	    	if ( (input.LA(1) >= T__27 && input.LA(1) <= T__28) ) 
    	    	{
    	    	    input.Consume();
    	    	    adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set22));
    	    	    state.errorRecovery = false;
    	    	}
    	    	else 
    	    	{
    	    	    MismatchedSetException mse = new MismatchedSetException(null,input);
    	    	    throw mse;
    	    	}
    	    	
    	    	PushFollow(FOLLOW_fieldValue_in_regexQuery267);
    	    	fieldValue24 = fieldValue();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, fieldValue24.Tree);
    	    	
    	    	// The expression loses only its first and last characters, so any characters
    	    	// inside those outer ones are passed on unchanged.
    	    	retval.value = new Syrenor.Search.RegexQuery(new Syrenor.Search.Term((fieldName23 != null ? input.ToString((IToken) fieldName23.Start, (IToken) fieldName23.Stop) : null), this.GetFieldValue((fieldName23 != null ? input.ToString((IToken) fieldName23.Start, (IToken) fieldName23.Stop) : null), this.GetFieldValue((fieldValue24 != null ? input.ToString((IToken) fieldValue24.Start, (IToken) fieldValue24.Stop) : null)))));
    	    	
    	    }
    	    
    	    retval.Stop = input.LT(-1);
    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "regexQuery"

    public class regexQuery_return : ParserRuleReturnScope<IToken>
    {
    	public Syrenor.Search.Query value;
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public regexQuery_return() {}
    };


    // $ANTLR start "query"
    // query returns [Query value] : b= booleanQuery ( isAnd c= booleanQuery )* ;
    public QueryParser.query_return query()
    {   
        // Entry rule. It reads a first booleanQuery, then folds each further join word and operand
        // into the running value, from left to right.
        QueryParser.query_return retval = new QueryParser.query_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        QueryParser.booleanQuery_return b = default(QueryParser.booleanQuery_return);
        
        QueryParser.booleanQuery_return c = default(QueryParser.booleanQuery_return);
        
        QueryParser.isAnd_return isAnd25 = default(QueryParser.isAnd_return);
        
        

        try 
    	{
    	    {
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	PushFollow(FOLLOW_booleanQuery_in_query292);
    	    	b = booleanQuery();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, b.Tree);
    	    	// The first operand seeds the result, which may be null if that operand failed to
    	    	// parse.
    	    	retval.value = (b != null ? b.value : null);
    	    	
    	    	do
    	    	{
    	    	    // alt2 set to 2 means stop; 1 means another join word and operand follow.
    	    	    int alt2 = 2;
    	    	    int LA2_0 = input.LA(1);
    	    	    
    	    	    // Any of the six join words T__31 to T__36 continues the loop, and any other
    	    	    // token ends the query and is left for the caller, such as the ')' of a group.
    	    	    if ( ((LA2_0 >= T__31 && LA2_0 <= T__36)) )
    	    	    {
    	    	        alt2 = 1;
    	    	    }
    	    	    
    	    	    if (alt2 != 1) break;
    	    	    
    	    	    PushFollow(FOLLOW_isAnd_in_query297);
    	    	    isAnd25 = isAnd();
    	    	    state._fsp--;
    	    	    
    	    	    adaptor.AddChild(root_0, isAnd25.Tree);
    	    	    
    	    	    PushFollow(FOLLOW_booleanQuery_in_query303);
    	    	    c = booleanQuery();
    	    	    state._fsp--;
    	    	    
    	    	    adaptor.AddChild(root_0, c.Tree);
    	    	    
    	    	    // There is no precedence: "a AND b OR c" becomes (a & b) | c, and "a OR b AND
    	    	    // c" becomes (a | b) & c; only parentheses change the grouping. A null isAnd
    	    	    // result counts as OR.
    	    	    if ((isAnd25 != null) ? isAnd25.value : false) {
    	    	       retval.value = retval.value & (c != null ? c.value : null);
    	    	    } else {
    	    	       retval.value = retval.value | (c != null ? c.value : null);
    	    	    }
    	    	} while (true);
    	    	
    	    }
    	    
    	    retval.Stop = input.LT(-1);
    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "query"

    public class query_return : ParserRuleReturnScope<IToken>
    {
    	public Syrenor.Search.Query value;
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public query_return() {}
    };


    // $ANTLR start "booleanQuery"
    // booleanQuery returns [Query value] : ( isNot )? commonQuery ;
    public QueryParser.booleanQuery_return booleanQuery()
    {   
        // Parses an optional negation word followed by one commonQuery, and applies Query's !
        // operator when the word was present.
        QueryParser.booleanQuery_return retval = new QueryParser.booleanQuery_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        QueryParser.isNot_return isNot26 = default(QueryParser.isNot_return);
        
        QueryParser.commonQuery_return commonQuery27 = default(QueryParser.commonQuery_return);
        
        

        try 
    	{
    	    {
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	// alt4 defaults to 2, which skips the optional negation word.
    	    	int alt4 = 2;
    	    	int LA4_0 = input.LA(1);
    	    	
    	    	// Types 37 to 39 are '!', NOT and not, the only tokens that start the optional
    	    	// negation.
    	    	if ( ((LA4_0 >= 37 && LA4_0 <= 39)) )
    	    	{
    	    	    alt4 = 1;
    	    	}
    	    	switch (alt4) 
    	    	{
    	    	    case 1 :
    	    	        {
    	    	        	PushFollow(FOLLOW_isNot_in_booleanQuery331);
    	    	        	isNot26 = isNot();
    	    	        	state._fsp--;
    	    	        	
    	    	        	adaptor.AddChild(root_0, isNot26.Tree);
    	    	        	
    	    	        }
    	    	        break;
    	    	
    	    	}
    	    	
    	    	PushFollow(FOLLOW_commonQuery_in_booleanQuery334);
    	    	commonQuery27 = commonQuery();
    	    	state._fsp--;
    	    	
    	    	adaptor.AddChild(root_0, commonQuery27.Tree);
    	    	// isNot26 stays null when no negation word was read, which selects the plain
    	    	// branch.
    	    	if ((isNot26 != null) ? isNot26.value : false) {
    	    	   // Negation binds to one operand only, so "NOT a AND b" yields (!a) & b.
    	    	   retval.value = !(commonQuery27 != null ? commonQuery27.value : null);
    	    	} else {
    	    	   retval.value = (commonQuery27 != null ? commonQuery27.value : null);
    	    	}
    	    	
    	    }
    	    
    	    retval.Stop = input.LT(-1);
    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "booleanQuery"

    public class booleanQuery_return : ParserRuleReturnScope<IToken>
    {
    	public Syrenor.Search.Query value;
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public booleanQuery_return() {}
    };


    // $ANTLR start "commonQuery"
    // commonQuery returns [Query value] : ( termQuery | prefixQuery | postfixQuery | wildcardQuery | rangeQuery | regexQuery | '(' query ')' );
    public QueryParser.commonQuery_return commonQuery()
    {   
        // Chooses one of seven alternatives and passes the chosen query up unchanged.
        QueryParser.commonQuery_return retval = new QueryParser.commonQuery_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        Antlr.Runtime.IToken char_literal34 = null;
        Antlr.Runtime.IToken char_literal36 = null;
        QueryParser.termQuery_return termQuery28 = default(QueryParser.termQuery_return);
        
        QueryParser.prefixQuery_return prefixQuery29 = default(QueryParser.prefixQuery_return);
        
        QueryParser.postfixQuery_return postfixQuery30 = default(QueryParser.postfixQuery_return);
        
        QueryParser.wildcardQuery_return wildcardQuery31 = default(QueryParser.wildcardQuery_return);
        
        QueryParser.rangeQuery_return rangeQuery32 = default(QueryParser.rangeQuery_return);
        
        QueryParser.regexQuery_return regexQuery33 = default(QueryParser.regexQuery_return);
        
        QueryParser.query_return query35 = default(QueryParser.query_return);
        
        
        Antlr.Runtime.Tree.CommonTree char_literal34_tree=null;
        Antlr.Runtime.Tree.CommonTree char_literal36_tree=null;
        
        try 
    	{
    	    int alt5 = 7;
    	    // Six alternatives begin with the same fieldName, so only the operator keyword after
    	    // the name tells them apart. dfa4.Predict looks ahead without consuming and returns 1
    	    // to 7 in the order of the cases below; a failed prediction raises a recognition
    	    // exception that the catch reports.
    	    alt5 = dfa4.Predict(input);
    	    switch (alt5) 
    	    {
    	        case 1 :
    	            // termQuery
    	            {
    	            	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	            	
    	            	PushFollow(FOLLOW_termQuery_in_commonQuery355);
    	            	termQuery28 = termQuery();
    	            	state._fsp--;
    	            	
    	            	adaptor.AddChild(root_0, termQuery28.Tree);
    	            	retval.value = (termQuery28 != null ? termQuery28.value : null);
    	            	
    	            }
    	            break;
    	        case 2 :
    	            // prefixQuery
    	            {
    	            	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	            	
    	            	PushFollow(FOLLOW_prefixQuery_in_commonQuery362);
    	            	prefixQuery29 = prefixQuery();
    	            	state._fsp--;
    	            	
    	            	adaptor.AddChild(root_0, prefixQuery29.Tree);
    	            	retval.value = (prefixQuery29 != null ? prefixQuery29.value : null);
    	            	
    	            }
    	            break;
    	        case 3 :
    	            // postfixQuery
    	            {
    	            	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	            	
    	            	PushFollow(FOLLOW_postfixQuery_in_commonQuery369);
    	            	postfixQuery30 = postfixQuery();
    	            	state._fsp--;
    	            	
    	            	adaptor.AddChild(root_0, postfixQuery30.Tree);
    	            	retval.value = (postfixQuery30 != null ? postfixQuery30.value : null);
    	            	
    	            }
    	            break;
    	        case 4 :
    	            // wildcardQuery
    	            {
    	            	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	            	
    	            	PushFollow(FOLLOW_wildcardQuery_in_commonQuery376);
    	            	wildcardQuery31 = wildcardQuery();
    	            	state._fsp--;
    	            	
    	            	adaptor.AddChild(root_0, wildcardQuery31.Tree);
    	            	retval.value = (wildcardQuery31 != null ? wildcardQuery31.value : null);
    	            	
    	            }
    	            break;
    	        case 5 :
    	            // rangeQuery
    	            {
    	            	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	            	
    	            	PushFollow(FOLLOW_rangeQuery_in_commonQuery383);
    	            	rangeQuery32 = rangeQuery();
    	            	state._fsp--;
    	            	
    	            	adaptor.AddChild(root_0, rangeQuery32.Tree);
    	            	retval.value = (rangeQuery32 != null ? rangeQuery32.value : null);
    	            	
    	            }
    	            break;
    	        case 6 :
    	            // regexQuery
    	            {
    	            	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	            	
    	            	PushFollow(FOLLOW_regexQuery_in_commonQuery390);
    	            	regexQuery33 = regexQuery();
    	            	state._fsp--;
    	            	
    	            	adaptor.AddChild(root_0, regexQuery33.Tree);
    	            	retval.value = (regexQuery33 != null ? regexQuery33.value : null);
    	            	
    	            }
    	            break;
    	        case 7 :
    	            // '(' query ')'
    	            {
    	            	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	            	
    	            	// Types 29 and 30 are '(' and ')'. The inner query stops in front of ')'
    	            	// because ')' is not a join word.
    	            	char_literal34=(IToken)Match(input,29,FOLLOW_29_in_commonQuery397); 
    	            		char_literal34_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(char_literal34);
    	            		adaptor.AddChild(root_0, char_literal34_tree);
    	            		
    	            	PushFollow(FOLLOW_query_in_commonQuery399);
    	            	query35 = query();
    	            	state._fsp--;
    	            	
    	            	adaptor.AddChild(root_0, query35.Tree);
    	            	char_literal36=(IToken)Match(input,30,FOLLOW_30_in_commonQuery401); 
    	            		char_literal36_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(char_literal36);
    	            		adaptor.AddChild(root_0, char_literal36_tree);
    	            		
    	            	// The group's value takes the place of the parentheses, which gives the
    	            	// nesting that the left-to-right folding in query does not.
    	            	retval.value = (query35 != null ? query35.value : null);
    	            	
    	            }
    	            break;
    	    
    	    }
    	    retval.Stop = input.LT(-1);
    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "commonQuery"

    public class commonQuery_return : ParserRuleReturnScope<IToken>
    {
    	public Syrenor.Search.Query value;
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public commonQuery_return() {}
    };


    // $ANTLR start "isAnd"
    // isAnd returns [bool value] : ( 'AND' | 'and' | '&' | 'OR' | 'or' | '\\|' ) ;
    public QueryParser.isAnd_return isAnd()
    {   
        // Matches one of the six join words and reports true for the AND spellings and false for
        // the OR spellings.
        QueryParser.isAnd_return retval = new QueryParser.isAnd_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        Antlr.Runtime.IToken set37 = null;
        
        Antlr.Runtime.Tree.CommonTree set37_tree=null;
        
        try 
    	{
    	    {
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	{
    	    		set37 = (IToken) input.LT(1);
    	    		// T__31 to T__36 cover AND, and, &, OR, or and the escaped |.
    	    		if ( (input.LA(1) >= T__31 && input.LA(1) <= T__36) ) 
    	    		{
    	    		    input.Consume();
    	    		    adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set37));
    	    		    state.errorRecovery = false;
    	    		}
    	    		else 
    	    		{
    	    		    MismatchedSetException mse = new MismatchedSetException(null,input);
    	    		    throw mse;
    	    		}
    	    		
    	    		
    	    	}
    	    	
    	    	// The matched text is compared to "AND" without regard to case, or exactly to "&".
    	    	// So "and" and "&" give true, while "OR", "or" and "|" give false.
    	    	if (input.ToString((IToken) retval.Start, input.LT(-1)).Equals("AND", StringComparison.InvariantCultureIgnoreCase) || input.ToString((IToken) retval.Start, input.LT(-1)) == "&") {
    	    		retval.value = true;
    	    	} else {
    	    		retval.value = false;
    	    	}
    	    	
    	    	retval.Stop = input.LT(-1);
    	    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    	    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	    	
    	    }
    	    
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "isAnd"

    public class isAnd_return : ParserRuleReturnScope<IToken>
    {
    	/// <summary>
    	/// True for AND and false for OR; it stays false after an error, which query then treats as
    	/// OR.
    	/// </summary>
    	public bool value;
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public isAnd_return() {}
    };


    // $ANTLR start "isNot"
    // isNot returns [bool value] : ( 'NOT' | 'not' | '!' ) ;
    public QueryParser.isNot_return isNot()
    {   
        // Matches a negation word and sets value from its text.
        QueryParser.isNot_return retval = new QueryParser.isNot_return();
        retval.Start = input.LT(1);
        
        Antlr.Runtime.Tree.CommonTree root_0 = null;
        
        Antlr.Runtime.IToken set38 = null;
        
        Antlr.Runtime.Tree.CommonTree set38_tree=null;
        
        try 
    	{
    	    {
    	    	root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();
    	    	
    	    	{
    	    		set38 = (IToken) input.LT(1);
    	    		// T__37 to T__39 are '!', NOT and not.
    	    		if ( (input.LA(1) >= T__37 && input.LA(1) <= T__39) ) 
    	    		{
    	    		    input.Consume();
    	    		    adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set38));
    	    		    state.errorRecovery = false;
    	    		}
    	    		else 
    	    		{
    	    		    MismatchedSetException mse = new MismatchedSetException(null,input);
    	    		    throw mse;
    	    		}
    	    		
    	    		
    	    	}
    	    	
    	    	// "!" or NOT in any case sets true. The range test admits only these three tokens,
    	    	// so a successful match always yields true.
    	    	if (input.ToString((IToken) retval.Start, input.LT(-1)) == "!" || input.ToString((IToken) retval.Start, input.LT(-1)).Equals("NOT", StringComparison.InvariantCultureIgnoreCase)) {
    	    		retval.value = true;
    	    	} else {
    	    		retval.value = false;
    	    	}
    	    	
    	    	retval.Stop = input.LT(-1);
    	    		retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
    	    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	    	
    	    }
    	    
    	}
    	catch (RecognitionException e)
    	{
    		ReportError(e);
    		Recover(input, e);
    	retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
    	}
    	finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "isNot"

    public class isNot_return : ParserRuleReturnScope<IToken>
    {
    	/// <summary>
    	/// True when a negation word was matched; stays false after an error, which leaves the
    	/// operand of booleanQuery un-negated.
    	/// </summary>
    	public bool value;
    	private Antlr.Runtime.Tree.CommonTree tree;
    	public object Tree
    	{
    		get { return tree; }
    		set { tree = (Antlr.Runtime.Tree.CommonTree) value; }
    	}
        
    	public isNot_return() {}
    };



}
}

/*
 * Static helpers for crawling and scraping HTML. One group scans raw markup with regular
 * expressions, resolves each URL against a base URI, and returns a map from URI to link text.
 * Another strips tags and decodes a few entities to get plain text. A third drives script inside a
 * WinForms HtmlDocument: it appends script elements to the body and calls the functions they
 * define through InvokeScript, locking on the document instance. Element paths built as
 * "TAG:eq(n)" segments joined by '>' are produced by GetJQueryExpression. ChooseNodes reads a
 * '>'-separated path whose first segment is an element id.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Text; 

namespace Syrenor.Helpers
{
    internal static class HtmlHelper
    {
        public static string m_JQueryNoConflict = "__zendarel__jquery__noconflict";

        #region Tags helper
        /// <summary>
        /// Matches any tag attribute src or href and captures its unquoted value as url. At least
        /// one more character must follow before '&gt;'. Title is the text after the tag up to the
        /// next '&lt;'. For example, &lt;a href="/x.html"&gt;Home&lt;/a&gt; gives url "/x.html" and
        /// title "Home".
        /// </summary>
        private static Regex m_LinkRegex = new Regex(@"(src|href)\s*=\s*(\""|\')?(?<url>[^\s\""\'>]+)[^>]+>(?<title>([^<]*))",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Captures a whole element, from an opening tag with href to the first closing tag after
        /// it. When the inner text holds tags, title falls back to a lazy match that can include
        /// them; the callers strip those tags later.
        /// </summary>
        private static Regex m_AnchorRegex = new Regex(@"(?<html><\w+[^>]*href\s*=\s*(\""|\')?(?<url>[^\s\""\'>]+)(\""|\')?[^>]*>(?<title>[^<]+|.*?)?</\w+\s*>)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Anchored with $, so it tests only the end of the last path segment it is given.
        /// </summary>
        private static Regex m_PageExtensionRegex = new Regex(@"(\.exml|\.shtml|\.xml|\.html|\.htm|\.aspx|\.asp|\.jsp|\.php|\.cgi|\.eml|\.do|\.xhtml|\.asmx)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Makes two passes over the same markup. The first adds page-like URLs with any title,
        /// even an empty one. The second adds anchor URLs of any extension, but only those with
        /// non-empty text, and it fills titles the first pass left empty. For example, &lt;a
        /// href="doc.pdf"&gt;Report&lt;/a&gt; fails the page filter in the first pass but is added
        /// by the second with "Report".
        /// </summary>
        public static IDictionary<Uri, string> GetLinks(Uri baseUrl, string html)
        {
            IDictionary<Uri, string> links = new Dictionary<Uri, string>();

            {
                MatchCollection matches = m_LinkRegex.Matches(html);
                foreach (Match match in matches)
                {
                    // Any failure, such as a value the Uri constructor rejects or an empty
                    // segment, skips just that match.
                    try
                    {
                        string val = match.Groups["url"].Value;
                        Uri url = new Uri(baseUrl, val);
                        // For an http URI, LocalPath starts with '/', so h is the last segment
                        // with its slash. For example, "/a/b.php" gives "/b.php", which passes the
                        // extension test. "/a/" gives "/", which passes the slash test, and
                        // "/a/img.png" fails all three tests.
                        string h = url.LocalPath.Substring(url.LocalPath.LastIndexOf("/"));
                        if ((h.EndsWith("/") || m_PageExtensionRegex.Match(h).Success || h.IndexOf(".") == -1) && !links.ContainsKey(url))
                        {
                            links.Add(url, match.Groups["title"].Value.Trim());
                        }
                    }
                    catch { }
                }
            }
            {
                MatchCollection matches = m_AnchorRegex.Matches(html);
                foreach (Match match in matches)
                {
                    try
                    {
                        string val = match.Groups["url"].Value;
                        Uri url = new Uri(baseUrl, val);
                        string value = match.Groups["title"].Value.Trim();
                        // Removes tags nested inside the link text, so "<b>News</b>" becomes
                        // "News" before the emptiness check.
                        value = Regex.Replace(value, @"<[^>]+>", string.Empty, RegexOptions.Compiled);
                        if (!string.IsNullOrEmpty(value))
                        {
                            // A URL already found keeps its first non-empty title. Later anchors
                            // to it only fill a title that is still empty.
                            if (!links.ContainsKey(url))
                            {
                                links.Add(url, value);
                            }
                            else if (string.IsNullOrEmpty(links[url]))
                            {
                                links[url] = value;
                            }
                        }
                    }catch{}
                }
            }
            return links;
        }

        public static IDictionary<Uri, string> GetLinks(Uri baseUrl, string host, string html)
        {
            IDictionary<Uri, string> links = new Dictionary<Uri, string>();

            {
                MatchCollection matches = m_LinkRegex.Matches(html);
                foreach (Match match in matches)
                {
                    try
                    {
                        string val = match.Groups["url"].Value;
                        Uri url = new Uri(baseUrl, val);
                        if (url.Host.Equals(host, StringComparison.CurrentCultureIgnoreCase))
                        {
                            string h = url.LocalPath.Substring(url.LocalPath.LastIndexOf("/"));

                            if ((h.EndsWith("/") || m_PageExtensionRegex.Match(h).Success || h.IndexOf(".") == -1) && !links.ContainsKey(url))
                            {
                                links.Add(url, match.Groups["title"].Value.Trim());
                            }
                        }
                    }
                    catch { }
                }
            }
            {
                MatchCollection matches = m_AnchorRegex.Matches(html);
                foreach (Match match in matches)
                {
                    try
                    {
                        string val = match.Groups["url"].Value;
                        Uri url = new Uri(baseUrl, val);
                        if (url.Host.Equals(host, StringComparison.CurrentCultureIgnoreCase))
                        {
                            string value = match.Groups["title"].Value.Trim();
                            value = Regex.Replace(value, @"<[^>]+>", string.Empty, RegexOptions.Compiled);
                            if (!string.IsNullOrEmpty(value))
                            {
                                if (!links.ContainsKey(url))
                                {
                                    links.Add(url, value);
                                }
                                else if (string.IsNullOrEmpty(links[url]))
                                { 
                                    links[url] = value;
                                }
                            }
                        }
                    }catch{}
                }
            }
            return links;
        }

        /// <summary>
        /// The caller's regex must define "url" and "title" groups. It is used twice: first to find
        /// candidates in the markup, then again on the resolved absolute URI string. A URL is kept
        /// only when the first match in that string spans all of it, which requires the match to
        /// start at index 0. This method has no anchor-text pass.
        /// </summary>
        public static IDictionary<Uri, string> MatchLinks(Uri baseUrl, string html, Regex re)
        {
            IDictionary<Uri, string> links = new Dictionary<Uri, string>();

            {
                MatchCollection matches = re.Matches(html);
                foreach (Match match in matches)
                {
                    try
                    {
                        string val = match.Groups["url"].Value;
                        Uri url = new Uri(baseUrl, val);
                        string t = url.ToString();
                        if (re.Match(t).Value.Length == t.Length)
                        {
                            string h = url.LocalPath.Substring(url.LocalPath.LastIndexOf("/"));
                            if ((h.EndsWith("/") || m_PageExtensionRegex.Match(h).Success || h.IndexOf(".") == -1) && !links.ContainsKey(url))
                            {
                                links.Add(url, match.Groups["title"].Value.Trim());
                            }
                        }
                    }
                    catch { }
                }
            }
            return links;
        }
        #endregion
        #region TextHelper
        public static string ParseEscapeCharacter(string escChar)
        {
            // Lowercasing lets "&AMP;" and "&amp;" map alike. Any entity not listed becomes an
            // empty string.
            escChar = escChar.ToLower();
            // Numeric forms are recognised only for these five code points, so "&#39;" yields an
            // empty string.
            switch (escChar)
            { 
                case "&quot;":
                case "&#34;":
                    return "\"";
                case "&amp;":
                case "&#38;":
                    return "&";
                case "&lt;":
                case "&#60;":
                    return "<";
                case "&gt;":
                case "&#62;":
                    return ">";
                case "&nbsp;":
                case "&#160;":
                    return " ";
            }

            return string.Empty;
        }

        /// <summary>
        /// Only these five characters are replaced. A space becomes "&amp;nbsp;", and
        /// ParseEscapeCharacter maps that back to a space. Every other character is returned as a
        /// one-character string.
        /// </summary>
        public static string EscapeCharacter(char toEscape)
        {
            switch (toEscape)
            {
                case '<':
                    return "&lt;";
                case '&':
                    return "&amp;";
                case ' ':
                    return "&nbsp;";
                case '"':
                    return "&quot;";
                case '>':
                    return "&gt;";
            }
            return toEscape.ToString();
        }

        public static bool IsLineBreak(string htmlTag)
        {
            // Equal lengths mean the first match covers the whole tag. So "<br/>", "</p>" and "<li
            // class=x>" return true, and "<p>" returns false because only the closing p is listed.
            return m_LineBreakRegex.Match(htmlTag).Length == htmlTag.Length;
        }

        /// <summary>
        /// Opening forms are accepted for br, li, option and wbr; every other name is accepted only
        /// as a closing tag. No word boundary follows a name, so "/\s*p" also matches a closing tag
        /// such as "&lt;/pre&gt;".
        /// </summary>
        private static Regex m_LineBreakRegex = new Regex(@"<\s*?(/\s*blockquote|br|/\s*code|/\s*div|/\s*embed|/\s*form|/\s*hn|li|/\s*marqueee|/\s*object|option|/\s*p|/\s*script|/\s*textarea|/\s*title|/\s*tr|wbr|/\s*h1|/\s*h2|/\s*h3|/\s*h4|/\s*h5|/\s*h6)[^>]*>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        ///<summary>  
        ///Remove HTML from string with Regex.  
        ///</summary>  
        ///<param name="html">HTML String.</param>  
        ///<returns>Text with out html.</returns>  
        public static string GetTextFromHtml(string html, string exceptTags)
        {
            //替换掉不需要的标签  
            string strReg = @"<({0})[^>]*?>(?:.|\n)*?</\s*\1\s*>";
            // Comments are removed whole, including any markup inside them.
            string commentReg = @"<!--[\d\D]*?-->";
            // Only named and decimal entities are matched. Hex forms such as "&#x41;" stay in the
            // text unchanged.
            string escReg = @"&\w+;|&#\d+;";
            // Fallback for any remaining tag; it is tried after the excepted elements, comments
            // and entities.
            string otherTag = @"<[^>]+>";

            // exceptTags is inserted unescaped as a regex alternation, such as "script|style". The
            // \1 backreference makes a match end at a closing tag of the same name, so
            // "<script>var a;</script>" is removed together with its content.
            strReg = string.Format(strReg, exceptTags);
            Regex myReg = new Regex(
                string.Format(@"{0}|{1}|{2}|{3}", strReg, commentReg, escReg, otherTag),
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

            // Every match is replaced: line-break tags become CRLF, entities are decoded, and
            // everything else becomes empty, because ParseEscapeCharacter returns empty for
            // non-entities. For example, "a<br>b&amp;c<p>d</p>" becomes "a\r\nb&cd\r\n". A removed
            // script element is not a line break, because its opening tag does not match the
            // line-break pattern.
            return myReg.Replace(html, delegate(System.Text.RegularExpressions.Match m)
            {
                if (IsLineBreak(m.Value))
                    return "\r\n";

                return ParseEscapeCharacter(m.Value);
            });
        }

        #endregion

        #region jQuery

        /// <summary>
        /// Returns true when the generated function returns a non-null value for the expression.
        /// </summary>
        public static bool HasJQuery(HtmlDocument doc)
        {
            string f = "$('HTML')";
            if (Select(doc, f) != null)
                return true;
            return false;
        }

        /// <summary>
        /// Idempotent per document, because the fixed element id is checked first and a second call
        /// finds the existing element and does nothing. The script text comes from
        /// AssemblyHelper.GetText. The lock serialises this with the other helpers that lock the
        /// same document instance.
        /// </summary>
        public static void RegisterJQuery(HtmlDocument doc)
        {
            if (doc == null)
                throw new Exception("Document is null in RegisterJQuery method");
            lock (doc)
            {
                HtmlElement element = doc.GetElementById("zendarel_jquery_register");
                if (element == null)
                {
                    element = doc.CreateElement("script");
                    element.Id = "zendarel_jquery_register";
                    element.SetAttribute("type", "text/javascript");
                    element.SetAttribute("text", AssemblyHelper.GetText("jquery-latest.js"));
                    doc.Body.AppendChild(element);
                }
            }
        }

        /// <summary>
        /// Unlike RegisterJQuery, an existing element found by key has its text replaced on every
        /// call. A null doc fails at the lock statement with ArgumentNullException.
        /// </summary>
        public static void RegisterScript(HtmlDocument doc, string key, string scriptText)
        {
            lock (doc)
            {
                HtmlElement element = doc.GetElementById(key);
                if (element == null)
                {
                    element = doc.CreateElement("script");
                    element.Id = key;
                    element.SetAttribute("language", "javascript");
                    doc.Body.AppendChild(element);
                }
                element.SetAttribute("text", scriptText);
            }
        }

        /// <summary>
        /// Wraps the expression in a function named after the current DateTime ticks, appends it to
        /// the body, calls it by name, and returns what InvokeScript returns. The script element
        /// stays in the body after the call.
        /// </summary>
        public static object Select(HtmlDocument doc, string jQueryScript)
        {
            if (doc == null)
                throw new Exception("Document is null in Select method");
            lock (doc)
            {
                DateTime tickTime = DateTime.Now;
                long tick = tickTime.Ticks;

                HtmlElement element = doc.CreateElement("script");
                element.Id = string.Format("zendarel_jquery_select_{0}", tick);
                element.SetAttribute("language", "javascript");
                doc.Body.AppendChild(element);
                string functionName = string.Format("zendarel_jquery_select_{0}", tick);
                // jQueryScript must be a single expression because it follows "return". For
                // example, "$('a').length" gives "function zendarel_jquery_select_N() { return
                // $('a').length; };".
                element.SetAttribute("text",
                    string.Format("function {0}() {{ return {1}; }};", functionName, jQueryScript));

                object result = doc.InvokeScript(functionName);

                return result;
            }
        }

        /// <summary>
        /// Same mechanism as Select, but the script is placed as a statement and the invocation
        /// result is discarded.
        /// </summary>
        public static void Execute(HtmlDocument doc, string jQueryScript)
        {
            if (doc == null)
                throw new Exception("Document is null in Execute method");
            lock (doc)
            {
                DateTime tickTime = DateTime.Now;
                long tick = tickTime.Ticks;

                HtmlElement element = doc.CreateElement("script");
                element.Id = string.Format("zendarel_jquery_execute_{0}", tick);
                element.SetAttribute("language", "javascript");
                doc.Body.AppendChild(element);
                string functionName = string.Format("zendarel_jquery_execute_{0}", tick);
                string jQueryFunction = string.Format("function {0}() {{ {1}; }};",
                                                      functionName, jQueryScript);
                element.SetAttribute("text", jQueryFunction);
                doc.InvokeScript(functionName);
            }
        }

        /// <summary>
        /// Walks from the element up through Parent to the root, prepending each segment so the
        /// result reads root first. For example, the second P under the only DIV under BODY gives
        /// "HTML:eq(0)&gt;BODY:eq(0)&gt;DIV:eq(0)&gt;P:eq(1)". The root has no parent, so its index
        /// is 0.
        /// </summary>
        public static string GetJQueryExpression(HtmlElement element)
        {
            if (element == null)
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            HtmlElement currentElement = element;
            int index = 0;
            while (currentElement != null)
            {
                index = GetElementIndex(currentElement);

                if (sb.Length != 0)
                {
                    sb.Insert(0, string.Format("{0}:eq({1})>", currentElement.TagName, index));
                }
                else
                {
                    sb.Append(string.Format("{0}:eq({1})", currentElement.TagName, index));
                }

                currentElement = currentElement.Parent;
            }
            return string.Format("{0}", sb.ToString());
        }

        /// <summary>
        /// Returns a zero-based position among the parent's children that share the element's tag
        /// name, compared ignoring case. For example, siblings P, DIV, P give 1 for the second P.
        /// If the element is not found among the children, every child with the same tag is
        /// counted.
        /// </summary>
        public static int GetElementIndex(HtmlElement element)
        {
            HtmlElement parent = element.Parent;

            if (parent == null)
                return 0;
            int index = 0;

            foreach (HtmlElement target in parent.Children)
            {
                if (target != element && target.TagName.Equals(element.TagName, StringComparison.InvariantCultureIgnoreCase))
                    index++;
                else if (target == element)
                    break;
            }
            return index;
        }
        #endregion


        /// <summary>
        /// The path must start with "#id". Middle segments "tag" or "tag:eq(n)" descend through
        /// GetElementsByTagName, which searches all descendants, so n here counts descendants
        /// rather than siblings as in GetElementIndex. The last segment names the tags to return;
        /// for example, "#main&gt;ul:eq(1)&gt;li" returns every li under the second ul inside main.
        /// A missing id or index, or an index that Convert.ToInt16 rejects, throws.
        /// </summary>
        public static HtmlElementCollection ChooseNodes(HtmlDocument doc, string path)
        {
            string[] nodes = path.Split('>');
            HtmlElement queryEle = doc.GetElementById(nodes[0].Replace("#", ""));
            for (int i = 1; i < nodes.Length - 1; i++)
            {
                if (nodes[i].Contains(":"))
                {
                    string[] nodeIndex = nodes[i].Split(':');
                    int tagIndex = Convert.ToInt16(nodeIndex[1].Replace("eq(", "").Replace(")", ""));
                    queryEle = queryEle.GetElementsByTagName(nodeIndex[0])[tagIndex];
                }
                else
                {
                    queryEle = queryEle.GetElementsByTagName(nodes[i])[0];
                }
            }
            return queryEle.GetElementsByTagName(nodes[nodes.Length - 1]);
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison. Only META elements whose content is exactly
        /// "IE=9.0000" are rewritten; all others are left alone.
        /// </summary>
        public static void ChangeIE9ToIE8(HtmlDocument doc)
        {
            HtmlElementCollection metas = doc.GetElementsByTagName("META");
             foreach (HtmlElement meta in metas)
             {
                 if (meta.GetAttribute("content") == "IE=9.0000")
                 {
                      meta.SetAttribute("content", "IE=8.0000");
                 }
             }
        }
    }
}

/*
 * Wraps one jQuery selection in a page hosted by a JQueryBrowser. It holds the script text that
 * produces the selection and, when available, the live script object that script returned.
 * Navigation methods (SelectNodes, Is, NextAll, NextUntil) evaluate a derived script through
 * HtmlHelper.Select and turn each matched item into a child context whose script addresses that
 * item by index and whose ParentContext is this one. Action and getter methods call the held
 * object by reflection when it is set, and otherwise rebuild script text and run it against
 * Browser.Document. Most of them first run PrepareSelection, which sets Browser.State to Running
 * and raises SelectionNotFound for an empty context. Children made by AddItems and
 * CreateEmptyChild forward that event to their parent, so in debug mode a miss travels up the
 * chain, while errors in actions and getters go to OnError instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Syrenor.Exceptions;
using Syrenor.Helpers;

namespace Syrenor.Spider.Controls
{
    /// <summary>
    /// A context is empty when it has neither script nor object; such contexts come from Create,
    /// CreateEmptyChild or a failed Contents, and they are returned where a selection matched
    /// nothing so calls on the result can still be chained.
    /// </summary>
    internal class JQueryContext
    {
        /// <summary>
        /// Raised by RaiseError with the caught exception when an action or getter fails; with no
        /// subscriber, nothing else reports the failure.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> OnError;

        /// <summary>
        /// Raised only while Browser.IsDebugMode is true; a parent subscribes its forwarding
        /// handler to each child it makes, so the parent's own subscribers also hear about misses
        /// in its descendants.
        /// </summary>
        public event SelectionNotFoundEventHandler SelectionNotFound;

        /// <summary>
        /// Live object returned by the script engine for this selection; when set, actions call its
        /// members by reflection instead of re-running JQueryScript.
        /// </summary>
        public object JQueryObj { get; private set; }

        public JQueryBrowser Browser { get; internal set; }

        /// <summary>
        /// Script text that evaluates to this selection; child scripts are built by appending to
        /// it, so its form decides every descendant's script.
        /// </summary>
        public string JQueryScript { get; private set; }

        /// <summary>
        /// The selector that produced this context from its parent; among the methods here only
        /// Contents reads it, to derive its child's expression.
        /// </summary>
        public string JQueryExpression { get; set; }

        /// <summary>
        /// The context this one was derived from; null for a root.
        /// </summary>
        public JQueryContext ParentContext { get; set; }

        /// <summary>
        /// Builds a root context with no expression, object or parent, so every operation works
        /// from the script text alone.
        /// </summary>
        public JQueryContext(JQueryBrowser browser, string jQueryScript)
            : this(browser, null, jQueryScript, null, null)
        {
        }

        /// <summary>
        /// Used by AddItems and Contents to build children; subscribing to the child's event is
        /// left to the caller.
        /// </summary>
        public JQueryContext(JQueryBrowser browser, string jQueryExpression, string jQueryScript, object jQueryObj, JQueryContext parentContext)
        {
            Browser = browser;
            JQueryScript = jQueryScript;
            JQueryObj = jQueryObj;
            JQueryExpression = jQueryExpression;
            ParentContext = parentContext;
        }

        /// <summary>
        /// Leaves every property null, so the result reports IsEmpty.
        /// </summary>
        private JQueryContext()
        {
            Browser = null;
            JQueryScript = null;
            JQueryObj = null;
            JQueryExpression = null;
            ParentContext = null;
        }

        /// <summary>
        /// The returned context is empty and also has no Browser.
        /// </summary>
        public static JQueryContext Create()
        {
            return new JQueryContext();
        }

        /// <summary>
        /// Forwards a child's notice unchanged, so its Context and StackTrace still point at the
        /// context where the miss happened.
        /// </summary>
        private void ChildSelectionNotFound(object sender, SelectionNotFoundEventArgs e)
        {
            OnSelectionNotFound(e);
        }

        protected void OnSelectionNotFound(SelectionNotFoundEventArgs e)
        {
            // Outside debug mode misses are not reported at all, which also stops forwarding up
            // the chain.
            if (!Browser.IsDebugMode)
            {
                return;
            }

            SelectionNotFoundEventHandler handler = SelectionNotFound;
            if (handler == null)
            {
                return;
            }

            // Filled only when absent, so a forwarded notice keeps the innermost context.
            if (e.Context == null)
            {
                e.Context = this;
            }

            if (e.StackTrace == null)
            {
                // Captured with file and line information at the first level that raises the
                // notice.
                e.StackTrace = new StackTrace(true);
            }

            // The sender is the level raising the event, which differs from e.Context once the
            // notice has been forwarded.
            handler(this, e);
        }

        /// <summary>
        /// Wraps the exception in ExceptionEventArgs for OnError subscribers; with none, nothing
        /// more happens.
        /// </summary>
        private void RaiseError(Exception ex)
        {
            EventHandler<ExceptionEventArgs> handler = OnError;
            if (handler != null)
            {
                ExceptionEventArgs args = new ExceptionEventArgs();
                args.Error = ex;
                handler(this, args);
            }
        }

        // Marks the browser as running and gives listeners a chance to fill an empty selection.
        private bool PrepareSelection()
        {
            // Set before the emptiness check, so the state changes even when nothing is selected.
            Browser.State = BrowserState.Running;
            if (IsEmpty())
            {
                OnSelectionNotFound(new SelectionNotFoundEventArgs());
            }

            // Checked again after the event, since a handler given e.Context could refill this
            // context, for example through CloneFrom.
            return !IsEmpty();
        }

        /// <summary>
        /// Escapes text for a single-quoted script literal. Backslashes are doubled first so the
        /// ones added for quotes and line breaks are not doubled again: the text it's becomes
        /// it\'s. Null and empty come back unchanged, and string.Format then writes nothing between
        /// the quotes.
        /// </summary>
        internal static string EscapeScriptString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// The child has no script or object, so it is empty: further selections on it raise
        /// SelectionNotFound and return nothing. It is wired to forward misses like any other
        /// child.
        /// </summary>
        private JQueryContext CreateEmptyChild(string jQueryExpression)
        {
            JQueryContext child = new JQueryContext();
            child.JQueryExpression = jQueryExpression;
            child.ParentContext = this;
            child.Browser = Browser;
            child.SelectionNotFound += new SelectionNotFoundEventHandler(ChildSelectionNotFound);
            return child;
        }

        /// <summary>
        /// Reads length from the script object by reflection and makes one child per index; a null
        /// length yields no children.
        /// </summary>
        private void AddItems(List<JQueryContext> result, object selection, string itemFormat, string jQueryExpression)
        {
            object length = selection.GetType().InvokeMember("length", BindingFlags.GetProperty, null, selection, new object[0]);
            if (length == null)
            {
                return;
            }

            // length arrives as an object, so it goes through its text form; text that is not an
            // integer makes int.Parse throw.
            int count = int.Parse(length.ToString());
            for (int index = 0; index < count; index++)
            {
                // Each item is addressed by its index in the script. With JQueryScript "$('div')",
                // expression "a" and index 2, the SelectNodes format gives
                // "$('div').find('a').eq(2)". Each child keeps this script and its own selected
                // object.
                string script = string.Format(itemFormat, JQueryScript, EscapeScriptString(jQueryExpression), index);
                // The item is selected again from its own script rather than taken from selection,
                // so the child's script and object describe the same single element.
                object item = HtmlHelper.Select(Browser.Document, script);
                JQueryContext child = new JQueryContext(Browser, jQueryExpression, script, item, this);
                child.SelectionNotFound += new SelectionNotFoundEventHandler(ChildSelectionNotFound);
                result.Add(child);
            }
        }

        /// <summary>
        /// Returns one context per element of this selection that matches the expression; an empty
        /// context yields an empty list.
        /// </summary>
        public List<JQueryContext> Is(string jQueryExpression)
        {
            // Lets the WinForms message loop handle queued messages before the page is queried.
            Application.DoEvents();
            List<JQueryContext> result = new List<JQueryContext>();
            if (!PrepareSelection())
            {
                return result;
            }

            // filter keeps the elements of this selection that match, where is would give a
            // boolean with no items.
            object selection = HtmlHelper.Select(Browser.Document, string.Format("{0}.filter('{1}')", JQueryScript, EscapeScriptString(jQueryExpression)));
            AddItems(result, selection, "{0}.filter('{1}').eq({2})", jQueryExpression);
            return result;
        }

        /// <summary>
        /// Following siblings up to but not including the first match, one context each; a null
        /// result gives an empty list.
        /// </summary>
        public List<JQueryContext> NextUntil(string jQueryExpression)
        {
            Application.DoEvents();
            List<JQueryContext> result = new List<JQueryContext>();
            if (!PrepareSelection())
            {
                return result;
            }

            object selection = HtmlHelper.Select(Browser.Document, string.Format("{0}.nextUntil('{1}')", JQueryScript, EscapeScriptString(jQueryExpression)));
            if (selection == null)
            {
                return result;
            }

            AddItems(result, selection, "{0}.nextUntil('{1}').eq({2})", jQueryExpression);
            return result;
        }

        /// <summary>
        /// Following siblings that match, one context each; a null result gives an empty list.
        /// </summary>
        public List<JQueryContext> NextAll(string jQueryExpression)
        {
            Application.DoEvents();
            List<JQueryContext> result = new List<JQueryContext>();
            if (!PrepareSelection())
            {
                return result;
            }

            object selection = HtmlHelper.Select(Browser.Document, string.Format("{0}.nextAll('{1}')", JQueryScript, EscapeScriptString(jQueryExpression)));
            if (selection == null)
            {
                return result;
            }

            AddItems(result, selection, "{0}.nextAll('{1}').eq({2})", jQueryExpression);
            return result;
        }

        /// <summary>
        /// The selector '*' matches any element, so every following sibling is returned.
        /// </summary>
        public List<JQueryContext> NextAll()
        {
            return NextAll("*");
        }

        /// <summary>
        /// Returns the first following sibling that matches, or an empty child when there is none,
        /// so it never returns null.
        /// </summary>
        public JQueryContext Next(string jQueryExpression)
        {
            Application.DoEvents();
            // Same state change and notice as PrepareSelection; NextAll then makes its own check
            // as well.
            Browser.State = BrowserState.Running;
            if (IsEmpty())
            {
                OnSelectionNotFound(new SelectionNotFoundEventArgs());
            }

            List<JQueryContext> following = NextAll(jQueryExpression);
            if (following != null && following.Count > 0)
            {
                return following[0];
            }

            // The empty child keeps the expression and this context as parent, so a later miss on
            // it can be traced back here.
            return CreateEmptyChild(jQueryExpression);
        }

        public JQueryContext Next()
        {
            return Next("*");
        }

        /// <summary>
        /// First descendant match, or an empty child instead of null.
        /// </summary>
        public JQueryContext SelectSingleNode(string jQueryExpression)
        {
            List<JQueryContext> nodes = SelectNodes(jQueryExpression);
            if (nodes.Count > 0)
            {
                return nodes[0];
            }

            return CreateEmptyChild(jQueryExpression);
        }

        /// <summary>
        /// Descendant matches through find, one context each; child scripts take the form
        /// script.find('expr').eq(i), as traced in AddItems.
        /// </summary>
        public List<JQueryContext> SelectNodes(string jQueryExpression)
        {
            Application.DoEvents();
            List<JQueryContext> result = new List<JQueryContext>();
            if (!PrepareSelection())
            {
                return result;
            }

            object selection = HtmlHelper.Select(Browser.Document, string.Format("{0}.find('{1}')", JQueryScript, EscapeScriptString(jQueryExpression)));
            if (selection == null)
            {
                return result;
            }

            AddItems(result, selection, "{0}.find('{1}').eq({2})", jQueryExpression);
            return result;
        }

        /// <summary>
        /// Copies the five properties but no event subscriptions, so this context keeps its own
        /// listeners.
        /// </summary>
        public void CloneFrom(JQueryContext context)
        {
            Browser = context.Browser;
            JQueryScript = context.JQueryScript;
            JQueryObj = context.JQueryObj;
            JQueryExpression = context.JQueryExpression;
            ParentContext = context.ParentContext;
        }

        /// <summary>
        /// Empty only when both are missing: a context with an object but no script, or a script
        /// but no object, still counts as a selection.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(JQueryScript) && JQueryObj == null;
        }

        /// <summary>
        /// Runs a no-argument jQuery method named by the caller; methodName goes into the script
        /// unescaped, so it must be a plain identifier like the ones the public wrappers pass.
        /// </summary>
        private void RunAction(string methodName)
        {
            try
            {
                if (!PrepareSelection())
                {
                    return;
                }

                if (JQueryObj != null)
                {
                    // A null argument array calls the method with no arguments.
                    JQueryObj.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, JQueryObj, null);
                }
                else
                {
                    // Execute is used because no result is read.
                    HtmlHelper.Execute(Browser.Document, string.Format("{0}.{1}()", JQueryScript, methodName));
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        public void Focus()
        {
            RunAction("focus");
        }

        public void KeyUp()
        {
            RunAction("keyup");
        }

        public void KeyPress()
        {
            RunAction("keypress");
        }

        public void KeyDown()
        {
            RunAction("keydown");
        }

        public void Show()
        {
            RunAction("show");
        }

        public void Hide()
        {
            RunAction("hide");
        }

        public void DoubleClick()
        {
            RunAction("dblclick");
        }

        /// <summary>
        /// Unlike RunAction, the object path clicks only the first DOM element natively through
        /// get(0), while the script path calls jQuery click on the whole selection.
        /// </summary>
        public void Click()
        {
            try
            {
                if (!PrepareSelection())
                {
                    return;
                }

                if (JQueryObj != null)
                {
                    object element = JQueryObj.GetType().InvokeMember("get", BindingFlags.InvokeMethod, null, JQueryObj, new object[] { 0 });
                    element.GetType().InvokeMember("click", BindingFlags.InvokeMethod, null, element, null);
                }
                else
                {
                    HtmlHelper.Execute(Browser.Document, string.Format("{0}.click()", JQueryScript));
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// The object path passes newHtml raw as an argument, while the script path embeds it in a
        /// quoted literal and so escapes it.
        /// </summary>
        public void Html(string newHtml)
        {
            try
            {
                if (!PrepareSelection())
                {
                    return;
                }

                if (JQueryObj != null)
                {
                    JQueryObj.GetType().InvokeMember("html", BindingFlags.InvokeMethod, null, JQueryObj, new object[] { newHtml });
                }
                else
                {
                    HtmlHelper.Select(Browser.Document, string.Format("{0}.html('{1}')", JQueryScript, EscapeScriptString(newHtml)));
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Returns the inner HTML as jQuery gives it; a null result, an empty context or an error
        /// all give an empty string.
        /// </summary>
        public string Html()
        {
            try
            {
                if (!PrepareSelection())
                {
                    return string.Empty;
                }

                object value;
                if (JQueryObj != null)
                {
                    value = JQueryObj.GetType().InvokeMember("html", BindingFlags.InvokeMethod, null, JQueryObj, null);
                }
                else
                {
                    value = HtmlHelper.Select(Browser.Document, string.Format("{0}.html()", JQueryScript));
                }

                return value != null ? value.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets one style property on the selection; the script path escapes both name and value
        /// because each sits inside quotes.
        /// </summary>
        public void Css(string propertyName, string newValue)
        {
            try
            {
                if (!PrepareSelection())
                {
                    return;
                }

                if (JQueryObj != null)
                {
                    JQueryObj.GetType().InvokeMember("css", BindingFlags.InvokeMethod, null, JQueryObj, new object[] { propertyName, newValue });
                }
                else
                {
                    HtmlHelper.Select(Browser.Document, string.Format("{0}.css('{1}', '{2}')", JQueryScript, EscapeScriptString(propertyName), EscapeScriptString(newValue)));
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Reads one style property through jQuery css; a null result, an empty context or an error
        /// give an empty string.
        /// </summary>
        public string Css(string propertyName)
        {
            try
            {
                if (!PrepareSelection())
                {
                    return string.Empty;
                }

                object value;
                if (JQueryObj != null)
                {
                    value = JQueryObj.GetType().InvokeMember("css", BindingFlags.InvokeMethod, null, JQueryObj, new object[] { propertyName });
                }
                else
                {
                    value = HtmlHelper.Select(Browser.Document, string.Format("{0}.css('{1}')", JQueryScript, EscapeScriptString(propertyName)));
                }

                return value != null ? value.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Replaces the text of the selection; as with Html, only the script path escapes the
        /// value.
        /// </summary>
        public void Text(string newText)
        {
            try
            {
                if (!PrepareSelection())
                {
                    return;
                }

                if (JQueryObj != null)
                {
                    JQueryObj.GetType().InvokeMember("text", BindingFlags.InvokeMethod, null, JQueryObj, new object[] { newText });
                }
                else
                {
                    HtmlHelper.Select(Browser.Document, string.Format("{0}.text('{1}')", JQueryScript, EscapeScriptString(newText)));
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Reads the combined text of the selection; a null result, an empty context or an error
        /// give an empty string.
        /// </summary>
        public string Text()
        {
            try
            {
                if (!PrepareSelection())
                {
                    return string.Empty;
                }

                object value;
                if (JQueryObj != null)
                {
                    value = JQueryObj.GetType().InvokeMember("text", BindingFlags.InvokeMethod, null, JQueryObj, null);
                }
                else
                {
                    value = HtmlHelper.Select(Browser.Document, string.Format("{0}.text()", JQueryScript));
                }

                return value != null ? value.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets one attribute on the selection; the script path uses Execute, as no result is read.
        /// </summary>
        public void Attr(string attrName, string value)
        {
            try
            {
                if (!PrepareSelection())
                {
                    return;
                }

                if (JQueryObj != null)
                {
                    JQueryObj.GetType().InvokeMember("attr", BindingFlags.InvokeMethod, null, JQueryObj, new object[] { attrName, value });
                }
                else
                {
                    HtmlHelper.Execute(Browser.Document, string.Format("{0}.attr('{1}', '{2}')", JQueryScript, EscapeScriptString(attrName), EscapeScriptString(value)));
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Reads one attribute; a null result, an empty context or an error give an empty string.
        /// </summary>
        public string Attr(string attrName)
        {
            try
            {
                if (!PrepareSelection())
                {
                    return string.Empty;
                }

                object value;
                if (JQueryObj != null)
                {
                    value = JQueryObj.GetType().InvokeMember("attr", BindingFlags.InvokeMethod, null, JQueryObj, new object[] { attrName });
                }
                else
                {
                    value = HtmlHelper.Select(Browser.Document, string.Format("{0}.attr('{1}')", JQueryScript, EscapeScriptString(attrName)));
                }

                return value != null ? value.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads tagName of the first element only, whichever path is taken.
        /// </summary>
        public string TagName()
        {
            try
            {
                if (!PrepareSelection())
                {
                    return string.Empty;
                }

                object value;
                if (JQueryObj != null)
                {
                    object element = JQueryObj.GetType().InvokeMember("get", BindingFlags.InvokeMethod, null, JQueryObj, new object[] { 0 });
                    value = element.GetType().InvokeMember("tagName", BindingFlags.GetProperty, null, element, null);
                }
                else
                {
                    value = HtmlHelper.Select(Browser.Document, string.Format("{0}.get(0).tagName", JQueryScript));
                }

                return value != null ? value.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return string.Empty;
            }
        }

        public System.Drawing.Image Image()
        {
            return null;
        }

        /// <summary>
        /// Inserts markup at the end of each selected element; only the script path escapes it.
        /// </summary>
        public void Append(string html)
        {
            try
            {
                if (!PrepareSelection())
                {
                    return;
                }

                if (JQueryObj != null)
                {
                    JQueryObj.GetType().InvokeMember("append", BindingFlags.InvokeMethod, null, JQueryObj, new object[] { html });
                }
                else
                {
                    HtmlHelper.Select(Browser.Document, string.Format("{0}.append('{1}')", JQueryScript, EscapeScriptString(html)));
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Each context's OuterHtml is joined with line breaks and inserted in one call, so the
        /// sources are copied as text and stay in place; with no contexts an empty string is still
        /// appended.
        /// </summary>
        public void Append(params JQueryContext[] contexts)
        {
            StringBuilder builder = new StringBuilder();
            foreach (JQueryContext context in contexts)
            {
                builder.AppendLine(context.OuterHtml());
            }

            Append(builder.ToString());
        }

        /// <summary>
        /// Inserts markup at the start of each selected element; only the script path escapes it.
        /// </summary>
        public void Prepend(string html)
        {
            try
            {
                if (!PrepareSelection())
                {
                    return;
                }

                if (JQueryObj != null)
                {
                    JQueryObj.GetType().InvokeMember("prepend", BindingFlags.InvokeMethod, null, JQueryObj, new object[] { html });
                }
                else
                {
                    HtmlHelper.Select(Browser.Document, string.Format("{0}.prepend('{1}')", JQueryScript, EscapeScriptString(html)));
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Joins each context's OuterHtml with line breaks and prepends the copies in one call; the
        /// source elements stay where they are.
        /// </summary>
        public void Prepend(params JQueryContext[] contexts)
        {
            StringBuilder builder = new StringBuilder();
            foreach (JQueryContext context in contexts)
            {
                builder.AppendLine(context.OuterHtml());
            }

            Prepend(builder.ToString());
        }

        /// <summary>
        /// The object path yields the first element's markup, while the script path yields the
        /// markup of every selected element.
        /// </summary>
        public string OuterHtml()
        {
            try
            {
                if (!PrepareSelection())
                {
                    return string.Empty;
                }

                object value;
                if (JQueryObj != null)
                {
                    // The held object is a jQuery selection, so the element's outerHTML is read through prop.
                    value = JQueryObj.GetType().InvokeMember("prop", BindingFlags.InvokeMethod, null, JQueryObj, new object[] { "outerHTML" });
                }
                else
                {
                    // Appends a clone of the selection to a new, detached p element made through
                    // HtmlHelper.m_JQueryNoConflict, then reads that element's inner HTML, which
                    // is the outer HTML of the selection; cloning leaves the page unchanged.
                    value = HtmlHelper.Select(Browser.Document, string.Format("{0}('<p></p>').append({1}.clone()).html()", HtmlHelper.m_JQueryNoConflict, JQueryScript));
                }

                return value != null ? value.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Wraps the child nodes of the selection, text nodes included, in a new context whose
        /// script is script.contents(); an empty context gives null and an error gives a bare empty
        /// context.
        /// </summary>
        public JQueryContext Contents()
        {
            try
            {
                if (!PrepareSelection())
                {
                    return null;
                }

                string script = string.Format("{0}.contents()", JQueryScript);
                object contents;
                if (JQueryObj != null)
                {
                    contents = JQueryObj.GetType().InvokeMember("contents", BindingFlags.InvokeMethod, null, JQueryObj, null);
                }
                else
                {
                    contents = HtmlHelper.Select(Browser.Document, script);
                }

                // Unlike AddItems, this child is not subscribed to ChildSelectionNotFound, so its
                // misses do not reach this context's listeners.
                return new JQueryContext(Browser, string.Format("{0}.contents()", JQueryExpression), script, contents, this);
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return new JQueryContext();
            }
        }

        public override int GetHashCode()
        {
            // Built from the script, which Equals compares, so equal contexts hash alike.
            return JQueryScript == null ? 0 : JQueryScript.GetHashCode();
        }

        /// <summary>
        /// Equal when both share one Browser instance and document, the same script text and the
        /// same held object by reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is JQueryContext))
            {
                return false;
            }

            JQueryContext other = obj as JQueryContext;
            if (!ReferenceEquals(Browser, other.Browser))
            {
                return false;
            }

            // Browser is the same instance here, so other.Browser is non-null whenever Browser is;
            // two contexts from Create both have null Browsers and pass this step.
            if (Browser != null && !(Browser.Document == other.Browser.Document))
            {
                return false;
            }

            if (!(JQueryScript == other.JQueryScript))
            {
                return false;
            }

            // object == compares references, so two contexts built separately from one script are
            // unequal if they hold distinct object instances.
            return JQueryObj == other.JQueryObj;
        }

        /// <summary>
        /// Goes through TagName, so it runs PrepareSelection too: it sets Browser.State and can
        /// raise SelectionNotFound.
        /// </summary>
        public override string ToString()
        {
            return TagName();
        }

        /// <summary>
        /// The target directory is created first so the download has somewhere to write. A failure
        /// is passed on to the caller.
        /// </summary>
        public static void Download(string url, string filename)
        {
            try
            {
                // FileInfo only parses the path here; its Directory is the folder the file goes
                // into.
                FileInfo file = new FileInfo(filename);
                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }

                // The using block disposes the client after the single download.
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, filename);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

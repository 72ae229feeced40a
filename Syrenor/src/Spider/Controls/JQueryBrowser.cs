using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Syrenor.Helpers;
using System.Threading;
using Syrenor.Exceptions;
using System.Text.RegularExpressions;

namespace Syrenor.Spider.Controls
{
    class JQueryBrowser : WebBrowser, IJQueryBrowser
    {
        #region constants

        private const String strEmptyPage = "about:blank";

        private const String strHightlightDiv = "zendarel_highlight_div";

        #endregion constants

        #region private memember variables

        private System.ComponentModel.IContainer components;

        #endregion private memember variables

        #region Trival

        private bool _CaptureNewWindow;

        private bool m_AvailableForService = true;

        /// <summary>
        /// This field is to show whether the browser enable highlight function.
        /// </summary>
        private bool m_HighlightEnabled = true;

        private DateTime m_DateTimeForIdle = DateTime.Now;

        private System.Windows.Forms.Timer m_TimerIdle = new System.Windows.Forms.Timer();

        /// <summary>
        /// The current element after MouseOver event.
        /// </summary>
        private JHtmlElement m_JHtmlElementUnderMouse;

        /// <summary>
        /// Maximum navigate timeout (seconds), default is 2147483647 seconds (2147483647s = 596.5h). 
        /// </summary>
        private double m_dbMaxNavigateTimeout = int.MaxValue;

        /// <summary>
        /// Last time to navigate.
        /// </summary>
        private DateTime m_lastTimeToNavigate = DateTime.Now;

        /// <summary>
        /// Browser state
        /// </summary>
        private BrowserState m_changedState;

        #endregion

        #region Bookmark & Log & Window 

        private Dictionary<String, String> m_dicBookmark;

        #region RaiseLog

        public event RaiseLogEventHandler RaiseLog;

        /// <summary>
        /// Raise log.
        /// </summary>
        /// <param name="logText">Log text.</param>
        private void WriteLog(String logText)
        {
            if (RaiseLog != null)
                RaiseLog(this, new JQueryBrowserLogEventArgs(logText));
        }

        /// <summary>
        /// Raise log.
        /// </summary>
        /// <param name="details">Log text format.</param>
        /// <param name="p">Params to logText' format</param>
        private void WriteLog(String details, params object[] p)
        {
            WriteLog(String.Format(details, p));
        }
        #endregion

        #region CurrentElementChanged

        public event EventHandler CurrentElementChanged;

        private void RaiseCurrentElementChanged()
        {
            if (CurrentElement != null)
            {
                // The highlight is applied with the current flag before subscribers are notified.
                CurrentElement.Highlight(HighlightEnabled);
            }

            if (CurrentElementChanged != null)
            {
                CurrentElementChanged(this, new EventArgs());
            }
        }
        #endregion

        #region AvailableStatusChanged

        public event EventHandler AvailableStatusChanged;
        #endregion
        #region OnError

        /// <summary>
        /// Fire when error occur interiorly.
        /// </summary>
        public event EventHandler<Syrenor.Exceptions.ExceptionEventArgs> OnError;
        #endregion

        #region SelectionNotFound

        protected void OnSelectionNotFound(SelectionNotFoundEventArgs e)
        {
            if (SelectionNotFound != null)
                SelectionNotFound(this, e);
        }

        /// <summary>
        /// Delegate of selection not found event for JQueryBrowser.
        /// </summary>
        /// <param name="sender">JQuery browser.</param>
        /// <param name="e">Selection not found event args.</param>
        public event SelectionNotFoundEventHandler SelectionNotFound;
        #endregion

        public event EventHandler StateChanged;

        #endregion

        public JQueryBrowser()
        {
            HighlightEnabled = true;
            HotTrackEnabled = true;
            m_dicBookmark = new Dictionary<string, string>();
            // m_AvailableForService already starts true, so this assignment raises no
            // AvailableStatusChanged event.
            Available = true;
            AlertSuppressed = false;
            ConfirmSuppressed = false;
            WindowOpenSuppressed = false;
            IdleThresholdInSeconds = 10;
            // The idle check runs once per second, so Idle is detected at a resolution of about
            // one second.
            m_TimerIdle.Interval = 1000;
            m_TimerIdle.Start();
            m_TimerIdle.Tick += new EventHandler(m_TimerIdle_Tick);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // Disposing the timer stops the idle ticks on this control.
                m_TimerIdle.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Size = new System.Drawing.Size(592, 424);
            this.ResumeLayout(false);
        }

        private void Browser_MouseOver(object sender, HtmlElementEventArgs e)
        {
            if (HotTrackEnabled)
            {
                // ToElement is null when the mouse leaves for a point outside any element. Each
                // mouse-over creates a new wrapper, so CurrentElementChanged fires even when the
                // same element is entered again.
                if (e.ToElement != null)
                {
                    CurrentElement = new JHtmlElement(e.ToElement, this);
                }
            }
        }

        /// <summary>
        /// Navigates to the specified URL, optionally in a new window.
        /// </summary>
        /// <param name="urlString">The URL to navigate to.</param>
        /// <param name="newWindow">Whether to load the document in a new window</param>
        public void Navigate(string urlString, bool newWindow)
        {
            // Reset runs before navigating so that Ready() waits for the new document instead of
            // returning on the old one's flag.
            Reset();
            base.Navigate(urlString, newWindow);
        }

        /// <summary>
        /// Asynchronously navigates to the specified URL.
        /// </summary>
        /// <param name="urlString">The URL to navigate to.</param>
        public void Navigate(string urlString)
        {
            Navigate(urlString, false);
        }

        /// <summary>
        /// Creates a new window. you can CaptureNewWindow sometime always wish  jump in the same window
        /// </summary>
        /// <param name="e">A CancelEventArgs that contains the event data.</param>
        protected override void OnNewWindow(CancelEventArgs e)
        {
            if (CaptureNewWindow == true)
            {
                e.Cancel = true;
                // The target is taken from the href of the focused element, and navigation happens
                // in the current window.
                string strHeHref = Document.ActiveElement.GetAttribute("href");
                Navigate(strHeHref);
            }
            else
            {
                base.OnNewWindow(e);
            }
        }

        /// <summary>
        /// Reloads the WebBrowser control with a complete reload option.
        /// </summary>
        public override void Refresh()
        {
            // Calling Refresh() with no arguments resolves to this override, so a complete reload
            // is used. The Normal default of Refresh(opt) applies only when another caller omits
            // the argument on that overload.
            Refresh(WebBrowserRefreshOption.Completely);
        }

        /// <summary>
        /// Refresh current browser.
        /// </summary>
        /// <param name="opt">WebBrowserRefreshOption</param>
        public void Refresh(WebBrowserRefreshOption opt = WebBrowserRefreshOption.Normal)
        {
            // Reset runs before the reload so that JDocumentReady is false until the reloaded
            // document completes.
            Reset();
            base.Refresh(opt);
            WriteLog("Refresh on {0}", Url);
        }

        /// <summary>
        /// Stops the pending and ongoing file-download or page-navigation tasks.
        /// </summary>
        public new void Stop()
        {
            // This hides the base method, so only calls made through this type are logged. Setting
            // Available to false also goes through here.
            base.Stop();
            WriteLog("User stopped.");
        }

        /// <summary>
        /// Gets or sets the URL of the currently displayed document.
        /// </summary>
        public new Uri Url
        {
            get
            {
                return base.Url;
            }
            set
            {
                Reset();
                base.Url = value;
                WriteLog("Url change to {0}", value);
            }
        }

        /// <summary>
        /// Navigating to new page occur OnNavigating and OnDocumentCompleted.
        /// </summary>
        /// <param name="e">Event handler.</param>
        protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
        {
            // When the browser is unavailable, Reset and base.OnNavigating are skipped, so
            // Navigating subscribers are not called. The navigation timestamp and the log entry
            // are still updated.
            if (Available)
            {
                Reset();
                base.OnNavigating(e);
            }
            m_lastTimeToNavigate = DateTime.Now;
            WriteLog("Document navigating (Url={0}, ReadyState={1})", e.Url, ReadyState);
        }

        /// <summary>
        /// Navigated and completed current page.
        /// </summary>
        /// <param name="e">Event handler.</param>
        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            // The elapsed time is measured from the last OnNavigating. With the default limit of
            // int.MaxValue seconds this branch is effectively never taken. When it is taken,
            // base.OnDocumentCompleted is skipped, so DocumentCompleted subscribers are not
            // called. JDocumentReady also stays false, so Ready() keeps waiting until its own
            // timeout or until the browser becomes unavailable.
            TimeSpan ts = DateTime.Now - m_lastTimeToNavigate;
            if (ts.TotalSeconds > m_dbMaxNavigateTimeout)
            {
                base.Stop();
                WriteLog("Navigating timeout, cancelling current action.");
                return;
            }

            State = BrowserState.Running;
            base.OnDocumentCompleted(e);

            WriteLog("Document completed (Url={0}, ReadyState={1})", e.Url, ReadyState);

            // jQuery must be registered before the no-conflict script below, which only creates
            // the alias if jQuery already exists. SelectNodes builds every query on that alias, so
            // without this order every selection returns nothing or throws.
            HtmlHelper.RegisterJQuery(Document);
            WriteLog("Register jquery on {0}", e.Url);

            HtmlElement divBallon = Document.CreateElement(String.Format("<div id='{0}' align='right' style='position:absolute;visibility:hidden'></div>", strHightlightDiv));
            Document.Body.AppendChild(divBallon);

            Document.MouseOver += new HtmlElementEventHandler(Browser_MouseOver);
            // This script stores jQuery.noConflict() in a global named by
            // HtmlHelper.m_JQueryNoConflict. It is the same name that SelectNodes prefixes to each
            // expression, so the two must stay in step.
            HtmlHelper.RegisterScript(Document, "ZENDAREL_JQUERY_NOCONFLICT",
                String.Format("if(jQuery != null && jQuery != undefined) {{ var {0} = jQuery.noConflict(); }}", HtmlHelper.m_JQueryNoConflict));

            // The replacements happen only after the document completes. Dialogs raised by scripts
            // that run before this point are not suppressed. The settings are re-applied on every
            // DocumentCompleted because each new document brings back the original functions.
            if (AlertSuppressed)
            {
                HtmlHelper.Execute(Document, "alert = function() {};");
                WriteLog("AlertSupperssed = true");
            }

            if (ConfirmSuppressed)
            {
                // The replacement returns undefined. Page code treats that as a falsy answer, the
                // same as pressing Cancel.
                HtmlHelper.Execute(Document, "confirm = function() {};");
                WriteLog("ConfirmSupperssed = true");
            }

            if (WindowOpenSuppressed)
            {
                HtmlHelper.Execute(Document, "window.open = function() {};");
                WriteLog("WindowOpenSuppressed = true");
            }

            // DocumentCompleted can fire more than once per navigation, once for each frame.
            // JDocumentReady is set only once the top-level ReadyState reaches Complete.
            if (ReadyState == WebBrowserReadyState.Complete)
            {
                JDocumentReady = true;
                WriteLog("JDocument ready (Url={0}, ReadyState={1})", e.Url, ReadyState);
            }
        }

        /// <summary>
        /// If the browser in these two conditions:
        /// 1, The browser quit from current browser because of alert/confirm.
        /// 2, The browser user close current browser because of updating.
        /// 
        /// Then it need to pass an false-available-signal to service level.
        /// Else , it need to true-available-signal
        /// </summary>
        public bool Available
        {
            get
            {
                return m_AvailableForService;
            }

            set
            {
                if (value != m_AvailableForService)
                {
                    m_AvailableForService = value;
                    if (AvailableStatusChanged != null)
                    {
                        AvailableStatusChanged(this, new EventArgs());
                    }
                }

                // Stop is called on every assignment of false, even when the value was already
                // false. AvailableStatusChanged is raised only on a real change.
                if (m_AvailableForService == false)
                {
                    WriteLog("Browser is inactive.");
                    Stop();
                }
            }
        }

        /// <summary>
        /// Because of some server site functions(logon/logoff) rely on window.open function.
        /// When set, a new window request is cancelled and the href of
        /// Document.ActiveElement is opened in the current window instead.
        /// </summary>
        public bool CaptureNewWindow
        {
            get
            {
                return _CaptureNewWindow;
            }
            set
            {
                _CaptureNewWindow = value;
            }
        }

        #region Some new element property

        /// <summary>
        /// Current html element.
        /// </summary>
        public JHtmlElement CurrentElement
        {
            get
            {
                return m_JHtmlElementUnderMouse;
            }
            set
            {
                m_JHtmlElementUnderMouse = value;
                RaiseCurrentElementChanged();
            }
        }

        /// <summary>
        /// Enable or disable highlight status for CurrentElement
        /// </summary>
        public bool HighlightEnabled
        {
            get { return m_HighlightEnabled; }
            set
            {
                m_HighlightEnabled = value;
                // The new setting is applied to the current element immediately, not only to later
                // ones.
                if (CurrentElement != null)
                {
                    CurrentElement.Highlight(HighlightEnabled);
                }
            }
        }

        /// <summary>
        /// Enable or disable automatical trace element under mouse when mouse moving over it.
        /// </summary>
        public bool HotTrackEnabled { get; set; }

        /// <summary>
        /// Jdocument status for jQuery
        /// </summary>
        public bool JDocumentReady { get; private set; }

        public bool IsDebugMode { get; set; }

        #endregion

        #region Dialog suppression

        /// <summary>
        /// To indicate whether browser capture window open error dialog
        /// </summary>
        public bool WindowOpenSuppressed { get; set; }

        /// <summary>
        /// To indicate whether browser capture window confirm error dialog
        /// </summary>
        public bool ConfirmSuppressed { get; set; }


        /// <summary>
        /// To indicate whether browser capture window alert error dialog
        /// </summary>
        public bool AlertSuppressed { get; set; }
        #endregion
        /// <summary>
        /// Gets the browser's current state.
        /// </summary>
        public BrowserState State
        {
            get { return m_changedState; }
            internal set
            {
                bool needRaiseStateChangeEvent = false;
                if (m_changedState != value)
                {
                    needRaiseStateChangeEvent = true;
                }

                // The idle clock restarts on every assignment of Running, even when the state is
                // already Running. StateChanged is raised only on a real change.
                if (value == BrowserState.Running)
                {
                    m_DateTimeForIdle = DateTime.Now;
                }

                // The field is assigned before the event is raised, so handlers and the log in
                // OnStateChange see the new State.
                m_changedState = value;

                if (needRaiseStateChangeEvent)
                {
                    OnStateChange(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets duration when last action happened and current time (seconds).
        /// The browser will be idle when current time over picked time which was identified by  last action occurred.
        /// </summary>
        public int IdleThresholdInSeconds { get; set; }

        void m_TimerIdle_Tick(object sender, EventArgs e)
        {
            try
            {
                TimeSpan tsValueForIdleBrowser = DateTime.Now - m_DateTimeForIdle;
                // With the default threshold of 10 and 1000 ms ticks, a browser last marked
                // Running at t=0 turns Idle on the first tick after t=10 s, which is about 11 s at
                // most. Later ticks assign Idle again, but the State setter raises StateChanged
                // only once.
                if (tsValueForIdleBrowser.TotalSeconds > IdleThresholdInSeconds)
                {
                    { State = BrowserState.Idle; }
                    return;
                }
            }
            catch (Exception ex)
            {
                WriteLog(ExceptionHelper.ToString(ex));
            }
        }

        private void OnStateChange(EventArgs e)
        {
            WriteLog(String.Format("Browser state: {0}", State));
            if (StateChanged != null)
            {
                StateChanged(this, e);
            }
        }

        /// <summary>
        /// Select all jquery context by jquery expression.
        /// </summary>
        /// <param name="jQueryExpression">jQuery expression</param>
        /// <returns>List of jquery context. If no object found, return empty list.</returns>
        public List<JQueryContext> SelectNodes(String jQueryExpression)
        {
            List<JQueryContext> nodes = new List<JQueryContext>();
            // Pending window messages are processed first, so navigation and completion events
            // queued on this thread are handled before the query runs.
            Application.DoEvents();

            if (!m_AvailableForService)
            {
                return nodes;
            }

            try
            {
                // Marking the browser Running here restarts the idle clock, so any selection
                // counts as activity.
                State = BrowserState.Running;
                Object oh = HtmlHelper.Select(Document, String.Format("{0}('{1}')", HtmlHelper.m_JQueryNoConflict, JQueryContext.EscapeScriptString(jQueryExpression)));
                if (oh != null)
                {
                    // The result is a script object reached through late binding, so length is
                    // read by reflection. A null length is treated as no matches.
                    object ovLength = oh.GetType().InvokeMember("length",
                    System.Reflection.BindingFlags.GetProperty, null, oh, new object[0]);
                    int iLength = 0;
                    if (ovLength != null)
                    {
                        iLength = int.Parse(ovLength.ToString());
                    }
                    else
                    {
                        iLength = 0;
                    }

                    // Each match is selected again with :eq(i), so every context carries its own
                    // re-evaluable expression. For example, "div.item" with length 3 gives
                    // "div.item:eq(0)", "div.item:eq(1)" and "div.item:eq(2)".
                    for (int i = 0; i < iLength; i++)
                    {
                        String newJQuery = String.Format("{0}('{1}:eq({2})')", HtmlHelper.m_JQueryNoConflict, JQueryContext.EscapeScriptString(jQueryExpression), i);
                        Object context = HtmlHelper.Select(Document, newJQuery);
                        JQueryContext jqc = new JQueryContext(this, jQueryExpression, newJQuery, context, null);
                        jqc.SelectionNotFound += new SelectionNotFoundEventHandler(jc_SelectionNotFound);
                        nodes.Add(jqc);
                    }
                }
                WriteLog("SelectNodes = {0} => {1}('{2}')", nodes.Count, HtmlHelper.m_JQueryNoConflict, jQueryExpression);
            }
            catch (Exception error)
            {
                // If an exception occurs, the list returned holds the nodes collected before the
                // failure, and the logged count reflects that partial list.
                WriteLog("SelectNodes = {0} => {1}(' {2}')", nodes.Count, error.Message, jQueryExpression);
                if (OnError != null)
                {
                    OnError(this, new Syrenor.Exceptions.ExceptionEventArgs() { Error = error });
                }
            }
            return nodes;
        }

        /// <summary>
        /// Select single node.
        /// </summary>
        /// <param name="jQueryExpression">jQuery expression</param>
        /// <returns>JQuery context instance</returns>
        public JQueryContext SelectSingleNode(String jQueryExpression)
        {
            JQueryContext newContext = JQueryContext.Create();
            newContext.JQueryExpression = jQueryExpression;
            newContext.ParentContext = null;
            newContext.Browser = this;
            // When the browser is unavailable, the result is an empty context, not null.
            if (!m_AvailableForService)
            {
                return newContext;
            }

            try
            {
                // A null or empty expression produces a null result.
                if (String.IsNullOrEmpty(jQueryExpression))
                {
                    newContext = null;
                }
                else
                {
                    List<JQueryContext> lt = SelectNodes(jQueryExpression);
                    if (lt.Count > 0)
                    {
                        newContext = lt[0];
                    }
                    else
                    {
                        // When nothing matches, the empty context still forwards its
                        // SelectionNotFound to this browser's event.
                        newContext.SelectionNotFound += new SelectionNotFoundEventHandler(jc_SelectionNotFound);
                    }
                }

                WriteLog("SelectSingleNode = {0} => {1}", newContext == null || newContext.IsEmpty() ? 0 : 1, jQueryExpression);
            }
            catch (Exception error)
            {
                WriteLog("SelectSingleNode = {0} => {1}", error.Message, jQueryExpression);
                if (OnError != null)
                {
                    OnError(this, new Syrenor.Exceptions.ExceptionEventArgs() { Error = error });
                }
            }
            return newContext;
        }

        /// <summary>
        /// This forwards SelectionNotFound from each context to the browser's own subscribers.
        /// </summary>
        void jc_SelectionNotFound(object sender, SelectionNotFoundEventArgs e)
        {
            OnSelectionNotFound(e);
        }

        #region Ready

        /// <summary>
        /// Wait for document ready.
        /// </summary>
        public void Ready()
        {
            Ready(Double.MaxValue);
        }

        /// <summary>
        /// Wait for document ready.
        /// </summary>
        /// <param name="timeoutSeconds">Maximum seconds to postpone waitting.</param>
        public bool Ready(double timeoutSeconds)
        {
            DateTime dt = DateTime.Now;

            // Application.DoEvents lets OnDocumentCompleted run on this thread while the loop
            // waits. Without it, JDocumentReady could never become true. With Double.MaxValue the
            // loop ends only when the document is ready or the browser becomes unavailable.
            while (!JDocumentReady)
            {
                Application.DoEvents();
                Thread.Sleep(10);
                TimeSpan ts = DateTime.Now - dt;
                if (ts.TotalSeconds > timeoutSeconds)
                {
                    WriteLog("Document ready due to timeout ({0} seconds).", timeoutSeconds);
                    return false;
                }

                if (!m_AvailableForService)
                {
                    return false;
                }
            };
            WriteLog("Document ready.");
            return true;
        }

        /// <summary>
        /// Wait for element ready with custom checker.
        /// </summary>
        /// <param name="jQueryExpression">Element jQuery expression.</param>
        /// <param name="timeoutSeconds">Maximum seconds to postpone waitting.</param>
        /// <returns>Document ready or wait timeout.</returns>
        public bool Ready(String jQueryExpression, Double timeoutSeconds = Double.MaxValue)
        {

            return Ready(jQueryExpression, (JQueryContext r) =>
            {
                // An element counts as ready once its HTML is non-empty.
                return (!String.IsNullOrEmpty(r.Html()));
            }, timeoutSeconds);
        }

        /// <summary>
        /// Wait for element ready with pattern checker.
        /// </summary>
        /// <param name="jQueryExpression">Element jQuery expression.</param>
        /// <param name="regexString">Match pattern.</param>
        /// <returns>Document ready or wait timeout(double.MaxValue}.</returns>
        public bool Ready(String jQueryExpression, String regexString)
        {
            return Ready(jQueryExpression, regexString, Double.MaxValue);
        }

        /// <summary>
        /// Wait for element ready with pattern checker.
        /// </summary>
        /// <param name="jQueryExpression">Element jQuery expression.</param>
        /// <param name="regexString">Match pattern.</param>
        /// <param name="timeoutSeconds">Maximum seconds to postpone waitting.</param>
        /// <returns></returns>
        public bool Ready(String jQueryExpression, String regexString, Double timeoutSeconds)
        {
            return Ready(jQueryExpression, (JQueryContext r) =>
            {
                // The pattern is not anchored, so a match anywhere in the element's text is
                // enough.
                return Regex.Match(r.Text(), regexString).Success;
            }, timeoutSeconds);
        }

        /// <summary>
        /// Wait for element ready with pattern checker.
        /// </summary>
        /// <param name="jQueryExpression">Element jQuery expression.</param>
        /// <param name="checker">JQuery context checker.</param>
        /// <param name="timeoutSeconds">Maximum seconds to postpone waitting.</param>
        /// <returns>Matcher ready or wait timeout.</returns>
        public bool Ready(String jQueryExpression, JQueryContextChecker checker, Double timeoutSeconds)
        {
            TimeSpan ts;
            DateTime dt = DateTime.Now;
            while (true)
            {
                ts = DateTime.Now - dt;

                if (ts.TotalSeconds > timeoutSeconds)
                {
                    WriteLog("Document ready due to mismatch checker & timeout ({0} seconds).", timeoutSeconds);
                    return false;
                }

                JQueryContext helper;
                try
                {
                    // Exceptions from the selection or from the checker are swallowed, and the
                    // poll repeats every 100 ms until the timeout. A null result from
                    // SelectSingleNode never satisfies the checker.
                    helper = SelectSingleNode(jQueryExpression);
                    if (helper != null && checker(helper))
                    {
                        WriteLog("Document ready.");
                        return true;
                    }

                    if (!m_AvailableForService)
                    {
                        return false;
                    }
                }
                catch
                {
                }

                Application.DoEvents();
                Thread.Sleep(100);
            }
        }

        #endregion

        /// <summary>
        /// The field is written directly, bypassing the HighlightEnabled setter, so the current
        /// element's highlight is not re-applied. CurrentElement = null below then raises
        /// CurrentElementChanged. Hot tracking stays off after every navigation, refresh or Url
        /// change until it is enabled again. Setting State to Running restarts the idle clock.
        /// </summary>
        public void Reset()
        {
            JDocumentReady = false;

            m_HighlightEnabled = false;
            HotTrackEnabled = false;

            CurrentElement = null;
            State = BrowserState.Running;

            WriteLog("User reset.");
        }

        public void SetBookmark(String name)
        {
            String url = Url.OriginalString;
            // An existing name is overwritten with the current Url. Url must be set, since
            // OriginalString is read from it.
            if (m_dicBookmark.ContainsKey(name))
            {
                m_dicBookmark[name] = url;
            }
            else
            {
                m_dicBookmark.Add(name, url);
            }
        }

        public void GotoBookmark(String name)
        {
            // An unknown name throws KeyNotFoundException from the dictionary indexer.
            String url = m_dicBookmark[name];
            Navigate(url);
        }

        public void ClearBookmarks()
        {
            m_dicBookmark.Clear();
        }

        public Dictionary<String, String> GetBookmarks()
        {
            // This returns the live dictionary, so changes made by callers alter this browser's
            // bookmarks.
            return m_dicBookmark;
        }

        /// <summary>
        /// Pause for seconds
        /// </summary>
        /// <param name="seconds">Pause seconds</param>
        public void Wait(int seconds)
        {
            WriteLog("Start to wait...");
            // The loop sleeps in 100 ms steps while pumping messages. For seconds = 3 it runs 30
            // times, about 3 s plus message handling time. Zero or negative seconds return at
            // once.
            for (int i = 0; i < 1000 * seconds; i += 100)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            WriteLog("{0} seconds passed, end to wait.", seconds);
        }

        public HtmlElementCollection ChooseNodes(String path)
        {
            return HtmlHelper.ChooseNodes(Document, path);
        }

        /// <summary>
        /// Change this page header meta tag content
        /// IE=9.0000 to IE=8.0000
        /// to resolve IE 9+ version can not solve javascript scripts.
        /// </summary>
        public void ChangeIE9ToIE8()
        {
            HtmlElementCollection allMeta = Document.GetElementsByTagName("META");
            foreach (HtmlElement meta in allMeta)
            {
                // Only an exact "IE=9.0000" content value is changed, and only on the first
                // matching meta tag. The change is made to the loaded DOM.
                if (meta.GetAttribute("content") == "IE=9.0000")
                {
                    meta.SetAttribute("content", "IE=8.0000");
                    break;
                }
            }
        }
    }
}

/*
 * Converts XML to JSON and back by driving a converter web page inside a browser control hosted on
 * a form. The constructor places a tab-based browser manager and the default browser on that form
 * and suppresses script errors. Xml2Json and Json2Xml share the default browser: each loads the
 * page only when it is not already shown, writes the input field, clicks a button and reads the
 * output field. Locking on the instance serialises the two calls because they drive the same page.
 * Requests to open a new window load the link target in that same browser instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Syrenor.Spider.Controls;
using Syrenor.Spider.Controls.Threading;

namespace www.galtavia.info
{
    public class XmlJsonConverter
    {

        #region PInvoke functions
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern IntPtr FindWindow(String sClassName, String sAppName);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int PostMessage(IntPtr hwnd, int wMsg, uint wParam, uint lParam);
        #endregion

        private BrowserManagerControl m_BrowserManager = null;
        private BrowserManagerControl BrowserManager
        {
            get { return this.m_BrowserManager; }
            set { this.m_BrowserManager = value; }
        }

        /// <summary>
        /// Every FakeLogger member has an empty body, so logging through this field has no effect.
        /// </summary>
        private FakeLogger m_Logger = null;
        private FakeLogger Logger
        {
            get { return this.m_Logger; }
            set { this.m_Logger = value; }
        }

        /// <summary>
        /// Both conversion methods use this browser. The browser manager's tabs are not involved in
        /// conversion.
        /// </summary>
        private Syrenor.Spider.Controls.JQueryBrowser Default = new Syrenor.Spider.Controls.JQueryBrowser();
        private ISpider m_Spider = new Syrenor.Spider.Controls.Threading.Spider();
        private ISpider Spider
        {
            get { return this.m_Spider; }
        }

        /// <summary>
        /// This form parents both the manager and the default browser. The shown code never
        /// displays it.
        /// </summary>
        private System.Windows.Forms.Form frmContainer = new System.Windows.Forms.Form();

        /// <summary>
        /// The converter page, from the XmlJsonConverterUrl setting of the program's config file.
        /// The page answers this address by redirecting to it with a trailing slash.
        /// </summary>
        private static readonly string ConverterUrl = System.Configuration.ConfigurationManager.AppSettings["XmlJsonConverterUrl"] ?? "http://www.utilities-online.info/xmltojson";

        public XmlJsonConverter()
        {
            this.BrowserManager = new BrowserManagerControl();
            this.Default.NewWindow += new System.ComponentModel.CancelEventHandler(Default_NewWindow);
            this.Default.ScriptErrorsSuppressed = true;
            this.frmContainer.Controls.Add(this.BrowserManager);
            this.frmContainer.Controls.Add(this.Default);
            this.Logger = new FakeLogger();
        }

        private void Default_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Cancelling first stops the separate window from opening even when the link
                // below cannot be followed; the link target, if any, is then loaded here.
                e.Cancel = true;
                var browser = (Syrenor.Spider.Controls.JQueryBrowser)sender;
                // The target is taken from the focused element's href, so only a focused link
                // yields a URL. A relative or malformed href makes the Uri constructor throw, and
                // the catch below ignores it, so nothing loads.
                var url = browser.Document.ActiveElement.GetAttribute("href");
                if (!String.IsNullOrEmpty(url))
                {
                    browser.Url = new Uri(url);
                }
            }
            catch (Exception) { }
        }


        public string Xml2Json(string xml)
        {
            lock (this)
            {
                // The trailing slash matches the address the page redirects to. After the first
                // call, Url equals ConverterUrl + "/", so later calls skip navigation. If anything
                // else was loaded meanwhile, for example through a new-window link, the page is
                // fetched again.
                if (this.Default.Url == null || this.Default.Url.ToString() != ConverterUrl + "/")
                {
                    this.Default.Navigate(ConverterUrl);
                    this.Default.Ready();
                }
                // The fields are queried only after Ready returns. The output is read straight
                // after the click, in the same locked call.
                this.Default.SelectSingleNode("#xml").Text(xml);
                this.Default.SelectSingleNode("#tojson").Click();
                var json = this.Default.SelectSingleNode("#json").Text();
                return json;
            }
        }

        public string Json2Xml(string json)
        {
            lock (this)
            {
                if (this.Default.Url == null || this.Default.Url.ToString() != ConverterUrl + "/")
                {
                    this.Default.Navigate(ConverterUrl);
                    this.Default.Ready();
                }
                // The same fields serve in reverse here: #json takes the input and #xml is read
                // back.
                this.Default.SelectSingleNode("#json").Text(json);
                this.Default.SelectSingleNode("#toxml").Click();
                var xml = this.Default.SelectSingleNode("#xml").Text();
                return xml;
            }
        }
    }


    /// <summary>
    /// A tab control in which each tab, keyed and labelled by a name, holds one browser as its
    /// first control. m_Keys tracks the tab keys in the order they were added.
    /// </summary>
    internal class BrowserManagerControl : TabControl
    {
        List<string> m_Keys;

        private string[] Keys
        {
            get { return this.m_Keys.ToArray(); }
        }
        
        internal BrowserManagerControl()
        {
            this.m_Keys = new List<string>();
        }

        /// <summary>
        /// With no tabs, it creates a "Browser" tab showing a blank page. Otherwise it returns the
        /// first control of the first tab, which can be a browser made by Create. Unlike Create, it
        /// does not relay RaiseLog for the browser it makes.
        /// </summary>
        internal JQueryBrowser Get()
        {
            JQueryBrowser browser;
            if (this.TabPages.Count == 0)
            {
                browser = new JQueryBrowser();
                browser.ScriptErrorsSuppressed = true;
                browser.Url = new Uri("about:blank");
                browser.StatusTextChanged += new EventHandler(browser_StatusTextChanged);
                this.TabPages.Add("Browser", "Browser");
                this.m_Keys.Add("Browser");
                this.TabPages["Browser"].Controls.Add(browser);
                browser.Dock = DockStyle.Fill;
                return browser;
            }
            else
            {
                browser = this.TabPages[0].Controls[0] as JQueryBrowser;
                return browser;
            }
        }

        private event EventHandler StatusTextChanged;
        /// <summary>
        /// Relays a browser's status change with that browser as sender, and only while a handler
        /// is attached.
        /// </summary>
        private void browser_StatusTextChanged(object sender, EventArgs e)
        {
            if (StatusTextChanged != null)
            {
                StatusTextChanged(sender, e);
            }
        }


        internal JQueryBrowser Get(string name)
        {
            // For a name with no tab, the indexer returns null and this line throws
            // NullReferenceException, so check with Has first.
            JQueryBrowser ctl = this.TabPages[name].Controls[0] as JQueryBrowser;
            return ctl;
        }

        internal JQueryBrowser Create(string name, string url)
        {
            // An existing name reuses its browser and only navigates it, so names stay unique.
            if (Has(name))
            {
                var b = Get(name);
                b.Navigate(url);
                return b;
            }
            else
            {
                JQueryBrowser ctl = new JQueryBrowser();
                ctl.ScriptErrorsSuppressed = true;
                ctl.Url = new Uri(url);
                ctl.StatusTextChanged += new EventHandler(browser_StatusTextChanged);
                ctl.RaiseLog += new RaiseLogEventHandler(browser_RaiseLog);
                this.TabPages.Add(name, name);
                this.m_Keys.Add(name);
                this.TabPages[name].Controls.Add(ctl);
                ctl.Dock = DockStyle.Fill;
                return ctl;
            }
        }

        private event RaiseLogEventHandler RaiseLog;
        private void browser_RaiseLog(object sender, JQueryBrowserLogEventArgs e)
        {
            if (RaiseLog != null)
            {
                RaiseLog(sender, e);
            }
        }

        internal void Drop(string name)
        {
            // For an absent name, both removals leave their collections unchanged.
            this.TabPages.RemoveByKey(name);
            this.m_Keys.Remove(name);
        }

        internal bool Has(string name)
        {
            return this.TabPages.ContainsKey(name);
        }

        internal void ClearAll()
        {
            // Keeps only the tab at index 0 by removing index 1 repeatedly; with three tabs the
            // loop runs twice. m_Keys.RemoveAt(1) relies on the list staying parallel to the tabs.
            while (this.TabPages.Count > 1)
            {
                this.TabPages.RemoveAt(1);
                this.m_Keys.RemoveAt(1);
            }
        }

    }

    class FakeLogger
    {
        internal void ClearAll() { }
        internal void Log(string msg, LogType logType) { }
        internal void Log(string msg) { }
    }
}

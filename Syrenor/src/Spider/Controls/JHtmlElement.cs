using System;
using System.Windows.Forms;
using Syrenor.Helpers;
namespace Syrenor.Spider.Controls
{
    /// <summary>
    /// Wrapper class for html elements
    /// </summary>
    internal class JHtmlElement
    {
		const string HIGHLIGHT_DIV_ID = "zendarel_highlight_div";
        /// <summary>
        /// Gets or sets the JQuery expression.
        /// </summary>
        /// <value>The JQuery expression.</value>
        public string JQueryExpression { get; private set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public JHtmlElement Parent { get; private set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>The index.</value>
        public int Index { get; private set; }

        /// <summary>
        /// Gets or sets the document.
        /// </summary>
        /// <value>The document.</value>
        public HtmlDocument Document { get; private set; }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>The context.</value>
        public JQueryContext Context { get; private set; }

        /// <summary>
        /// Gets or sets the element.
        /// </summary>
        /// <value>The element.</value>
        public HtmlElement Element { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="JHtmlElement"/> class.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="browser">The browser.</param>
        public JHtmlElement(HtmlElement element, JQueryBrowser browser)
        {
            Element = element;
            Document = element.Document;
            // Building the parent wrapper recurses up to the root, so each wrapper also builds its
            // whole ancestor chain.
            Index = HtmlHelper.GetElementIndex(element);
            JQueryExpression = HtmlHelper.GetJQueryExpression(element);
            Name = element.TagName;
            if (element.Parent != null)
                Parent = new JHtmlElement(element.Parent, browser);
            // Context wraps the element's selector in the no-conflict jQuery call, e.g. a selector
            // "#main" yields "<alias>('#main')". A single quote inside the selector would break
            // the string.
            Context = new JQueryContext(browser, string.Format("{0}('{1}')", HtmlHelper.m_JQueryNoConflict, JQueryExpression));
        }

        /// <summary>
        /// Highlights the specified enabled.
        /// </summary>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        public void Highlight(bool enabled)
        {
            HtmlElement highlightDiv = null;
            int top=0, left=0, width=0, height=0;
            // Size comes from the offset rectangle, which is measured relative to the offset
            // parent.
            System.Drawing.Rectangle rect = this.Element.OffsetRectangle;
            width = rect.Width;
            rect = this.Element.OffsetRectangle;
            height = rect.Height;
            HtmlElement element = this.Element;
            // Adding each offset parent's Top and Left, up to the root, gives the element's
            // position in page coordinates.
            while (element != null)
            {
                top += element.OffsetRectangle.Top;
                left += element.OffsetRectangle.Left;
                element = element.OffsetParent;
            }

            // At most one handler is attached, and only while the element is highlighted.
            this.Element.Click -= new HtmlElementEventHandler(Element_Click);
            if (enabled)
                this.Element.Click += new HtmlElementEventHandler(Element_Click);

            // Tags not listed are shifted up 4, left 2 and widened by 4 pixels, e.g. a span at
            // 100,50 of width 30 gets a frame at top 96, left 48, width 34.
            if (!(this.Element.TagName.Equals("div", StringComparison.InvariantCultureIgnoreCase) ||
               this.Element.TagName.Equals("table", StringComparison.InvariantCultureIgnoreCase) ||
                this.Element.TagName.Equals("TBODY", StringComparison.InvariantCultureIgnoreCase) ||
                 this.Element.TagName.Equals("input", StringComparison.InvariantCultureIgnoreCase) ||
                 this.Element.TagName.Equals("tr", StringComparison.InvariantCultureIgnoreCase) ||
                 this.Element.TagName.Equals("IMG", StringComparison.InvariantCultureIgnoreCase) ||
                  this.Element.TagName.Equals("TD", StringComparison.InvariantCultureIgnoreCase)))
             {
                    top -= 4;
                    left -= 2;
                    width += 4;
             }

            // The page must already hold an element with this id; if it does not, GetElementById
            // returns null and setting Style throws.
            highlightDiv = this.Element.Document.GetElementById(HIGHLIGHT_DIV_ID);

            if (enabled)
            {
                // Both branches write the same geometry, so hiding leaves the frame in place and
                // only changes its visibility.
                highlightDiv.Style = string.Format("z-index: 999; border: 2px solid blue;position:absolute;visibility:visible;top:{0}px;left:{1}px;width:{2}px;height:{3}px;", top, left, width, height);
            }
            else
                highlightDiv.Style = string.Format("z-index: 999; border: 2px solid blue;position:absolute;visibility:hidden;top:{0}px;left:{1}px;width:{2}px;height:{3}px;", top, left, width, height);
        }

        void Element_Click(object sender, HtmlElementEventArgs e)
        {
            // Setting ReturnValue to false cancels the page's default click action for this one
            // click before the handler detaches itself.
            e.ReturnValue = false;
            this.Element.Click -= new HtmlElementEventHandler(Element_Click);
        }
    }
}

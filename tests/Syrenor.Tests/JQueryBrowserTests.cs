/*
 * Tests of the hidden jQuery browser that need no loaded page: the embedded jQuery text, Ready's
 * result when no document completes or the browser is marked unavailable, and what
 * SelectSingleNode and SelectNodes give for an empty expression, an unavailable browser or a
 * missing document. Errors are gathered through OnError, and missing selections through the
 * context's SelectionNotFound event, into lists the test then inspects. A using block disposes
 * each browser.
 */
using System;
using System.Collections.Generic;
using Syrenor.Exceptions;
using Syrenor.Helpers;
using Syrenor.Spider.Controls;
using Xunit;

namespace Syrenor.Tests
{
    /// <summary>
    /// The rules the converter's hidden browser rests on that hold without a browser engine.
    /// </summary>
    public class JQueryBrowserTests
    {
        [Fact]
        public void EmbeddedJQueryIsVersion1_12_4()
        {
            // The banner comment at the start of the embedded script carries the version the test
            // expects.
            string script = AssemblyHelper.GetText("jquery-latest.js");

            Assert.StartsWith("/*! jQuery v1.12.4 ", script);
        }

        [Fact]
        public void ReadyGivesFalseWhenNoDocumentCompletes()
        {
            using (JQueryBrowser browser = new JQueryBrowser())
            {
                // No page is loaded, so Ready waits out the 0.3 timeout and gives false.
                Assert.False(browser.Ready(0.3));
            }
        }

        [Fact]
        public void ReadyGivesFalseAtOnceForAnUnavailableBrowser()
        {
            using (JQueryBrowser browser = new JQueryBrowser())
            {
                // Once the browser is marked unavailable, Ready has to return without waiting,
                // because a timeout of the largest double would never run out.
                browser.Available = false;
                DateTime start = DateTime.Now;

                Assert.False(browser.Ready(double.MaxValue));
                // The five-second bound shows the call returned at once rather than waiting.
                Assert.True((DateTime.Now - start).TotalSeconds < 5);
            }
        }

        [Fact]
        public void SelectSingleNodeGivesNullForAnEmptyExpression()
        {
            using (JQueryBrowser browser = new JQueryBrowser())
            {
                List<Exception> errors = new List<Exception>();
                browser.OnError += (sender, e) => errors.Add(e.Error);

                // An empty expression yields null without raising OnError.
                Assert.Null(browser.SelectSingleNode(""));
                Assert.Empty(errors);
            }
        }

        [Fact]
        public void SelectSingleNodeOnAnUnavailableBrowserKeepsTheExpressionInAnEmptyContext()
        {
            using (JQueryBrowser browser = new JQueryBrowser())
            {
                browser.Available = false;

                // The context holds no node but still records both the expression and the browser
                // it came from.
                JQueryContext context = browser.SelectSingleNode("#json");

                Assert.True(context.IsEmpty());
                Assert.Equal("#json", context.JQueryExpression);
                Assert.Same(browser, context.Browser);
            }
        }

        [Fact]
        public void SelectNodesWithoutADocumentReportsTheFailureThroughOnError()
        {
            using (JQueryBrowser browser = new JQueryBrowser())
            {
                List<Exception> errors = new List<Exception>();
                browser.OnError += (sender, e) => errors.Add(e.Error);

                // With no document, the failure reaches OnError exactly once, and the call gives
                // an empty list instead of throwing.
                List<JQueryContext> nodes = browser.SelectNodes("#xml");

                Assert.Empty(nodes);
                Assert.Single(errors);
                Assert.NotNull(errors[0]);
            }
        }

        [Fact]
        public void EmptyContextRaisesSelectionNotFoundOnlyInDebugMode()
        {
            using (JQueryBrowser browser = new JQueryBrowser())
            {
                browser.Available = false;
                JQueryContext context = browser.SelectSingleNode("#json");
                List<SelectionNotFoundEventArgs> raised = new List<SelectionNotFoundEventArgs>();
                context.SelectionNotFound += (sender, e) => raised.Add(e);

                // Outside debug mode, Text on an empty context gives an empty string and raises
                // nothing.
                Assert.Equal("", context.Text());
                Assert.Empty(raised);

                // With IsDebugMode on, the same call raises SelectionNotFound once, carrying the
                // context and a stack trace.
                browser.IsDebugMode = true;
                Assert.Equal("", context.Text());
                Assert.Single(raised);
                Assert.Same(context, raised[0].Context);
                Assert.NotNull(raised[0].StackTrace);
            }
        }
    }
}

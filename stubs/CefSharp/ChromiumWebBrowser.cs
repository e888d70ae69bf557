// Stand-in for CefSharp.WinForms.ChromiumWebBrowser (Windows-only, not served): only the members the
// program calls. Load fetches the URL for real and raises FrameLoadEnd or LoadError from a worker
// thread, as the browser does; the control shows the address and the page title as text. Objects
// registered for script and the script calls executed are kept, so a test can play the page's part.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace CefSharp
{
    public class FrameLoadStartEventArgs : EventArgs
    {
        public string Url { get; internal set; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public string Url { get; internal set; }
        public int HttpStatusCode { get; internal set; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public string FailedUrl { get; internal set; }
        public string ErrorText { get; internal set; }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>
        /// Calls a page function with its arguments; the stand-in records the call.
        /// </summary>
        public static void ExecuteScriptAsync(this WinForms.ChromiumWebBrowser browser, string methodName, params object[] args)
        {
            lock (browser.ExecutedScripts)
                browser.ExecutedScripts.Add(new KeyValuePair<string, object[]>(methodName, args));
        }
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control
    {
        private readonly Label view = new Label { Dock = DockStyle.Fill };
        private int loadCount;

        /// <summary>
        /// Objects registered for the page's script, by name.
        /// </summary>
        public Dictionary<string, object> RegisteredObjects { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Page functions called, in order, with their arguments.
        /// </summary>
        public List<KeyValuePair<string, object[]>> ExecutedScripts { get; } = new List<KeyValuePair<string, object[]>>();

        public string Address { get; private set; }
        public string Title { get; private set; }

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<LoadErrorEventArgs> LoadError;

        public ChromiumWebBrowser(string address)
        {
            Controls.Add(view);
            Load(address);
        }

        public void RegisterJsObject(string name, object objectToBind)
        {
            RegisteredObjects[name] = objectToBind;
        }

        public void Load(string url)
        {
            Address = url;
            Title = null;
            ShowText();
            int load = Interlocked.Increment(ref loadCount);
            ThreadPool.QueueUserWorkItem(delegate
            {
                FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs { Url = url });
                try
                {
                    string html;
                    using (var client = new WebClient())
                        html = client.DownloadString(url);
                    if (load != loadCount)
                        return;
                    var match = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    Title = match.Success ? match.Groups[1].Value.Trim() : url;
                    ShowText();
                    FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs { Url = url, HttpStatusCode = 200 });
                }
                catch (Exception ex)
                {
                    if (load == loadCount)
                        LoadError?.Invoke(this, new LoadErrorEventArgs { FailedUrl = url, ErrorText = ex.Message });
                }
            });
        }

        private void ShowText()
        {
            string text = Address + Environment.NewLine + Title;
            if (view.IsHandleCreated)
                view.BeginInvoke((MethodInvoker)delegate { view.Text = text; });
            else
                view.Text = text;
        }
    }
}

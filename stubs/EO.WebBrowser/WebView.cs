// Stand-in for EO.WebBrowser and EO.Base (an embedded Chromium, commercial, not served). Only the
// members the player calls. A WebView is bound to a window handle; setting Url fetches the page for
// real and raises LoadCompleted (with the HTTP status) or LoadFailed on that window's UI thread. It
// renders nothing: it is a renderer, so pages are neither drawn nor scripted.
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EO.Base
{
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; }
    }

    public static class Runtime
    {
        public static event EventHandler<ExceptionEventArgs> Exception;

        internal static void Raise(Exception exception)
        {
            Exception?.Invoke(null, new ExceptionEventArgs(exception));
        }
    }
}

namespace EO.Base.UI
{
    public class WndMsgEventArgs : EventArgs
    {
    }
}

namespace EO.WebBrowser
{
    public enum ResourceType
    {
        MainFrame
    }

    public class LoadCompletedEventArgs : EventArgs
    {
        public LoadCompletedEventArgs(int httpStatusCode)
        {
            HttpStatusCode = httpStatusCode;
        }

        public int HttpStatusCode { get; }
    }

    public class LoadFailedEventArgs : EventArgs
    {
        public LoadFailedEventArgs(int errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public int ErrorCode { get; }
        public string ErrorMessage { get; }
    }

    public class CertificateErrorEventArgs : EventArgs
    {
        public int ErrorCode { get; }
        public ResourceType ResourceType { get; }
        public string Url { get; }
    }

    public class FileDialogEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class JSDialogEventArgs : EventArgs
    {
        public void OK()
        {
        }
    }

    public class NewWindowEventArgs : EventArgs
    {
        public string TargetUrl { get; }
    }

    public delegate void LoadCompletedEventHandler(object sender, LoadCompletedEventArgs e);
    public delegate void LoadFailedEventHandler(object sender, LoadFailedEventArgs e);
    public delegate void CertificateErrorHandler(object sender, CertificateErrorEventArgs e);
    public delegate void FileDialogHandler(object sender, FileDialogEventArgs e);
    public delegate void JSDialogEventHandler(object sender, JSDialogEventArgs e);
    public delegate void NewWindowHandler(object sender, NewWindowEventArgs e);
    public delegate void WndMsgEventHandler(object sender, EO.Base.UI.WndMsgEventArgs e);

    public class WebView : IDisposable
    {
        private Control _host;
        private string _url = "";
        private int _navigation;

        public event LoadCompletedEventHandler LoadCompleted;
        public event LoadFailedEventHandler LoadFailed;
        /// <summary>
        /// Of these events only LoadCompleted and LoadFailed are ever raised by this stub, while
        /// EO.WebBrowser also raises the others for certificate errors, file dialogs, script
        /// dialogs, new windows and key presses.
        /// </summary>
        public event CertificateErrorHandler CertificateError;
        public event FileDialogHandler FileDialog;
        public event JSDialogEventHandler JSDialog;
        public event NewWindowHandler NewWindow;
        public event WndMsgEventHandler KeyDown;

        public bool IsCreated => _host != null;

        /// <summary>
        /// The debug window of the browser engine; nothing is drawn here.
        /// </summary>
        public static void ShowDebugUI()
        {
        }

        public void Create(IntPtr hwnd)
        {
            // This stub accepts only the handle of a Windows Forms control and throws
            // ArgumentException for any other window, where EO.WebBrowser hosts itself in any
            // window handle.
            _host = Control.FromHandle(hwnd) ?? throw new ArgumentException("No window for this handle", nameof(hwnd));
        }

        public string Url
        {
            get => _url;
            set
            {
                _url = value ?? "";
                var navigation = ++_navigation;
                if (_url.Length > 0) Task.Run(() => Load(_url, navigation));
            }
        }

        private void Load(string url, int navigation)
        {
            Action raise;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 60000;
                int status;
                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse()) status = (int)response.StatusCode;
                }
                catch (WebException e) when (e.Response is HttpWebResponse failed)
                {
                    status = (int)failed.StatusCode;
                }
                raise = () => LoadCompleted?.Invoke(this, new LoadCompletedEventArgs(status));
            }
            catch (Exception e)
            {
                // Every failure gets the fixed error code -1 here, where EO.WebBrowser reports a
                // specific code for each kind of failure.
                raise = () => LoadFailed?.Invoke(this, new LoadFailedEventArgs(-1, e.Message));
            }

            // A later navigation replaces this one, as in a browser.
            if (navigation != _navigation) return;
            try
            {
                var host = _host;
                if (host != null && host.IsHandleCreated && !host.IsDisposed) host.BeginInvoke(raise);
                else raise();
            }
            catch (Exception e)
            {
                EO.Base.Runtime.Raise(e);
            }
        }

        public void Dispose()
        {
            _navigation++;
            _host = null;
        }
    }
}

using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.Token;

namespace SelsaRix.UI.Forms
{
    /// <summary>
    /// Browser sign-in (MFA or SSO). The form listens on the first free local port of CallbackPorts,
    /// opens the system browser on the sign-in page with http://localhost:port/ as the callback, and
    /// waits. The page sends the token JSON back to the callback, as the body of a POST or as the
    /// "token" query value; the form then raises OnHttpRequestReceived and closes with
    /// DialogResult.Yes. Cancel closes it with DialogResult.Cancel.
    /// </summary>
    public class AuthorizationForm : Form
    {
        /// <summary>
        /// The ports the sign-in page accepts as callbacks, tried in this order.
        /// </summary>
        private static readonly int[] CallbackPorts = { 3000, 9090, 9091, 9092 };

        public delegate void HttpRequestReceivedHandler(Form sender, RequestBody args);

        /// <summary>
        /// Raised on the form's thread when the callback brings the token, before the form closes.
        /// </summary>
        public event HttpRequestReceivedHandler OnHttpRequestReceived;

        private HttpListener listener;
        private string callbackUrl;
        private string signInUrl;
        private bool answered;

        private Label lblInfo;
        private LinkLabel lblSignInLink;
        private Button btnCancel;

        /// <summary>
        /// SSO sign-in with the company's identity provider. authorize gets the callback URL and
        /// returns the link to the provider's sign-in page.
        /// </summary>
        public AuthorizationForm(IdentityProvider provider, Func<string, SsoAuthorizationResponse> authorize)
        {
            InitializeComponent();
            lblInfo.Text = $"Sign in to {provider?.CompanyDisplayName ?? "your company"} in the browser window that opened. This window closes when sign-in is complete.";
            StartListener(callback => authorize(callback)?.Link);
        }

        /// <summary>
        /// Multi-factor sign-in on the web app: the challenge from the API (authenticationContent)
        /// goes to the app's sign-in page together with the login and the callback.
        /// </summary>
        public AuthorizationForm(string login, string appUrl, ApiAuthenticationException authenticationContent)
        {
            InitializeComponent();
            lblInfo.Text = $"Complete the sign-in of {login} in the browser window that opened. This window closes when sign-in is complete.";
            StartListener(callback => appUrl.TrimEnd('/') + "/login/mfa?data=" +
                Utils.UrlEncodedAuthenticationData(authenticationContent?.JsonContent ?? "{}", login, callback));
        }

        /// <summary>
        /// False when none of the callback ports could be opened; the form can't sign in then.
        /// </summary>
        public bool FreeTcpPortAvailable => listener != null;

        /// <summary>
        /// Opens the first free callback port and builds the sign-in page address for it; errors
        /// from signInUrlProvider (an API call for SSO) reach the code creating the form.
        /// </summary>
        private void StartListener(Func<string, string> signInUrlProvider)
        {
            foreach (var port in CallbackPorts)
            {
                var candidate = new HttpListener();
                candidate.Prefixes.Add($"http://localhost:{port}/");
                candidate.Prefixes.Add($"http://127.0.0.1:{port}/");
                try
                {
                    candidate.Start();
                }
                catch (Exception)
                {
                    candidate.Close();
                    continue;
                }

                listener = candidate;
                callbackUrl = $"http://localhost:{port}/";
                try
                {
                    signInUrl = signInUrlProvider(callbackUrl);
                }
                catch (Exception)
                {
                    listener.Close();
                    listener = null;
                    throw;
                }

                return;
            }
        }

        private void AuthorizationForm_Shown(object sender, EventArgs e)
        {
            if (listener == null)
            {
                DialogResult = DialogResult.Abort;
                Close();
                return;
            }

            listener.BeginGetContext(OnRequest, listener);
            lblSignInLink.Text = signInUrl;
            OpenBrowser();
        }

        private void OpenBrowser()
        {
            try
            {
                using (Process.Start(new ProcessStartInfo(signInUrl) { UseShellExecute = true }))
                {
                }
            }
            catch (Exception)
            {
                lblInfo.Text = "No browser could be opened. Open the address below in your browser to sign in.";
            }
        }

        private void OnRequest(IAsyncResult result)
        {
            var currentListener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = currentListener.EndGetContext(result);
            }
            catch (Exception)
            {
                // The listener was stopped when the form closed.
                return;
            }

            string tokenJson = null;
            var request = context.Request;
            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                {
                    tokenJson = reader.ReadToEnd();
                }
            }

            if (string.IsNullOrEmpty(tokenJson))
            {
                tokenJson = request.QueryString["token"];
            }

            // The page may call from its own origin (fetch), so the answer allows any origin.
            var response = context.Response;
            response.AddHeader("Access-Control-Allow-Origin", "*");
            response.AddHeader("Access-Control-Allow-Headers", "Content-Type");
            var received = !string.IsNullOrEmpty(tokenJson) && request.HttpMethod != "OPTIONS";
            response.StatusCode = received || request.HttpMethod == "OPTIONS" ? 200 : 400;
            var page = Encoding.UTF8.GetBytes(received
                ? "<html><body>SelsaRix sign-in is complete. You can close this window.</body></html>"
                : "<html><body>SelsaRix sign-in is waiting for the token.</body></html>");
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = page.Length;
            response.OutputStream.Write(page, 0, page.Length);
            response.Close();

            if (!received)
            {
                currentListener.BeginGetContext(OnRequest, currentListener);
                return;
            }

            var body = new RequestBody
            {
                Code = request.QueryString["code"],
                UriCallback = callbackUrl,
                TokenJson = tokenJson
            };
            BeginInvoke(new Action(() => Answer(body)));
        }

        private void Answer(RequestBody body)
        {
            if (answered)
            {
                return;
            }

            answered = true;
            OnHttpRequestReceived?.Invoke(this, body);
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void AuthorizationForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        private void lblSignInLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenBrowser();
        }

        private void InitializeComponent()
        {
            lblInfo = new Label();
            lblSignInLink = new LinkLabel();
            btnCancel = new Button();
            SuspendLayout();

            lblInfo.Location = new Point(12, 12);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(400, 45);

            lblSignInLink.AutoEllipsis = true;
            lblSignInLink.Location = new Point(12, 60);
            lblSignInLink.Name = "lblSignInLink";
            lblSignInLink.Size = new Size(400, 20);
            lblSignInLink.LinkClicked += lblSignInLink_LinkClicked;

            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(337, 90);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 25);
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;

            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(424, 127);
            Controls.Add(lblInfo);
            Controls.Add(lblSignInLink);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = UIHelper.AppIcon.Value;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AuthorizationForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "[SelsaRix]: Sign in";
            TopMost = true;
            Shown += AuthorizationForm_Shown;
            FormClosed += AuthorizationForm_FormClosed;
            ResumeLayout(false);
        }
    }
}

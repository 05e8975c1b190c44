/*
 * Renders a web part that signs the user in to another site through an iframe. When a login page
 * URL is set, it packs that URL, the two login form field names and the Single Sign On application
 * name into the query string of the CFSSO.aspx page. That page checks the URL against the site's
 * settings, fetches the user's stored credentials and posts them to the login page. Until a URL is
 * set, the part only shows a link to its tool pane.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI.WebControls.WebParts;
using System.Web;

namespace CFSharepointSSO.CFSSOWebPart
{
    /// <summary>
    /// Gives the web part type a fixed GUID.
    /// </summary>
    [Guid("32fa6213-b3d6-4c56-8159-f90799b428cb")]
    public class CFSSOWebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>
        /// While this stays empty, CreateChildControls shows the configuration prompt instead of
        /// the iframe.
        /// </summary>
        private string _url = "";
        /// <summary>
        /// These defaults travel as the uc and pc parameters, which CFSSO.aspx uses as the names of
        /// its hidden username and password inputs.
        /// </summary>
        private string _userIdControlName = "username";
        private string _passwordControlName = "password";
        private string _ssoApp = "";

        /// <summary>
        /// Shared scope keeps one value for every user of the page, and WebBrowsable lets editors
        /// set it in the tool pane.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared), WebBrowsable(true),
        WebDisplayName("Enter URL of the Login page"),
        WebDescription("Enter URL of the Login page")]
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        [Personalizable(PersonalizationScope.Shared), WebBrowsable(true),
        WebDisplayName("Enter Form Field Name for User ID"),
        WebDescription("Enter Form Field Name for User ID")]
        public string UserIdControlName
        {
            get
            {
                return _userIdControlName;
            }
            set
            {
                _userIdControlName = value;
            }
        }

        [Personalizable(PersonalizationScope.Shared), WebBrowsable(true),
        WebDisplayName("Enter Form Field Name for Password"),
        WebDescription("Enter Form Field Name for Password")]
        public string PasswordControlName
        {
            get
            {
                return _passwordControlName;
            }
            set
            {
                _passwordControlName = value;
            }
        }

        /// <summary>
        /// Sent as app. CFSSO.aspx reads the setting "CFSSO." plus this name and refuses to post
        /// unless that setting equals Url.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared), WebBrowsable(true),
        WebDisplayName("Enter the name of the Single Sign On application"),
        WebDescription("Enter the name of the Single Sign On application")]
        public string SsoApp
        {
            get
            {
                return _ssoApp;
            }
            set
            {
                _ssoApp = value;
            }
        }

        public CFSSOWebPart()
        {

        }

        protected override void CreateChildControls()
        {
            System.Text.StringBuilder sb;

            try
            {
                // A null Url would throw here and end in the catch block.
                if (_url.Length > 0)
                {
                    // Only if we are given the URL do we want to create the controls
                    base.CreateChildControls();

                    // Build the URL to pass through
                    sb = new System.Text.StringBuilder();
                    // Each value is URL-encoded so that a login URL containing "?a=1&b=2" stays
                    // one url parameter instead of splitting into extra ones.
                    sb.Append("?url=" + HttpContext.Current.Server.UrlEncode(_url));
                    sb.Append("&uc=" + HttpContext.Current.Server.UrlEncode(_userIdControlName));
                    sb.Append("&pc=" + HttpContext.Current.Server.UrlEncode(_passwordControlName));
                    sb.Append("&app=" + HttpContext.Current.Server.UrlEncode(_ssoApp));

                    // Create a literal control to write iframe to
                    System.Text.StringBuilder sbIframe = new System.Text.StringBuilder();
                    sbIframe.Append("<iframe src='/_layouts/CFSharepointSSO/CFSSO.aspx" + sb.ToString() + "' id='frame1' width='100%' height='100%'>Your browser does not support iframes</iframe>");

                    // Add iframe to page
                    Controls.Add(new System.Web.UI.LiteralControl(sbIframe.ToString()));

                }
                else
                {
                    // Passing this.ID makes the link open the tool pane for this web part.
                    System.Web.UI.LiteralControl ltlStart = new System.Web.UI.LiteralControl("Click <a href=\"javascript:MSOTlPn_ShowToolPane2Wrapper('Edit', this, '" + this.ID + "')\">open tool pane</a> to configure");
                    Controls.Add(ltlStart);
                }
            }
            catch (Exception ex)
            {
                // Clear all controls from current collection
                Controls.Clear();

                // Clearing the controls first drops any iframe that was already added, so only the
                // message shows.
                Controls.Add(new System.Web.UI.LiteralControl("An error occurred: " + ex.Message.ToString()));
            }
        }
    }
}

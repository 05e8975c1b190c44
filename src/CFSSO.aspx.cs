using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Portal.SingleSignon;
using System.Security;
using System.Runtime.InteropServices;

namespace CFSharepointSSO
{
    /// <summary>
    /// Page that fetches the current user's Single Sign On credentials and renders a form that
    /// posts them to the configured login page as soon as it loads.
    /// </summary>
    public class CFSSO : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string userName = "";
            string pwd = "";
            string url;
            string userControl;
            string passwordControl;
            string ssoApp;

            string errorMessage = string.Empty;
            System.Text.StringBuilder sb;
            System.Text.StringBuilder sb2;

            try
            {
                // Check if we are receiving valid parameters
                url = Request.QueryString["url"];
                // The query string carries the web part settings: uc and pc are the login form's
                // field names, and app is the Single Sign On application.
                userControl = Request.QueryString["uc"];
                passwordControl = Request.QueryString["pc"];
                ssoApp = Request.QueryString["app"];

                // Post the credentials only to the login page that the site configures for the application
                if (url == null || url != System.Web.Configuration.WebConfigurationManager.AppSettings["CFSSO." + ssoApp])
                {
                    // The login URL must match the appSettings key "CFSSO." plus the app name. A
                    // missing key reads as null and never matches, so an app with no key always
                    // ends here.
                    throw new Exception("The login page is not the one configured for this Single Sign On application");
                }

                // Retrieve credentials from SSO for the current user
                GetCredentials(ssoApp, out userName, out pwd);

                // If we have the credentials, we will create a form to submit
                sb = new System.Text.StringBuilder();
                // Every value written into the markup is HTML-encoded, so a quote in a field name
                // or password cannot end the attribute early.
                sb.Append("<HTML>\r\n<body onload='document.login.submit();'>\r\n<form name='login' id='login' method='post' action='" + HttpUtility.HtmlEncode(url) + "'>\r\n<p/><p/><p/>\r\n<center>\r\nSigning in...\r\n<br/>\r\n<br/>\r\n<img src='/_layouts/images/GEARS_AN.GIF' />\r\n<input type='hidden' name='" + HttpUtility.HtmlEncode(userControl) + "' id='" + HttpUtility.HtmlEncode(userControl) + "' value='" + HttpUtility.HtmlEncode(userName) + "' />\r\n<input type='hidden' name='" + HttpUtility.HtmlEncode(passwordControl) + "' id='" + HttpUtility.HtmlEncode(passwordControl) + "' value='" + HttpUtility.HtmlEncode(pwd) + "' />");

                // Close the form
                sb.Append("</center></form></body></HTML>");

                // Add control to the Page Controls Collection
                Controls.Add(new LiteralControl(sb.ToString()));
            }
            catch (Exception ex)
            {
                // Catch exception, and show the error message to the user
                sb2 = new System.Text.StringBuilder();
                sb2.Append("<html><center><H2><font color='red'>Unable to login to the application</font></H2>");
                sb2.Append("<br/><hr/></center>");
                // Add the error message to the literal
                sb2.Append("<p>The technical error message is:&nbsp;" + ex.Message.ToString() + "</p>");

                sb2.Append("</center></html>");

                // Clearing drops any markup added before the failure, so only the error message is
                // rendered.
                Controls.Clear();
                // Add control to control collection
                Controls.Add(new LiteralControl(sb2.ToString()));
            }
        }

   
        /// <summary>
        /// Retrieves the credentials for the user using Single Sign On
        /// </summary>
        /// <param name="ssoApp">Name of the Single Sign On application</param>
        /// <param name="username">Output username</param>
        /// <param name="password">Output password</param>
        public void GetCredentials(string ssoApp, out string username, out string password)
        {
            // Get credentials and store them in variables.

            // Get the SSO Provider
            Microsoft.SharePoint.Portal.SingleSignon.ISsoProvider provider = SsoProviderFactory.GetSsoProvider();

            SsoCredentials ssoCredentials;
            try 
            { 
                // Retrieves the SsoCredentials entity from the SSO store.
                ssoCredentials = provider.GetCredentials(ssoApp);             

            }
            catch (SingleSignonCredsNotFoundException ssoEx)
            {
                string userMessage;
                // Build user friendly message
                userMessage = "User "+ HttpContext.Current.User.Identity.Name ;
                userMessage += " does not have credentials stored in the Single Sign On database";

                // The user name goes into the message and the original exception is kept as the
                // inner one. Other provider exceptions reach the caller unchanged.
                throw new Exception(userMessage, ssoEx);

            }

            // Both pointers start at Zero so the finally block frees only what was allocated. If
            // the username conversion throws, no password BSTR exists yet.
            IntPtr usernamePointer = IntPtr.Zero;
            IntPtr passwordPointer = IntPtr.Zero;

            try
            {
                 // Convert to a Binary Secure String and return to be stored in their respective variable
                usernamePointer = Marshal.SecureStringToBSTR(ssoCredentials.UserName);
                // The managed string is a copy, so it stays valid after the BSTR is zeroed and
                // freed below.
                username = Marshal.PtrToStringBSTR(usernamePointer);
                passwordPointer = Marshal.SecureStringToBSTR(ssoCredentials.Password);
                password = Marshal.PtrToStringBSTR(passwordPointer);

            }
            finally
            {
                // Free pointers safely
                if (usernamePointer != IntPtr.Zero)
                {
                    // Free memory securely
                    Marshal.ZeroFreeBSTR(usernamePointer);
                }

                if (passwordPointer != IntPtr.Zero)
                {
                    // Free memory securely
                    Marshal.ZeroFreeBSTR(passwordPointer);
                }
            }
        }
    }
}

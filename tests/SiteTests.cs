/*
 * Integration tests that request pages over HTTP from the running site and check the returned HTML
 * as text. The sign-in page takes a login URL, the names of the user and password fields, and an
 * application id. It should return either a form that submits itself with the stored credentials,
 * HTML-encoded, or an error with no form at all. The web part page should frame the sign-in page,
 * forwarding its Url and SsoApp settings. Every test shares one client and blocks on each request.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace CFSharepointSSO.Tests
{
    // Requests the site that start.sh serves, as a browser would; App_Data/sso.txt holds the
    // anonymous account's entry for the application crm.
    public class SiteTests
    {
        /// <summary>
        /// Every path is relative to loopback port 8080, so the site must already be serving before
        /// any test runs.
        /// </summary>
        static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080") };

        static string Get(string path)
        {
            // Result blocks until the body arrives; a non-success status throws inside
            // GetStringAsync and fails the test.
            return Client.GetStringAsync(path).Result;
        }

        [Fact]
        public void SignInPostsStoredCredentialsHtmlEncoded()
        {
            // EscapeDataString keeps the & and = inside the login URL from splitting the page's
            // own query string.
            string html = Get("/_layouts/CFSharepointSSO/CFSSO.aspx?url=" + Uri.EscapeDataString("http://app/login?a=1&b='x y'") + "&uc=" + Uri.EscapeDataString("user'id") + "&pc=pwd&app=crm");
            Assert.Contains("<body onload='document.login.submit();'>", html);
            // The attribute is single-quoted, so b='x y' must come back as b=&#39;x y&#39; and &
            // as &amp;.
            Assert.Contains("<form name='login' id='login' method='post' action='http://app/login?a=1&amp;b=&#39;x y&#39;'>", html);
            // The field name from uc (user'id) is encoded as well as the stored user name
            // o'brien<&>.
            Assert.Contains("<input type='hidden' name='user&#39;id' id='user&#39;id' value='o&#39;brien&lt;&amp;&gt;' />", html);
            Assert.Contains("<input type='hidden' name='pwd' id='pwd' value='p&quot;w&#39;d&amp;&lt;' />", html);
        }

        [Fact]
        public void SignInRefusesLoginPageNotConfiguredForApplication()
        {
            // The host other does not match the login page configured for crm.
            string html = Get("/_layouts/CFSharepointSSO/CFSSO.aspx?url=http://other/login&uc=u&pc=p&app=crm");
            Assert.Contains("The login page is not the one configured for this Single Sign On application", html);
            Assert.DoesNotContain("<form", html);
        }

        [Fact]
        public void SignInWithoutStoredCredentialsShowsError()
        {
            // There is no entry for the application other.
            string html = Get("/_layouts/CFSharepointSSO/CFSSO.aspx?url=http://app/&uc=u&pc=p&app=other");
            Assert.Contains("Unable to login to the application", html);
            // The double space matches an empty account name, as an anonymous request gives.
            Assert.Contains("User  does not have credentials stored in the Single Sign On database", html);
            Assert.DoesNotContain("<form", html);
        }

        [Fact]
        public void WebPartFramesSignInPage()
        {
            string html = Get("/default.aspx?Url=" + Uri.EscapeDataString("http://app/login?a=1&b='x y'") + "&SsoApp=crm");
            string src = Regex.Match(html, "<iframe src='([^']*)' id='frame1'").Groups[1].Value;
            // Url and SsoApp are re-encoded with lowercase escapes and + for the space, and uc and
            // pc default to username and password.
            Assert.Equal("/_layouts/CFSharepointSSO/CFSSO.aspx?url=http%3a%2f%2fapp%2flogin%3fa%3d1%26b%3d%27x+y%27&uc=username&pc=password&app=crm", src);
            // Following the iframe source checks the whole chain from web part to posted form.
            string form = Get(src);
            Assert.Contains("action='http://app/login?a=1&amp;b=&#39;x y&#39;'", form);
            Assert.Contains("name='username' id='username' value='o&#39;brien&lt;&amp;&gt;'", form);
            Assert.Contains("name='password' id='password' value='p&quot;w&#39;d&amp;&lt;'", form);
        }

        [Fact]
        public void WebPartWithoutUrlAsksToBeConfigured()
        {
            string html = Get("/default.aspx");
            Assert.Contains("Click <a href=\"javascript:MSOTlPn_ShowToolPane2Wrapper('Edit', this, 'CFSSOWebPart1')\">open tool pane</a> to configure", html);
            // Without a Url, a prompt to open the tool pane replaces the frame.
            Assert.DoesNotContain("<iframe", html);
        }
    }
}

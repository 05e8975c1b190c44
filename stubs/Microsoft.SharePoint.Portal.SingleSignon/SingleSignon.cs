// Stand-in for SharePoint's Single Sign-On service. Credentials are looked up in the site's
// App_Data/sso.txt, one entry a line, tab-separated: account, application, user name, password.
using System;
using System.IO;
using System.Security;
using System.Web;

namespace Microsoft.SharePoint.Portal.SingleSignon
{
    public interface ISsoProvider
    {
        SsoCredentials GetCredentials(string appId);
    }

    public class SsoProviderFactory
    {
        public static ISsoProvider GetSsoProvider()
        {
            return new FileSsoProvider();
        }
    }

    public class SsoCredentials
    {
        public SecureString UserName { get; set; }
        public SecureString Password { get; set; }
    }

    public class SingleSignonCredsNotFoundException : Exception
    {
        public SingleSignonCredsNotFoundException(string message) : base(message)
        {
        }
    }

    class FileSsoProvider : ISsoProvider
    {
        public SsoCredentials GetCredentials(string appId)
        {
            string account = HttpContext.Current.User.Identity.Name;
            foreach (string line in File.ReadAllLines(HttpContext.Current.Server.MapPath("~/App_Data/sso.txt")))
            {
                string[] fields = line.Split('\t');
                if (fields.Length == 4 && fields[0] == account && fields[1] == appId)
                {
                    return new SsoCredentials { UserName = ToSecureString(fields[2]), Password = ToSecureString(fields[3]) };
                }
            }
            throw new SingleSignonCredsNotFoundException("No credentials for " + account + " in " + appId);
        }

        static SecureString ToSecureString(string value)
        {
            SecureString secure = new SecureString();
            foreach (char c in value)
            {
                secure.AppendChar(c);
            }
            return secure;
        }
    }
}

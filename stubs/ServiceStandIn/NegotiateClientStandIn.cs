// Stand-in for the Windows Negotiate sign-in on the client side, for runs under Mono: Mono's
// HttpWebRequest has no "Negotiate" authentication module, so the credentials that the VE Drive
// client keeps in its CredentialCache under "Negotiate" would never be sent. A test registers this
// module in its own process (Register()); it answers the VE Drive stand-in's "Negotiate" challenge
// with the cached name and password, which the stand-in checks against its users.txt.
using System;
using System.Net;
using System.Text;

namespace ServiceStandIn
{
    public sealed class NegotiateClientStandIn : IAuthenticationModule
    {
        public static void Register()
        {
            AuthenticationManager.Register(new NegotiateClientStandIn());
        }

        public string AuthenticationType { get { return "Negotiate"; } }

        public bool CanPreAuthenticate { get { return true; } }

        public Authorization Authenticate(string challenge, WebRequest request, ICredentials credentials)
        {
            if (challenge == null || challenge.IndexOf("Negotiate", StringComparison.OrdinalIgnoreCase) < 0)
                return null;
            return PreAuthenticate(request, credentials);
        }

        public Authorization PreAuthenticate(WebRequest request, ICredentials credentials)
        {
            var credential = credentials == null ? null : credentials.GetCredential(request.RequestUri, AuthenticationType);
            if (credential == null)
                return null;
            string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
            return new Authorization("Negotiate " + token);
        }
    }
}

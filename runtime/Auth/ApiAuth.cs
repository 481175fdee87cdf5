using System;
using System.IO;
using BriraDor.Unity.Elements.Runtime.Core.Auth;

namespace BriraDor.Unity.Elements.Runtime.Auth
{
    /// <summary>
    /// Credentials for a service: the bearer token of the session saved in a token file (else the
    /// current one), read on every call so a switched session is used at once.
    /// </summary>
    public class ApiAuth
    {
        public string URI { get; }
        public string JwtFilePath { get; }

        public ApiAuth(string uri, string jwtFilePath)
        {
            URI = uri;
            JwtFilePath = jwtFilePath;
        }

        public string Token
        {
            get
            {
                var token = File.Exists(JwtFilePath) ? JwtFile.Read(JwtFilePath) : JwtFile.JwtToken;
                if (token?.Token == null)
                {
                    throw new Exception("Not signed in: no session in " + JwtFilePath);
                }

                return token.Token;
            }
        }
    }
}

// Stand-in for the AccountRight SDK, its API server and its sign-in, which can't be had here:
// the configuration, sign-in and credential types that MYOBLivePackage and MYOBLiveLocalPackage
// use. The sign-in is a plain stand-in that grants every request; the company files are plain
// files in the MYOB folder beside the program (see Services.cs).
using System;

namespace MYOB.AccountRight.SDK
{
    public interface IApiConfiguration
    {
        string ApiBaseUrl { get; }
    }

    public class ApiConfiguration : IApiConfiguration
    {
        public string ApiBaseUrl { get; private set; }

        public ApiConfiguration(string apiBaseUrl)
        {
            ApiBaseUrl = apiBaseUrl;
        }

        // the cloud form, signed in through OAuth with the client's key and secret
        public ApiConfiguration(string clientId, string clientSecret, string redirectUrl, string apiBaseUrl, bool cloud)
        {
            ApiBaseUrl = apiBaseUrl;
        }
    }

    public class OAuthTokens
    {
        public string AccessToken { get; set; }
    }

    public interface IOAuthKeyService
    {
        OAuthTokens OAuthResponse { get; set; }
    }

    public class SimpleOAuthKeyService : IOAuthKeyService
    {
        public OAuthTokens OAuthResponse { get; set; }
    }

    // the interactive sign-in: here it grants a code at once
    public static class OAuthLogin
    {
        public static string GetAuthorizationCode(IApiConfiguration configuration)
        {
            return "granted";
        }
    }

    public interface ICompanyFileCredentials
    {
        string Username { get; }
        string Password { get; }
    }

    public class CompanyFileCredentials : ICompanyFileCredentials
    {
        public string Username { get; private set; }
        public string Password { get; private set; }

        public CompanyFileCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }
    }

    // a record the server refuses
    public class ApiValidationException : Exception
    {
        public ApiValidationException(string message) : base(message)
        {
        }
    }
}

using Microsoft.AspNetCore.Http;

namespace MeldaRo.WebApi
{
    /// <summary>
    /// The user's Tableau token, which comes with the request as a bearer token.
    /// </summary>
    public interface ISessionManager
    {
        bool HasValidToken();
        string GetUserToken();
    }

    public class SessionManager : ISessionManager
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public SessionManager(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public bool HasValidToken()
        {
            return !string.IsNullOrEmpty(GetUserToken());
        }

        /// <summary>
        /// The token of the "Authorization: Bearer &lt;token&gt;" header; empty when there is none.
        /// </summary>
        public string GetUserToken()
        {
            string header = _httpContextAccessor.HttpContext?.Request.Headers.Authorization.ToString() ?? "";
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header["Bearer ".Length..].Trim() : "";
        }
    }
}

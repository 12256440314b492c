/*
 * Builds the DevExpress report designer model for a report URL after tying the request to the
 * caller's session token. GetDesignerModel checks the URL is non-empty, requires a valid token in
 * the session, and appends that token to the URL as an "access" query parameter. It then checks
 * that the result is an absolute http or https URL and copies the parsed "access" value into the
 * session under "tabAuthKey". Finally it asks the injected generator for the model and switches
 * off adding, editing and removing data sources in it.
 */
using DevExpress.XtraReports.Web.ClientControls;
using DevExpress.AspNetCore.Reporting.ReportDesigner;
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services;
using Microsoft.AspNetCore.Mvc;
using DevExpress.AspNetCore.Reporting.QueryBuilder.Native.Services;
using DevExpress.AspNetCore.Reporting.QueryBuilder;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using DevExpress.XtraReports.Web.ReportDesigner;
using MeldaRo.Entities;
using System;
using System.Web;

namespace MeldaRo.WebApi.Controllers
{
    public class CustomReportDesignerController : ReportDesignerController
    {
        private readonly ISessionManager _sessionManager;

        public CustomReportDesignerController(IReportDesignerMvcControllerService controllerService, ISessionManager sessionManager) : base(controllerService)
        {
            // The session manager is required; a null one fails at construction rather than on the
            // first request.
            _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));
        }
  


        /// <summary>
        /// Posted as form data; the URL must point at the report, and the generator is resolved per
        /// call from the service container.
        /// </summary>
        [HttpPost("[action]")]
        public async Task<IActionResult> GetDesignerModel([FromForm] string reportUrl, [FromServices] IReportDesignerClientSideModelGenerator modelGenerator)
        {
            try
            {
                Console.WriteLine("Intial reportUrl is : " + reportUrl);
                if (string.IsNullOrEmpty(reportUrl))
                {
                    throw new CustomExeption(400, "Invalid URL");
                }
                Console.WriteLine("Intial reportUrl is : " + reportUrl);
                
                Console.WriteLine("Checking if the session has a valid token...");
                // The token check must come before the URL is rewritten, because GetUserToken
                // below supplies the value appended to the URL.
                if (!_sessionManager.HasValidToken())
                {
                    
                    Console.WriteLine("Access token not found in session.");
                    throw new CustomExeption(401, "Access token not found in session.");
                }
                
                var userToken = _sessionManager.GetUserToken();
                Console.WriteLine("User token read from session.");
                
                reportUrl += (reportUrl.Contains('?') ? "&" : "?") + "access=" + userToken;
                Console.WriteLine("Access token added to ReportUrl.");

              
                // Validation runs on the URL with the token already appended, and only absolute
                // http or https URLs pass; relative paths or other schemes give 400.
                bool isValidUrl = Uri.TryCreate(reportUrl, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
                Console.WriteLine("Is valid URL: " + isValidUrl);
                
                if (!isValidUrl)
                {
                    throw new CustomExeption(400, "Invalid URL");
                }


                var uriWithToken = new Uri(reportUrl);
                // Only the scheme, host and path are logged, so the query string that carries the
                // token stays out of the console.
                Console.WriteLine("Final URI: " + uriWithToken.GetLeftPart(UriPartial.Path));

                var queryParameters = HttpUtility.ParseQueryString(uriWithToken.Query);
                Console.WriteLine("Query parameters count: " + queryParameters.Count);
                
                // ParseQueryString URL-decodes values, so this is the decoded form of the "access"
                // parameter in the final URL.
                var access = queryParameters.Get("access");
                Console.WriteLine("Access token read from query.");
                
                // Session storage keeps this value under "tabAuthKey" for the rest of the user's
                // session.
                HttpContext.Session.SetString("tabAuthKey", access);
                Console.WriteLine("Auth key set in session.");


               
                Dictionary<string, object> requestContext = new Dictionary<string, object>();
                Console.WriteLine("Going to generate model...");
                
                // The generator gets the token-bearing URL and an empty request context.
                var model = await modelGenerator.GetModelAsync(reportUrl, requestContext);
                Console.WriteLine("Model generated successfully");
                
                // These three flags stop the designer client from adding, changing or deleting
                // data sources in the loaded report.
                model.DataSourceSettings.AllowAddDataSource = false;
                model.DataSourceSettings.AllowEditDataSource = false;
                model.DataSourceSettings.AllowRemoveDataSource = false;
                Console.WriteLine("DataSource settings updated");
                
                return DesignerModel(model);
            }
            catch (CustomExeption e)
            {
                throw new CustomExeption(e.StatusCode, e.Message);
            }
            catch (Exception)
            {
                throw;
            }
        }        
    }
}

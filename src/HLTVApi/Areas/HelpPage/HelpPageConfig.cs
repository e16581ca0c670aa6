using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace HLTVApi.Areas.HelpPage
{
    /// <summary>
    /// Use this class to customize the Help Page.
    /// For example you can set a custom <see cref="System.Web.Http.Description.IDocumentationProvider"/> to supply the documentation
    /// or you can provide the samples for the requests/responses.
    /// </summary>
    public static class HelpPageConfig
    {
        /// <summary>
        /// Wires the help page to the XML documentation and replaces BSON samples with plain text.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This is a place where lots of configuration needs to go in the future.")]
        public static void Register(HttpConfiguration config)
        {
            // HttpContext.Current is only set while ASP.NET is handling the application. Called
            // outside it, this line throws NullReferenceException.
            config.SetDocumentationProvider(new XmlDocumentationProvider(HttpContext.Current.Server.MapPath("~/App_Data/Documentation.xml")));

            //// Use a preset object directly as the sample for all actions that support a media
            //// type, regardless of the body parameter or return type. The lines below avoid display of binary content.
            //// The BsonMediaTypeFormatter (if available) is not used to serialize the TextSample object.
            config.SetSampleForMediaType(
                new TextSample("Binary JSON content. See http://bsonspec.org for details."), 
                new MediaTypeHeaderValue("application/bson"));
        }
    }
}

/*
 * Builds a readable, URI-safe identifier for a Web API action description from its HTTP method,
 * its route path and the key names of its query string. The path and query are split at the first
 * '?', and each part is flattened into plain text.
 */
using System.Text;
using System.Web;
using System.Web.Http.Description;

namespace HLTVApi.Areas.HelpPage
{
    public static class ApiDescriptionExtensions
    {
        /// <summary>
        /// Generates an URI-friendly ID for the <see cref="ApiDescription"/>. E.g. "Get-Values-Id_Value_Name".
        /// </summary>
        /// <param name="description">The <see cref="ApiDescription"/>.</param>
        /// <returns>The ID as a string.</returns>
        public static string GetFriendlyId(this ApiDescription description)
        {
            string path = description.RelativePath;
            string[] urlParts = path.Split('?');
            string localPath = urlParts[0];
            string queryKeyString = null;
            if (urlParts.Length > 1)
            {
                string query = urlParts[1];
                // Only the query keys are kept, joined with "_", so placeholder values such as
                // "{name}" never reach the ID.
                string[] queryKeys = HttpUtility.ParseQueryString(query).AllKeys;
                queryKeyString = string.Join("_", queryKeys);
            }

            StringBuilder friendlyPath = new StringBuilder();
            friendlyPath.AppendFormat("{0}-{1}",
                description.HttpMethod.Method,
                localPath.Replace("/", "-").Replace("{", string.Empty).Replace("}", string.Empty));
            if (queryKeyString != null)
            {
                // Dots in key names become hyphens: "api/Values/{id}?name={name}&x.y={v}" with GET
                // gives "GET-api-Values-id_name_x-y".
                friendlyPath.AppendFormat("_{0}", queryKeyString.Replace('.', '-'));
            }

            return friendlyPath.ToString();
        }
    }
}

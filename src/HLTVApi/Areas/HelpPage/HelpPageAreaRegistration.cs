/*
 * Registers the HelpPage MVC area, routing "Help/{action}/{apiId}" to the Help controller, with
 * Index as the default action.
 */
using System.Web.Http;
using System.Web.Mvc;

namespace HLTVApi.Areas.HelpPage
{
    public class HelpPageAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "HelpPage";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "HelpPage_Default",
                "Help/{action}/{apiId}",
                new { controller = "Help", action = "Index", apiId = UrlParameter.Optional });

            // Help-page configuration runs during area registration and is applied to the global
            // Web API configuration.
            HelpPageConfig.Register(GlobalConfiguration.Configuration);
        }
    }
}

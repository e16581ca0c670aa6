using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc.ActionConstraints;

namespace HLTVAPI1.Controllers
{
    /// <summary>
    /// Chooses between two actions that share one route, as overload selection did: the action
    /// marked with this attribute answers when the query carries every parameter it takes beyond
    /// the route's, and the plain overload answers otherwise.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class QueryOverloadAttribute : Attribute, IActionConstraint
    {
        public int Order => 0;

        public bool Accept(ActionConstraintContext context)
        {
            var routeValues = context.RouteContext.RouteData.Values;
            var query = context.RouteContext.HttpContext.Request.Query;
            return context.CurrentCandidate.Action.Parameters.All(x => routeValues.ContainsKey(x.Name) || query.ContainsKey(x.Name));
        }
    }
}

// Stand-in for the statistics site that the service reads, which these machines can't reach.
// It renders every page that the service's controllers download from its own data file
// (data.json beside it, or the file given with --data=PATH), with the markup that their XPath
// selectors and regular expressions read; it serves no stored pages. Ids are looked up and slugs
// are taken as they come; offset= pages the events archive and the results, and event= selects
// that event's player rows. The other filter parameters (startDate, endDate, matchType, maps,
// rankingFilter) are accepted and not applied; on a player's stats pages startDate and endDate
// must be dates, else the page answers 400, as for any parameter that doesn't bind.
// Start: dotnet run --project stubs/StatsSite -- --urls http://127.0.0.1:5001
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace HLTVAPI1.StatsSite
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var pages = new Pages(World.Load(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json")));
            var app = builder.Build();

            // The service joins the match page's stats link to the site with one "/" too many.
            app.Use((context, next) =>
            {
                context.Request.Path = new PathString(context.Request.Path.Value.Replace("//", "/"));
                return next();
            });
            app.UseRouting();

            app.MapGet("/events", () => Html(pages.Events()));
            app.MapGet("/events/archive", (int? offset) => Html(pages.Archive(offset ?? 0)));
            app.MapGet("/events/{id:int}/{slug}", (int id) => Html(pages.Event(id)));
            app.MapGet("/stats/players", (int? @event) => Html(pages.PlayerRatings(@event)));
            app.MapGet("/player/{id:int}/{nick}", (int id) => Html(pages.Player(id)));
            app.MapGet("/stats/players/{id:int}/{nick}", (int id, DateTime? startDate, DateTime? endDate) => Html(pages.PlayerSummary(id)));
            app.MapGet("/stats/players/individual/{id:int}/{nick}", (int id, DateTime? startDate, DateTime? endDate) => Html(pages.PlayerIndividual(id)));
            app.MapGet("/matches", () => Html(pages.Matches()));
            app.MapGet("/results", (int? offset) => Html(pages.Results(offset ?? 0)));
            app.MapGet("/matches/{id:int}/{slug}", (int id) => Html(pages.Match(id)));
            app.MapGet("/stats/matches/{id:int}/{slug}", (int id) => Html(pages.MatchStats(id)));
            app.MapGet("/stats/teams", () => Html(pages.Teams()));
            app.MapGet("/team/{id:int}/{slug}", (int id) => Html(pages.Team(id)));
            app.MapGet("/stats/teams/{id:int}/{name}", (int id) => Html(pages.TeamTotals(id)));
            app.MapGet("/stats/teams/maps/{id:int}/{name}", (int id) => Html(pages.TeamMaps(id)));
            app.MapGet("/stats/teams/matches/{id:int}/{name}", (int id) => Html(pages.TeamResults(id)));
            app.MapGet("/ranking/teams/{year:int}/{month}/{day:int}", (int year, string month, int day) => Html(pages.Ranking(year, month, day)));
            return app;
        }

        private static IResult Html(string page) => page == null ? Results.NotFound() : Results.Content(page, "text/html; charset=utf-8");
    }
}

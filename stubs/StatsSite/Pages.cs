// Part of the stand-in for the statistics site (see Program.cs): renders each page from the world,
// with the markup that the service's controllers read. Each table row stands on its own line, as
// the controllers' regular expressions don't cross lines. A lookup that fails gives null (404).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static System.FormattableString;

namespace HLTVAPI1.StatsSite
{
    public class Pages
    {
        private static readonly CultureInfo Dollars = new CultureInfo("en-US");
        private readonly World world;

        public Pages(World world)
        {
            this.world = world;
        }

        private static string Page(string body) => $"<!DOCTYPE html>\n<html>\n<head><title>Statistics</title></head>\n<body>\n{body}\n</body>\n</html>\n";

        private static string Lines<T>(IEnumerable<T> items, Func<T, string> line) => string.Join("\n", items.Select(line));

        private static long Unix(DateTime date) => (long)(date - new DateTime(1970, 1, 1)).TotalMilliseconds;

        private static string Signed(int value) => value.ToString("+0;-0;0", CultureInfo.InvariantCulture);

        private static string Money(int value) => value.ToString("C0", Dollars);

        private static string Kd(int kills, int deaths) => Invariant($"{(double)kills / deaths:0.00}");

        private static string EventLink(Event x, string linkClass) =>
            $"<a href=\"/events/{x.Id}/{World.Slug(x.Name)}\" class=\"{linkClass}\"><div class=\"text-ellipsis\">{x.Name}</div></a>";

        public string Events()
        {
            string links(string status, string linkClass) => Lines(world.Events.Where(x => x.Status == status), x => EventLink(x, linkClass));
            return Page($"<div class=\"ongoing-event-holder\">\n{links("ongoing", "a-reset ongoing-event")}\n</div>\n"
                + $"<div class=\"big-events\">\n{links("big", "a-reset standard-box big-event")}\n</div>\n"
                + $"<div class=\"events-month\">\n{links("upcoming", "a-reset small-event standard-box")}\n</div>");
        }

        public string Archive(int offset)
        {
            var page = world.Events.Where(x => x.Status == "archived").OrderByDescending(x => x.Id).Skip(offset).Take(50);
            return Page($"<div class=\"events-archive\">\n{Lines(page, x => EventLink(x, "a-reset small-event standard-box"))}\n</div>");
        }

        public string Event(int id)
        {
            var e = world.FindEvent(id);
            if (e == null)
                return null;
            var dates = Invariant($"<td class=\"eventdate\"><span class=\"\" data-time-format=\"MMM do\" data-unix=\"{Unix(e.StartDate)}\">{e.StartDate:MMM d}</span><span> - </span><span class=\"\" data-time-format=\"MMM do yyy\" data-unix=\"{Unix(e.EndDate)}\">{e.EndDate:MMM d yyyy}</span></td>");
            return Page($"<h1 class=\"event-hub-title\">{e.Name}</h1>\n<table class=\"info table\">\n<tr>{dates}"
                + $"<td class=\"prizepool text-ellipsis\">{Money(e.PrizePool)}</td><td class=\"teamsNumber\">{e.Teams.Length}</td>"
                + $"<td class=\"location gtSmartphone-only\"><div class=\"flag-align\"><span class=\"text-ellipsis\">{e.Location}</span></div></td></tr>\n</table>\n"
                + $"<table class=\"formats table\">\n{Lines(e.Formats, x => $"<tr><td class=\"format-header\">{x.Name}</td><td class=\"format-data\">{x.Process}</td></tr>")}\n</table>\n"
                + $"<div class=\"map-pool standard-box padding flex-margin\">\n{Lines(e.MapPool, x => $"<div class=\"map-pool-map-holder\"><div class=\"map-pool-map-name\">{x}</div></div>")}\n</div>\n"
                + $"<div class=\"placements\">\n{Lines(e.Prizes.Select((x, i) => (x, i)), x => $"<div class=\"placement\"><div class=\"placement-position\">#{x.i + 1}</div><div class=\"prizeMoney\">{Money(x.x)}</div></div>")}\n</div>\n"
                + $"<div class=\"teams-attending grid\">\n{Lines(e.Teams, x => $"<div class=\"team-box\"><div class=\"team-name\"><div class=\"text\">{world.FindTeam(x).Name}</div></div></div>")}\n</div>");
        }

        public string PlayerRatings(int? eventId)
        {
            var rows = eventId == null
                ? world.Players.OrderByDescending(x => x.Rating).Select(x => new EventRow(x.Id, x.Maps, x.Kills, x.Deaths, x.Rating))
                : world.FindEvent(eventId.Value)?.Stats ?? new EventRow[0];
            return Page("<table class=\"stats-table player-ratings-table\">\n<thead><tr><th>Player</th><th>Team</th><th>Maps</th><th>K/D</th><th>K-D diff</th><th>Rating</th></tr></thead>\n<tbody>\n"
                + Lines(rows, x =>
                {
                    var player = world.FindPlayer(x.PlayerId);
                    var team = world.FindTeam(player.TeamId);
                    return Invariant($"<tr><td class=\"playerCol \"><a href=\"/stats/players/{player.Id}/{player.Nick}\">{player.Nick}</a></td><td class=\"teamCol\"><a href=\"/stats/teams/{team.Id}/{Uri.EscapeDataString(team.Name)}\">{team.Name}</a></td>")
                        + Invariant($"<td class=\"statsDetail\">{x.Maps}</td><td class=\"statsDetail\">{Kd(x.Kills, x.Deaths)}</td><td class=\"kdDiffCol\">{Signed(x.Kills - x.Deaths)}</td><td class=\"ratingCol\">{x.Rating:0.00}</td></tr>");
                })
                + "\n</tbody>\n</table>");
        }

        public string Player(int id)
        {
            var p = world.FindPlayer(id);
            if (p == null)
                return null;
            var team = world.FindTeam(p.TeamId);
            var social = new[] { p.Twitch, p.Twitter, p.Facebook }.Where(x => x != null);
            return Page($"<div class=\"playerRealname\"><img class=\"flag\" src=\"/img/flags/{World.Slug(p.Country)}.gif\" title=\"{p.Country}\"> {(p.FirstName + " " + p.LastName).Trim()}</div>\n"
                + $"<div class=\"playerTeam\"><span class=\"listLeft\">Current team</span><a href=\"/team/{team.Id}/{World.Slug(team.Name)}\"> {team.Name}</a></div>\n"
                + $"<div class=\"playerAge\"><span class=\"listLeft\">Age</span><span class=\"listRight\">{p.Age} years</span></div>\n"
                + $"<div class=\"playerSocial\">{string.Concat(social.Select(x => $"<a href=\"{x}\" target=\"_blank\"></a>"))}</div>");
        }

        public string PlayerSummary(int id)
        {
            var p = world.FindPlayer(id);
            if (p == null)
                return null;
            string breakdown(string name, string value) =>
                $"<div class=\"summaryStatBreakdown summary-box\"><div class=\"summaryStatBreakdownSubHeader\">{name}</div><div class=\"summaryStatBreakdownDataValue\">{value}</div></div>";
            return Page($"<div class=\"summaryStatBreakdownRow\">\n{breakdown("Rating 2.0", Invariant($"{p.Rating:0.00}"))}\n</div>\n"
                + $"<div class=\"summaryStatBreakdownRow\">\n{breakdown("ADR", Invariant($"{p.Adr:0.0}"))}\n{breakdown("KAST", Invariant($"{p.Kast:0.0}%"))}\n</div>");
        }

        public string PlayerIndividual(int id)
        {
            var p = world.FindPlayer(id);
            if (p == null)
                return null;
            var figures = new List<(string, string)>
            {
                ("Kills", p.Kills.ToString()), ("Deaths", p.Deaths.ToString()), ("K - D diff.", Signed(p.Kills - p.Deaths)),
                ("Opening kill ratio", Invariant($"{p.OpeningKillRatio:0.00}")), ("Opening kill rating", Invariant($"{p.OpeningKillRating:0.00}")),
            };
            figures.AddRange(p.Rounds.Select((x, i) => ($"{i} kill rounds", x.ToString())));
            return Page($"<div class=\"statistics\">\n{Lines(figures, x => $"<div class=\"stats-row\"><span>{x.Item1}</span><span>{x.Item2}</span></div>")}\n</div>");
        }

        private string MatchLink(Match m) =>
            $"<a href=\"/matches/{m.Id}/{world.MatchSlug(m)}\" class=\"a-reset\"><div class=\"line-align\">{world.FindTeam(m.TeamA).Name}</div><div class=\"line-align\">{world.FindTeam(m.TeamB).Name}</div></a>";

        public string Matches()
        {
            return Page($"<div class=\"live-matches\">\n{Lines(world.Matches.Where(x => x.Status == "Live"), x => $"<div class=\"live-match\">{MatchLink(x)}</div>")}\n</div>\n"
                + $"<div class=\"upcoming-matches\">\n{Lines(world.Matches.Where(x => x.Status == "Upcoming").OrderBy(x => x.Date), x => $"<div class=\"upcoming-match standard-box\">{MatchLink(x)}</div>")}\n</div>");
        }

        public string Results(int offset)
        {
            var page = world.Matches.Where(x => x.Status == "Over").OrderByDescending(x => x.Date).Skip(offset).Take(100);
            return Page($"<div class=\"results-all\">\n{Lines(page, x => $"<div class=\"result-con\">{MatchLink(x)}</div>")}\n</div>");
        }

        public string Match(int id)
        {
            var m = world.FindMatch(id);
            if (m == null)
                return null;
            var teams = new[] { world.FindTeam(m.TeamA), world.FindTeam(m.TeamB) };
            var mapsWon = new[] { m.Maps.Count(x => x.ScoreA > x.ScoreB), m.Maps.Count(x => x.ScoreB > x.ScoreA) };
            string team(int i) => $"<team><div class=\"team{i + 1}-gradient\"><a href=\"/team/{teams[i].Id}/{World.Slug(teams[i].Name)}\"><img class=\"team{i + 1} \" src=\"/img/logo/{teams[i].Id}.png\" title=\"{teams[i].Country}\"><div class=\"teamName\">{teams[i].Name}</div></a>"
                + (m.Status == "Over" ? $"<div class=\"{(mapsWon[i] > mapsWon[1 - i] ? "won" : "lost")}\">{mapsWon[i]}</div>" : "") + "</div></team>";
            var countdown = m.Status == "Live" ? "LIVE" : m.Status == "Over" ? "Match over" : Invariant($"{m.Date:yyyy-MM-dd HH:mm}");
            var h2h = new[] { m.HeadToHead.Count(x => x.ScoreA > x.ScoreB), m.HeadToHead.Count(x => x.ScoreA == x.ScoreB), m.HeadToHead.Count(x => x.ScoreA < x.ScoreB) };
            var columns = new[] { teams[0].Name, "Draws", teams[1].Name };
            var body = $"<div class=\"standard-box teamsBox\">\n{team(0)}\n"
                + Invariant($"<div class=\"timeAndEvent\"><div class=\"time\" data-unix=\"{Unix(m.Date)}\">{m.Date:HH:mm}</div><div class=\"event text-ellipsis\">{world.FindEvent(m.EventId).Name}</div><div class=\"countdown\">{countdown}</div></div>\n")
                + $"{team(1)}\n</div>\n<div class=\"maps\">\n"
                + Lines(m.Maps, x => $"<div class=\"mapholder\"><div class=\"mapname\">{x.Name}</div>"
                    + (x.ScoreA == null ? "" : $"<div class=\"results\"><div class=\"results-team-score\">{x.ScoreA}</div><div class=\"results-team-score\">{x.ScoreB}</div></div>") + "</div>")
                + $"\n</div>\n<div class=\"standard-box veto-box\"><div class=\"padding\">Best of {m.Maps.Length}</div></div>\n"
                + string.Concat(Enumerable.Repeat("<div class=\"standard-box veto-box\"></div>\n", 3))
                + (m.Veto == null ? "" : $"<div class=\"standard-box veto-box\"><div class=\"padding\">{m.Veto}</div></div>\n")
                + (m.Stats == null ? "" : $"<div class=\"small-padding stats-detailed-stats\"><a href=\"/stats/matches/{m.Id}/{world.MatchSlug(m)}\">Detailed stats</a></div>\n")
                + (m.Streams.Length == 0 ? "" : $"<div class=\"streams\">\n{Lines(m.Streams, x => $"<div class=\"stream-box\"><div class=\"stream-box-embed\" data-stream-embed=\"{x}\"></div></div>")}\n</div>\n")
                + $"<div class=\"lineups\">\n{Lines(teams, t => $"<div class=\"players\">{string.Concat(world.Lineup(t.Id).Select(x => $"<div class=\"text-ellipsis\">{x.Nick}</div>"))}</div>")}\n</div>\n"
                + $"<div class=\"standard-box head-to-head\">{string.Concat(h2h.Select((x, i) => $"<div class=\"flexbox-column flexbox-center grow\"><div class=\"bold\">{x}</div><div>{columns[i]}</div></div>"))}</div>\n"
                + "<div class=\"head-to-head-listing\">\n<table>\n"
                + Lines(m.HeadToHead, x => Invariant($"<tr class=\"row nowrap  \"><td class=\"date\"><span data-unix=\"{Unix(x.Date)}\">{x.Date:dd/MM/yy}</span></td><td class=\"event text-ellipsis  \" title=\"{world.FindEvent(x.EventId).Name}\"></td>")
                    + $"<td class=\"map \"><div class=\"dynamic-map-name-full\">{x.Name}</div></td><td class=\"result\"><span>{x.ScoreA}</span> - <span>{x.ScoreB}</span></td></tr>")
                + "\n</table>\n</div>";
            return Page(body);
        }

        public string MatchStats(int id)
        {
            var m = world.FindMatch(id);
            if (m?.Stats == null)
                return null;
            var s = m.Stats;
            string row(string name, FormattableString values) => $"<div class=\"match-info-row\"><div class=\"right\">{Invariant(values)}</div><div class=\"bold\">{name}</div></div>";
            string table(int teamId) => $"<table class=\"stats-table\">\n<thead><tr><th class=\"st-player\">{world.FindTeam(teamId).Name}</th></tr></thead>\n<tbody>\n"
                + Lines(s.Players.Select(x => (x, player: world.FindPlayer(x.PlayerId))).Where(r => r.player.TeamId == teamId), r =>
                    $"<tr><td class=\"st-player\"><a href=\"/stats/players/{r.player.Id}/{r.player.Nick}\">{r.player.Nick}</a></td>"
                    + Invariant($"<td class=\"st-kills\">{r.x.Kills} ({r.x.Headshots})</td><td class=\"st-assists\">{r.x.Assists} ({r.x.FlashAssists})</td><td class=\"st-deaths\">{r.x.Deaths}</td>")
                    + Invariant($"<td class=\"st-kdratio\">{r.x.Kast:0.0}%</td><td class=\"st-adr\">{r.x.Adr:0.0}</td><td class=\"st-fkdiff\">{Signed(r.x.FkDiff)}</td><td class=\"st-rating\">{r.x.Rating:0.00}</td></tr>"))
                + "\n</tbody>\n</table>";
            return Page($"<div class=\"match-info-box-con\">\n{row("Team rating", $"{s.RatingA:0.00}:{s.RatingB:0.00}")}\n{row("First kills", $"{s.FirstKillsA}:{s.FirstKillsB}")}\n{row("Clutches won", $"{s.ClutchesA}:{s.ClutchesB}")}\n</div>\n"
                + $"{table(m.TeamA)}\n{table(m.TeamB)}");
        }

        public string Teams()
        {
            return Page("<table class=\"stats-table player-ratings-table\">\n<tbody>\n"
                + Lines(world.Teams, x => $"<tr><td class=\"teamCol-teams-overview\"><img class=\"logo\" src=\"/img/logo/{x.Id}.png\"><a href=\"/stats/teams/{x.Id}/{Uri.EscapeDataString(x.Name)}\">{x.Name}</a></td>"
                    + $"<td class=\"statsDetail\">{x.Totals.MapsPlayed}</td><td class=\"statsDetail\">{Kd(x.Totals.Kills, x.Totals.Deaths)}</td></tr>")
                + "\n</tbody>\n</table>");
        }

        public string Team(int id)
        {
            var t = world.FindTeam(id);
            if (t == null)
                return null;
            var lineup = world.Lineup(id);
            return Page($"<div class=\"profile-team-name text-ellipsis\">{t.Name}</div>\n<div class=\"team-country text-ellipsis\"><img class=\"flag\" src=\"/img/flags/{World.Slug(t.Country)}.gif\"> {t.Country}</div>\n"
                + (t.WorldRanking == null ? "" : $"<div class=\"profile-team-stat\"><b>World ranking</b><span class=\"right\"><a href=\"/ranking/teams\">#{t.WorldRanking}</a></span></div>\n")
                + $"<div class=\"profile-team-stat\"><b>Weeks in top30 for core</b><span class=\"right\">{t.WeeksInTop30}</span></div>\n"
                + Invariant($"<div class=\"profile-team-stat\"><b>Average player age</b><span class=\"right\">{lineup.Average(x => x.Age):0.0}</span></div>\n")
                + (t.Twitter == null ? "" : $"<a href=\"https://twitter.com/{t.Twitter}\" class=\"twitter\"></a>\n")
                + (t.Facebook == null ? "" : $"<a href=\"https://www.facebook.com/{t.Facebook}\" class=\"facebook\"></a>\n")
                + $"<div class=\"trophySection\">{string.Concat(t.Trophies.Select(x => $"<span class=\"trophyDescription\" title=\"{x}\"></span>"))}</div>\n"
                + $"<div class=\"bodyshot-team\">\n{Lines(lineup, x => $"<a href=\"/player/{x.Id}/{x.Nick}\" class=\"col-custom\" title=\"{x.Nick}\"><div class=\"playerFlagName\">{x.Nick}</div></a>")}\n</div>");
        }

        public string TeamTotals(int id)
        {
            var t = world.FindTeam(id)?.Totals;
            if (t == null)
                return null;
            string box(string value, string label) => $"<div class=\"col standard-box big-padding\">\n  <div class=\"large-strong\">{value}</div>\n  <div class=\"small-label-below\">{label}</div>\n</div>";
            return Page($"<div class=\"stats-section\">\n{box(t.MapsPlayed.ToString(), "Maps played")}\n{box($"{t.Wins} / {t.Draws} / {t.Losses}", "Wins / draws / losses")}\n"
                + $"{box(t.Kills.ToString(), "Total kills")}\n{box(t.Deaths.ToString(), "Total deaths")}\n{box(t.RoundsPlayed.ToString(), "Rounds played")}\n{box(Kd(t.Kills, t.Deaths), "K/D Ratio")}\n</div>");
        }

        public string TeamMaps(int id)
        {
            var t = world.FindTeam(id);
            if (t == null)
                return null;
            return Page(Lines(t.Maps, x => $"<div class=\"map-stats\">\n<div class=\"map-pool-map-holder\"><img alt=\"{x.Name}\" src=\"/img/static/maps/{x.Code}.png\" class=\"map-pool-map\" title=\"{x.Name}\"></div>\n"
                + $"<div class=\"stats-row\"><span class=\"strong\">Wins / draws / losses</span><span>{x.Wins} / {x.Draws} / {x.Losses}</span></div>\n"
                + Invariant($"<div class=\"stats-row\"><span class=\"strong\">Win rate</span><span class=\"{(x.Wins >= x.Losses ? "won" : "lost")}\">{100.0 * x.Wins / (x.Wins + x.Draws + x.Losses):0.0}%</span></div>\n")
                + $"<div class=\"stats-row\"><span class=\"strong\">Total rounds</span><span>{x.Rounds}</span></div>\n"
                + Invariant($"<div class=\"stats-row\"><span class=\"strong\">Round win-% after getting first kill</span><span>{x.FirstKillWinRate:0.0}%</span></div>\n")
                + Invariant($"<div class=\"stats-row\"><span class=\"strong\">Round win-% after receiving first death</span><span>{x.FirstDeathWinRate:0.0}%</span></div>\n</div>")));
        }

        public string TeamResults(int id)
        {
            if (world.FindTeam(id) == null)
                return null;
            var rows = world.Matches.Where(x => x.Status == "Over" && (x.TeamA == id || x.TeamB == id)).OrderByDescending(x => x.Date)
                .SelectMany(m => m.Maps.Select(x => (m, map: x.Name, own: m.TeamA == id ? x.ScoreA.Value : x.ScoreB.Value, other: m.TeamA == id ? x.ScoreB.Value : x.ScoreA.Value,
                    opponent: world.FindTeam(m.TeamA == id ? m.TeamB : m.TeamA), e: world.FindEvent(m.EventId))));
            // The table's fourth child node is its tbody, after a line break, the thead and another.
            return Page("<table class=\"stats-table no-sort\">\n<thead><tr><th>Date</th><th>Event</th><th>Opponent</th><th>Map</th><th>Result</th><th>W/L</th></tr></thead>\n<tbody>\n"
                + Lines(rows, x => Invariant($"<tr><td class=\"time\"><a href=\"/matches/{x.m.Id}/{world.MatchSlug(x.m)}\">{x.m.Date:dd/MM/yy}</a></td>")
                    + $"<td><a href=\"/events/{x.e.Id}/{World.Slug(x.e.Name)}\"><img class=\"eventLogo\" src=\"/img/events/{x.e.Id}.png\">{x.e.Name}</a></td>"
                    + $"<td class=\"gtSmartphone-only\"><a href=\"/stats/teams/{x.opponent.Id}/{Uri.EscapeDataString(x.opponent.Name)}\"><img class=\"logo\" src=\"/img/logo/{x.opponent.Id}.png\"><span>{x.opponent.Name}</span></a></td>"
                    + $"<td class=\"statsMapPlayed\"><span>{x.map}</span></td><td><span class=\"statsDetail\">{x.own} - {x.other}</span></td>"
                    + $"<td class=\"text-center {(x.own > x.other ? "match-won" : x.own < x.other ? "match-lost" : "match-tie")}\">{(x.own > x.other ? "W" : x.own < x.other ? "L" : "T")}</td></tr>")
                + "\n</tbody>\n</table>");
        }

        public string Ranking(int year, string month, int day)
        {
            // The ranking is published for Mondays; any other date, or one to come, shows the error box.
            if (!DateTime.TryParseExact($"{year} {month} {day}", "yyyy MMMM d", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                || date.DayOfWeek != DayOfWeek.Monday || date > DateTime.Today)
                return Page("<div class=\"standard-box error-404\"><img src=\"/img/static/error.png\"><div class=\"error-desc\">This ranking has not been published</div></div>");
            return Page($"<div class=\"ranking\">\n" + Lines(world.Ranking.OrderBy(x => world.FindTeam(x.TeamId).WorldRanking), x =>
            {
                var t = world.FindTeam(x.TeamId);
                return $"<div class=\"ranked-team standard-box\">\n<div class=\"ranking-header\"><span class=\"position\">#{t.WorldRanking}</span><div class=\"teamLine sectionTeamPlayers \"><span class=\"name\">{t.Name}</span><span class=\"points\">({x.Points} points)</span></div>"
                    + $"<div class=\"change {(x.Change > 0 ? "positive" : x.Change < 0 ? "negative" : "neutral")}\">{(x.Change == 0 ? "-" : Signed(x.Change))}</div></div>\n"
                    + $"<div class=\"lineup-con\">{string.Concat(world.Lineup(t.Id).Select(p => $"<div class=\"nick\">{p.Nick}</div>"))}</div>\n</div>";
            }) + "\n</div>");
        }
    }
}

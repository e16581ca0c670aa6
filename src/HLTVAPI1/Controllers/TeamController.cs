/*
 * Serves team data for a numeric team id by downloading hltv.org pages through
 * HomeController.GetHTML and picking values out of the raw HTML with regular expressions, and in
 * two places with HtmlAgilityPack. A team id is first turned into the site's name segment by
 * scanning the team stats overview page. That segment then builds the URLs of the team profile,
 * stats, map stats and match history pages, each fetched and parsed by its own helper. The lineup
 * also calls PlayerController once per player, so one request fans out into several page downloads
 * made one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Mvc;
using HLTVAPI1.Models;
using Match = System.Text.RegularExpressions.Match;

namespace HLTVAPI1.Controllers
{
    [ApiController]
    public class TeamController : ControllerBase
    {
        /// <summary>
        /// Looks up the name segment for the id, then delegates to the two-argument overload. When
        /// the id is absent from the overview page, the match fails and an empty segment is passed
        /// on.
        /// </summary>
        [Route("api/Team/{id:int}")]
        [HttpGet]
        public Team Get(int id)
        {
            string url = "https://www.hltv.org/stats/teams";
            string html = HomeController.GetHTML(url);
            string pattern = $"<td class=\\\"teamCol-teams-overview\\\">(.*?)<a href=\\\"/stats/teams/{id}/(.*?)\\\"";

            string nameLink = Regex.Match(html, pattern).Groups[2].ToString();

            return Get(id, nameLink);
        }

        /// <summary>
        /// Builds a full Team from the profile page and three stats pages, each fetched separately.
        /// The lineup is parsed from the profile HTML already in hand, which saves one download
        /// compared with GetStats.
        /// </summary>
        [Route("api/Team/{id:int}")]
        [HttpGet]
        [QueryOverload]
        public Team Get(int id, string nameLink) 
        {
            string url = $"https://www.hltv.org/team/{id}/{nameLink}";
            string html = HomeController.GetHTML(url);
            string pattern = "<div class=\\\"profile-team-name text-ellipsis\\\">(.*?)</div>";

            string name = Regex.Match(html, pattern).Groups[1].ToString();
            pattern = "<div class=\\\"team-country text-ellipsis\\\"><img (.*?)> (.*?)</div>";
            string country = Regex.Match(html, pattern).Groups[2].ToString();
            pattern = "<a href=\\\"/ranking/teams\\\">#(.*?)</a>";
            // An unranked team's profile shows no world ranking, which leaves 0.
            int.TryParse(Regex.Match(html, pattern).Groups[1].ToString(), out int ranking);
            pattern = "<b>Weeks in top30 for core</b><span class=\\\"right\\\">(.*?)</span>";
            int weeks = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            pattern = "<b>Average player age</b><span class=\\\"right\\\">(.*?)</span>";
            // Parsed with the request's culture, which Startup sets to the site's en-US, so the
            // decimal separator on the page matches it.
            double avgAge =  Convert.ToDouble(Regex.Match(html, pattern).Groups[1].ToString());
            // When no such link is on the page, the group is empty and the field holds only the
            // site prefix.
            pattern = "<a href=\\\"https://twitter.com/(.*?)\\\"";
            string twitter = "https://twitter.com/" + Regex.Match(html, pattern).Groups[1].ToString();
            pattern = "<a href=\\\"https://www.facebook.com/(.*?)\\\"";
            string facebook = "https://www.facebook.com/" + Regex.Match(html, pattern).Groups[1].ToString();
            pattern = "<span class=\\\"trophyDescription\\\" title=\\\"(.*?)\\\">";
            // Collects every trophy title in page order, so the array is empty for a team without
            // trophies.
            string[] trophies = Regex.Matches(html, pattern)
                .Cast<Match>()
                .Select(x => x.Groups[1].ToString())
                .ToArray();
            
            Player[] players = ParseLineup(html);
            TeamStats stats = ParseTeamStats(nameLink, id);
            MapStats[] maps = ParseMapsStats(nameLink, id);
            RecentResult[] results = ParseRecentResults(nameLink, id);

            return new Team(name, country, ranking, weeks, avgAge, twitter, facebook, trophies, players, stats, maps, results);
        }

        /// <summary>
        /// Returns the same four parts as the full Team, without the profile fields. Unlike the
        /// two-argument Get, the lineup helper here downloads the profile page itself.
        /// </summary>
        [Route("api/Team/GetStats/{id:int}")]
        [HttpGet]
        public TeamStatistics GetStats(int id) 
        {
            string nameLink = GetNameLink(id);

            Player[] players = ParseLineup(nameLink, id);
            TeamStats stats = ParseTeamStats(nameLink, id);
            MapStats[] maps = ParseMapsStats(nameLink, id);
            RecentResult[] results = ParseRecentResults(nameLink, id);

            return new TeamStatistics(players, stats, maps, results);
        }

        [Route("api/team/GetRanking/{id:int}")]
        [HttpGet]
        public TeamRanking GetRanking(int id) 
        {
            // The name segment doubles as the display name, with encoded spaces turned back into
            // spaces.
            string nameLink = GetNameLink(id);
            
            string name = nameLink.Replace("%20", " ");

            // Steps back to the most recent Monday, or stays on today if it is one; a Thursday
            // goes back three days. The ranking URL uses that date.
            var date = DateTime.Now;
            while (date.DayOfWeek != DayOfWeek.Monday)
            {
                date = date.AddDays(-1);
            }
            // The month is written as its lowercase name, such as "march", and the day is not
            // zero-padded.
            string url = $"https://www.hltv.org/ranking/teams/{date.Year}/{date.ToString("MMMM").ToLower()}/{date.Day}";
            string pattern = "<div class=\\\"standard-box error-404\\\"><img src=\\\"/img/static/error.png\\\">";
            string html = HomeController.GetHTML(url);
            // A 404 box means no ranking is published for this Monday yet, so the previous week's
            // page is used. Only one week back is tried.
            if (Regex.IsMatch(html, pattern))
            {
                date = date.AddDays(-7);
            }
            url = $"https://www.hltv.org/ranking/teams/{date.Year}/{date.ToString("MMMM").ToLower()}/{date.Day}";
            html = HomeController.GetHTML(url);
            int ranking = 0;
            int points = 0;
            int change = 0;
            // The name is escaped, so regex characters in a team name are matched as they are.
            pattern = "<div class=\\\"teamLine sectionTeamPlayers \\\"><span class=\\\"name\\\">" + Regex.Escape(name) + "</span>";
            // The team is looked up in the ranking list only when its name line is on the page;
            // otherwise the profile's world ranking is read instead, and points and change stay 0.
            if (Regex.IsMatch(html, pattern))
            {
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(html);
                pattern = "<span class=\\\"name\\\">" + Regex.Escape(name) + "</span>";
                // Child nodes of every ranked-team block are searched, and the first one whose
                // HTML holds the exact name span is kept as the team's row.
                string team = doc.DocumentNode.SelectNodes("//div[contains(@class, 'ranked-team')]")
                    .Nodes().Where(x => Regex.IsMatch(x.InnerHtml, pattern)).First().InnerHtml;

                // Positions are read as one or two digits and points as up to three, so "#7" gives
                // 7 and "(845 points)" gives 845.
                pattern = "<span class=\"position\">#(\\d{1,2})</span>";
                ranking = Convert.ToInt32(Regex.Match(team, pattern).Groups[1].ToString());
                pattern = "<span class=\\\"points\\\">\\((\\d{1,3}) points\\)</span>";
                points = Convert.ToInt32(Regex.Match(team, pattern).Groups[1].ToString());
                pattern = "<div class=\\\"change(.*?)\\\">(.*?)</div>";
                // The change cell's class varies with direction, so only the inner text is read.
                // A leading sign is accepted, as in "+3" or "-2"; the "-" of an unchanged place
                // leaves 0.
                int.TryParse(Regex.Match(team, pattern).Groups[2].ToString(), out change);
            }
            else
            {
                // The profile URL rebuilds the segment with hyphens in place of spaces, so "Team
                // Name" becomes "Team-Name".
                url = $"https://www.hltv.org/team/{id}/{name.Replace(" ", "-")}";
                html = HomeController.GetHTML(url);
                pattern = "<b>World ranking</b><span class=\\\"right\\\"><a href=\\\"/ranking/teams\\\">#(\\d{1,3})</a>";
                // An unranked team's profile shows no world ranking, which leaves 0.
                int.TryParse(Regex.Match(html, pattern).Groups[1].ToString(), out ranking);
            }
            
            return new TeamRanking(id, name, points, ranking, change);
        }

        /// <summary>
        /// Reads the second group of the first overview row whose link points at this id; the empty
        /// string comes back when no row matches.
        /// </summary>
        private string GetNameLink(int id) 
        {
            string url = "https://www.hltv.org/stats/teams";
            string html = HomeController.GetHTML(url);
            string pattern = $"<td class=\\\"teamCol-teams-overview\\\">(.*?)<a href=\\\"/stats/teams/{id}/(.*?)\\\"";

            return Regex.Match(html, pattern).Groups[2].ToString();
        }

        /// <summary>
        /// Downloads the team profile and parses its lineup; used where the profile HTML is not
        /// already at hand.
        /// </summary>
        private Player[] ParseLineup(string nameLink, int id) 
        {
            string url = $"https://www.hltv.org/team/{id}/{nameLink}";
            string html = HomeController.GetHTML(url);

            return ParseLineup(html);
        }

        /// <summary>
        /// Each player link's first group is the numeric player id; the player records keep the
        /// order of the links on the page.
        /// </summary>
        private Player[] ParseLineup(string html)
        {
            string pattern = "<a href=\\\"/player/(.*?)/(.*?)\\\" class=\\\"col-custom\\\" title=\\\"(.*?)\\\">";
            
            int[] ids = Regex.Matches(html, pattern)
                .Cast<Match>()
                .Select(x => Convert.ToInt32(x.Groups[1].ToString()))
                .ToArray();

            List<Player> players = new List<Player>();
            for (int i = 0; i < ids.Length; i++)
            {
                // One PlayerController call per player, each fetching that player's pages in turn,
                // so a five-player lineup adds five lookups.
                PlayerController pc = new PlayerController();
                players.Add(pc.Get(ids[i]));
            }

            return players.ToArray();
        }

        private TeamStats ParseTeamStats(string nameLink, int id)
        {
            string url = $"https://www.hltv.org/stats/teams/{id}/{nameLink}";
            // All whitespace is stripped, so every pattern below is written without spaces, as in
            // "divclass" and "Mapsplayed".
            string html = HomeController.GetHTML(url).Replace("\n", "");
            html = Regex.Replace(html, @"\s", "");

            string pattern = "<divclass=\\\"large-strong\\\">(.*?)</div><divclass=\\\"small-label-below\\\">Mapsplayed</div>";
            int maps = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());

            // The three numbers come from one "W/D/L" cell; "120/1/80" gives 120 wins, 1 draw and
            // 80 losses.
            pattern = "<divclass=\\\"large-strong\\\">(\\d{0,5})/(\\d{0,5})/(\\d{0,5})</div><divclass=\\\"small-label-below\\\">Wins/draws/losses</div>";
            Match m = Regex.Match(html, pattern);
            int wins = Convert.ToInt32(m.Groups[1].ToString());
            int draws = Convert.ToInt32(m.Groups[2].ToString());
            int losses = Convert.ToInt32(m.Groups[3].ToString());

            pattern = "<divclass=\\\"large-strong\\\">(\\d{0,8})</div><divclass=\\\"small-label-below\\\">Totalkills</div>";
            int kills = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            pattern = "<divclass=\\\"large-strong\\\">(\\d{0,8})</div><divclass=\\\"small-label-below\\\">Totaldeaths</div>";
            int deaths = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            pattern = "<divclass=\\\"large-strong\\\">(\\d{0,8})</div><divclass=\\\"small-label-below\\\">Roundsplayed</div>";
            int roundsPlayed = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            // The ratio pattern takes one digit, a point and two decimals, such as "1.05"; it is
            // parsed with the request's culture.
            pattern = "<divclass=\\\"large-strong\\\">(\\d\\.\\d{2})<\\/div><divclass=\\\"small-label-below\\\">K\\/DRatio<\\/div>";
            double KDR = Convert.ToDouble(Regex.Match(html, pattern).Groups[1].ToString());

            return new TeamStats(maps, wins, draws, losses, kills, deaths, roundsPlayed, KDR);
        }

        /// <summary>
        /// Reads the map pool page as parallel lists, one regex per figure. Entries at the same
        /// index are taken to belong to the same map, in page order, and the result has one
        /// MapStats per map image found.
        /// </summary>
        private MapStats[] ParseMapsStats(string nameLink, int id)
        {
            string url = $"https://www.hltv.org/stats/teams/maps/{id}/{nameLink}";
            string html = HomeController.GetHTML(url);

            string pattern = "<div class=\\\"map-pool-map-holder\\\"><img alt=\\\"(.*?)\\\" src=\\\"/img/static/maps/(.*?).png\\\" class=\\\"map-pool-map\\\" title=\\\"(.*?)\\\">";
            string[] maps = Regex.Matches(html, pattern)
                .Cast<Match>()
                .Select(x => x.Groups[1].ToString())
                .ToArray();

            pattern = "<span class=\\\"strong\\\">Wins / draws / losses</span><span>(.*?) / (.*?) / (.*?)</span>";
            // The match sequence is walked three times, once each for wins, draws and losses.
            IEnumerable<Match> winsDrawsLosses = Regex.Matches(html, pattern)
                .Cast<Match>();
            int[] wins = winsDrawsLosses.Select(x => Convert.ToInt32(x.Groups[1].ToString())).ToArray();
            int[] draws = winsDrawsLosses.Select(x => Convert.ToInt32(x.Groups[2].ToString())).ToArray();
            int[] losses = winsDrawsLosses.Select(x => Convert.ToInt32(x.Groups[3].ToString())).ToArray();
            // The span's class is skipped and only the number before the percent sign is kept, so
            // "56.3%" gives 56.3.
            pattern = "<span class=\\\"strong\\\">Win rate</span><span class=\\\"(.*?)\\\">(.*?)%</span>";
            double[] winRates = Regex.Matches(html, pattern)
                .Cast<Match>()
                .Select(x => Convert.ToDouble(x.Groups[2].ToString()))
                .ToArray();
            pattern = "<span class=\\\"strong\\\">Total rounds</span><span>(.*?)</span>";
            int[] rounds = Regex.Matches(html, pattern)
                .Cast<Match>()
                .Select(x => Convert.ToInt32(x.Groups[1].ToString()))
                .ToArray();
            pattern = "<span class=\\\"strong\\\">Round win-% after getting first kill</span><span>(.*?)%</span>";
            double[] firstKillWin = Regex.Matches(html, pattern)
                .Cast<Match>()
                .Select(x => Convert.ToDouble(x.Groups[1].ToString()))
                .ToArray();
            pattern = "<span class=\\\"strong\\\">Round win-% after receiving first death</span><span>(.*?)%</span>";
            double[] firstDeadWin = Regex.Matches(html, pattern)
                .Cast<Match>()
                .Select(x => Convert.ToDouble(x.Groups[1].ToString()))
                .ToArray();

            MapStats[] mapStats = new MapStats[maps.Length];
            for (int i = 0; i < mapStats.Length; i++)
            {
                mapStats[i] = new MapStats(maps[i], wins[i], draws[i], losses[i], winRates[i], rounds[i], firstKillWin[i], firstDeadWin[i]);
            }

            return mapStats;
        }

        private RecentResult[] ParseRecentResults(string nameLink, int id)
        {
            string url = $"https://www.hltv.org/stats/teams/matches/{id}/{nameLink}";
            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(HomeController.GetHTML(url));
            HtmlNodeCollection nodes = htmlDoc.DocumentNode.Element("html").Element("body").SelectNodes("//table");

            // Child nodes of all tables are flattened and the fourth one is taken as the match
            // table; its rows are the recent matches.
            IEnumerable<HtmlNode> matches = nodes.Nodes().ElementAt(3).Elements("tr");

            // At most 30 rows are turned into results; a shorter table gives a shorter array.
            RecentResult[] recentResults = new RecentResult[matches.Count() > 30 ? 30 : matches.Count()];
            for (int i = 0; i < recentResults.Length; i++)
            {
                string match = matches.ElementAt(i).InnerHtml;

                string pattern = "<td class=\\\"time\\\"><a(.*?)>(.*?)</a></td>";
                // The time cell is read as day/month/two-digit year, and "20" is prefixed to the
                // year, so a cell ending in "/21" gives the year 2021.
                string[] date = Regex.Match(match, pattern).Groups[2].ToString().Split('/');
                DateTime time = new DateTime(Convert.ToInt32("20" + date[2]), Convert.ToInt32(date[1]), Convert.ToInt32(date[0]));
                pattern = "<td class=\\\"gtSmartphone-only\\\">(.*?)<span>(.*?)</span></a></td>";
                string opponent = Regex.Match(match, pattern).Groups[2].ToString();
                // This pattern also catches the first linked cell with an image, which the code
                // treats as the event column; its third group is the event name.
                pattern = "<td><a(.*?)><img(.*?)>(.*?)</a></td>";
                string eventName = Regex.Match(match, pattern).Groups[3].ToString();
                pattern = "<td class=\\\"statsMapPlayed\\\"><span>(.*?)</span></td>";
                string map = Regex.Match(match, pattern).Groups[1].ToString();
                pattern = "<span class=\\\"statsDetail\\\">(.*?)</span>";
                string result = Regex.Match(match, pattern).Groups[1].ToString();
                pattern = "<td class=\\\"text-center(.*?)\\\">(.*?)</td>";
                // The status is the first character of the text-center cell's content.
                char status = Regex.Match(match, pattern).Groups[2].ToString().ToCharArray()[0];

                recentResults[i] = new RecentResult(time, eventName, opponent, map, result, status);
            }

            return recentResults;
        }


    }
}

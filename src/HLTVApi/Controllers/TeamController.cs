using HLTVApi.Models;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Description;
using System.Text.RegularExpressions;


namespace HLTVApi.Controllers
{
    public class TeamController : ApiController
    {
        
        [Route("api/Team/{id:int}")]
        [HttpGet]
        public Team Get(int id)
        {
            string url = "https://www.hltv.org/stats/teams";
            string html = HomeController.GetHTML(url);
            // Finds the overview row whose link starts with "/stats/teams/{id}/". Group 2 is the
            // slug after the ID, used to build every later team URL.
            string pattern = String.Format("<td class=\\\"teamCol-teams-overview\\\">(.*?)<a href=\\\"/stats/teams/{0}/(.*?)\\\"", id);
            string nameLink = Regex.Match(html, pattern).Groups[2].ToString();
            url = String.Format("https://www.hltv.org/team/{0}/{1}", id, nameLink);
            html = HomeController.GetHTML(url);
            pattern = "<div class=\\\"profile-team-name text-ellipsis\\\">(.*?)</div>";
            string name = Regex.Match(html, pattern).Groups[1].ToString();
            pattern = "<div class=\\\"team-country text-ellipsis\\\"><img (.*?)> (.*?)</div>";
            string countryName = Regex.Match(html, pattern).Groups[2].ToString();
            pattern = "<a href=\\\"/ranking/teams\\\">#(.*?)</a>";
            // An unranked team's profile shows no world ranking, which leaves 0.
            int.TryParse(Regex.Match(html, pattern).Groups[1].ToString(), out int worldRanking);
            pattern = "<b>Weeks in top30 for core</b><span class=\\\"right\\\">(.*?)</span>";
            int weeksTop30 = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            pattern = "<b>Average player age</b><span class=\\\"right\\\">(.*?)</span>";
            double averageAge = Convert.ToDouble(Regex.Match(html, pattern).Groups[1].ToString(), CultureInfo.InvariantCulture);
            pattern = "<a href=\\\"https://twitter.com/(.*?)\\\"";
            // When no Twitter link is present, the value is just the bare prefix; the Facebook
            // value below behaves the same way.
            string twitter = "https://twitter.com/" + Regex.Match(html, pattern).Groups[1].ToString();
            pattern = "<a href=\\\"https://www.facebook.com/(.*?)\\\"";
            string facebook = "https://www.facebook.com/" + Regex.Match(html, pattern).Groups[1].ToString();
            pattern = "<span class=\\\"trophyDescription\\\" title=\\\"(.*?)\\\">";
            // Trophy titles are kept in page order, and duplicates are not removed.
            string[] trophies = Regex.Matches(html, pattern).Cast<Match>().Select(x => x.Groups[1].ToString()).ToArray();
            // Parses the lineup from the profile HTML already loaded, rather than fetching it
            // again as GetStats does.
            Player[] lineup = ParseLineup(html);
            // Each of these helpers fetches a separate stats page built from the slug and ID.
            TeamStats stats = ParseTeamStats(nameLink, id);
            MapStats[] mapsStats = ParseMapsStats(nameLink, id);
            RecentResult[] recentResults = ParseRecentResults(nameLink, id);
            return new Team(name, countryName, worldRanking, weeksTop30, averageAge, twitter, facebook, trophies, lineup, stats, mapsStats, recentResults);
        }

        [Route("api/Team/GetStats/{id:int}")]
        [HttpGet]
        public TeamStatistics GetStats(int id)
        {
            string nameLink = GetNameLink(id);
            Player[] lineup = ParseLineup(nameLink, id);
            TeamStats stats = ParseTeamStats(nameLink, id);
            MapStats[] mapsStats = ParseMapsStats(nameLink, id);
            RecentResult[] recentResults = ParseRecentResults(nameLink, id);

            return new TeamStatistics(lineup, stats, mapsStats, recentResults);
        }

        [Route("api/team/GetRanking/{id:int}")]
        [HttpGet]
        public TeamRanking GetRanking(int id)
        {
            string nameLink = GetNameLink(id);
            // "%20" in the slug becomes a space, so the result can be matched against the
            // displayed name on the ranking page.
            string nameWithSpaces = nameLink.Replace("%20", " ");
            DateTime dateTime = DateTime.Now;
            // Ranking URLs are dated by Monday, so this steps back to the latest Monday, counting
            // today. A Thursday steps back three days, and a Monday stays unchanged.
            while (dateTime.DayOfWeek != DayOfWeek.Monday)
                dateTime = dateTime.AddDays(-1);

            // The month is the English name from ToString("MMMM"), lowercased. The day is not
            // zero-padded, e.g. .../{year}/{month name}/5.
            string url = "https://www.hltv.org/ranking/teams/" + dateTime.Year + "/" + dateTime.ToString("MMMM", CultureInfo.InvariantCulture).ToLower() + "/" + dateTime.Day;
            string pattern = "<div class=\\\"standard-box error-404\\\"><img src=\\\"/img/static/error.png\\\">";
            string html = HomeController.GetHTML(url);
            // If the page shows the error-404 box, the date moves back one week. Only one step
            // back is tried, and the second page is used without checking it again.
            if(Regex.IsMatch(html, pattern))
            {
                dateTime = dateTime.AddDays(-7);
            }
            url = "https://www.hltv.org/ranking/teams/" + dateTime.Year + "/" + dateTime.ToString("MMMM", CultureInfo.InvariantCulture).ToLower() + "/" + dateTime.Day;
            html = HomeController.GetHTML(url);
            int worldRanking = 0, points = 0, change = 0;
            // Regex.Escape makes the team name match literally, so characters such as '.' or '+'
            // in a name don't act as regex syntax. This test decides whether the team appears on
            // that week's ranking.
            pattern = "<div class=\\\"teamLine sectionTeamPlayers \\\"><span class=\\\"name\\\">" + Regex.Escape(nameWithSpaces) + "</span>";
            if (Regex.IsMatch(html, pattern))
            {
                HtmlDocument htmlDoc = new HtmlDocument();
                htmlDoc.LoadHtml(html);
                pattern = "<span class=\\\"name\\\">" + Regex.Escape(nameWithSpaces) + "</span>";
                // Takes the child nodes of every "ranked-team" div and keeps the first one whose
                // inner HTML contains the team's name span. The remaining patterns run on that
                // fragment only.
                string line = htmlDoc.DocumentNode.SelectNodes("//div[contains(@class, 'ranked-team')]").Nodes().Where(x => Regex.IsMatch(x.InnerHtml, pattern)).First().InnerHtml;
                // The position accepts one or two digits, and the points below accept up to three.
                pattern = @"<span class=""position"">#(\d{1,2})</span>";
                worldRanking = Convert.ToInt32(Regex.Match(line, pattern).Groups[1].ToString());
                pattern = @"<span class=\""points\"">\((\d{1,3}) points\)</span>";
                points = Convert.ToInt32(Regex.Match(line, pattern).Groups[1].ToString());
                // Group 1 captures the class suffix after "change", and group 2 captures the
                // displayed change text.
                pattern = "<div class=\\\"change(.*?)\\\">(.*?)</div>";
                // The change text is parsed as a signed integer, so "+3" and "-2" are both
                // accepted; the "-" of an unchanged position leaves 0.
                int.TryParse(Regex.Match(line, pattern).Groups[2].ToString(), out change);
            }
            else
            {
                // Fallback for a team missing from that week's ranking. The world ranking is read
                // from the team profile, with spaces turned back into hyphens for the URL, and
                // points and change stay 0.
                url = String.Format("https://www.hltv.org/team/{0}/{1}", id, nameWithSpaces.Replace(" ", "-"));
                html = HomeController.GetHTML(url);
                pattern = @"<b>World ranking</b><span class=\""right\""><a href=\""/ranking/teams\"">#(\d{1,3})</a>";
                // A profile without a world ranking leaves 0.
                int.TryParse(Regex.Match(html, pattern).Groups[1].ToString(), out worldRanking);
            }
            return new TeamRanking(id, nameWithSpaces, points, worldRanking, change);
        }

        /// <summary>
        /// Repeats the overview-table lookup from Get. An unknown ID yields an empty slug, so later
        /// URLs end in "/".
        /// </summary>
        private string GetNameLink(int id)
        {
            string url = "https://www.hltv.org/stats/teams";
            string html = HomeController.GetHTML(url);
            string pattern = String.Format("<td class=\\\"teamCol-teams-overview\\\">(.*?)<a href=\\\"/stats/teams/{0}/(.*?)\\\"", id);
            return Regex.Match(html, pattern).Groups[2].ToString();
        }

        private Player[] ParseLineup(string nameLink, int id)
        {
            string url = String.Format("https://www.hltv.org/team/{0}/{1}", id, nameLink);
            string html = HomeController.GetHTML(url);
            return ParseLineup(html);
        }

        /// <summary>
        /// Group 1 of each player link is the numeric player ID. Players are returned in page
        /// order, each built by a fresh PlayerController.
        /// </summary>
        private Player[] ParseLineup(string html) {
            string pattern = "<a href=\\\"/player/(.*?)/(.*?)\\\" class=\\\"col-custom\\\" title=\\\"(.*?)\\\">";
            int[] playersIds = Regex.Matches(html, pattern).Cast<Match>().Select(x => Convert.ToInt32(x.Groups[1].ToString())).ToArray();
            var lineup = new List<Player>();
            for (int i = 0; i < playersIds.Length; i++)
            {
                PlayerController playerController = new PlayerController();
                lineup.Add(playerController.Get(playersIds[i]));
            }
            return lineup.ToArray();
        }

        private TeamStats ParseTeamStats(string nameLink, int id)
        {
            string url = String.Format("https://www.hltv.org/stats/teams/{0}/{1}", id, nameLink);
            // Every whitespace character is stripped, which is why these patterns read "divclass"
            // and "Mapsplayed". For example, <div class="large-strong">42</div> becomes
            // <divclass="large-strong">42</div>.
            string html = HomeController.GetHTML(url).Replace("\n", "");
            html = Regex.Replace(html, @"\s", "");

            string pattern = @"<divclass=\""large-strong\"">(.*?)</div><divclass=\""small-label-below\"">Mapsplayed</div>";
            int mapsPlayed = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());

            // A value such as "120/5/80" gives 120 wins, 5 draws and 80 losses.
            pattern = @"<divclass=\""large-strong\"">(\d{0,5})/(\d{0,5})/(\d{0,5})</div><divclass=\""small-label-below\"">Wins/draws/losses</div>";
            Match match = Regex.Match(html, pattern);
            int wins = Convert.ToInt32(match.Groups[1].ToString());
            int draws = Convert.ToInt32(match.Groups[2].ToString());
            int losses = Convert.ToInt32(match.Groups[3].ToString());

            pattern = @"<divclass=\""large-strong\"">(\d{0,8})</div><divclass=\""small-label-below\"">Totalkills</div>";
            int kills = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());

            pattern = @"<divclass=\""large-strong\"">(\d{0,8})</div><divclass=\""small-label-below\"">Totaldeaths</div>";
            int deaths = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());

            pattern = @"<divclass=\""large-strong\"">(\d{0,8})</div><divclass=\""small-label-below\"">Roundsplayed</div>";
            int roundsPlayed = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());

            // The K/D ratio must be one digit, a dot and two digits, e.g. "1.05". The invariant
            // culture makes the dot the decimal separator whatever the server locale is.
            pattern = @"<divclass=\""large-strong\"">(\d\.\d{2})<\/div><divclass=\""small-label-below\"">K\/DRatio<\/div>";
            double kd = Convert.ToDouble(Regex.Match(html, pattern).Groups[1].ToString(), CultureInfo.InvariantCulture);

            return new TeamStats(mapsPlayed, wins, draws, losses, kills, deaths, roundsPlayed, kd);
        }

        private MapStats[] ParseMapsStats(string nameLink, int id) {

            string url = String.Format("https://www.hltv.org/stats/teams/maps/{0}/{1}", id, nameLink);
            string html = HomeController.GetHTML(url);

            // Map names come from each map image's alt attribute, in page order.
            string pattern = @"<div class=\""map-pool-map-holder\""><img alt=\""(.*?)\"" src=\""/img/static/maps/(.*?).png\"" class=\""map-pool-map\"" title=\""(.*?)\"">";
            string[] mapNames = Regex.Matches(html, pattern).Cast<Match>().Select(x => x.Groups[1].ToString()).ToArray();

            pattern = @"<span class=\""strong\"">Wins / draws / losses</span><span>(.*?) / (.*?) / (.*?)</span>";
            var matches = Regex.Matches(html, pattern).Cast<Match>();
            int[] wins = matches.Select(x => Convert.ToInt32(x.Groups[1].ToString())).ToArray();
            int[] draws = matches.Select(x => Convert.ToInt32(x.Groups[2].ToString())).ToArray();
            int[] losses = matches.Select(x => Convert.ToInt32(x.Groups[3].ToString())).ToArray();

            pattern = @"<span class=\""strong\"">Win rate</span><span class=\""(.*?)\"">(.*?)%</span>";
            // Group 1 is the span's class, and group 2 is the number before the '%' sign.
            double[] winRate = Regex.Matches(html, pattern).Cast<Match>().Select(x => Convert.ToDouble(x.Groups[2].ToString(), CultureInfo.InvariantCulture)).ToArray();

            pattern = @"<span class=\""strong\"">Total rounds</span><span>(.*?)</span>";
            int[] totalRounds = Regex.Matches(html, pattern).Cast<Match>().Select(x => Convert.ToInt32(x.Groups[1].ToString())).ToArray();

            pattern = @"<span class=\""strong\"">Round win-% after getting first kill</span><span>(.*?)%</span>";
            double[] winRateAfterFirstKill = Regex.Matches(html, pattern).Cast<Match>().Select(x => Convert.ToDouble(x.Groups[1].ToString(), CultureInfo.InvariantCulture)).ToArray();

            pattern = @"<span class=\""strong\"">Round win-% after receiving first death</span><span>(.*?)%</span>";
            double[] winRateAfterFirstDeath = Regex.Matches(html, pattern).Cast<Match>().Select(x => Convert.ToDouble(x.Groups[1].ToString(), CultureInfo.InvariantCulture)).ToArray();

            // The arrays are joined by position, so the i-th entry of each must belong to the i-th
            // map. The map name count sets the length. Any other array with fewer entries causes
            // an IndexOutOfRangeException.
            MapStats[] mapStats = new MapStats[mapNames.Length];
            for (int i = 0; i < mapStats.Length; i++)
            {
                mapStats[i] = new MapStats(mapNames[i], wins[i], draws[i], losses[i], winRate[i], totalRounds[i], winRateAfterFirstKill[i], winRateAfterFirstDeath[i]);
            }

            return mapStats;

        }

        private RecentResult[] ParseRecentResults(string nameLink, int id)
        {
            string url = String.Format("https://www.hltv.org/stats/teams/matches/{0}/{1}", id, nameLink);
            string html = HomeController.GetHTML(url);
            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);
            // An XPath starting with "//" searches the whole document, not just below the body
            // element.
            var nodes = htmlDoc.DocumentNode.Element("html").Element("body").SelectNodes("//table");
            // Nodes() flattens the child nodes of all tables, text nodes included. The fourth of
            // these supplies the tr rows read as results.
            var recentResultsTable = nodes.Nodes().ElementAt(3).Elements("tr");
            // At most 30 rows are read: 45 rows give 30 results, and 12 rows give 12.
            RecentResult[] recentResults = new RecentResult[recentResultsTable.Count() > 30 ? 30 : recentResultsTable.Count()];
            for (int i = 0; i < recentResults.Length; i++)
            {
                string line = recentResultsTable.ElementAt(i).InnerHtml;
                string pattern = "<td class=\\\"time\\\"><a(.*?)>(.*?)</a></td>";
                string[] dateParts = Regex.Match(line, pattern).Groups[2].ToString().Split('/');
                // The date text is read as day/month/two-digit year with "20" prepended.
                // "05/03/21" becomes 5 March 2021.
                var time = new DateTime(Convert.ToInt32("20" + dateParts[2]), Convert.ToInt32(dateParts[1]), Convert.ToInt32(dateParts[0]));

                pattern = "<td class=\\\"gtSmartphone-only\\\">(.*?)<span>(.*?)</span></a></td>";
                string opponentName = Regex.Match(line, pattern).Groups[2].ToString();

                pattern = "<td><a(.*?)><img(.*?)>(.*?)</a></td>";
                string tournament = Regex.Match(line, pattern).Groups[3].ToString();

                pattern = "<td class=\\\"statsMapPlayed\\\"><span>(.*?)</span></td>";
                string map = Regex.Match(line, pattern).Groups[1].ToString();

                pattern = "<span class=\\\"statsDetail\\\">(.*?)</span>";
                string result = Regex.Match(line, pattern).Groups[1].ToString();

                pattern = "<td class=\\\"text-center(.*?)\\\">(.*?)</td>";
                // Takes the first character of the first "text-center" cell's text. An empty cell
                // makes the [0] index throw.
                char wonLost = Regex.Match(line, pattern).Groups[2].ToString().ToCharArray()[0];

                recentResults[i] = new RecentResult(time, opponentName, tournament, map, result, wonLost);
            }
            return recentResults;
        }
    }
}

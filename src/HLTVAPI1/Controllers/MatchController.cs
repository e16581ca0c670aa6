/*
 * Scrapes match listings, single match pages and match statistics pages from a remote site and
 * turns them into Match and MatchStats models served by three GET endpoints. Every page is fetched
 * as a string through HomeController.GetHTML and parsed with HtmlAgilityPack XPath queries. The
 * list endpoint collects id and slug pairs from the matches page and hands each pair to
 * ParseMatch. The two id-based endpoints first ask GetLink for the slug, since match page
 * addresses need both the id and the slug. The methods share no state; each call downloads its own
 * pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Mvc;
using HLTVAPI1.Models;

namespace HLTVAPI1.Controllers
{
    [ApiController]
    public class MatchController : ControllerBase
    {
        /// <summary>
        /// Call to get current matches.
        /// </summary>
        /// <returns>Currently running matches</returns>
        [Route("api/Match/")]
        [HttpGet]
        public List<Match> Get()
        {
            string url = "https://www.hltv.org/matches";
            string html = HomeController.GetHTML(url);
            //parses the string html

            // Loading the HTML data.
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            // Live matches are collected and parsed before upcoming ones, so the returned list
            // holds every live match first.
            HtmlNodeCollection liveMatchNodes = doc.DocumentNode.SelectNodes("//div[@class='live-match']");
            List<int> matchIds = new List<int>();
            List<string> matchLinks = new List<string>();

            // A null collection means the page had no live-match div; the loop condition then
            // stops at once and nothing is added.
            for (int i = 0; liveMatchNodes != null && i < liveMatchNodes.Count; i++)
            {
                HtmlNode matchDiv = liveMatchNodes[i];
                // The pause runs while ids are collected, not while pages are fetched: with seven
                // live matches it fires at i = 0, 3 and 6, for 10.5 seconds in all.
                if (i % 3 == 0)
                    Thread.Sleep(3500);
                // The href has the form "/matches/{id}/{slug}", so splitting
                // "/matches/2345/some-slug" on '/' gives ["", "matches", "2345", "some-slug"],
                // with the id at index 2 and the slug at index 3.
                string[] hrefParts = matchDiv.SelectSingleNode(".//a[@class='a-reset']").Attributes["href"].Value.Split('/');
                matchIds.Add(Convert.ToInt32(hrefParts[2]));
                matchLinks.Add(hrefParts[3]);
            }
            
            // ParseMatch downloads one page per match, so the response time grows with the number
            // of matches listed.
            List<Match> returnMatches = new List<Match>();
            for (int i = 0; i < matchIds.Count; i++)
            {
                returnMatches.Add(ParseMatch(matchLinks[i], matchIds[i]));
            }
            
            HtmlNodeCollection upcomingMatchNodes =
                doc.DocumentNode.SelectNodes("//div[@class='upcoming-match standard-box']");
            // The id and slug lists are replaced so the upcoming pass does not parse the live
            // matches a second time.
            matchIds = new List<int>();
            matchLinks = new List<string>();

            // As in the live list, a page without any upcoming-match node adds none.
            for (int i = 0; upcomingMatchNodes != null && i < upcomingMatchNodes.Count; i++)
            {
                HtmlNode matchDiv = upcomingMatchNodes[i];
                // Only entries with exactly two 'line-align' divs are kept; any other count is
                // skipped.
                HtmlNodeCollection currentMatchTeams = matchDiv.SelectNodes(".//div[@class='line-align']");
                if (currentMatchTeams != null && currentMatchTeams.Count == 2)
                {
                    // The pause counts every upcoming node, including skipped ones, so i here is
                    // not the number of kept matches.
                    if (i % 3 == 0)
                        Thread.Sleep(3500);
                    string[] hrefParts = matchDiv.SelectSingleNode(".//a[@class='a-reset']").Attributes["href"].Value.Split('/');
                    matchIds.Add(Convert.ToInt32(hrefParts[2]));
                    matchLinks.Add(hrefParts[3]);
                }
            }
            for (int i = 0; i < matchIds.Count; i++)
            {
                returnMatches.Add(ParseMatch(matchLinks[i], matchIds[i]));
            }

            return returnMatches;
        }
        
        /// <summary>
        /// Return a match based on it's Id.
        /// </summary>
        /// <param name="id">Id of a match</param>
        /// <returns>Match</returns>
        [Route("api/Match/{id:int}")]
        [HttpGet]
        public Match Get(int id)
        {
            // The slug must be looked up first, because the match page address needs both the id
            // and the slug.
            string matchLink = GetLink(id);
            return ParseMatch(matchLink, id);
        }

        [Route("api/Match/GetStats/{id:int}")]
        [HttpGet]
        public MatchStats GetStats(int id)
        {
            string matchLink = GetLink(id);

            // This first fetch only serves to find the link to the detailed statistics page.
            string url = $"https://www.hltv.org/matches/{id}/{matchLink}";
            string html = HomeController.GetHTML(url);

            //get correct match link
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            // The href from the detailed-stats box is appended to the site root to form the
            // statistics page address.
            url = "https://www.hltv.org/" + doc.DocumentNode
                      .SelectSingleNode("//div[@class='small-padding stats-detailed-stats']")
                      .SelectSingleNode(".//a").Attributes["href"].Value;
            html = HomeController.GetHTML(url);
            
            if (html == null)
                return null;
            doc = new HtmlDocument();
            doc.LoadHtml(html);

            // Each 'match-info-row' holds a label in a 'bold' div and a "team0:team1" pair in a
            // 'right' div.
            HtmlNodeCollection matchTeamStats = doc.DocumentNode.SelectSingleNode("//div[@class='match-info-box-con']")
                .SelectNodes(".//div[@class='match-info-row']");
            // Any stat whose row is missing keeps its zero default in the result.
            double ratingTeam0 = 0;
            double ratingTeam1 = 0;
            int fkTeam0 = 0;
            int fkTeam1 = 0;
            int clutchTeam0 = 0;
            int clutchTeam1 = 0;
            foreach (HtmlNode tstats in matchTeamStats)
            {
                string statName = tstats.SelectSingleNode(".//div[@class='bold']").InnerText;
                // A value such as "1.10:0.95" splits into stat[0] = "1.10" for team 0 and stat[1]
                // = "0.95" for team 1.
                string[] stat = tstats.SelectSingleNode(".//div[@class='right']").InnerText.Split(':');
                // Labels other than the three below are ignored.
                switch (statName)
                {
                    case "Team rating":
                        ratingTeam0 = Convert.ToDouble(stat[0]);
                        ratingTeam1 = Convert.ToDouble(stat[1]);
                        break;
                    case "First kills":
                        fkTeam0 = Convert.ToInt32(stat[0]);
                        fkTeam1 = Convert.ToInt32(stat[1]);
                        break;
                    case "Clutches won":
                        clutchTeam0 = Convert.ToInt32(stat[0]);
                        clutchTeam1 = Convert.ToInt32(stat[1]);
                        break;
                }
            }
            // Rows from every stats table are added to one flat list, in table order and then row
            // order.
            HtmlNodeCollection playerStats = doc.DocumentNode.SelectNodes("//table[@class='stats-table']");
            List<MatchPlayerStats> playersStats = new List<MatchPlayerStats>();
            foreach (HtmlNode x in playerStats)
            {
                foreach (HtmlNode y in x.SelectNodes(".//tbody//tr"))
                {
                    string playerName = y.SelectSingleNode(".//td[@class='st-player']")
                        .SelectSingleNode(".//a").InnerText;
                    
                    // A cell such as "20 (10)" splits on the space into "20" and "(10)"; the regex
                    // then pulls the digits 10 out of the second part.
                    string[] kills = y.SelectSingleNode(".//td[@class='st-kills']").InnerText.Split(' ');
                    int Kills = Convert.ToInt32(kills[0]);
                    int killsHS = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(kills[1], @"\d+").Value);
                    // Assists use the same "total (part)" layout, so "5 (2)" gives 5 assists and 2
                    // flash assists.
                    string[] assists = y.SelectSingleNode(".//td[@class='st-assists']").InnerText.Split(' ');
                    int Assists = Convert.ToInt32(assists[0]);
                    int flashAssists = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(assists[1], @"\d+").Value);
                    int Deaths = Convert.ToInt32(y.SelectSingleNode(".//td[@class='st-deaths']").InnerText);
                    // The 'st-kdratio' cell is read with its percent sign removed, so "72.5%"
                    // becomes 72.5.
                    double KAST = Convert.ToDouble(y.SelectSingleNode(".//td[@class='st-kdratio']").InnerText.Replace("%", ""));
                    double ADR = Convert.ToDouble(y.SelectSingleNode(".//td[@class='st-adr']").InnerText);
                    // contains() is used because this cell can carry more than the single class.
                    int FK = Convert.ToInt32(y.SelectSingleNode(".//td[contains(@class, 'st-fkdiff')]").InnerText);
                    double Rating = Convert.ToDouble(y.SelectSingleNode(".//td[@class='st-rating']").InnerText);
                    playersStats.Add(new MatchPlayerStats(playerName, Kills, killsHS, Assists, flashAssists, Deaths, KAST,
                        ADR, FK, Rating));
                }
            }
            
            // Team values go in team 0 then team 1 order for each stat, followed by the player
            // array.
            return new MatchStats(ratingTeam0, ratingTeam1, fkTeam0, fkTeam1, clutchTeam0, clutchTeam1, playersStats.ToArray());
        }
        
        private Match ParseMatch(string matchLink, int id)
        {
            // The address is built from the id and slug supplied by Get or GetLink.
            string url = "https://www.hltv.org/matches/" + id + "/" + matchLink;
            string html = HomeController.GetHTML(url);
            //parses the string html

            // Loading the HTML data.
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            //parse
            HtmlNode teamsBoxDiv = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'teamsBox')]");
            // Without a teams box the names stay as two nulls, and the ids below stay at 0.
            string[] teams = new string[2];
            if (teamsBoxDiv != null)
                teams = teamsBoxDiv.SelectNodes(".//div[@class='teamName']").Select(x => x.InnerText).ToArray();
            int[] teamIds = new int[2];
            if (teamsBoxDiv != null)
            {
                // The href "/team/{id}/{name}" holds the id at index 2. A team without a profile
                // link has no href, so the id falls back to -1 rather than failing the whole match.
                try
                {
                    teamIds[0] = Convert.ToInt32(teamsBoxDiv.SelectSingleNode(".//div[@class='team1-gradient']").SelectSingleNode(".//a")
                        .Attributes["href"].Value.Split('/')[2]);
                }
                catch (Exception)
                {
                    teamIds[0] = -1;
                }
                try
                {
                    teamIds[1] = Convert.ToInt32(teamsBoxDiv.SelectSingleNode(".//div[@class='team2-gradient']").SelectSingleNode(".//a")
                        .Attributes["href"].Value.Split('/')[2]);
                }
                catch (Exception)
                {
                    teamIds[1] = -1;
                }
            }

            //Team1 team 2 country, from the logo's title
            string[] teamCountries =  new string[2];
            if (teamsBoxDiv != null)
            {
                // The class match is exact, trailing space included; the logo's title attribute is
                // read as the team's country.
                string team1LogoTitle = teamsBoxDiv.SelectSingleNode(".//img[@class='team1 ']").Attributes["title"].Value;
                string team2LogoTitle = teamsBoxDiv.SelectSingleNode(".//img[@class='team2 ']").Attributes["title"].Value;
                teamCountries = new string[2] {team1LogoTitle, team2LogoTitle};
            }
            
            //upcoming, over, live
            string matchStatus = string.Empty;
            if (teamsBoxDiv != null)
            {
                // The countdown text decides the status: "LIVE" gives Live, "Match over" gives
                // Over and any other text gives Upcoming. Without a teams box the status stays
                // empty.
                HtmlNode timeInformation = teamsBoxDiv.SelectSingleNode(".//div[contains(@class, 'countdown')]");
                if ( timeInformation.InnerText == "LIVE")
                    matchStatus = MatchStatus.Live;
                else if (timeInformation.InnerText == "Match over")
                    matchStatus = MatchStatus.Over;
                else
                    matchStatus = MatchStatus.Upcoming;
            }
            //mapList
            HtmlNodeCollection mapNodes = doc.DocumentNode.SelectNodes("//div[@class='mapholder']");
            // The format is counted from the map holders, so three 'mapholder' divs give "BO3".
            string Format = "BO" + mapNodes.Count;
            string winningTeam = string.Empty;

            string allMapScore = string.Empty;
            // Entries stay null unless the match is over, since only that branch fills them.
            string[] mapResults = new string[mapNodes.Count];
            if (matchStatus == MatchStatus.Over)
            {
                // This selects elements named 'team' inside the teams box, one per side.
                HtmlNodeCollection teamScores = teamsBoxDiv.SelectNodes(".//team");

                // Team 0 is the winner when its score block carries the 'won' class. Otherwise
                // team 1 is taken as the winner. The other team's score block carries 'lost'.
                if (teamScores[0].SelectSingleNode(".//div[@class='won']") != null)
                {
                    winningTeam = teams[0];
                    string team1Score = teamScores[0].SelectSingleNode(".//div[@class='won']").InnerText;
                    string team2Score = teamScores[1].SelectSingleNode(".//div[@class='lost']").InnerText;
                    // The score is always written winner first, so a 2 to 1 series reads "2-1"
                    // whichever side won.
                    allMapScore = team1Score + "-" + team2Score;
                }
                else
                {
                    winningTeam = teams[1];
                    string team1Score = teamScores[1].SelectSingleNode(".//div[@class='won']").InnerText;
                    string team2Score = teamScores[0].SelectSingleNode(".//div[@class='lost']").InnerText;
                    allMapScore = team1Score + "-" + team2Score;
                }

                for (int i = 0; i < mapNodes.Count; i++)
                {
                    //Save mapScores
                    string[] mapScore = 
                        mapNodes[i].SelectNodes(".//div[@class='results-team-score']")
                            .Select(x => x.InnerText).ToArray();
                    // Each map holder's two 'results-team-score' values are joined as "16-14".
                    mapResults[i] = $"{mapScore[0]}-{mapScore[1]}";
                }
            }
            
            //maps
            string playedMaps = string.Empty;
            if (matchStatus == MatchStatus.Over || matchStatus == MatchStatus.Upcoming)
            {
                HtmlNodeCollection vetoProcessBoxes = doc.DocumentNode.SelectNodes("//div[contains(@class, 'standard-box veto-box')]");
                // The veto is read from the fifth box, so a page with fewer boxes leaves it empty.
                if (vetoProcessBoxes.Count > 4)
                {
                    
                    // InnerText joins all the text in the box, nested elements included, into one
                    // string.
                    playedMaps = vetoProcessBoxes.ElementAt(4).InnerText;
                }
            }

            //players
            HtmlNodeCollection teamNodes = doc.DocumentNode.SelectNodes("//div[contains(@class, 'players')]");
            // The first two nodes whose class contains 'players' are taken as team 1 and team 2,
            // in page order.
            HtmlNode team1Players = teamNodes.ElementAt(0);
            HtmlNode team2Players = teamNodes.ElementAt(1);
            string[] team1PlayerNames = team1Players.SelectNodes(".//div[@class='text-ellipsis']").Select(x => x.InnerText).ToArray();
            string[] team2PlayerNames = team2Players.SelectNodes(".//div[@class='text-ellipsis']").Select(x => x.InnerText).ToArray();
            
            //date
            DateTime matchDate = new DateTime(1970, 1, 1);
            if (teamsBoxDiv != null)
            {
                // The data-unix value is read as milliseconds and added to the 1970 start date;
                // without a teams box the date stays at that start.
                var milliseconds = teamsBoxDiv.SelectSingleNode(".//div[@class='time']").Attributes["data-unix"].Value;
                matchDate = matchDate.AddMilliseconds(Convert.ToInt64(milliseconds));
            }
                
            HtmlNode streamsNode = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'streams')]");
            // Without a streams node the result is a one-element array holding null.
            string[] streams = new string[1];
            if (streamsNode != null)
            {
                streams = streamsNode
                    .SelectNodes(".//div[@class='stream-box-embed']")
                    .Select(x => x.Attributes["data-stream-embed"].Value).ToArray();

            }

            // This flag carries the same information as matchStatus == Live.
            bool isLive = matchStatus == MatchStatus.Live;
            HtmlNode headToHeadBox = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'head-to-head')]");
            HtmlNodeCollection w_l_layouts = headToHeadBox.SelectNodes(".//div[contains(@class, 'flexbox-column flexbox-center grow')]");
            // The three head-to-head columns are read in a fixed order: team 1 wins, draws, then
            // team 2 wins. The draws column fills HeadToHead.Overtimes.
            int team1Wins = Convert.ToInt32(w_l_layouts[0].SelectSingleNode(".//div[@class='bold']").InnerText);
            int draws = Convert.ToInt32(w_l_layouts[1].SelectSingleNode(".//div[@class='bold']").InnerText);
            int team2Wins = Convert.ToInt32(w_l_layouts[2].SelectSingleNode(".//div[@class='bold']").InnerText);
            
            HtmlNode headToHeadMatchBox = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'head-to-head-listing')]");
            // The XPath searches only headToHeadMatchBox. The class text must match exactly,
            // including its two trailing spaces.
            HtmlNodeCollection headToHeadMatches = headToHeadMatchBox.SelectNodes(".//tr[contains(@class, 'row nowrap  ')]");
            List<HeadToHeadMatch> previousMatches = new List<HeadToHeadMatch>();
            if (headToHeadMatches != null)
            {
                foreach (HtmlNode row in headToHeadMatches)
                {
                    long dateLong = Convert.ToInt64(row.SelectSingleNode(".//td[@class='date']").SelectSingleNode(".//span")
                        .Attributes["data-unix"].Value);
                    DateTime date = new DateTime(1970, 1, 1).AddMilliseconds(dateLong);
                    string eventName = row.SelectSingleNode(".//td[@class='event text-ellipsis  ']").Attributes["title"].Value;
                    string map = row.SelectSingleNode(".//td[@class='map ']").SelectSingleNode(".//div[@class='dynamic-map-name-full']").InnerText;
                    // This path has no leading ".//", so it only finds a result cell that is a
                    // direct child of the row.
                    HtmlNode result = row.SelectSingleNode("td[@class='result']");
                    string[] mapScore = result.SelectNodes(".//span").Select(x => x.InnerText).ToArray();
                    // The two span texts are joined as they appear on the page, for example
                    // "16-9".
                    string mapScoreFull = mapScore[0] + "-" + mapScore[1];
                    string winningTeamName = string.Empty;
                    // Equal texts mean a draw. Otherwise the texts are compared as numbers, so
                    // "16" against "9" gives 16 > 9 and the first team wins, where a text
                    // comparison would not.
                    if (mapScore[0] == mapScore[1])
                        winningTeamName = "Draw";
                    else if (Convert.ToInt32(mapScore[0]) > Convert.ToInt32(mapScore[1]))
                        winningTeamName = teams[0];
                    else
                        winningTeamName = teams[1];
                        

                    previousMatches.Add(new HeadToHeadMatch(date, winningTeamName, eventName, map, mapScoreFull));
                }
            }
            // The constructor takes team 1 wins, team 2 wins, then draws, which is not the order
            // the columns were read.
            HeadToHead headToHeadData = new HeadToHead(team1Wins, team2Wins, draws, previousMatches.ToArray());

            // Arguments follow the Match constructor's order; teams[0] and teams[1] rely on the
            // teams array holding at least two entries.
            return new Match(teams[0], teams[1], teamIds[0], teamIds[1], teamCountries[0], teamCountries[1], id, matchStatus,
                    Format, winningTeam, allMapScore, mapResults, playedMaps, team1PlayerNames, team2PlayerNames,
                    matchDate, streams, isLive, headToHeadData);
        }

        /// <summary>
        /// Gets link to match page.
        /// </summary>
        /// <param name="id">ID of the match</param>
        /// <returns></returns>
        private string GetLink(int id)
        {
            // Finished matches are looked up on the results page first; the matches page serves
            // only as a fallback.
            string url = "https://www.hltv.org/results";
            string html = HomeController.GetHTML(url);
            string matchLink = string.Empty;

            // The pattern matches the literal tag for this id; the lazy group captures the slug up
            // to the closing quote, so "/matches/2345/a-vs-b" yields "a-vs-b".
            string regexPattern = $"<a href=\\\"/matches/{id}/(.*?)\\\" class=\\\"a-reset\\\">";
            // Group 1 of this pattern is the id of the first match link on the page, which decides
            // whether to page further back.
            string anyMatchPattern = "<a href=\\\"/matches/(.*?)/(.*?)\\\" class=\\\"a-reset\\\">";
            // Offsets grow by 100 per page, matching the paging step the loop uses.
            int offset = 0;
            bool matchFound = System.Text.RegularExpressions.Regex.IsMatch(html, regexPattern);
            // The loop keeps fetching older result pages while the first match id on the current
            // page is more than 100 above the requested id; ids on the results page are assumed to
            // fall as the offset grows. If the id is never found, the loop stops once the page's
            // first id drops to id + 100 or below, or at a page past the end with no match link.
            while (!matchFound && int.TryParse(System.Text.RegularExpressions.Regex.Match(html, anyMatchPattern).Groups[1].ToString(), out int firstId) && firstId > id + 100)
            {
                //inc offset by 100
                offset += 100;
                html = HomeController.GetHTML(url + "?offset=" + offset);
                matchFound = System.Text.RegularExpressions.Regex.IsMatch(html, regexPattern);
            }

            // A match missing from the results, such as a live or upcoming one, is searched for on
            // the matches page instead.
            if (!matchFound)
            {
                //try match page to get match link
                url = "https://www.hltv.org/matches";
                html = HomeController.GetHTML(url);
                matchLink = System.Text.RegularExpressions.Regex.Match(html, regexPattern).Groups[1].ToString();
                // An empty capture means the id appears on neither page, so null is returned to
                // the caller.
                if (matchLink == string.Empty)
                    return null;
            }

            // The same regex is run again on whichever page last matched, giving the slug from the
            // results or from the matches page.
            return System.Text.RegularExpressions.Regex.Match(html, regexPattern).Groups[1].ToString();
        }
    }
}

/*
 * Serves player data by scraping pages of a remote stats site through HomeController.GetHTML and
 * returning model objects. Lookups by id or name first search the players list page for the
 * matching player link, pairing an id with its nickname. ParsePlayer then reads the profile page
 * and calls ParseStats, which reads the summary stats page and then the individual stats page. The
 * ranking endpoints instead read the rating table on the list page, with or without filter query
 * parameters. CheckFilters gates every filtered request, and a failed check, a negative id or an
 * unmatched player gives null rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using HLTVAPI1.Models;
using System.Text.RegularExpressions;
using System.Threading;

namespace HLTVAPI1.Controllers
{
    /// <summary>
    /// The controller keeps no state of its own; each action does its own fetching and parsing on
    /// every request.
    /// </summary>
    [ApiController]
    public class PlayerController : ControllerBase
    {
        
        /// <summary>
        /// Retrieves all of player from HTLV
        /// </summary>
        /// <returns>Array of player</returns>
        [HttpGet]
        [Route("api/Player/")]
        public Player[] Get()
        {
            string html = HomeController.GetHTML("https://www.hltv.org/stats/players");
            // Group 2 of each match is the numeric id and group 3 the nickname from a link such as
            // /stats/players/123/name; group 1 is whatever lies between the cell tag and the link.
            string regex = @"<td class=\""playerCol \"">(.*?)<a href=\""/stats/players/(.*?)/(.*?)\""";
            var matches = Regex.Matches(html, regex);
            List<Player> players = new List<Player>();
            for(int i = 0; i < matches.Count; i++)
            {
                // The pause comes before matches 0, 3, 6 and so on, so nine players wait three
                // times, 7.5 seconds in all, on top of the three page fetches ParsePlayer makes
                // for each player.
                if (i % 3 == 0)
                    Thread.Sleep(2500); //fix, fucking ddos protection
                // Convert.ToInt32 throws on a non-numeric id group, which fails the whole request.
                players.Add(ParsePlayer(matches[i].Groups[3].ToString(), Convert.ToInt32(matches[i].Groups[2].ToString())));
                        
            }
            return players.ToArray();
        }

        /// <summary>
        /// Retrieves data of player
        /// </summary>
        /// <param name="id">Required</param>
        /// <returns>Object player</returns>
        [Route("api/Player/{id:int}")]
        [HttpGet]
        public Player Get(int id)
        {
            // Negative ids are rejected before any fetch; zero still goes through.
            if (id < 0) return null;
            string html = HomeController.GetHTML("https://www.hltv.org/stats/players");
            // The id is built into the pattern, and the slash after it keeps id 1 from matching
            // the link for id 12; group 2 is the nickname.
            string regex = @"<td class=\""playerCol \"">(.*?)<a href=\""/stats/players/" + id + @"/(.*?)\""";
            string nickname = Regex.Match(html, regex).Groups[2].ToString();
            // Groups of a failed match yield empty strings, so an unknown id ends here with null.
            if (nickname == string.Empty || nickname == null) return null;
            return ParsePlayer(nickname, id);
        }

        /// <summary>
        /// Retrieves data of player
        /// </summary>
        /// <param name="name">Required</param>
        /// <returns>Object player</returns>
        [Route("api/Player/GetByName/{name:alpha}")]
        [HttpGet]
        

        public Player GetByName(string name)
        {
            // The alpha route constraint already limits name to letters, so names with digits or
            // other characters never reach this action.
            if (name == string.Empty) return null;
            var html = HomeController.GetHTML($"https://www.hltv.org/stats/players");
            string regex = @"<td class=\""playerCol \"">(.*?)<a href=\""/stats/players/(.*?)/" + name + @"\""";
            // IgnoreCase lets a name typed in any letter case find the link, but ParsePlayer below
            // gets the name as typed, not as the page spells it.
            string id = Regex.Match(html, regex, RegexOptions.IgnoreCase).Groups[2].ToString();
            if (id == null || id == string.Empty) return null;
            return ParsePlayer(name, Convert.ToInt32(id));
        }

        /// <summary>
        /// Retrieves stats of player
        /// </summary>
        /// <param name="id">Required</param>
        /// <param name="startDate">Required</param>
        /// <param name="endDate">Required</param>
        /// <param name="matchFilter">Required</param>
        /// <param name="rankingFilter">Required</param>
        /// <param name="mapFilter">Required</param>
        /// <returns>Object stats</returns>
        [Route("api/Player/GetStats/{id:int}")]
        [HttpGet]
        [QueryOverload]
        public PlayerStats GetStats(int id, string startDate, string endDate, string matchFilter, string rankingFilter, string mapFilter)
        {
            if (id < 0) return null;
            string html = HomeController.GetHTML("https://www.hltv.org/stats/players");
            string regex = @"<td class=\""playerCol \"">(.*?)<a href=\""/stats/players/" + id + @"/(.*?)\""";
            // As in Get(int), an unknown id gives an empty nickname and is rejected.
            string nickname = Regex.Match(html, regex).Groups[2].ToString();
            if (nickname == string.Empty) return null;
            // Filters are checked inside ParseStats, which returns null when they fail.
            return ParseStats(nickname, id, startDate, endDate, matchFilter, rankingFilter, mapFilter);
        }

        /// <summary>
        /// Retrieves stats of player
        /// </summary>
        /// <param name="id">Required</param>
        /// <returns>Object stats</returns>
        [Route("api/Player/GetStats/{id:int}")]
        [HttpGet]
        public PlayerStats GetStats(int id)
        {
            if (id < 0) return null;
            string html = HomeController.GetHTML("https://www.hltv.org/stats/players");
            string regex = @"<td class=\""playerCol \"">(.*?)<a href=\""/stats/players/" + id + @"/(.*?)\""";
            string nickname = Regex.Match(html, regex).Groups[2].ToString();
            if (nickname == string.Empty) return null;
            // Lowercase "alltime" for both dates selects the undated stats link in ParseStats, the
            // same as ParsePlayer's "Alltime", since both are compared in lowercase.
            return ParseStats(nickname, id, "alltime", "alltime", "All", "All", "All");
        }
        

        /// <summary>
        /// Retrieves player ranking
        /// </summary>
        /// <param name="id">Required</param>
        /// <param name="startDate">Required</param>
        /// <param name="endDate">Required</param>
        /// <param name="matchFilter">Required</param>
        /// <param name="rankingFilter">Required</param>
        /// <param name="mapFilter">Required</param>
        /// <returns>Object player ranking</returns>
        [Route("api/Player/GetPlayerRanking/{id:int}")]
        [HttpGet]
        [QueryOverload]
        public PlayerRanking GetPlayerRanking(int id, string startDate, string endDate, string matchFilter, string rankingFilter, string mapFilter)
        {
            if (id < 0) return null;
            // Unlike the unfiltered overload, this checks the filters before building the query
            // string from them.
            if (!CheckFilters(startDate, endDate, matchFilter, rankingFilter, mapFilter)) return null;
            string link = $@"https://www.hltv.org/stats/players?startDate={startDate}&endDate={endDate}&matchType={matchFilter}&maps={mapFilter}&rankingFilter={rankingFilter}";
            string html = HomeController.GetHTML(link);
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            // The tbody rows of the player-ratings table are the ranking entries, one player per
            // row.
            HtmlNode stats_table = doc.DocumentNode.SelectSingleNode("//table[@class='stats-table player-ratings-table']").SelectSingleNode(".//tbody");
            // The link href splits on '/' into "", "stats", "players", id and nickname, so index 3
            // holds the id; "/stats/players/123/name" gives "123", compared as text with id.
            var info = (from x in stats_table.SelectNodes(".//tr") where x.SelectSingleNode(".//td[@class='playerCol ']").SelectSingleNode(".//a").Attributes["href"].Value.Split('/')[3] == id.ToString() select x).ToArray();
            if (info.Count() == 0) return null;
            // Single throws if the id appears in more than one row, so a duplicate row fails the
            // request instead of picking one.
            HtmlNode node = info.Single();
            string nickname = node.SelectSingleNode(".//td[@class='playerCol ']").SelectSingleNode(".//a").InnerText;
            double rating = Convert.ToDouble(node.SelectSingleNode(".//td[@class='ratingCol']").InnerText);

            return new PlayerRanking(id, nickname, rating);
        }

        /// <summary>
        /// Retrieves last player ranking
        /// </summary>
        /// <param name="id">Required</param>
        /// <returns>Object player ranking</returns>
        [Route("api/Player/GetPlayerRanking/{id:int}")]
        [HttpGet]
        public PlayerRanking GetPlayerRanking(int id)
        {
            if (id < 0) return null;
            string link = $"https://www.hltv.org/stats/players";
            string html = HomeController.GetHTML(link);
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            HtmlNode stats_table= doc.DocumentNode.SelectSingleNode("//table[@class='stats-table player-ratings-table']").SelectSingleNode(".//tbody");
            // Same id lookup as the filtered overload, run on the list page with no query.
            var info = (from x in stats_table.SelectNodes(".//tr") where x.SelectSingleNode(".//td[@class='playerCol ']").SelectSingleNode(".//a").Attributes["href"].Value.Split('/')[3] == id.ToString() select x).ToArray();
            if (info.Count() == 0) return null;
            HtmlNode node = info.Single();
            string nickname = node.SelectSingleNode(".//td[@class='playerCol ']").SelectSingleNode(".//a").InnerText;
            double rating = Convert.ToDouble(node.SelectSingleNode(".//td[@class='ratingCol']").InnerText);
            
            return new PlayerRanking(id, nickname, rating);
            

            

        }
        

        

        /// <summary>
        /// Builds a Player from the profile page at /player/{id}/{nickname} plus its all-time
        /// stats; each profile field is read in its own try block, so a missing element leaves that
        /// field empty or 0.
        /// </summary>
        private Player ParsePlayer(string nickname, int id)
        {
            string html = HomeController.GetHTML($"https://www.hltv.org/player/{id}/{nickname}");
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            string team = string.Empty;
            try
            {
                // Remove(0, 1) drops the leading character of the link text. A missing block
                // leaves team empty.
                team = doc.DocumentNode.SelectSingleNode("//div[@class='playerTeam']").SelectSingleNode(".//a").InnerText.Remove(0, 1);
            }
            catch (Exception)
            {
            }

            int age = 0;
            try
            {
                // Age text such as "24 years" is 8 characters, and Remove(2, 6) keeps "24";
                // shorter text throws and leaves age 0.
                age = Convert.ToInt32(doc.DocumentNode.SelectSingleNode("//div[@class='playerAge']").SelectSingleNode(".//span[@class='listRight']").InnerText.Remove(2, 6));
            }
            catch (Exception)
            {
            }

            string realname = string.Empty;
            try
            {
                // Remove(0, 1) drops the first character of the real-name block's text.
                realname = doc.DocumentNode.SelectSingleNode("//div[@class='playerRealname']").InnerText.Remove(0, 1);
            }
            catch (Exception)
            {
                // Rethrowing makes a missing real name fail the whole request, unlike the other
                // fields.
                throw;
            }

            string firstname = string.Empty;
            string secondname = string.Empty;
            if (realname != string.Empty)
            {
                // For "Ab Cd Ef" the first name is "Ab" and the second name "Cd Ef".
                firstname = realname.Split(' ')[0];
                // The words after the first make the second name, which a single-word name leaves
                // empty.
                secondname = string.Join(" ", realname.Split(' ').Skip(1));
            }

            string flag = string.Empty;
            try
            {
                // The country comes from the title attribute of the flag image inside the
                // real-name block.
                flag = doc.DocumentNode.SelectSingleNode("//div[@class='playerRealname']").SelectSingleNode(".//img").Attributes["title"].Value;
            }
            catch (Exception)
            {
            }

            string twitch = string.Empty;
            string twitter = string.Empty;
            string facebook = string.Empty;
            try
            {
                // The query is deferred, but its source runs at once: a missing social block or
                // one with no links throws here, and the outer catch leaves all three links empty.
                var social = from x in doc.DocumentNode.SelectSingleNode("//div[@class='playerSocial']").SelectNodes(".//a") select x.Attributes["href"].Value;

                try
                {
                    // Single throws when no link or more than one link contains the word, leaving
                    // that field empty; each Where re-runs the query over the hrefs.
                    twitch = social.Where(x => x.Contains("twitch")).Single();
                }
                catch (Exception)
                {
                }

                try
                {
                    twitter = social.Where(x => x.Contains("twitter")).Single();
                }
                catch (Exception)
                {
                }

                try
                {
                    facebook = social.Where(x => x.Contains("facebook")).Single();
                }
                catch (Exception)
                {
                }


            }
            catch (Exception)
            {
            }

            // These stats cost two more page fetches per player.
            PlayerStats stats = ParseStats(nickname, id, "Alltime", "Alltime", "All", "All", "All");

            return new Player(id, nickname, team, age, firstname, secondname, flag, twitch, twitter, facebook, stats);
        }

        /// <summary>
        /// Reads rating, ADR and KAST from the summary stats page, then the kill and round counts
        /// from the individual stats page reached by the same query; each figure that is missing or
        /// unparsable stays 0, while failed filters return null before any fetch.
        /// </summary>
        private PlayerStats ParseStats(string nickname, int id, string startDate, string endDate, string matchFilter, string rankingFilter, string mapFilter)
        {
            string link;
            if(!CheckFilters(startDate, endDate, matchFilter, rankingFilter, mapFilter)) return null;
            // Unless both dates are "alltime" in any case, the dates go into the query; one
            // "alltime" with one dated value never gets here because CheckFilters rejects it.
            if (!(startDate.ToLower() == "alltime" && endDate.ToLower() == "alltime"))
            {
                // The placeholders put mapFilter before rankingFilter to fit maps= then
                // rankingFilter= in the URL.
                link = string.Format("https://www.hltv.org/stats/players/{0}/{1}?startDate={2}&endDate={3}&matchType={4}&maps={5}&rankingFilter={6}", id, nickname, startDate, endDate, matchFilter, mapFilter, rankingFilter);
            }

            else
            {
                link = string.Format("https://www.hltv.org/stats/players/{0}/{1}?matchType={2}&maps={3}&rankingFilter={4}", id, nickname, matchFilter, mapFilter, rankingFilter);
            }

            string html = HomeController.GetHTML(link);
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            // The inner XPath starts with "//", so it searches the whole document, not the row;
            // every element of nodes holds the same collection of all breakdown blocks. Index 0
            // and 1 are therefore used as whole-page lists filtered by header text.
            // A page without breakdown rows gives no lists, so its figures below stay 0.
            HtmlNodeCollection[] nodes = (from x in doc.DocumentNode.SelectNodes(".//div[@class='summaryStatBreakdownRow']") ?? Enumerable.Empty<HtmlNode>() select x.SelectNodes("//div[contains(@class, 'summaryStatBreakdown ')]")).ToArray();


            double rating = 0;
            try
            {
                // Rating is taken from the first block whose subheader contains "Rating".
                rating = Convert.ToDouble((from x in nodes[0] where x.SelectSingleNode(".//div[@class='summaryStatBreakdownSubHeader']").InnerText.Contains("Rating") select x).First()
            .SelectSingleNode(".//div[@class='summaryStatBreakdownDataValue']").InnerText);
            }
            catch (Exception)
            {
            }


            double adr = 0;
            try
            {
                // nodes[1] needs at least two breakdown rows; with only one, indexing throws and
                // ADR stays 0.
                adr = Convert.ToDouble((from x in nodes[1] where x.SelectSingleNode(".//div[@class='summaryStatBreakdownSubHeader']").InnerText.Contains("ADR") select x).First()
            .SelectSingleNode(".//div[@class='summaryStatBreakdownDataValue']").InnerText);
            }
            catch (Exception)
            {
            }


            double kast = 0;
            try
            {
                // Remove(4, 1) strips the percent sign from text like "72.5%", giving 72.5.
                kast = Convert.ToDouble((from x in nodes[1] where x.SelectSingleNode(".//div[@class='summaryStatBreakdownSubHeader']").InnerText.Contains("KAST") select x).First()
            .SelectSingleNode(".//div[@class='summaryStatBreakdownDataValue']").InnerText.Remove(4, 1));
            }
            catch (Exception)
            {
            }
            


            //main stat JSON

            // The individual page takes the same query as the summary page, which leaves out the
            // dates for all time.
            link = link.Replace("/stats/players/", "/stats/players/individual/");

            // From here on, html holds the individual stats page.
            html = HomeController.GetHTML(link);


           // Each figure sits in a label span followed by a value span; a missing label gives an
           // empty group, which Convert.ToInt32 rejects, so the figure stays 0.
           string regex = @"<span>Kills</span><span>(.*?)</span>";
            int kills = 0;
            try
               
            {
                kills = Convert.ToInt32(Regex.Match(html, regex).Groups[1].ToString());
            }
            catch (Exception)
            {
            }
           


            regex = @"<span>Deaths</span><span>(.*?)</span>";
            int deaths = 0;
            try
            {
                deaths = Convert.ToInt32(Regex.Match(html, regex).Groups[1].ToString());
            }
            catch (Exception)
            {
            }
           
            

            // A value with a leading "+" parses, a decimal one fails and leaves 0.
            regex = @"K - D diff.</span><span>(.*?)</span>";
            int kdDiff = 0;
            try
            {
                kdDiff = Convert.ToInt32(Regex.Match(html, regex).Groups[1].ToString());
            }
            catch (Exception)
            {
            }
            
            

            regex = @"<span>Opening kill ratio</span><span>(.*?)</span>";
            double openingKillRatio = 0;
            try
            {
                // Doubles here parse with the current culture, like the summary figures.
                openingKillRatio = Convert.ToDouble(Regex.Match(html, regex).Groups[1].ToString());
            }
            catch (Exception)
            {
            }
            

            regex = @"<span>Opening kill rating</span><span>(.*?)</span>";
            double openingKillRating = 0;
            try
            {
                openingKillRating = Convert.ToDouble(Regex.Match(html, regex).Groups[1].ToString());
            }
            catch (Exception)
            {
            }
            


            // The six kill-round counts share one pattern, differing only in the number in the
            // label.
            regex = @"<span>0 kill rounds</span><span>(.*?)</span>";
            int rounds0k = 0;
            try
            {
                rounds0k = Convert.ToInt32(Regex.Match(html, regex).Groups[1].ToString());
            }
            catch (Exception)
            {
            }


            regex = @"<span>1 kill rounds</span><span>(.*?)</span>";
            int rounds1k = 0;
            try
            {
                rounds1k = Convert.ToInt32(Regex.Match(html, regex).Groups[1].ToString());
            }
            catch (Exception)
            {
            }


            regex = @"<span>2 kill rounds</span><span>(.*?)</span>";
            int rounds2k = 0;
            try
            {
                rounds2k = Convert.ToInt32(Regex.Match(html, regex).Groups[1].ToString());
            }
            catch (Exception)
            {
            }


            regex = @"<span>3 kill rounds</span><span>(.*?)</span>";
            int rounds3k = 0;
            try
            {
                rounds3k = Convert.ToInt32(Regex.Match(html, regex).Groups[1].ToString());
            }
            catch (Exception)
            {
            }
            

            regex = @"<span>4 kill rounds</span><span>(.*?)</span>";
            int rounds4k = 0;
            try
            {
                rounds4k = Convert.ToInt32(Regex.Match(html, regex).Groups[1].ToString());
            }
            catch (Exception)
            {
            }
            

            regex = @"<span>5 kill rounds</span><span>(.*?)</span>";
            int rounds5k = 0;
            try
            {
                rounds5k = Convert.ToInt32(Regex.Match(html, regex).Groups[1].ToString());
            }
            catch (Exception)
            {
            }
            


            return new PlayerStats(rating, adr, kast, kills, deaths, kdDiff, openingKillRatio, openingKillRating, rounds0k, rounds1k, rounds2k, rounds3k, rounds4k, rounds5k);
            
        }

        /// <summary>
        /// Returns true when both dates are "alltime" or both split into three dash-separated
        /// parts, and each filter passes its own Match check.
        /// </summary>
        private bool CheckFilters(string startDate, string endDate, string matchFilter, string rankingFilter, string mapFilter)
        {
            // Only the count of dash-separated parts is checked, so "a-b-c" passes; a missing
            // date fails the check.
            if (startDate == null || endDate == null) return false;
            // Case is ignored, so "AllTime" counts as all time.
            if (!(startDate.ToLower() == "alltime" && endDate.ToLower() == "alltime"))
            {
                List<string> dates = new List<string>() { startDate, endDate };

                for (int i = 0; i < 2; i++)
                {
                    var dateParts = dates[i].Split('-');
                    if (dateParts.Length != 3)
                        return false;
                }
            }

            // A failed date check returns before any filter is looked at.
            if (!MatchFilter.Match(matchFilter) || !RankFilter.Match(rankingFilter) || !MapFilter.Match(mapFilter)) return false;


            return true;
        }

        
    }
}

/*
 * Serves player data over Web API routes by fetching stats-site pages and pulling values out of
 * them with regular expressions and HtmlAgilityPack XPath queries. The id and name lookups first
 * search the players listing for a row link shaped like /stats/players/{id}/{nickname}, which
 * recovers whichever half the caller did not supply, and then pass both halves to ParsePlayer or
 * ParseStats. ParsePlayer reads the profile page and then calls ParseStats. ParseStats validates
 * the filters through CheckFilters, reads the summary page, and then reads the individual page
 * built from the same query. GetPlayerRanking reads the rating column of the filtered listing
 * table instead. A negative id, a rejected filter, or an id or name absent from the listing gives
 * null, while a missing single figure falls back to zero or an empty string.
 */
using HLTVApi.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;
using HtmlAgilityPack;

namespace HLTVApi.Controllers
{
    /// <summary>
    /// Routes use attribute routing, and two pairs of actions share a template, differing only in
    /// filter parameters that Web API binds from the query string by default.
    /// </summary>
    public class PlayerController : ApiController
    {
        [Route("api/Player/")]
        [HttpGet]
        public Player[] Get()
        {
            string html = HomeController.GetHTML("https://www.hltv.org/stats/players");

            // Group 1 holds whatever precedes the link inside the player cell, group 2 the id
            // segment and group 3 the nickname slug. The lazy groups end at the nearest slash or
            // quote that lets the rest of the pattern match.
            string pattern = "<td class=\\\"playerCol \\\">(.*?)<a href=\\\"/stats/players/(.*?)/(.*?)\\\"";

            var matchedIds = Regex.Matches(html, pattern);

            var players = new List<Player>();

            for (int i = 0; i < matchedIds.Count; i++)
            {
                // Pauses 1500 ms before players 0, 3, 6 and so on, so profile requests go out in
                // bursts of three. At i = 0 the pause comes before any profile request.
                if (i % 3 == 0)
                {
                    System.Threading.Thread.Sleep(1500);
                }

                // Convert.ToInt32 throws FormatException if the captured id segment is not a plain
                // integer.
                players.Add(
                    ParsePlayer(matchedIds[i].Groups[3].ToString(), Convert.ToInt32(matchedIds[i].Groups[2].ToString()))
                );
            }

            return players.ToArray();
        }

        [Route("api/Player/{id:int}")]
        [HttpGet]
        public Player Get(int id)
        {
            // Negative ids return null without any request, but zero still goes to the listing.
            if (id < 0)
            {
                return null;
            }

            string html = HomeController.GetHTML("https://www.hltv.org/stats/players");

            // The id is placed in the pattern and followed by a slash, so id 12 does not match a
            // link for 123, and group 2 then captures the nickname.
            string pattern = "<td class=\\\"playerCol \\\">(.*?)<a href=\\\"/stats/players/" + id + "/(.*?)\\\"";

            var match = Regex.Match(html, pattern);
            // When nothing matches, Groups[2] is an unsuccessful group whose text is empty, so the
            // check below catches a player absent from the listing.
            string nickname = match.Groups[2].ToString();

            if (nickname == string.Empty || nickname == null)
            {
                return null;
            }

            return ParsePlayer(nickname, id);
        }


        /// <summary>
        /// The alpha route constraint admits letters only, so names containing digits or symbols
        /// never reach this action.
        /// </summary>
        [Route("api/Player/GetByName/{name:alpha}")]
        [HttpGet]
        public Player GetByName(string name)
        {
            if (name == string.Empty)
            {
                return null;
            }

            string html = HomeController.GetHTML("https://www.hltv.org/stats/players");

            // The name is inserted into the pattern and matched case-insensitively below, so Abc
            // finds a link ending in abc, and group 2 captures the id between the two slashes.
            string pattern = "<td class=\\\"playerCol \\\">(.*?)<a href=\\\"/stats/players/(.*?)/"+ name + "\\\"";

            var match = Regex.Match(html, pattern, RegexOptions.IgnoreCase);
            string id = match.Groups[2].ToString();
       

            if (id == null || id == string.Empty)
            {
                return null;
            }

            // The caller's spelling of name, not the listing's, goes on to ParsePlayer, so it
            // shapes the profile URL and the returned nickname.
            return ParsePlayer(name, Convert.ToInt32(id));
        }

        [Route("api/Player/GetStats/{id:int}")]
        [HttpGet]
        public PlayerStats GetStats(int id, 
            string startDate, 
            string endDate, 
            string matchFilter, 
            string rankingFilter, 
            string mapFilter)
        {
            // Filters are not checked here; ParseStats hands them to CheckFilters after this
            // listing fetch, and a missing startDate or endDate fails there and yields null.
            if (id < 0)
            {
                return null;
            }

            string html = HomeController.GetHTML("https://www.hltv.org/stats/players");

            string pattern = "<td class=\\\"playerCol \\\">(.*?)<a href=\\\"/stats/players/" + id + "/(.*?)\\\"";

            var match = Regex.Match(html, pattern);
            string nickname = match.Groups[2].ToString();

            // As in Get(int), an unmatched id gives an empty nickname and null.
            if (nickname == string.Empty)
            {
                return null;
            }

            return ParseStats(nickname, id,
                startDate,
                endDate,
                matchFilter,
                rankingFilter,
                mapFilter);
        }

        /// <summary>
        /// Uses the same listing lookup as the filtered overload, then asks for stats over all time
        /// with every filter set to All.
        /// </summary>
        [Route("api/Player/GetStats/{id:int}")]
        [HttpGet]
        public PlayerStats GetStats(int id)
        {
            if (id < 0)
            {
                return null;
            }

            string html = HomeController.GetHTML("https://www.hltv.org/stats/players");

            string pattern = "<td class=\\\"playerCol \\\">(.*?)<a href=\\\"/stats/players/" + id + "/(.*?)\\\"";

            var match = Regex.Match(html, pattern);
            string nickname = match.Groups[2].ToString();

            if (nickname == string.Empty)
            {
                return null;
            }

            // The lower-case alltime here and the Alltime in ParsePlayer both pass, since
            // ParseStats and CheckFilters compare after ToLower.
            return ParseStats(nickname, id,
                "alltime",
                "alltime",
                "All",
                "All",
                "All");
        }


        [Route("api/Player/GetPlayerRanking/{id:int}")]
        [HttpGet]
        public PlayerRanking GetPlayerRanking(int id,
            string startDate,
            string endDate,
            string matchFilter,
            string rankingFilter,
            string mapFilter)
        {
            if (id < 0)
            {
                return null;
            }

            // Validation comes before any request on this path, whereas the GetStats path
            // validates inside ParseStats after fetching the listing.
            if (!CheckFilters(
                startDate,
                endDate,
                matchFilter,
                rankingFilter,
                mapFilter
                ))
            {
                return null;
            }

            // Values go into the URL as given, so on this path alltime is still sent as
            // startDate=alltime, unlike ParseStats, which leaves the dates out.
            string url = "https://www.hltv.org/stats/players?startDate="+ startDate +"&endDate="+ endDate +"&matchType="+ matchFilter +"&maps="+ mapFilter+ "&rankingFilter="+rankingFilter;
            string html = HomeController.GetHTML(url);

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            // An @class equality test compares the whole attribute string, so the table must carry
            // exactly these two classes in this order.
            var node = doc.DocumentNode
                .SelectSingleNode("//table[@class='stats-table player-ratings-table']");
            var tbody = node.SelectSingleNode(".//tbody");

            // Splitting a link such as /stats/players/123/abc on slashes gives "", stats, players,
            // 123, abc, so index 3 is the id segment, which is compared to id as text.
            var players = tbody
                .SelectNodes(".//tr")
                .Where(x =>
                x.SelectSingleNode(".//td[@class='playerCol ']")
                .SelectSingleNode(".//a")
                .Attributes["href"].Value.Split('/')[3] == id.ToString())
                .ToArray();

            HtmlNode player = null;

            if (players.Count() != 0)
            {
                // Single throws if the same id appears in more than one row.
                player = players.Single();
            }
            else
            {
                return null;
            }

            string name = player.SelectSingleNode(".//td[@class='playerCol ']")
                .SelectSingleNode(".//a").InnerText;

            // InvariantCulture makes the dot the decimal separator, so a cell reading 1.05 parses
            // as 1.05 whatever the server culture is.
            double rating = Convert.ToDouble(player.SelectSingleNode(".//td[@class='ratingCol']").InnerText, CultureInfo.InvariantCulture);

            return new PlayerRanking(id,
                name,
                rating);
        }


        [Route("api/Player/GetPlayerRanking/{id:int}")]
        [HttpGet]
        public PlayerRanking GetPlayerRanking(int id)
        {
            if (id < 0)
            {
                return null;
            }

            string url = "https://www.hltv.org/stats/players";
            string html = HomeController.GetHTML(url);

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            var node = doc.DocumentNode
                .SelectSingleNode("//table[@class='stats-table player-ratings-table']");
            var tbody = node.SelectSingleNode(".//tbody");

            var players = tbody
                .SelectNodes(".//tr")
                .Where(x =>
                x.SelectSingleNode(".//td[@class='playerCol ']")
                .SelectSingleNode(".//a")
                .Attributes["href"].Value.Split('/')[3] == id.ToString())
                .ToArray();

            HtmlNode player = null;

            if (players.Count() != 0)
            {
                player = players.Single();
            }
            else
            {
                return null;
            }

            string name = player.SelectSingleNode(".//td[@class='playerCol ']")
                .SelectSingleNode(".//a").InnerText;

            double rating = Convert.ToDouble(player.SelectSingleNode(".//td[@class='ratingCol']").InnerText, CultureInfo.InvariantCulture);

            return new PlayerRanking(id,
                name,
                rating);
        }

        /// <summary>
        /// Fetches the profile page by id and nickname and reads each optional field inside its own
        /// try, so a missing node leaves that field at its default. The real-name and social
        /// lookups sit outside any try, so a missing node there propagates as an exception to the
        /// caller.
        /// </summary>
        private Player ParsePlayer(string nickname, int id)
        {
            // Player info
            string url = "https://www.hltv.org/player/" + id + "/" + nickname;
            string html = HomeController.GetHTML(url);

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            var team = String.Empty;

            try
            {
                // Remove(0, 1) drops the first character of the link text, and a node that is
                // absent or has empty text lands in the catch and leaves team empty.
                team = doc.DocumentNode.SelectSingleNode("//div[@class='playerTeam']")
                    .SelectSingleNode(".//a").InnerText.Remove(0, 1);
            }
            catch (Exception)
            {

            }

            int age = 0;
            try
            {
                // Remove(2, 6) deletes characters 2 through 7 and keeps the rest. For an
                // 8-character text only the first two characters remain and are parsed as the age,
                // while a shorter text throws and leaves age at 0.
                age = Convert.ToInt32(doc.DocumentNode.SelectSingleNode("//div[@class='playerAge']")
                    .SelectSingleNode(".//span[@class='listRight']").InnerText.Remove(2, 6));
            }
            catch (Exception)
            {

            }

            // Remove(0, 1) drops the leading character before the name is split on single spaces.
            string realName = doc.DocumentNode.SelectSingleNode("//div[@class='playerRealname']")
                .InnerText.Remove(0, 1);

            // For a real name Ann Lee Park, the first word, Ann, becomes the first name.
            string firstName = realName.Split(' ')[0];
            // The words after the first make the last name, which a single-word name leaves
            // empty.
            string lastName = string.Join(" ", realName.Split(' ').Skip(1));

            string nationality = string.Empty;

            try
            {
                // The nationality is the title attribute of the first img inside the real-name
                // block.
                nationality = doc.DocumentNode.SelectSingleNode("//div[@class='playerRealname']")
                    .SelectSingleNode(".//img").Attributes["title"].Value;
            }
            catch (Exception)
            {

            }

            // socials is a deferred query over the link hrefs, so each Where below enumerates it
            // again from the nodes.
            var socials = doc.DocumentNode.SelectSingleNode("//div[@class='playerSocial']")
                .SelectNodes(".//a").Select(x => x.Attributes["href"].Value);

            string twitch = string.Empty;

            try
            {
                // Single throws both when no link and when more than one link contains the word,
                // and the catch leaves the field empty in either case.
                twitch = socials.Where(x => x.Contains("twitch"))
                     .Single();
            }
            catch (Exception) { }

            string twitter = string.Empty;

            try
            {
                twitter = socials.Where(x => x.Contains("twitter"))
                     .Single();
            }
            catch (Exception) { }

            string facebook = string.Empty;
            try
            {
                facebook = socials.Where(x => x.Contains("facebook"))
                     .Single();
            }
            catch (Exception) { }

            // Player Info End



            PlayerStats stats = ParseStats(nickname, id, 
                "Alltime",
                "Alltime",
                "All",
                "All",
                "All");

            // ParseStats returns null when CheckFilters rejects the fixed filters, and that null
            // is stored as the player's stats.
            return new Player(id,
                nickname,
                team,
                age,
                firstName,
                lastName,
                nationality,
                twitch,
                twitter,
                facebook,
                stats
                );
        }

        /// <summary>
        /// Reads two pages for one player: summary breakdown values from the overview page, and
        /// kill counts from the individual page, whose URL differs only by an inserted path
        /// segment. Every figure is parsed in its own try and stays 0 if it is absent or cannot be
        /// parsed.
        /// </summary>
        private PlayerStats ParseStats(string nickname, 
            int id, 
            string startDate,
            string endDate,
            string matchFilter,
            string rankingFilter,
            string mapFilter)
        {
            string url = string.Empty;

            if (!CheckFilters(startDate,
                endDate,
                matchFilter,
                rankingFilter,
                mapFilter))
            {
                return null;
            }

            // Given the CheckFilters result above, reaching this branch means both sides are
            // three-part dashed values, because a mix of alltime and a date has already been
            // rejected.
            if ((startDate.ToLower() != "alltime") ||
                (endDate.ToLower() != "alltime"))
            {
                url = String.Format("https://www.hltv.org/stats/players/{0}/{1}" +
                "?startDate={2}&endDate={3}&matchType={4}&maps={5}&rankingFilter={6}",
                id, nickname, startDate, endDate, matchFilter, mapFilter, rankingFilter);
            }
            else
            {
                url = String.Format("https://www.hltv.org/stats/players/{0}/{1}" +
                "?matchType={2}&maps={3}&rankingFilter={4}",
                id, nickname, matchFilter, mapFilter, rankingFilter);
            }

            string html = HomeController.GetHTML(url);

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            // A page without breakdown rows gives null, so every figure below stays 0.
            var matchStats = doc.DocumentNode
                .SelectNodes(".//div[@class='summaryStatBreakdownRow']")
                ?.Select(x => x.SelectNodes("//div[contains(@class, 'summaryStatBreakdown ')]"))
                .ToArray();

            double rating = 0;
            try
            {
                // The cell is chosen by sub-header text, not by position, and an index beyond
                // matchStats throws into the catch.
                rating = Convert.ToDouble(matchStats[0]
                            .Where(x => x.SelectSingleNode(".//div[@class='summaryStatBreakdownSubHeader']")
                                .InnerText.Contains("Rating"))
                                .First()
                                .SelectSingleNode(".//div[@class='summaryStatBreakdownDataValue']")
                                .InnerText, CultureInfo.InvariantCulture
                            );
            }
            catch (Exception)
            {

            }

            double adr = 0;
            try
            {
                adr = Convert.ToDouble(matchStats[1]
                            .Where(x => x.SelectSingleNode(".//div[@class='summaryStatBreakdownSubHeader']")
                                .InnerText.Contains("ADR"))
                                .First()
                                .SelectSingleNode(".//div[@class='summaryStatBreakdownDataValue']")
                                .InnerText, CultureInfo.InvariantCulture
                            );
            }
            catch (Exception)
            {

            }

            double kast = 0;
            try
            {
                // Remove(4, 1) deletes the fifth character, so 72.5% becomes 72.5, while a text
                // shorter than five characters throws and leaves kast at 0.
                kast = Convert.ToDouble(matchStats[1]
                            .Where(x => x.SelectSingleNode(".//div[@class='summaryStatBreakdownSubHeader']")
                                .InnerText.Contains("KAST"))
                                .First()
                                        .SelectSingleNode(".//div[@class='summaryStatBreakdownDataValue']")
                                        .InnerText.Remove(4, 1), // To replace % symbol
                                        CultureInfo.InvariantCulture
                                );
            }
            catch (Exception)
            {

            }

            // The individual page takes the same query as the URL above, which leaves out the
            // dates for all time.
            url = url.Replace("/stats/players/", "/stats/players/individual/");
            // This second fetch reuses the query string and filters already built into url.
            html = HomeController.GetHTML(url);

            // The label span and value span must be adjacent with no whitespace between them, and
            // the lazy group ends at the first closing span.
            string pattern = "<span>Kills</span><span>(.*?)</span>";
            int kills = 0;
            try
            {
                // A failed match yields an empty group, and Convert.ToInt32 throws on an empty
                // string or on a value with a thousands separator, so the catch leaves 0.
                kills = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            }
            catch (Exception)
            {

            }

            pattern = "<span>Deaths</span><span>(.*?)</span>";
            int deaths = 0;
            try
            {
                deaths = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            }
            catch (Exception)
            {

            }


            // The dot after diff is a regex wildcard that matches any one character, and a leading
            // plus or minus sign parses as part of the integer.
            pattern = "K - D diff.</span><span>(.*?)</span>";
            int kdDiff = 0;
            try
            {
                kdDiff = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            }
            catch (Exception)
            {

            }

            pattern = "<span>Opening kill ratio</span><span>(.*?)</span>";
            double openingKillRatio = 0;
            try
            {
                // Parsing uses the dot as the decimal separator, as for the summary figures.
                openingKillRatio = Convert.ToDouble(Regex.Match(html, pattern).Groups[1].ToString(), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {

            }


            pattern = "<span>Opening kill rating</span><span>(.*?)</span>";
            double openingKillRating = 0;
            try
            {
                openingKillRating = Convert.ToDouble(Regex.Match(html, pattern).Groups[1].ToString(), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {

            }


            // These six lookups differ only in the digit in the label, 0 through 5, and each falls
            // back to 0 on its own.
            pattern = "<span>0 kill rounds</span><span>(.*?)</span>";
            int zeroKillRounds = 0;
            try
            {
                zeroKillRounds = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            }
            catch (Exception)
            {

            }

            pattern = "<span>1 kill rounds</span><span>(.*?)</span>";
            int oneKillRounds = 0;
            try
            {
                oneKillRounds = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            }
            catch (Exception)
            {

            }

            pattern = "<span>2 kill rounds</span><span>(.*?)</span>";
            int twoKillRounds = 0;
            try
            {
                twoKillRounds = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            }
            catch (Exception)
            {

            }

            pattern = "<span>3 kill rounds</span><span>(.*?)</span>";
            int threeKillRounds = 0;
            try
            {
                threeKillRounds = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            }
            catch (Exception)
            {

            }

            pattern = "<span>4 kill rounds</span><span>(.*?)</span>";
            int fourKillRounds = 0;
            try
            {
                fourKillRounds = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            }
            catch (Exception)
            {

            }

            pattern = "<span>5 kill rounds</span><span>(.*?)</span>";
            int fiveKillRounds = 0;
            try
            {
                fiveKillRounds = Convert.ToInt32(Regex.Match(html, pattern).Groups[1].ToString());
            }
            catch (Exception)
            {

            }

            // Arguments are positional, so swapping two values of the same type would still
            // compile.
            return new PlayerStats(
                rating,
                adr,
                kast,
                kills,
                deaths,
                kdDiff,
                openingKillRatio,
                openingKillRating,
                zeroKillRounds,
                oneKillRounds,
                twoKillRounds,
                threeKillRounds,
                fourKillRounds,
                fiveKillRounds
                );
        }

        /// <summary>
        /// Returns false when a date side fails the shape check or any filter is rejected by its
        /// matcher, and when a date is missing.
        /// </summary>
        private bool CheckFilters(string startDate,
                string endDate,
                string matchFilter,
                string rankingFilter,
                string mapFilter)
        {
            // Dates left out of the query string arrive as null and fail here, before the ToLower
            // calls below.
            if (startDate == null || endDate == null)
            {
                return false;
            }

            // The date shape is checked only when a side differs from alltime, and then both sides
            // must split into exactly three dash-separated parts. So x-y-z with x-y-z passes,
            // while alltime on one side fails, and the parts themselves are not checked as
            // numbers.
            if (!(startDate.ToLower() == "alltime" &&
                endDate.ToLower() == "alltime"))
            {
                var dates = new List<string>() { startDate, endDate };
                for (int i = 0; i < 2; i++)
                {
                    var dateParts = dates[i].Split('-');
                    if (dateParts.Length != 3)
                    {
                        return false;
                    }
                }
            }


            // Each filter goes to its own Match method, and the || chain stops at the first
            // rejection.
            if (!MatchFilter.Match(matchFilter)
                || !RankFilter.Match(rankingFilter)
                || !MapFilter.Match(mapFilter))
            {
                return false;
            }

            return true;
        }

    }
}

/*
 * Serves three GET endpoints that scrape the HLTV website with HtmlAgilityPack and return model
 * objects, fetching every page through HomeController.GetHTML. The list endpoint reads the
 * ongoing-events block and hands each link to ParseEvent. The by-id endpoint first turns the
 * numeric id into an "events/{id}/slug" path with GetLink, which searches the events page and then
 * pages through the archive, and passes that path to ParseEvent. ParseEvent fetches one event page
 * and fills an Event, with defaults for most sections that are missing or unreadable. GetStats
 * reads a single player-ratings table, and its numbers are parsed under the request culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using HLTVAPI1.Models;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Mvc;

namespace HLTVAPI1.Controllers
{
    /// <summary>
    /// ApiController requires attribute routing, so each action carries its own full route and the
    /// class has no route prefix.
    /// </summary>
    [ApiController]
    public class EventController : ControllerBase
    {
        /// <summary>
        /// Returns one Event per ongoing event, in page order; each one costs a separate page fetch
        /// inside ParseEvent, so the response time grows with the number of ongoing events.
        /// </summary>
        [Route("api/Event/")]
        [HttpGet]
        public HLTVAPI1.Models.Event[] Get()
        {
            var link = @"https://www.hltv.org/events";
            var source = HomeController.GetHTML(link);
            var document = new HtmlDocument();
            document.LoadHtml(source);
            // Only the first element with exactly this class value is read.
            var rootNode = document.DocumentNode.SelectSingleNode("//div[@class='ongoing-event-holder']");
            // SelectSingleNode and SelectNodes return null when nothing matches, so these chained
            // calls require the ongoing-events block and its links to be present. The leading "/"
            // of each href is dropped, as ParseEvent takes "events/{id}/slug".
            var eventLinks = rootNode.SelectNodes(".//a[@class='a-reset ongoing-event']").Select(x => x.Attributes["href"].Value.TrimStart('/'));
            var answer = new List<HLTVAPI1.Models.Event>() { };

            foreach (var eventLink in eventLinks)
            {
                answer.Add(ParseEvent(eventLink));
            }

            return answer.ToArray();
        }

        /// <summary>
        /// The int constraint makes a non-numeric id miss this route instead of binding to 0.
        /// </summary>
        [Route("api/Event/{id:int}")]
        [HttpGet]
        public HLTVAPI1.Models.Event Get(int id)
        {
            // GetLink returns null when the id is found nowhere; ParseEvent then returns null, and
            // that null is the action's result.
            var link = GetLink(id);
            return ParseEvent(link);
        }

        [Route("api/Event/GetStats/{id:int}")]
        [HttpGet]
        public EventStats[] GetStats(int id)
        {
            // The id goes into the query string as is; since it is an int, it needs no escaping.
            var link = $"https://www.hltv.org/stats/players?event={id}";
            var source = HomeController.GetHTML(link);

            var document = new HtmlDocument();
            document.LoadHtml(source);

            // These class tests compare the whole attribute string, so the table must carry
            // exactly these two classes in this order.
            var rootNode = document.DocumentNode.SelectSingleNode("//table[@class='stats-table player-ratings-table']");
            var bodyNode = rootNode.SelectSingleNode(".//tbody");

            var rows = bodyNode.SelectNodes(".//tr");
            var answer = new List<EventStats>() { };

            foreach (var row in rows)
            {
                // The player cell's class is compared with its trailing space included, so a cell
                // whose class is just "playerCol" would not match.
                var playerName = row.SelectSingleNode(".//td[@class='playerCol ']").SelectSingleNode(".//a").InnerText;
                var teamName = row.SelectSingleNode(".//td[@class='teamCol']").SelectSingleNode(".//a").InnerText;
                // The statsDetail cells are in document order: index 0 is parsed as the map count
                // and index 1 as the kd value.
                var fields = row.SelectNodes(".//td[@class='statsDetail']");
                var maps = int.Parse(fields[0].InnerText);

                var kd = System.Convert.ToDouble(fields[1].InnerText);
                // int.Parse accepts a leading sign, so a cell of "+25" yields 25 and "-3" yields
                // -3; any other non-digit text throws.
                var kddiff = int.Parse(row.SelectSingleNode(".//td[contains(@class, 'kdDiffCol')]").InnerText);
                var rating = System.Convert.ToDouble(row.SelectSingleNode(".//td[contains(@class, 'ratingCol')]").InnerText);

                answer.Add(new EventStats(playerName, teamName, maps, kddiff, kd, rating));
            }

            return answer.ToArray();
        }

        /// <summary>
        /// Turns a numeric event id into the relative path ParseEvent expects, or null when neither
        /// the events page nor the archive has it. For id 1234 and an anchor href of
        /// "/events/1234/some-cup", it returns "events/1234/some-cup".
        /// </summary>
        private string GetLink(int id)
        {
            var link = $"https://www.hltv.org/events";
            var source = HomeController.GetHTML(link);
            // The full namespace is needed because HLTVAPI1.Models also declares a Match class and
            // both namespaces are imported, so the short name would be ambiguous.
            System.Text.RegularExpressions.Match match = null;
            // In the regex each \" matches a plain double quote; the lazy (.*?) stops at the first
            // quote after the id, so group 1 holds only the slug.
            var pattern = $"<a href=\\\"/events/{id}/(.*?)\\\" class=\\\"a-reset ongoing-event\\\">";
            // A failed Regex.Match gives a Match whose Value is empty. The three anchor classes
            // are tried in this order, and the first hit wins.
            if ((match = Regex.Match(source, pattern)).Value != string.Empty)
                return $"events/{id}/{match.Groups[1]}";
            pattern = $"<a href=\\\"/events/{id}/(.*?)\\\" class=\\\"a-reset standard-box big-event\\\">";
            if ((match = Regex.Match(source, pattern)).Value != string.Empty)
                return $"events/{id}/{match.Groups[1]}";
            pattern = $"<a href=\\\"/events/{id}/(.*?)\\\" class=\\\"a-reset small-event standard-box\\\">";
            if ((match = Regex.Match(source, pattern)).Value != string.Empty)
                return $"events/{id}/{match.Groups[1]}";


            // If the id is not on the events page, the search falls back to the archive, which is
            // searched only for small-event anchors and is paged by an offset query.
            link = $"https://www.hltv.org/events/archive";
            source = HomeController.GetHTML(link);
            pattern = $"<a href=\\\"/events/{id}/(.*?)\\\" class=\\\"a-reset small-event standard-box\\\">";
            // Group 1 here captures the id of the first small-event anchor on a page; it is used
            // only to decide whether to keep paging.
            var anyEventPattern = "<a href=\\\"/events/(.*?)/(.*?)\\\" class=\\\"a-reset small-event standard-box\\\">";
            var offset = 0;
            var i = 0;
            // Paging goes on while the id is missing and the first id on the page plus 300 is
            // still above the target. For example, with a first id of 5000 and a target of 4800,
            // 5300 is greater than 4800, so another page is fetched. A page past the end of the
            // archive has no event link, which ends the search.
            while ((match = Regex.Match(source, pattern)).Value == string.Empty
                && int.TryParse(Regex.Match(source, anyEventPattern).Groups[1].ToString(), out var firstId) && firstId + 300 > id)
            {
                // Each step moves the offset 50 entries further into the archive.
                offset += 50;
                // The sleep runs when i is 0, 3, 6 and so on, pausing 2.5 seconds before the
                // first, fourth and seventh archive fetches.
                if (i++ % 3 == 0)
                    Thread.Sleep(2500);
                source = HomeController.GetHTML(link + "?" + "offset=" + offset);
            }
            // match comes from the last page read; if the loop stopped without finding the id,
            // group 1 is empty and null is returned.
            if (match.Groups[1].ToString() == string.Empty)
                return null;
            return $"events/{id}/{match.Groups[1].ToString()}";
        }

        /// <summary>
        /// Expects a link of the form "events/{id}/slug" with no leading slash, because the site
        /// root with its trailing slash is prefixed. A null link returns null before any request is
        /// made.
        /// </summary>
        private HLTVAPI1.Models.Event ParseEvent(string link)
        {
            if (link == null)
                return null;
            var source = HomeController.GetHTML("https://www.hltv.org/" + link);

            // "events/1234/some-cup" splits into events, 1234 and some-cup, so element 1 gives
            // 1234; a non-numeric segment throws FormatException.
            var eventID = Convert.ToInt32(link.Split('/')[1]);

            var document = new HtmlDocument();
            document.LoadHtml(source);

            //Prize Pool
            var rootNode = document.DocumentNode.SelectSingleNode("//td[@class='prizepool text-ellipsis']");
            // Stays 0 when the cell is missing (the null node throws inside the try) or its text
            // is not a currency amount; under en-US, "$1,000,000" parses to 1000000.
            var prizePool = 0;
            try
            {
                prizePool = int.Parse(rootNode.InnerText, System.Globalization.NumberStyles.Currency);
            }
            catch (Exception) { }

            //Dates
            rootNode = document.DocumentNode.SelectSingleNode("//td[@class='eventdate']");
            // The start and end spans differ only in their data-time-format value; data-unix is
            // read as milliseconds since the Unix epoch.
            var pattern = "<span class=\\\"\\\" data-time-format=\\\"MMM do\\\" data-unix=\\\"(.*?)\\\">";
            // The epoch is also the fallback: a missing cell or span makes InnerHtml or
            // Convert.ToInt64 throw, and the catch keeps the epoch. For example, 86400000 adds
            // exactly one day.
            var startDate = new DateTime(1970, 1, 1);
            try
            {
                startDate = startDate.AddMilliseconds(Convert.ToInt64(Regex.Match(rootNode.InnerHtml, pattern).Groups[1].ToString()));
            }
            catch (Exception) { }
            pattern = "<span class=\\\"\\\" data-time-format=\\\"MMM do yyy\\\" data-unix=\\\"(.*?)\\\">";
            var endDate = new DateTime(1970, 1, 1);
            try
            {
                endDate = endDate.AddMilliseconds(Convert.ToInt64(Regex.Match(rootNode.InnerHtml, pattern).Groups[1].ToString()));
            }
            catch (Exception) { }

            // Participants
            var teamsAmount = 0;
            // Only a missing cell is handled here: a present cell must hold an integer, or
            // Convert.ToInt32 throws out of ParseEvent.
            rootNode = document.DocumentNode.SelectSingleNode("//td[@class='teamsNumber']");
            if (rootNode != null)
                teamsAmount = Convert.ToInt32(rootNode.InnerText);

            //Location
            rootNode = document.DocumentNode.SelectSingleNode("//td[contains(@class, 'location')]");
            var location = string.Empty;
            if (rootNode != null)
            {
                location = rootNode.SelectSingleNode(".//span[@class='text-ellipsis']").InnerText;
            }

            // Maps
            rootNode = document.DocumentNode.SelectSingleNode("//div[@class='map-pool standard-box padding flex-margin']");
            // MapPool ends up as the names found, or null when the block or its name divs are
            // missing, because SelectNodes returns null and the chained call then throws.
            var maps = new string[] { };
            try
            {
                maps = rootNode.SelectNodes(".//div[@class='map-pool-map-name']").Select(x => x.InnerText).ToArray();
            }
            catch (Exception) { maps = null; }

            // Formats
            rootNode = document.DocumentNode.SelectSingleNode("//table[@class='formats table']");
            // Each row becomes one Format from its header and data cells, in order, and every row
            // must have both cells.
            var formats = new List<Format>() { };
            if (rootNode != null)
            {
                var formatsNodes = rootNode.SelectNodes(".//tr");
                foreach (var format in formatsNodes)
                {
                    var stage = format.SelectSingleNode(".//td[@class='format-header']").InnerText;
                    var process = format.SelectSingleNode(".//td[@class='format-data']").InnerText;

                    formats.Add(new Format(stage, process));
                }
            }

            //Placements
            rootNode = document.DocumentNode.SelectSingleNode("//div[@class='placements']");
            // Adds one entry per placement div in page order. A missing prizeMoney div or a
            // non-currency prize records 0, so the positions stay aligned.
            var placements = new List<int>() { };
            if (rootNode != null)
            {
                var placementNodes = rootNode.SelectNodes(".//div[@class='placement']");
                foreach (var placement in placementNodes)
                {
                    var p = 0;
                    try
                    {

                        p = int.Parse(placement.SelectSingleNode(".//div[@class='prizeMoney']").InnerText, System.Globalization.NumberStyles.Currency);
                    }
                    catch (Exception)
                    {
                        p = 0;
                    }
                    placements.Add(p);
                }
            }

            //Teams
            rootNode = document.DocumentNode.SelectSingleNode("//div[@class='teams-attending grid']");
            // Team names come from the text div inside each team-name div, in page order.
            var teams = new List<string>() { };
            if (rootNode != null)
            {
                var teamsNodes = rootNode.SelectNodes(".//div[@class='team-name']");
                foreach (var team in teamsNodes)
                {
                    teams.Add(team.SelectSingleNode(".//div[@class='text']").InnerText);
                }
            }
            // Placements become the distribution argument; maps may be null, while formats,
            // placements and teams are always arrays.
            return new HLTVAPI1.Models.Event(eventID, prizePool, startDate, endDate, teamsAmount, location, maps, formats.ToArray(), placements.ToArray(), teams.ToArray());
        }
    }
}

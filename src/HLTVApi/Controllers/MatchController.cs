/*
 * Scrapes match data from HLTV pages with HtmlAgilityPack and serves it through three Web API
 * endpoints. The list endpoint collects id and slug pairs for live and upcoming matches from the
 * matches page, then fetches each match page through ParseMatch. ParseMatch builds a Match from
 * the team box, map holders, veto boxes, lineups, streams and head-to-head sections. The
 * single-match and stats endpoints first turn an id into its URL slug with GetLink. GetLink
 * searches the results pages and then falls back to the matches page. Every page fetch goes
 * through HomeController.GetHTML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Http;
using HLTVApi.Models;
using HtmlAgilityPack;

namespace HLTVApi.Controllers
{
	public class MatchController : ApiController
	{
		/// <summary>
		/// Returns the live matches first, then the upcoming ones, each in page order. Every entry
		/// costs one more page fetch in ParseMatch.
		/// </summary>
		[Route("api/Match/")]
		[HttpGet]
		public List<Match> Get()
		{
			var link = "https://www.hltv.org/matches";
			var html = HomeController.GetHTML(link);

			var doc = new HtmlDocument();
			doc.LoadHtml(html);

			var liveMatches = doc.DocumentNode.SelectNodes("//div[@class='live-match']");

			var ids = new List<int>();
			var matchLinks = new List<string>();

			// SelectNodes returns null when nothing matches, so the null check lets a page with no
			// live matches yield an empty live section.
			for (var i = 0; liveMatches != null && i < liveMatches.Count; i++)
			{
				var matchDiv = liveMatches[i];

				// Pauses 3.5 seconds on entries 0, 3, 6 and so on. The pauses happen while links
				// are collected, before any match page is fetched.
				if (i % 3 == 0)
				{
					System.Threading.Thread.Sleep(3500);
				}
                				
				// An href such as "/matches/12345/team-a-vs-team-b" splits into "", "matches",
				// "12345" and the slug, so index 2 is the id and index 3 is the slug.
				var hrefParts = matchDiv.SelectSingleNode(".//a[@class='a-reset']").Attributes["href"].Value.Split('/');
				ids.Add(Convert.ToInt32(hrefParts[2]));
				matchLinks.Add(hrefParts[3]);
			}

			var matches = new List<Match>();
			for (var i = 0; i < ids.Count; i++)
			{
				matches.Add(ParseMatch(matchLinks[i], ids[i]));
			}

			var upcomingMatches = doc.DocumentNode.SelectNodes("//div[@class='upcoming-match standard-box']");

			// The lists are reset so the live matches already parsed are not fetched again.
			ids = new List<int>();
			matchLinks = new List<string>();

			// As in the live loop, a page without upcoming matches adds none.
			for (var i = 0; upcomingMatches != null && i < upcomingMatches.Count; i++)
			{
				var matchDiv = upcomingMatches[i];

				var teamLines = matchDiv.SelectNodes(".//div[@class='line-align']");
				// Entries that do not have exactly two line-align divs are skipped. The pause test
				// still uses the index over all entries, so a pause happens only when a kept entry
				// sits at an index divisible by 3.
				if (teamLines != null && teamLines.Count == 2)
				{
					if (i % 3 == 0)
					{
						System.Threading.Thread.Sleep(3500);
					}

					var hrefParts = matchDiv.SelectSingleNode(".//a[@class='a-reset']").Attributes["href"].Value.Split('/');
					ids.Add(Convert.ToInt32(hrefParts[2]));
					matchLinks.Add(hrefParts[3]);
				}
			}

			for (var i = 0; i < ids.Count; i++)
			{
				matches.Add(ParseMatch(matchLinks[i], ids[i]));
			}

			return matches;
		}

		/// <summary>
		/// If GetLink finds nothing it returns null, and ParseMatch then builds the URL with an
		/// empty slug.
		/// </summary>
		[Route("api/Match/{id:int}")]
		[HttpGet]
		public Match Get(int id)
		{
			var matchLink = GetLink(id);

			return ParseMatch(matchLink, id);
		}

		/// <summary>
		/// Follows the match page to its detailed-stats link and parses that page. It returns null
		/// only when the stats page fetch itself returns null.
		/// </summary>
		[Route("api/Match/GetStats/{id:int}")]
		[HttpGet]
		public MatchStats GetStats(int id)
		{
			var matchLink = GetLink(id);

			var link = "https://www.hltv.org/matches/" + id + "/" + matchLink;
			var html = HomeController.GetHTML(link);

			var doc = new HtmlDocument();
			doc.LoadHtml(html);

			// The href from the first link in the detailed-stats box is appended to the site root.
			link = "https://www.hltv.org/" + doc.DocumentNode.SelectSingleNode("//div[@class='small-padding stats-detailed-stats']").SelectSingleNode(".//a").Attributes["href"].Value;
			html = HomeController.GetHTML(link);
			if (html == null)
			{
				return null;
			}
			doc = new HtmlDocument();
			doc.LoadHtml(html);

			// Each summary row holds a title and a "team1:team2" value. For example, "1.05:0.98"
			// gives ratings of 1.05 and 0.98.
			var matchStats = doc.DocumentNode.SelectSingleNode("//div[@class='match-info-box-con']").SelectNodes(".//div[@class='match-info-row']");

			// A total whose row is missing stays 0.
			double team1Rating = 0;
			double team2Rating = 0;

			int team1FirstKills = 0;
			int team2FirstKills = 0;

			int team1ClutchesWon = 0;
			int team2ClutchesWon = 0;

			foreach (var matchStat in matchStats)
			{
				var title = matchStat.SelectSingleNode(".//div[@class='bold']").InnerText;

				var data = matchStat.SelectSingleNode(".//div[@class='right']").InnerText.Split(':');

				// Titles must match exactly. Rows with any other title are ignored.
				switch (title)
				{
					case "Team rating":
						team1Rating = Convert.ToDouble(data[0], CultureInfo.InvariantCulture);
						team2Rating = Convert.ToDouble(data[1], CultureInfo.InvariantCulture);
						break;

					case "First kills":
						team1FirstKills = Convert.ToInt32(data[0]);
						team2FirstKills = Convert.ToInt32(data[1]);
						break;

					case "Clutches won":
						team1ClutchesWon = Convert.ToInt32(data[0]);
						team2ClutchesWon = Convert.ToInt32(data[1]);
						break;
				}
			}

			// Players from every stats table are appended to one array in page order, with no team
			// marker.
			var playerTables = doc.DocumentNode.SelectNodes("//table[@class='stats-table']");

			var players = new List<MatchPlayerStats>();
			foreach (var playerTable in playerTables)
			{
				var playerRows = playerTable.SelectNodes(".//tbody//tr");

				foreach (var playerRow in playerRows)
				{
					var name = playerRow.SelectSingleNode(".//td[@class='st-player']").SelectSingleNode(".//a").InnerText;

					// A kills cell such as "20 (8)" splits on the space. The kills come from the
					// first part, and the regex pulls the headshots, 8, from the bracketed part.
					// The assists cell is read the same way.
					var killsHeadshots = playerRow.SelectSingleNode(".//td[@class='st-kills']").InnerText.Split(' ');

					var kills = Convert.ToInt32(killsHeadshots[0]);
					var headshots = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(killsHeadshots[1], @"\d+").Value);

					var assistsFlash = playerRow.SelectSingleNode(".//td[@class='st-assists']").InnerText.Split(' ');
					var assists = Convert.ToInt32(assistsFlash[0]);
					var assistsFlashCount = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(assistsFlash[1], @"\d+").Value);

					var deaths = Convert.ToInt32(playerRow.SelectSingleNode(".//td[@class='st-deaths']").InnerText);

					// This value comes from the st-kdratio cell with its percent sign removed, so
					// "72.5%" becomes 72.5. The invariant culture makes "." the decimal separator.
					var kast = Convert.ToDouble(playerRow.SelectSingleNode(".//td[@class='st-kdratio']").InnerText.Replace("%", ""), CultureInfo.InvariantCulture);
					var adr = Convert.ToDouble(playerRow.SelectSingleNode(".//td[@class='st-adr']").InnerText, CultureInfo.InvariantCulture);

					// The cell is found with contains on its class, and its value is parsed as a
					// signed integer, so "-2" gives -2.
					var firstKills = Convert.ToInt32(playerRow.SelectSingleNode(".//td[contains(@class, 'st-fkdiff')]").InnerText);
					var rating = Convert.ToDouble(playerRow.SelectSingleNode(".//td[@class='st-rating']").InnerText, CultureInfo.InvariantCulture);

					players.Add(new MatchPlayerStats(name, kills, headshots, assists, assistsFlashCount, deaths, kast, adr, firstKills, rating));
				}
			}

			return new MatchStats(team1Rating, team2Rating, team1FirstKills, team2FirstKills, team1ClutchesWon, team2ClutchesWon, players.ToArray());
		}

		private Match ParseMatch(string matchLink, int id)
		{
			var link = "https://www.hltv.org/matches/" + id + "/" + matchLink;

			var html = HomeController.GetHTML(link);

			var doc = new HtmlDocument();
			doc.LoadHtml(html);

			var teamsBox = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'teamsBox')]");

			// When teamsBox is absent, the names, ids and countries keep their defaults of null
			// and 0, and the status stays empty.
			var names = new string[2];
			if (teamsBox != null)
			{
				// Names come in page order. The array length follows the number of teamName divs
				// rather than a fixed 2.
				names = teamsBox.SelectNodes(".//div[@class='teamName']").Select(x => x.InnerText).ToArray();
			}

			var ids = new int[2];
			if (teamsBox != null)
			{
				// A team without a link gets -1, which sets it apart from the 0 left when teamsBox
				// is absent. The team href is "/team/{id}/...", so index 2 after the split is the
				// id.
				try
				{
					ids[0] = Convert.ToInt32(teamsBox.SelectSingleNode(".//div[@class='team1-gradient']").SelectSingleNode(".//a").Attributes["href"].Value.Split('/')[2]);
				}
				catch (Exception)
				{
					ids[0] = -1;
				}

				try
				{
					ids[1] = Convert.ToInt32(teamsBox.SelectSingleNode(".//div[@class='team2-gradient']").SelectSingleNode(".//a").Attributes["href"].Value.Split('/')[2]);
				}
				catch (Exception)
				{
					ids[1] = -1;
				}
			}

			var countries = new string[2];
			if (teamsBox != null)
			{
				// The class values include a trailing space and must match exactly.
				var countryOne = teamsBox.SelectSingleNode(".//img[@class='team1 ']").Attributes["title"].Value;
				var countryTwo = teamsBox.SelectSingleNode(".//img[@class='team2 ']").Attributes["title"].Value;

				countries = new string[] { countryOne, countryTwo };
			}

			var status = string.Empty;

			if (teamsBox != null)
			{
				var countdown = teamsBox.SelectSingleNode(".//div[contains(@class, 'countdown')]");

				// Any countdown text other than exactly "LIVE" or "Match over" counts as upcoming.
				if (countdown.InnerText == "LIVE")
				{
					status = MatchStatus.Live;
				}
				else if (countdown.InnerText == "Match over")
				{
					status = MatchStatus.Over;
				}
				else
				{
					status = MatchStatus.Upcoming;
				}
			}

			var maps = doc.DocumentNode.SelectNodes("//div[@class='mapholder']");

			// The format comes from the number of map holders, so three holders give "BO3".
			var format = "BO" + maps.Count;

			var winner = string.Empty;
			var score = string.Empty;

			if (status == MatchStatus.Over)
			{
				// The team that has a "won" score is treated as the winner. The other team's score
				// carries "lost".
				var teams = teamsBox.SelectNodes(".//team");
				// Team 1 wins if its node has a won div. Otherwise team 2 is taken as the winner.
				// The score is written winner first, so "2-1".
				if (teams[0].SelectSingleNode(".//div[@class='won']") != null)
				{
					winner = names[0];
					var winnerScore = teams[0].SelectSingleNode(".//div[@class='won']").InnerText;
					var loserScore = teams[1].SelectSingleNode(".//div[@class='lost']").InnerText;

					score = winnerScore + "-" + loserScore;
				}
				else
				{
					winner = names[1];
					var winnerScore = teams[1].SelectSingleNode(".//div[@class='won']").InnerText;
					var loserScore = teams[0].SelectSingleNode(".//div[@class='lost']").InnerText;

					score = winnerScore + "-" + loserScore;
				}
			}

			var mapBans = string.Empty;

			// Live matches keep an empty mapBans.
			if (status == MatchStatus.Over || status == MatchStatus.Upcoming)
			{
				var mapDivs = doc.DocumentNode.SelectNodes("//div[contains(@class, 'standard-box veto-box')]");
				// The bans are read from the fifth box, so a page with fewer boxes leaves them empty.
				if (mapDivs.Count > 4)
				{
					mapBans = mapDivs.ElementAt(4).InnerText;
				}
			}

			// The first two nodes whose class contains "players" are taken as team 1 and team 2 in
			// page order.
			var matchPlayersBox = doc.DocumentNode.SelectNodes(".//div[contains(@class, 'players')]");
			var team1Lineup = matchPlayersBox.ElementAt(0);
			var team2Lineup = matchPlayersBox.ElementAt(1);

			string[] team1Players = team1Lineup.SelectNodes(".//div[@class='text-ellipsis']").Select(x => x.InnerText).ToArray();
			string[] team2Players = team2Lineup.SelectNodes(".//div[@class='text-ellipsis']").Select(x => x.InnerText).ToArray();

			// data-unix is read as milliseconds after the Unix epoch. The DateTime has Unspecified
			// kind. Without teamsBox the timestamp stays at the epoch.
			var timestampMatch = new DateTime(1970, 1, 1);
			if (teamsBox != null)
			{
				var data = teamsBox.SelectSingleNode(".//div[@class='time']").Attributes["data-unix"].Value;
				timestampMatch = timestampMatch.AddMilliseconds(Convert.ToInt64(data));
			}

			var streamDiv = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'streams')]");
			// Without a streams div, the result is a one-element array holding null.
			var liveStreamLinks = new string[1];
			if (streamDiv != null)
			{
				liveStreamLinks = streamDiv.SelectNodes(".//div[@class='stream-box-embed']").Select(x => x.Attributes["data-stream-embed"].Value).ToArray();
			}

			var isLive = status == MatchStatus.Live;

			var head2HeadDiv = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'head-to-head')]");
			// The three totals are read by position, so they rely on exactly this column order.
			var totalScores = head2HeadDiv.SelectNodes(".//div[contains(@class, 'flexbox-column flexbox-center grow')]");

			// The three totals are team 1 wins, ties and team 2 wins, in page order.
			var team1Wins = Convert.ToInt32(totalScores[0].SelectSingleNode(".//div[@class='bold']").InnerText);
			var team2Wins = Convert.ToInt32(totalScores[2].SelectSingleNode(".//div[@class='bold']").InnerText);
			var ties = Convert.ToInt32(totalScores[1].SelectSingleNode(".//div[@class='bold']").InnerText);

			var head2HeadListing = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'head-to-head-listing')]");

			// This path searches only the listing. The class value contains two trailing spaces.
			var h2hMatches = head2HeadListing.SelectNodes(".//tr[contains(@class, 'row nowrap  ')]");

			var h2hMatchesList = new List<HeadToHeadMatch>();

			if (h2hMatches != null)
			{
				foreach (var h2hm in h2hMatches)
				{
					// Each row's data-unix is converted to a DateTime in the same millisecond way
					// as the match time.
					var timestamp = Convert.ToInt64(h2hm.SelectSingleNode(".//td[@class='date']").SelectSingleNode(".//span").Attributes["data-unix"].Value);

					var datetime = new DateTime(1970, 1, 1).AddMilliseconds(timestamp);

					var tournament = h2hm.SelectSingleNode(".//td[@class='event text-ellipsis  ']").Attributes["title"].Value;

					var map = h2hm.SelectSingleNode(".//td[@class='map ']").SelectSingleNode(".//div[@class='dynamic-map-name-full']").InnerText;

					// Without ".//" this path matches only a result td that is a direct child of
					// the row.
					var result = h2hm.SelectSingleNode("td[@class='result']");
					var resultSplit = result.SelectNodes(".//span").Select(x => x.InnerText).ToArray();

					var resultFinal = resultSplit[0] + "-" + resultSplit[1];

					var rowWinner = string.Empty;
					// Equal score strings count as a draw. Otherwise the scores are compared as
					// integers, so "16" against "14" credits names[0].
					if (resultSplit[0] == resultSplit[1])
					{
						rowWinner = "Draw";
					}
					else if (Convert.ToInt32(resultSplit[0]) > Convert.ToInt32(resultSplit[1]))
					{
						rowWinner = names[0];
					}
					else
					{
						rowWinner = names[1];
					}

					h2hMatchesList.Add(new HeadToHeadMatch(datetime, rowWinner, tournament, map, resultFinal));
				}
			}

			var h2hFinal = new HeadToHead(team1Wins, team2Wins, ties, h2hMatchesList.ToArray());

			return new Match(names[0], names[1], ids[0], ids[1], countries[0], countries[1], id, status, format, winner, score, mapBans, team1Players, team2Players, timestampMatch, liveStreamLinks, isLive, h2hFinal);
		}

		/// <summary>
		/// Returns the URL slug for a match id, or null when neither the results pages nor the
		/// matches page link to it.
		/// </summary>
		private string GetLink(int id)
		{
			var link = "https://www.hltv.org/results";

			var html = HomeController.GetHTML(link);

			var linkPart = string.Empty;
			// The escaped quotes match literal quotes in the HTML. The lazy group captures the
			// slug up to the closing quote of the href.
			var pattern = "<a href=\\\"/matches/" + id + "/(.*?)\\\" class=\\\"a-reset\\\">";
			var anyMatchPattern = "<a href=\\\"/matches/(.*?)/(.*?)\\\" class=\\\"a-reset\\\">";

			var offset = 0;

			// Walks the results pages 100 at a time while the id is not on the page and the first
			// match id on the page is still more than 100 above it. Result ids are assumed to fall
			// as the offset grows. A page with no match link at all ends the walk.
			while (!System.Text.RegularExpressions.Regex.IsMatch(html, pattern) && int.TryParse(System.Text.RegularExpressions.Regex.Match(html, anyMatchPattern).Groups[1].ToString(), out var firstId) && firstId > id + 100)
			{
				// Each step asks for the next 100 results. For an id of 5000, the walk stops once
				// the first id on a page is 5100 or lower.
				offset += 100;
				link = "https://www.hltv.org/results" + "?offset=" + offset;
				html = HomeController.GetHTML(link);
			}

			// If the results walk ended without the id, the matches page is tried instead.
			if (!System.Text.RegularExpressions.Regex.IsMatch(html, pattern))
			{
				link = "https://www.hltv.org/matches";
				html = HomeController.GetHTML(link);
				linkPart = System.Text.RegularExpressions.Regex.Match(html, pattern).Groups[1].ToString();

				// When the regex finds no match, the group value is an empty string, so this test
				// detects a miss.
				if (linkPart == string.Empty)
				{
					return null;
				}
			}

			// The regex runs on whichever page html now holds, either the results page where the
			// id was found or the matches page.
			return System.Text.RegularExpressions.Regex.Match(html, pattern).Groups[1].ToString();
		}
	}
}

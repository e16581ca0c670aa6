using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace HLTVAPI1.Tests
{
    /// <summary>
    /// One test a job of the service, each through HTTP against the stand-in's data.
    /// </summary>
    [Collection("site")]
    public class JobsTests
    {
        /// <summary>
        /// Supplied by the "site" test collection, so every test class in that collection gets the
        /// same instance.
        /// </summary>
        private readonly Site site;

        public JobsTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public async Task ServiceStartsAndAnswers()
        {
            Assert.Equal(HttpStatusCode.NoContent, await site.Status("api/Player/-1"));
        }

        [Fact]
        public async Task OngoingEvents()
        {
            var events = await site.Get("api/Event");
            Assert.Equal(new[] { 5101, 5102 }, events.EnumerateArray().Select(x => x.GetProperty("id").GetInt32()));
            Assert.Equal(250000, events[0].GetProperty("prizePool").GetInt32());
            // The date is compared as the string the service serialises, with no time-zone suffix,
            // so a change of DateTime kind or format fails this line.
            Assert.Equal("2026-12-08T00:00:00", events[0].GetProperty("startDate").GetString());
            // The event page prints the length of the event's Teams array in its teamsNumber cell.
            Assert.Equal(4, events[0].GetProperty("teamsAmount").GetInt32());
            // Prizes are printed as en-US currency without decimals, e.g. 120000 as "$120,000", so
            // the symbol and separators must be stripped to give this number.
            Assert.Equal(120000, events[0].GetProperty("distribution")[0].GetInt32());
            Assert.Equal("Group stage", events[0].GetProperty("formats")[0].GetProperty("stage").GetString());
            Assert.Equal("Iron Wolves", events[1].GetProperty("teams")[1].GetString());
        }

        [Fact]
        public async Task OneEventFromTheArchive()
        {
            var e = await site.Get("api/Event/5090");
            Assert.Equal(5090, e.GetProperty("id").GetInt32());
            Assert.Equal("Berlin, Germany", e.GetProperty("location").GetString());
            Assert.Equal(300000, e.GetProperty("prizePool").GetInt32());
            Assert.Equal("2026-10-04T00:00:00", e.GetProperty("endDate").GetString());
        }

        [Fact]
        public async Task EventPlayerStats()
        {
            var rows = await site.Get("api/Event/GetStats/5101");
            Assert.Equal(10, rows.GetArrayLength());
            Assert.Equal("kite", rows[0].GetProperty("player").GetString());
            Assert.Equal("Northwind", rows[0].GetProperty("team").GetString());
            Assert.Equal(5, rows[0].GetProperty("maps").GetInt32());
            Assert.Equal(-2, rows[0].GetProperty("kDdiff").GetInt32());
            Assert.Equal(0.98, rows[0].GetProperty("kd").GetDouble());
            Assert.Equal(1.23, rows[0].GetProperty("rating").GetDouble());
        }

        [Fact]
        public async Task LiveAndUpcomingMatches()
        {
            var matches = await site.Get("api/Match");
            // The matches page puts live matches ahead of upcoming ones, and orders upcoming ones
            // by date. The expected ids follow that order.
            Assert.Equal(new[] { 2390110, 2390120, 2390121 }, matches.EnumerateArray().Select(x => x.GetProperty("id").GetInt32()));
            Assert.True(matches[0].GetProperty("isLive").GetBoolean());
            Assert.Equal(2, matches[0].GetProperty("streams").GetArrayLength());
            Assert.Equal("Upcoming", matches[1].GetProperty("status").GetString());
            Assert.Equal("BO1", matches[2].GetProperty("format").GetString());
            Assert.Equal("", matches[2].GetProperty("veto").GetString());
        }

        [Fact]
        public async Task OneMatchWonByTeamB()
        {
            var match = await site.Get("api/Match/2390102");
            Assert.Equal("Over", match.GetProperty("status").GetString());
            Assert.Equal("Sandstorm", match.GetProperty("winner").GetString());
            // Team A took the first map 16-10 and team B took the other two. That is 1 map for A
            // and 2 for B, so team B is expected as the winner, and the score lists its two maps
            // first.
            Assert.Equal("2-1", match.GetProperty("score").GetString());
            Assert.Equal(new[] { "16-10", "11-16", "13-16" }, match.GetProperty("results").EnumerateArray().Select(x => x.GetString()));
            Assert.Equal(8135, match.GetProperty("ida").GetInt32());
            // Team 9042 here is team B, Sandstorm, which the team tests below ask about again.
            Assert.Equal(9042, match.GetProperty("idb").GetInt32());
            Assert.Equal("cobra", match.GetProperty("playersB")[4].GetString());
        }

        [Fact]
        public async Task MatchStatistics()
        {
            var stats = await site.Get("api/Match/GetStats/2390101");
            Assert.Equal(1.08, stats.GetProperty("teamARating").GetDouble());
            Assert.Equal(36, stats.GetProperty("teamBFKs").GetInt32());
            Assert.Equal(4, stats.GetProperty("teamBClutches").GetInt32());
            var players = stats.GetProperty("playersStats");
            Assert.Equal(10, players.GetArrayLength());
            Assert.Equal("frost", players[0].GetProperty("nickname").GetString());
            Assert.Equal(47, players[0].GetProperty("kills").GetInt32());
            // The kills cell reads "47 (21)": kills, then headshots in brackets. Both numbers come
            // from that one cell.
            Assert.Equal(21, players[0].GetProperty("headShots").GetInt32());
            // Printed with one decimal and a percent sign, "75.9%".
            Assert.Equal(75.9, players[0].GetProperty("kast").GetDouble());
            // Team A's table is rendered before team B's, each with its own players in data order.
            // An index into this flat list therefore depends on how many players each side has.
            Assert.Equal(-1, players[6].GetProperty("fkDiff").GetInt32());
        }

        [Fact]
        public async Task AllPlayers()
        {
            var players = await site.Get("api/Player");
            Assert.Equal(20, players.GetArrayLength());
            Assert.Equal("kite", players[0].GetProperty("name").GetString());
            Assert.Equal(20, players.EnumerateArray().Select(x => x.GetProperty("id").GetInt32()).Distinct().Count());
            // The site shows only the joined real name. This checks that a last name of two words
            // comes back whole.
            Assert.Equal("Ferreira Lima", players.EnumerateArray().Single(x => x.GetProperty("id").GetInt32() == 11016).GetProperty("lastName").GetString());
        }

        [Fact]
        public async Task OnePlayerByIdAndByName()
        {
            var player = await site.Get("api/Player/11001");
            Assert.Equal("frost", player.GetProperty("name").GetString());
            Assert.Equal("Northwind", player.GetProperty("team").GetString());
            Assert.Equal(24, player.GetProperty("age").GetInt32());
            Assert.Equal("Lindholm", player.GetProperty("lastName").GetString());
            Assert.Equal("Denmark", player.GetProperty("country").GetString());
            Assert.Equal("https://twitter.com/frostcs", player.GetProperty("twitter").GetString());
            Assert.Equal(2125, player.GetProperty("statistics").GetProperty("kills").GetInt32());

            player = await site.Get("api/Player/GetByName/Glint");
            Assert.Equal(11012, player.GetProperty("id").GetInt32());
            Assert.Equal("Polar Lights", player.GetProperty("team").GetString());
            Assert.Equal("", player.GetProperty("lastName").GetString());
        }

        [Fact]
        public async Task PlayerStatisticsPlainAndFiltered()
        {
            var stats = await site.Get("api/Player/GetStats/11002");
            Assert.Equal(1.2, stats.GetProperty("rating").GetDouble());
            Assert.Equal(79.5, stats.GetProperty("adr").GetDouble());
            // Printed as "70.0%" and read back as 70.
            Assert.Equal(70, stats.GetProperty("kast").GetDouble());
            Assert.Equal(-32, stats.GetProperty("kdDifference").GetInt32());
            Assert.Equal(1.29, stats.GetProperty("opKillRatio").GetDouble());
            // Rows are numbered from index 0, so "1 kill rounds" is the second entry of the
            // player's Rounds array.
            Assert.Equal(998, stats.GetProperty("rounds1k").GetInt32());

            stats = await site.Get("api/Player/GetStats/11002?startDate=2026-01-01&endDate=2026-12-01&matchFilter=Lan&rankingFilter=Top10&mapFilter=de_mirage");
            Assert.Equal(1181, stats.GetProperty("kills").GetInt32());
        }

        [Fact]
        public async Task PlayerRankingPlainAndFiltered()
        {
            var row = await site.Get("api/Player/GetPlayerRanking/11003");
            Assert.Equal("brisk", row.GetProperty("name").GetString());
            Assert.Equal(0.95, row.GetProperty("rating").GetDouble());

            row = await site.Get("api/Player/GetPlayerRanking/11003?startDate=2026-01-01&endDate=2026-12-01&matchFilter=All&rankingFilter=All&mapFilter=All");
            Assert.Equal(11003, row.GetProperty("id").GetInt32());
        }

        [Fact]
        public async Task TeamProfile()
        {
            var team = await site.Get("api/Team/7020");
            Assert.Equal("Iron Wolves", team.GetProperty("name").GetString());
            Assert.Equal(2, team.GetProperty("ranking").GetInt32());
            // The average age of every player whose TeamId is this team, printed with one decimal.
            Assert.Equal(24.2, team.GetProperty("age").GetDouble());
            Assert.Equal("https://twitter.com/ironwolves", team.GetProperty("twitter").GetString());
            // Lineup filters the player list without sorting, so this order is the order of the
            // data file.
            Assert.Equal(new[] { "anvil", "rook", "talon", "vex", "grit" }, team.GetProperty("lineup").EnumerateArray().Select(x => x.GetProperty("name").GetString()));
            Assert.Equal(110, team.GetProperty("statistics").GetProperty("mapsPlayed").GetInt32());
            // The win rate is 100 × wins / (wins + draws + losses), printed to one decimal. For
            // example, 2 wins in 3 maps gives 66.666…, shown as 66.7.
            Assert.Equal(66.7, team.GetProperty("mapsStats")[0].GetProperty("winRate").GetDouble());
            // Results run by match date, newest first, with each match's maps in their own order.
            // So this is the first map of the team's latest finished match.
            var result = team.GetProperty("recentResults")[0];
            Assert.Equal("Autumn Series 2026", result.GetProperty("event").GetString());
            Assert.Equal("Northwind", result.GetProperty("opponent").GetString());
            // The team's own score comes first; 12 is below 16, so the row is an L.
            Assert.Equal("12 - 16", result.GetProperty("result").GetString());
            Assert.Equal("L", result.GetProperty("wl").GetString());

            // Asks for the team by name as well as by id; the name sent matches the one expected
            // back.
            team = await site.Get("api/Team/8135?nameLink=Polar%20Lights");
            Assert.Equal("Polar Lights", team.GetProperty("name").GetString());
            Assert.Equal(14, team.GetProperty("ranking").GetInt32());

            // Team 9042 has no WorldRanking, so its profile has no ranking row and 0 is expected.
            Assert.Equal(0, (await site.Get("api/Team/9042")).GetProperty("ranking").GetInt32());
        }

        [Fact]
        public async Task TeamStatistics()
        {
            var stats = await site.Get("api/Team/GetStats/9042");
            Assert.Equal("dune", stats.GetProperty("lineup")[0].GetProperty("name").GetString());
            // Total kills over total deaths, printed with two decimals.
            Assert.Equal(0.95, stats.GetProperty("statistics").GetProperty("kd").GetDouble());
            Assert.Equal(48, stats.GetProperty("statistics").GetProperty("losses").GetInt32());
            Assert.Equal("Ancient", stats.GetProperty("mapStats")[1].GetProperty("name").GetString());
            // Three rows fit the three maps of match 2390102, where 9042 is team B.
            Assert.Equal(3, stats.GetProperty("recentResults").GetArrayLength());
            // From team B's side, that match's second map, 11-16, reads 16 - 11, which is a W.
            Assert.Equal("W", stats.GetProperty("recentResults")[1].GetProperty("wl").GetString());
        }

        [Fact]
        public async Task TeamRanking()
        {
            var ranking = await site.Get("api/team/GetRanking/7020");
            Assert.Equal("Iron Wolves", ranking.GetProperty("name").GetString());
            // The team's WorldRanking, the same 2 as in the team profile above.
            Assert.Equal(2, ranking.GetProperty("place").GetInt32());
            Assert.Equal(845, ranking.GetProperty("points").GetInt32());
            Assert.Equal(2, ranking.GetProperty("change").GetInt32());
            Assert.Equal(0, (await site.Get("api/team/GetRanking/6651")).GetProperty("change").GetInt32());
        }
    }
}

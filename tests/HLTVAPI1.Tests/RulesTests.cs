/*
 * Integration tests that send HTTP requests through the shared Site fixture and check the
 * service's answers. Some requests must come back as 204 No Content, and others must return JSON
 * bodies whose fields hold expected values. Every test in the "site" collection shares one Site
 * instance, so both servers start once for all of them.
 */
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace HLTVAPI1.Tests
{
    /// <summary>
    /// The branches and checks that the jobs rest on.
    /// </summary>
    [Collection("site")]
    public class RulesTests
    {
        /// <summary>
        /// Injected by xUnit through the collection fixture; it owns the HttpClient that every test
        /// uses.
        /// </summary>
        private readonly Site site;

        public RulesTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Each path must yield 204 rather than an error code; Status reads only the code, so no
        /// body is parsed here.
        /// </summary>
        [Theory]
        [InlineData("api/Player/GetStats/11002?startDate=alltime&endDate=alltime&matchFilter=Bogus&rankingFilter=All&mapFilter=All")]
        [InlineData("api/Player/GetPlayerRanking/11003?startDate=alltime&endDate=alltime&matchFilter=All&rankingFilter=top5&mapFilter=de_dust")]
        [InlineData("api/Player/GetStats/11002?startDate=2026-01&endDate=2026-12-01&matchFilter=All&rankingFilter=All&mapFilter=All")]
        [InlineData("api/Player/GetByName/nobody")]
        [InlineData("api/Event/9999999")]
        [InlineData("api/Event/1")]
        public async Task RejectedRequestsAnswerNoContent(string path)
        {
            Assert.Equal(HttpStatusCode.NoContent, await site.Status(path));
        }

        [Fact]
        public async Task QueryWithoutAllParametersReachesThePlainOverload()
        {
            // Only matchFilter is given, and this still expects 200 with kills set, even though
            // the same Bogus value yields 204 in the first theory case, where all five parameters
            // are present.
            var stats = await site.Get("api/Player/GetStats/11002?matchFilter=Bogus");
            Assert.Equal(1181, stats.GetProperty("kills").GetInt32());
        }

        [Fact]
        public async Task EventFoundOnTheEventsPageByEitherLinkClass()
        {
            // Two event ids are checked separately, one by its prize pool and one by its location
            // field.
            Assert.Equal(1250000, (await site.Get("api/Event/5120")).GetProperty("prizePool").GetInt32());
            Assert.Equal("Online", (await site.Get("api/Event/5115")).GetProperty("location").GetString());
        }

        [Fact]
        public async Task MatchWonByTeamAWithHeadToHead()
        {
            // Head-to-head results are read by position: the first entry expects Iron Wolves and
            // the third a Draw, alongside one overtime and a 1–2 win count.
            var match = await site.Get("api/Match/2390101");
            Assert.Equal("Northwind", match.GetProperty("winner").GetString());
            Assert.Equal(6651, match.GetProperty("ida").GetInt32());
            var headToHead = match.GetProperty("headToHead");
            Assert.Equal(1, headToHead.GetProperty("teamAWins").GetInt32());
            Assert.Equal(2, headToHead.GetProperty("teamBWins").GetInt32());
            Assert.Equal(1, headToHead.GetProperty("overtimes").GetInt32());
            Assert.Equal("Iron Wolves", headToHead.GetProperty("results")[0].GetProperty("winner").GetString());
            Assert.Equal("Draw", headToHead.GetProperty("results")[2].GetProperty("winner").GetString());
        }

        [Fact]
        public async Task UpcomingMatchFoundOnTheMatchesPage()
        {
            var match = await site.Get("api/Match/2390120");
            Assert.Equal("Upcoming", match.GetProperty("status").GetString());
            Assert.Equal("Best of 3, veto to be held", match.GetProperty("veto").GetString());
        }

        [Fact]
        public async Task TeamOutsideTheWeeklyRankingTakesItsProfileRanking()
        {
            // A place of 14 comes with 0 points, and id 9042 expects place 0, so a zero place
            // counts as a valid 200 answer rather than a failure.
            var ranking = await site.Get("api/team/GetRanking/8135");
            Assert.Equal(14, ranking.GetProperty("place").GetInt32());
            Assert.Equal(0, ranking.GetProperty("points").GetInt32());
            Assert.Equal(0, (await site.Get("api/team/GetRanking/9042")).GetProperty("place").GetInt32());
        }
    }
}

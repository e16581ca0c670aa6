// Part of the stand-in for the statistics site (see Program.cs): the world that its pages are
// rendered from, loaded from a JSON data file.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace HLTVAPI1.StatsSite
{
    public record World(Team[] Teams, Player[] Players, Event[] Events, Match[] Matches, Ranked[] Ranking)
    {
        public static World Load(string path) =>
            JsonSerializer.Deserialize<World>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));

        public static string Slug(string name) => name.ToLower().Replace(' ', '-');

        public Team FindTeam(int id) => Teams.FirstOrDefault(x => x.Id == id);
        public Player FindPlayer(int id) => Players.FirstOrDefault(x => x.Id == id);
        public Event FindEvent(int id) => Events.FirstOrDefault(x => x.Id == id);
        public Match FindMatch(int id) => Matches.FirstOrDefault(x => x.Id == id);
        public Player[] Lineup(int teamId) => Players.Where(x => x.TeamId == teamId).ToArray();
        public string MatchSlug(Match match) => Slug(FindTeam(match.TeamA).Name) + "-vs-" + Slug(FindTeam(match.TeamB).Name);
    }

    /// <summary>A team without a WorldRanking is unranked: its profile shows none.</summary>
    public record Team(int Id, string Name, string Country, int? WorldRanking, int WeeksInTop30, string Twitter, string Facebook,
        string[] Trophies, TeamTotals Totals, MapRecord[] Maps);

    public record TeamTotals(int MapsPlayed, int Wins, int Draws, int Losses, int Kills, int Deaths, int RoundsPlayed);

    public record MapRecord(string Name, string Code, int Wins, int Draws, int Losses, int Rounds, double FirstKillWinRate, double FirstDeathWinRate);

    public record Player(int Id, string Nick, string FirstName, string LastName, string Country, int Age, int TeamId,
        string Twitch, string Twitter, string Facebook, int Maps, double Rating, double Adr, double Kast, int Kills, int Deaths,
        double OpeningKillRatio, double OpeningKillRating, int[] Rounds);

    /// <summary>Status is "ongoing", "big" or "upcoming" (the events page's three lists), or "archived".</summary>
    public record Event(int Id, string Name, string Status, int PrizePool, DateTime StartDate, DateTime EndDate, string Location,
        string[] MapPool, Stage[] Formats, int[] Prizes, int[] Teams, EventRow[] Stats);

    public record Stage(string Name, string Process);

    public record EventRow(int PlayerId, int Maps, int Kills, int Deaths, double Rating);

    /// <summary>Status is "Over", "Live" or "Upcoming"; a finished match has a score on every map. A match with
    /// no veto yet has one veto box fewer.</summary>
    public record Match(int Id, int TeamA, int TeamB, int EventId, DateTime Date, string Status, MapResult[] Maps, string Veto,
        string[] Streams, MapResult[] HeadToHead, MatchStats Stats);

    /// <summary>One map of a match, or of an earlier meeting of the two teams (with its date and event).</summary>
    public record MapResult(string Name, int? ScoreA, int? ScoreB, DateTime Date, int EventId);

    public record MatchStats(double RatingA, double RatingB, int FirstKillsA, int FirstKillsB, int ClutchesA, int ClutchesB, PlayerLine[] Players);

    public record PlayerLine(int PlayerId, int Kills, int Headshots, int Assists, int FlashAssists, int Deaths, double Kast, double Adr, int FkDiff, double Rating);

    public record Ranked(int TeamId, int Points, int Change);
}

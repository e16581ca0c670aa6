/*
 * Defines immutable team data. Team combines profile values with a lineup of Player objects, a
 * TeamStats summary, one MapStats per map and a list of RecentResult entries. TeamStatistics
 * carries the same last four parts without the profile, and TeamRanking is a separate row for a
 * ranking table. Every type only stores its constructor arguments in public readonly fields.
 */
using System;

namespace HLTVAPI1.Models
{
    public class Team
    {
        public readonly string Name;
        public readonly string Country;
        public readonly int Ranking;
        public readonly int Top30Core;
        public readonly double Age;
        public readonly string Twitter;
        public readonly string Facebook;
        public readonly string[] Trophies;
        public readonly Player[] Lineup;
        public readonly TeamStats Statistics;
        public readonly MapStats[] MapsStats;
        public readonly RecentResult[] RecentResults;

        /// <summary>
        /// Takes twelve positional arguments; the stats parameter fills Statistics, and the arrays
        /// are stored as the references given.
        /// </summary>
        public Team(string name, string country, int ranking, int top30core, double age, string twitter, string facebook,
            string[] trophies, Player[] lineup, TeamStats stats, MapStats[] mapsStats, RecentResult[] recentResults)
        {
            Name = name;
            Country = country;
            Ranking = ranking;
            Top30Core = top30core;
            Age = age;
            Twitter = twitter;
            Facebook = facebook;
            Trophies = trophies;
            Lineup = lineup;
            Statistics = stats;
            MapsStats = mapsStats;
            RecentResults = recentResults;
        }
    }

    public class TeamStats
    {
        public readonly int MapsPlayed;
        public readonly int Wins;
        public readonly int Draws;
        public readonly int Losses;
        public readonly int Kills;
        public readonly int Deaths;
        public readonly int RoundsPlayed;
        /// <summary>
        /// KD is passed in rather than derived from Kills and Deaths, so nothing here keeps them
        /// consistent.
        /// </summary>
        public readonly double KD;

        public TeamStats(int mapsPlayed, int wins, int draws, int losses, int kills, int deaths,int roundsplayed, double kd)
        {
            MapsPlayed = mapsPlayed;
            Wins = wins;
            Draws = draws;
            Losses = losses;
            Kills = kills;
            Deaths = deaths;
            RoundsPlayed = roundsplayed;
            KD = kd;
        }
    }

    public class MapStats
    {
        public readonly string Name;
        public readonly int Wins;
        public readonly int Draws;
        public readonly int Losses;
        /// <summary>
        /// WinRate comes from the caller; it is not computed from Wins, Draws and Losses.
        /// </summary>
        public readonly double WinRate;
        public readonly int RoundsPlayed;
        public readonly double WinRateFirstKill;
        public readonly double WinRateFirstDeath;

        public MapStats(string name, int wins, int draws, int losses, double winrate, int roundsplayed, double winRateFirstKill, double winRateFirstDeath)
        {
            Name = name;
            Wins = wins;
            Draws = draws;
            Losses = losses;
            WinRate = winrate;
            RoundsPlayed = roundsplayed;
            WinRateFirstKill = winRateFirstKill;
            WinRateFirstDeath = winRateFirstDeath;
        }
    }

    public class RecentResult
    {
        public readonly DateTime Date;
        public readonly string Event;
        public readonly string Opponent;
        public readonly string Map;
        public readonly string Result;
        /// <summary>
        /// WL is a single character rather than a string or an enum.
        /// </summary>
        public readonly char WL;

        public RecentResult(DateTime date, string Event, string opponent, string map, string result, char wl)
        {
            Date = date;
            // The parameter named Event hides the field of the same name, so this.Event is
            // required to reach the field.
            this.Event = Event;
            Opponent = opponent;
            Map = map;
            Result = result;
            WL = wl;
        }
    }

    /// <summary>
    /// Has the same Lineup, Statistics, map statistics and RecentResults shapes as Team, without
    /// the profile fields; here the map array is named MapStats, like its element type, while Team
    /// names it MapsStats.
    /// </summary>
    public class TeamStatistics
    {
        public readonly Player[] Lineup;
        public readonly TeamStats Statistics;
        public readonly MapStats[] MapStats;
        public readonly RecentResult[] RecentResults;

        public TeamStatistics(Player[] lineup, TeamStats stats, MapStats[] mapStats, RecentResult[] recentResults)
        {
            Lineup = lineup;
            Statistics = stats;
            MapStats = mapStats;
            RecentResults = recentResults;
        }
    }

    public class TeamRanking
    {
        public readonly int ID;
        public readonly string Name;
        /// <summary>
        /// Points, Place and Change are independent ints, and nothing here computes one from
        /// another.
        /// </summary>
        public readonly int Points;
        public readonly int Place;
        public readonly int Change;

        public TeamRanking(int id, string name, int points, int place, int change)
        {
            ID = id;
            Name = name;
            Points = points;
            Place = place;
            Change = change;
        }
    }
}

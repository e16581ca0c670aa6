/*
 * Defines match, head-to-head and match-statistics types, each immutable, with public readonly
 * fields assigned once in its constructor. Match nests one HeadToHead, which holds HeadToHeadMatch
 * entries, and MatchStats holds MatchPlayerStats entries. MatchStatus offers three fixed status
 * names. None of these types does anything beyond storing what it is given.
 */
using System;

namespace HLTVAPI1.Models
{
    /// <summary>
    /// The constructor takes 19 positional arguments in field order; several neighbours share a
    /// type (teamA and teamB, ida and idb, countryA and countryB), so a swapped pair still
    /// compiles.
    /// </summary>
    public class Match
    {
        public readonly string TeamA;
        public readonly string TeamB;
        public readonly int IDA;
        public readonly int IDB;
        public readonly string CountryA;
        public readonly string CountryB;
        public readonly int ID;
        public readonly string Status;
        public readonly string Format;
        public readonly string Winner;
        public readonly string Score;
        public readonly string[] Results;
        public readonly string Veto;
        public readonly string[] PlayersA;
        public readonly string[] PlayersB;
        /// <summary>
        /// This field has the same name as its type. Where a type is expected, C# still resolves
        /// DateTime to the type, so the constructor's DateTime parameter type compiles.
        /// </summary>
        public readonly DateTime DateTime;
        public readonly string[] Streams;
        public readonly bool IsLive;

        public readonly HeadToHead HeadToHead;

        public Match(string teamA, string teamB, int ida, int idb, string countryA, string countryB, int id, string status, string format, string winner, string score, string[] results, string veto, string[] playersA, string[] playersB, DateTime dateTime, string[] streams, bool isLive, HeadToHead headToHead)
        {
            TeamA = teamA;
            TeamB = teamB;
            IDA = ida;
            IDB = idb;
            CountryA = countryA;
            CountryB = countryB;
            ID = id;
            Status = status;
            Format = format;
            Winner = winner;
            Score = score;
            Results = results;
            Veto = veto;
            PlayersA = playersA;
            PlayersB = playersB;
            DateTime = dateTime;
            Streams = streams;
            IsLive = isLive;
            HeadToHead = headToHead;
        }
    }

    /// <summary>
    /// These are static readonly strings rather than constants, so they cannot be used as switch
    /// case labels; Match.Status is a plain string, and nothing ties it to these three values.
    /// </summary>
    public class MatchStatus
    {
        public static readonly string Over = "Over";
        public static readonly string Live = "Live";
        public static readonly string Upcoming = "Upcoming";
    }

    /// <summary>
    /// TeamAWins, TeamBWins and Overtimes are passed in separately from Results, and nothing here
    /// checks them against its entries.
    /// </summary>
    public class HeadToHead
    {
        public readonly int TeamAWins;
        public readonly int TeamBWins;
        public readonly int Overtimes;

        public readonly HeadToHeadMatch[] Results;

        public HeadToHead(int teamAwins, int teamBwins, int overtimes, HeadToHeadMatch[] results)
        {
            TeamAWins = teamAwins;
            TeamBWins = teamBwins;
            Overtimes = overtimes;
            Results = results;
        }
    }

    public class HeadToHeadMatch
    {
        public readonly DateTime Date;

        public readonly string Winner;
        public readonly string Event;
        public readonly string Map;
        public readonly string Score;

        public HeadToHeadMatch(DateTime date, string winner, string Event, string map, string score)
        {
            Date = date;
            Winner = winner;
            // The parameter shares the field's name, so this. is required; a bare Event = Event
            // would assign the parameter to itself and leave the field null.
            this.Event = Event;
            Map = map;
            Score = score;
        }
    }
    
    /// <summary>
    /// Holds paired team A and team B values, plus one MatchPlayerStats per player the caller
    /// supplies.
    /// </summary>
    public class MatchStats
    {
        public readonly double TeamARating;
        public readonly double TeamBRating;
        public readonly int TeamAFKs;
        public readonly int TeamBFKs;
        public readonly int TeamAClutches;
        public readonly int TeamBClutches;
        public readonly MatchPlayerStats[] PlayersStats;

        public MatchStats(double teamARating, double teamBRating, int teamAFKs, int teamBFKs, int teamAClutches, int teamBClutches, MatchPlayerStats[] playersStats)
        {
            TeamARating = teamARating;
            TeamBRating = teamBRating;
            TeamAFKs = teamAFKs;
            TeamBFKs = teamBFKs;
            TeamAClutches = teamAClutches;
            TeamBClutches = teamBClutches;
            PlayersStats = playersStats;
        }
    }

    public class MatchPlayerStats
    {
        public readonly string Nickname;
        public readonly int Kills;
        public readonly int HeadShots;
        public readonly int Assists;
        public readonly int FlashAssists;
        public readonly int Deaths;
        public readonly double KAST;
        public readonly double ADR;
        public readonly int FKDiff;
        public readonly double Rating;

        /// <summary>
        /// hs fills HeadShots and Fassists fills FlashAssists; the int counts are positional, so
        /// callers must keep this exact order.
        /// </summary>
        public MatchPlayerStats(string nickname, int kills, int hs, int assists, int Fassists, int deaths, double kast, double adr, int fkdiff, double rating)
        {
            Nickname = nickname;
            Kills = kills;
            HeadShots = hs;
            Assists = assists;
            FlashAssists = Fassists;
            Deaths = deaths;
            KAST = kast;
            ADR = adr;
            FKDiff = fkdiff;
            Rating = rating;
        }
    }
}

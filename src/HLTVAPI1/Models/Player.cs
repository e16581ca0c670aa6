/*
 * Defines a player profile and its statistics as immutable objects. Both Player constructors set
 * the same ten profile fields. The first takes fourteen raw statistic values and builds the
 * PlayerStats itself, while the second takes a PlayerStats that is already built. PlayerStats only
 * stores what it is given.
 */
using System;

namespace HLTVAPI1.Models
{
    [Serializable]
    public class Player
    {
        public readonly int Id;
        public readonly string Name;
        public readonly string Team;
        public readonly int Age;
        public readonly string FirstName;
        public readonly string LastName;
        public readonly string Country;
        public readonly string Twitch;
        public readonly string Twitter;
        public readonly string Facebook;
        public readonly PlayerStats Statistics;

        /// <summary>
        /// The fourteen statistic arguments go to PlayerStats in the same order. Many neighbours
        /// are ints or doubles, so a swap between them compiles silently.
        /// </summary>
        public Player(int id,string name,string team,int age,string firstName,string lastName,string country, string twitch, string twitter, string facebook,double rating, double adr, double kast, int kills, int deaths, int kddiff, double opKillRatio,double opKillRating, int r0k, int r1k, int r2k, int r3k, int r4k, int r5k)
        {
            Id = id;
            Name = name;
            Team = team;
            Age = age;
            FirstName = firstName;
            LastName = lastName;
            Country = country;
            Twitch = twitch;
            Twitter = twitter;
            Facebook = facebook;
            Statistics = new PlayerStats(rating,adr,kast,kills,deaths,kddiff,opKillRatio,opKillRating,r0k,r1k,r2k,r3k,r4k,r5k);
        }
        /// <summary>
        /// Keeps the given PlayerStats reference as it is, and with no check, so a null argument
        /// leaves Statistics null.
        /// </summary>
        public Player(int id,string name,string team,int age,string firstName,string lastName,string country,string twitch,string twitter,string facebook,PlayerStats statistics)
        {
            Id = id;
            Name = name;
            Team = team;
            Age = age;
            FirstName = firstName;
            LastName = lastName;
            Country = country;
            Twitch = twitch;
            Twitter = twitter;
            Facebook = facebook;
            Statistics = statistics;
        }
    }

    [Serializable]
    public class PlayerStats
    {
        /// <summary>
        /// KDDifference is passed in, not computed from Kills and Deaths, so nothing here keeps the
        /// three consistent.
        /// </summary>
        public readonly double Rating;
        public readonly double ADR;
        public readonly double KAST;
        public readonly int Kills;
        public readonly int Deaths;
        public readonly int KDDifference;
        public readonly double OpKillRatio;
        public readonly double OpKillRating;

        /// <summary>
        /// Rounds0k through Rounds5k take r0k through r5k one for one, so their order in the
        /// parameter list must match.
        /// </summary>
        public readonly int Rounds0k;
        public readonly int Rounds1k;
        public readonly int Rounds2k;
        public readonly int Rounds3k;
        public readonly int Rounds4k;
        public readonly int Rounds5k;

        public PlayerStats(double rating, double adr, double kast, int kills, int deaths, int kddiff, double opKillRatio, double opKillRating, int r0k, int r1k, int r2k, int r3k, int r4k, int r5k)
        {
            Rating = rating;
            ADR = adr;
            KAST = kast;
            Kills = kills;
            Deaths = deaths;
            KDDifference = kddiff;
            OpKillRatio = opKillRatio;
            OpKillRating = opKillRating;
            Rounds0k = r0k;
            Rounds1k = r1k;
            Rounds2k = r2k;
            Rounds3k = r3k;
            Rounds4k = r4k;
            Rounds5k = r5k;
        }
    }
}

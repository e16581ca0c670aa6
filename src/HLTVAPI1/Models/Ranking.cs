/*
 * Lists the accepted values for rank, map and match filters, each with a static Match that tells
 * whether a string is one of them; PlayerRanking is a plain id, name and rating record. Each
 * filter class holds its values twice, as instance readonly fields and as literals inside Match,
 * so a new value has to be added in both places.
 */
using System;
using System.Runtime.Serialization;

namespace HLTVAPI1.Models
{
    [DataContract]
    [Serializable]
    public class RankFilter
    {
        /// <summary>
        /// These are instance fields, not static ones, so reading RankFilter.All needs an object,
        /// and the static Match method does not use them.
        /// </summary>
        public readonly string All = "All";
        public readonly string Top5 = "Top5";
        public readonly string Top10 = "Top10";
        public readonly string Top20 = "Top20";
        public readonly string Top30 = "Top30";
        public readonly string Top50 = "Top50";

        /// <summary>
        /// The comparison is exact and case-sensitive: "Top5" passes, while "top5" and null return
        /// false.
        /// </summary>
        public static bool Match(string filter)
        {
            if (filter == "All" || filter == "Top5" || filter == "Top10" || filter == "Top20" || filter == "Top30" || filter == "Top50")
            {
                return true;
            }
            return false;
        }
    }

    [DataContract]
    [Serializable]
    public class MapFilter
    {
        public readonly string All = "All";
        public readonly string Cache = "de_cache";
        public readonly string Season = "de_season";
        public readonly string Dust2 = "de_dust2";
        public readonly string Mirage = "de_mirage";
        public readonly string Inferno = "de_inferno";
        public readonly string Nuke = "de_nuke";
        public readonly string Train = "de_train";
        public readonly string Cbble = "de_cbble";
        public readonly string Overpass = "de_overpass";
        public readonly string Tuscan = "de_tuscan";
        public readonly string Vertigo = "de_vertigo";
        /// <summary>
        /// A null filter matches no case label and falls through to false; map names must include
        /// their prefix, so "de_dust2" passes and "dust2" fails.
        /// </summary>
        public static bool Match(string filter)
        {
            switch (filter)
            {
                case "All":
                case "de_cache":
                case "de_season":
                case "de_dust2":
                case "de_mirage":
                case "de_inferno":
                case "de_nuke":
                case "de_train":
                case "de_cbble":
                case "de_overpass":
                case "de_tuscan":
                case "de_vertigo":
                    return true;
            }
            return false;
        }
    }

    [DataContract]
    [Serializable]
    public class MatchFilter
    {
        public readonly string All = "All";
        public readonly string Lan = "Lan";
        public readonly string Online = "Online";
        public readonly string BigEvents = "BigEvents";
        public readonly string Majors = "Majors";

        /// <summary>
        /// The same rule holds for match filters: five exact strings pass, and anything else, null
        /// included, gives false.
        /// </summary>
        public static bool Match(string filter)
        {
            if (filter == "All" || filter == "Lan" || filter == "Online" || filter == "BigEvents" || filter == "Majors")
            {
                return true;
            }
            return false;
        }
    }

    public class PlayerRanking
    {
        public readonly int Id;
        public readonly string Name;
        public readonly double Rating;

        public PlayerRanking(int id, string name, double rating)
        {
            Id = id;
            Name = name;
            Rating = rating;
        }
    }
}

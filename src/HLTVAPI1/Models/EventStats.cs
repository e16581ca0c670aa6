/*
 * Holds one row of an event's player-ratings table, as GetStats reads it, in readonly fields set
 * once by the constructor; the parameter order runs player, team, maps, kddiff, kd, rating.
 */
using System;

namespace HLTVAPI1.Models
{
    [Serializable]
    public class EventStats
    {
        public readonly string Player;
        public readonly string Team;
        public readonly int Maps;
        public readonly int KDdiff;
        public readonly double KD;
        public readonly double Rating;

        public EventStats(string player, string team, int maps, int kddiff, double kd, double rating)
        {
            this.Player = player;
            this.Team = team;
            this.Maps = maps;
            this.KDdiff = kddiff;
            this.KD = kd;
            this.Rating = rating;
        }
    }
}

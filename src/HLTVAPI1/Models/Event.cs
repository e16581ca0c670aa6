/*
 * Holds one event as ParseEvent builds it, with every value set once by the constructor in public
 * readonly fields; Startup turns on field serialization so these fields reach the JSON answer.
 */
using System;

namespace HLTVAPI1.Models
{
    [Serializable]
    public class Event
    {
        public readonly int ID;
        public readonly int PrizePool;
        public readonly DateTime StartDate;
        public readonly DateTime EndDate;
        public readonly int TeamsAmount;
        public readonly string Location;
        public readonly string[] MapPool;

        public readonly Format[] Formats;
        /// <summary>
        /// Holds prize money per placement, in page order, with 0 for a placement whose prize did
        /// not parse as currency.
        /// </summary>
        public readonly int[] Distribution;

        public readonly string[] Teams;

        public Event(int id, int prize, DateTime startDate, DateTime endDate, int teamsAmount, string location, string[] mapPool, Format[] formats, int[] distribution, string[] teams)
        {
            ID = id;
            PrizePool = prize;
            StartDate = startDate;
            EndDate = endDate;
            TeamsAmount = teamsAmount;
            Location = location;
            MapPool = mapPool;
            Formats = formats;
            Distribution = distribution;
            Teams = teams;
        }
    }
}

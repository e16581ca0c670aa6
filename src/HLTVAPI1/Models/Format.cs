/*
 * Pairs a stage heading with its description, one per row of an event's formats table.
 */
using System;

namespace HLTVAPI1.Models
{
    [Serializable]
    public class Format
    {
        public readonly string Stage;
        public readonly string Process;

        public Format(string stage, string process)
        {
            Stage = stage;
            Process = process;
        }
    }
}

/*
 * A timer option with an index, minutes, seconds and a time in milliseconds.
 */
using System;

namespace ZenroTix.Models
{
    public class RandomGameTimer
    {
        public int Index {get;set;}
        public int Minutes { get; set; }
        public int Seconds {get;set;}
        public int TimeMilliseconds {get;set;}
    }
}

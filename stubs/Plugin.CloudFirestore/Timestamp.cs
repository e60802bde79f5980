// Stand-in for the Plugin.CloudFirestore package (not served here): a point in time as seconds and
// nanoseconds since the Unix epoch, in UTC.
using System;

namespace Plugin.CloudFirestore
{
    public struct Timestamp : IComparable<Timestamp>
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public long Seconds { get; }
        public int Nanoseconds { get; }

        public Timestamp(long seconds, int nanoseconds)
        {
            Seconds = seconds;
            Nanoseconds = nanoseconds;
        }

        /// <summary>
        /// A local or unspecified time is taken as local time and converted to UTC.
        /// </summary>
        public Timestamp(DateTime dateTime)
        {
            var ticks = (dateTime.ToUniversalTime() - Epoch).Ticks;
            Seconds = ticks / TimeSpan.TicksPerSecond;
            Nanoseconds = (int)(ticks % TimeSpan.TicksPerSecond) * 100;
            if (Nanoseconds < 0)
            {
                Seconds -= 1;
                Nanoseconds += 1000000000;
            }
        }

        /// <summary>
        /// The time in UTC.
        /// </summary>
        public DateTime ToDateTime()
        {
            return Epoch.AddTicks(Seconds * TimeSpan.TicksPerSecond + Nanoseconds / 100);
        }

        public int CompareTo(Timestamp other)
        {
            var bySeconds = Seconds.CompareTo(other.Seconds);
            return bySeconds != 0 ? bySeconds : Nanoseconds.CompareTo(other.Nanoseconds);
        }
    }
}

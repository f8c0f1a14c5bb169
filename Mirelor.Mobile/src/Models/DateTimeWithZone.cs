using System;

namespace Mirelor.Mobile.Models
{
    /// <summary>
    /// Pairs a UTC time with a zone. Both the UTC value and the shifted display value are worked
    /// out once, at construction.
    /// </summary>
    public struct DateTimeWithZone
    {
        private readonly DateTime utcDateTime;
        private readonly TimeZoneInfo timeZone;
        private readonly DateTime currentDateTime;

        public DateTimeWithZone(DateTime dateTime, TimeZoneInfo timeZone)
        {
            utcDateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            // Example: 10:00 in a zone of +05:30 gives 15:30, or the zone's own daylight saving
            // offset where that applies at that moment.
            currentDateTime = TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, timeZone);
            this.timeZone = timeZone;
        }

        public DateTime CurrentDateTime
        {
            get { return currentDateTime; }
        }

        public DateTime UniversalTime
        {
            get { return utcDateTime; }
        }

        public TimeZoneInfo TimeZone
        {
            get { return timeZone; }
        }

        public DateTime LocalTime
        {
            get { return TimeZoneInfo.ConvertTime(utcDateTime, timeZone); }
        }
    }
}

using System;

namespace Mirelor.Mobile.Models
{
    /// <summary>
    /// Pairs a time with a zone. Both the UTC value and the shifted display value are worked out
    /// once, at construction.
    /// </summary>
    public struct DateTimeWithZone
    {
        private readonly DateTime utcDateTime;
        private readonly TimeZoneInfo timeZone;
        private readonly DateTime currentDateTime;

        public DateTimeWithZone(DateTime dateTime, TimeZoneInfo timeZone)
        {
            var dateTimeUnspec = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
            utcDateTime = TimeZoneInfo.ConvertTimeToUtc(dateTimeUnspec, timeZone);
            // Example: 10:00 with a base offset of +05:30 gives 15:30, or 16:30 if that result
            // falls in daylight saving time.
            currentDateTime = dateTimeUnspec.Add(timeZone.BaseUtcOffset);
            this.timeZone = timeZone;
            if (timeZone.IsDaylightSavingTime(currentDateTime))
            {
                currentDateTime = currentDateTime.AddHours(1);
            }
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

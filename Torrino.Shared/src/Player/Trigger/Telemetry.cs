/*
 * Holds the latest telemetry name/value pairs, together with when they were fetched and when they
 * stop being usable. Update stores a new set and sets the deadline. Expired, when called after
 * that deadline, discards the data, so rule evaluation then sees empty telemetry.
 */
namespace Torrino.Shared.Player.Trigger
{
    using System;
    using System.Collections.Generic;

    public class Telemetry:ITelemetry
    {
        public Dictionary<string, string> Data { get; set; }
        public DateTime Acquired { get; set; }
        public DateTime Expires { get; set; }

        public Telemetry()
        {
            Data = new Dictionary<string, string>();
            Acquired = DateTime.MinValue;
            Expires = DateTime.MinValue;
        }

        public void TestData()
        {
            Data.Add("Pollen", "200");
            Data.Add("Temperature", "25");
            Data.Add("Forecast", "Rain");
        }
        
        /// <summary>
        /// Ignored when the interval is not positive or data is null. The deadline is interval plus
        /// expiry seconds from now: the worker's 3600 and 86400 give 90000 seconds, or 25 hours.
        /// </summary>
        public void Update(Dictionary<string,string> data,int intervalInSeconds,int expireInSeconds)
        {
            if (intervalInSeconds <= 0)
                return;
            if (data == null)
                return;

            Data = data;
            Acquired = DateTime.Now;
            Expires = DateTime.Now.AddSeconds(intervalInSeconds + expireInSeconds);
        }

        /// <summary>
        /// MinValue marks no deadline, so this returns false before the first Update and right
        /// after an expiry. It returns true only on the call that clears the data.
        /// </summary>
        public bool Expired()
        {
            if (Expires == DateTime.MinValue) 
                return false;

            if (DateTime.Now <= Expires) 
                return false;

            Data = new Dictionary<string, string>();
            Expires = DateTime.MinValue;
            return true;
        }
    }
}

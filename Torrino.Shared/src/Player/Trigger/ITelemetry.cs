/*
 * Telemetry held as string key-value pairs with Acquired and Expires times; Update takes the data
 * plus an interval and an expiry in seconds.
 */
using System;
using System.Collections.Generic;

namespace Torrino.Shared.Player.Trigger
{
    public interface ITelemetry
    {
        Dictionary<string, string> Data { get; set; }
        DateTime Acquired { get; set; }
        DateTime Expires { get; set; }
        void Update(Dictionary<string, string> data, int intervalInSeconds, int expireInSeconds);
        bool Expired();
        void TestData();
    }
}

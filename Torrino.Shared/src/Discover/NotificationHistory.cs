/*
 * Remembers up to 30 recent ids and reports whether an id is new.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Discover
{
    public class NotificationHistory
    {
        private const int MaxDepth = 30;

        private readonly List<string> _history = new List<string>();
        public bool Add(string uniqueId)
        {
            // The oldest id is dropped before the duplicate check, so at 30 entries even a
            // repeated id removes one; if the repeat was the oldest, it is added again and true is
            // returned.
            if (_history.Count >= MaxDepth) _history.RemoveAt(0);

            if (_history.IndexOf(uniqueId) != -1) return false;
            _history.Add(uniqueId);
            return true;
        }
    }
}

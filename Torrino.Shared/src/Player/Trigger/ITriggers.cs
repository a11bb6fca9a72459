/*
 * Keeps assets in a string dictionary; Rule returns a string for a given file name.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Player.Trigger
{
    public interface ITriggers
    {
        Dictionary<string, string> Assets { get; set; }
        string Rule(string fileName);
        void TestData();
    }
}

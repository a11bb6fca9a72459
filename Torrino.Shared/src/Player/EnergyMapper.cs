/*
 * Keeps an ordered list of five named Energy bands and clamps an index so it always falls inside
 * that list.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;

namespace Torrino.Shared.Player
{
    public class EnergyMapper
    {
        /// <summary>
        /// The bands overlap: Low Tempo starts at 60, below Slow's Max of 70, and High Tempo starts
        /// at 130, inside Up Tempo; Count is left at zero for every band.
        /// </summary>
        public List<Energy> Map { get; set; } = new List<Energy>
            {
                new Energy { Name="Slow", Min=0, Max=70 },
                new Energy { Name="Low Tempo", Min=60, Max=90 },
                new Energy { Name="Mid Tempo", Min=90, Max=120 },    
                new Energy { Name="Up Tempo", Min=120, Max=150 },    
                new Energy { Name="High Tempo", Min=130, Max=300 }    
            };

        /// <summary>
        /// Clamps into 0..Map.Count-1, so with five bands 7 becomes 4 and -2 becomes 0; if Map is
        /// empty, the first step gives -1 and the second lifts it to 0.
        /// </summary>
        public int CheckIndex(int index)
        {
            if (index >= Map.Count)
                index = Map.Count - 1;
            if (index < 0) index = 0;
            return index;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Torrino.Shared.Discover
{
    /// <summary>
    /// Filter and sort choices offered with a playlist. Every list starts null and is created on
    /// first add, so a list nobody added to goes out as null, not as an empty array.
    /// </summary>
    [DataContract(Name = "PlaylistSearchOptions")]
    public class PlaylistSearchOptions 
    {
        public PlaylistSearchOptions()
        {
            this.TempoFilters = null;
            this.GenreFilters = null;
            this.EraFilters = null;
            this.TrackOrderOptions = null;
        }

        public PlaylistSearchOptions(List<ValuePair> vpTempoFilters, List<ValuePair> vpGenreFilters, List<ValuePair> vpEraFilters, List<ValuePair> vpTrackOrderOptions)
        {
            this.TempoFilters = vpTempoFilters;
            this.GenreFilters = vpGenreFilters;
            this.EraFilters = vpEraFilters;
            this.TrackOrderOptions = vpTrackOrderOptions;
        }

        [DataMember(Name = "TempoFilters", Order = 1)]
        public List<ValuePair> TempoFilters { get; set; }

        [DataMember(Name = "GenreFilters", Order = 2)]
        public List<ValuePair> GenreFilters { get; set; }

        [DataMember(Name = "EraFilters", Order = 3)]
        public List<ValuePair> EraFilters { get; set; }

        [DataMember(Name = "TrackOrderOptions", Order = 4)]
        public List<ValuePair> TrackOrderOptions { get; set; }

        /// <summary>
        /// Add a new track Tempo filter option
        /// </summary>
        /// <param name="vpTempoFilter">
        /// Value pair containing Tempo filter value (Value 1) and its display value (Value 2).
        /// </param>
        public void AddTempoFilter(ValuePair vpTempoFilter)
        {
            // The wrapper throws a plain Exception with only the message, so callers lose the
            // original type and stack trace. Duplicates and null pairs are added without any
            // check.
            try {
                if (TempoFilters == null) 
                {
                    TempoFilters = new List<ValuePair>();
                }
                this.TempoFilters.Add(vpTempoFilter);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Add a new track Genre filter option
        /// </summary>
        /// <param name="vpGenreFilter">
        /// Value pair containing Genre filter value (Value 1) and its display value (Value 2).
        /// </param>
        public void AddGenreFilter(ValuePair vpGenreFilter)
        {
            try
            {
                if (GenreFilters == null)
                {
                    GenreFilters = new List<ValuePair>();
                }
                this.GenreFilters.Add(vpGenreFilter);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Add a new track Era filter option
        /// </summary>
        /// <param name="vpEraFilter">
        /// Value pair containing Era filter value (Value 1) and its display value (Value 2).
        /// </param>
        public void AddEraFilter(ValuePair vpEraFilter)
        {
            try
            {
                if (EraFilters == null)
                {
                    EraFilters = new List<ValuePair>();
                }
                this.EraFilters.Add(vpEraFilter);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Add a new track order option
        /// </summary>
        /// <param name="vpTrackOrderOption">
        /// Value pair containing order option value (Value 1) and its display value (Value 2).
        /// </param>
        public void AddTrackOrderOption(ValuePair vpTrackOrderOption)
        {
            try
            {
                if (TrackOrderOptions == null)
                {
                    TrackOrderOptions = new List<ValuePair>();
                }
                this.TrackOrderOptions.Add(vpTrackOrderOption);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Nested, so its full name is PlaylistSearchOptions.ValuePair; Value1 holds the filter
        /// value and Value2 the label shown.
        /// </summary>
        [DataContract(Name = "ValuePair")]
        public class ValuePair
        {
            public ValuePair()
            {
                // Set defaults
                this.Value1 = null;
                this.Value2 = null;
            }

            public ValuePair(string strValue1, string strValue2)
            {
                this.Value1 = strValue1;
                this.Value2 = strValue2;
            }

            [DataMember(Name = "Value1", Order = 1)]
            public string Value1 { get; set; }

            [DataMember(Name = "Value2", Order = 2)]
            public string Value2 { get; set; }
        }
    }
}

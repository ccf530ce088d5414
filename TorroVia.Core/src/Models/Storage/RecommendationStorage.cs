/*
 * Stores recommendations as string-keyed maps, bool maps for settings and for cleaning and an int
 * map for integer settings; the constructor sets all three to empty dictionaries.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TorroVia.Core.Models.Storage
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Purpose is Json deserialization")]
    public class RecommendationStorage
    {
        public Dictionary<string, bool> BoolRecommendations { get; set; }
        public Dictionary<string, bool> CleaningRecommendations { get; set; }
        public Dictionary<string, int> IntRecommendations { get; set; }

        public RecommendationStorage()
        {
            BoolRecommendations = new Dictionary<string, bool>();
            CleaningRecommendations = new Dictionary<string, bool>();
            IntRecommendations = new Dictionary<string, int>();
        }
    }
}

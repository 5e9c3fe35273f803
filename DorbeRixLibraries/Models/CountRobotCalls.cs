using System;
using System.Collections.Generic;
using System.Linq;
using static DorbeRixLibraries.Constants;

namespace DorbeRixLibraries.Models
{
    /// <summary>How many times each robot was called in the current document session.</summary>
    public class CountRobotCalls
    {
        public RibbonItemsTorbeLorAssistant Item { get; set; }
        public int Count { get; set; }

        /// <summary>One zeroed counter per robot item.</summary>
        public static List<CountRobotCalls> Init() => Enum.GetValues(typeof(RibbonItemsTorbeLorAssistant))
            .Cast<RibbonItemsTorbeLorAssistant>()
            .Distinct()
            .Where(x => x != RibbonItemsTorbeLorAssistant.None)
            .Select(x => new CountRobotCalls { Item = x })
            .ToList();
    }
}

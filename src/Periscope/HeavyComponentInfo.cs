/*
 * Plain data holders: HeavyComponentInfo carries one object's input count and type text, while
 * HeavyTypeInfo groups a key, name, count, input-count range and the instance ids it covers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper;

namespace Periscope
{
    internal sealed class HeavyComponentInfo
    {
        public int InputCount { get; set; }
        public string ComponentType { get; set; }
    }

    internal sealed class HeavyTypeInfo
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
        public int MinInputCount { get; set; }
        public int MaxInputCount { get; set; }
        public string ComponentType { get; set; }
        public string InputCountText
        {
            get
            {
                // Example: min 3 and max 3 give "3"; min 2 and max 5 give "2-5".
                return MinInputCount == MaxInputCount
                    ? MinInputCount.ToString()
                    : $"{MinInputCount}-{MaxInputCount}";
            }
        }
        public List<Guid> InstanceIds { get; } = new List<Guid>();
    }
}

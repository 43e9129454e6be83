/*
 * Summarises the components and parameters of a Grasshopper document, skipping groups, scribbles,
 * markups and locked objects. Analyze does this per instance: it maps each kept object's
 * InstanceGuid to its category and input count. GroupTypes does it per type: it buckets the same
 * objects by a composite key and reports the count, the input-count range and the instance ids of
 * each bucket. Both use IsAvailable to filter and GetInfo and GetComponentType to classify, so
 * they count the same objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Periscope
{
    internal static class HeavyComponentAnalyzer
    {
        public static Dictionary<Guid, HeavyComponentInfo> Analyze(GH_Document document)
        {
            var result = new Dictionary<Guid, HeavyComponentInfo>();
            // A null document gives an empty dictionary rather than an exception.
            if (document == null) return result;

            foreach (IGH_DocumentObject obj in document.Objects)
            {
                if (!IsAvailable(obj)) continue;
                // Indexer assignment means a repeated InstanceGuid keeps the last object's info
                // instead of throwing.
                result[obj.InstanceGuid] = GetInfo(obj);
            }
            return result;
        }

        public static List<HeavyTypeInfo> GroupTypes(GH_Document document)
        {
            if (document == null) return new List<HeavyTypeInfo>();

            return document.Objects
                .Where(IsAvailable)
                .GroupBy(GetTypeKey)
                .Select(g =>
                {
                    // GroupBy never yields an empty group, so items[0] always exists.
                    var items = g.ToList();
                    var infos = items.Select(GetInfo).ToList();
                    // The first instance can stand for the whole group because the display name
                    // and category are both part of the grouping key.
                    var first = items[0];
                    var row = new HeavyTypeInfo
                    {
                        Key = g.Key,
                        Name = GetTypeDisplayName(first),
                        Count = items.Count,
                        MinInputCount = infos.Count == 0 ? 0 : infos.Min(x => x.InputCount),
                        MaxInputCount = infos.Count == 0 ? 0 : infos.Max(x => x.InputCount),
                        ComponentType = GetComponentType(first)
                    };
                    row.InstanceIds.AddRange(items.Select(x => x.InstanceGuid));
                    return row;
                })
                .ToList();
        }

        /// <summary>
        /// Keeps only components and parameters that are not locked, so objects that are already
        /// disabled appear in neither result.
        /// </summary>
        private static bool IsAvailable(IGH_DocumentObject obj)
        {
            if (obj == null || obj is GH_Group || obj is GH_Scribble || obj is GH_Markup) return false;
            if (!(obj is IGH_Component) && !(obj is IGH_Param)) return false;
            var ao = obj as IGH_ActiveObject;
            if (ao != null && ao.Locked) return false;
            return true;
        }

        private static HeavyComponentInfo GetInfo(IGH_DocumentObject obj)
        {
            return new HeavyComponentInfo
            {
                ComponentType = GetComponentType(obj),
                InputCount = (obj as IGH_Component)?.Params?.Input?.Count ?? 0
            };
        }

        /// <summary>
        /// Builds the key as category, component guid, runtime type name and display name joined by
        /// a pipe. Two clusters with the same guid and runtime type but different nicknames
        /// therefore get separate keys and separate rows.
        /// </summary>
        private static string GetTypeKey(IGH_DocumentObject obj)
        {
            string name = GetTypeDisplayName(obj);
            string type = GetComponentType(obj);
            // An empty ComponentGuid leaves the middle segment blank rather than printing zeros.
            string guid = obj.ComponentGuid != Guid.Empty ? obj.ComponentGuid.ToString("D") : "";
            string runtimeType = obj.GetType().FullName ?? obj.GetType().Name;
            return type + "|" + guid + "|" + runtimeType + "|" + name;
        }

        private static string GetComponentType(IGH_DocumentObject obj)
        {
            // The first match wins, so the slider and panel checks must stay ahead of the general
            // IGH_Param test to keep their own labels.
            if (obj is GH_Cluster) return "Cluster";
            if (ScriptInspector.IsScript(obj)) return "Script";
            if (obj is GH_NumberSlider) return "Number Slider";
            if (obj is GH_Panel) return "Panel";
            if (obj is IGH_Param) return "Parameter";
            return "Component";
        }

        private static string GetTypeDisplayName(IGH_DocumentObject obj)
        {
            if (obj == null) return "Unknown";

            // A cluster uses its nickname unless that is blank or the default "Cluster" in any
            // casing, so renamed clusters are listed by their own name.
            if (obj is GH_Cluster)
            {
                string nickName = obj.NickName?.Trim();
                if (!string.IsNullOrWhiteSpace(nickName) &&
                    !string.Equals(nickName, "Cluster", StringComparison.OrdinalIgnoreCase))
                    return nickName;
            }

            if (obj is IGH_InstanceDescription d)
            {
                string name = d.Name?.Trim();
                if (!string.IsNullOrWhiteSpace(name)) return name;
            }

            // When there is no usable description name, the runtime class name is used.
            return obj.GetType().Name;
        }
    }
}

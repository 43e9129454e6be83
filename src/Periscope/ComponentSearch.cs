/*
 * Decides which text fields of a canvas object match a query and returns each match as a labelled
 * "Field: value" string. GetHits picks names, input and output parameter names, and type names
 * according to the options. It feeds each candidate through AddHit, which applies a
 * case-insensitive contains or exact test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace Periscope
{
    /// <summary>
    /// The defaults search names only, with contains matching, and GetHits uses them when it is
    /// passed null.
    /// </summary>
    internal sealed class ComponentSearchOptions
    {
        public bool Names { get; set; } = true;
        public bool Terminals { get; set; }
        public bool TypeNames { get; set; }
        public bool Exact { get; set; }
    }

    internal static class ComponentSearch
    {
        /// <summary>
        /// Groups, scribbles and markups are excluded, so they never produce hits.
        /// </summary>
        public static bool IsSearchable(IGH_DocumentObject obj)
        {
            return obj != null &&
                   !(obj is Grasshopper.Kernel.Special.GH_Group) &&
                   !(obj is Grasshopper.Kernel.Special.GH_Scribble) &&
                   !(obj is Grasshopper.Kernel.Special.GH_Markup);
        }

        public static List<string> GetHits(IGH_DocumentObject obj, string query,
            ComponentSearchOptions options)
        {
            var hits = new List<string>();
            if (!IsSearchable(obj) || string.IsNullOrWhiteSpace(query)) return hits;
            options = options ?? new ComponentSearchOptions();
            string q = query.Trim();

            if (options.Names)
            {
                AddHit(hits, "Name", obj.Name, q, options.Exact);
                // The nickname is checked only when it differs from the name ignoring case, so one
                // value is not reported twice.
                if (!string.Equals(obj.NickName, obj.Name, StringComparison.OrdinalIgnoreCase))
                    AddHit(hits, "Nickname", obj.NickName, q, options.Exact);
            }

            if (options.Terminals && obj is IGH_Component c)
            {
                foreach (IGH_Param p in c.Params.Input) AddParamHits(hits, "Input", p, q, options.Exact);
                foreach (IGH_Param p in c.Params.Output) AddParamHits(hits, "Output", p, q, options.Exact);
            }

            if (options.TypeNames)
            {
                Type t = obj.GetType();
                AddHit(hits, "Type", t.Name, q, options.Exact);
                // When the full name differs from the short name, a namespaced type can match on
                // either its short name or a namespace fragment.
                if (!string.Equals(t.FullName, t.Name, StringComparison.OrdinalIgnoreCase))
                    AddHit(hits, "Type", t.FullName, q, options.Exact);
            }

            // Removes repeats that can still occur, such as two inputs with the same name both
            // yielding "Input: X".
            return hits.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static void AddParamHits(List<string> hits, string prefix, IGH_Param param,
            string q, bool exact)
        {
            if (param == null) return;
            AddHit(hits, prefix, param.Name, q, exact);
            if (!string.Equals(param.NickName, param.Name, StringComparison.OrdinalIgnoreCase))
                AddHit(hits, prefix, param.NickName, q, exact);
        }

        private static void AddHit(List<string> hits, string field, string value, string q, bool exact)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            // Exact mode trims the value and compares it whole, ignoring case. Contains mode
            // searches the untrimmed value, so the query "oin" hits Name "Point" only in contains
            // mode.
            bool match = exact
                ? string.Equals(value.Trim(), q, StringComparison.OrdinalIgnoreCase)
                : value.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0;
            if (match) hits.Add(field + ": " + value);
        }
    }
}

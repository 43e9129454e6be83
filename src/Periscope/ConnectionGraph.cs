/*
 * Turns the document's wires into two adjacency maps between top-level objects and walks them
 * breadth-first to collect everything connected to a starting set. The constructor first maps
 * every parameter id to its owning object, either a component for its inputs and outputs or a
 * standalone parameter for itself. It then records an edge from each source's owner to each
 * target's owner. Expand follows one or both maps depending on the direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace Periscope
{
    internal sealed class ConnectionGraph
    {
        /// <summary>
        /// _upstream maps an object to the objects feeding it, and _downstream holds the reverse.
        /// Each edge is added to both maps, and the HashSets collapse several wires between the
        /// same pair into one edge.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<Guid>> _upstream =
            new Dictionary<Guid, HashSet<Guid>>();
        private readonly Dictionary<Guid, HashSet<Guid>> _downstream =
            new Dictionary<Guid, HashSet<Guid>>();

        public ConnectionGraph(GH_Document document)
        {
            var paramOwner = new Dictionary<Guid, Guid>();
            foreach (IGH_DocumentObject obj in document.Objects)
            {
                if (obj is IGH_Component c)
                {
                    foreach (IGH_Param p in c.Params.Input)
                        paramOwner[p.InstanceGuid] = obj.InstanceGuid;
                    foreach (IGH_Param p in c.Params.Output)
                        paramOwner[p.InstanceGuid] = obj.InstanceGuid;
                }
                else if (obj is IGH_Param p)
                {
                    paramOwner[p.InstanceGuid] = obj.InstanceGuid;
                }
            }

            // A second pass is needed because a source parameter may belong to an object that
            // comes after its target in the list.
            foreach (IGH_DocumentObject obj in document.Objects)
            {
                if (obj is IGH_Component c)
                {
                    foreach (IGH_Param target in c.Params.Input)
                        AddTarget(target, obj.InstanceGuid, paramOwner);
                }
                else if (obj is IGH_Param target)
                {
                    AddTarget(target, obj.InstanceGuid, paramOwner);
                }
            }
        }

        private void AddTarget(IGH_Param target, Guid targetOwner,
            Dictionary<Guid, Guid> paramOwner)
        {
            if (target?.Sources == null) return;
            foreach (IGH_Param source in target.Sources)
            {
                if (source == null) continue;
                // Sources with no known owner are skipped, as are wires from a component's output
                // into its own input, so no object becomes its own neighbour.
                if (!paramOwner.TryGetValue(source.InstanceGuid, out Guid sourceOwner) ||
                    sourceOwner == targetOwner)
                {
                    continue;
                }
                AddEdge(_upstream, targetOwner, sourceOwner);
                AddEdge(_downstream, sourceOwner, targetOwner);
            }
        }

        private static void AddEdge(Dictionary<Guid, HashSet<Guid>> map, Guid from, Guid to)
        {
            if (!map.TryGetValue(from, out HashSet<Guid> targets))
                map[from] = targets = new HashSet<Guid>();
            targets.Add(to);
        }

        public HashSet<Guid> Expand(IEnumerable<Guid> start, ConnectionDirection direction)
        {
            // The start ids are in the result even when they have no edges. Any direction other
            // than Downstream follows upstream edges, and any direction other than Upstream
            // follows downstream edges. With A→B→C and D→C, starting from B gives {B, A} for
            // Upstream and {B, C} for Downstream. A value that is neither gives {B, A, C, D},
            // because C's upstream edge reaches D.
            var result = new HashSet<Guid>(start ?? Enumerable.Empty<Guid>());
            var visited = new HashSet<Guid>(result);
            var queue = new Queue<Guid>(result);
            while (queue.Count > 0)
            {
                Guid id = queue.Dequeue();
                if (direction != ConnectionDirection.Downstream)
                    Enqueue(_upstream, id, visited, result, queue);
                if (direction != ConnectionDirection.Upstream)
                    Enqueue(_downstream, id, visited, result, queue);
            }
            return result;
        }

        private static void Enqueue(Dictionary<Guid, HashSet<Guid>> map, Guid id,
            HashSet<Guid> visited, HashSet<Guid> result, Queue<Guid> queue)
        {
            // Objects with no edges in this map have no entry and are skipped. The visited set
            // queues each object once, so cycles end.
            if (!map.TryGetValue(id, out HashSet<Guid> neighbours)) return;
            foreach (Guid n in neighbours)
                if (visited.Add(n))
                {
                    result.Add(n);
                    queue.Enqueue(n);
                }
        }
    }
}

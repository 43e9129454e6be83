namespace Periscope
{
    /// <summary>
    /// Identifies whether a connection should be evaluated upstream or downstream.
    /// </summary>
    internal enum ConnectionDirection
    {
        /// <summary>The connection leads backwards toward a source object.</summary>
        Upstream,

        /// <summary>The connection leads forwards toward a consuming object.</summary>
        Downstream,

        /// <summary>The connection leads either way, upstream or downstream.</summary>
        Connected
    }

    /// <summary>
    /// Represents the concrete Grasshopper object types that Periscope knows how to preview.
    /// </summary>
    internal enum PreviewObjectKind
    {
        /// <summary>Any other previewable component.</summary>
        Standard,

        /// <summary>A cluster component.</summary>
        Cluster,

        /// <summary>A Grasshopper script component.</summary>
        Script,

        /// <summary>A panel component.</summary>
        Panel,

        /// <summary>A number slider.</summary>
        NumberSlider,

        /// <summary>A sketch component.</summary>
        Sketch
    }
}

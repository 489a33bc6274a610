namespace DuoManager.ViewModels
{
    /// <summary>
    /// One graphics adapter an instance can render on; RenderAdapter stores its Description.
    /// </summary>
    internal class GraphicsAdapterInfo
    {
        public string Description { get; private set; }

        public long AdapterLuid { get; private set; }

        public ulong DedicatedVideoMemory { get; private set; }

        public GraphicsAdapterInfo(string description, long adapterLuid, ulong dedicatedVideoMemory)
        {
            Description = description;
            AdapterLuid = adapterLuid;
            DedicatedVideoMemory = dedicatedVideoMemory;
        }
    }
}

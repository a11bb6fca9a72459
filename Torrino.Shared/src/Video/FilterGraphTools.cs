/*
 * Helpers that work on a DirectShow graph: they find or add filters, disconnect every pin, and
 * save or load one filter's state in a structured storage file. Failing HRESULTs become exceptions
 * through DsError.ThrowExceptionForHR. The exception is FindFilterByName and AddSoundCardByName,
 * which answer a missing filter or device with null. SaveFilterFile and LoadFilterFile both reach
 * the filter through PersistStream. The same filterName names both the filter and its stream, so a
 * file saved for one name loads only into a filter of that name.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// DirectShow graph helpers of DirectShowPlayer. Filters made from a class id and the filter
    /// state files use COM (ole32).
    /// </summary>
    public static class FilterGraphTools
    {
        private const int ClsctxInprocServer = 1;
        private static readonly Guid IidIBaseFilter = new Guid("56a86895-0ad4-11ce-b03a-0020af0ba770");

        [DllImport("ole32.dll")]
        private static extern int CoCreateInstance([In] ref Guid clsid, IntPtr outer, int context, [In] ref Guid iid,
                                                   [MarshalAs(UnmanagedType.IUnknown)] out object instance);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int StgCreateDocfile(string name, STGM mode, int reserved, out IStorage storage);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int StgOpenStorage(string name, IStorage priority, STGM mode, IntPtr exclude, int reserved, out IStorage storage);

        public static IBaseFilter FindFilterByName(IGraphBuilder graph, string name)
        {
            if (graph == null) throw new ArgumentNullException(nameof(graph));
            // Any HRESULT other than S_OK gives null instead of an exception, not only the
            // not-found case.
            return graph.FindFilterByName(name, out var filter) == 0 ? filter : null;
        }

        public static IBaseFilter AddFilterFromClsid(IGraphBuilder graph, Guid clsid, string name)
        {
            if (graph == null) throw new ArgumentNullException(nameof(graph));
            // A static readonly field can't be passed by ref, so the id is copied to a local
            // first.
            var iid = IidIBaseFilter;
            // Only an in-process server is accepted, and the object comes back already queried for
            // the IBaseFilter id.
            DsError.ThrowExceptionForHR(CoCreateInstance(ref clsid, IntPtr.Zero, ClsctxInprocServer, ref iid, out var instance));
            var filter = (IBaseFilter)instance;
            DsError.ThrowExceptionForHR(graph.AddFilter(filter, name));
            return filter;
        }

        /// <summary>
        /// Adds the renderer of the named device of the category; null when no device has that
        /// name. devices is the list already read for the category, or null to read it.
        /// </summary>
        public static IBaseFilter AddSoundCardByName(int channelIndex, IGraphBuilder graph, Guid category, string name, DsDevice[] devices)
        {
            if (graph == null) throw new ArgumentNullException(nameof(graph));
            // Names are compared exactly and case-sensitively, and the first device with the name
            // wins.
            var device = Array.Find(devices ?? DsDevice.GetDevicesOfCat(category), d => d.Name == name);
            if (device == null) return null;
            // The graph must also implement IFilterGraph2, or the cast throws
            // InvalidCastException. The device moniker is bound to its filter, which is added
            // under the given name.
            DsError.ThrowExceptionForHR(((IFilterGraph2)graph).AddSourceFilterForMoniker(device.Mon, null, name, out var filter));
            return filter;
        }

        public static void DisconnectAllPins(IGraphBuilder graph)
        {
            if (graph == null) throw new ArgumentNullException(nameof(graph));
            DsError.ThrowExceptionForHR(graph.EnumFilters(out var filters));
            var filter = new IBaseFilter[1];
            // Next returns 0 while it fills the one-element array and a non-zero code at the end,
            // which ends the loop.
            while (filters.Next(1, filter, IntPtr.Zero) == 0)
            {
                DsError.ThrowExceptionForHR(filter[0].EnumPins(out var pins));
                var pin = new IPin[1];
                while (pins.Next(1, pin, IntPtr.Zero) == 0)
                {
                    // ConnectedTo returns 0 only for a connected pin. Disconnect frees only this
                    // pin's side, but every filter's pins are visited, so both ends of each
                    // connection are reached.
                    if (pin[0].ConnectedTo(out _) == 0) DsError.ThrowExceptionForHR(pin[0].Disconnect());
                }
            }
        }

        /// <summary>
        /// Saves the state of the named filter to a structured storage file, in a stream of the
        /// filter's name.
        /// </summary>
        public static void SaveFilterFile(IGraphBuilder graph, string fileName, string filterName)
        {
            var persist = PersistStream(graph, filterName);
            // Create replaces an existing file. In transacted mode nothing reaches the file until
            // the Commit below.
            DsError.ThrowExceptionForHR(StgCreateDocfile(fileName, STGM.Create | STGM.Transacted | STGM.ReadWrite | STGM.ShareExclusive, 0, out var storage));
            try
            {
                DsError.ThrowExceptionForHR(storage.CreateStream(filterName, STGM.Write | STGM.Create | STGM.ShareExclusive, 0, 0, out var stream));
                // Passing true clears the filter's dirty flag once its state is written.
                DsError.ThrowExceptionForHR(persist.Save(stream, true));
                DsError.ThrowExceptionForHR(storage.Commit(STGC.Default));
            }
            finally
            {
                Marshal.ReleaseComObject(storage);
            }
        }

        public static void LoadFilterFile(IGraphBuilder graph, string fileName, string filterName)
        {
            var persist = PersistStream(graph, filterName);
            DsError.ThrowExceptionForHR(StgOpenStorage(fileName, null, STGM.Transacted | STGM.Read | STGM.ShareDenyWrite, IntPtr.Zero, 0, out var storage));
            try
            {
                // Structured storage requires streams to be opened with exclusive sharing,
                // whatever the storage's own mode.
                DsError.ThrowExceptionForHR(storage.OpenStream(filterName, IntPtr.Zero, STGM.Read | STGM.ShareExclusive, 0, out var stream));
                DsError.ThrowExceptionForHR(persist.Load(stream));
            }
            finally
            {
                Marshal.ReleaseComObject(storage);
            }
        }

        private static IPersistStream PersistStream(IGraphBuilder graph, string filterName)
        {
            var filter = FindFilterByName(graph, filterName) ?? throw new ArgumentException("No filter " + filterName + " in the graph", nameof(filterName));
            return filter as IPersistStream ?? throw new NotSupportedException(filterName + " can't save its state");
        }
    }
}

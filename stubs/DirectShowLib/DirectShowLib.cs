// Stand-in for DirectShowLib, which no registry serves. Only the members the player calls.
// FilterGraph is a managed filter graph manager: RenderFile opens the real file for its true
// duration (a web address, or a file holding one, must answer and then streams without end), and
// a clock drives the Stopped/Paused/Running state with positions in 100 ns units, rate, volume
// and balance; filters added are listed and found by name. DsDevice lists one default audio renderer. Video windows and
// property pages belong to a renderer: their calls are accepted and do nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using StandIn.Media;

namespace DirectShowLib
{
    /// <summary>
    /// Filters live only in the graph's list: AddFilter and RenderFile put them there, and the
    /// enumerators, FindFilterByName and RemoveFilter read or change it under one lock. Run, Pause,
    /// Stop, SetPositions and SetRate all rebase the position on a Stopwatch through Hold and
    /// Current, so a position read at any time is the start point plus elapsed time scaled by the
    /// rate.
    /// </summary>
    [Flags]
    public enum AMSeekingSeekingFlags
    {
        NoPositioning = 0,
        AbsolutePositioning = 1,
        RelativePositioning = 2,
        IncrementalPositioning = AbsolutePositioning | RelativePositioning
    }

    public enum FilterState
    {
        Stopped = 0,
        Paused = 1,
        Running = 2
    }

    public enum OABool
    {
        False = 0,
        True = -1
    }

    [Flags]
    public enum WindowStyle
    {
        ClipSiblings = 67108864,
        Child = 1073741824
    }

    public struct DsCAUUID
    {
        public int cElems;
        public IntPtr pElems;
    }

    public struct FilterInfo
    {
        public string achName;
        public IFilterGraph pGraph;
    }

    public class DsLong
    {
        private readonly long _value;

        public DsLong(long value)
        {
            _value = value;
        }

        public long ToInt64()
        {
            return _value;
        }
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            // Every failing code becomes a plain COMException with this message; DirectShowLib
            // passes the code to Marshal.ThrowExceptionForHR, which can raise other exception
            // types with the system's text.
            if (hr < 0) throw new COMException("DirectShow error 0x" + hr.ToString("X8"), hr);
        }
    }

    public static class FilterCategory
    {
        public static readonly Guid AudioRendererCategory = new Guid("e0f158e1-cb04-11d0-bd4e-00a0c911ce86");
    }

    public class DsDevice
    {
        private DsDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The device moniker; the stand-in's devices have none, and the graph makes their filters
        /// by name.
        /// </summary>
        public IMoniker Mon => null;

        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            return filterCategory == FilterCategory.AudioRendererCategory
                ? new[] { new DsDevice("Default DirectSound Device") }
                : new DsDevice[0];
        }
    }

    public interface IPersist
    {
        int GetClassID(out Guid pClassID);
    }

    public interface IPersistStream : IPersist
    {
        int Load(IStream pStm);
        int Save(IStream pStm, bool fClearDirty);
    }

    public interface IReferenceClock
    {
    }

    public interface IMediaFilter : IPersist
    {
        int SetSyncSource(IReferenceClock pClock);
        int GetSyncSource(out IReferenceClock pClock);
    }

    public interface IBaseFilter : IMediaFilter
    {
        int QueryFilterInfo(out FilterInfo pInfo);
        int EnumPins(out IEnumPins ppEnum);
    }

    public interface IPin
    {
        int ConnectedTo(out IPin ppPin);
        int Disconnect();
    }

    public interface IEnumPins
    {
        int Next(int cPins, IPin[] ppPins, IntPtr pcFetched);
    }

    public interface ISpecifyPropertyPages
    {
        int GetPages(out DsCAUUID pPages);
    }

    public interface IEnumFilters
    {
        int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched);
    }

    public interface IFilterGraph
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int RemoveFilter(IBaseFilter pFilter);
        int EnumFilters(out IEnumFilters ppEnum);
        int FindFilterByName(string pName, out IBaseFilter ppFilter);
        int SetDefaultSyncSource();
    }

    public interface IGraphBuilder : IFilterGraph
    {
        int RenderFile(string lpcwstrFile, string lpcwstrPlayList);
    }

    public interface IFilterGraph2 : IGraphBuilder
    {
        int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public interface IMediaControl
    {
        int Run();
        int Pause();
        int Stop();
        int GetState(int msTimeout, out FilterState pfs);
    }

    public interface IMediaEventEx
    {
    }

    public interface IMediaSeeking
    {
        int GetDuration(out long pDuration);
        int GetStopPosition(out long pStop);
        int GetPositions(out long pCurrent, out long pStop);
        int SetPositions(DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags, DsLong pStop, AMSeekingSeekingFlags dwStopFlags);
        int SetRate(double dRate);
        int GetRate(out double pdRate);
    }

    public interface IBasicAudio
    {
        int put_Volume(int lVolume);
        int get_Volume(out int plVolume);
        int put_Balance(int lBalance);
        int get_Balance(out int plBalance);
    }

    public interface IBasicVideo
    {
    }

    public interface IVideoWindow
    {
        int put_WindowStyle(WindowStyle windowStyle);
        int put_AutoShow(OABool autoShow);
        int put_Visible(OABool visible);
        int put_Owner(IntPtr owner);
        int get_Owner(out IntPtr owner);
        int put_FullScreenMode(OABool fullScreenMode);
        int SetWindowPosition(int left, int top, int width, int height);
        int HideCursor(OABool hideCursor);
    }

    internal static class HResult
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int VFW_E_NOT_FOUND = unchecked((int)0x80040216);
        public const int VFW_E_CANNOT_RENDER = unchecked((int)0x80040218);
        public const int VFW_E_NOT_IN_GRAPH = unchecked((int)0x8004025F);
        public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
    }

    /// <summary>
    /// A filter of the stand-in graph: a source for a rendered file, or a renderer or other
    /// filter added by name.
    /// </summary>
    internal sealed class Filter : IBaseFilter
    {
        private readonly Guid _classId;
        private IReferenceClock _clock;

        public Filter(string name, Guid classId)
        {
            Name = name;
            _classId = classId;
        }

        public string Name { get; set; }
        public Pin Pin { get; } = new Pin();
        public bool IsRenderer => _classId == FilterCategory.AudioRendererCategory;

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new Enumerator<IPin>(new IPin[] { Pin });
            return HResult.S_OK;
        }

        public int GetClassID(out Guid pClassID)
        {
            pClassID = _classId;
            return HResult.S_OK;
        }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            // pGraph is always null here, while DirectShow returns the graph the filter has been
            // added to.
            pInfo = new FilterInfo { achName = Name, pGraph = null };
            return HResult.S_OK;
        }

        public int SetSyncSource(IReferenceClock pClock)
        {
            _clock = pClock;
            return HResult.S_OK;
        }

        public int GetSyncSource(out IReferenceClock pClock)
        {
            pClock = _clock;
            return HResult.S_OK;
        }
    }

    internal sealed class SystemClock : IReferenceClock
    {
    }

    /// <summary>
    /// One pin of a stand-in filter; RenderFile connects a source's output to a renderer's input.
    /// </summary>
    internal sealed class Pin : IPin
    {
        public Pin Connected;

        public void Connect(Pin other)
        {
            Connected = other;
            other.Connected = this;
        }

        public int ConnectedTo(out IPin ppPin)
        {
            ppPin = Connected;
            return Connected == null ? HResult.VFW_E_NOT_CONNECTED : HResult.S_OK;
        }

        public int Disconnect()
        {
            if (Connected == null) return HResult.S_FALSE;
            Connected.Connected = null;
            Connected = null;
            return HResult.S_OK;
        }
    }

    internal sealed class Enumerator<T> : IEnumFilters, IEnumPins where T : class
    {
        private readonly T[] _items;
        private int _index;

        public Enumerator(T[] items)
        {
            _items = items;
        }

        private int Next(int count, T[] items, IntPtr fetchedCount)
        {
            var fetched = 0;
            while (fetched < count && _index < _items.Length) items[fetched++] = _items[_index++];
            if (fetchedCount != IntPtr.Zero) Marshal.WriteInt32(fetchedCount, fetched);
            return fetched == count ? HResult.S_OK : HResult.S_FALSE;
        }

        public int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched)
        {
            return Next(cFilters, (T[])(object)ppFilter, pcFetched);
        }

        public int Next(int cPins, IPin[] ppPins, IntPtr pcFetched)
        {
            return Next(cPins, (T[])(object)ppPins, pcFetched);
        }
    }

    /// <summary>
    /// The filter graph manager. Positions are in 100 ns units and move with a clock while the
    /// graph runs; at the end of the stream the graph stays Running with the position at the end.
    /// </summary>
    public class FilterGraph : IFilterGraph2, IMediaControl, IMediaSeeking, IBasicAudio, IBasicVideo, IVideoWindow, IMediaFilter, IMediaEventEx
    {
        private static readonly Guid SourceClassId = new Guid("e436ebb5-524f-11ce-9f53-0020af0ba770");
        private readonly object _lock = new object();
        private readonly List<Filter> _filters = new List<Filter>();
        private readonly Stopwatch _clock = new Stopwatch();
        private FilterState _state = FilterState.Stopped;
        private long _duration;
        private long _start;
        private long _stop;
        private double _rate = 1.0;
        private int _volume;
        private int _balance;
        private IntPtr _owner;
        private IReferenceClock _syncSource;

        private long Current
        {
            get
            {
                var position = _start + (long)(_clock.Elapsed.Ticks * _rate);
                return Math.Min(position, _stop);
            }
        }

        private void Hold()
        {
            _start = Current;
            _clock.Reset();
        }

        public int GetClassID(out Guid pClassID)
        {
            pClassID = new Guid("e436ebb3-524f-11ce-9f53-0020af0ba770");
            return HResult.S_OK;
        }

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            // Only this stub's own Filter objects are accepted; DirectShow takes any filter.
            if (!(pFilter is Filter filter)) return HResult.E_POINTER;
            lock (_lock)
            {
                // A repeated name is kept as given, and a null name leaves the filter's own name;
                // DirectShow makes names unique and invents one for null.
                if (pName != null) filter.Name = pName;
                if (!_filters.Contains(filter)) _filters.Add(filter);
            }
            return HResult.S_OK;
        }

        public int RemoveFilter(IBaseFilter pFilter)
        {
            lock (_lock)
            {
                return pFilter is Filter filter && _filters.Remove(filter) ? HResult.S_OK : HResult.VFW_E_NOT_IN_GRAPH;
            }
        }

        public int EnumFilters(out IEnumFilters ppEnum)
        {
            lock (_lock)
            {
                ppEnum = new Enumerator<IBaseFilter>(_filters.ToArray());
            }
            return HResult.S_OK;
        }

        public int FindFilterByName(string pName, out IBaseFilter ppFilter)
        {
            lock (_lock)
            {
                ppFilter = _filters.Find(f => f.Name == pName);
            }
            return ppFilter == null ? HResult.VFW_E_NOT_FOUND : HResult.S_OK;
        }

        public int SetDefaultSyncSource()
        {
            // The new clock drives nothing: positions always follow the graph's Stopwatch,
            // whatever sync source is set, where DirectShow picks a clock, usually the audio
            // renderer's.
            _syncSource = new SystemClock();
            return HResult.S_OK;
        }

        public int SetSyncSource(IReferenceClock pClock)
        {
            _syncSource = pClock;
            return HResult.S_OK;
        }

        public int GetSyncSource(out IReferenceClock pClock)
        {
            pClock = _syncSource;
            return HResult.S_OK;
        }

        public int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            // The moniker and bind context are ignored; the filter is made from the name alone and
            // marked as an audio renderer so that RenderFile can connect to it.
            var filter = new Filter(lpcwstrFilterName, FilterCategory.AudioRendererCategory);
            ppFilter = filter;
            return AddFilter(filter, lpcwstrFilterName);
        }

        public int RenderFile(string lpcwstrFile, string lpcwstrPlayList)
        {
            TimeSpan duration;
            try
            {
                var uri = WebAddress(lpcwstrFile);
                // A small file that holds a web address is a stream locator.
                if (uri == null && System.IO.File.Exists(lpcwstrFile) && new System.IO.FileInfo(lpcwstrFile).Length < 4096)
                    uri = WebAddress(System.IO.File.ReadAllText(lpcwstrFile).Trim());
                duration = uri != null ? Stream(uri) : AudioFile.Open(lpcwstrFile).Duration;
            }
            catch (System.IO.FileNotFoundException)
            {
                return HResult.VFW_E_NOT_FOUND;
            }
            catch (Exception)
            {
                return HResult.VFW_E_CANNOT_RENDER;
            }

            lock (_lock)
            {
                var source = new Filter(lpcwstrFile, SourceClassId);
                // Only a free renderer that was already added gets connected, and with none the
                // file still renders with S_OK, where DirectShow would add a default renderer and
                // any decoders.
                var renderer = _filters.Find(f => f.IsRenderer && f.Pin.Connected == null);
                if (renderer != null) source.Pin.Connect(renderer.Pin);
                _filters.Add(source);
                _duration = duration.Ticks;
                _start = 0;
                _stop = _duration;
                _clock.Reset();
            }
            return HResult.S_OK;
        }

        private static Uri WebAddress(string text)
        {
            return Uri.TryCreate(text, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http", StringComparison.Ordinal) ? uri : null;
        }

        /// <summary>
        /// A stream from a web address has no end: the address must answer, and the stream then
        /// plays for as long as the graph runs.
        /// </summary>
        private static TimeSpan Stream(Uri uri)
        {
            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uri);
            request.Timeout = 10000;
            using (request.GetResponse())
            {
            }
            return TimeSpan.MaxValue;
        }

        public int Run()
        {
            lock (_lock)
            {
                if (_state != FilterState.Running) _clock.Start();
                _state = FilterState.Running;
            }
            return HResult.S_OK;
        }

        public int Pause()
        {
            lock (_lock)
            {
                Hold();
                _state = FilterState.Paused;
            }
            return HResult.S_OK;
        }

        public int Stop()
        {
            lock (_lock)
            {
                Hold();
                _state = FilterState.Stopped;
            }
            return HResult.S_OK;
        }

        public int GetState(int msTimeout, out FilterState pfs)
        {
            // The timeout is ignored, and state changes take effect at once, so an intermediate
            // state is never reported.
            pfs = _state;
            return HResult.S_OK;
        }

        public int GetDuration(out long pDuration)
        {
            pDuration = _duration;
            return HResult.S_OK;
        }

        public int GetStopPosition(out long pStop)
        {
            pStop = _stop;
            return HResult.S_OK;
        }

        public int GetPositions(out long pCurrent, out long pStop)
        {
            lock (_lock)
            {
                pCurrent = Current;
                pStop = _stop;
            }
            return HResult.S_OK;
        }

        public int SetPositions(DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags, DsLong pStop, AMSeekingSeekingFlags dwStopFlags)
        {
            lock (_lock)
            {
                var current = Current;
                var start = Position(current, pCurrent, dwCurrentFlags, current);
                var stop = Position(_stop, pStop, dwStopFlags, start);
                if (start < 0 || start > _duration || stop < start) return HResult.E_INVALIDARG;
                _start = start;
                _stop = Math.Min(stop, _duration);
                if (_clock.IsRunning) _clock.Restart();
                else _clock.Reset();
            }
            return HResult.S_OK;
        }

        private static long Position(long old, DsLong value, AMSeekingSeekingFlags flags, long current)
        {
            if (value == null) return old;
            switch (flags & AMSeekingSeekingFlags.IncrementalPositioning)
            {
                case AMSeekingSeekingFlags.AbsolutePositioning:
                    return value.ToInt64();
                case AMSeekingSeekingFlags.RelativePositioning:
                    return old + value.ToInt64();
                case AMSeekingSeekingFlags.IncrementalPositioning:
                    return current + value.ToInt64();
                default:
                    return old;
            }
        }

        public int SetRate(double dRate)
        {
            if (dRate <= 0) return HResult.E_INVALIDARG;
            lock (_lock)
            {
                Hold();
                _rate = dRate;
                if (_state == FilterState.Running) _clock.Start();
            }
            return HResult.S_OK;
        }

        public int GetRate(out double pdRate)
        {
            pdRate = _rate;
            return HResult.S_OK;
        }

        public int put_Volume(int lVolume)
        {
            if (lVolume < -10000 || lVolume > 0) return HResult.E_INVALIDARG;
            _volume = lVolume;
            return HResult.S_OK;
        }

        public int get_Volume(out int plVolume)
        {
            plVolume = _volume;
            return HResult.S_OK;
        }

        public int put_Balance(int lBalance)
        {
            if (lBalance < -10000 || lBalance > 10000) return HResult.E_INVALIDARG;
            _balance = lBalance;
            return HResult.S_OK;
        }

        public int get_Balance(out int plBalance)
        {
            plBalance = _balance;
            return HResult.S_OK;
        }

        public int put_WindowStyle(WindowStyle windowStyle) => HResult.S_OK;

        public int put_AutoShow(OABool autoShow) => HResult.S_OK;

        public int put_Visible(OABool visible) => HResult.S_OK;

        public int put_FullScreenMode(OABool fullScreenMode) => HResult.S_OK;

        public int SetWindowPosition(int left, int top, int width, int height) => HResult.S_OK;

        public int HideCursor(OABool hideCursor) => HResult.S_OK;

        public int put_Owner(IntPtr owner)
        {
            _owner = owner;
            return HResult.S_OK;
        }

        public int get_Owner(out IntPtr owner)
        {
            owner = _owner;
            return HResult.S_OK;
        }
    }
}

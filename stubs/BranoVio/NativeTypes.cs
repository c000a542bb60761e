// Stand-in for the native side of the BranoVio engine (C++/CLI over DirectShow, ATL, GDI+ and the C++ runtime):
// the native types Module1 and the wrappers point at. They are opaque here; code reads their fields by byte offset.
// The types the code reads by name are in Engine.cs.

internal struct _GUID { }
internal struct IUnknown { }
internal struct HINSTANCE__ { }
internal struct HKEY__ { }
internal struct _SECURITY_ATTRIBUTES { }
internal struct _EXCEPTION_POINTERS { }
internal struct HDC__ { }
internal struct HWND__ { }
internal struct HRSRC__ { }
internal struct HBITMAP__ { }
/// <summary>
/// tagRECT is empty in this stub, unlike the Windows RECT, which holds four 32-bit edges: left,
/// top, right and bottom.
/// </summary>
internal struct tagRECT { }
internal struct tagRGBQUAD { }
internal struct tagPALETTEENTRY { }
internal struct tagBITMAPINFO { }
internal struct tagBITMAPINFOHEADER { }
internal struct tagVARIANT { }
internal struct _RTL_CRITICAL_SECTION { }
internal struct _OVERLAPPED { }
internal struct _iobuf { }
internal struct _s__ThrowInfo { }
internal struct IMoniker { }
internal struct IRunningObjectTable { }
internal struct IStorage { }
internal struct IWMProfileManager { }
internal struct IAMTimelineTrack { }
internal struct IBaseFilter { }
internal struct IPin { }
internal struct IMediaSample { }
internal struct IMemAllocator { }
internal struct IReferenceClock { }
internal struct ISampleGrabberCB { }
internal struct _AMMediaType { }
internal struct _AMOVIESETUP_FILTER { }
internal struct _AllocatorProperties { }
internal struct tagQuality { }
internal struct tagAM_SAMPLE2_PROPERTIES { }
internal struct CAMSchedule { }
internal struct CBaseFilter { }
internal struct CBaseInputPin { }
internal struct CBasePin { }
internal struct CBaseReferenceClock { }
internal struct CCritSec { }
internal struct CAutoLock { }
internal struct CEnumMediaTypes { }
internal struct CMediaSample { }
internal struct CMediaType { }
internal struct CMemAllocator { }
internal struct CRefTime { }
internal struct CSource { }
internal struct CSourceStream { }
internal struct CTransInPlaceFilter { }
internal struct CTransInPlaceInputPin { }
internal struct CTransInPlaceOutputPin { }
internal struct CTransformFilter { }
internal struct CTransformInputPin { }
internal struct CUnknown { }
internal struct CComBSTR { }
internal struct CComCriticalSection { }
internal struct CComVariant { }
internal struct CRegKey { }
internal struct CRect { }
internal struct CAtlReleaseManagedClassFactories { }
internal struct LanguageSupport { }
internal struct __EventingCriticalSectionStub { }
internal struct MessageHandle { }
internal struct nt { }
internal struct VolumesEntryAllocator { }
internal struct NodeLink { }
internal struct TrackAllocator { }
internal struct VolumeAllocator { }
internal struct FilterAllocator { }
internal struct ListenerAllocator { }
internal struct da { }
internal struct kv { }
internal struct VolumeVector { }
internal struct md { }
internal struct me { }
internal struct VolumesEntry { }
internal struct VolumesPair { }
internal struct nw { }
internal struct px { }
internal struct CBaseAllocator { internal struct CSampleList { } }
/// <summary>
/// This stub's enum has only __uninitialized; the CRT's __enative_startup_state also has
/// __initializing and __initialized.
/// </summary>
internal enum __enative_startup_state { __uninitialized }

namespace ATL
{
    internal struct CAtlBaseModule { }
    internal struct CAtlException { }
    internal struct CStringData { }
    internal struct SimpleString { }
    internal struct StringHandle { }
    internal struct CW2A { }
}

namespace Gdiplus
{
    internal struct BitmapData { }
    internal struct ColorPalette { }
    internal struct GdiplusStartupInput { }
    internal struct GdiplusStartupOutput { }
    internal struct GpBitmap { }
    internal struct GpGraphics { }
    internal struct GpImage { }
    internal struct GpPath { }
    internal struct GpStringFormat { }
    internal struct Graphics { }
    internal struct GraphicsPath { }
    internal struct Image { }
    internal struct Point { }
    internal struct PointF { }
    internal struct Rect { }
    internal struct Size { }
    internal struct SizeF { }
    internal struct StringFormat { }
    /// <summary>
    /// Only Ok is defined here, while the GDI+ Status enum also lists failure codes such as
    /// GenericError and InvalidParameter; Ok is 0 in both.
    /// </summary>
    internal enum Status { Ok }
}

namespace std
{
    internal struct exception { }
    internal struct runtime_error { }
    internal struct system_error { }
    internal struct _Container_base0 { }
    internal struct _Iterator_base0 { }
    internal struct _Iterator_base12 { }
    internal struct _Lockit { }
    internal struct _Exception_ptr { }
    internal struct _Scalar_ptr_iterator_tag { }
    internal struct _Nonscalar_ptr_iterator_tag { }
    internal struct StringStorage { }
    internal struct NoOpAllocator { }
    internal struct StringAllocBase { }
    internal struct DeviceVector { }
    internal struct DoublePair { }
    internal struct DoubleTree { }
    internal struct LessComparer { }
    internal struct ManagedHandle { }
    internal struct NodeAllocator { }
    internal struct PairStorage { }
    internal struct StateHandle { }
    internal struct TreeConstIterator { }
    internal struct TreeIterator { }
    internal struct TreeUncheckedIterator { }
    internal struct TreeValue { }
    internal struct ComparerWrapper { }
    internal struct ListenerConstIterator { }
    internal struct ListenerVector { }
    internal struct ListenerIterator { }
    internal struct ListenerVectorStorage { }
    internal struct locale { internal struct facet { } }
    internal struct ios_base { internal struct failure { } }
    internal struct TreeNodeType { internal struct _Node { } }
}

namespace CrtImplementationDetails
{
    internal struct Progress { internal enum State { Uninitialized } }
}

namespace BranoVio
{
    internal struct FrameProcessor { }
    internal struct RecordGraphBuilder { }
    internal struct ClockShifter { }
    internal struct MyClock { }
    internal struct CMyGrabber { }
    internal struct CMyGrabberInPin { }
    internal struct CMyAudioGrabberInPin { }
    internal struct CMyTransformFilter { }
    internal struct CVirtualCam { }
    internal struct CVirtualCamStream { }
    internal struct SoundGrabberCB { }
    internal struct VideoGrabberCB { }
    internal struct AudioVolume { }
    internal struct IFrameObserver { }
    internal struct IFrameProcessor { }
    internal struct IFXTrack { }
    internal struct IFXTrace { }
    internal struct IFXTraceListener { }
    internal struct FileTraceListener { }
    internal struct FrameObserverHandle { }
    internal struct FrameProcessorHandle { }
    internal struct CMyAudioGrabber { internal struct GrabberHandleHolder { } }
}

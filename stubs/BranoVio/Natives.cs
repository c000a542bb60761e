// Stand-in for the native BranoVio engine: the C++ runtime, ATL, STL and DirectShow base-class functions Module1
// calls, declared as Module1's other natives are; the C++/CLI startup state; the module's load exceptions.
using System;
using System.Runtime.CompilerServices;
using System.Security;
using BranoVio;

internal unsafe partial class Module1
{
    /// <summary>
    /// These externs have no body and no DllImport library in this stub, so nothing here carries
    /// out AtlThrow or any function below; in the native module each one is compiled code.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void AtlThrow(int hr);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void ThrowHResult(int hr);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern char* A2WBSTR(sbyte* psz, int length);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern char* AllocateCharArray(uint count, int hint);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern std.TreeNodeType._Node* AllocateNodeArray(uint count, int hint);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern std.TreeNodeType._Node* BuyNode(std.TreeValue* tree, std.DoublePair* value);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern std.TreeIterator* InsertAtHint(std.DoubleTree* tree, std.TreeIterator* result, std.TreeConstIterator where, std.TreeNodeType._Node* node);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern std.TreeNodeType._Node* LowerBound(std.DoubleTree* tree, double* key);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void ClearTree(std.DoubleTree* tree);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void CopyTree(std.DoubleTree* tree, std.DoubleTree* right);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void DestroyNodeIterator(std.TreeUncheckedIterator* iterator);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void ReleaseNodeIterator(std.TreeUncheckedIterator* iterator);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void DestroyBaseClock(CBaseReferenceClock* clock);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void DestroyClipInfo(ClipInfo* clip);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void ForkBuffer(ATL.SimpleString* str, int length);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void ReallocateBuffer(ATL.SimpleString* str, int length);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void SetContent(ATL.SimpleString* str, char* src, int length);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern std.StringStorage* AssignFromCString(std.StringStorage* str, char* src, uint length);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern std.StringStorage* AssignSubstring(std.StringStorage* str, std.StringStorage* right, uint offset, uint count);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern int CompareSubstring(std.StringStorage* left, uint offset, uint count, char* right, uint rightCount);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void AllocateHandleSlot(MessageHandle* slot);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void FreeHandleSlot(MessageHandle* slot);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void SetHandleMessage(MessageHandle* slot, string message);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern int FindDeviceFilter(uint devices, char* name, IBaseFilter** filter);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void ReserveVector(std.ListenerVector* vector, uint count);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern IFXTraceListener** AllocateListenerArray(uint count, void* hint);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern CMyAudioGrabber* ConstructAudioGrabber(CMyAudioGrabber* mem, IUnknown* outer, int* hr, int flags);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern CMyGrabber* ConstructGrabber(CMyGrabber* mem, IUnknown* outer, int* hr, int flags);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern CMyTransformFilter* ConstructTransformFilter(CMyTransformFilter* mem, int outer, int* hr);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern CVirtualCam* ConstructVirtualCam(CVirtualCam* mem, IUnknown* outer, int* hr);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void CopyVolumeVector(VolumeVector* vector, VolumeVector* right);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void din(nt* node);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern AudioVolume* UninitializedCopyVolumes(AudioVolume* first, AudioVolume* last, AudioVolume* dest, VolumeAllocator* allocator, int unused, std._Nonscalar_ptr_iterator_tag tag);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void AdoptIterator(std._Iterator_base12* iterator, std._Iterator_base12* right);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void DestroyExceptionBase(std.exception* e);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void* NewBuffer(uint size);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void ReleaseBaseClock(CBaseReferenceClock* clock);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void WriteDebugString(char* text);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void OrphanAll(std._Container_base0* container);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern int SetInputPinMediaType(CTransformInputPin* pin, CMediaType* mediaType);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern int NonDelegatingQueryInterface(CBaseFilter* filter, _GUID* riid, void** ppv);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void DestroyTransformFilterBase(CTransformFilter* filter);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void DestroyInputPinBase(CBaseInputPin* pin);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern int AlterQuality(CTransformFilter* filter, tagQuality quality);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void DestroySourceBase(CSource* source);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void AddLocaleReference(int locale);
    /// <summary>
    /// The CRT's fwprintf takes a FILE pointer and a variable argument list; this declaration takes
    /// a uint for the file and exactly one text argument.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern int fwprintf(uint file, char* format, char* text);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern bool HasPerProcess();
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern bool HasNative();
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void InitializeDefaultDomain();
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void UninitializeDefaultDomain();
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void ModuleExitHandler();
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern int _atexit_m(Action func);
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void _app_exit_callback();
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity] internal static extern void _exit_callback();

    internal static IFXTrace* TraceInstance;
    internal static uint __native_dllmain_reason = uint.MaxValue, __native_vcclrit_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;
    internal static bool InitializedPerProcess, StartupFlag, InitializedNative, InitializedNativeFromCCTOR, PendingFlag;
    internal static int DomainInitialized, DomainUninitialized, DomainCount;
    internal static CrtImplementationDetails.Progress.State LoadProgress, UnloadProgress, InitProgress, RegisterProgress;
}

internal class ModuleUninitializer
{
    internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
    /// <summary>
    /// This stub adds each handler straight to DomainUnload and ProcessExit, so handlers run in the
    /// order added. The C++/CLI runtime's ModuleUninitializer instead pushes handlers on a stack
    /// that its own single handler pops, so the last one added runs first.
    /// </summary>
    internal void AddHandler(EventHandler handler) { AppDomain.CurrentDomain.DomainUnload += handler; AppDomain.CurrentDomain.ProcessExit += handler; }
}

internal class ModuleLoadException : Exception
{
    internal ModuleLoadException(string message) : base(message) { }
    internal ModuleLoadException(string message, Exception inner) : base(message, inner) { }
}

internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    internal ModuleLoadExceptionHandlerException(string message, Exception inner, Exception nested) : base(message, inner) { NestedException = nested; }
    internal Exception NestedException { get; }
}

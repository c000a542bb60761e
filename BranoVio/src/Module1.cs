/*
 * Declares fields pinned at fixed addresses and a large set of entry points into native code:
 * Win32, COM and OLE storage, GDI and the GDI+ flat API, the C runtime, and native routines that
 * act on DirectShow base-class media types, filters, pins and allocators. The class holds no logic
 * of its own; every member is called directly with raw pointers and numbers, so the caller owns
 * each buffer, handle and reference it passes and must release it with the matching function
 * (GetDC with ReleaseDC, GdiplusStartup with GdiplusShutdown, CoTaskMemAlloc with CoTaskMemFree,
 * SysAllocString with SysFreeString, LockBits with UnlockBits). Three members go through
 * DllImport. The rest use MethodImplOptions.Unmanaged, so their bodies are native code inside this
 * same module and run without a marshaling stub, which is why every argument is a pointer or a
 * plain number.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using BranoVio;

internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address for the life of the
    /// application domain, so native code can hold a pointer to it across garbage collections;
    /// turning any of them into an ordinary static would let that address move under such a
    /// pointer.
    /// </summary>
    [FixedAddressValueType]
    internal static int StartupFlags;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State PrimaryState;
    [FixedAddressValueType]
    internal static bool IsInitialized;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State SecondaryState;
    [FixedAddressValueType]
    internal static int RetryCount;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State TertiaryState;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State CurrentState;
    /// <summary>
    /// This count and the two pointers below are separate fields, so code that changes one of them
    /// must update the others itself; nothing here ties them together.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// delegate*&lt;void&gt;* points at a slot holding a function pointer, not at a managed
    /// delegate: targets are called by address and are not tracked by the garbage collector, so
    /// whatever they point to must stay loaded while these fields reference it.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    [FixedAddressValueType]
    internal static unsafe void* ExitStateHandle;
    /// <summary>
    /// Because this int sits at a fixed address, it can be passed as int* to InterlockedIncrement
    /// and InterlockedDecrement below without pinning.
    /// </summary>
    [FixedAddressValueType]
    internal static int ExitStateRefCount;

    /// <summary>
    /// DecodePointer reverses EncodePointer within the same process, so decoding the result of
    /// EncodePointer(p) gives back p. The ReliabilityContract marks the call as one that succeeds
    /// without corrupting state, which lets it run inside constrained execution regions.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DecodePointer(void* Ptr);

    /// <summary>
    /// Returns the form a null pointer takes after encoding, so a stored encoded pointer can be
    /// tested for null by comparing against this value; comparing an encoded value with raw zero
    /// would not detect an encoded null.
    /// </summary>
    [DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encoded_null();

    /// <summary>
    /// The result is a process-specific transformed pointer; it must not be dereferenced or called
    /// until passed back through DecodePointer. SuppressUnmanagedCodeSecurity on these declarations
    /// skips the runtime's per-call permission stack walk.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* EncodePointer(void* Ptr);

    /// <summary>
    /// Arguments are destination, destination size in bytes, source, and count. When count exceeds
    /// the destination size the copy is rejected with a nonzero result instead of writing past the
    /// end, so the return must be checked; e.g. 12 bytes into an 8-byte destination fails.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int memmove_s(void* p0, uint p1, void* p2, uint p3);

    /// <summary>
    /// Same argument order as memmove_s: destination, destination capacity, source, count.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MemcpyS(void* p0, uint p1, void* p2, uint p3);

    /// <summary>
    /// Atomically subtracts one and returns the new value, so exactly one caller sees each result;
    /// e.g. two threads decrementing a count of 1 get 0 and -1, and only the one that got 0 saw it
    /// reach zero.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int InterlockedDecrement(int* p0);

    /// <summary>
    /// FreeSByteBuffer and FreeSByteBufferAlt share a signature but bind to different native
    /// bodies, so nothing at compile time catches passing a buffer to the wrong one.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FreeSByteBuffer(sbyte* p0);

    /// <summary>
    /// Unlike memmove_s it takes no destination size: the caller must guarantee the destination
    /// holds at least p2 bytes. Overlapping ranges are handled and the destination pointer is
    /// returned.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FreeSByteBufferAlt(sbyte* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.exception* ConstructException(std.exception* p0, sbyte** p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyException(std.exception* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.exception* AssignException(std.exception* p0, std.exception* p1);

    /// <summary>
    /// These C runtime exception-handling helpers work on raw frame and exception pointers;
    /// registration and unregistration come in pairs around a handler, and __CxxQueryExceptionSize
    /// gives the size of storage the registration needs.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    /// <summary>
    /// Raises a native C++ exception described by the throw information and does not return to the
    /// caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    /// <summary>
    /// The buffer size p1 counts characters, not bytes; the argument list is passed as a raw
    /// sbyte*. Returns the number of characters written, excluding the terminator, or a negative
    /// value on failure.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int vswprintf_s(char* p0, uint p1, char* p2, sbyte* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VscwprintfS(char* p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetTrackParameters(IFXTrack* p0, void* p1, int p2, int p3, float* p4, float* p5);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetTrackBuffer(IFXTrack* p0, byte* p1, int p2, int p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetTrackData(IFXTrack* p0, void* p1, int p2, int p3);

    /// <summary>
    /// Sends a null-terminated wide string to an attached debugger; with none attached it has no
    /// visible effect.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void OutputDebugStringW(char* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe IFXTrack* GetTrackInterface(IFXTrack* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void GetTimingValues(float* p0, float* p1, float* p2, float* p3, double* p4);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseReferenceClock(CBaseReferenceClock* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CBaseReferenceClock* CreateReferenceClock(CBaseReferenceClock* p0, char* p1, IUnknown* p2, int* p3, CAMSchedule* p4);

    /// <summary>
    /// Allocates p0 elements of p1 bytes each, zero-filled; e.g. calloc(4, 16) gives 64 zeroed
    /// bytes. Returns null when memory runs out or when the product overflows.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* calloc(uint p0, uint p1);

    /// <summary>
    /// Atomically adds one and returns the new value.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int InterlockedIncrement(int* p0);

    /// <summary>
    /// Returns the length in characters, not counting the terminator.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int lstrlenW(char* p0);

    /// <summary>
    /// Arguments are class id, aggregating outer object (null when not aggregating), context flags,
    /// requested interface id, and the out slot. The HRESULT is negative on failure, the out slot
    /// is only valid on success, and the caller then owns one reference to release.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CoCreateInstance(_GUID* p0, IUnknown* p1, uint p2, _GUID* p3, void** p4);

    /// <summary>
    /// Resizes a block to p1 elements of p2 bytes and zero-fills bytes added beyond the old size.
    /// On failure it returns null and leaves the original block allocated, so assigning the result
    /// straight over the only pointer would lose that block.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _recalloc(void* p0, uint p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseMediaType(CMediaType* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CMediaType* CloneMediaTypePointer(CMediaType* p0);

    /// <summary>
    /// Frees a BSTR made by SysAllocString, SysAllocStringLen or SysAllocStringByteLen; a null
    /// argument is accepted.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SysFreeString(char* p0);

    /// <summary>
    /// Copies a null-terminated string into a new length-prefixed BSTR, which must be released with
    /// SysFreeString rather than Free or CoTaskMemFree.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SysAllocString(char* p0);

    /// <summary>
    /// Returns a pseudo-handle that needs no closing; a real handle usable elsewhere comes from
    /// passing it through DuplicateHandle.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* GetCurrentProcess();

    /// <summary>
    /// Arguments are source process, source handle, target process, out handle, access mask,
    /// inherit flag and options. Returns nonzero on success, and the new handle must be closed with
    /// CloseHandle.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DuplicateHandle(void* p0, void* p1, void* p2, void** p3, uint p4, int p5, uint p6);

    /// <summary>
    /// Arguments are mapping handle, access, high and low 32 bits of the offset, bytes to map and a
    /// preferred base address or null. E.g. offset 0x100000000 splits into high 1 and low 0; the
    /// offset must be a multiple of the allocation granularity. Returns null on failure.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* MapViewOfFileEx(void* p0, uint p1, uint p2, uint p3, uint p4, void* p5);

    /// <summary>
    /// With null it returns the handle of the executable. No reference is added, so the handle must
    /// not be freed.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* GetModuleHandleW(char* p0);

    /// <summary>
    /// On failure returns INVALID_HANDLE_VALUE, which is -1 as a pointer rather than null, so a
    /// null check alone misses failures; the cause comes from GetLastError.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CloseHandle(void* p0);

    /// <summary>
    /// Copies up to p1 bytes describing a GDI object into p2; with a null buffer it returns the
    /// size needed.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetObjectW(void* p0, int p1, void* p2);

    /// <summary>
    /// Sets p2 color entries starting at index p1 in the DIB currently selected into the DC and
    /// returns how many were set, 0 on failure.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint SetDIBColorTable(HDC__* p0, uint p1, uint p2, tagRGBQUAD* p3);

    /// <summary>
    /// Restores the stack guard page after a caught stack overflow, so a later overflow raises
    /// again; returns zero if the guard cannot be restored.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _resetstkoflw();

    /// <summary>
    /// Returns the object previously selected. That object should be selected back before the DC or
    /// the newly selected object is deleted, since a GDI object still selected into a DC cannot be
    /// deleted.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* SelectObject(HDC__* p0, void* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DeleteObject(void* p0);

    /// <summary>
    /// Through p3 it returns a pointer to the pixel memory, which belongs to the bitmap and goes
    /// away when DeleteObject deletes it. p4 and p5 are an optional file-mapping handle and offset,
    /// null and 0 for ordinary memory.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HBITMAP__* CreateDIBSection(HDC__* p0, tagBITMAPINFO* p1, uint p2, void** p3, void* p4, uint p5);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* malloc(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void Free(void* p0);

    /// <summary>
    /// With null it makes a memory DC compatible with the screen; it must be released with
    /// DeleteDC, not ReleaseDC.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HDC__* CreateCompatibleDC(HDC__* p0);

    /// <summary>
    /// Atomically stores p1 and returns the previous value; e.g. setting a flag from 0 to 1 returns
    /// 0 only to the first caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int InterlockedExchange(int* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DeleteDC(HDC__* p0);

    /// <summary>
    /// Takes the token that GdiplusStartup wrote; every GDI+ object must be disposed before this
    /// call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void GdiplusShutdown(uint p0);

    /// <summary>
    /// Must be called by the owning thread, once for each EnterCriticalSection it made.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

    /// <summary>
    /// Writes to p0 the token that GdiplusShutdown needs. No other Gdip call works until this
    /// returns Ok.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdiplusStartup(uint* p0, Gdiplus.GdiplusStartupInput* p1, Gdiplus.GdiplusStartupOutput* p2);

    /// <summary>
    /// The owning thread may enter again without blocking, and each entry needs its own
    /// LeaveCriticalSection.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

    /// <summary>
    /// Only meaningful right after a failing Win32 call on the same thread; any call in between can
    /// overwrite it.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetLastError();

    /// <summary>
    /// Must receive the same BitmapData that GdipBitmapLockBits filled; for a write lock, changes
    /// to the buffer reach the bitmap at this call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipBitmapUnlockBits(Gdiplus.GpBitmap* p0, Gdiplus.BitmapData* p1);

    /// <summary>
    /// Arguments are bitmap, rectangle (null for the whole image), lock mode flags, pixel format
    /// and out BitmapData. Rows are addressed as Scan0 + y * Stride, and Stride may exceed width
    /// times bytes per pixel: a 10-pixel 24-bit row holds 30 bytes but has stride 32; it is
    /// negative for bottom-up data.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipBitmapLockBits(Gdiplus.GpBitmap* p0, Gdiplus.Rect* p1, uint p2, int p3, Gdiplus.BitmapData* p4);

    /// <summary>
    /// Arguments are width, height, stride, pixel format, pixel memory and out bitmap. When p4 is
    /// not null the bitmap uses that memory without copying, so it must outlive the bitmap; the
    /// stride must be a multiple of four.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipCreateBitmapFromScan0(int p0, int p1, int p2, int p3, byte* p4, Gdiplus.GpBitmap** p5);

    /// <summary>
    /// The file stays open until the image is disposed. The ICM variant below also applies embedded
    /// color management.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipCreateBitmapFromFile(char* p0, Gdiplus.GpBitmap** p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipCreateBitmapFromFileICM(char* p0, Gdiplus.GpBitmap** p1);

    /// <summary>
    /// The palette has a variable-length entry array, so its byte size comes from
    /// GdipGetImagePaletteSize first and is passed here as p2 along with a buffer of that size.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipGetImagePalette(Gdiplus.GpImage* p0, Gdiplus.ColorPalette* p1, int p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipGetImagePaletteSize(Gdiplus.GpImage* p0, int* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipGetImagePixelFormat(Gdiplus.GpImage* p0, int* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipGetImageHeight(Gdiplus.GpImage* p0, uint* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipGetImageWidth(Gdiplus.GpImage* p0, uint* p1);

    /// <summary>
    /// The clone is a separate image owned by the caller and needs its own GdipDisposeImage.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipCloneImage(Gdiplus.GpImage* p0, Gdiplus.GpImage** p1);

    /// <summary>
    /// Draws the whole image with its top-left corner at pixel (p2, p3).
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipDrawImageI(Gdiplus.GpGraphics* p0, Gdiplus.GpImage* p1, int p2, int p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipDeleteGraphics(Gdiplus.GpGraphics* p0);

    /// <summary>
    /// The graphics object must be deleted with GdipDeleteGraphics before its image is disposed;
    /// images with an indexed pixel format cannot give a graphics context.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipGetImageGraphicsContext(Gdiplus.GpImage* p0, Gdiplus.GpGraphics** p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipClonePath(Gdiplus.GpPath* p0, Gdiplus.GpPath** p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipCloneStringFormat(Gdiplus.GpStringFormat* p0, Gdiplus.GpStringFormat** p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Gdiplus.Status GdipDisposeImage(Gdiplus.GpImage* p0);

    /// <summary>
    /// Memory from GdipAlloc must be released with GdipFree and with no other allocator.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* GdipAlloc(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void GdipFree(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* GetModuleInstance(ATL.CAtlBaseModule* p0, int p1);

    /// <summary>
    /// Takes module, type, name and language, whereas FindResourceW takes module, name and type;
    /// swapping the two string arguments looks up the wrong resource.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HRSRC__* FindResourceExW(HINSTANCE__* p0, char* p1, char* p2, ushort p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WmemcpyS(char* p0, uint p1, char* p2, uint p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HRSRC__* FindResourceW(HINSTANCE__* p0, char* p1, char* p2);

    /// <summary>
    /// LoadResource gives a handle that LockResource turns into a pointer; neither needs releasing,
    /// and the data stays valid while the module is loaded. It is not terminated, so its length
    /// comes from SizeofResource, in bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LoadResource(HINSTANCE__* p0, HRSRC__* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LockResource(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint SizeofResource(HINSTANCE__* p0, HRSRC__* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyContainerBase(std._Container_base0* p0);

    /// <summary>
    /// Frees whatever the variant holds and sets it to empty; the variant must have been
    /// initialized with VariantInit before its first use.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantClear(tagVARIANT* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void VariantInit(tagVARIANT* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CreateItemMoniker(char* p0, char* p1, IMoniker** p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetCurrentProcessId();

    /// <summary>
    /// The first argument is reserved and must be 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetRunningObjectTable(uint p0, IRunningObjectTable** p1);

    /// <summary>
    /// Arguments are file name, storage to reopen (null when opening by name), mode flags,
    /// exclusion list (null), reserved 0 and out storage.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StgOpenStorage(char* p0, IStorage* p1, uint p2, char** p3, uint p4, IStorage** p5);

    /// <summary>
    /// Returns S_OK (0) for a compound file and S_FALSE (1) for other files; a test such as result
    /// &gt;= 0 treats both as success, so the result must be compared with 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StgIsStorageFile(char* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StgCreateDocfile(char* p0, uint p1, uint p2, IStorage** p3);

    /// <summary>
    /// Frees memory from CoTaskMemAlloc, including strings returned by StringFromCLSID; null is
    /// accepted.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void CoTaskMemFree(void* p0);

    /// <summary>
    /// Arguments are parent window, x, y, caption, object count, object array, page count, page
    /// class ids, locale and two reserved values. The call shows a modal frame and returns when it
    /// closes.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int OleCreatePropertyFrame(HWND__* p0, uint p1, uint p2, char* p3, uint p4, IUnknown** p5, uint p6, _GUID* p7, uint p8, uint p9, void* p10);

    /// <summary>
    /// Computes p0 * p1 / p2 with a 64-bit intermediate and rounds; e.g. MulDiv(10, 3, 4) is 30 / 4
    /// = 7.5, giving 8. Returns -1 on overflow or when p2 is 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int MulDiv(int p0, int p1, int p2);

    /// <summary>
    /// Frees the format block, releases any attached interface and frees the _AMMediaType itself,
    /// so it only fits structures from CoTaskMemAlloc; FreeMediaType frees the contents but leaves
    /// the structure.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteMediaType(_AMMediaType* p0);

    /// <summary>
    /// Releases a DC from GetDC on the same window; returns 1 when released.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ReleaseDC(HWND__* p0, HDC__* p1);

    /// <summary>
    /// Fills entries only on palette-based devices and returns 0 on others.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetSystemPaletteEntries(HDC__* p0, uint p1, uint p2, tagPALETTEENTRY* p3);

    /// <summary>
    /// With null it returns a DC for the whole screen, which still needs ReleaseDC.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HDC__* GetDC(HWND__* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CoTaskMemAlloc(uint p0);

    /// <summary>
    /// Case-insensitive comparison returning less than, equal to or greater than zero.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int lstrcmpiW(char* p0, char* p1);

    /// <summary>
    /// On failure returns null and leaves the original block allocated.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CoTaskMemRealloc(void* p0, uint p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FreeMediaType(_AMMediaType* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VsnwprintfS(char* p0, uint p1, char* p2, sbyte* p3);

    /// <summary>
    /// Left and top are always 0, so right and bottom are the client width and height.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetClientRect(HWND__* p0, tagRECT* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetMediaTypeFormat(CMediaType* p0, _GUID* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetMediaTypeSubtype(CMediaType* p0, _GUID* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint WcsNlen(char* p0, uint p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WcslwrS(char* p0, uint p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* WcsRchr(char* p0, [MarshalAs(UnmanagedType.U2)] char p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* WcsStr(char* p0, char* p1);

    /// <summary>
    /// Writes the class id as braced text, 38 characters plus terminator, into memory the caller
    /// frees with CoTaskMemFree.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StringFromCLSID(_GUID* p0, char** p1);

    /// <summary>
    /// Returns a Win32 error code, 0 on success, not an HRESULT. p5 holds the buffer size in bytes
    /// on entry and the bytes written on return; when the buffer is too small the result is
    /// ERROR_MORE_DATA and p5 holds the needed size. String data read this way may lack a
    /// terminator.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegQueryValueExW(HKEY__* p0, char* p1, uint* p2, uint* p3, byte* p4, uint* p5);

    /// <summary>
    /// Arguments are root key, subkey path, options (0), access mask and out key; like
    /// RegQueryValueExW it returns a Win32 error code.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegOpenKeyExW(HKEY__* p0, char* p1, uint p2, uint p3, HKEY__** p4);

    /// <summary>
    /// Reads from the buffer filled by GetFileVersionInfoW; the returned pointer points into that
    /// buffer and is only valid while it lives.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VerQueryValueW(void* p0, char* p1, void** p2, uint* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetFileVersionInfoW(char* p0, uint p1, uint p2, void* p3);

    /// <summary>
    /// First step of version lookup: this gives the buffer size to allocate for
    /// GetFileVersionInfoW, and VerQueryValueW then reads from that buffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetFileVersionInfoSizeW(char* p0, uint* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SwapContainerBase(std._Container_base0* p0, std._Container_base0* p1);

    /// <summary>
    /// With p5 zero it returns the number of wide characters needed. With p3 -1 the input is
    /// null-terminated and the count includes the terminator, e.g. the 5-byte text "hello" needs 6.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WMCreateProfileManager(IWMProfileManager** p0);

    /// <summary>
    /// Returns the length copied, excluding terminator; when the buffer is too small it returns the
    /// required size including terminator, so a result larger than p0 means nothing usable was
    /// written. The path ends with a backslash.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetTempPathW(uint p0, char* p1);

    /// <summary>
    /// Returns the low 32 bits of the size and writes the high 32 bits to p1; e.g. a 5 GiB file
    /// gives low 0x40000000 and high 1. A return of 0xFFFFFFFF is an error only when GetLastError
    /// is nonzero.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetFileSize(void* p0, uint* p1);

    /// <summary>
    /// p3 receives the bytes actually read, which may be fewer than p2; at end of file the call
    /// succeeds with 0 bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ReadFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

    /// <summary>
    /// p6 and p7 are the default character and a flag telling whether it was used; both must be
    /// null for UTF-8.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int fflush(_iobuf* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int fclose(_iobuf* p0);

    /// <summary>
    /// Returns null on failure; the mode is a narrow string, and the stream must be closed with
    /// fclose.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);

    /// <summary>
    /// Fails with ERROR_ALREADY_EXISTS when the directory exists and does not create missing parent
    /// directories.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CreateDirectoryW(char* p0, _SECURITY_ATTRIBUTES* p1);

    /// <summary>
    /// Copies the string into memory from CoTaskMemAlloc, which the caller frees with
    /// CoTaskMemFree.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AMGetWideString(char* p0, char** p1);

    /// <summary>
    /// The declarations from here that take media type, allocator, pin or filter pointers bind to
    /// native DirectShow base-class routines; each works on the object given as its first argument.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetAllocatorProperties(CMemAllocator* p0, _AllocatorProperties* p1, _AllocatorProperties* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CMediaSample* InitializeMediaSample(CMediaSample* p0, char* p1, CBaseAllocator* p2, int* p3, byte* p4, int p5);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CommitAllocator(CBaseAllocator* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CheckInputMediaType(CTransformInputPin* p0, CMediaType* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetAllocatorRequirements(CTransInPlaceInputPin* p0, _AllocatorProperties* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetInputAllocator(CTransInPlaceInputPin* p0, IMemAllocator** p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int NotifyInputAllocator(CTransInPlaceInputPin* p0, IMemAllocator* p1, int p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CEnumMediaTypes* CloneEnumMediaTypes(CEnumMediaTypes* p0, CBasePin* p1, CEnumMediaTypes* p2);

    /// <summary>
    /// Allocates a new format block for the destination, so any block the destination already held
    /// must be freed first with FreeMediaType or it is lost; returns an HRESULT.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CopyMediaType(_AMMediaType* p0, _AMMediaType* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CMediaType* AssignMediaType(CMediaType* p0, CMediaType* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe IMediaSample* TransformInPlaceSample(CTransInPlaceFilter* p0, IMediaSample* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int QueryFilterInterface(CBaseFilter* p0, _GUID* p1, void** p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyTransformFilter(CTransformFilter* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CBasePin* GetInPlacePin(CTransInPlaceFilter* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CTransInPlaceFilter* CreateInPlaceFilter(CTransInPlaceFilter* p0, char* p1, IUnknown* p2, _GUID* p3, int* p4, [MarshalAs(UnmanagedType.U1)] bool p5);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseInputPin(CBaseInputPin* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CTransInPlaceInputPin* CreateInPlaceInputPin(CTransInPlaceInputPin* p0, char* p1, CTransInPlaceFilter* p2, int* p3, char* p4);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyMemAllocator(CMemAllocator* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CMemAllocator* CreateMemAllocator(CMemAllocator* p0, char* p1, IUnknown* p2, int* p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int NotifyFilterQuality(CTransformFilter* p0, tagQuality p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetMediaTypeSize(CMediaType* p0);

    /// <summary>
    /// Returns the image size in bytes, each row padded to four bytes times the absolute height;
    /// e.g. 10 by 10 pixels at 24 bits gives rows of 32 bytes and 320 in total.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetBitmapSize(tagBITMAPINFOHEADER* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CompareMediaTypes(CMediaType* p0, CMediaType* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CTransformFilter* CreateTransformFilter(CTransformFilter* p0, char* p1, IUnknown* p2, _GUID* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SysAllocStringLen(char* p0, uint p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Rand();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CheckPinMediaType(CBasePin* p0, CMediaType* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetMediaTypeSampleSize(CMediaType* p0, uint p1);

    /// <summary>
    /// Returns, by value, the media subtype GUID that matches the header's pixel format.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _GUID GetBitmapSubtype(tagBITMAPINFOHEADER* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetMediaTypeTemporalCompression(CMediaType* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetMediaTypeFormatType(CMediaType* p0, _GUID* p1);

    /// <summary>
    /// Sets all four coordinates to zero.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetRectEmpty(tagRECT* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe byte* GetMediaTypeFormatBuffer(CMediaType* p0, uint p1);

    /// <summary>
    /// Only valid once no thread owns or waits on the section; InitializeCriticalSection below must
    /// run before any EnterCriticalSection.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroySourceStream(CSourceStream* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CSourceStream* CreateSourceStream(CSourceStream* p0, char* p1, int* p2, CSource* p3, char* p4);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroySource(CSource* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CSource* CreateSource(CSource* p0, char* p1, IUnknown* p2, _GUID p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseLocaleFacet(std.locale.facet* p0);

    /// <summary>
    /// Returns the length in bytes from the BSTR prefix, excluding the terminator; a 4-character
    /// string gives 8.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint SysStringByteLen(char* p0);

    /// <summary>
    /// Copies p1 bytes from p0 with no text conversion; with a null source the contents are left
    /// uninitialized.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SysAllocStringByteLen(sbyte* p0, uint p1);

    /// <summary>
    /// Clears the destination before copying, so the destination must already be an initialized
    /// variant.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std._Lockit* AcquireLock(std._Lockit* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseLock(std._Lockit* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// Ends the process with a runtime error message chosen by the number passed; it does not
    /// return.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// Runs the runtime's exit-time cleanup without ending the process.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// Ends the process at once.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();
}

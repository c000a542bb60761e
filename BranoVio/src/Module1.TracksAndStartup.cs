/*
 * Provides static helpers for native data held in raw memory: track-pointer arrays, volume entries
 * that each carry an inner three-word vector, wide strings, COM wrappers, per-second frame
 * counters and the startup and unload bookkeeping for the module. Most helpers reach fields
 * through fixed byte offsets from a typed pointer, so every offset assumes that layout and 32-bit
 * pointers stored as int words. The node helpers share one rule: the inner vector starts 4 bytes
 * into its entry, and a zero first word means it owns no buffer. The unload path shares the static
 * flags DomainInitialized, DomainUninitialized, DomainCount, InitializedPerProcess and
 * InitializedNative, and OnUnloadEvent acts only after DomainInitialized has been set nonzero.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using ATL;
using CrtImplementationDetails;
using std;
using BranoVio;

/// Module-level code for the C++ module that consists of this compilation
internal partial class Module1
{
	internal unsafe static void CopyTrackPointer(TrackAllocator* _Alval, IAMTimelineTrack** _Pdest, IAMTimelineTrack** _Src)
	{
		// The flag becomes true only after the copy, so the finally block frees _Pdest only when
		// the copy throws; a null _Pdest skips the copy and still counts as constructed.
		bool constructed = false;
		try
		{
			if (_Pdest != null)
			{
				*(int*)_Pdest = *(int*)_Src;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)_Pdest, (void*)_Pdest);
			}
		}
	}

	internal static unsafe void CopyTrackSlot(TrackAllocator* _Alval, IAMTimelineTrack** _Pdest, IAMTimelineTrack** _Src)
	{
		bool constructed = false;
		try
		{
			if (_Pdest != null)
			{
				*(int*)_Pdest = *(int*)_Src;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)_Pdest, (void*)_Pdest);
			}
		}
	}

	internal unsafe static AudioVolume* GetVolumePointer(AudioVolume* _Val)
	{
		return _Val;
	}

	internal unsafe static AudioVolume* PassThroughVolume(AudioVolume* _Arg)
	{
		return _Arg;
	}

	internal unsafe static int* CastToIntPointer(VolumesEntry* _Val)
	{
		return (int*)_Val;
	}

	internal unsafe static IAMTimelineTrack** CopyTracks(IAMTimelineTrack** _First, IAMTimelineTrack** _Last, IAMTimelineTrack** _Dest)
	{
		// The byte distance is shifted down by 2 to get the number of 4-byte slots, then
		// multiplied back by 4, so a stray partial slot is dropped; for example, a 12-byte gap
		// gives 3 slots and 12 bytes.
		uint byteCount = (uint)(int)(((long)_Last - (long)_First >> 2) * 4L);
		// memmove is used, so the source and destination ranges may overlap.
		memmove((void*)_Dest, (void*)_First, byteCount);
		// The result points one past the last written slot, which lets a caller append further
		// copies.
		return (IAMTimelineTrack**)((byte*)_Dest + byteCount);
	}

	internal unsafe static VolumeVector* PassThroughBuffer(VolumeVector* _Arg)
	{
		return _Arg;
	}

	internal unsafe static IAMTimelineTrack** CopyTracksToPointer(da* _Arg, IAMTimelineTrack** _First, IAMTimelineTrack** _Last, IAMTimelineTrack** _Ptr)
	{
		uint byteCount = (uint)(int)(((long)_Last - (long)_First >> 2) * 4L);
		// memmove returns its destination, so adding byteCount gives the slot just past the copied
		// range.
		return (IAMTimelineTrack**)((byte*)memmove((void*)_Ptr, (void*)_First, byteCount) + byteCount);
	}

	internal unsafe static void DestroyTrackRange(IAMTimelineTrack** _First, IAMTimelineTrack** _Last, TrackAllocator* _Al)
	{
	}

	internal unsafe static AudioVolume* CopyVolumes(VolumeVector* _Arg, AudioVolume* _First, AudioVolume* _Last, AudioVolume* _Ptr)
	{
		// The allocator passed on sits 12 bytes into the vector that _Arg points to.
		return UninitializedCopyVolumes(_First, _Last, _Ptr, (VolumeAllocator*)((byte*)_Arg + 12), 0, default(_Nonscalar_ptr_iterator_tag));
	}

	internal unsafe static VolumesEntry* PassThroughNode(VolumesEntry* _Val)
	{
		return _Val;
	}

	internal unsafe static void ResetNodeBuffer(VolumesEntryAllocator* _Alval, VolumesEntry* _Pdest)
	{
		// The inner vector begins 4 bytes into the entry, and its first word is the buffer
		// pointer.
		VolumeVector* ptr = (VolumeVector*)((byte*)_Pdest + 4);
		// The buffer is freed only when one exists, and its iterators are orphaned first. All
		// three words are then zeroed, so a second call finds a null buffer and frees nothing.
		if (*(int*)ptr != 0)
		{
			OrphanAll((_Container_base0*)ptr);
			delete((void*)*(int*)ptr);
		}
		*(int*)ptr = 0;
		*(int*)((byte*)ptr + 4) = 0;
		*(int*)((byte*)ptr + 8) = 0;
	}

	internal unsafe static nw* PassThroughAllocator(nw* _Arg, VolumesEntryAllocator* _Al)
	{
		return _Arg;
	}

	internal unsafe static VolumeVector* PassThroughHolder(VolumeVector* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void DestroyVolumeRange(AudioVolume* _First, AudioVolume* _Last, VolumeAllocator* _Al)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AreAllocatorsEqual(VolumeAllocator* _Left, VolumeAllocator* _Right)
	{
		return false;
	}

	internal unsafe static void ClearNodeBuffer(VolumesEntryAllocator* _Alval, VolumesEntry* _Ptr)
	{
		VolumeVector* ptr = (VolumeVector*)((byte*)_Ptr + 4);
		if (*(int*)ptr != 0)
		{
			OrphanAll((_Container_base0*)ptr);
			delete((void*)*(int*)ptr);
		}
		*(int*)ptr = 0;
		*(int*)((byte*)ptr + 4) = 0;
		*(int*)((byte*)ptr + 8) = 0;
	}

	internal unsafe static void AssignTrackSlot(TrackAllocator* _Alval, IAMTimelineTrack** _Pdest, IAMTimelineTrack** _Src)
	{
		bool constructed = false;
		try
		{
			if (_Pdest != null)
			{
				*(int*)_Pdest = *(int*)_Src;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)_Pdest, (void*)_Pdest);
			}
		}
	}

	internal unsafe static int IsMatchingHandle(CMyAudioGrabber.GrabberHandleHolder* _Myproxy, void* p)
	{
		// p is compared with the word 8 bytes into the holder, giving 1 on a match and 0
		// otherwise.
		return ((int)p == *(int*)((byte*)_Myproxy + 8)) ? 1 : 0;
	}

	internal unsafe static kv* InitializeHeader(kv* _Keyval)
	{
		din((nt*)_Keyval);
		return _Keyval;
	}

	internal unsafe static uint GetMaxSize(md* _Left)
	{
		return 214748364u;
	}

	internal unsafe static me* ResetHeaderObject(me* _Keyval)
	{
		din((nt*)_Keyval);
		return _Keyval;
	}

	internal unsafe static uint GetMaxAllocation(VolumesEntryAllocator* _Left)
	{
		return 214748364u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EqualsWideString(StringStorage* _Left, char* _Right)
	{
		// The scan stops at the terminating zero. An empty string leaves end equal to _Right and a
		// length of 0, and "ab" gives a length of 2.
		char* end = _Right;
		if (*(ushort*)_Right != 0)
		{
			do
			{
				end++;
			}
			while (*(ushort*)end != 0);
		}
		// The left length is read from offset 16, and the result is true only when
		// CompareSubstring returns 0.
		return CompareSubstring(_Left, 0u, (uint)(*(int*)((byte*)_Left + 16)), _Right, (uint)(end - _Right)) == 0;
	}

	internal unsafe static VolumesEntry* PassThroughValue(VolumesEntry* _Arg)
	{
		return _Arg;
	}

	internal unsafe static IAMTimelineTrack** PassThroughTrack(IAMTimelineTrack** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void AssignTrackValue(TrackAllocator* _Alval, IAMTimelineTrack** _Pdest, IAMTimelineTrack** _Src)
	{
		bool constructed = false;
		try
		{
			if (_Pdest != null)
			{
				*(int*)_Pdest = *(int*)_Src;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)_Pdest, (void*)_Pdest);
			}
		}
	}

	internal unsafe static IAMTimelineTrack** PassThroughTrackSlot(IAMTimelineTrack** _Arg)
	{
		return _Arg;
	}

	internal unsafe static _Scalar_ptr_iterator_tag CreateScalarIteratorTag(IAMTimelineTrack** first, IAMTimelineTrack** last)
	{
		return default(_Scalar_ptr_iterator_tag);
	}

	internal unsafe static IAMTimelineTrack** CopyTracksTagged(IAMTimelineTrack** _First, IAMTimelineTrack** _Last, IAMTimelineTrack** _Dest, _Scalar_ptr_iterator_tag tag)
	{
		uint byteCount = (uint)(int)(((long)_Last - (long)_First >> 2) * 4L);
		memmove((void*)_Dest, (void*)_First, byteCount);
		return (IAMTimelineTrack**)((byte*)_Dest + byteCount);
	}

	internal unsafe static IAMTimelineTrack** CopyTracksAdvance(IAMTimelineTrack** _First, IAMTimelineTrack** _Last, IAMTimelineTrack** _Dest, TrackAllocator* _Al)
	{
		uint byteCount = (uint)(int)(((long)_Last - (long)_First >> 2) * 4L);
		return (IAMTimelineTrack**)((byte*)memmove((void*)_Dest, (void*)_First, byteCount) + byteCount);
	}

	internal unsafe static void DestroyTrackRangeTagged(IAMTimelineTrack** _First, IAMTimelineTrack** _Last, TrackAllocator* _Al, _Scalar_ptr_iterator_tag tag)
	{
	}

	internal unsafe static AudioVolume* CopyVolumeRange(AudioVolume* _First, AudioVolume* _Last, AudioVolume* _Dest, VolumeAllocator* _Al)
	{
		return UninitializedCopyVolumes(_First, _Last, _Dest, _Al, 0, default(_Nonscalar_ptr_iterator_tag));
	}

	internal unsafe static _Nonscalar_ptr_iterator_tag CreateNonscalarIteratorTag(AudioVolume* first, AudioVolume* last)
	{
		return default(_Nonscalar_ptr_iterator_tag);
	}

	internal unsafe static void DestroyVolumeRangeTagged(AudioVolume* _First, AudioVolume* _Last, VolumeAllocator* _Al, _Nonscalar_ptr_iterator_tag tag)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysEqualAllocators(VolumeAllocator* left, VolumeAllocator* right)
	{
		return true;
	}

	internal unsafe static void ResetNodeBufferData(VolumesEntry* _Ptr)
	{
		VolumeVector* ptr = (VolumeVector*)((byte*)_Ptr + 4);
		if (*(int*)ptr != 0)
		{
			OrphanAll((_Container_base0*)ptr);
			delete((void*)*(int*)ptr);
		}
		*(int*)ptr = 0;
		*(int*)((byte*)ptr + 4) = 0;
		*(int*)((byte*)ptr + 8) = 0;
	}

	internal unsafe static void CopyTrackSlotValue(IAMTimelineTrack** _Ptr, IAMTimelineTrack** _Val)
	{
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)_Ptr = *(int*)_Val;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)_Ptr, (void*)_Ptr);
			}
		}
	}

	internal unsafe static me* PassThroughIterator(me* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* ReleaseNodeBuffer(VolumesEntry* _Ptr, uint _Flags)
	{
		VolumeVector* ptr = (VolumeVector*)((byte*)_Ptr + 4);
		if (*(int*)ptr != 0)
		{
			OrphanAll((_Container_base0*)ptr);
			delete((void*)*(int*)ptr);
		}
		*(int*)ptr = 0;
		*(int*)((byte*)ptr + 4) = 0;
		*(int*)((byte*)ptr + 8) = 0;
		// Only bit 0 of _Flags frees the entry itself: 1 or 3 frees it, while 0 or 2 leaves it
		// allocated. The inner buffer is released in every case.
		if ((_Flags & 1) != 0)
		{
			delete((void*)_Ptr);
		}
		return (void*)_Ptr;
	}

	internal unsafe static int CompareWideCString(StringStorage* _Myproxy, char* _Ptr)
	{
		char* end = _Ptr;
		if (*(ushort*)_Ptr != 0)
		{
			do
			{
				end++;
			}
			while (*(ushort*)end != 0);
		}
		// Unlike EqualsWideString, this returns the raw ordering value from CompareSubstring.
		return CompareSubstring(_Myproxy, 0u, (uint)(*(int*)((byte*)_Myproxy + 16)), _Ptr, (uint)(end - _Ptr));
	}

	internal unsafe static void CopyNode(VolumesEntryAllocator* _Alval, VolumesEntry* _Pdest, VolumesEntry* _Src)
	{
		CopyConstructNode(_Alval, _Pdest, _Src);
	}

	internal unsafe static IAMTimelineTrack** GetNullTrackSlot(IAMTimelineTrack** slot)
	{
		return null;
	}

	internal unsafe static IAMTimelineTrack** CopyTracksWithTags(IAMTimelineTrack** _First, IAMTimelineTrack** _Last, IAMTimelineTrack** _Dest, TrackAllocator* allocator, IAMTimelineTrack** unused, _Scalar_ptr_iterator_tag tag)
	{
		uint byteCount = (uint)(int)(((long)_Last - (long)_First >> 2) * 4L);
		return (IAMTimelineTrack**)((byte*)memmove((void*)_Dest, (void*)_First, byteCount) + byteCount);
	}

	internal unsafe static AudioVolume* GetNullVolume(AudioVolume* volume)
	{
		return null;
	}

	internal unsafe static void DestroyVolumeSlot(VolumeAllocator* _Alval, AudioVolume* _Pdest)
	{
	}

	internal unsafe static AudioVolume* PassThroughVolumeSlot(AudioVolume* _Arg)
	{
		return _Arg;
	}

	internal unsafe static me* PassThroughIteratorHandle(me* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// The first word is copied as is, while the inner vector gets a full copy through
	/// CopyVolumeVector rather than a shared buffer pointer. If any step throws, the finally block
	/// frees _Ptr.
	/// </summary>
	internal unsafe static void CopyConstructNode(VolumesEntryAllocator* _Alval, VolumesEntry* _Ptr, VolumesEntry* _Val)
	{
		VolumeVector* ptr;
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)_Ptr = *(int*)_Val;
				// The three words of the inner buffer are zeroed before CopyVolumeVector fills them from the
				// source, so the copy never starts from leftover memory.
				ptr = (VolumeVector*)((byte*)_Ptr + 4);
				*(int*)ptr = 0;
				*(int*)((byte*)ptr + 4) = 0;
				*(int*)((byte*)ptr + 8) = 0;
				CopyVolumeVector(ptr, (VolumeVector*)((byte*)_Val + 4));
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)_Ptr, (void*)_Ptr);
			}
		}
	}

	internal unsafe static void DestroyVolumeAt(VolumeAllocator* allocator, AudioVolume* _Ptr)
	{
	}

	/// <summary>
	/// There is no null check or exception guard here, so _Ptr must already point to writable entry
	/// storage.
	/// </summary>
	internal unsafe static VolumesEntry* AssignNode(VolumesEntry* _Ptr, VolumesEntry* _Right)
	{
		*(int*)_Ptr = *(int*)_Right;
		VolumeVector* ptr = (VolumeVector*)((byte*)_Ptr + 4);
		*(int*)ptr = 0;
		*(int*)((byte*)ptr + 4) = 0;
		*(int*)((byte*)ptr + 8) = 0;
		CopyVolumeVector(ptr, (VolumeVector*)((byte*)_Right + 4));
		return _Ptr;
	}

	internal unsafe static void DestroyVolume(AudioVolume* _Ptr)
	{
	}

	/// <summary>
	/// The first word comes from *_Val1, and the inner vector is copied from _Val2 into zeroed
	/// words.
	/// </summary>
	internal unsafe static VolumesPair* ConstructPair(VolumesPair* _Ptr, int* _Val1, VolumeVector* _Val2)
	{
		*(int*)_Ptr = *_Val1;
		VolumeVector* ptr = (VolumeVector*)((byte*)_Ptr + 4);
		*(int*)ptr = 0;
		*(int*)((byte*)ptr + 4) = 0;
		*(int*)((byte*)ptr + 8) = 0;
		CopyVolumeVector(ptr, _Val2);
		return _Ptr;
	}

	internal unsafe static int* PassThroughCount(int* _Arg)
	{
		return _Arg;
	}

	internal unsafe static int* PassThroughCounter(int* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Units are compared as unsigned 16-bit values. The result is -1 or 1 at the first difference,
	/// and 0 when all _N units match or _N is 0. For example, 'a' (97) against 'b' (98) gives -1.
	/// </summary>
	internal unsafe static int wmemcmp(char* _S1, char* _S2, uint _N)
	{
		while (0 < _N)
		{
			if (*(ushort*)_S1 != *(ushort*)_S2)
			{
				// Because the two units already differ here, the >= test means strictly greater,
				// which flips the result to 1.
				int order = -1;
				if ((uint)(*(ushort*)_S1) >= (uint)(*(ushort*)_S2))
				{
					order = -order;
				}
				return order;
			}
			_S1++;
			_S2++;
			_N--;
		}
		return 0;
	}

	/// <summary>
	/// This uses the same ordering as wmemcmp but leaves the loop with break, so the single return
	/// reports either the first difference or 0.
	/// </summary>
	internal unsafe static int CompareWideChars(char* _First1, char* _First2, uint _Count)
	{
		uint remaining = _Count;
		char* right = _First2;
		char* left = _First1;
		int result = 0;
		while (0u < remaining)
		{
			if (*(ushort*)left != *(ushort*)right)
			{
				int order = -1;
				if ((uint)(*(ushort*)left) >= (uint)(*(ushort*)right))
				{
					order = -order;
				}
				result = order;
				break;
			}
			left++;
			right++;
			remaining--;
		}
		return result;
	}

	internal static float log10f(float _X)
	{
		// The log is computed in double and narrowed to float, so 0 gives negative infinity and a
		// negative input gives NaN.
		return (float)Math.Log10(_X);
	}

	internal static float log10(float _X)
	{
		return (float)Math.Log10(_X);
	}

	/// <summary>
	/// The four ints are written at offsets 0, 4, 8 and 12 in the order left, top, right, bottom.
	/// </summary>
	internal unsafe static CRect* SetRect(CRect* rect, int l, int t, int r, int b)
	{
		*(int*)rect = l;
		*(int*)((byte*)rect + 4) = t;
		*(int*)((byte*)rect + 8) = r;
		*(int*)((byte*)rect + 12) = b;
		return rect;
	}

	internal unsafe static CComBSTR* AssignFromNarrowString(CComBSTR* bstr, sbyte* pSrc)
	{
		// A null pSrc stores a null BSTR and returns without raising an error.
		if (pSrc != null)
		{
			char* converted = A2WBSTR(pSrc, -1);
			*(int*)bstr = (int)converted;
			if (converted != null)
			{
				return bstr;
			}
			// The null conversion result has already been stored in bstr when AtlThrow raises the
			// error.
			AtlThrow(-2147024882);
		}
		*(int*)bstr = 0;
		return bstr;
	}

	internal unsafe static int ReceiveSample(VideoGrabberCB* _Myproxy, double SampleTime, IMediaSample* pSample)
	{
		return 0;
	}

	internal unsafe static void ResizeBuffer(VideoGrabberCB* _Myproxy, int size)
	{
		// The old buffer at offset 4 is freed first, the size is recorded at offset 8, and then a
		// fresh buffer is allocated, so the old contents are not carried over.
		uint buffer = *(uint*)((byte*)_Myproxy + 4);
		if (buffer != 0)
		{
			delete((void*)buffer);
		}
		*(int*)((byte*)_Myproxy + 8) = size;
		*(int*)((byte*)_Myproxy + 4) = (int)NewBuffer((uint)size);
	}

	internal unsafe static void UpdateFrameRate(VideoGrabberCB* _Myproxy, uint now)
	{
		// The counter at offset 24 counts calls since the window start at offset 28.
		uint windowStart = *(uint*)((byte*)_Myproxy + 28);
		// A zero start, or a gap of more than 1000 since the start, resets the window to now and
		// the count to 0 before the increment. For example, a start of 5000 with now at 6200 gives
		// a start of 6200 and a count of 1, while now at 5800 just adds one. A now of 0 leaves the
		// start at 0, so the next call resets again.
		if (windowStart == 0u)
		{
			*(int*)((byte*)_Myproxy + 28) = (int)now;
			*(int*)((byte*)_Myproxy + 24) = 0;
		}
		else if (now - windowStart > 1000)
		{
			*(int*)((byte*)_Myproxy + 28) = (int)now;
			*(int*)((byte*)_Myproxy + 24) = 0;
		}
		*(int*)((byte*)_Myproxy + 24) = *(int*)((byte*)_Myproxy + 24) + 1;
	}

	internal unsafe static CUnknown* CreateVirtualCam(IUnknown* lpunk, int* phr)
	{
		CVirtualCam* camera = null;
		// The 112 bytes are taken before construction. If the constructor throws, the finally
		// block frees them and the exception propagates.
		CVirtualCam* memory = (CVirtualCam*)New(112u);
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				camera = ConstructVirtualCam(memory, lpunk, phr);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)memory);
			}
		}
		// A null result with a non-null phr stores the error code there; with a null phr the
		// caller only sees the null return.
		if (camera == null && phr != null)
		{
			*phr = -2147024882;
		}
		return (CUnknown*)camera;
	}

	internal unsafe static void DestroyVirtualCam(CVirtualCam* _Myproxy)
	{
		DestroySourceBase((CSource*)_Myproxy);
	}

	/// <summary>
	/// The width goes to offset 248 and the height to offset 244, the reverse of the argument
	/// order.
	/// </summary>
	internal unsafe static void SetStreamSize(CVirtualCamStream* _Myproxy, int w, int h)
	{
		*(int*)((byte*)_Myproxy + 248) = w;
		*(int*)((byte*)_Myproxy + 244) = h;
	}

	internal unsafe static void SetFrameObserver(CVirtualCamStream* _Myproxy, IFrameObserver* pSource)
	{
		*(int*)((byte*)_Myproxy + 240) = (int)pSource;
	}

	internal unsafe static void UpdateStreamFrameRate(CVirtualCamStream* _Myproxy, uint now)
	{
		// This uses the same one-window counting scheme as UpdateFrameRate, with the start at
		// offset 284 and the count at offset 280.
		uint windowStart = *(uint*)((byte*)_Myproxy + 284);
		if (windowStart == 0u)
		{
			*(int*)((byte*)_Myproxy + 284) = (int)now;
			*(int*)((byte*)_Myproxy + 280) = 0;
		}
		else if (now - windowStart > 1000)
		{
			*(int*)((byte*)_Myproxy + 284) = (int)now;
			*(int*)((byte*)_Myproxy + 280) = 0;
		}
		*(int*)((byte*)_Myproxy + 280) = *(int*)((byte*)_Myproxy + 280) + 1;
	}

	internal unsafe static int NotifyQuality(CVirtualCamStream* _Myproxy, IBaseFilter* pSender, tagQuality q)
	{
		return 0;
	}

	internal unsafe static int CheckMediaType(CSourceStream* stream, CMediaType* pMediaType)
	{
		return -2147418113;
	}

	internal unsafe static int GetMediaTypeCount(CSourceStream* stream)
	{
		return 0;
	}

	internal unsafe static int IsFixedSize(CMediaType* _Myproxy)
	{
		return *(int*)((byte*)_Myproxy + 32);
	}

	internal unsafe static CCritSec* GetStateLock(CSource* _Myproxy)
	{
		// This returns the address of the lock inside the source object rather than a copy, so it
		// is valid only while that object lives.
		return (CCritSec*)((byte*)_Myproxy + 88);
	}

	internal unsafe static CRefTime* SetRefTimeMilliseconds(CRefTime* _Myproxy, int msecs)
	{
		*(long*)_Myproxy = 10000L * msecs;
		return _Myproxy;
	}

	internal unsafe static void DeleteLock(CCritSec* _Myproxy)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)_Myproxy);
	}

	/// <summary>
	/// InitializeLock must run before the lock is used, and DeleteLock only after its last use.
	/// </summary>
	internal unsafe static CCritSec* InitializeLock(CCritSec* _Myproxy)
	{
		InitializeCriticalSection((_RTL_CRITICAL_SECTION*)_Myproxy);
		return _Myproxy;
	}

	internal unsafe static int AddDeviceFilter(RecordGraphBuilder* _Myproxy, char* deviceName)
	{
		// With no enumerator at offset 80, a failure code is returned without searching. Otherwise
		// the found filter is written into the slot at offset 8.
		uint enumerator = *(uint*)((byte*)_Myproxy + 80);
		if (enumerator == 0)
		{
			return -2147467259;
		}
		return FindDeviceFilter(enumerator, deviceName, (IBaseFilter**)((byte*)_Myproxy + 8));
	}

	internal unsafe static double ProcessBuffer(RecordGraphBuilder* _Myproxy, double sampleTime, byte* pBuffer, int lBufferSize)
	{
		return 0.0;
	}

	internal unsafe static void SetObserver(RecordGraphBuilder* _Myproxy, IFrameObserver* pSource)
	{
		// The observer is forwarded to the object whose pointer is stored at offset 28.
		SetVirtualCamObserver(*(int*)((byte*)_Myproxy + 28), pSource);
	}

	internal unsafe static int ReleaseCriticalSection(CComCriticalSection* _Myproxy)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)_Myproxy);
		return 0;
	}

	[SpecialName]
	internal unsafe static CComBSTR* CopyBstr(CComBSTR* _Myproxy, CComBSTR* src)
	{
		char* copy;
		// A null srcBstr BSTR gives a null copy with no error; a failed allocation for a non-null
		// srcBstr raises -2147024882.
		uint srcBstr = *(uint*)src;
		if (srcBstr == 0)
		{
			copy = null;
		}
		else
		{
			// The copy uses the byte length of the source, so the contents are duplicated byte for
			// byte.
			copy = SysAllocStringByteLen((sbyte*)srcBstr, SysStringByteLen((char*)srcBstr));
		}
		*(int*)_Myproxy = (int)copy;
		if (*(int*)src != 0 && copy == null)
		{
			AtlThrow(-2147024882);
		}
		return _Myproxy;
	}

	internal unsafe static char* CloneBstr(CComBSTR* _Myproxy)
	{
		// A null source gives a null result. Otherwise the caller receives a newly allocated BSTR
		// and must free it.
		uint bstr = *(uint*)_Myproxy;
		if (bstr == 0)
		{
			return null;
		}
		return SysAllocStringByteLen((sbyte*)bstr, SysStringByteLen((char*)bstr));
	}

	[SpecialName]
	internal unsafe static CComVariant* CopyVariant(CComVariant* _Myproxy, CComVariant* varSrc)
	{
		*(ushort*)_Myproxy = 0;
		int hr = VariantCopy((tagVARIANT*)_Myproxy, (tagVARIANT*)varSrc);
		// On failure, the type word is set to 10 and the failure code is stored at offset 8 before
		// AtlThrow, so the variant keeps the code.
		if (hr < 0)
		{
			*(ushort*)_Myproxy = 10;
			*(int*)((byte*)_Myproxy + 8) = hr;
			AtlThrow(hr);
		}
		return _Myproxy;
	}

	internal unsafe static int CopyFromNativeVariant(CComVariant* _Myproxy, tagVARIANT* pSrc)
	{
		// Unlike AssignNativeVariant, this returns the VariantCopy result and never throws.
		return VariantCopy((tagVARIANT*)_Myproxy, pSrc);
	}

	internal unsafe static void AssignNativeVariant(CComVariant* _Myproxy, tagVARIANT* pSrc)
	{
		int hr = VariantCopy((tagVARIANT*)_Myproxy, pSrc);
		if (hr < 0)
		{
			*(ushort*)_Myproxy = 10;
			*(int*)((byte*)_Myproxy + 8) = hr;
			AtlThrow(hr);
		}
	}

	internal unsafe static CAtlReleaseManagedClassFactories* PassThroughFactories(CAtlReleaseManagedClassFactories* _Myproxy)
	{
		return _Myproxy;
	}

	internal unsafe static void RegisterExitHandler()
	{
		_atexit_m(ModuleExitHandler);
	}

	[SpecialName]
	internal unsafe static CRegKey* MoveRegKey(CRegKey* _Myproxy, CRegKey* key)
	{
		// The handle moves to the target. All three words of key are zeroed so that key no longer
		// holds it, and the target's other two words are zeroed as well.
		HKEY__* hKey = *(HKEY__**)key;
		*(int*)key = 0;
		*(int*)((byte*)key + 4) = 0;
		*(int*)((byte*)key + 8) = 0;
		*(int*)_Myproxy = (int)hKey;
		*(int*)((byte*)_Myproxy + 4) = 0;
		*(int*)((byte*)_Myproxy + 8) = 0;
		return _Myproxy;
	}

	internal unsafe static HKEY__* DetachRegKey(CRegKey* _Myproxy)
	{
		// The handle is returned and the wrapper is cleared, so the caller now holds the handle.
		int hKey = *(int*)_Myproxy;
		*(int*)_Myproxy = 0;
		*(int*)((byte*)_Myproxy + 4) = 0;
		*(int*)((byte*)_Myproxy + 8) = 0;
		return (HKEY__*)hKey;
	}

	internal unsafe static void AttachRegKey(CRegKey* _Myproxy, HKEY__* hKey)
	{
		*(int*)_Myproxy = (int)hKey;
		*(int*)((byte*)_Myproxy + 4) = 0;
		*(int*)((byte*)_Myproxy + 8) = 0;
	}

	[SpecialName]
	internal unsafe static _Exception_ptr* CopyExceptionPointer(_Exception_ptr* target, _Exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy((void*)target, (void*)_Rhs);
		return target;
	}

	[SpecialName]
	internal unsafe static _Iterator_base12* CopyIteratorBase(_Iterator_base12* target, _Iterator_base12* _Right)
	{
		*(int*)target = 0;
		*(int*)((byte*)target + 4) = 0;
		AdoptIterator(target, _Right);
		return target;
	}

	internal unsafe static void DestroyIteratorBase(_Iterator_base12* _Myproxy)
	{
	}

	[SpecialName]
	internal unsafe static px* AssignPointerWrapper(px* target, px* source)
	{
		return target;
	}

	internal unsafe static void DestroyRuntimeError(runtime_error* _Myproxy)
	{
		DestroyExceptionBase((exception*)_Myproxy);
	}

	[SpecialName]
	internal unsafe static locale* CopyLocale(locale* _Myproxy, locale* _Right)
	{
		// The locale pointer is shared, and AddLocaleReference is called on it after the store so the copy holds
		// its own claim on it.
		int impl = *(int*)_Right;
		*(int*)_Myproxy = impl;
		AddLocaleReference(impl);
		return _Myproxy;
	}

	internal unsafe static void DestroySystemError(system_error* _Myproxy)
	{
		DestroyExceptionBase((exception*)_Myproxy);
	}

	internal unsafe static void DestroyIosFailure(ios_base.failure* _Myproxy)
	{
		DestroyExceptionBase((exception*)_Myproxy);
	}

	[SpecialName]
	internal unsafe static StringStorage* CopyWideString(StringStorage* _Myproxy, StringStorage* _Right)
	{
		*(int*)((byte*)_Myproxy + 20) = 7;
		*(int*)((byte*)_Myproxy + 16) = 0;
		*(ushort*)_Myproxy = 0;
		AssignSubstring(_Myproxy, _Right, 0u, uint.MaxValue);
		return _Myproxy;
	}

	[SpecialName]
	internal unsafe static NodeLink* CopyStateHolder(NodeLink* target, NodeLink* source)
	{
		return target;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllMainReasonSet()
	{
		// uint.MaxValue marks a reason that was never set.
		return __native_dllmain_reason != uint.MaxValue;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllProcessAttach()
	{
		return __native_dllmain_reason == 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllProcessDetach()
	{
		return __native_dllmain_reason == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsVcclritReasonSet()
	{
		return __native_vcclrit_reason != uint.MaxValue;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CanSkipNativeShutdown()
	{
		// This is true when no DllMain reason is set, when a vcclrit reason is set, or when the
		// reason is neither 1 nor 0. For example, a reason of 2 gives true, while a reason of 1
		// with no vcclrit reason gives false.
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1 && __native_dllmain_reason != 0;
	}

	internal static void ThrowNestedException(Exception innerException, Exception nestedException)
	{
		// This always throws, carrying both the original exception and the one raised during
		// cleanup.
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadExceptionWithInner(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	internal static void AddUninitializeHandler(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[SecuritySafeCritical]
	internal unsafe static Guid ToGuid(_GUID* guid)
	{
		// The GUID is read in memory order: a 4-byte field, two 2-byte fields, then eight single
		// bytes.
		return new Guid(*(uint*)guid, *(ushort*)((byte*)guid + 4), *(ushort*)((byte*)guid + 6), *((byte*)guid + 8), *((byte*)guid + 9), *((byte*)guid + 10), *((byte*)guid + 11), *((byte*)guid + 12), *((byte*)guid + 13), *((byte*)guid + 14), *((byte*)guid + 15));
	}

	[SecuritySafeCritical]
	internal unsafe static int KeepCookieAlive(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		// True when per-process parts exist and are not initialized yet, or when native parts exist and
		// are not initialized yet while native startup never got past uninitialized.
		return (HasPerProcess() && !InitializedPerProcess) || (HasNative() && !InitializedNative && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetStartupFlag()
	{
		return StartupFlag;
	}

	internal static void ResetStartupCounter()
	{
		DomainInitialized = 0;
	}

	internal static void ResetExitFlag()
	{
		DomainUninitialized = 0;
	}

	internal static void ClearPendingFlag()
	{
		PendingFlag = false;
	}

	/// <summary>
	/// Each of these reset helpers returns its own static state to its starting value and touches
	/// nothing else.
	/// </summary>
	internal static void ResetLoadProgress()
	{
		LoadProgress = Progress.State.Uninitialized;
	}

	internal static void ResetUnloadProgress()
	{
		UnloadProgress = Progress.State.Uninitialized;
	}

	internal static void ResetInitProgress()
	{
		InitProgress = Progress.State.Uninitialized;
	}

	internal static void ResetRegisterProgress()
	{
		RegisterProgress = Progress.State.Uninitialized;
	}

	[SecurityCritical]
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* _Myproxy)
	{
		// The message is set before InitializeDefaultDomain runs, so a failure during default domain
		// startup reports this stage.
		SetHandleMessage((MessageHandle*)_Myproxy, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomain();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadHandlers(LanguageSupport* _Myproxy)
	{
		// As in InitializeDefaultAppDomain, the message is set first, so a failure while adding
		// OnUnloadEvent reports this stage.
		SetHandleMessage((MessageHandle*)_Myproxy, "The C++ module failed to load during registration for the unload events.\n");
		AddUninitializeHandler(new EventHandler(OnUnloadEvent));
	}

	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	[SecurityCritical]
	internal unsafe static int RunExitCallbacks(void* cookie)
	{
		// Order matters: the exit callbacks run first, then InitializedPerProcess is cleared, and only if
		// InitializedNativeFromCCTOR was set does the CRT get torn down with _cexit and the startup
		// state go back to uninitialized.
		_exit_callback();
		InitializedPerProcess = false;
		if (InitializedNativeFromCCTOR)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			InitializedNativeFromCCTOR = false;
		}
		// InitializedNative is cleared whether or not the CRT was torn down.
		InitializedNative = false;
		return 0;
	}

	[PrePrepareMethod]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnUnloadEvent(object source, EventArgs arguments)
	{
		// Runs only after startup has bumped DomainInitialized, and the exchange on DomainUninitialized
		// lets exactly one caller through; a second unload event or a repeat call returns without
		// touching the counter again.
		if (DomainInitialized == 0 || Interlocked.Exchange(ref DomainUninitialized, 1) != 0)
		{
			return;
		}
		// The interlocked decrement on DomainCount counts live users of the module; only the caller that
		// brings it to zero runs UninitializeDefaultDomain, so the final teardown happens once even with
		// several domains unloading.
		int remaining = Interlocked.Decrement(ref DomainCount);
		// The app exit callback runs for every caller that passes the guard, before remaining is
		// checked.
		RunAppExitCallback();
		if (remaining == 0)
		{
			UninitializeDefaultDomain();
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal unsafe static void HandleUnloadFailure(LanguageSupport* _Myproxy, Exception innerException)
	{
		// This follows the same decrement and teardown as OnUnloadEvent but without the
		// DomainInitialized guard. If cleanup succeeds it returns normally. If cleanup throws, the
		// new exception is wrapped together with innerException, and a throw that is not an
		// Exception is reported with a null nested exception.
		try
		{
			int remaining = Interlocked.Decrement(ref DomainCount);
			RunAppExitCallback();
			if (remaining == 0)
			{
				UninitializeDefaultDomain();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedException(innerException, ex);
		}
		catch
		{
			ThrowNestedException(innerException, null);
		}
	}

	[SecurityCritical]
	internal unsafe static LanguageSupport* PassThroughLanguageSupport(LanguageSupport* _Myproxy)
	{
		// This reserves the message handle slot and returns the same pointer;
		// ReleaseLanguageSupport frees that slot.
		AllocateHandleSlot((MessageHandle*)_Myproxy);
		return _Myproxy;
	}

	[SecurityCritical]
	internal unsafe static void ReleaseLanguageSupport(LanguageSupport* _Myproxy)
	{
		FreeHandleSlot((MessageHandle*)_Myproxy);
	}
}

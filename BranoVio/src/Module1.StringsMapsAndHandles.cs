/*
 * Reads and writes native objects through raw pointers at fixed byte offsets. The objects covered
 * are reference-counted wide strings with a 16-byte header in front of the character buffer, and
 * small-buffer wide strings whose text stays inline while capacity is below 8. They also include a
 * tree of double pairs, device vectors, GCHandle slots that route native frame callbacks to
 * managed objects, builder fields, and GDI+ value and status helpers. Most methods are single
 * field reads or writes, so every pointer passed in must have exactly the layout the offsets
 * assume. String growth runs from PrepareBuffer or GetBufferSetLength into GrowBuffer, which
 * either forks shared data or reallocates. Handle slots follow a fixed order: allocate, set
 * target, call through, then free once.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using BranoVio;

internal partial class Module1
{
    /// <summary>
    /// Returns the pointer stored in the first field of the ClipInfo.
    /// </summary>
    internal static unsafe byte* ReadClipHandle(ClipInfo* self)
    {
        return *(byte**)self;
    }

    /// <summary>
    /// Runs DestroyClipInfo first, then frees the storage only when bit 0 of flags is set; other
    /// bits are ignored. The same address is returned in both cases, so with bit 0 set the caller
    /// must not use it afterwards.
    /// </summary>
    internal static unsafe void* ReleaseClipInfo(ClipInfo* self, uint flags)
    {
        DestroyClipInfo(self);
        if ((flags & 1U) != 0U)
        {
            delete((void*)self);
        }
        return self;
    }

    /// <summary>
    /// The string object holds only a pointer to its character buffer, so reading the first field
    /// yields the text directly.
    /// </summary>
    internal static unsafe char* GetBufferAddress(ATL.SimpleString* self)
    {
        return *(char**)self;
    }

    /// <summary>
    /// Scans to the terminating null to count characters, then hands pointer and count to the
    /// three-argument AssignFromCString. _Ptr must be non-null; "abc" gives length 3.
    /// </summary>
    internal static unsafe std.StringStorage* AssignFromString(std.StringStorage* self, char* _Ptr)
    {
        char* _First = _Ptr;
        while (*_First != '\0')
        {
            _First++;
        }
        uint length = (uint)(_First - _Ptr);
        return AssignFromCString(self, _Ptr, length);
    }

    /// <summary>
    /// The header sits 16 bytes before the character buffer, so subtracting 16 from the stored
    /// buffer pointer reaches it; AttachStringData does the reverse.
    /// </summary>
    internal static unsafe ATL.CStringData* GetStringData(ATL.SimpleString* self)
    {
        return (ATL.CStringData*)(*(byte**)self - 16);
    }

    /// <summary>
    /// A null pszSrc is treated as an empty string of length 0 instead of being scanned. Otherwise
    /// the length is counted up to the null and passed with the pointer to SetContent.
    /// </summary>
    internal static unsafe ATL.StringHandle* AssignFromPsz(ATL.StringHandle* self, char* pszSrc)
    {
        int nLength;
        if (pszSrc == null)
        {
            nLength = 0;
        }
        else
        {
            char* _First = pszSrc;
            while (*_First != '\0')
            {
                _First++;
            }
            nLength = (int)(_First - pszSrc);
        }
        SetContent((ATL.SimpleString*)self, pszSrc, nLength);
        return self;
    }

    /// <summary>
    /// Same result as AssignFromPsz, but the length comes from GetStringLength, which also maps
    /// null to 0.
    /// </summary>
    internal static unsafe ATL.SimpleString* SetFromPsz(ATL.SimpleString* self, char* pszSrc)
    {
        SetContent(self, pszSrc, GetStringLength(pszSrc));
        return self;
    }

    /// <summary>
    /// Stores the address just past the 16-byte header, so GetStringData called afterwards returns
    /// pData again.
    /// </summary>
    internal static unsafe void AttachStringData(ATL.SimpleString* self, ATL.CStringData* pData)
    {
        *(char**)self = (char*)((byte*)pData + 16);
    }

    /// <summary>
    /// Counts characters, with null counting as 0, and forwards to the overload that takes an
    /// explicit length.
    /// </summary>
    internal static unsafe void SetContent(ATL.SimpleString* self, char* pszSrc)
    {
        char* _First;
        int nLength;
        if (pszSrc == null)
        {
            nLength = 0;
        }
        else
        {
            _First = pszSrc;
            while (*_First != '\0')
            {
                _First++;
            }
            nLength = (int)(_First - pszSrc);
        }
        SetContent(self, pszSrc, nLength);
    }

    /// <summary>
    /// Counts wide characters before the terminating null. Null input and an empty string both
    /// return 0.
    /// </summary>
    internal static unsafe int GetStringLength(char* psz)
    {
        if (psz == null)
        {
            return 0;
        }
        char* _First = psz;
        while (*_First != '\0')
        {
            _First++;
        }
        return (int)(_First - psz);
    }

    /// <summary>
    /// Returns a writable buffer with room for at least nMinBufferLength characters, growing or
    /// unsharing the data first when needed. A negative length raises an error HRESULT before the
    /// header is touched.
    /// </summary>
    internal static unsafe char* PrepareBuffer(ATL.SimpleString* self, int nMinBufferLength)
    {
        if (nMinBufferLength < 0)
        {
            ThrowHResult(-2147024809);
        }
        ATL.CStringData* pDataAndLength = (ATL.CStringData*)(*(byte**)self - 16);
        // The OR is negative when either term is. With a reference count above 1, the first term
        // is 1 - 2 = -1; with an allocation below the request, the second is 10 - 12 = -2. With
        // count 1 and allocation 20 for a request of 5 the result is 0 | 15 = 15, so the buffer is
        // reused. A negative (locked) count makes the first term positive, so locking alone never
        // grows the buffer.
        if (((1 - *(int*)((byte*)pDataAndLength + 12)) | (*(int*)((byte*)pDataAndLength + 8) - nMinBufferLength)) < 0)
        {
            GrowBuffer(self, nMinBufferLength);
        }
        return *(char**)self;
    }

    /// <summary>
    /// Returns the buffer with no capacity or sharing check, unlike PrepareBuffer.
    /// </summary>
    internal static unsafe char* GetBuffer(ATL.SimpleString* self)
    {
        return *(char**)self;
    }

    /// <summary>
    /// Lengths are in characters and are doubled with a left shift to get bytes, since each char is
    /// 2 bytes; nDestLen 10 becomes a 20-byte limit.
    /// </summary>
    internal static unsafe void CopyChars(char* pchDest, uint nDestLen, char* pchSrc, int nChars)
    {
        MemcpyS((void*)pchDest, nDestLen << 1, (void*)pchSrc, (uint)(nChars << 1));
    }

    /// <summary>
    /// Same byte conversion as CopyChars, but through memmove_s, so source and destination may
    /// overlap.
    /// </summary>
    internal static unsafe void MoveChars(char* pchDest, uint nDestLen, char* pchSrc, int nChars)
    {
        memmove_s((void*)pchDest, nDestLen << 1, (void*)pchSrc, (uint)(nChars << 1));
    }

    /// <summary>
    /// Same checks as PrepareBuffer, with nLength as the required capacity. It does not itself
    /// record nLength as the new string length.
    /// </summary>
    internal static unsafe char* GetBufferSetLength(ATL.SimpleString* self, int nLength)
    {
        if (nLength < 0)
        {
            ThrowHResult(-2147024809);
        }
        ATL.CStringData* pDataAndLength = (ATL.CStringData*)(*(byte**)self - 16);
        if (((1 - *(int*)((byte*)pDataAndLength + 12)) | (*(int*)((byte*)pDataAndLength + 8) - nLength)) < 0)
        {
            GrowBuffer(self, nLength);
        }
        return *(char**)self;
    }

    /// <summary>
    /// Ensures the buffer holds at least nLength characters. Shared data is forked rather than
    /// resized. Unshared data is reallocated only when the allocation at header offset 8 is too
    /// small.
    /// </summary>
    internal static unsafe void GrowBuffer(ATL.SimpleString* self, int nLength)
    {
        ATL.CStringData* pDataAndLength = (ATL.CStringData*)(*(byte**)self - 16);
        int nDataLength = *(int*)((byte*)pDataAndLength + 4);
        // The target never drops below the current data length at header offset 4, so existing
        // text is not cut off: a request for 3 with 10 characters present still targets 10.
        if (nDataLength > nLength)
        {
            nLength = nDataLength;
        }
        // A reference count above 1 means other strings see this data, so ForkBuffer makes a
        // private copy of the requested size instead of resizing in place.
        if (*(int*)((byte*)pDataAndLength + 12) > 1)
        {
            ForkBuffer(self, nLength);
            return;
        }
        int nAllocLength = *(int*)((byte*)pDataAndLength + 8);
        if (nAllocLength < nLength)
        {
            // Growth is geometric: allocation 10 becomes 10 / 2 + 10 = 15. Above 1073741824
            // characters a fixed 1048576 is added instead, which keeps each step bounded as sizes
            // near the int limit.
            int nNewLength = nAllocLength;
            if (nNewLength > 1073741824)
            {
                nNewLength = nNewLength + 1048576;
            }
            else
            {
                nNewLength = nNewLength / 2 + nNewLength;
            }
            // If the step still falls short, the exact request wins: allocation 10 asked for 40
            // gets 40, not 15.
            if (nNewLength < nLength)
            {
                nNewLength = nLength;
            }
            ReallocateBuffer(self, nNewLength);
        }
    }

    internal static void ThrowOutOfMemory()
    {
        ThrowHResult(-2147024882);
    }

    /// <summary>
    /// Offset 12 of the header is treated as a reference count. This check and the growth checks
    /// treat more than 1 as shared, and IsLocked treats a negative value as locked.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsShared(ATL.CStringData* self)
    {
        return *(int*)((byte*)self + 12) > 1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsLocked(ATL.CStringData* self)
    {
        return *(int*)((byte*)self + 12) < 0;
    }

    /// <summary>
    /// Uses the same 16-byte header size as GetStringData, in the other direction.
    /// </summary>
    internal static unsafe void* GetDataPointer(ATL.CStringData* self)
    {
        return (void*)((byte*)self + 16);
    }

    /// <summary>
    /// Stores hr in the first field and returns the same exception object for chaining.
    /// </summary>
    internal static unsafe ATL.CAtlException* SetHResult(ATL.CAtlException* self, int hr)
    {
        *(int*)self = hr;
        return self;
    }

    /// <summary>
    /// Tests whether _Ptr points into the current text, from begin up to but not including begin
    /// plus size. Capacity at offset 20 decides where the text lives. At 8 or more, a heap pointer
    /// is stored at offset 0; below 8, the characters sit inline starting at offset 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsPointerInString(std.StringStorage* self, char* _Ptr)
    {
        if (_Ptr != null)
        {
            uint capacity = *(uint*)((byte*)self + 20);
            char* begin;
            if (capacity >= 8U)
            {
                begin = *(char**)self;
            }
            else
            {
                begin = (char*)self;
            }
            if (_Ptr >= begin)
            {
                char* data;
                if (capacity >= 8U)
                {
                    data = *(char**)self;
                }
                else
                {
                    data = (char*)self;
                }
                // Size at offset 16 is in characters and is doubled to bytes. Size 5 puts the end
                // 10 bytes past the data, and a pointer exactly at that end is rejected.
                if ((byte*)data + *(int*)((byte*)self + 16) * 2 > (byte*)_Ptr)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Reads the character count stored at offset 16.
    /// </summary>
    internal static unsafe uint GetSize(std.StringStorage* self)
    {
        return (uint)*(int*)((byte*)self + 16);
    }

    /// <summary>
    /// The count is in characters and is doubled to bytes. Overlapping ranges are allowed because
    /// memmove is used.
    /// </summary>
    internal static unsafe char* wmemmove(char* _S1, char* _S2, uint _N)
    {
        return (char*)memmove((void*)_S1, (void*)_S2, _N << 1);
    }

    internal static unsafe char* MoveWideChars(char* _First1, char* _First2, uint _Count)
    {
        return (char*)memmove((void*)_First1, (void*)_First2, _Count << 1);
    }

    internal static unsafe uint MaxSize(std.NoOpAllocator* self)
    {
        return 2147483647u;
    }

    internal static unsafe uint MaxStringSize(std.StringStorage* self)
    {
        return 2147483646u;
    }

    /// <summary>
    /// Forwards the character count to AllocateCharArray; the second argument is always 0 here.
    /// </summary>
    internal static unsafe char* AllocateChars(std.NoOpAllocator* self, uint _Count)
    {
        return AllocateCharArray(_Count, 0);
    }

    /// <summary>
    /// Unsigned variant of the length scan with no null check, so _First must point to a terminated
    /// string.
    /// </summary>
    internal static unsafe uint GetLengthUnsigned(char* _First)
    {
        char* _First2 = _First;
        while (*_First2 != '\0')
        {
            _First2++;
        }
        return (uint)(_First2 - _First);
    }

    internal static unsafe std.StringStorage* AssignFromCString(std.StringStorage* self, char* _Ptr)
    {
        char* _First = _Ptr;
        while (*_First != '\0')
        {
            _First++;
        }
        uint length = (uint)(_First - _Ptr);
        return AssignFromCString(self, _Ptr, length);
    }

    /// <summary>
    /// Returns the string to the empty inline state. A heap buffer (capacity 8 or more) is freed
    /// first; then capacity is set back to 7, size to 0, and the first inline character to the
    /// terminator. Pointers obtained before the call no longer refer to valid text.
    /// </summary>
    internal static unsafe void ReleaseString(std.StringStorage* self)
    {
        if (*(uint*)((byte*)self + 20) >= 8U)
        {
            delete(*(void**)self);
        }
        *(int*)((byte*)self + 20) = 7;
        *(int*)((byte*)self + 16) = 0;
        *(short*)self = 0;
    }

    [SpecialName]
    internal static unsafe std.NoOpAllocator* CopyAllocator(std.NoOpAllocator* self, std.NoOpAllocator* source)
    {
        return self;
    }

    internal static unsafe std.StringAllocBase* InitWithAllocator(std.StringAllocBase* self, std.NoOpAllocator* _Al)
    {
        return self;
    }

    internal static unsafe std.NoOpAllocator* CopyAllocator(std.NoOpAllocator* self)
    {
        return self;
    }

    internal static unsafe void ResetAllocator(std.StringAllocBase* self)
    {
    }

    internal static unsafe void DeallocateChars(std.NoOpAllocator* self, char* _Ptr, uint __unnamed001)
    {
        delete((void*)_Ptr);
    }

    internal static unsafe void AssignChar(char* _Left, char* _Right)
    {
        *(ushort*)_Left = *(ushort*)_Right;
    }

    /// <summary>
    /// Stores the new size and writes a null terminator right after the last character, at byte
    /// offset _Newsize * 2 in whichever buffer capacity selects. Size 3 puts the terminator at byte
    /// 6, so _Newsize must not exceed the capacity.
    /// </summary>
    internal static unsafe void SetStringSize(std.StringStorage* self, uint _Newsize)
    {
        *(int*)((byte*)self + 16) = (int)_Newsize;
        char* _First;
        if (*(uint*)((byte*)self + 20) >= 8U)
        {
            _First = *(char**)self;
        }
        else
        {
            _First = (char*)self;
        }
        *(short*)((byte*)_First + (int)(_Newsize * 2u)) = 0;
    }

    /// <summary>
    /// Writes the same empty inline state as ReleaseString but frees nothing, so any heap buffer
    /// must already be released before this is called.
    /// </summary>
    internal static unsafe std.StringStorage* ClearString(std.StringStorage* self)
    {
        *(int*)((byte*)self + 20) = 7;
        *(int*)((byte*)self + 16) = 0;
        *(short*)self = 0;
        return self;
    }

    /// <summary>
    /// The two device vectors sit at fixed offsets 4 and 20 inside the manager and are returned by
    /// address, not copied.
    /// </summary>
    internal static unsafe std.DeviceVector* GetBegin(DevicesManager* self)
    {
        return (std.DeviceVector*)((byte*)self + 4);
    }

    internal static unsafe std.DeviceVector* GetEnd(DevicesManager* self)
    {
        return (std.DeviceVector*)((byte*)self + 20);
    }

    /// <summary>
    /// A vector holds a begin pointer at offset 0 and an end pointer at offset 4. The byte distance
    /// shifted right by 2 gives the number of 4-byte elements, so pointers 16 bytes apart mean 4
    /// items.
    /// </summary>
    internal static unsafe uint GetCount(std.DeviceVector* self)
    {
        return (uint)((*(int*)((byte*)self + 4) - *(int*)self) >> 2);
    }

    /// <summary>
    /// The element address is begin plus _Pos * 4; callers keep _Pos below GetCount.
    /// </summary>
    internal static unsafe ATL.StringHandle* GetItemAt(std.DeviceVector* self, uint _Pos)
    {
        return (ATL.StringHandle*)(*(byte**)self + (int)(_Pos * 4u));
    }

    /// <summary>
    /// Forwards a frame to the managed observer held by the GCHandle slot at offset 4.
    /// SetHandleTarget must have run first, or the target is null and the call throws.
    /// </summary>
    internal static unsafe void NotifyFrameReceived(BranoVio.FrameObserver* self, double frameTime, byte* pBits, int len)
    {
        GetHandleTarget((FrameObserverHandle*)((byte*)self + 4)).FrameReceived(frameTime, pBits, len);
    }

    /// <summary>
    /// Frame-rate notifications are accepted and ignored.
    /// </summary>
    internal static unsafe void NotifyFrameRate(BranoVio.FrameObserver* self, double frameRate, double timePerFrame)
    {
    }

    /// <summary>
    /// Lets the managed observer fill pData and returns its result unchanged.
    /// </summary>
    internal static unsafe uint FillFrameBuffer(BranoVio.FrameObserver* self, byte* pData, int width, int height)
    {
        return GetHandleTarget((FrameObserverHandle*)((byte*)self + 4)).FillBuffer(pData, width, height);
    }

    /// <summary>
    /// Allocates a normal GCHandle with a null target and stores its IntPtr as an int in the first
    /// field. FreeHandle must be called exactly once later, or the handle stays allocated.
    /// </summary>
    [SecuritySafeCritical, DebuggerStepThrough]
    internal static unsafe FrameObserverHandle* AllocateHandle(FrameObserverHandle* self)
    {
        IntPtr value = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        *(int*)self = (int)value;
        return self;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot. A second call, or a call on a zeroed slot, makes
    /// GCHandle.FromIntPtr throw.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe void FreeHandle(FrameObserverHandle* self)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
        gCHandle.Free();
        *(int*)self = 0;
    }

    /// <summary>
    /// Points the existing handle at t, which keeps t reachable for as long as the handle lives;
    /// returns self for chaining.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe FrameObserverHandle* SetHandleTarget(FrameObserverHandle* self, BranoVio.FrameObserverNET t)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
        gCHandle.Target = t;
        return self;
    }

    /// <summary>
    /// Casts the handle target back to FrameObserverNET; a target of any other type throws
    /// InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe BranoVio.FrameObserverNET GetHandleTarget(FrameObserverHandle* self)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
        return (BranoVio.FrameObserverNET)gCHandle.Target;
    }

    /// <summary>
    /// nLength is the buffer capacity in characters, as vswprintf_s expects, and its return value
    /// is passed through unchanged.
    /// </summary>
    internal static unsafe int FormatWideString(char* pszBuffer, uint nLength, char* pszFormat, sbyte* args)
    {
        return vswprintf_s(pszBuffer, nLength, pszFormat, args);
    }

    internal static unsafe int MeasureFormattedLength(char* pszFormat, sbyte* args)
    {
        return VscwprintfS(pszFormat, args);
    }

    /// <summary>
    /// Frame processing uses the same scheme as the observer: a handle slot at offset 4 leads to a
    /// managed FrameProcessorWPF that receives the call.
    /// </summary>
    internal static unsafe void SetFrameSize(BranoVio.FrameProcessor* self, int width, int height)
    {
        GetProcessorTarget((FrameProcessorHandle*)((byte*)self + 4)).SetSize(width, height);
    }

    internal static unsafe void ProcessFrame(BranoVio.FrameProcessor* self, double frameTime, byte* @in, byte* @out, int len)
    {
        GetProcessorTarget((FrameProcessorHandle*)((byte*)self + 4)).Process(frameTime, @in, @out, len);
    }

    /// <summary>
    /// Same handle lifecycle as AllocateHandle, for processors: allocate, SetProcessorTarget, use,
    /// then FreeProcessorHandle once.
    /// </summary>
    [SecuritySafeCritical, DebuggerStepThrough]
    internal static unsafe FrameProcessorHandle* AllocateProcessorHandle(FrameProcessorHandle* self)
    {
        IntPtr value = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        *(int*)self = (int)value;
        return self;
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe void FreeProcessorHandle(FrameProcessorHandle* self)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
        gCHandle.Free();
        *(int*)self = 0;
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe FrameProcessorHandle* SetProcessorTarget(FrameProcessorHandle* self, BranoVio.FrameProcessorWPF t)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
        gCHandle.Target = t;
        return self;
    }

    [SecuritySafeCritical]
    internal static unsafe BranoVio.FrameProcessorWPF GetProcessorTarget(FrameProcessorHandle* self)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
        return (BranoVio.FrameProcessorWPF)gCHandle.Target;
    }

    /// <summary>
    /// Stores the flag in byte 84 of the graph builder; the two counters follow at offsets 88 and
    /// 92.
    /// </summary>
    internal static unsafe void SetVideoRendererEnabled(GraphBuilder* self, [MarshalAs(UnmanagedType.U1)] bool bEnable)
    {
        *(bool*)((byte*)self + 84) = bEnable;
    }

    internal static unsafe int GetFirstCounter(GraphBuilder* self)
    {
        return *(int*)((byte*)self + 88);
    }

    internal static unsafe int GetSecondCounter(GraphBuilder* self)
    {
        return *(int*)((byte*)self + 92);
    }

    internal static unsafe void DestroyReferenceClock(ClockShifter* self)
    {
        DestroyBaseClock((CBaseReferenceClock*)self);
    }

    /// <summary>
    /// The duration is a 64-bit value at offset 88.
    /// </summary>
    internal static unsafe long GetDuration(TimelineBuilder* self)
    {
        return *(long*)((byte*)self + 88);
    }

    /// <summary>
    /// The video and audio flags sit in adjacent bytes 96 and 97.
    /// </summary>
    internal static unsafe void SetVideoRendererEnabled(TimelineBuilder* self, [MarshalAs(UnmanagedType.U1)] bool bEnable)
    {
        *(bool*)((byte*)self + 96) = bEnable;
    }

    internal static unsafe void SetAudioRendererEnabled(TimelineBuilder* self, [MarshalAs(UnmanagedType.U1)] bool bEnable)
    {
        *(bool*)((byte*)self + 97) = bEnable;
    }

    /// <summary>
    /// Counts the name's characters and assigns them into the string at offset 104, so fileName
    /// must be non-null and null-terminated. The builder keeps its own copy.
    /// </summary>
    internal static unsafe void SetFileName(TimelineBuilder* self, char* fileName)
    {
        char* _First = fileName;
        while (*_First != '\0')
        {
            _First++;
        }
        uint length = (uint)(_First - fileName);
        AssignFromCString((std.StringStorage*)((byte*)self + 104), fileName, length);
    }

    internal static unsafe int GetFrameWidth(TimelineBuilder* self)
    {
        return *(int*)((byte*)self + 56);
    }

    internal static unsafe int GetFrameHeight(TimelineBuilder* self)
    {
        return *(int*)((byte*)self + 60);
    }

    /// <summary>
    /// Turns the field at offset 24 into 0 or 1; any nonzero value gives 1.
    /// </summary>
    internal static unsafe int HasGraph(TimelineBuilder* self)
    {
        return (*(int*)((byte*)self + 24) == 0) ? 0 : 1;
    }

    /// <summary>
    /// Stores the clock pointer at offset 96 and the shift at offset 104 exactly as given; no
    /// reference counting is done here.
    /// </summary>
    internal static unsafe void SetClockAndShift(ClockShifter* self, IReferenceClock* pClock, long shift)
    {
        *(IReferenceClock**)((byte*)self + 96) = pClock;
        *(long*)((byte*)self + 104) = shift;
    }

    /// <summary>
    /// The map object is used directly as its underlying tree, so clearing and copying go straight
    /// to ClearTree and CopyTree.
    /// </summary>
    internal static unsafe void ClearMap(std.ManagedHandle* self)
    {
        ClearTree((std.DoubleTree*)self);
    }

    [SpecialName]
    internal static unsafe std.ManagedHandle* AssignMap(std.ManagedHandle* self, std.ManagedHandle* _Right)
    {
        CopyTree((std.DoubleTree*)self, (std.DoubleTree*)_Right);
        return self;
    }

    /// <summary>
    /// Copies the head node pointer stored at tree offset 4 into the iterator.
    /// </summary>
    internal static unsafe std.TreeIterator* GetHeadIterator(std.DoubleTree* self, std.TreeIterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 4);
        return result;
    }

    /// <summary>
    /// The iterator is whatever LowerBound returns for *_Keyval; no equality test is made here.
    /// </summary>
    internal static unsafe std.TreeIterator* FindIterator(std.DoubleTree* self, std.TreeIterator* result, double* _Keyval)
    {
        *(std.TreeNodeType._Node**)result = LowerBound(self, _Keyval);
        return result;
    }

    internal static unsafe void FreeListHead(std.TreeValue* self)
    {
        delete(*(void**)((byte*)self + 4));
    }

    /// <summary>
    /// Node values start 16 bytes into the node, after the links at offsets 0, 4 and 8; the key is
    /// the first double of the pair.
    /// </summary>
    internal static unsafe double* GetNodeValue(std.TreeNodeType._Node* _Pnode)
    {
        return (double*)((byte*)_Pnode + 16);
    }

    internal static unsafe std.StateHandle* GetAllocator(std.StateHandle* self)
    {
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CompareLess(std.LessComparer* self, double* _Left, double* _Right)
    {
        return *_Left < *_Right;
    }

    /// <summary>
    /// Dereferences the iterator's node pointer and steps 16 bytes to its pair.
    /// </summary>
    internal static unsafe std.DoublePair* GetValuePointer(std.TreeIterator* self)
    {
        return (std.DoublePair*)(*(byte**)self + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsEqual(std.TreeConstIterator* self, std.TreeConstIterator* _Right)
    {
        return *(void**)self == *(void**)_Right;
    }

    internal static unsafe std.TreeNodeType._Node* GetNodePointer(std.TreeUncheckedIterator* self)
    {
        return *(std.TreeNodeType._Node**)self;
    }

    internal static unsafe std.DoublePair* SetPair(std.DoublePair* self, double* _Val1, double* _Val2)
    {
        *(double*)self = *_Val1;
        *(double*)((byte*)self + 8) = *_Val2;
        return self;
    }

    internal static unsafe std.LessComparer* GetComparer(std.DoubleTree* self, std.LessComparer* comparer)
    {
        return comparer;
    }

    internal static unsafe std.DoublePair* GetValuePointerFromNode(std.TreeNodeType._Node* _Pnode)
    {
        return (std.DoublePair*)((byte*)_Pnode + 16);
    }

    [SpecialName]
    internal static unsafe std.StateHandle* AssignAllocatorValue(std.StateHandle* self, std.StateHandle* source)
    {
        return self;
    }

    internal static unsafe void DeallocateNode(std.NodeAllocator* self, std.TreeNodeType._Node* _Ptr, uint __unnamed001)
    {
        delete((void*)_Ptr);
    }

    internal static unsafe std.TreeIterator* CreateIterator(std.TreeIterator* self, std.TreeNodeType._Node* _Pnode, std.TreeValue* _Plist)
    {
        *(std.TreeNodeType._Node**)self = _Pnode;
        return self;
    }

    internal static unsafe std.DoublePair* GetValueFromIterator(std.TreeConstIterator* self)
    {
        return (std.DoublePair*)(*(byte**)self + 16);
    }

    internal static unsafe std.PairStorage* AssignPair(std.PairStorage* self, double* _Val1, double* _Val2)
    {
        *(double*)self = *_Val1;
        *(double*)((byte*)self + 8) = *_Val2;
        return self;
    }

    /// <summary>
    /// The element count is stored at tree offset 8.
    /// </summary>
    internal static unsafe uint GetTreeSize(std.DoubleTree* self)
    {
        return (uint)*(int*)((byte*)self + 8);
    }

    /// <summary>
    /// A node's left link is at offset 0, so the head pointer doubles as the address of the head's
    /// left link.
    /// </summary>
    internal static unsafe std.TreeNodeType._Node** GetHeadLink(std.DoubleTree* self)
    {
        return (std.TreeNodeType._Node**)*(byte**)((byte*)self + 4);
    }

    /// <summary>
    /// The root link is the head's slot at offset 8, the same offset GetParentLink uses, so the
    /// root hangs from the head's parent link.
    /// </summary>
    internal static unsafe std.TreeNodeType._Node** GetRootLink(std.DoubleTree* self)
    {
        return (std.TreeNodeType._Node**)(*(byte**)((byte*)self + 4) + 8);
    }

    /// <summary>
    /// Offset 4 of the head, the same offset GetRightLink uses.
    /// </summary>
    internal static unsafe std.TreeNodeType._Node** GetNilLink(std.DoubleTree* self)
    {
        return (std.TreeNodeType._Node**)(*(byte**)((byte*)self + 4) + 4);
    }

    /// <summary>
    /// The colour and nil flags are single bytes at node offsets 32 and 33, right after the 16-byte
    /// pair at offset 16.
    /// </summary>
    internal static unsafe sbyte* GetColorFlag(std.TreeNodeType._Node* _Pnode)
    {
        return (sbyte*)((byte*)_Pnode + 32);
    }

    internal static unsafe sbyte* GetIsNilFlag(std.TreeNodeType._Node* _Pnode)
    {
        return (sbyte*)((byte*)_Pnode + 33);
    }

    internal static unsafe std.TreeNodeType._Node** GetLeftLink(std.TreeNodeType._Node* _Pnode)
    {
        return (std.TreeNodeType._Node**)_Pnode;
    }

    internal static unsafe std.TreeNodeType._Node** GetRightLink(std.TreeNodeType._Node* _Pnode)
    {
        return (std.TreeNodeType._Node**)((byte*)_Pnode + 4);
    }

    internal static unsafe std.TreeNodeType._Node** GetParentLink(std.TreeNodeType._Node* _Pnode)
    {
        return (std.TreeNodeType._Node**)((byte*)_Pnode + 8);
    }

    /// <summary>
    /// Copies the comparer into a local and otherwise leaves self unchanged.
    /// </summary>
    internal static unsafe std.TreeNodeType* InitWithComparer(std.TreeNodeType* self, std.LessComparer* _Parg, std.StateHandle* _Al)
    {
        std.LessComparer comparer = *_Parg;
        return self;
    }

    internal static unsafe std.TreeNodeType._Node* AllocateNodes(std.NodeAllocator* self, uint _Count)
    {
        return AllocateNodeArray(_Count, 0);
    }

    internal static unsafe std.TreeConstIterator* InitIterator(std.TreeConstIterator* self, std.TreeNodeType._Node* _Pnode, std.TreeValue* _Plist)
    {
        *(std.TreeNodeType._Node**)self = _Pnode;
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsNotEqual(std.TreeConstIterator* self, std.TreeConstIterator* _Right)
    {
        return *(void**)self != *(void**)_Right;
    }

    /// <summary>
    /// Deletes nodes starting at _Rootnode and stops at the first node whose nil flag at offset 33
    /// is set, so nil-flagged nodes are never freed. Each pass recurses into the link at offset 8,
    /// then reads the link at offset 0 before deleting the current node, so the next node is never
    /// read from freed memory.
    /// </summary>
    internal static unsafe void DestroyTree(std.DoubleTree* self, std.TreeNodeType._Node* _Rootnode)
    {
        std.TreeNodeType._Node* node = _Rootnode;
        while (*(sbyte*)((byte*)node + 33) == 0)
        {
            DestroyTree(self, *(std.TreeNodeType._Node**)((byte*)node + 8));
            node = *(std.TreeNodeType._Node**)node;
            delete((void*)_Rootnode);
            _Rootnode = node;
        }
    }

    internal static unsafe std.ComparerWrapper* InitComparer(std.ComparerWrapper* self, std.LessComparer _Parg)
    {
        return self;
    }

    internal static unsafe std.TreeConstIterator* ReleaseIterator(std.TreeConstIterator* self)
    {
        ReleaseNodeIterator((std.TreeUncheckedIterator*)self);
        return self;
    }

    internal static unsafe std.TreeUncheckedIterator* InitNodeIterator(std.TreeUncheckedIterator* self, std.TreeNodeType._Node* _Pnode, std.TreeValue* _Plist)
    {
        *(std.TreeNodeType._Node**)self = _Pnode;
        return self;
    }

    /// <summary>
    /// BuyNode makes a new node holding a copy of *_Val, and InsertAtHint places it using _Where as
    /// a position hint; result receives the new position.
    /// </summary>
    internal static unsafe std.TreeIterator* InsertValue(std.DoubleTree* self, std.TreeIterator* result, std.TreeConstIterator _Where, std.DoublePair* _Val)
    {
        InsertAtHint(self, result, _Where, BuyNode((std.TreeValue*)self, _Val));
        return result;
    }

    internal static unsafe double* GetValueAsDouble(std.DoublePair* _Val)
    {
        return (double*)_Val;
    }

    internal static unsafe double* PassThroughDoubleRef(double* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void SwapSBytes(sbyte* _Left, sbyte* _Right)
    {
        sbyte temp = *_Left;
        *_Left = *_Right;
        *_Right = temp;
    }

    internal static unsafe std.DoublePair* PassThroughValue(std.DoublePair* _Val)
    {
        return _Val;
    }

    internal static unsafe void DestroyValue(std.StateHandle* _Alval, std.DoublePair* _Pdest)
    {
    }

    internal static unsafe std.NodeAllocator* InitNodeAllocator(std.NodeAllocator* self, std.StateHandle* source)
    {
        return self;
    }

    internal static unsafe void DestroyValueAt(std.StateHandle* self, std.DoublePair* _Ptr)
    {
    }

    internal static unsafe std.TreeConstIterator* ResetIterator(std.TreeConstIterator* self)
    {
        *(void**)self = null;
        return self;
    }

    internal static unsafe std.TreeConstIterator* DestroyIterator(std.TreeConstIterator* self)
    {
        DestroyNodeIterator((std.TreeUncheckedIterator*)self);
        return self;
    }

    internal static unsafe uint MaxNodeCount(std.DoubleTree* self)
    {
        return 268435455u;
    }

    internal static unsafe std.TreeIterator* DestroyIteratorRange(std.TreeIterator* self)
    {
        DestroyNodeIterator((std.TreeUncheckedIterator*)self);
        return self;
    }

    internal static unsafe std.TreeUncheckedIterator* ResetNodeIterator(std.TreeUncheckedIterator* self)
    {
        *(void**)self = null;
        return self;
    }

    internal static unsafe uint MaxAllocatorSize(std.StateHandle* self)
    {
        return 268435455u;
    }

    internal static unsafe std.DoublePair* PassThroughValuePtr(std.DoublePair* _Arg)
    {
        return _Arg;
    }

    internal static unsafe sbyte* PassThroughSBytePtr(sbyte* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.DoublePair* PassThroughValueAddress(std.DoublePair* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies both doubles of *_Src into _Pdest when _Pdest is non-null; a null destination skips
    /// the copy and still counts as constructed.
    /// </summary>
    internal static unsafe void CopyValueSafe(std.StateHandle* _Alval, std.DoublePair* _Pdest, std.DoublePair* _Src)
    {
        bool constructed = false;
        // constructed stays false only if the copy throws. In that case the placement delete in
        // finally runs, and it does nothing.
        try
        {
            if (_Pdest != null)
            {
                *(double*)_Pdest = *(double*)_Src;
                *(double*)((byte*)_Pdest + 8) = *(double*)((byte*)_Src + 8);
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

    internal static unsafe void DestroyValuePtr(std.DoublePair* _Ptr)
    {
    }

    internal static unsafe std.TreeIterator* PassThroughIterator(std.TreeIterator* _Arg)
    {
        return _Arg;
    }

    internal static unsafe bool* PassThroughBoolPtr(bool* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same copy and null handling as CopyValueSafe.
    /// </summary>
    internal static unsafe void CopyValueChecked(std.StateHandle* _Alval, std.DoublePair* _Pdest, std.DoublePair* _Src)
    {
        bool constructed = false;
        try
        {
            if (_Pdest != null)
            {
                *(double*)_Pdest = *(double*)_Src;
                *(double*)((byte*)_Pdest + 8) = *(double*)((byte*)_Src + 8);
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

    /// <summary>
    /// Same body as CopyValueChecked, with _Ptr as the destination and _Val as the source.
    /// </summary>
    internal static unsafe void ConstructValueChecked(std.StateHandle* self, std.DoublePair* _Ptr, std.DoublePair* _Val)
    {
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                *(double*)_Ptr = *(double*)_Val;
                *(double*)((byte*)_Ptr + 8) = *(double*)((byte*)_Val + 8);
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

    internal static unsafe std.TreeIterator* PassThroughIteratorPtr(std.TreeIterator* _Arg)
    {
        return _Arg;
    }

    internal static unsafe bool* PassThroughBoolRef(bool* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same body as ConstructValueChecked.
    /// </summary>
    internal static unsafe void AssignValueChecked(std.StateHandle* self, std.DoublePair* _Ptr, std.DoublePair* _Val)
    {
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                *(double*)_Ptr = *(double*)_Val;
                *(double*)((byte*)_Ptr + 8) = *(double*)((byte*)_Val + 8);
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

    /// <summary>
    /// Copies both doubles of the pair; self and _Right may be the same object.
    /// </summary>
    internal static unsafe std.DoublePair* AssignValue(std.DoublePair* self, std.DoublePair* _Right)
    {
        *(double*)self = *(double*)_Right;
        *(double*)((byte*)self + 8) = *(double*)((byte*)_Right + 8);
        return self;
    }

    internal static unsafe std.DoublePair* AssignValueFrom(std.DoublePair* self, std.DoublePair* _Right)
    {
        *(double*)self = *(double*)_Right;
        *(double*)((byte*)self + 8) = *(double*)((byte*)_Right + 8);
        return self;
    }

    internal static unsafe std.PairStorage* SetPairFromDoubles(std.PairStorage* self, double* _Val1, double* _Val2)
    {
        *(double*)self = *_Val1;
        *(double*)((byte*)self + 8) = *_Val2;
        return self;
    }

    internal static unsafe std.PairStorage* SetPairValues(std.PairStorage* self, double* _Val1, double* _Val2)
    {
        *(double*)self = *_Val1;
        *(double*)((byte*)self + 8) = *_Val2;
        return self;
    }

    internal static unsafe double* PassThroughDoublePtr(double* _Arg)
    {
        return _Arg;
    }

    internal static unsafe double* PassThroughDoubleAlias(double* _Arg)
    {
        return _Arg;
    }

    internal static unsafe double* PassThroughDoubleAddress(double* _Arg)
    {
        return _Arg;
    }

    internal static unsafe double* PassThroughDoubleValue(double* _Arg)
    {
        return _Arg;
    }

    internal static unsafe double* PassThroughDoubleSlot(double* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Two-argument delete paired with PlacementAllocate; it frees nothing because the memory
    /// belongs to the caller.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// Placement allocation ignores the size and returns _Where, so no memory is obtained.
    /// </summary>
    internal static unsafe void* PlacementAllocate(uint __unnamed000, void* _Where)
    {
        return _Where;
    }

    internal static unsafe void DestroyIteratorBase(std._Iterator_base0* self, void* place)
    {
    }

    /// <summary>
    /// Same copy-in as TimelineBuilder's SetFileName, into the string at offset 36.
    /// </summary>
    internal static unsafe void SetOutputFileName(RecordGraphBuilder* self, char* fileName)
    {
        char* _First = fileName;
        while (*_First != '\0')
        {
            _First++;
        }
        uint length = (uint)(_First - fileName);
        AssignFromCString((std.StringStorage*)((byte*)self + 36), fileName, length);
    }

    /// <summary>
    /// Memory handed out by GDI+ goes back through GdipFree rather than delete.
    /// </summary>
    internal static unsafe void FreeGdiMemory(void* in_pVoid)
    {
        GdipFree(in_pVoid);
    }

    /// <summary>
    /// These assignment helpers each copy two 4-byte fields: floats for SizeF and PointF, ints for
    /// Size and Point.
    /// </summary>
    [SpecialName]
    internal static unsafe Gdiplus.SizeF* AssignSizeF(Gdiplus.SizeF* self, Gdiplus.SizeF* size)
    {
        *(float*)self = *(float*)size;
        *(float*)((byte*)self + 4) = *(float*)((byte*)size + 4);
        return self;
    }

    [SpecialName]
    internal static unsafe Gdiplus.Size* AssignSize(Gdiplus.Size* self, Gdiplus.Size* size)
    {
        *(int*)self = *(int*)size;
        *(int*)((byte*)self + 4) = *(int*)((byte*)size + 4);
        return self;
    }

    [SpecialName]
    internal static unsafe Gdiplus.PointF* AssignPointF(Gdiplus.PointF* self, Gdiplus.PointF* point)
    {
        *(float*)self = *(float*)point;
        *(float*)((byte*)self + 4) = *(float*)((byte*)point + 4);
        return self;
    }

    [SpecialName]
    internal static unsafe Gdiplus.Point* AssignPoint(Gdiplus.Point* self, Gdiplus.Point* point)
    {
        *(int*)self = *(int*)point;
        *(int*)((byte*)self + 4) = *(int*)((byte*)point + 4);
        return self;
    }

    /// <summary>
    /// The fields are laid out as x, y, width and height at offsets 0, 4, 8 and 12.
    /// </summary>
    internal static unsafe Gdiplus.Rect* SetRect(Gdiplus.Rect* self, int x, int y, int width, int height)
    {
        *(int*)self = x;
        *(int*)((byte*)self + 4) = y;
        *(int*)((byte*)self + 8) = width;
        *(int*)((byte*)self + 12) = height;
        return self;
    }

    /// <summary>
    /// Bits per pixel sit in bits 8 to 15 of the format code, so 0x2010 gives 0x20, which is 32.
    /// </summary>
    internal static uint GetBitsPerPixel(int pixfmt)
    {
        return (uint)((pixfmt >> 8) & 255);
    }

    /// <summary>
    /// Returns bit 16 of the format code as 0 or 1, so 0x10000 gives 1.
    /// </summary>
    internal static int IsIndexedPixelFormat(int pixfmt)
    {
        return (int)((uint)pixfmt >> 16) & 1;
    }

    /// <summary>
    /// Returns bit 18 of the format code as 0 or 1, so 0x40000 gives 1 and 0x10000 gives 0.
    /// </summary>
    internal static int HasAlphaPixelFormat(int pixfmt)
    {
        return (int)((uint)pixfmt >> 18) & 1;
    }

    /// <summary>
    /// Only failures are written to offset 8. Ok leaves the stored status alone, so the last error
    /// stays until another error replaces it.
    /// </summary>
    internal static unsafe Gdiplus.Status SetLastStatus(Gdiplus.Image* self, Gdiplus.Status status)
    {
        if (status != Gdiplus.Status.Ok)
        {
            *(int*)((byte*)self + 8) = (int)status;
            return status;
        }
        return Gdiplus.Status.Ok;
    }

    /// <summary>
    /// Clears the native pointer first, then GdipCloneStringFormat writes the clone into it, and
    /// the call's status is stored at offset 4.
    /// </summary>
    [SpecialName]
    internal static unsafe Gdiplus.StringFormat* AssignStringFormat(Gdiplus.StringFormat* self, Gdiplus.StringFormat* source)
    {
        *(int*)self = 0;
        *(int*)((byte*)self + 4) = (int)GdipCloneStringFormat(*(Gdiplus.GpStringFormat**)source, (Gdiplus.GpStringFormat**)self);
        return self;
    }

    internal static unsafe void SetNativePath(Gdiplus.GraphicsPath* self, Gdiplus.GpPath* nativePath)
    {
        *(Gdiplus.GpPath**)self = nativePath;
    }

    /// <summary>
    /// Same rule as SetLastStatus: only failures are recorded, here at offset 4 of the path.
    /// </summary>
    internal static unsafe Gdiplus.Status SetPathStatus(Gdiplus.GraphicsPath* self, Gdiplus.Status status)
    {
        if (status != Gdiplus.Status.Ok)
        {
            *(int*)((byte*)self + 4) = (int)status;
            return status;
        }
        return Gdiplus.Status.Ok;
    }

    /// <summary>
    /// Deletes only the native graphics object; the struct holding its pointer is not freed.
    /// </summary>
    internal static unsafe void DeleteGraphics(Gdiplus.Graphics* self)
    {
        GdipDeleteGraphics(*(Gdiplus.GpGraphics**)self);
    }

    /// <summary>
    /// A null image passes a null native image to GdipDrawImageI; otherwise the native pointer is
    /// read at image offset 4. A failure status is also stored at offset 4 of the graphics object,
    /// the same field SetGraphicsStatus writes.
    /// </summary>
    internal static unsafe Gdiplus.Status DrawImageAt(Gdiplus.Graphics* self, Gdiplus.Image* image, int x, int y)
    {
        Gdiplus.GpImage* value;
        if (image != null)
        {
            value = *(Gdiplus.GpImage**)((byte*)image + 4);
        }
        else
        {
            value = null;
        }
        Gdiplus.Status status = GdipDrawImageI(*(Gdiplus.GpGraphics**)self, value, x, y);
        if (status != Gdiplus.Status.Ok)
        {
            *(int*)((byte*)self + 4) = (int)status;
            return status;
        }
        return Gdiplus.Status.Ok;
    }

    internal static unsafe void SetNativeGraphics(Gdiplus.Graphics* self, Gdiplus.GpGraphics* graphics)
    {
        *(Gdiplus.GpGraphics**)self = graphics;
    }

    internal static unsafe Gdiplus.Status SetGraphicsStatus(Gdiplus.Graphics* self, Gdiplus.Status status)
    {
        if (status != Gdiplus.Status.Ok)
        {
            *(int*)((byte*)self + 4) = (int)status;
            return status;
        }
        return Gdiplus.Status.Ok;
    }
}

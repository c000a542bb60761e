/*
 * Low-level helpers for a set of DirectShow grabber and transform filters. They provide raw
 * pointer-range copies, a hand-managed vector of trace-listener pointers kept as three pointers
 * (first, last, end of storage), wide-to-multibyte conversion into a 128-byte inline buffer that
 * spills to the heap, a lazily created trace singleton, and accessors that read filter, pin,
 * sample and clock objects at fixed byte offsets. Vector growth runs from AppendListener through
 * ReserveVector and CalculateGrowth. A string conversion starts with AssignString and must end
 * with ReleaseString to free any heap buffer. Failures are raised as HRESULTs through AtlThrow,
 * and the create helpers delete their block if the in-place constructor throws.
 */
using System;
using System.Runtime.CompilerServices;
using BranoVio;

internal partial class Module1
{
    internal static unsafe IBaseFilter** CopyPointerRange(IBaseFilter** first, IBaseFilter** last, IBaseFilter** dest, std._Scalar_ptr_iterator_tag tag)
    {
        // The byte count is the element count times the pointer size, so three pointers copy 3 *
        // sizeof(IBaseFilter*) bytes. memmove tolerates overlapping ranges, and an empty range
        // copies nothing and returns dest unchanged.
        uint byteCount = (uint)((last - first) * sizeof(IBaseFilter*));
        memmove((void*)dest, (void*)first, byteCount);
        // Returns one past the last element written, so the caller can keep appending from there.
        return (IBaseFilter**)((byte*)dest + byteCount);
    }

    internal static unsafe void ConstructPointerAssign(IBaseFilter** target, IBaseFilter** value)
    {
        // A null target is skipped quietly, and value is read only when there is somewhere to
        // store it.
        if (target != null)
        {
            *target = *value;
        }
    }

    internal static unsafe IBaseFilter** EmptyFilterPointer(IBaseFilter** filter)
    {
        // Ignores its argument and always yields a null pointer.
        return null;
    }

    internal static unsafe IBaseFilter** CopyPointerRangeChecked(IBaseFilter** first, IBaseFilter** last, IBaseFilter** dest, FilterAllocator* allocator, IBaseFilter** unused, std._Scalar_ptr_iterator_tag tag)
    {
        // Same copy as CopyPointerRange; the allocator, unused pointer and tag play no part in it.
        uint byteCount = (uint)((last - first) * sizeof(IBaseFilter*));
        // memmove returns dest, so adding the byte count gives the end of the copied range.
        return (IBaseFilter**)((byte*)memmove((void*)dest, (void*)first, byteCount) + byteCount);
    }

    internal static unsafe void ConvertAnsiToWide(char* dest, int destLength, sbyte* source, int sourceLength)
    {
        // 3 = CP_THREAD_ACP
        MultiByteToWideChar(3u, 0u, source, sourceLength, dest, destLength);
    }

    internal static uint GetConversionCodePage()
    {
        // Matches the code page ConvertAnsiToWide and GetWideLengthFromAnsi pass to
        // MultiByteToWideChar.
        return 3u;
    }

    internal static unsafe int GetWideLengthFromAnsi(sbyte* source)
    {
        // With a source length of -1 the count includes the terminating null, so one is taken off.
        // For "abc" the call reports 4 and this returns 3.
        return MultiByteToWideChar(3u, 0u, source, -1, null, 0) - 1;
    }

    internal static unsafe void SafeCopyMemory(void* dest, uint destSize, void* source, uint count)
    {
        // 0 and 80 both count as success here. Each other listed code becomes an HRESULT raised
        // through AtlThrow.
        switch (memmove_s(dest, destSize, source, count))
        {
            case 0:
            case 80:
                return;
            case 12:
                // E_OUTOFMEMORY
                AtlThrow(-2147024882);
                break;
            case 22:
            case 34:
                // E_INVALIDARG
                AtlThrow(-2147024809);
                break;
            default:
                // E_FAIL
                AtlThrow(-2147467259);
                break;
        }
    }

    internal static unsafe char* FindWideSubstring(char* block, char* match)
    {
        // Returns a pointer to the first occurrence of match inside block, or whatever WcsStr
        // yields when there is none.
        return WcsStr(block, match);
    }

    internal static unsafe int GetWideStringLength(char* text)
    {
        // A null string counts as length zero rather than being dereferenced.
        if (text == null)
        {
            return 0;
        }
        char* end = text;
        // Walks to the terminating null. The pointer difference is a character count, not a byte
        // count.
        while (*end != '\0')
        {
            end++;
        }
        return (int)(end - text);
    }

    internal static unsafe _GUID* GetFormatTypeGuid(CMediaType* mediaType)
    {
        // Returns the address inside the media type object, not a copy, so writes through it
        // change the media type.
        return (_GUID*)((byte*)mediaType + 44);
    }

    internal static unsafe _GUID* GetSubtypePointer(CMediaType* mediaType)
    {
        // Points 16 bytes in, directly after the GUID at offset 0 that GetMajorTypeGuid returns,
        // because a GUID occupies 16 bytes.
        return (_GUID*)((byte*)mediaType + 16);
    }

    internal static unsafe int GetRectWidth(CRect* rect)
    {
        int* edges = (int*)rect;
        // Reads the rectangle as four ints: left, top, right, bottom. Right minus left gives the
        // width, so left 10 and right 110 give 100; an inverted rectangle gives a negative width.
        return edges[2] - edges[0];
    }

    internal static unsafe int GetRectHeight(CRect* rect)
    {
        int* edges = (int*)rect;
        // Bottom minus top, by the same layout as GetRectWidth.
        return edges[3] - edges[1];
    }

    internal static unsafe void WriteTraceLine(FileTraceListener* listener, char* content)
    {
        // A zero file handle means no file is open. The text still goes to WriteDebugString in that case.
        uint file = *(uint*)((byte*)listener + 4);
        if (file != 0u)
        {
            // Passing the text as an argument to "%ls", not as the format, keeps any percent signs
            // in it from being read as conversions.
            fixed (char* format = "%ls") fwprintf(file, format, content);
            // Flushing after each line makes the text reach the file at once instead of waiting in
            // the stream buffer.
            fflush((_iobuf*)file);
        }
        WriteDebugString(content);
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    internal static unsafe IFXTrace* GetTraceInstance()
    {
        // The single instance is created lazily on first use. The method is synchronized, so two
        // threads arriving at once get the same one.
        if (TraceInstance == null)
        {
            // A failed allocation leaves TraceInstance null, so the next call tries again.
            IFXTrace* trace = (IFXTrace*)New(16u);
            TraceInstance = trace != null ? ResetTraceState(trace) : null;
        }
        return TraceInstance;
    }

    internal static unsafe IFXTrace* ResetTraceState(IFXTrace* trace)
    {
        int* fields = (int*)trace;
        // Only the first three 32-bit fields of the block are cleared.
        fields[0] = 0;
        fields[1] = 0;
        fields[2] = 0;
        return trace;
    }

    internal static unsafe std.ListenerVector* InitEmptyVector(std.ListenerVector* vector)
    {
        IFXTraceListener*** fields = (IFXTraceListener***)vector;
        // All three pointers null is the empty state; size and capacity both work out to zero from
        // it.
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
        return vector;
    }

    internal static unsafe void ReleaseVector(std.ListenerVector* vector)
    {
        IFXTraceListener*** fields = (IFXTraceListener***)vector;
        // Storage exists only when first is non-null. Iterators are orphaned before the block is
        // deleted.
        if (fields[0] != null)
        {
            OrphanAll((std._Container_base0*)vector);
            delete((void*)fields[0]);
        }
        // The pointers are nulled even when nothing was freed, so a second release or a later size
        // query sees an empty vector.
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    internal static unsafe std.ListenerIterator* AssignFirstIterator(std.ListenerVector* vector, std.ListenerIterator* iterator)
    {
        *(IFXTraceListener***)iterator = ((IFXTraceListener***)vector)[0];
        return iterator;
    }

    internal static unsafe std.ListenerIterator* AssignLastIterator(std.ListenerVector* vector, std.ListenerIterator* iterator)
    {
        *(IFXTraceListener***)iterator = ((IFXTraceListener***)vector)[1];
        return iterator;
    }

    internal static unsafe uint GetVectorSize(std.ListenerVector* vector)
    {
        IFXTraceListener*** fields = (IFXTraceListener***)vector;
        // Size is last minus first in elements; an empty vector gives 0.
        return (uint)(fields[1] - fields[0]);
    }

    internal static unsafe IFXTraceListener** GetElementAt(std.ListenerVector* vector, uint position)
    {
        // No bounds check is made, so position must be below GetVectorSize.
        return ((IFXTraceListener***)vector)[0] + position;
    }

    internal static unsafe void AppendListener(std.ListenerVector* vector, IFXTraceListener** value)
    {
        IFXTraceListener*** fields = (IFXTraceListener***)vector;
        // When the value points into the vector's own storage, its index is kept first, because
        // growing in ReserveVector may move the block and leave the value pointer dangling.
        if (IsPointerInRange(vector, value))
        {
            long index = value - fields[0];
            // The vector is full when last has reached end of storage, and only then does it grow.
            if (fields[1] == fields[2])
            {
                ReserveVector(vector, 1u);
            }
            IFXTraceListener** slot = fields[1];
            if (slot != null)
            {
                *slot = *(fields[0] + index);
            }
            // Advancing last commits the new element and raises the size by one.
            fields[1]++;
        }
        else
        {
            // The value lies outside the vector, so growth cannot move it and it is read directly.
            if (fields[1] == fields[2])
            {
                ReserveVector(vector, 1u);
            }
            IFXTraceListener** slot = fields[1];
            if (slot != null)
            {
                *slot = *value;
            }
            fields[1]++;
        }
    }

    internal static unsafe ATL.CW2A* AssignString(ATL.CW2A* text, char* source)
    {
        *(sbyte**)text = (sbyte*)text + 4;
        ConvertWideToMultibyte(text, source, 3u);
        return text;
    }

    internal static unsafe void ReleaseString(ATL.CW2A* text)
    {
        sbyte* buffer = *(sbyte**)text;
        // Only a heap buffer is freed; the inline buffer lives inside the object itself.
        if (buffer != (sbyte*)text + 4)
        {
            Free((void*)buffer);
        }
    }

    internal static unsafe sbyte* GetStringBuffer(ATL.CW2A* text)
    {
        // Returns the converted bytes, or null if the source passed to AssignString was null.
        return *(sbyte**)text;
    }

    internal static unsafe std.ListenerIterator* ClearIterator(std.ListenerIterator* iterator)
    {
        *(IFXTraceListener***)iterator = null;
        return iterator;
    }

    internal static unsafe IFXTraceListener** GetIteratorTarget(std.ListenerIterator* iterator)
    {
        return *(IFXTraceListener***)iterator;
    }

    internal static unsafe bool IteratorsDiffer(std.ListenerConstIterator* left, std.ListenerConstIterator* right)
    {
        return *(IFXTraceListener***)left != *(IFXTraceListener***)right;
    }

    internal static unsafe void ClearRange(std.ListenerVector* vector, IFXTraceListener** first, IFXTraceListener** last)
    {
    }

    internal static unsafe bool IsPointerInRange(std.ListenerVector* vector, IFXTraceListener** pointer)
    {
        IFXTraceListener*** fields = (IFXTraceListener***)vector;
        // Half-open test: first is inside and last is not, so a pointer equal to last counts as
        // outside.
        return pointer < fields[1] && fields[0] <= pointer;
    }

    internal static unsafe void ReleaseVectorStorage(std.ListenerVector* vector)
    {
        IFXTraceListener*** fields = (IFXTraceListener***)vector;
        if (fields[0] != null)
        {
            // Same teardown as ReleaseVector: orphan, delete, then reset all three pointers.
            OrphanAll((std._Container_base0*)vector);
            delete((void*)fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    internal static unsafe void EraseRangeNoop(std.ListenerVector* vector, IFXTraceListener** first, IFXTraceListener** last)
    {
    }

    internal static unsafe std.ListenerVectorStorage* InitVectorWithAllocator(std.ListenerVectorStorage* vector, ListenerAllocator* allocator)
    {
        // The allocator is ignored; only the three storage fields are zeroed.
        int* fields = (int*)vector;
        fields[0] = 0;
        fields[1] = 0;
        fields[2] = 0;
        return vector;
    }

    internal static unsafe void DestroyEmptyBuffer(std.ListenerVectorStorage* vector)
    {
    }

    internal static unsafe ListenerAllocator* GetAllocatorSelf(ListenerAllocator* allocator)
    {
        return allocator;
    }

    internal static unsafe ListenerAllocator* AllocatorAssign(ListenerAllocator* allocator, ListenerAllocator* other)
    {
        // The allocator carries no state, so assignment does nothing and returns the left side.
        return allocator;
    }

    internal static unsafe void ConvertWideToMultibyte(ATL.CW2A* text, char* source, uint codePage)
    {
        // A null source leaves the buffer pointer null, and GetStringBuffer then returns null.
        if (source == null)
        {
            *(sbyte**)text = null;
            return;
        }
        // lstrlenW leaves out the terminator, so one is added to convert it as well.
        int charCount = lstrlenW(source) + 1;
        // The first guess allows 4 bytes per character. "abc" gives 4 characters and 16 bytes,
        // which fits within the 128-byte inline buffer.
        int byteCount = charCount * 4;
        ResizeFixedBuffer((sbyte**)text, byteCount, (sbyte*)text + 4, 128);
        if (WideCharToMultiByte(codePage, 0u, source, charCount, *(sbyte**)text, byteCount, null, null) != 0)
        {
            return;
        }
        // 122 = ERROR_INSUFFICIENT_BUFFER
        if (GetLastError() == 122u)
        {
            // When the guess was too small, a call with a null output asks for the exact byte
            // size, and the buffer is resized to it before the second try.
            byteCount = WideCharToMultiByte(codePage, 0u, source, charCount, null, 0, null, null);
            ResizeFixedBuffer((sbyte**)text, byteCount, (sbyte*)text + 4, 128);
            if (WideCharToMultiByte(codePage, 0u, source, charCount, *(sbyte**)text, byteCount, null, null) != 0)
            {
                return;
            }
        }
        // Any other failure, or a failed second attempt, is raised from GetLastError as an
        // HRESULT.
        ThrowLastWin32Error();
    }

    internal static unsafe std.ListenerIterator* InitIteratorAt(std.ListenerIterator* iterator, IFXTraceListener** target, std._Container_base0* container)
    {
        *(IFXTraceListener***)iterator = target;
        return iterator;
    }

    internal static unsafe std.ListenerIterator* AdvanceIterator(std.ListenerIterator* iterator)
    {
        (*(IFXTraceListener***)iterator)++;
        return iterator;
    }

    internal static unsafe std.ListenerConstIterator* ClearConstIterator(std.ListenerConstIterator* iterator)
    {
        *(IFXTraceListener***)iterator = null;
        return iterator;
    }

    internal static unsafe IFXTraceListener** GetConstIteratorTarget(std.ListenerConstIterator* iterator)
    {
        return *(IFXTraceListener***)iterator;
    }

    internal static unsafe bool ConstIteratorsEqual(std.ListenerConstIterator* left, std.ListenerConstIterator* right)
    {
        // Two iterators are equal when they hold the same element pointer.
        return *(IFXTraceListener***)left == *(IFXTraceListener***)right;
    }

    internal static unsafe uint GetVectorCapacity(std.ListenerVector* vector)
    {
        IFXTraceListener*** fields = (IFXTraceListener***)vector;
        // Capacity counts allocated slots, the gap between first and end of storage, and is never
        // below the size.
        return (uint)(fields[2] - fields[0]);
    }

    internal static unsafe uint GetMaxVectorSize(std.ListenerVector* vector)
    {
        // Fixed upper bound on element count that CalculateGrowth stays within.
        return 1073741823u;
    }

    internal static unsafe uint CalculateGrowth(std.ListenerVector* vector, uint count)
    {
        uint capacity = GetVectorCapacity(vector);
        uint half = capacity >> 1;
        // Normal growth adds half the current capacity, so 10 becomes 15. If adding that half
        // would pass the maximum, grown falls to 0 and the requested count is used instead.
        uint grown = 1073741823u - half < capacity ? 0u : capacity + half;
        // The result is never below the count asked for. From capacity 0 the half is 0, so a
        // request for 1 yields 1.
        if (grown < count)
        {
            grown = count;
        }
        return grown;
    }

    internal static unsafe void FreeAllocatedBlock(ListenerAllocator* allocator, IFXTraceListener** block, uint count)
    {
        // The element count is not needed to free the block.
        delete((void*)block);
    }

    internal static unsafe std.ListenerConstIterator* InitConstIteratorAt(std.ListenerConstIterator* iterator, IFXTraceListener** target, std._Container_base0* container)
    {
        *(IFXTraceListener***)iterator = target;
        return iterator;
    }

    internal static unsafe std.ListenerConstIterator* AdvanceConstIterator(std.ListenerConstIterator* iterator)
    {
        (*(IFXTraceListener***)iterator)++;
        return iterator;
    }

    internal static unsafe void ConstIteratorNoop(std.ListenerConstIterator* iterator, std.ListenerConstIterator* other)
    {
    }

    internal static unsafe IFXTraceListener** AllocateBlock(ListenerAllocator* allocator, uint count)
    {
        // The allocator argument is unused; AllocateListenerArray does the allocation.
        return AllocateListenerArray(count, null);
    }

    internal static unsafe uint GetAllocatorMaxSize(ListenerAllocator* allocator)
    {
        return 1073741823u;
    }

    internal static unsafe IFXTraceListener** ForwardPointer(IFXTraceListener** value)
    {
        return value;
    }

    internal static unsafe void ConstructElement(ListenerAllocator* allocator, IFXTraceListener** dest, IFXTraceListener** source)
    {
        // Same null-skipping copy as ConstructPointerAssign, for listener pointers.
        if (dest != null)
        {
            *dest = *source;
        }
    }

    internal static unsafe void ConstructElementSafe(ListenerAllocator* allocator, IFXTraceListener** dest, IFXTraceListener** source)
    {
        if (dest != null)
        {
            *dest = *source;
        }
    }

    internal static unsafe IFXTraceListener** CopyListenerRange(IFXTraceListener** first, IFXTraceListener** last, IFXTraceListener** dest)
    {
        // Byte-wise copy of listener pointers; overlap is allowed and an empty range copies
        // nothing.
        uint byteCount = (uint)((last - first) * sizeof(IFXTraceListener*));
        memmove((void*)dest, (void*)first, byteCount);
        return (IFXTraceListener**)((byte*)dest + byteCount);
    }

    internal static unsafe void FreeIfNotFixed(sbyte* buffer, sbyte* fixedBuffer, int fixedBufferLength)
    {
        // The fixed buffer belongs to its owner and is never passed to Free.
        if (buffer != fixedBuffer)
        {
            Free((void*)buffer);
        }
    }

    /// <summary>
    /// Does nothing: the elements are raw pointers with no per-element cleanup.
    /// </summary>
    internal static unsafe void DestroyRange(IFXTraceListener** first, IFXTraceListener** last, ListenerAllocator* allocator)
    {
    }

    internal static unsafe void ResizeFixedBuffer(sbyte** buffer, int length, sbyte* fixedBuffer, int fixedBufferLength)
    {
        // A null buffer slot, a negative length or a null fixed buffer raise E_INVALIDARG before
        // anything changes.
        if (buffer == null)
        {
            AtlThrow(-2147024809);
        }
        if (length < 0)
        {
            AtlThrow(-2147024809);
        }
        if (fixedBuffer == null)
        {
            AtlThrow(-2147024809);
        }
        sbyte* current = *buffer;
        // The current buffer is on the heap here.
        if (current != fixedBuffer)
        {
            if (length > fixedBufferLength)
            {
                // Still too big for the fixed buffer, so the heap block is resized in place;
                // _recalloc zero-fills any added bytes.
                sbyte* resized = (sbyte*)_recalloc((void*)current, (uint)length, 1u);
                if (resized == null)
                {
                    AtlThrow(-2147024882);
                }
                *buffer = resized;
            }
            else
            {
                // The request fits the fixed buffer again, so the heap block is released and the
                // fixed buffer is used.
                Free((void*)current);
                *buffer = fixedBuffer;
            }
        }
        else if (length > fixedBufferLength)
        {
            *buffer = (sbyte*)calloc((uint)length, 1u);
        }
        else
        {
            *buffer = fixedBuffer;
        }
        // Catches a failed calloc; the fixed-buffer paths are never null here, since null fixed
        // buffers were rejected above.
        if (*buffer == null)
        {
            AtlThrow(-2147024882);
        }
    }

    internal static unsafe IFXTraceListener** CopyRangeToPointer(std.ListenerVector* vector, IFXTraceListener** first, IFXTraceListener** last, IFXTraceListener** dest)
    {
        // Copy that returns the end of the destination range; the vector argument is not used.
        uint byteCount = (uint)((last - first) * sizeof(IFXTraceListener*));
        return (IFXTraceListener**)((byte*)memmove((void*)dest, (void*)first, byteCount) + byteCount);
    }

    internal static unsafe void ConstructAtPointer(ListenerAllocator* allocator, IFXTraceListener** target, IFXTraceListener** value)
    {
        // Skips a null target, as the other construct helpers do.
        if (target != null)
        {
            *target = *value;
        }
    }

    internal static unsafe IFXTraceListener** ForwardIterator(IFXTraceListener** argument)
    {
        return argument;
    }

    internal static unsafe void ConstructAtPointerSafe(ListenerAllocator* allocator, IFXTraceListener** target, IFXTraceListener** value)
    {
        if (target != null)
        {
            *target = *value;
        }
    }

    internal static unsafe IFXTraceListener** ReturnArgument(IFXTraceListener** argument)
    {
        return argument;
    }

    internal static unsafe std._Scalar_ptr_iterator_tag GetIteratorCategory(IFXTraceListener** first, IFXTraceListener** last)
    {
        // Returns the tag that picks the byte-wise copy overloads taking a
        // _Scalar_ptr_iterator_tag.
        return default(std._Scalar_ptr_iterator_tag);
    }

    internal static unsafe IFXTraceListener** CopyListenerRangeTagged(IFXTraceListener** first, IFXTraceListener** last, IFXTraceListener** dest, std._Scalar_ptr_iterator_tag tag)
    {
        // Plain memmove copy; the tag only selects this overload.
        uint byteCount = (uint)((last - first) * sizeof(IFXTraceListener*));
        memmove((void*)dest, (void*)first, byteCount);
        return (IFXTraceListener**)((byte*)dest + byteCount);
    }

    internal static unsafe void DestroyRangeTagged(IFXTraceListener** first, IFXTraceListener** last, ListenerAllocator* allocator, std._Scalar_ptr_iterator_tag tag)
    {
    }

    internal static unsafe IFXTraceListener** CopyRangeAllocated(IFXTraceListener** first, IFXTraceListener** last, IFXTraceListener** dest, ListenerAllocator* allocator)
    {
        // The allocator does not take part in the copy.
        uint byteCount = (uint)((last - first) * sizeof(IFXTraceListener*));
        return (IFXTraceListener**)((byte*)memmove((void*)dest, (void*)first, byteCount) + byteCount);
    }

    internal static unsafe void ConstructSlot(IFXTraceListener** target, IFXTraceListener** value)
    {
        if (target != null)
        {
            *target = *value;
        }
    }

    internal static unsafe IFXTraceListener** NullListenerPointer(IFXTraceListener** listener)
    {
        // Always null, whatever is passed.
        return null;
    }

    internal static unsafe IFXTraceListener** CopyRangeWithAllocator(IFXTraceListener** first, IFXTraceListener** last, IFXTraceListener** dest, ListenerAllocator* allocator, IFXTraceListener** unused, std._Scalar_ptr_iterator_tag tag)
    {
        // The allocator, unused pointer and tag are all ignored; this is the same memmove copy.
        uint byteCount = (uint)((last - first) * sizeof(IFXTraceListener*));
        return (IFXTraceListener**)((byte*)memmove((void*)dest, (void*)first, byteCount) + byteCount);
    }

    /// <summary>
    /// Converts GetLastError into an HRESULT and raises it through AtlThrow. It must run right after the
    /// failing call, before anything else can overwrite the last error.
    /// </summary>
    internal static void ThrowLastWin32Error()
    {
        uint error = GetLastError();
        uint hr;
        // Zero or values with the top bit set are passed through as they are.
        if ((int)error <= 0)
        {
            hr = error;
        }
        else
        {
            // Positive codes keep their low 16 bits and gain the prefix 0x80070000, so error 122
            // becomes 0x8007007A.
            hr = error & 65535u | 2147942400u;
        }
        AtlThrow((int)hr);
    }

    internal static unsafe int CreateDirectory(char* pathName, _SECURITY_ATTRIBUTES* securityAttributes)
    {
        return CreateDirectoryW(pathName, securityAttributes);
    }

    internal static unsafe CMyAudioGrabber* GetOwnerFilter(CMyAudioGrabberInPin* pin)
    {
        // The owning grabber pointer is read from offset 40 of the pin.
        return *(CMyAudioGrabber**)((byte*)pin + 40);
    }

    internal static unsafe void ReleaseInPlaceInputPin(CTransInPlaceInputPin* pin)
    {
        DestroyInputPinBase((CBaseInputPin*)pin);
    }

    internal static unsafe void ReleaseTransformInputPin(CTransformInputPin* pin)
    {
        DestroyInputPinBase((CBaseInputPin*)pin);
    }

    internal static unsafe int IsAudioGrabberStopped(CMyAudioGrabber* grabber)
    {
        // Returns 1 when the byte at offset 152 is zero, otherwise 0.
        return *((byte*)grabber + 152) == 0 ? 1 : 0;
    }

    internal static unsafe void InitStubLock(__EventingCriticalSectionStub* stub)
    {
    }

    internal static unsafe void ReleaseStubLock(__EventingCriticalSectionStub* stub)
    {
    }

    internal static unsafe CUnknown* CreateAudioGrabber(IUnknown* outerUnknown, int* hr)
    {
        // The 272 bytes must match the grabber object's size expected by the constructor ConstructAudioGrabber.
        CMyAudioGrabber* memory = (CMyAudioGrabber*)New(272u);
        CMyAudioGrabber* grabber = null;
        if (memory != null)
        {
            try
            {
                // The last argument, 0, is passed to the constructor as is.
                grabber = ConstructAudioGrabber(memory, outerUnknown, hr, 0);
            }
            catch
            {
                // The raw block is freed before rethrowing so that a throwing constructor leaks
                // nothing.
                delete((void*)memory);
                throw;
            }
        }
        // Both a failed New and a constructor that returns null end here. The error is written
        // only when the caller supplied hr.
        if (grabber == null && hr != null)
        {
            // E_OUTOFMEMORY
            *hr = -2147024882;
        }
        return (CUnknown*)grabber;
    }

    internal static unsafe void DestroyInPlaceFilter(CTransInPlaceFilter* filter)
    {
        DestroyTransformFilterBase((CTransformFilter*)filter);
    }

    internal static unsafe int QueryAudioGrabberInterface(CMyAudioGrabber* grabber, _GUID* riid, void** ppv)
    {
        if (ppv == null)
        {
            // E_POINTER
            return -2147467261;
        }
        // Only a non-null ppv is passed on to the base filter's lookup.
        return NonDelegatingQueryInterface((CBaseFilter*)grabber, riid, ppv);
    }

    internal static unsafe int SetAudioInputMediaType(CMyAudioGrabberInPin* pin, CMediaType* mediaType)
    {
        *(int*)((byte*)pin + 256) = 1;
        return SetInputPinMediaType((CTransformInputPin*)pin, mediaType);
    }

    internal static unsafe int GetInPlacePinMediaType(CTransInPlaceFilter* filter, int position, CMediaType* mediaType)
    {
        // E_UNEXPECTED
        return -2147418113;
    }

    internal static unsafe int CheckInPlaceTransform(CTransInPlaceFilter* filter, CMediaType* mediaTypeIn, CMediaType* mediaTypeOut)
    {
        // Returns 0 for any pair, accepting every input and output type.
        return 0;
    }

    internal static unsafe _AMOVIESETUP_FILTER* GetPinSetupInfo(CBaseFilter* filter)
    {
        // No setup data is provided.
        return null;
    }

    internal static unsafe int EnumerateInternalPins(CBasePin* pin, IPin** pins, uint* pinCount)
    {
        // E_NOTIMPL
        return -2147467263;
    }

    internal static unsafe CMediaSample** GetNextSamplePointer(CMediaSample* sample)
    {
        // Returns the address of the next-link field, which PushSample writes at the same offset
        // 28.
        return (CMediaSample**)((byte*)sample + 28);
    }

    internal static unsafe void PushSample(CBaseAllocator.CSampleList* list, CMediaSample* sample)
    {
        *(CMediaSample**)((byte*)sample + 28) = *(CMediaSample**)list;
        *(CMediaSample**)list = sample;
        *(int*)((byte*)list + 4) = *(int*)((byte*)list + 4) + 1;
    }

    internal static unsafe void LeaveCritSec(CCritSec* critSec)
    {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)critSec);
    }

    internal static unsafe void ReleaseAutoLock(CAutoLock* autoLock)
    {
        // Leaves the section that InitAutoLock stored at offset 0, so the two must be paired on
        // the same lock object.
        LeaveCriticalSection(*(_RTL_CRITICAL_SECTION**)autoLock);
    }

    internal static unsafe void EnterCritSec(CCritSec* critSec)
    {
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)critSec);
    }

    internal static unsafe CAutoLock* InitAutoLock(CAutoLock* autoLock, CCritSec* critSec)
    {
        *(CCritSec**)autoLock = critSec;
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)critSec);
        return autoLock;
    }

    internal static unsafe IPin* GetConnectedPin(CBasePin* pin)
    {
        // Offset 24 holds the connected peer pin, or null when there is none.
        return *(IPin**)((byte*)pin + 24);
    }

    internal static unsafe long GetRefTimeValue(CRefTime* time)
    {
        // Reads the 64-bit time held at the start of the object.
        return *(long*)time;
    }

    internal static unsafe long GetPinTimestamp(CBasePin* pin)
    {
        return *(long*)((byte*)pin + 128);
    }

    internal static unsafe IMemAllocator* GetInputAllocator(CTransInPlaceInputPin* pin)
    {
        return *(IMemAllocator**)((byte*)pin + 156);
    }

    internal static unsafe CTransInPlaceInputPin* GetInPlaceInputPin(CTransInPlaceFilter* filter)
    {
        return *(CTransInPlaceInputPin**)((byte*)filter + 140);
    }

    internal static unsafe IMemAllocator* GetOutputAllocator(CTransInPlaceOutputPin* pin)
    {
        return *(IMemAllocator**)((byte*)pin + 152);
    }

    internal static unsafe CTransInPlaceOutputPin* GetInPlaceOutputPin(CTransInPlaceFilter* filter)
    {
        return *(CTransInPlaceOutputPin**)((byte*)filter + 144);
    }

    internal static unsafe int IsPinConnected(CBasePin* pin)
    {
        // Returns 1 when the peer pointer at offset 24 is non-null, so it agrees with
        // GetConnectedPin.
        return *(void**)((byte*)pin + 24) == null ? 0 : 1;
    }

    internal static unsafe tagAM_SAMPLE2_PROPERTIES* GetSampleProperties(CBaseInputPin* pin)
    {
        return (tagAM_SAMPLE2_PROPERTIES*)((byte*)pin + 168);
    }

    internal static unsafe _GUID* GetMajorTypeGuid(CMediaType* mediaType)
    {
        // The major type GUID sits at offset 0 of the media type.
        return (_GUID*)mediaType;
    }

    internal static unsafe void SetClockBaseTime(MyClock* clock, long sampleTime)
    {
        *(long*)((byte*)clock + 96) = sampleTime;
        *(int*)((byte*)clock + 104) = (int)timeGetTime();
    }

    internal static unsafe long GetClockTime(MyClock* clock)
    {
        int startTicks = *(int*)((byte*)clock + 104);
        // A zero tick means SetClockBaseTime has not run yet, so the clock reads 0.
        if (startTicks == 0)
        {
            return 0L;
        }
        // Elapsed milliseconds times 10000 become 100-nanosecond units added to the base. A tick
        // of 1000 read at 1500 gives 5,000,000 plus the base. The uint cast keeps the difference
        // right when the tick counter wraps between the two readings.
        return (uint)((int)timeGetTime() - startTicks) * 10000L + *(long*)((byte*)clock + 96);
    }

    internal static unsafe CMyGrabber* GetGrabberOwner(CMyGrabberInPin* pin)
    {
        return *(CMyGrabber**)((byte*)pin + 40);
    }

    internal static unsafe int IsGrabberStopped(CMyGrabber* grabber)
    {
        return *((byte*)grabber + 152) == 0 ? 1 : 0;
    }

    internal static unsafe CUnknown* CreateGrabber(IUnknown* outerUnknown, int* hr)
    {
        // The same create pattern as CreateAudioGrabber, with a 240-byte block.
        CMyGrabber* memory = (CMyGrabber*)New(240u);
        CMyGrabber* grabber = null;
        if (memory != null)
        {
            try
            {
                grabber = ConstructGrabber(memory, outerUnknown, hr, 0);
            }
            catch
            {
                // Frees the block before rethrowing a constructor exception.
                delete((void*)memory);
                throw;
            }
        }
        // Reports E_OUTOFMEMORY through hr only when hr is non-null.
        if (grabber == null && hr != null)
        {
            // E_OUTOFMEMORY
            *hr = -2147024882;
        }
        return (CUnknown*)grabber;
    }

    internal static unsafe int QueryGrabberInterface(CMyGrabber* grabber, _GUID* riid, void** ppv)
    {
        if (ppv == null)
        {
            // E_POINTER
            return -2147467261;
        }
        return NonDelegatingQueryInterface((CBaseFilter*)grabber, riid, ppv);
    }

    internal static unsafe int SetGrabberQuality(CMyGrabber* grabber, tagQuality quality)
    {
        // Delegates to the transform filter's quality handling.
        return AlterQuality((CTransformFilter*)grabber, quality);
    }

    internal static unsafe int SetGrabberInputMediaType(CMyGrabberInPin* pin, CMediaType* mediaType)
    {
        *(int*)((byte*)pin + 256) = 1;
        return SetInputPinMediaType((CTransformInputPin*)pin, mediaType);
    }

    internal static unsafe void ReleaseClock(MyClock* clock)
    {
        ReleaseBaseClock((CBaseReferenceClock*)clock);
    }

    internal static unsafe CMyTransformFilter* CreateTransformFilter(int* hr)
    {
        CMyTransformFilter* memory = (CMyTransformFilter*)New(256u);
        CMyTransformFilter* filter = null;
        if (memory != null)
        {
            try
            {
                // Unlike the grabber creators, this leaves hr as the constructor set it when the
                // result is null.
                filter = ConstructTransformFilter(memory, 0, hr);
            }
            catch
            {
                delete((void*)memory);
                throw;
            }
        }
        return filter;
    }

    internal static unsafe CMediaType* GetTransformInputMediaType(CTransformInputPin* pin)
    {
        // Returns the address of the media type held inside the pin at offset 52.
        return (CMediaType*)((byte*)pin + 52);
    }

    internal static unsafe uint GetBufferCallbackMode(SoundGrabberCB* callback)
    {
        return 2u;
    }

    internal static unsafe uint GetSampleCallbackMode(SoundGrabberCB* callback)
    {
        return 1u;
    }

    internal static unsafe ISampleGrabberCB* ToSampleGrabberCallback(ISampleGrabberCB* callback)
    {
        return callback;
    }

    internal static unsafe int OnSampleCallback(SoundGrabberCB* callback, double sampleTime, IMediaSample* sample)
    {
        // Per-sample callbacks do nothing and report 0.
        return 0;
    }

    internal static unsafe int ComputeBufferVolume(SoundGrabberCB* callback, double sampleTime, byte* buffer, int bufferSize)
    {
        int peak = 0;
        // The buffer size divided by the int at offset 12 of the callback gives the number of
        // units scanned. Fewer than 128 leaves the stored level at 0.
        int sampleCount = bufferSize / *(int*)((byte*)callback + 12);
        if (sampleCount >= 128)
        {
            short* samples = (short*)buffer;
            int windowSum = 0;
            for (int i = 0; i < 128; i++)
            {
                // Sums the absolute values of the first 128 16-bit samples to seed the window.
                windowSum += Math.Abs((int)samples[i]);
            }
            peak = windowSum;
            for (int i = 128; i < sampleCount; i++)
            {
                // Slides the window one sample at a time, adding the newest magnitude and dropping
                // the one 128 positions back.
                windowSum += Math.Abs((int)samples[i]) - Math.Abs((int)samples[i - 128]);
                if (windowSum > peak)
                {
                    peak = windowSum;
                }
            }
            // The largest window sum divided by 128 is the mean magnitude of the loudest stretch;
            // steady magnitude 1000 gives 1000.
            peak = peak / 128;
        }
        *(int*)((byte*)callback + 4) = peak;
        return 0;
    }

    internal static unsafe AudioVolume* InitAudioVolume(AudioVolume* volume, long start, long end, double value, bool flag)
    {
        *(long*)volume = start;
        *(long*)((byte*)volume + 8) = end;
        *(double*)((byte*)volume + 16) = value;
        *(bool*)((byte*)volume + 24) = flag;
        return volume;
    }

    internal static unsafe void SetTransformEnabled(CMyTransformFilter* filter, bool enabled)
    {
        *(bool*)((byte*)filter + 244) = enabled;
    }

    internal static unsafe void SetFrameProcessor(CMyTransformFilter* filter, IFrameProcessor* frameProcessor)
    {
        *(IFrameProcessor**)((byte*)filter + 236) = frameProcessor;
    }
}

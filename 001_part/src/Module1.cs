using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Media.Imaging;
using a;
using b;
using epc;
using epc.c.__l2;
using epc.d.__l2;
using epc.e.__l2;
using epc.f.__l2;
using msclr.interop.details;
using std;

internal partial class Module1
{
	/// <summary>
	/// Pinned startup progress marker: FixedAddressValueType keeps this static at one address for
	/// its whole lifetime. ResetVtablesProgress writes Progress.NotStarted back into it.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress vtablesProgress;

	/// <summary>
	/// The first OnDomainUnload call sets this to 1 with Interlocked.Exchange. Any later call sees
	/// the old value 1 and skips the unload work, so that work runs at most once until
	/// ResetUnloadStarted clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int unloadStarted;

	/// <summary>
	/// Progress marker kept at a fixed address; ResetNativeProgress returns it to
	/// Progress.NotStarted.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress nativeProgress;

	/// <summary>
	/// While this is 0, OnDomainUnload does nothing at all. ResetDomainInitialized sets it back to
	/// 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int domainInitialized;

	/// <summary>
	/// Progress marker for per-domain setup; ResetPerAppDomainProgress returns it to
	/// Progress.NotStarted.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress perAppDomainProgress;

	/// <summary>
	/// Flag cleared by ResetIsDefaultDomain; no method here sets it to true.
	/// </summary>
	[FixedAddressValueType]
	internal static bool isDefaultDomain;

	/// <summary>
	/// Progress marker for per-process setup; ResetPerProcessProgress returns it to
	/// Progress.NotStarted.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress perProcessProgress;

	/// <summary>
	/// Win32 pointer decoding. Both ends of an exit list are stored encoded, so _atexit_helper must
	/// decode them before any pointer arithmetic and encode them again before storing.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public static extern unsafe void* DecodePointer(void* _Ptr);

	/// <summary>
	/// Encoded pointer one past the last registered callback in the per-domain exit list.
	/// _initatexit_app_domain sets it equal to the begin pointer, which marks the list as empty.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Win32 pointer encoding. Every value written to the exit-list begin and end fields here goes
	/// through it, and DecodePointer must undo it before the value is used.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* EncodePointer(void* _Ptr);

	/// <summary>
	/// Raw value of the GCHandle that refers to the lock object; null means no handle is recorded.
	/// GetLockHandle rebuilds a GCHandle from it, and SetLockObject clears it before passing the
	/// new object to bed.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* lockHandle;

	/// <summary>
	/// Count of InitializeLock calls not yet matched by TerminateLock. AddLockRef resets it to 0
	/// when it creates a fresh lock object, and ReleaseLockRef calls bef when it falls back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Capacity of the per-domain exit list, counted in 4-byte entries rather than bytes. It starts
	/// at 32 because 128 bytes are allocated, and _atexit_helper raises it each time it resizes the
	/// block.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Encoded pointer to the first entry of the per-domain exit list. The block behind it comes
	/// from Marshal.AllocHGlobal and is resized with Marshal.ReAllocHGlobal, so it must never be
	/// freed with the native delete functions.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Native array release. Each owned byte array in this class goes back through it, for example
	/// in BufferDestroy, BufferReset, BufferMoveAssign and MarshalBufferDestroy.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DeleteArray(void* block);

	/// <summary>
	/// Native array allocation. MarshalBufferInit stores its result directly, and
	/// MarshalBufferDestroy frees that result with DeleteArray.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* NewArray(uint size);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RaiseRangeError(sbyte* message);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __CxxUnregisterExceptionObject(void* storage, int rethrow);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxDetectRethrow(void* exceptionPointers);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxExceptionFilter(void* exceptionPointers, void* type, int flags, void* copy);

	/// <summary>
	/// Native photo processing entry point with an int status result. The wrappers in this class
	/// either return that status unchanged or discard it, as CalcStatistics does.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_renewPpara(RESOURCE_INFO* resourceInfo, RESOURCE_CONFIG* resourceConfig, P_PARAM* pParam);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_getPpara(B_PARAM* bParam, U_PARAM* uParam, P_PARAM* pParam);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_initEnhanceSharpness(B_PARAM* bParam, E_PARAM* eParam, void** buffer);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_enhance(B_PARAM* bParam, E_PARAM* eParam, void* source, void* destination);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_initEnhance(B_PARAM* bParam, P_PARAM* pParam, M_PARAM* mParam, E_PARAM* eParam);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_deleteEnhance(E_PARAM* eParam);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_getMpara(B_PARAM* bParam, P_PARAM* pParam, U_PARAM* uParam, S_PARAM* sParam, M_PARAM* mParam);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_getUpara(B_PARAM* bParam, U_PARAM* uParam);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_initUpara(U_PARAM* uParam);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_calcStatistics(B_PARAM* bParam, P_PARAM* pParam, H_PARAM* hParam, S_PARAM* sParam);

	/// <summary>
	/// Processes the caller's source buffer, lines rows at a time, against the parameter blocks
	/// passed in. The status comes back unchanged to the caller.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_doSamp(B_PARAM* bParam, P_PARAM* pParam, H_PARAM* hParam, void* source, int lines);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_initSamp(B_PARAM* bParam, P_PARAM* pParam, H_PARAM* hParam);

	/// <summary>
	/// Native release for an H_PARAM block. DeleteSampParam calls it before the block's own 4 bytes
	/// are freed.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int photo_create_deleteSamp(H_PARAM* hParam);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __std_type_info_compare(__std_type_info_data* left, __std_type_info_data* right);

	/// <summary>
	/// Sized delete. Callers pass the exact byte size of the object being freed: 4 for an H_PARAM,
	/// 2340 for an E_PARAM, 456 for a jpeg_decompress_struct and 8 for a TiffEncoder.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* block, uint size);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	/// <summary>
	/// Raw allocator behind Allocate. A null result is treated there as a fatal failure through
	/// _invalid_parameter_noinfo_noreturn.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* @new(uint size);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ThrowBadArrayLength();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ExceptionPtrCopy(void* destination, void* source);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ExceptionPtrDestroy(void* exceptionPtr);

	/// <summary>
	/// The native runtime destroys the exception_ptr. Nothing is tracked on the managed side.
	/// </summary>
	internal unsafe static void DestroyExceptionPtr(exception_ptr* self)
	{
		__ExceptionPtrDestroy(self);
	}

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DeleteArray(void* block, uint size);

	/// <summary>
	/// Copies _Rhs into self through the native runtime and returns self, so assignments can be
	/// chained.
	/// </summary>
	[SpecialName]
	internal unsafe static exception_ptr* AssignExceptionPtr(exception_ptr* self, exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy(self, _Rhs);
		return self;
	}

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* block);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_destroy(__std_exception_data* data);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_copy(__std_exception_data* source, __std_exception_data* destination);

	/// <summary>
	/// All range copies in this class go through memmove. Overlapping source and destination ranges
	/// therefore copy correctly in either direction.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* memmove(void* destination, void* source, uint count);

	/// <summary>
	/// HDR_ entry points take the parameter block first and return an int status. Init receives
	/// source and destination image info, and Samp and Correct work on caller-owned buffers of
	/// width by height.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int HDR_Clear(_HDR_PARAM* hdrParam);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int HDR_Correct(_HDR_PARAM* hdrParam, int width, int height, _HDR_IMGINFO* imageInfo, void* source, void* destination);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int HDR_CalcParam(_HDR_PARAM* hdrParam);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int HDR_Samp(_HDR_PARAM* hdrParam, int width, int height, _HDR_IMGINFO* imageInfo, void* source, byte flag);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int HDR_Init(_HDR_PARAM* hdrParam, _HDR_IMGINFO* sourceInfo, _HDR_IMGINFO* destinationInfo);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int WideCharToMultiByte(uint codePage, uint flags, char* wideText, int wideLength, sbyte* multiByteText, int multiByteLength, sbyte* defaultChar, int* usedDefaultChar);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void RaiseLengthError(sbyte* message);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int _wfopen_s(_iobuf** file, char* fileName, char* mode);

	/// <summary>
	/// libjpeg setup call. The version and structure size arguments let the library check that the
	/// caller's struct matches the layout it was built with.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void jpeg_CreateDecompress(jpeg_decompress_struct* cinfo, int version, uint structSize);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe jpeg_error_mgr* jpeg_std_error(jpeg_error_mgr* err);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void jpeg_destroy_decompress(jpeg_decompress_struct* cinfo);

	/// <summary>
	/// libjpeg fills at most maxLines rows through the scanline pointer array and returns the
	/// number of rows actually read.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe uint jpeg_read_scanlines(jpeg_decompress_struct* cinfo, byte** scanlines, uint maxLines);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe byte jpeg_start_decompress(jpeg_decompress_struct* cinfo);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int jpeg_read_header(jpeg_decompress_struct* cinfo, byte requireImage);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void jpeg_stdio_src(jpeg_decompress_struct* cinfo, _iobuf* infile);

	/// <summary>
	/// libtiff scanline read. It returns 1 on success and -1 on error, so callers must test the
	/// result rather than assume the buffer was filled.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int TIFFReadScanline(tiff* tif, void* buffer, uint row, ushort sample);

	/// <summary>
	/// libtiff open with a wide-character path. It returns null when the file cannot be opened.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe tiff* TIFFOpenW(char* name, sbyte* mode);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int* _errno();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int TIFFWriteScanline(tiff* tif, void* buffer, uint row, ushort sample);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int InvokeNative(ln* target, sbyte* first, sbyte* second);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _getFiberPtrId();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint milliseconds);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	/// <summary>
	/// Placement form of new: it allocates nothing and returns _Where, so the caller constructs
	/// into storage it already owns.
	/// </summary>
	internal unsafe static void* @new(uint _Size, void* _Where)
	{
		return _Where;
	}

	/// <summary>
	/// Empty hook. The base0 container keeps no iterator bookkeeping, so orphaning iterators has
	/// nothing to update.
	/// </summary>
	internal unsafe static void OrphanAllContainer0(_Container_base0* self)
	{
	}

	/// <summary>
	/// Empty hook: with no bookkeeping, swapping two base0 containers has no extra state to
	/// exchange.
	/// </summary>
	internal unsafe static void SwapContainer0(_Container_base0* self, _Container_base0* other)
	{
	}

	/// <summary>
	/// Empty hook: a base0 iterator records no parent, so adopting one leaves it unchanged.
	/// </summary>
	internal unsafe static void AdoptIterator0(_Iterator_base0* self, void* parent)
	{
	}

	/// <summary>
	/// Zeroes both 4-byte words of the proxy so it starts with no container and no iterator chain.
	/// </summary>
	internal unsafe static _Container_proxy* InitContainerProxy(_Container_proxy* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	/// <summary>
	/// Only the first word is zeroed, which leaves the container with no proxy attached.
	/// </summary>
	internal unsafe static _Container_base12* InitContainerBase12(_Container_base12* self)
	{
		*(int*)self = 0;
		return self;
	}

	/// <summary>
	/// Copy-construct form: other is not read, and self's first word is reset to 0, so the copy
	/// never shares other's proxy.
	/// </summary>
	[SpecialName]
	internal unsafe static _Container_base12* InitContainerBase12(_Container_base12* self, _Container_base12* other)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static void OrphanAllContainer12(_Container_base12* self)
	{
	}

	/// <summary>
	/// Zeroes both words of the iterator, giving it no proxy and no next link.
	/// </summary>
	internal unsafe static _Iterator_base12* InitIteratorBase12(_Iterator_base12* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	internal unsafe static void DestroyIteratorBase12(_Iterator_base12* self)
	{
	}

	/// <summary>
	/// Copies the parent's first word into the iterator only when a parent is given. With a null
	/// parent the iterator keeps its previous first word.
	/// </summary>
	internal unsafe static void AdoptIterator12(_Iterator_base12* self, _Container_base12* _Parent)
	{
		if (_Parent != null)
		{
			*(int*)self = *(int*)_Parent;
		}
	}

	internal unsafe static void DestroyContainerBase12(_Container_base12* self)
	{
	}

	/// <summary>
	/// Allocates _Count elements of _Sz bytes each. It returns null for zero elements and stops
	/// through the native error routines on overflow or when the heap returns null. Any block it
	/// returns must later be passed to Deallocate with the same count and size.
	/// </summary>
	internal unsafe static void* Allocate(uint _Count, uint _Sz, [MarshalAs(UnmanagedType.U1)] bool _Try_aligned_allocation)
	{
		// Zero elements gives null without touching the heap.
		if (_Count == 0)
		{
			return null;
		}
		// Division avoids computing the product before the check. For 0x40000000 elements of 4
		// bytes, uint.MaxValue / 4 is 1073741823, which is less than the count, so the
		// multiplication that would wrap to 0 never runs.
		if (uint.MaxValue / _Sz < _Count)
		{
			ThrowBadArrayLength();
		}
		uint num = _Count * _Sz;
		void* ptr;
		// Blocks of 4096 bytes or more take the over-allocate-and-align path when asked to. Every
		// call in this class passes true, so in practice the byte total alone decides which path
		// is taken.
		if (_Try_aligned_allocation && num >= 4096)
		{
			// The 35 extra bytes allow rounding up to a 32-byte boundary while still keeping at
			// least 4 bytes in front for the raw address. If adding them wraps the total, the
			// request is rejected.
			uint num2 = num + 35;
			if (num2 <= num)
			{
				ThrowBadArrayLength();
			}
			uint num3 = (uint)@new(num2);
			if (num3 == 0)
			{
				_invalid_parameter_noinfo_noreturn();
			}
			// Example: a raw block at 0x1004 gives 0x1004 + 35 = 0x1027, masked down to 0x1020.
			// The returned block therefore starts 28 bytes in, and the raw address 0x1004 is
			// stored at 0x101C. Rounding raw + 35 down always leaves a gap of 4 to 35 bytes.
			ptr = (void*)((num3 + 35) & 0xFFFFFFE0u);
			*((uint*)ptr - 1) = num3;
		}
		else
		{
			// Small blocks come straight from @new, with no header and no alignment beyond what
			// @new gives.
			ptr = @new(num);
			if (ptr == null)
			{
				_invalid_parameter_noinfo_noreturn();
			}
		}
		return ptr;
	}

	/// <summary>
	/// Releases a block from Allocate. It must receive the same count and size, because the byte
	/// total alone tells it whether a hidden raw address sits in front of the block. A total of
	/// 4096 bytes or more means the aligned layout is expected.
	/// </summary>
	internal unsafe static void Deallocate(void* _Ptr, uint _Count, uint _Sz)
	{
		// Repeats Allocate's overflow test so the product below cannot wrap and pick the wrong
		// layout.
		if (_Count > uint.MaxValue / _Sz)
		{
			_invalid_parameter_noinfo_noreturn();
		}
		if (_Count * _Sz >= 4096)
		{
			// An aligned block must sit on a 32-byte boundary. Any other address cannot have come
			// from the aligned path.
			if (((uint)_Ptr & 0x1F) != 0)
			{
				_invalid_parameter_noinfo_noreturn();
			}
			// Reads the raw address that Allocate stored in the 4 bytes just below the block; it
			// must lie below the block itself.
			uint num = *((uint*)_Ptr - 1);
			if (!(num < (uint)_Ptr))
			{
				_invalid_parameter_noinfo_noreturn();
			}
			uint num2 = (uint)((byte*)_Ptr - num);
			// The gap between raw and aligned addresses must be between 4 and 35 bytes, the only
			// range Allocate's rounding can produce. For example, 0x1020 - 0x1004 = 28 passes.
			if (4 > num2)
			{
				_invalid_parameter_noinfo_noreturn();
			}
			if (num2 > 35)
			{
				_invalid_parameter_noinfo_noreturn();
			}
			// The raw address is what @new returned, so it is the one delete must receive.
			_Ptr = (void*)num;
		}
		delete(_Ptr);
	}

	/// <summary>
	/// Assignment that copies nothing and returns self for chaining.
	/// </summary>
	[SpecialName]
	internal unsafe static ay* AssignAy(ay* self, ay* other)
	{
		return self;
	}

	internal unsafe static void StoreCounter(uint* _Counter, uint _Value)
	{
		*_Counter = _Value;
	}

	/// <summary>
	/// The comparable type data starts 4 bytes into each type_info. The two are equal when the
	/// native compare returns 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool TypeInfoEquals(type_info* self, type_info* _Other)
	{
		return __std_type_info_compare((__std_type_info_data*)((nint)self + 4), (__std_type_info_data*)((nint)_Other + 4)) == 0;
	}

	/// <summary>
	/// No deleter lookup is done: the result is null whatever type is asked for.
	/// </summary>
	internal unsafe static void* GetDeleter(_Ref_count_base* self, type_info* type)
	{
		return null;
	}

	internal unsafe static void NoOpPair(void* first, void* second)
	{
	}

	/// <summary>
	/// The native side releases what it attached to the block first, then the 4-byte block itself
	/// is freed. Freeing first would hand released memory to photo_create_deleteSamp. The native
	/// status is returned.
	/// </summary>
	internal unsafe static int DeleteSampParam(bb* self, H_PARAM* pHParam)
	{
		int result = photo_create_deleteSamp(pHParam);
		delete(pHParam, 4u);
		return result;
	}

	/// <summary>
	/// Same release order as the overload above, for callers that have no owner pointer.
	/// </summary>
	internal unsafe static int DeleteSampParam(H_PARAM* pHParam)
	{
		int result = photo_create_deleteSamp(pHParam);
		delete(pHParam, 4u);
		return result;
	}

	/// <summary>
	/// Works on the Apf object at fixed byte offsets: the block at 0, the block at 88, the H_PARAM
	/// pointer stored in the word at 1248, and the block at 1256. It then calls ws on the address
	/// at offset 1248, and the status from photo_create_calcStatistics is discarded.
	/// </summary>
	internal unsafe static void CalcStatistics(Apf* self)
	{
		Apf* ptr = (Apf*)((nint)self + 1248);
		photo_create_calcStatistics((B_PARAM*)self, (P_PARAM*)((nint)self + 88), *(H_PARAM**)ptr, (S_PARAM*)((nint)self + 1256));
		ws((bo*)ptr);
	}

	/// <summary>
	/// Native teardown runs before the 2340-byte E_PARAM block is freed, so the native side never
	/// touches freed memory. The native status is returned.
	/// </summary>
	internal unsafe static int DeleteEnhanceParam(bd* self, E_PARAM* pEParam)
	{
		int result = photo_create_deleteEnhance(pEParam);
		delete(pEParam, 2340u);
		return result;
	}

	/// <summary>
	/// Same release order as the overload above, for callers that have no owner pointer.
	/// </summary>
	internal unsafe static int DeleteEnhanceParam(E_PARAM* pEParam)
	{
		int result = photo_create_deleteEnhance(pEParam);
		delete(pEParam, 2340u);
		return result;
	}

	/// <summary>
	/// Calls wq on the member at byte offset 4912 of the Apf object.
	/// </summary>
	internal unsafe static void ReleaseEnhance(Apf* self)
	{
		wq((bn*)((nint)self + 4912));
	}

	internal unsafe static void DestroyDequeIterator(bf* self)
	{
	}

	internal unsafe static void DestroyDequeIteratorBase(bh* self)
	{
	}

	/// <summary>
	/// Clamps nLevel into 0 to 9 and stores it in the word at offset 4 of pUParam; self is not
	/// read. For example, -3 is stored as 0, 12 as 9 and 5 as 5.
	/// </summary>
	internal unsafe static void SetLevel(Apf* self, U_PARAM* pUParam, int nLevel)
	{
		if (nLevel < 0)
		{
			*(int*)((nint)pUParam + 4) = 0;
		}
		else if (nLevel > 9)
		{
			*(int*)((nint)pUParam + 4) = 9;
		}
		else
		{
			*(int*)((nint)pUParam + 4) = nLevel;
		}
	}

	/// <summary>
	/// Returns the first word, the start of the byte storage, or null when nothing is allocated.
	/// </summary>
	internal unsafe static sbyte* CharVectorData(bj* self)
	{
		return *(sbyte**)self;
	}

	/// <summary>
	/// Destruction is just CharVectorTidy, which frees the storage and zeroes all three words.
	/// </summary>
	internal unsafe static void CharVectorDestroy(bj* self)
	{
		CharVectorTidy(self);
	}

	internal unsafe static void** PtrVectorData(bg* self)
	{
		return *(void***)self;
	}

	/// <summary>
	/// Element count is (last - first) &gt;&gt; 2 because each element is a 4-byte pointer. For
	/// example, first 0x1000 and last 0x1010 give 16 bytes, which is 4 elements.
	/// </summary>
	internal unsafe static uint PtrVectorSize(bg* self)
	{
		return ((uint)(*(int*)((nint)self + 4) - *(int*)self)) >> 2;
	}

	/// <summary>
	/// Copies the first-element pointer into the caller's iterator and returns that iterator.
	/// </summary>
	internal unsafe static v* PtrVectorBegin(bg* self, v* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	internal unsafe static void PtrVectorDestroy(bg* self)
	{
		PtrVectorTidy(self);
	}

	/// <summary>
	/// The insertion itself is done by aew, which also fills result. This wrapper just returns
	/// result.
	/// </summary>
	internal unsafe static v* PtrVectorInsert(bg* self, v* result, r _Where, void** _Val)
	{
		aew(self, result, _Where, _Val);
		return result;
	}

	/// <summary>
	/// Move assignment. The self check matters: without it, PtrVectorTidy would free the storage
	/// that is about to be taken over. After the copy, _Right's three words are zeroed, so
	/// destroying _Right cannot free the moved block.
	/// </summary>
	internal unsafe static bg* PtrVectorMoveAssign(bg* self, bg* _Right)
	{
		if (self != _Right)
		{
			PtrVectorTidy(self);
			*(int*)self = *(int*)_Right;
			*(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
			*(int*)((nint)self + 8) = *(int*)((nint)_Right + 8);
			*(int*)_Right = 0;
			*(int*)((nint)_Right + 4) = 0;
			*(int*)((nint)_Right + 8) = 0;
		}
		return self;
	}

	/// <summary>
	/// Move construction: self is taken to hold nothing yet, so there is no tidy step. _Right is
	/// emptied so only one object owns the block.
	/// </summary>
	internal unsafe static bg* PtrVectorMoveConstruct(bg* self, bg* _Right)
	{
		*(int*)self = *(int*)_Right;
		*(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)self + 8) = *(int*)((nint)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((nint)_Right + 4) = 0;
		*(int*)((nint)_Right + 8) = 0;
		return self;
	}

	/// <summary>
	/// An empty vector has all three pointer words zero. The Tidy methods treat a zero first word
	/// as nothing to free.
	/// </summary>
	internal unsafe static bg* PtrVectorInit(bg* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	/// <summary>
	/// The element count is kept in the word at offset 16. DequeEmpty and DequeResize read the same
	/// word.
	/// </summary>
	internal unsafe static uint DequeSize(bm* self)
	{
		return (uint)*(int*)((nint)self + 16);
	}

	/// <summary>
	/// Calls ze on self and then zi to take over _Right. The self check keeps both steps from
	/// running on one object.
	/// </summary>
	internal unsafe static bm* DequeMoveAssign(bm* self, bm* _Right)
	{
		if (self != _Right)
		{
			ze(self);
			w _Alproxy;
			zi(self, _Right, _Alproxy);
		}
		return self;
	}

	/// <summary>
	/// Returns the stored E_PARAM pointer from the first word; the control word at offset 4 is not
	/// touched.
	/// </summary>
	internal unsafe static E_PARAM* EnhanceSharedGet(bn* self)
	{
		return *(E_PARAM**)self;
	}

	internal unsafe static H_PARAM* SampSharedGet(bo* self)
	{
		return *(H_PARAM**)self;
	}

	/// <summary>
	/// Same arithmetic as PtrVectorSize: each element is one 4-byte owning pointer.
	/// </summary>
	internal unsafe static uint BufferVectorSize(be* self)
	{
		return ((uint)(*(int*)((nint)self + 4) - *(int*)self)) >> 2;
	}

	/// <summary>
	/// Writes the address one past the last element into result.
	/// </summary>
	internal unsafe static p* BufferVectorEnd(be* self, p* result)
	{
		*(int*)result = *(int*)((nint)self + 4);
		return result;
	}

	internal unsafe static p* BufferVectorBegin(be* self, p* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	internal unsafe static void BufferVectorDestroy(be* self)
	{
		BufferVectorTidy(self);
	}

	/// <summary>
	/// Appends by taking ownership of the array held by _Val. _Val's pointer ends up zeroed, and
	/// last advances by one 4-byte slot.
	/// </summary>
	internal unsafe static void BufferVectorPushBack(be* self, bc* _Val)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		// _Val may point at one of this vector's own elements. Its index is saved because zt can
		// move the storage, and the source is found again from the new first word afterwards. For
		// example, with first 0x2000 and _Val 0x2008 the index is 2, so if storage moves to 0x3000
		// the element is taken from 0x3008.
		if ((uint)_Val < num && (uint)*(int*)self <= (uint)_Val)
		{
			uint num2 = (uint)((nint)_Val - *(int*)self >> 2);
			// The vector is full when last equals end of storage. Only then does zt grow it, by at
			// least one element.
			if ((int)num == *(int*)((nint)self + 8))
			{
				zt(self, 1u);
			}
			bc* ptr = (bc*)*(int*)((nint)self + 4);
			if (ptr != null)
			{
				BufferConstruct(ptr, (bc*)((int)(num2 * 4) + *(int*)self));
			}
			*(int*)((nint)self + 4) += 4;
			return;
		}
		if ((int)num == *(int*)((nint)self + 8))
		{
			zt(self, 1u);
		}
		bc* ptr2 = (bc*)*(int*)((nint)self + 4);
		if (ptr2 != null)
		{
			// Ownership moves: the source word is zeroed, so the source no longer frees the array
			// now held by the new slot.
			byte* ptr3 = (byte*)*(int*)_Val;
			*(int*)_Val = 0;
			*(int*)ptr2 = (int)ptr3;
		}
		*(int*)((nint)self + 4) += 4;
	}

	/// <summary>
	/// Move construction that steals _Right's three words and zeroes them, leaving _Right empty and
	/// safe to destroy.
	/// </summary>
	internal unsafe static be* BufferVectorConstruct(be* self, be* _Right)
	{
		*(int*)self = *(int*)_Right;
		*(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)self + 8) = *(int*)((nint)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((nint)_Right + 4) = 0;
		*(int*)((nint)_Right + 8) = 0;
		return self;
	}

	internal unsafe static be* BufferVectorConstruct(be* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal unsafe static byte* BufferGet(bc* self)
	{
		return *(byte**)self;
	}

	/// <summary>
	/// Frees the owned array when there is one; a zero word means no array is owned.
	/// </summary>
	internal unsafe static void BufferDestroy(bc* self)
	{
		int num = *(int*)self;
		if (num != 0)
		{
			DeleteArray((void*)num);
		}
	}

	/// <summary>
	/// Move construction: the pointer is read and _Right is zeroed before self is written, so
	/// exactly one object owns the array.
	/// </summary>
	internal unsafe static bc* BufferConstruct(bc* self, bc* _Right)
	{
		byte* ptr = (byte*)*(int*)_Right;
		*(int*)_Right = 0;
		*(int*)self = (int)ptr;
		return self;
	}

	/// <summary>
	/// Empty when the length word at offset 16 is 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StringEmpty(bi* self)
	{
		return *(int*)((nint)self + 16) == 0;
	}

	/// <summary>
	/// The character data lives at the address stored in the first word when the word at offset 20
	/// is at least 16; otherwise it sits inside the object itself. The end is that start plus the
	/// length at offset 16. For example, with offset-20 word 15 and length 3, the end is self + 3.
	/// </summary>
	internal unsafe static q* StringEnd(bi* self, q* result)
	{
		sbyte* value = ((*(int*)((nint)self + 20) >= 16) ? ((sbyte*)(*(int*)self)) : ((sbyte*)self));
		*(int*)result = (int)(value + *(int*)((nint)self + 16));
		return result;
	}

	/// <summary>
	/// Uses the same rule as StringEnd to choose between the stored address and the object's own
	/// bytes.
	/// </summary>
	internal unsafe static q* StringBegin(bi* self, q* result)
	{
		sbyte* value = ((*(int*)((nint)self + 20) >= 16) ? ((sbyte*)(*(int*)self)) : ((sbyte*)self));
		*(int*)result = (int)value;
		return result;
	}

	/// <summary>
	/// Offsets 0, 4 and 8 hold the first, last and end-of-storage pointers. These accessors return
	/// their addresses, the same words that CharVectorTidy and CharVectorSize read.
	/// </summary>
	internal unsafe static sbyte** CharVectorEndOfStorage(bs* self)
	{
		return (sbyte**)((nint)self + 8);
	}

	internal unsafe static sbyte** CharVectorLast(bs* self)
	{
		return (sbyte**)((nint)self + 4);
	}

	internal unsafe static sbyte** CharVectorFirst(bs* self)
	{
		return (sbyte**)self;
	}

	internal unsafe static bt* CharVectorAllocator(bs* self)
	{
		return (bt*)self;
	}

	internal unsafe static void CharVectorOrphan(bj* self, sbyte* first, sbyte* last)
	{
	}

	/// <summary>
	/// Releases the storage and resets all three pointers to zero. A vector with a zero first word
	/// is left alone, so calling this twice is harmless.
	/// </summary>
	internal unsafe static void CharVectorTidy(bj* self)
	{
		uint num = (uint)*(int*)self;
		if (num != 0)
		{
			// Frees by full capacity (end minus first), not by size. Deallocate must see the same
			// byte count Allocate did in order to find the real block start.
			Deallocate((void*)num, (uint)(*(int*)((nint)self + 8)) - num, 1u);
			*(int*)self = 0;
			*(int*)((nint)self + 4) = 0;
			*(int*)((nint)self + 8) = 0;
		}
	}

	/// <summary>
	/// Tests for a half-open range: first is inside, and last itself is not.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CharVectorInside(bj* self, sbyte* _Ptr)
	{
		int value;
		if ((uint)_Ptr < (uint)*(int*)((nint)self + 4) && (uint)*(int*)self <= (uint)_Ptr)
		{
			value = 1;
		}
		else
		{
			value = 0;
		}
		return (byte)value != 0;
	}

	/// <summary>
	/// Stores the pointer only; the container argument is not recorded.
	/// </summary>
	internal unsafe static v* PtrIteratorInit(v* self, void** _Parg, _Container_base0* _Pvector)
	{
		*(int*)self = (int)_Parg;
		return self;
	}

	internal unsafe static bv* SelectPtrAllocator(bv* self, bv* result, _Nil nil)
	{
		return result;
	}

	/// <summary>
	/// Offsets 0, 4 and 8 again hold first, last and end of storage. Each accessor returns the
	/// address of one word, so callers can read or overwrite it.
	/// </summary>
	internal unsafe static void*** PtrValEnd(bx* self)
	{
		return (void***)((nint)self + 8);
	}

	internal unsafe static void*** PtrValLast(bx* self)
	{
		return (void***)((nint)self + 4);
	}

	internal unsafe static void*** PtrValLastRef(bx* self)
	{
		return (void***)((nint)self + 4);
	}

	internal unsafe static void*** PtrValFirst(bx* self)
	{
		return (void***)self;
	}

	internal unsafe static void*** PtrValFirstRef(bx* self)
	{
		return (void***)self;
	}

	internal unsafe static bz* PtrValBase(bx* self)
	{
		return (bz*)self;
	}

	internal unsafe static bv* PtrValAllocator(bx* self)
	{
		return (bv*)self;
	}

	internal unsafe static bv* PtrValAllocatorRef(bx* self)
	{
		return (bv*)self;
	}

	internal unsafe static void PtrValInitAlloc(bx* self, bv* _Al)
	{
	}

	/// <summary>
	/// Zeroes all three pointers, giving an empty vector with nothing to free.
	/// </summary>
	internal unsafe static bx* PtrValInit(bx* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	/// <summary>
	/// Stores the element pointer only; the container argument is not recorded.
	/// </summary>
	internal unsafe static p* BufferIteratorInit(p* self, bc* _Parg, _Container_base0* _Pvector)
	{
		*(int*)self = (int)_Parg;
		return self;
	}

	/// <summary>
	/// Same three-word layout as the other vectors: first at 0, last at 4, end of storage at 8.
	/// </summary>
	internal unsafe static bc** BufferValEnd(ca* self)
	{
		return (bc**)((nint)self + 8);
	}

	internal unsafe static bc** BufferValLast(ca* self)
	{
		return (bc**)((nint)self + 4);
	}

	internal unsafe static bc** BufferValLastRef(ca* self)
	{
		return (bc**)((nint)self + 4);
	}

	internal unsafe static bc** BufferValFirst(ca* self)
	{
		return (bc**)self;
	}

	internal unsafe static bc** BufferValFirstRef(ca* self)
	{
		return (bc**)self;
	}

	internal unsafe static cb* BufferValBase(ca* self)
	{
		return (cb*)self;
	}

	internal unsafe static cc* BufferValAllocator(ca* self)
	{
		return (cc*)self;
	}

	/// <summary>
	/// Zeroes all three pointers, giving an empty vector with nothing to free.
	/// </summary>
	internal unsafe static ca* BufferValInit(ca* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	/// <summary>
	/// The holder keeps its E_PARAM pointer at offset 4, not 0; EnhanceHolderRelease reads and
	/// clears the same word.
	/// </summary>
	internal unsafe static E_PARAM* EnhanceHolderGet(bk* self)
	{
		return *(E_PARAM**)((nint)self + 4);
	}

	/// <summary>
	/// The holder keeps its H_PARAM pointer at offset 4, which SampHolderRelease reads and clears.
	/// </summary>
	internal unsafe static H_PARAM* SampHolderGet(bl* self)
	{
		return *(H_PARAM**)((nint)self + 4);
	}

	internal unsafe static void PtrVectorOrphan(bg* self, void** first, void** last)
	{
	}

	/// <summary>
	/// Frees the pointer array, passing its capacity in elements: (end - first) &gt;&gt; 2, with 4
	/// bytes each. For example, first 0x1000 and end 0x1020 give 8 elements, or 32 bytes, matching
	/// the original Allocate call. The pointed-to objects are not freed.
	/// </summary>
	internal unsafe static void PtrVectorTidy(bg* self)
	{
		uint num = (uint)*(int*)self;
		if (num != 0)
		{
			Deallocate((void*)num, (uint)((int)((uint)(*(int*)((nint)self + 8)) - (int)num) >> 2), 4u);
			*(int*)self = 0;
			*(int*)((nint)self + 4) = 0;
			*(int*)((nint)self + 8) = 0;
		}
	}

	/// <summary>
	/// Tests a half-open range: first is inside, and last itself is not.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PtrVectorInside(bg* self, void** _Ptr)
	{
		int value;
		if ((uint)_Ptr < (uint)*(int*)((nint)self + 4) && (uint)*(int*)self <= (uint)_Ptr)
		{
			value = 1;
		}
		else
		{
			value = 0;
		}
		return (byte)value != 0;
	}

	internal unsafe static r* PtrVectorEnd(bg* self, r* result)
	{
		*(int*)result = *(int*)((nint)self + 4);
		return result;
	}

	internal unsafe static r* PtrVectorBegin(bg* self, r* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	/// <summary>
	/// Takes _Right's three words and zeroes them. self's own storage is not freed, so it must hold
	/// none.
	/// </summary>
	internal unsafe static void PtrVectorMoveFrom(bg* self, bg* _Right)
	{
		*(int*)self = *(int*)_Right;
		*(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)self + 8) = *(int*)((nint)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((nint)_Right + 4) = 0;
		*(int*)((nint)_Right + 8) = 0;
	}

	internal unsafe static void PtrVectorMoveFrom(bg* self, bg* _Right, w tag)
	{
		*(int*)self = *(int*)_Right;
		*(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)self + 8) = *(int*)((nint)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((nint)_Right + 4) = 0;
		*(int*)((nint)_Right + 8) = 0;
	}

	internal unsafe static byte** DataHolderPtr(ci* self)
	{
		return (byte**)self;
	}

	internal unsafe static cj* DataHolderDeleter(ci* self)
	{
		return (cj*)self;
	}

	/// <summary>
	/// The element address comes from abs applied to the iterator.
	/// </summary>
	internal unsafe static bc* DequeIteratorDeref(bf* self)
	{
		return (bc*)abs((bh*)self);
	}

	/// <summary>
	/// Allocates _Count 4-byte owning-pointer slots through Allocate; a zero count yields null.
	/// </summary>
	internal unsafe static bc* BufferAllocate(cc* self, uint _Count)
	{
		return (bc*)Allocate(_Count, 4u, _Try_aligned_allocation: true);
	}

	/// <summary>
	/// Deque member layout: proxy at 0, map at 4, map size at 8, first-element offset at 12,
	/// element count at 16. These accessors return the addresses of those words.
	/// </summary>
	internal unsafe static uint* DequeValSize(ck* self)
	{
		return (uint*)((nint)self + 16);
	}

	internal unsafe static uint* DequeValSizeRef(ck* self)
	{
		return (uint*)((nint)self + 16);
	}

	internal unsafe static uint* DequeValOffset(ck* self)
	{
		return (uint*)((nint)self + 12);
	}

	internal unsafe static uint* DequeValMapSize(ck* self)
	{
		return (uint*)((nint)self + 8);
	}

	internal unsafe static bc*** DequeValMap(ck* self)
	{
		return (bc***)((nint)self + 4);
	}

	internal unsafe static cl* DequeValBase(ck* self)
	{
		return (cl*)self;
	}

	internal unsafe static cc* DequeValAllocator(ck* self)
	{
		return (cc*)self;
	}

	internal unsafe static void DequeValDestroy(ck* self)
	{
	}

	/// <summary>
	/// Frees the proxy first and then calls abz on the same object.
	/// </summary>
	internal unsafe static void DequeValRelease(ck* self, cc* _Al)
	{
		DequeFreeProxy(self);
		abz(self);
	}

	/// <summary>
	/// Block index is (map size - 1) &amp; (_Off &gt;&gt; 2), with four elements per block. With
	/// map size 8, _Off 13 gives 3 &amp; 7 = 3, and _Off 37 gives 9 &amp; 7 = 1. The mask acts as a
	/// modulo only when the map size is a power of two.
	/// </summary>
	internal unsafe static uint DequeValGetBlock(ck* self, uint _Off)
	{
		return (uint)((int)(*(int*)((nint)self + 8) - 1) & (int)(_Off >> 2));
	}

	/// <summary>
	/// Grows by calling age, or shrinks by calling acb, re-reading the count at offset 16 after
	/// each call. Each call must move the count toward _Newsize, or the loop would not end.
	/// </summary>
	internal unsafe static void DequeResize(bm* self, uint _Newsize)
	{
		if ((uint)(*(int*)((nint)self + 16)) < _Newsize)
		{
			do
			{
				age(self);
			}
			while ((uint)(*(int*)((nint)self + 16)) < _Newsize);
		}
		if (_Newsize < (uint)(*(int*)((nint)self + 16)))
		{
			do
			{
				acb(self);
			}
			while (_Newsize < (uint)(*(int*)((nint)self + 16)));
		}
	}

	/// <summary>
	/// Takes over _Right's contents through zi; self's current contents are not cleared first.
	/// </summary>
	internal unsafe static void DequeTakeContents(bm* self, bm* _Right)
	{
		w _Alproxy;
		zi(self, _Right, _Alproxy);
	}

	internal unsafe static E_PARAM* EnhanceBaseGet(cm* self)
	{
		return *(E_PARAM**)self;
	}

	/// <summary>
	/// Swaps both the stored pointer and the control word, so each object ends up with a matching
	/// pair.
	/// </summary>
	internal unsafe static void EnhanceSharedSwap(bn* self, bn* _Other)
	{
		_Ref_count_base* value = (_Ref_count_base*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = *(int*)((nint)_Other + 4);
		*(int*)((nint)_Other + 4) = (int)value;
		E_PARAM* value2 = (E_PARAM*)*(int*)self;
		*(int*)self = *(int*)_Other;
		*(int*)_Other = (int)value2;
	}

	/// <summary>
	/// Only a nonzero control word at offset 4 is passed to uj; the stored pointer itself is never
	/// freed here.
	/// </summary>
	internal unsafe static void EnhanceSharedDestroy(bn* self)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
	}

	/// <summary>
	/// Zeroes the pointer and control word, giving an object that EnhanceSharedDestroy can skip.
	/// </summary>
	internal unsafe static bn* EnhanceSharedInit(bn* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	internal unsafe static H_PARAM* SampBaseGet(cn* self)
	{
		return *(H_PARAM**)self;
	}

	/// <summary>
	/// Swaps both words, keeping each pointer with its control word.
	/// </summary>
	internal unsafe static void SampSharedSwap(bo* self, bo* _Other)
	{
		_Ref_count_base* value = (_Ref_count_base*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = *(int*)((nint)_Other + 4);
		*(int*)((nint)_Other + 4) = (int)value;
		H_PARAM* value2 = (H_PARAM*)*(int*)self;
		*(int*)self = *(int*)_Other;
		*(int*)_Other = (int)value2;
	}

	/// <summary>
	/// Passes the control word to uj only when it is nonzero.
	/// </summary>
	internal unsafe static void SampSharedDestroy(bo* self)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
	}

	internal unsafe static bo* SampSharedInit(bo* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	internal unsafe static void BufferVectorOrphan(be* self, bc* first, bc* last)
	{
	}

	/// <summary>
	/// Frees every element's array, then the element storage, then zeroes the three pointers. A
	/// vector with a zero first word is left untouched.
	/// </summary>
	internal unsafe static void BufferVectorTidy(be* self)
	{
		uint num = (uint)*(int*)self;
		if (num == 0)
		{
			return;
		}
		// Each element owns its own array, which must be freed before the slots holding the
		// pointers are released; otherwise those arrays could no longer be reached. Only slots in
		// [first, last) are visited.
		for (bc* ptr = (bc*)num; ptr != (bc*)*(int*)((nint)self + 4); ptr = (bc*)((nint)ptr + 4))
		{
			int num2 = *(int*)ptr;
			if (num2 != 0)
			{
				DeleteArray((void*)num2);
			}
		}
		num = (uint)*(int*)self;
		// The slot storage is released by capacity, (end - first) >> 2 elements of 4 bytes,
		// matching what Allocate received.
		Deallocate((void*)num, (uint)((int)((uint)(*(int*)((nint)self + 8)) - (int)num) >> 2), 4u);
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
	}

	/// <summary>
	/// Tests a half-open range: first is inside, and last is not.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BufferVectorInside(be* self, bc* _Ptr)
	{
		int value;
		if ((uint)_Ptr < (uint)*(int*)((nint)self + 4) && (uint)*(int*)self <= (uint)_Ptr)
		{
			value = 1;
		}
		else
		{
			value = 0;
		}
		return (byte)value != 0;
	}

	internal unsafe static void BufferVectorMoveFrom(be* self, be* _Right, w tag)
	{
		*(int*)self = *(int*)_Right;
		*(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)self + 8) = *(int*)((nint)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((nint)_Right + 4) = 0;
		*(int*)((nint)_Right + 8) = 0;
	}

	/// <summary>
	/// Same effect as BufferDestroy: frees the owned array when one is held.
	/// </summary>
	internal unsafe static void BufferDispose(bc* self)
	{
		int num = *(int*)self;
		if (num != 0)
		{
			DeleteArray((void*)num);
		}
	}

	/// <summary>
	/// Gives up ownership: returns the array pointer and zeroes the stored word, so destroying this
	/// object no longer frees the array.
	/// </summary>
	internal unsafe static byte* BufferRelease(bc* self)
	{
		byte* result = (byte*)*(int*)self;
		*(int*)self = 0;
		return result;
	}

	internal unsafe static q* StringIteratorInit(q* self, sbyte* _Parg, _Container_base0* _Pstring)
	{
		*(int*)self = (int)_Parg;
		return self;
	}

	internal unsafe static sbyte* CharAddress(bt* self, sbyte* _Val)
	{
		return _Val;
	}

	internal unsafe static uint* StringValSize(cp* self)
	{
		return (uint*)((nint)self + 16);
	}

	internal unsafe static co* StringValBase(cp* self)
	{
		return (co*)self;
	}

	internal unsafe static bt* StringValAllocator(cp* self)
	{
		return (bt*)self;
	}

	internal unsafe static void DequeValAllocDestroy(cq* self)
	{
	}

	internal unsafe static void DequeBaseDestroy(cl* self)
	{
	}

	internal unsafe static sbyte* ForwardChar(sbyte* _Val)
	{
		return _Val;
	}

	internal unsafe static bt* CharCompressedAllocator(cs* self)
	{
		return (bt*)self;
	}

	internal unsafe static sbyte** CharVectorLastRef(bs* self)
	{
		return (sbyte**)((nint)self + 4);
	}

	internal unsafe static sbyte** CharVectorFirstRef(bs* self)
	{
		return (sbyte**)self;
	}

	internal unsafe static ct* CharVectorValues(bs* self)
	{
		return (ct*)self;
	}

	internal unsafe static void CharVectorValDestroy(bs* self)
	{
	}

	/// <summary>
	/// Proposes a new capacity of one and a half times the current one. For example, capacity 10
	/// becomes 10 + 5 = 15, while a request for 20 returns 20.
	/// </summary>
	internal unsafe static uint CharVectorGrowth(bj* self, uint _Count)
	{
		uint num = (uint)(*(int*)((nint)self + 8) - *(int*)self);
		uint num2 = num >> 1;
		uint num3 ;
		// If adding half again would pass uint.MaxValue, the proposal becomes 0, and the
		// comparison below then returns _Count instead.
		if (uint.MaxValue - num2 < num)
		{
			num3 = 0;
		}
		else
		{
			uint num4 = num2 + num;
			num3 = num4;
		}
		uint num5 = num3;
		if (num3 < _Count)
		{
			num5 = _Count;
		}
		return num5;
	}

	internal unsafe static void CharVectorDestroyRange(bj* self, sbyte* _First, sbyte* _Last)
	{
	}

	internal unsafe static uint CharVectorMaxSize(bj* self)
	{
		return uint.MaxValue;
	}

	/// <summary>
	/// Size and capacity are plain byte differences, because each element is one byte.
	/// </summary>
	internal unsafe static uint CharVectorSize(bj* self)
	{
		return (uint)(*(int*)((nint)self + 4) - *(int*)self);
	}

	internal unsafe static uint CharVectorUnusedCapacity(bj* self)
	{
		return (uint)(*(int*)((nint)self + 8) - *(int*)((nint)self + 4));
	}

	internal unsafe static bz* PtrCompressedBase(cu* self)
	{
		return (bz*)self;
	}

	internal unsafe static bv* PtrCompressedAllocator(cu* self)
	{
		return (bv*)self;
	}

	internal unsafe static bv* PtrCompressedAllocatorRef(cu* self)
	{
		return (bv*)self;
	}

	internal unsafe static r* PtrConstIteratorInit(r* self, void** _Parg, _Container_base0* _Pvector)
	{
		*(int*)self = (int)_Parg;
		return self;
	}

	internal unsafe static cw* PtrAllocatorConvert(cw* self, cw* _Al)
	{
		return self;
	}

	internal unsafe static void PtrDeallocate(bv* self, void** _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 4u);
	}

	internal unsafe static void** PtrAllocate(bv* self, uint _Count)
	{
		return (void**)Allocate(_Count, 4u, _Try_aligned_allocation: true);
	}

	internal unsafe static bz* PtrValBaseRef(bx* self)
	{
		return (bz*)self;
	}

	internal unsafe static void PtrValSwap(bx* self, bx* _Right)
	{
	}

	internal unsafe static void PtrValDestroy(bx* self)
	{
	}

	internal unsafe static cb* BufferCompressedBase(cx* self)
	{
		return (cb*)self;
	}

	internal unsafe static cc* BufferCompressedAllocator(cx* self)
	{
		return (cc*)self;
	}

	internal unsafe static cy* BufferConstIteratorInit(cy* self, bc* _Parg, _Container_base0* _Pvector)
	{
		*(int*)self = (int)_Parg;
		return self;
	}

	internal unsafe static cb* BufferValBaseRef(ca* self)
	{
		return (cb*)self;
	}

	internal unsafe static void BufferValSwap(ca* self, ca* _Right)
	{
	}

	internal unsafe static void BufferValDestroy(ca* self)
	{
	}

	internal unsafe static E_PARAM** EnhanceDeleterPtr(cg* self)
	{
		return (E_PARAM**)((nint)self + 4);
	}

	internal unsafe static H_PARAM** SampDeleterPtr(ch* self)
	{
		return (H_PARAM**)((nint)self + 4);
	}

	/// <summary>
	/// Same growth rule as CharVectorGrowth but counted in 4-byte elements: capacity 8 becomes 12,
	/// and a request for 20 returns 20.
	/// </summary>
	internal unsafe static uint PtrVectorGrowth(bg* self, uint _Count)
	{
		uint num = (uint)(((int)(*(int*)((nint)self + 8)) - *(int*)self) >> 2);
		uint num2 = num >> 1;
		uint num3 ;
		// The ceiling is the same limit that PtrVectorMaxSize returns. Growth that would pass it
		// gives 0, so _Count wins.
		if (1073741823 - num2 < num)
		{
			num3 = 0;
		}
		else
		{
			uint num4 = num2 + num;
			num3 = num4;
		}
		uint num5 = num3;
		if (num3 < _Count)
		{
			num5 = _Count;
		}
		return num5;
	}

	internal unsafe static void PtrVectorDestroyRange(bg* self, void** _First, void** _Last)
	{
	}

	internal unsafe static uint PtrVectorMaxSize(bg* self)
	{
		return 1073741823u;
	}

	internal unsafe static uint PtrVectorUnusedCapacity(bg* self)
	{
		return (uint)((int)(*(int*)((nint)self + 8) - *(int*)((nint)self + 4)) >> 2);
	}

	internal unsafe static byte** DataCompressedPtr(db* self)
	{
		return (byte**)self;
	}

	internal unsafe static cj* DataCompressedDeleter(db* self)
	{
		return (cj*)self;
	}

	internal unsafe static byte** DataHolderPtrRef(ci* self)
	{
		return (byte**)self;
	}

	internal unsafe static cl* DequeCompressedBase(cq* self)
	{
		return (cl*)self;
	}

	internal unsafe static cc* DequeCompressedAllocator(cq* self)
	{
		return (cc*)self;
	}

	/// <summary>
	/// Moves the position word at offset 8 back by _Off; the container word is not touched.
	/// </summary>
	internal unsafe static bf* DequeIteratorSubtract(bf* self, int _Off)
	{
		*(int*)((nint)self + 8) = *(int*)((nint)self + 8) - _Off;
		return self;
	}

	/// <summary>
	/// Same block formula as DequeValGetBlock, read through the base type.
	/// </summary>
	internal unsafe static uint DequeBaseGetBlock(cl* self, uint _Off)
	{
		return (uint)((int)(*(int*)((nint)self + 8) - 1) & (int)(_Off >> 2));
	}

	internal unsafe static void BufferPtrDeallocate(dc* self, bc** _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 4u);
	}

	internal unsafe static bc** BufferPtrAllocate(dc* self, uint _Count)
	{
		return (bc**)Allocate(_Count, 4u, _Try_aligned_allocation: true);
	}

	internal unsafe static void BufferDeallocate(cc* self, bc* _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 4u);
	}

	internal unsafe static uint* DequeValOffsetRef(ck* self)
	{
		return (uint*)((nint)self + 12);
	}

	internal unsafe static cl* DequeValBaseRef(ck* self)
	{
		return (cl*)self;
	}

	/// <summary>
	/// The proxy is one 8-byte element, far below the 4096-byte aligned threshold, so it takes the
	/// plain delete path. The first word is then zeroed so it is never freed twice.
	/// </summary>
	internal unsafe static void DequeFreeProxy(ck* self)
	{
		Deallocate((void*)*(int*)self, 1u, 8u);
		*(int*)self = 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DequeEmpty(bm* self)
	{
		return *(int*)((nint)self + 16) == 0;
	}

	internal unsafe static uint DequeMaxSize(bm* self)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Passes the control word to uj only when it is nonzero.
	/// </summary>
	internal unsafe static void EnhanceBaseDecref(cm* self)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
	}

	/// <summary>
	/// Swaps the pointer and control word together, keeping each pair consistent.
	/// </summary>
	internal unsafe static void EnhanceBaseSwap(cm* self, cm* _Right)
	{
		_Ref_count_base* value = (_Ref_count_base*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)_Right + 4) = (int)value;
		E_PARAM* value2 = (E_PARAM*)*(int*)self;
		*(int*)self = *(int*)_Right;
		*(int*)_Right = (int)value2;
	}

	internal unsafe static cm* EnhanceBaseInit(cm* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	internal unsafe static void SampBaseDecref(cn* self)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
	}

	internal unsafe static void SampBaseSwap(cn* self, cn* _Right)
	{
		_Ref_count_base* value = (_Ref_count_base*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)_Right + 4) = (int)value;
		H_PARAM* value2 = (H_PARAM*)*(int*)self;
		*(int*)self = *(int*)_Right;
		*(int*)_Right = (int)value2;
	}

	internal unsafe static cn* SampBaseInit(cn* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	/// <summary>
	/// Same one-and-a-half growth rule as PtrVectorGrowth, for the vector of owning pointers.
	/// </summary>
	internal unsafe static uint BufferVectorGrowth(be* self, uint _Count)
	{
		uint num = (uint)(((int)(*(int*)((nint)self + 8)) - *(int*)self) >> 2);
		uint num2 = num >> 1;
		uint num3 ;
		if (1073741823 - num2 < num)
		{
			num3 = 0;
		}
		else
		{
			uint num4 = num2 + num;
			num3 = num4;
		}
		uint num5 = num3;
		if (num3 < _Count)
		{
			num5 = _Count;
		}
		return num5;
	}

	/// <summary>
	/// Frees the arrays owned by each slot in [_First, _Last); an empty range does nothing. The
	/// slots themselves are not released.
	/// </summary>
	internal unsafe static void BufferVectorDestroyRange(be* self, bc* _First, bc* _Last)
	{
		bc* ptr = _First;
		if (_First != _Last)
		{
			do
			{
				int num = *(int*)ptr;
				if (num != 0)
				{
					DeleteArray((void*)num);
				}
				ptr = (bc*)((nint)ptr + 4);
			}
			while (ptr != _Last);
		}
	}

	internal unsafe static uint BufferVectorMaxSize(be* self)
	{
		return 1073741823u;
	}

	internal unsafe static uint BufferVectorUnusedCapacity(be* self)
	{
		return (uint)((int)(*(int*)((nint)self + 8) - *(int*)((nint)self + 4)) >> 2);
	}

	internal unsafe static bc* BufferAllocateRebind(dd* self, uint _Count)
	{
		return (bc*)Allocate(_Count, 4u, _Try_aligned_allocation: true);
	}

	internal unsafe static co* StringCompressedVal(de* self)
	{
		return (co*)self;
	}

	internal unsafe static bt* StringCompressedAllocator(de* self)
	{
		return (bt*)self;
	}

	/// <summary>
	/// Allocators in this class differ only in element size: 1 for char, 2 for wide char, 4 for
	/// pointers and 8 for proxies. Each passes that size to Deallocate.
	/// </summary>
	internal unsafe static void CharDeallocate(bt* self, sbyte* _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 1u);
	}

	internal unsafe static void ProxyDeallocate(df* self, _Container_proxy* _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 8u);
	}

	internal unsafe static _Container_proxy* ProxyAllocate(df* self, uint _Count)
	{
		return (_Container_proxy*)Allocate(_Count, 8u, _Try_aligned_allocation: true);
	}

	internal unsafe static _Container_proxy* ProxyAddress(df* self, _Container_proxy* _Val)
	{
		return _Val;
	}

	internal unsafe static ct* CharCompressedValues(cs* self)
	{
		return (ct*)self;
	}

	internal unsafe static sbyte** CharVectorEndOfStorageRef(bs* self)
	{
		return (sbyte**)((nint)self + 8);
	}

	internal unsafe static ct* CharVectorValuesRef(bs* self)
	{
		return (ct*)self;
	}

	internal unsafe static bt* CharVectorAllocatorRef(bs* self)
	{
		return (bt*)self;
	}

	internal unsafe static uint CharVectorCapacity(bj* self)
	{
		return (uint)(*(int*)((nint)self + 8) - *(int*)self);
	}

	internal unsafe static bz* PtrCompressedBaseRef(cu* self)
	{
		return (bz*)self;
	}

	internal unsafe static uint PtrMaxSizeNil(bv* self, _Nil nil)
	{
		return 1073741823u;
	}

	internal unsafe static void*** PtrValEndRef(bx* self)
	{
		return (void***)((nint)self + 8);
	}

	internal unsafe static cb* BufferCompressedBaseRef(cx* self)
	{
		return (cb*)self;
	}

	internal unsafe static bc** BufferValEndRef(ca* self)
	{
		return (bc**)((nint)self + 8);
	}

	internal unsafe static cc* BufferValAllocatorRef(ca* self)
	{
		return (cc*)self;
	}

	internal unsafe static E_PARAM** EnhanceHolderPtr(cz* self)
	{
		return (E_PARAM**)((nint)self + 4);
	}

	internal unsafe static H_PARAM** SampHolderPtr(da* self)
	{
		return (H_PARAM**)((nint)self + 4);
	}

	internal unsafe static uint PtrVectorCapacity(bg* self)
	{
		return (uint)((int)(*(int*)((nint)self + 8) - *(int*)self) >> 2);
	}

	internal unsafe static void** PtrAllocateRebind(cw* self, uint _Count)
	{
		return (void**)Allocate(_Count, 4u, _Try_aligned_allocation: true);
	}

	internal unsafe static void PtrDeallocateRebind(cw* self, void** _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 4u);
	}

	[SpecialName]
	internal unsafe static cw* PtrAllocatorAssign(cw* self, cw* other)
	{
		return self;
	}

	internal unsafe static byte** DataCompressedPtrRef(db* self)
	{
		return (byte**)self;
	}

	internal unsafe static cl* DequeCompressedBaseRef(cq* self)
	{
		return (cl*)self;
	}

	internal unsafe static void DequeIteratorAdopt(bh* self, cl* _Pdeque)
	{
		if (_Pdeque != null)
		{
			*(int*)self = *(int*)_Pdeque;
		}
	}

	internal unsafe static bf* DequeIteratorAdd(bf* self, int _Off)
	{
		*(int*)((nint)self + 8) = *(int*)((nint)self + 8) + _Off;
		return self;
	}

	internal unsafe static bc** BufferPtrAllocateRebind(dg* self, uint _Count)
	{
		return (bc**)Allocate(_Count, 4u, _Try_aligned_allocation: true);
	}

	internal unsafe static void BufferPtrDeallocateRebind(dg* self, bc** _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 4u);
	}

	internal unsafe static uint BufferMaxSizeNil(cc* self, _Nil nil)
	{
		return 1073741823u;
	}

	internal unsafe static cc* DequeValAllocatorRef(ck* self)
	{
		return (cc*)self;
	}

	internal unsafe static _Container_proxy** DequeValProxyRef(ck* self)
	{
		return (_Container_proxy**)self;
	}

	internal unsafe static uint BufferVectorCapacity(be* self)
	{
		return (uint)((int)(*(int*)((nint)self + 8) - *(int*)self) >> 2);
	}

	internal unsafe static void BufferDeallocateRebind(dd* self, bc* _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 4u);
	}

	internal unsafe static uint CharMaxSizeNil(bt* self, _Nil nil)
	{
		return uint.MaxValue;
	}

	internal unsafe static sbyte* CharAllocate(bt* self, uint _Count)
	{
		return (sbyte*)Allocate(_Count, 1u, _Try_aligned_allocation: true);
	}

	internal unsafe static void CharDeallocateRebind(dh* self, sbyte* _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 1u);
	}

	internal unsafe static _Container_proxy* ProxyForward(_Container_proxy* _Val)
	{
		return _Val;
	}

	internal unsafe static _Container_proxy* ProxyAllocateRebind(dj* self, uint _Count)
	{
		return (_Container_proxy*)Allocate(_Count, 8u, _Try_aligned_allocation: true);
	}

	internal unsafe static void ProxyDeallocateRebind(dj* self, _Container_proxy* _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 8u);
	}

	internal unsafe static ct* CharCompressedValuesRef(cs* self)
	{
		return (ct*)self;
	}

	internal unsafe static bt* CharCompressedAllocatorRef(cs* self)
	{
		return (bt*)self;
	}

	internal unsafe static uint PtrAllocMaxSize(cw* _Al)
	{
		return 1073741823u;
	}

	internal unsafe static cc* BufferCompressedAllocatorRef(cx* self)
	{
		return (cc*)self;
	}

	internal unsafe static cc* DequeCompressedAllocatorRef(cq* self)
	{
		return (cc*)self;
	}

	internal unsafe static uint BufferAllocMaxSize(dd* _Al)
	{
		return 1073741823u;
	}

	internal unsafe static uint CharAllocMaxSize(dh* _Al)
	{
		return uint.MaxValue;
	}

	internal unsafe static sbyte* CharAllocateRebind(dh* self, uint _Count)
	{
		return (sbyte*)Allocate(_Count, 1u, _Try_aligned_allocation: true);
	}

	internal unsafe static uint PtrRebindMaxSize(cw* self)
	{
		return 1073741823u;
	}

	internal unsafe static uint BufferRebindMaxSize(dd* self)
	{
		return 1073741823u;
	}

	internal unsafe static uint CharRebindMaxSize(dh* self)
	{
		return uint.MaxValue;
	}

	internal static void IgnoreAllocatorProxy(w _Alproxy)
	{
	}

	internal unsafe static bc* ForwardBuffer(bc* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bj* CharVectorConstructRange(bj* self, q _First, q _Last)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		aho(self, _First, _Last);
		return self;
	}

	internal static void IgnoreAllocatorProxyAlt(w _Alproxy)
	{
	}

	internal unsafe static sbyte* UnfancyChar(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static sbyte* ForwardCharValue(sbyte* _Val)
	{
		return _Val;
	}

	internal unsafe static sbyte* MoveChar(sbyte* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Copies one byte into the slot; a null slot is skipped without error.
	/// </summary>
	internal unsafe static void CharConstruct(bt* self, sbyte* _Ptr, sbyte* value)
	{
		if (_Ptr != null)
		{
			*_Ptr = *value;
		}
	}

	internal unsafe static void** UnfancyPtr(void** _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void** MovePtr(void** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void** ForwardPtrValue(void** _Val)
	{
		return _Val;
	}

	internal unsafe static void** ForwardPtrArg(void** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Copies one 4-byte pointer value into the slot; a null slot is skipped.
	/// </summary>
	internal unsafe static void PtrConstruct(bv* self, void** _Ptr, void** value)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)value;
		}
	}

	/// <summary>
	/// These allocators carry no state, so two of them never differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PtrAllocatorsDiffer(bv* _Left, bv* _Right)
	{
		return false;
	}

	internal unsafe static bg* ForwardPtrVector(bg* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bv* ForwardPtrAllocator(bv* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bx* PtrValConstruct(bx* self, bv* _Al)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal unsafe static bc* UnfancyBuffer(bc* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Frees the array owned by the slot; the slot's own 4 bytes are not released.
	/// </summary>
	internal unsafe static void BufferDestroyElement(cc* self, bc* _Ptr)
	{
		int num = *(int*)_Ptr;
		if (num != 0)
		{
			DeleteArray((void*)num);
		}
	}

	internal unsafe static bc* ForwardBufferArg(bc* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Move-constructs the slot: the pointer is read from value and value is zeroed before the slot
	/// is written. A null slot leaves value unchanged.
	/// </summary>
	internal unsafe static void BufferConstructElement(cc* self, bc* _Ptr, bc* value)
	{
		if (_Ptr != null)
		{
			byte* ptr = (byte*)*(int*)value;
			*(int*)value = 0;
			*(int*)_Ptr = (int)ptr;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BufferAllocatorsDiffer(cc* _Left, cc* _Right)
	{
		return false;
	}

	internal unsafe static bm* ForwardDeque(bm* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bc* ForwardBufferValue(bc* _Val)
	{
		return _Val;
	}

	internal unsafe static cc* ForwardBufferAllocator(cc* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ca* BufferValConstruct(ca* self, cc* _Al)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal unsafe static be* ForwardBufferVector(be* _Arg)
	{
		return _Arg;
	}

	internal unsafe static cj* ForwardDataDeleter(cj* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Stores only the byte pointer; the deleter argument is not recorded.
	/// </summary>
	internal unsafe static ci* DataHolderConstruct(ci* self, byte* _Ptr, cj* _Dt)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	internal unsafe static bv* PtrAllocatorFromRebind(bv* self, cw* _Right)
	{
		return self;
	}

	internal unsafe static void PtrAllocatorSwap(bv* _Left, bv* _Right)
	{
	}

	internal unsafe static cu* PtrCompressedInit(cu* self, _Zero_then_variadic_args_t tag)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal unsafe static cx* BufferCompressedInit(cx* self, _Zero_then_variadic_args_t tag)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal unsafe static void BufferAllocatorSwap(cc* _Left, cc* _Right)
	{
	}

	internal unsafe static dc* BufferPtrAllocatorConvert(dc* self, cc* _Right)
	{
		return self;
	}

	internal unsafe static bc** ForwardBufferPtr(bc** _Val)
	{
		return _Val;
	}

	internal unsafe static void BufferPtrDestroyElement(cc* self, bc** _Ptr)
	{
	}

	/// <summary>
	/// Copies (_Last - _First) bytes with memmove and returns the destination's new end. For
	/// example, three pointers are 12 bytes, so the result is _Dest plus three elements.
	/// </summary>
	internal unsafe static bc** BufferPtrMove(bc** _First, bc** _Last, bc** _Dest, dc* _Al)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Dest, _First, num);
		return (bc**)((int)num + (nint)_Dest);
	}

	internal unsafe static void BufferPtrDestroyRange(bc** _First, bc** _Last, dc* _Al)
	{
	}

	internal unsafe static void DataDelete(cj* self, byte* _Ptr)
	{
		DeleteArray(_Ptr);
	}

	internal unsafe static sbyte* ForwardCharArg(sbyte* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Copies the byte range with memmove, which allows overlap, and returns _Ptr plus the byte
	/// count.
	/// </summary>
	internal unsafe static sbyte* CharVectorMove(bj* self, sbyte* _First, sbyte* _Last, sbyte* _Ptr)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Ptr, _First, num);
		return (sbyte*)((int)num + (nint)_Ptr);
	}

	internal unsafe static void CharDestroyRange(sbyte* _First, sbyte* _Last, bt* _Al)
	{
	}

	internal unsafe static void** PtrVectorMove(bg* self, void** _First, void** _Last, void** _Ptr)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Ptr, _First, num);
		return (void**)((int)num + (nint)_Ptr);
	}

	internal unsafe static void PtrDestroyRange(void** _First, void** _Last, bv* _Al)
	{
	}

	internal unsafe static df* ProxyAllocatorConvert(df* self, cc* _Right)
	{
		return self;
	}

	internal unsafe static void ProxyDestroy(df* self, _Container_proxy* _Ptr)
	{
	}

	internal unsafe static _Container_proxy* ProxyUnfancy(_Container_proxy* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Exchanges the two control-block pointers in place.
	/// </summary>
	internal unsafe static void SwapRefCount(_Ref_count_base** _Left, _Ref_count_base** _Right)
	{
		_Ref_count_base* value = (_Ref_count_base*)*(int*)_Left;
		*(int*)_Left = *(int*)_Right;
		*(int*)_Right = (int)value;
	}

	internal unsafe static void SwapEnhanceParam(E_PARAM** _Left, E_PARAM** _Right)
	{
		E_PARAM* value = (E_PARAM*)*(int*)_Left;
		*(int*)_Left = *(int*)_Right;
		*(int*)_Right = (int)value;
	}

	internal unsafe static void SwapSampParam(H_PARAM** _Left, H_PARAM** _Right)
	{
		H_PARAM* value = (H_PARAM*)*(int*)_Left;
		*(int*)_Left = *(int*)_Right;
		*(int*)_Right = (int)value;
	}

	/// <summary>
	/// Moves the owning pointers through ajf, using self as the allocator.
	/// </summary>
	internal unsafe static bc* BufferVectorMove(be* self, bc* _First, bc* _Last, bc* _Ptr)
	{
		return ajf(_First, _Last, _Ptr, (cc*)self);
	}

	/// <summary>
	/// Frees each owned array in [_First, _Last); null entries are skipped, and an empty range does
	/// nothing.
	/// </summary>
	internal unsafe static void BufferDestroyRange(bc* _First, bc* _Last, cc* _Al)
	{
		bc* ptr = _First;
		if (_First != _Last)
		{
			do
			{
				int num = *(int*)ptr;
				if (num != 0)
				{
					DeleteArray((void*)num);
				}
				ptr = (bc*)((nint)ptr + 4);
			}
			while (ptr != _Last);
		}
	}

	internal unsafe static _Container_proxy* ProxyForwardValue(_Container_proxy* _Val)
	{
		return _Val;
	}

	internal unsafe static bs* CharValInit(bs* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal unsafe static bz* PtrBaseInit(bz* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal unsafe static bv* PtrAllocatorInit(bv* self)
	{
		return self;
	}

	internal unsafe static cb* BufferBaseInit(cb* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal unsafe static v* PtrVectorEnd(bg* self, v* result)
	{
		*(int*)result = *(int*)((nint)self + 4);
		return result;
	}

	internal unsafe static cc* BufferAllocatorInit(cc* self)
	{
		return self;
	}

	/// <summary>
	/// Steps back _Off elements by adding _Off times -4 bytes; for example, _Off 3 moves back 12
	/// bytes.
	/// </summary>
	internal unsafe static v* PtrIteratorSubtract(v* self, int _Off)
	{
		*(int*)self = *(int*)self + _Off * -4;
		return self;
	}

	/// <summary>
	/// Steps forward _Off elements; _Off &lt;&lt; 2 is the byte distance, so _Off 3 moves 12 bytes.
	/// </summary>
	internal unsafe static v* PtrIteratorAdd(v* self, int _Off)
	{
		*(int*)self = *(int*)self + (_Off << 2);
		return self;
	}

	internal unsafe static cw* PtrAllocatorAssign(cw* self)
	{
		return self;
	}

	internal unsafe static dd* BufferRebindInit(dd* self)
	{
		return self;
	}

	internal unsafe static r* PtrConstIteratorAdd(r* self, int _Off)
	{
		*(int*)self = *(int*)self + (_Off << 2);
		return self;
	}

	/// <summary>
	/// Builds from a holder. self is zeroed, the H_PARAM pointer is taken from the holder's offset
	/// 4, and that word is cleared so the holder no longer owns it. ajr then receives the pointer
	/// and the holder's first word.
	/// </summary>
	internal unsafe static bo* SampSharedFromHolder(bo* self, bl* _Right)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		H_PARAM* value = (H_PARAM*)*(int*)((nint)_Right + 4);
		*(int*)((nint)_Right + 4) = 0;
		ajr(self, value, *(int*)_Right);
		return self;
	}

	/// <summary>
	/// Same hand-over as SampSharedFromHolder, for an E_PARAM holder; ajs receives the pointer and
	/// the holder's first word.
	/// </summary>
	internal unsafe static bn* EnhanceSharedFromHolder(bn* self, bk* _Right)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		E_PARAM* value = (E_PARAM*)*(int*)((nint)_Right + 4);
		*(int*)((nint)_Right + 4) = 0;
		ajs(self, value, *(int*)_Right);
		return self;
	}

	internal unsafe static bl* ForwardSampHolder(bl* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bk* ForwardEnhanceHolder(bk* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bc* BufferConstructFrom(bc* self, byte* _Ptr)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	internal unsafe static void CharConstructStatic(dh* _Al, sbyte* _Ptr, sbyte* value)
	{
		if (_Ptr != null)
		{
			*_Ptr = *value;
		}
	}

	/// <summary>
	/// Grows through yj only when last equals end of storage. It then copies the pointer into the
	/// slot at last and advances last by 4 bytes.
	/// </summary>
	internal unsafe static void PtrVectorPushBack(bg* self, void** value)
	{
		if (*(int*)((nint)self + 4) == *(int*)((nint)self + 8))
		{
			yj(self, 1u);
		}
		void** slot = (void**)*(int*)((nint)self + 4);
		if (slot != null)
		{
			*(int*)slot = *(int*)value;
		}
		*(int*)((nint)self + 4) += 4;
	}

	internal unsafe static void PtrConstructStatic(cw* _Al, void** _Ptr, void** value)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)value;
		}
	}

	/// <summary>
	/// Stateless allocators are always equal, so memory from one may be freed through another.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PtrAllocatorsEqual(bv* _Left, bv* _Right)
	{
		return true;
	}

	internal unsafe static bv* ForwardPtrAllocatorArg(bv* _Arg)
	{
		return _Arg;
	}

	internal unsafe static cu* PtrCompressedInitWithAllocator(cu* self, _One_then_variadic_args_t tag, bv* _Val1)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal unsafe static void BufferDestroyElementStatic(dd* _Al, bc* _Ptr)
	{
		int num = *(int*)_Ptr;
		if (num != 0)
		{
			DeleteArray((void*)num);
		}
	}

	internal unsafe static void BufferConstructElementStatic(dd* _Al, bc* _Ptr, bc* value)
	{
		if (_Ptr != null)
		{
			byte* ptr = (byte*)*(int*)value;
			*(int*)value = 0;
			*(int*)_Ptr = (int)ptr;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BufferAllocatorsEqual(cc* _Left, cc* _Right)
	{
		return true;
	}

	internal unsafe static cc* ForwardBufferAllocatorArg(cc* _Arg)
	{
		return _Arg;
	}

	internal unsafe static cx* BufferCompressedInitWithAllocator(cx* self, _One_then_variadic_args_t tag, cc* _Val1)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	/// <summary>
	/// Stores the pointer read from value; the deleter argument is not recorded.
	/// </summary>
	internal unsafe static db* DataCompressedInitWithDeleter(db* self, _One_then_variadic_args_t tag, cj* _Val1, byte** value)
	{
		*(int*)self = *(int*)value;
		return self;
	}

	internal unsafe static cw* ForwardPtrRebind(cw* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void PtrAllocatorSwap(bv* _Left, bv* _Right, w tag)
	{
	}

	internal unsafe static void BufferAllocatorSwap(cc* _Left, cc* _Right, w tag)
	{
	}

	internal unsafe static cc* ForwardBufferAllocatorValue(cc* _Arg)
	{
		return _Arg;
	}

	internal unsafe static dg* BufferPtrAllocatorFrom(dg* self, dd* allocator)
	{
		return self;
	}

	internal unsafe static void BufferPtrDestroyStatic(dd* _Al, bc** _Ptr)
	{
	}

	internal unsafe static bc** GetBufferPtrSource(bc** _Src)
	{
		return _Src;
	}

	/// <summary>
	/// Byte-wise memmove of the pointer range, returning the destination's new end.
	/// </summary>
	internal unsafe static bc** BufferPtrCopy(bc** _First, bc** _Last, bc** _Dest, dc* _Al)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Dest, _First, num);
		return (bc**)((int)num + (nint)_Dest);
	}

	internal unsafe static bc*** StoreBufferPtr(bc*** _Dest, bc** _Src)
	{
		*(int*)_Dest = (int)_Src;
		return _Dest;
	}

	internal unsafe static void BufferPtrDestroyRangeTag(bc** first, bc** last, dc* allocator, w tag)
	{
	}

	/// <summary>
	/// Stores a null owning pointer into the slot, so the new element owns nothing.
	/// </summary>
	internal unsafe static void BufferConstructEmpty(cc* self, bc* _Ptr)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = 0;
		}
	}

	internal unsafe static sbyte* CharCopy(sbyte* _First, sbyte* _Last, sbyte* _Dest, bt* _Al)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((int)num + (nint)_Dest);
	}

	internal unsafe static void CharDestroyRangeTag(sbyte* first, sbyte* last, bt* allocator, w tag)
	{
	}

	internal unsafe static void** PtrCopy(void** _First, void** _Last, void** _Dest, bv* _Al)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Dest, _First, num);
		return (void**)((int)num + (nint)_Dest);
	}

	internal unsafe static void PtrDestroyRangeTag(void** first, void** last, bv* allocator, w tag)
	{
	}

	internal unsafe static dj* ProxyAllocatorFrom(dj* self, dd* allocator)
	{
		return self;
	}

	internal unsafe static void ProxyDestroyRebind(dj* _Al, _Container_proxy* _Ptr)
	{
	}

	internal unsafe static _Container_proxy* ProxyForwardArg(_Container_proxy* _Arg)
	{
		return _Arg;
	}

	internal unsafe static _Ref_count_base** ForwardRefCount(_Ref_count_base** _Arg)
	{
		return _Arg;
	}

	internal unsafe static E_PARAM** ForwardEnhanceParamRef(E_PARAM** _Arg)
	{
		return _Arg;
	}

	internal unsafe static H_PARAM** ForwardSampParamRef(H_PARAM** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Tag form of BufferDestroyRange: frees each owned array in [_First, _Last).
	/// </summary>
	internal unsafe static void BufferDestroyRangeTag(bc* _First, bc* _Last, cc* _Al, y tag)
	{
		if (_First != _Last)
		{
			do
			{
				int num = *(int*)_First;
				if (num != 0)
				{
					DeleteArray((void*)num);
				}
				_First = (bc*)((nint)_First + 4);
			}
			while (_First != _Last);
		}
	}

	internal unsafe static cs* CharCompressedInit(cs* self, _Zero_then_variadic_args_t tag)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal unsafe static ct* CharValuesInit(ct* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal unsafe static bv* PtrAllocatorCopy(bv* self, bv* _Right)
	{
		return self;
	}

	internal unsafe static bv* PtrAllocatorInit(bv* self, bv* _Right)
	{
		return self;
	}

	/// <summary>
	/// Returns the E_PARAM pointer at offset 4 and zeroes that word, ending the holder's ownership.
	/// </summary>
	internal unsafe static E_PARAM* EnhanceHolderRelease(bk* self)
	{
		E_PARAM* result = (E_PARAM*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = 0;
		return result;
	}

	/// <summary>
	/// Returns the H_PARAM pointer at offset 4 and zeroes that word, ending the holder's ownership.
	/// </summary>
	internal unsafe static H_PARAM* SampHolderRelease(bl* self)
	{
		H_PARAM* result = (H_PARAM*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = 0;
		return result;
	}

	internal unsafe static cc* BufferAllocatorCopy(cc* self, cc* _Right)
	{
		return self;
	}

	internal unsafe static cc* BufferAllocatorInit(cc* self, cc* _Right)
	{
		return self;
	}

	internal unsafe static bt* CharAllocatorInit(bt* self)
	{
		return self;
	}

	internal unsafe static E_PARAM** EnhanceDeleterPtrRef(cg* self)
	{
		return (E_PARAM**)((nint)self + 4);
	}

	internal unsafe static H_PARAM** SampDeleterPtrRef(ch* self)
	{
		return (H_PARAM**)((nint)self + 4);
	}

	[SpecialName]
	internal unsafe static dd* BufferRebindInit(dd* self, dd* other)
	{
		return self;
	}

	internal unsafe static dh* CharRebindInit(dh* self)
	{
		return self;
	}

	internal unsafe static E_PARAM** EnhanceHolderPtrRef(cz* self)
	{
		return (E_PARAM**)((nint)self + 4);
	}

	internal unsafe static H_PARAM** SampHolderPtrRef(da* self)
	{
		return (H_PARAM**)((nint)self + 4);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PtrRebindEqual(cw* left, cw* right)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BufferRebindEqual(dd* left, dd* right)
	{
		return true;
	}

	internal unsafe static ci* DataHolderSet(ci* self, byte* _Ptr)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	internal unsafe static void CharConstructRebind(dh* self, sbyte* _Ptr, sbyte* value)
	{
		if (_Ptr != null)
		{
			*_Ptr = *value;
		}
	}

	internal unsafe static E_PARAM** MoveEnhanceParamRef(E_PARAM** _Arg)
	{
		return _Arg;
	}

	internal unsafe static H_PARAM** MoveSampParamRef(H_PARAM** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Points the iterator at _Right and returns it.
	/// </summary>
	internal unsafe static v* PtrIteratorSeek(v* _Iter, void** _Right)
	{
		*(int*)_Iter = (int)_Right;
		return _Iter;
	}

	internal unsafe static void PtrConstructRebind(cw* self, void** _Ptr, void** value)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)value;
		}
	}

	internal unsafe static void** GetPtrSource(void** _Src)
	{
		return _Src;
	}

	internal unsafe static void** PtrCopyAlt(void** _First, void** _Last, void** _Dest, bv* _Al)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Dest, _First, num);
		return (void**)((int)num + (nint)_Dest);
	}

	internal unsafe static void*** StorePtrPtr(void*** _Dest, void** _Src)
	{
		*(int*)_Dest = (int)_Src;
		return _Dest;
	}

	internal unsafe static void BufferDestroyElementRebind(dd* self, bc* _Ptr)
	{
		int num = *(int*)_Ptr;
		if (num != 0)
		{
			DeleteArray((void*)num);
		}
	}

	internal unsafe static void BufferConstructElementRebind(dd* self, bc* _Ptr, bc* value)
	{
		if (_Ptr != null)
		{
			byte* ptr = (byte*)*(int*)value;
			*(int*)value = 0;
			*(int*)_Ptr = (int)ptr;
		}
	}

	internal unsafe static byte** ForwardBytePtr(byte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void BufferPtrDestroyRebind(dd* self, bc** _Ptr)
	{
	}

	internal unsafe static _Really_trivial_ptr_iterator_tag* TrivialTagBuffer(_Really_trivial_ptr_iterator_tag* self, bc*** first, bc*** last)
	{
		return self;
	}

	internal unsafe static bc** BufferPtrCopyTrivial(bc** _First, bc** _Last, bc** _Dest, dc* allocator, _Really_trivial_ptr_iterator_tag iteratorTag, w tag)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Dest, _First, num);
		return (bc**)((int)num + (nint)_Dest);
	}

	internal unsafe static void BufferConstructEmptyStatic(dd* _Al, bc* _Ptr)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = 0;
		}
	}

	internal unsafe static sbyte* GetCharSource(sbyte* _Src)
	{
		return _Src;
	}

	internal unsafe static sbyte* CharCopyAlt(sbyte* _First, sbyte* _Last, sbyte* _Dest, bt* _Al)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((int)num + (nint)_Dest);
	}

	internal unsafe static sbyte** StoreCharPtr(sbyte** _Dest, sbyte* _Src)
	{
		*(int*)_Dest = (int)_Src;
		return _Dest;
	}

	internal unsafe static void** PtrMoveRange(void** _First, void** _Last, void** _Dest, bv* _Al)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Dest, _First, num);
		return (void**)((int)num + (nint)_Dest);
	}

	internal unsafe static void ProxyDestroyAlt(dj* self, _Container_proxy* _Ptr)
	{
	}

	internal unsafe static bc* GetBufferSource(bc* _Src)
	{
		return _Src;
	}

	internal unsafe static bc** StoreBufferPtrSingle(bc** _Dest, bc* _Src)
	{
		*(int*)_Dest = (int)_Src;
		return _Dest;
	}

	/// <summary>
	/// Frees the owned array, then frees the 4-byte object itself only when bit 0 of flags is set.
	/// self is returned either way.
	/// </summary>
	internal unsafe static void* BufferScalarDelete(bc* self, uint flags)
	{
		int num = *(int*)self;
		if (num != 0)
		{
			DeleteArray((void*)num);
		}
		if ((flags & 1) != 0)
		{
			delete(self, 4u);
		}
		return self;
	}

	internal unsafe static void** PtrConstIteratorGet(r* self)
	{
		return *(void***)self;
	}

	internal unsafe static void** PtrIteratorGet(v* self)
	{
		return *(void***)self;
	}

	internal unsafe static v* PtrIteratorAssign(v* self, void** _Right)
	{
		*(int*)self = (int)_Right;
		return self;
	}

	internal unsafe static bc* BufferIteratorGet(p* self)
	{
		return *(bc**)self;
	}

	/// <summary>
	/// Records the container at offset 0 and the element offset at offset 4.
	/// </summary>
	internal unsafe static z* DequeIteratorInit(z* self, uint _Off, _Container_base12* _Pdeque)
	{
		*(int*)self = (int)_Pdeque;
		*(int*)((nint)self + 4) = (int)_Off;
		return self;
	}

	internal unsafe static _Any_tag* AnyTagFrom(_Any_tag* self, w* tag)
	{
		return self;
	}

	/// <summary>
	/// Passes the old control word to uj before overwriting it, so the previous reference is
	/// dropped. The new pointer and control word are stored as given.
	/// </summary>
	internal unsafe static void SampSharedSet(bo* self, H_PARAM* _Px, _Ref_count_base* _Rx)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
		*(int*)((nint)self + 4) = (int)_Rx;
		*(int*)self = (int)_Px;
	}

	/// <summary>
	/// Same replace-and-release order as SampSharedSet, for an E_PARAM.
	/// </summary>
	internal unsafe static void EnhanceSharedSet(bn* self, E_PARAM* _Px, _Ref_count_base* _Rx)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
		*(int*)((nint)self + 4) = (int)_Rx;
		*(int*)self = (int)_Px;
	}

	internal unsafe static db* DataCompressedInit(db* self, _Zero_then_variadic_args_t tag, byte** value)
	{
		*(int*)self = *(int*)value;
		return self;
	}

	internal unsafe static byte* ReadBufferPointer(u* self, bc* ptrSrc)
	{
		return *(byte**)ptrSrc;
	}

	/// <summary>
	/// Rotates [_First, _Last) so that _Mid becomes the first element, using three reversals:
	/// [_First, _Mid), then [_Mid, _Last), then the whole range. For example, A B C D E with _Mid
	/// at C becomes B A E D C and then C D E A B.
	/// </summary>
	internal unsafe static void** RotatePtrs(void** _First, void** _Mid, void** _Last, random_access_iterator_tag iteratorTag)
	{
		void** list = _Mid;
		void** ptr = _First;
		if (_First != _Mid)
		{
			do
			{
				// Each pass moves the right end inward first and stops as soon as the ends meet.
				// This handles both odd and even lengths without swapping an element with itself.
				list--;
				if (ptr == list)
				{
					break;
				}
				void* value = (void*)*(int*)ptr;
				*(int*)ptr = *(int*)list;
				*(int*)list = (int)value;
				ptr++;
			}
			while (ptr != list);
		}
		void** list2 = _Last;
		void** ptr2 = _Mid;
		if (_Mid != _Last)
		{
			do
			{
				list2--;
				if (ptr2 == list2)
				{
					break;
				}
				void* value2 = (void*)*(int*)ptr2;
				*(int*)ptr2 = *(int*)list2;
				*(int*)list2 = (int)value2;
				ptr2++;
			}
			while (ptr2 != list2);
		}
		void** list3 = _Last;
		void** ptr3 = _First;
		if (_First != _Last)
		{
			do
			{
				list3--;
				if (ptr3 == list3)
				{
					break;
				}
				void* value3 = (void*)*(int*)ptr3;
				*(int*)ptr3 = *(int*)list3;
				*(int*)list3 = (int)value3;
				ptr3++;
			}
			while (ptr3 != list3);
		}
		// Returns where the original first element now sits: _First plus (_Last - _Mid) elements.
		// In the example above that is index 3, holding A.
		return (void**)((((nint)_Last - (nint)_Mid) >> 2) * 4 + (nint)_First);
	}

	internal unsafe static _Really_trivial_ptr_iterator_tag* TrivialTagPtr(_Really_trivial_ptr_iterator_tag* self, void*** first, void*** last)
	{
		return self;
	}

	internal unsafe static void** PtrCopyTrivial(void** _First, void** _Last, void** _Dest, bv* allocator, _Really_trivial_ptr_iterator_tag iteratorTag, w tag)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Dest, _First, num);
		return (void**)((int)num + (nint)_Dest);
	}

	internal unsafe static bc** BufferPtrMoveRaw(bc** _First, bc** _Last, bc** _Dest)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Dest, _First, num);
		return (bc**)((int)num + (nint)_Dest);
	}

	internal unsafe static void BufferConstructEmptyRebind(dd* self, bc* _Ptr)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = 0;
		}
	}

	internal unsafe static _Really_trivial_ptr_iterator_tag* TrivialTagChar(_Really_trivial_ptr_iterator_tag* self, sbyte** first, sbyte** last)
	{
		return self;
	}

	internal unsafe static sbyte* CharCopyTrivial(sbyte* _First, sbyte* _Last, sbyte* _Dest, bt* allocator, _Really_trivial_ptr_iterator_tag iteratorTag, w tag)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((int)num + (nint)_Dest);
	}

	internal unsafe static _Really_trivial_ptr_iterator_tag* TrivialTagPtrAlt(_Really_trivial_ptr_iterator_tag* self, void*** first, void*** last)
	{
		return self;
	}

	internal unsafe static void** PtrMoveTrivial(void** _First, void** _Last, void** _Dest, bv* allocator, _Really_trivial_ptr_iterator_tag iteratorTag, w tag)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Dest, _First, num);
		return (void**)((int)num + (nint)_Dest);
	}

	/// <summary>
	/// Compares only the offset words; the container words are not checked.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DequeIteratorNotEqual(z* self, z* _Right)
	{
		return *(int*)((nint)self + 4) != *(int*)((nint)_Right + 4);
	}

	/// <summary>
	/// Advances the offset word at 4 by one element.
	/// </summary>
	internal unsafe static z* DequeIteratorIncrement(z* self)
	{
		*(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 1;
		return self;
	}

	internal unsafe static void EnhanceBaseSet(cm* self, E_PARAM* _Other_ptr, _Ref_count_base* _Other_rep)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
		*(int*)((nint)self + 4) = (int)_Other_rep;
		*(int*)self = (int)_Other_ptr;
	}

	internal unsafe static void SampBaseSet(cn* self, H_PARAM* _Other_ptr, _Ref_count_base* _Other_rep)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
		*(int*)((nint)self + 4) = (int)_Other_rep;
		*(int*)self = (int)_Other_ptr;
	}

	/// <summary>
	/// Starts with a null pointer, so the object owns no array.
	/// </summary>
	internal unsafe static bc* BufferConstruct(bc* self)
	{
		*(int*)self = 0;
		return self;
	}

	/// <summary>
	/// Records the container at offset 0 and the element offset at offset 4.
	/// </summary>
	internal unsafe static aa* DequeConstIteratorInit(aa* self, uint _Off, _Container_base12* _Pdeque)
	{
		*(int*)self = (int)_Pdeque;
		*(int*)((nint)self + 4) = (int)_Off;
		return self;
	}

	/// <summary>
	/// Compares only the offset words; the container words are not checked.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DequeIteratorEqual(z* self, z* _Right)
	{
		return *(int*)((nint)self + 4) == *(int*)((nint)_Right + 4);
	}

	/// <summary>
	/// Reverses in place by swapping from both ends toward the middle. An odd middle element stays
	/// put, so A B C becomes C B A.
	/// </summary>
	internal unsafe static void ReversePtrs(void** _First, void** _Last)
	{
		if (_First != _Last)
		{
			do
			{
				_Last--;
				if (_First == _Last)
				{
					break;
				}
				void* value = (void*)*(int*)_First;
				*(int*)_First = *(int*)_Last;
				*(int*)_Last = (int)value;
				_First++;
			}
			while (_First != _Last);
		}
	}

	internal unsafe static void** PtrCopyRaw(void** _First, void** _Last, void** _Dest)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Dest, _First, num);
		return (void**)((int)num + (nint)_Dest);
	}

	internal unsafe static sbyte* CharCopyRaw(sbyte* _First, sbyte* _Last, sbyte* _Dest)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((int)num + (nint)_Dest);
	}

	internal unsafe static void** PtrMoveRaw(void** _First, void** _Last, void** _Dest)
	{
		uint num = (uint)((byte*)_Last - (nint)_First);
		memmove(_Dest, _First, num);
		return (void**)((int)num + (nint)_Dest);
	}

	/// <summary>
	/// Advances the offset word at 4 by one element.
	/// </summary>
	internal unsafe static aa* DequeConstIteratorIncrement(aa* self)
	{
		*(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 1;
		return self;
	}

	/// <summary>
	/// The element address comes from amt applied to the iterator.
	/// </summary>
	internal unsafe static bc* DequeConstIteratorDeref(aa* self)
	{
		return amt((z*)self);
	}

	/// <summary>
	/// Move assignment of an owning byte pointer. The self check stops the array from being deleted
	/// while it is being assigned to itself.
	/// </summary>
	internal unsafe static bc* BufferMoveAssign(bc* self, bc* _Right)
	{
		if (self != _Right)
		{
			byte* ptr = (byte*)*(int*)_Right;
			*(int*)_Right = 0;
			// The old array is freed only after self holds the new pointer, so self never points
			// at freed memory.
			byte* ptr2 = (byte*)*(int*)self;
			*(int*)self = (int)ptr;
			if (ptr2 != null)
			{
				DeleteArray(ptr2);
			}
		}
		return self;
	}

	/// <summary>
	/// The difference in bytes, which equals the number of characters for byte strings.
	/// </summary>
	internal unsafe static int StringIteratorDifference(q* self, q* _Right)
	{
		return *(int*)self - *(int*)_Right;
	}

	internal unsafe static void StringIteratorCompat(q* self, q* other)
	{
	}

	internal unsafe static sbyte* CharMoveRange(sbyte* _First, sbyte* _Last, sbyte* _Dest, bt* _Al)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((int)num + (nint)_Dest);
	}

	internal unsafe static void SwapPtr(void** _Left, void** _Right)
	{
		void* value = (void*)*(int*)_Left;
		*(int*)_Left = *(int*)_Right;
		*(int*)_Right = (int)value;
	}

	/// <summary>
	/// Stores the new pointer first and then frees the old one. Passing the pointer already held
	/// would free it while it is still stored.
	/// </summary>
	internal unsafe static void BufferReset(bc* self, byte* _Ptr)
	{
		byte* ptr = (byte*)*(int*)self;
		*(int*)self = (int)_Ptr;
		if (ptr != null)
		{
			DeleteArray(ptr);
		}
	}

	internal unsafe static cj* ForwardDataDeleterArg(cj* _Arg)
	{
		return _Arg;
	}

	internal unsafe static sbyte* StringIteratorGet(q* self)
	{
		return *(sbyte**)self;
	}

	internal unsafe static _Really_trivial_ptr_iterator_tag* TrivialTagCharAlt(_Really_trivial_ptr_iterator_tag* self, sbyte** first, sbyte** last)
	{
		return self;
	}

	internal unsafe static sbyte* CharMoveTrivial(sbyte* _First, sbyte* _Last, sbyte* _Dest, bt* allocator, _Really_trivial_ptr_iterator_tag iteratorTag, w tag)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((int)num + (nint)_Dest);
	}

	internal unsafe static void SwapPtrAlt(void** _Left, void** _Right)
	{
		void* value = (void*)*(int*)_Left;
		*(int*)_Left = *(int*)_Right;
		*(int*)_Right = (int)value;
	}

	internal unsafe static sbyte* CharMoveRaw(sbyte* _First, sbyte* _Last, sbyte* _Dest)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((int)num + (nint)_Dest);
	}

	/// <summary>
	/// _N counts wide characters, so the byte count is _N &lt;&lt; 1; for example, 5 characters are
	/// 10 bytes.
	/// </summary>
	internal unsafe static char* wmemmove(char* _S1, char* _S2, uint _N)
	{
		return (char*)memmove(_S1, _S2, _N << 1);
	}

	/// <summary>
	/// A zero count returns _First without calling memmove; otherwise _Count characters are copied
	/// as _Count &lt;&lt; 1 bytes.
	/// </summary>
	internal unsafe static char* CopyWideChars(char* _First1, char* _First2, uint _Count)
	{
		return (char*)((_Count != 0) ? memmove(_First1, _First2, _Count << 1) : _First1);
	}

	internal unsafe static void AssignWideChar(char* _Left, char* _Right)
	{
		*(short*)_Left = *(short*)_Right;
	}

	/// <summary>
	/// A zero count returns _First without calling memmove.
	/// </summary>
	internal unsafe static sbyte* CopyChars(sbyte* _First1, sbyte* _First2, uint _Count)
	{
		return (_Count == 0) ? _First1 : ((sbyte*)memmove(_First1, _First2, _Count));
	}

	internal unsafe static void AssignChar(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}

	/// <summary>
	/// Calls apa on the Apf object first, then frees its 4944 bytes only when bit 0 of flags is
	/// set. self is returned either way.
	/// </summary>
	internal unsafe static void* ApfScalarDelete(Apf* self, uint flags)
	{
		apa(self);
		if ((flags & 1) != 0)
		{
			delete(self, 4944u);
		}
		return self;
	}

	internal unsafe static TiffEncoder* EncoderHolderGet(gb* self)
	{
		return *(TiffEncoder**)self;
	}

	/// <summary>
	/// Deletes the held encoder through EncoderDelete only when the pointer is non-null.
	/// </summary>
	internal unsafe static void EncoderHolderDestroy(gb* self)
	{
		TiffEncoder* ptr = (TiffEncoder*)*(int*)self;
		if (ptr != null)
		{
			EncoderDelete((hn*)self, ptr);
		}
	}

	internal unsafe static IDecoder* DecoderHolderGet(gc* self)
	{
		return *(IDecoder**)self;
	}

	internal unsafe static IDecoder* DecoderHolderPointer(gc* self)
	{
		return *(IDecoder**)self;
	}

	/// <summary>
	/// Returns the address of slot _Pos, at first plus _Pos * 4; for example, _Pos 3 is 12 bytes
	/// in. _Pos must be below the size, since no check is made.
	/// </summary>
	internal unsafe static bc* BufferVectorAt(be* self, uint _Pos)
	{
		return (bc*)((int)(_Pos * 4) + *(int*)self);
	}

	/// <summary>
	/// Hands the buffer to the caller and zeroes the stored pointer.
	/// </summary>
	internal unsafe static sbyte* MarshalBufferRelease(gd* self)
	{
		sbyte* result = (sbyte*)*(int*)self;
		*(int*)self = 0;
		return result;
	}

	internal unsafe static sbyte* MarshalBufferGet(gd* self)
	{
		return *(sbyte**)self;
	}

	/// <summary>
	/// Frees whatever the first word holds; after MarshalBufferRelease that is 0.
	/// </summary>
	internal unsafe static void MarshalBufferDestroy(gd* self)
	{
		DeleteArray((void*)*(int*)self);
	}

	/// <summary>
	/// Allocates _size bytes with NewArray and stores the pointer; MarshalBufferDestroy must free
	/// it.
	/// </summary>
	internal unsafe static gd* MarshalBufferInit(gd* self, uint _size)
	{
		*(int*)self = (int)NewArray(_size);
		return self;
	}

	/// <summary>
	/// Resizes through apo, filling any new characters with 0.
	/// </summary>
	internal unsafe static void StringResize(bi* self, uint _Newsize)
	{
		apo(self, _Newsize, 0);
	}

	internal unsafe static void WideStringValDestroy(hd* self)
	{
	}

	internal unsafe static void StringValDestroy(cp* self)
	{
	}

	internal unsafe static void WideCompressedDestroy(hg* self)
	{
	}

	internal unsafe static void StringCompressedDestroy(de* self)
	{
	}

	internal unsafe static void WideStringBaseDestroy(hj* self)
	{
	}

	internal unsafe static void StringBaseDestroy(co* self)
	{
	}

	internal unsafe static IDecoder* ForwardDecoder(IDecoder* _Val)
	{
		return _Val;
	}

	internal unsafe static TiffEncoder* ForwardEncoder(TiffEncoder* _Val)
	{
		return _Val;
	}

	internal unsafe static hn* EncoderCompressedBase(hm* self)
	{
		return (hn*)self;
	}

	internal unsafe static TiffEncoder* EncoderHolderPointer(gb* self)
	{
		return *(TiffEncoder**)self;
	}

	internal unsafe static TiffEncoder* EncoderHolderValue(gb* self)
	{
		return *(TiffEncoder**)self;
	}

	/// <summary>
	/// Passes the encoder's control word at offset 4 to uj when it is nonzero, then frees the
	/// 8-byte encoder. A null pointer does nothing.
	/// </summary>
	internal unsafe static void EncoderDelete(hn* self, TiffEncoder* _Ptr)
	{
		if (_Ptr != null)
		{
			uint num = (uint)*(int*)((nint)_Ptr + 4);
			if (num != 0)
			{
				uj(num);
			}
			delete(_Ptr, 8u);
		}
	}

	internal unsafe static IDecoder** DecoderOwnerPtr(ho* self)
	{
		return (IDecoder**)self;
	}

	internal unsafe static hp* DecoderOwnerDeleter(ho* self)
	{
		return (hp*)self;
	}

	internal unsafe static IDecoder* DecoderHolderValue(gc* self)
	{
		return *(IDecoder**)self;
	}

	internal unsafe static void WideBxtyDestroy(hj._Bxty* self)
	{
	}

	internal unsafe static uint* WideStringValSize(hd* self)
	{
		return (uint*)((nint)self + 16);
	}

	internal unsafe static hq* WideStringValAllocator(hd* self)
	{
		return (hq*)self;
	}

	internal unsafe static void CharBxtyDestroy(co._Bxty* self)
	{
	}

	internal unsafe static bt* SelectCharAllocator(bt* self, bt* result, _Nil nil)
	{
		return result;
	}

	internal unsafe static bt* StringValAllocatorRef(cp* self)
	{
		return (bt*)self;
	}

	/// <summary>
	/// Move construction of a wide string.
	/// </summary>
	internal unsafe static void WideStringMoveFrom(ga* self, ga* _Right)
	{
		// A capacity word below 8 means the characters are stored inline. Size + 1 characters,
		// including the terminator, are copied as bytes; for example, size 3 copies 8 bytes.
		if (*(int*)((nint)_Right + 20) < 8)
		{
			uint num = ((uint)(*(int*)((nint)_Right + 16)) + 1u) << 1;
			if (num != 0)
			{
				memmove(self, _Right, num);
			}
		}
		else
		{
			// Otherwise the heap pointer is taken and _Right's is zeroed, so the buffer has a
			// single owner.
			if (self != null)
			{
				*(int*)self = *(int*)_Right;
			}
			*(int*)_Right = 0;
		}
		*(int*)((nint)self + 16) = *(int*)((nint)_Right + 16);
		*(int*)((nint)self + 20) = *(int*)((nint)_Right + 20);
		// Size and capacity are copied first, and only then is aqr called on _Right with false and
		// 0.
		aqr(_Right, false, 0u);
	}

	/// <summary>
	/// Byte-string version of WideStringMoveFrom: inline storage is used below capacity 16, and
	/// size + 1 bytes are copied, so size 5 copies 6 bytes.
	/// </summary>
	internal unsafe static void StringMoveFrom(bi* self, bi* _Right)
	{
		if (*(int*)((nint)_Right + 20) < 16)
		{
			uint num = ((uint)(*(int*)((nint)_Right + 16)) + 1u) * 1;
			if (num != 0)
			{
				memmove(self, _Right, num);
			}
		}
		else
		{
			if (self != null)
			{
				*(int*)self = *(int*)_Right;
			}
			*(int*)_Right = 0;
		}
		*(int*)((nint)self + 16) = *(int*)((nint)_Right + 16);
		*(int*)((nint)self + 20) = *(int*)((nint)_Right + 20);
		aqu(_Right, false, 0u);
	}

	/// <summary>
	/// Passes the control word at offset 4 to uj when it is nonzero, then frees the 8 bytes only if
	/// bit 0 of flags is set.
	/// </summary>
	internal unsafe static void* EncoderScalarDelete(TiffEncoder* self, uint flags)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
		if ((flags & 1) != 0)
		{
			delete(self, 8u);
		}
		return self;
	}

	/// <summary>
	/// Passes the control word at offset 4 to uj when it is nonzero; the encoder's memory is not
	/// freed.
	/// </summary>
	internal unsafe static void EncoderDestroy(TiffEncoder* self)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
	}

	internal unsafe static hn* EncoderHolderBase(hv* self)
	{
		return (hn*)self;
	}

	internal unsafe static TiffEncoder** EncoderCompressedPtr(hm* self)
	{
		return (TiffEncoder**)self;
	}

	internal unsafe static IDecoder** DecoderCompressedPtr(hw* self)
	{
		return (IDecoder**)self;
	}

	internal unsafe static hp* DecoderCompressedDeleter(hw* self)
	{
		return (hp*)self;
	}

	/// <summary>
	/// Passes the control word at offset 4 to uj when it is nonzero.
	/// </summary>
	internal unsafe static void TiffSharedDestroy(hx* self)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
	}

	internal unsafe static hq* WideCompressedAllocator(hg* self)
	{
		return (hq*)self;
	}

	/// <summary>
	/// Wide characters are 2 bytes, so Deallocate receives element size 2.
	/// </summary>
	internal unsafe static void WideDeallocate(hq* self, char* _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 2u);
	}

	/// <summary>
	/// Wide string layout: characters or heap pointer at 0, length at 16, capacity at 20.
	/// </summary>
	internal unsafe static uint* WideStringValReserved(hd* self)
	{
		return (uint*)((nint)self + 20);
	}

	internal unsafe static uint* WideStringValSizeRef(hd* self)
	{
		return (uint*)((nint)self + 16);
	}

	internal unsafe static hj._Bxty* WideStringValBuffer(hd* self)
	{
		return (hj._Bxty*)self;
	}

	internal unsafe static hj* WideStringValBase(hd* self)
	{
		return (hj*)self;
	}

	internal unsafe static bt* StringCompressedAllocatorRef(de* self)
	{
		return (bt*)self;
	}

	internal unsafe static dh* CharRebindCopy(dh* self, dh* other)
	{
		return self;
	}

	internal unsafe static uint* StringValReserved(cp* self)
	{
		return (uint*)((nint)self + 20);
	}

	internal unsafe static uint* StringValSizeRef(cp* self)
	{
		return (uint*)((nint)self + 16);
	}

	internal unsafe static co._Bxty* StringValBuffer(cp* self)
	{
		return (co._Bxty*)self;
	}

	internal unsafe static co* StringValBaseRef(cp* self)
	{
		return (co*)self;
	}

	/// <summary>
	/// True only for a non-null pointer in [start, start + length), with the start chosen by the
	/// same inline-or-heap rule as the other string methods.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool WideStringInside(ga* self, char* _Ptr)
	{
		if (_Ptr != null)
		{
			char* ptr2 = ((*(int*)((nint)self + 20) >= 8) ? ((char*)(*(int*)self)) : (char*)self);
			if ((uint)_Ptr >= (uint)ptr2)
			{
				char* ptr3 = ((*(int*)((nint)self + 20) >= 8) ? ((char*)(*(int*)self)) : (char*)self);
				if (ptr3 + *(int*)((nint)self + 16) > _Ptr)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Stores the new length and writes a 0 terminator right after it. The capacity must already
	/// cover _Newsize + 1 characters.
	/// </summary>
	internal unsafe static void WideStringSetSize(ga* self, uint _Newsize)
	{
		*(int*)((nint)self + 16) = (int)_Newsize;
		char* ptr = ((*(int*)((nint)self + 20) >= 8) ? ((char*)(*(int*)self)) : (char*)self);
		*(short*)(ptr + _Newsize) = 0;
	}

	/// <summary>
	/// Returns the smaller of _Size and what remains after _Off. For example, length 10, _Off 4 and
	/// _Size 100 give 6. _Off must not exceed the length, or the unsigned difference wraps.
	/// </summary>
	internal unsafe static uint StringClampSize(bi* self, uint _Off, uint _Size)
	{
		uint num = (uint)(*(int*)((nint)self + 16)) - _Off;
		uint num2 ;
		if (_Size <= num)
		{
			num2 = _Size;
		}
		else
		{
			uint num3 = num;
			num2 = num3;
		}
		return num2;
	}

	internal unsafe static TiffEncoder** EncoderHolderPtrRef(hv* self)
	{
		return (TiffEncoder**)self;
	}

	/// <summary>
	/// Passes the control word at offset 4 to uj when it is nonzero.
	/// </summary>
	internal unsafe static void TiffBaseDestroy(ih* self)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
	}

	internal unsafe static hj* WideCompressedVal(hg* self)
	{
		return (hj*)self;
	}

	internal unsafe static hj* WideStringValBaseRef(hd* self)
	{
		return (hj*)self;
	}

	internal unsafe static hq* WideStringValAllocatorRef(hd* self)
	{
		return (hq*)self;
	}

	internal unsafe static co* StringCompressedValRef(de* self)
	{
		return (co*)self;
	}

	/// <summary>
	/// Wide version of StringClampSize, with the same _Off precondition.
	/// </summary>
	internal unsafe static uint WideStringClampSize(ga* self, uint _Off, uint _Size)
	{
		uint num = (uint)(*(int*)((nint)self + 16)) - _Off;
		uint num2 ;
		if (_Size <= num)
		{
			num2 = _Size;
		}
		else
		{
			uint num3 = num;
			num2 = num3;
		}
		return num2;
	}

	internal unsafe static uint WideStringMaxSize(ga* self)
	{
		return 2147483646u;
	}

	internal unsafe static uint StringMaxSize(bi* self)
	{
		return 4294967294u;
	}

	internal unsafe static void WideDeallocateRebind(ic* self, char* _Ptr, uint _Count)
	{
		Deallocate(_Ptr, _Count, 2u);
	}

	[SpecialName]
	internal unsafe static ic* WideRebindInit(ic* self, ic* other)
	{
		return self;
	}

	[SpecialName]
	internal unsafe static dh* CharRebindInit(dh* self, dh* other)
	{
		return self;
	}

	internal unsafe static hj* WideCompressedValRef(hg* self)
	{
		return (hj*)self;
	}

	internal unsafe static hq* WideCompressedAllocatorRef(hg* self)
	{
		return (hq*)self;
	}

	internal unsafe static uint WideMaxSizeNil(hq* self, _Nil nil)
	{
		return 2147483647u;
	}

	/// <summary>
	/// Allocates _Count wide characters of 2 bytes through Allocate; zero gives null.
	/// </summary>
	internal unsafe static char* WideAllocate(hq* self, uint _Count)
	{
		return (char*)Allocate(_Count, 2u, _Try_aligned_allocation: true);
	}

	internal unsafe static uint WideAllocMaxSize(ic* _Al)
	{
		return 2147483647u;
	}

	internal unsafe static char* WideAllocateRebind(ic* self, uint _Count)
	{
		return (char*)Allocate(_Count, 2u, _Try_aligned_allocation: true);
	}

	internal unsafe static uint WideRebindMaxSize(ic* self)
	{
		return 2147483647u;
	}

	internal unsafe static be* ForwardBufferVectorArg(be* _Arg)
	{
		return _Arg;
	}

	internal unsafe static hq* ForwardWideAllocator(hq* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ga* ForwardWideString(ga* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bt* ForwardCharAllocator(bt* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bi* ForwardString(bi* _Arg)
	{
		return _Arg;
	}

	internal unsafe static IDecoder* ForwardDecoderValue(IDecoder* _Val)
	{
		return _Val;
	}

	internal unsafe static TiffEncoder* ForwardEncoderValue(TiffEncoder* _Val)
	{
		return _Val;
	}

	internal unsafe static bt* CharAllocatorFromRebind(bt* self, dh* _Right)
	{
		return self;
	}

	internal unsafe static char** ForwardWidePtrRef(char** _Val)
	{
		return _Val;
	}

	internal unsafe static void WideDestroyPtr(hq* self, char** _Ptr)
	{
	}

	internal unsafe static char* UnfancyWide(char* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void WideConstructPtr(hq* self, char** _Ptr, char** value)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)value;
		}
	}

	internal unsafe static sbyte** ForwardCharPtrRef(sbyte** _Val)
	{
		return _Val;
	}

	internal unsafe static void CharDestroyPtr(bt* self, sbyte** _Ptr)
	{
	}

	internal unsafe static void CharConstructPtr(bt* self, sbyte** _Ptr, sbyte** value)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)value;
		}
	}

	/// <summary>
	/// Zeroes both encoder words, so EncoderDestroy later finds no control word to release.
	/// </summary>
	internal unsafe static TiffEncoder* EncoderInit(TiffEncoder* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	internal unsafe static gb* EncoderHolderInit(gb* self, TiffEncoder* _Ptr)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	internal unsafe static hx* TiffSharedInit(hx* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	internal unsafe static hq* WideAllocatorInit(hq* self)
	{
		return self;
	}

	internal unsafe static ic* WideRebindInit(ic* self)
	{
		return self;
	}

	internal unsafe static ih* TiffBaseInit(ih* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	internal unsafe static hj._Bxty* WideBxtyInit(hj._Bxty* self)
	{
		return self;
	}

	internal unsafe static co._Bxty* CharBxtyInit(co._Bxty* self)
	{
		return self;
	}

	internal unsafe static hq* ForwardWideAllocatorArg(hq* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bt* ForwardCharAllocatorArg(bt* _Arg)
	{
		return _Arg;
	}

	internal unsafe static dh* ForwardCharRebind(dh* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void WideDestroyPtrStatic(ic* _Al, char** _Ptr)
	{
	}

	internal unsafe static char** ForwardWidePtrArg(char** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void WideConstructPtrStatic(ic* _Al, char** _Ptr, char** value)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)value;
		}
	}

	internal unsafe static void CharDestroyPtrStatic(dh* _Al, sbyte** _Ptr)
	{
	}

	internal unsafe static sbyte** ForwardCharPtrArg(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void CharConstructPtrStatic(dh* _Al, sbyte** _Ptr, sbyte** value)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)value;
		}
	}

	internal unsafe static hm* EncoderCompressedInit(hm* self, TiffEncoder* _Ptr)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	internal unsafe static hq* WideAllocatorInit(hq* self, hq* _Right)
	{
		return self;
	}

	internal unsafe static bt* CharAllocatorInit(bt* self, bt* _Right)
	{
		return self;
	}

	internal unsafe static void WideDestroyPtrRebind(ic* self, char** _Ptr)
	{
	}

	internal unsafe static void WideConstructPtrRebind(ic* self, char** _Ptr, char** value)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)value;
		}
	}

	internal unsafe static void CharDestroyPtrRebind(dh* self, sbyte** _Ptr)
	{
	}

	internal unsafe static void CharConstructPtrRebind(dh* self, sbyte** _Ptr, sbyte** value)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)value;
		}
	}

	internal unsafe static hv* EncoderHolderConstruct(hv* self, _Zero_then_variadic_args_t tag, TiffEncoder** value)
	{
		*(int*)self = *(int*)value;
		return self;
	}

	internal unsafe static TiffEncoder** ForwardEncoderPtr(TiffEncoder** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Counts characters up to the 0 terminator: an empty string gives 0 and "ab" gives 2. The
	/// string must be terminated.
	/// </summary>
	internal unsafe static uint WideLength(char* _First)
	{
		uint result;
		if (*(short*)_First == 0)
		{
			result = 0u;
		}
		else
		{
			char* ptr = _First;
			do
			{
				ptr++;
			}
			while (*(short*)ptr != 0);
			result = (uint)(ptr - _First);
		}
		return result;
	}

	internal unsafe static _iobuf* FileHolderGet(kh* self)
	{
		return *(_iobuf**)((nint)self + 4);
	}

	/// <summary>
	/// Measures the terminated string the same way as WideLength, then hands the pointer and count
	/// to aqs.
	/// </summary>
	internal unsafe static ga* WideStringAssign(ga* self, char* _Ptr)
	{
		uint count;
		if (*(short*)_Ptr == 0)
		{
			count = 0u;
		}
		else
		{
			char* ptr = _Ptr;
			do
			{
				ptr++;
			}
			while (*(short*)ptr != 0);
			count = (uint)(ptr - _Ptr);
		}
		return aqs(self, _Ptr, count);
	}

	internal unsafe static _iobuf** FileDeleterPtr(ki* self)
	{
		return (_iobuf**)((nint)self + 4);
	}

	internal unsafe static _iobuf** FileCompressedPtr(kj* self)
	{
		return (_iobuf**)((nint)self + 4);
	}

	internal unsafe static _iobuf** ForwardFilePtr(_iobuf** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Reports Jpeg or Tiff by the concrete decoder type WPF picks for the file, and Unknown for
	/// any other type. The decoder is released before returning.
	/// </summary>
	internal static ImageFileFormat DetectImageFormat(string imagePath)
	{
		ImageFileFormat result = ImageFileFormat.Unknown;
		BitmapDecoder bitmapDecoder = CreateBitmapDecoder(imagePath);
		result = ImageFileFormat.Unknown;
		// Exact type comparison: a subclass of either decoder type would not match, and the result
		// would stay Unknown.
		if (bitmapDecoder.GetType() == typeof(JpegBitmapDecoder))
		{
			result = ImageFileFormat.Jpeg;
		}
		else
		{
			ImageFileFormat result2;
			if (!(bitmapDecoder.GetType() == typeof(TiffBitmapDecoder)))
			{
				result2 = result;
			}
			else
			{
				ImageFileFormat tiff = ImageFileFormat.Tiff;
				result2 = tiff;
			}
			result = result2;
		}
		// Dispose runs only when the decoder type implements IDisposable.
		if (bitmapDecoder is IDisposable disposable)
		{
			disposable.Dispose();
		}
		return result;
	}

	/// <summary>
	/// Opens the file read-only by full path. FileShare.ReadWrite and FileShare.Delete let other
	/// processes keep writing or deleting it. The stream is disposed when the method returns.
	/// </summary>
	internal static BitmapDecoder CreateBitmapDecoder(string imagePath)
	{
		using FileStream stream = new FileStream(Path.GetFullPath(imagePath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
		return BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.None);
	}

	/// <summary>
	/// Always stores null; _Right is not read.
	/// </summary>
	internal unsafe static gc* DecoderHolderInit(gc* self, void* _Right)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static kv* TiffDecoderDeleter(ku* self)
	{
		return (kv*)self;
	}

	internal unsafe static TiffDecoder* TiffDecoderHolderGet(ks* self)
	{
		return *(TiffDecoder**)self;
	}

	internal unsafe static kx* JpegDecoderDeleter(kw* self)
	{
		return (kx*)self;
	}

	internal unsafe static JpegDecoder* JpegDecoderHolderGet(kt* self)
	{
		return *(JpegDecoder**)self;
	}

	internal unsafe static kv* TiffDecoderCompressedDeleter(ky* self)
	{
		return (kv*)self;
	}

	internal unsafe static TiffDecoder** TiffDecoderOwnerPtr(ku* self)
	{
		return (TiffDecoder**)self;
	}

	internal unsafe static kx* JpegDecoderCompressedDeleter(kz* self)
	{
		return (kx*)self;
	}

	internal unsafe static JpegDecoder** JpegDecoderOwnerPtr(kw* self)
	{
		return (JpegDecoder**)self;
	}

	internal unsafe static TiffDecoder** TiffDecoderCompressedPtr(ky* self)
	{
		return (TiffDecoder**)self;
	}

	internal unsafe static JpegDecoder** JpegDecoderCompressedPtr(kz* self)
	{
		return (JpegDecoder**)self;
	}

	/// <summary>
	/// Moves the JPEG decoder out of the holder: the source word is zeroed before self takes the
	/// pointer.
	/// </summary>
	internal unsafe static gc* DecoderHolderFromJpeg(gc* self, kt* _Right)
	{
		JpegDecoder* value = (JpegDecoder*)*(int*)_Right;
		*(int*)_Right = 0;
		*(int*)self = (int)value;
		return self;
	}

	/// <summary>
	/// Moves the TIFF decoder out of the holder: the source word is zeroed before self takes the
	/// pointer.
	/// </summary>
	internal unsafe static gc* DecoderHolderFromTiff(gc* self, ks* _Right)
	{
		TiffDecoder* value = (TiffDecoder*)*(int*)_Right;
		*(int*)_Right = 0;
		*(int*)self = (int)value;
		return self;
	}

	internal unsafe static ho* DecoderOwnerInit(ho* self, IDecoder* _Ptr)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	internal unsafe static void DecoderDestroy(IDecoder* self)
	{
	}

	/// <summary>
	/// Returns the held decoder and zeroes the holder, ending its ownership.
	/// </summary>
	internal unsafe static TiffDecoder* TiffDecoderHolderRelease(ks* self)
	{
		int result = *(int*)self;
		*(int*)self = 0;
		return (TiffDecoder*)result;
	}

	internal unsafe static ks* TiffDecoderHolderInit(ks* self, TiffDecoder* _Ptr)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	/// <summary>
	/// Returns the held decoder and zeroes the holder, ending its ownership.
	/// </summary>
	internal unsafe static JpegDecoder* JpegDecoderHolderRelease(kt* self)
	{
		int result = *(int*)self;
		*(int*)self = 0;
		return (JpegDecoder*)result;
	}

	internal unsafe static kt* JpegDecoderHolderInit(kt* self, JpegDecoder* _Ptr)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	/// <summary>
	/// Passes the control word at offset 4 to uj when it is nonzero.
	/// </summary>
	internal unsafe static void JpegSharedDestroy(la* self)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
	}

	/// <summary>
	/// Zeroes the pointer and control word, so JpegSharedDestroy later skips the object.
	/// </summary>
	internal unsafe static la* JpegSharedInit(la* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	/// <summary>
	/// Passes the control word at offset 4 to uj when it is nonzero.
	/// </summary>
	internal unsafe static void FileSharedDestroy(lb* self)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
	}

	internal unsafe static lb* FileSharedInit(lb* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	internal unsafe static TiffDecoder** TiffDecoderOwnerPtrRef(ku* self)
	{
		return (TiffDecoder**)self;
	}

	internal unsafe static JpegDecoder** JpegDecoderOwnerPtrRef(kw* self)
	{
		return (JpegDecoder**)self;
	}

	internal unsafe static void JpegBaseDestroy(lc* self)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
	}

	internal unsafe static lc* JpegBaseInit(lc* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	internal unsafe static void FileBaseDestroy(ld* self)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
	}

	internal unsafe static ld* FileBaseInit(ld* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	internal unsafe static TiffDecoder** TiffDecoderCompressedPtrRef(ky* self)
	{
		return (TiffDecoder**)self;
	}

	internal unsafe static JpegDecoder** JpegDecoderCompressedPtrRef(kz* self)
	{
		return (JpegDecoder**)self;
	}

	internal unsafe static kx* ForwardJpegDeleter(kx* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ho* DecoderOwnerFromJpeg(ho* self, JpegDecoder* _Ptr, kx* _Dt)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	internal unsafe static kv* ForwardTiffDeleter(kv* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ho* DecoderOwnerFromTiff(ho* self, TiffDecoder* _Ptr, kv* _Dt)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	internal unsafe static hw* DecoderCompressedInit(hw* self, _Zero_then_variadic_args_t tag, IDecoder** value)
	{
		*(int*)self = *(int*)value;
		return self;
	}

	internal unsafe static ku* TiffDecoderOwnerInit(ku* self, TiffDecoder* _Ptr)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	internal unsafe static kw* JpegDecoderOwnerInit(kw* self, JpegDecoder* _Ptr)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}

	internal unsafe static hw* DecoderCompressedInitJpeg(hw* self, _One_then_variadic_args_t tag, kx* _Val1, JpegDecoder** value)
	{
		*(int*)self = *(int*)value;
		return self;
	}

	internal unsafe static hw* DecoderCompressedInitTiff(hw* self, _One_then_variadic_args_t tag, kv* _Val1, TiffDecoder** value)
	{
		*(int*)self = *(int*)value;
		return self;
	}

	internal unsafe static IDecoder** ForwardDecoderPtr(IDecoder** _Arg)
	{
		return _Arg;
	}

	internal unsafe static ky* TiffDecoderCompressedInit(ky* self, _Zero_then_variadic_args_t tag, TiffDecoder** value)
	{
		*(int*)self = *(int*)value;
		return self;
	}

	internal unsafe static kz* JpegDecoderCompressedInit(kz* self, _Zero_then_variadic_args_t tag, JpegDecoder** value)
	{
		*(int*)self = *(int*)value;
		return self;
	}

	internal unsafe static hp* DecoderDeleterFromJpeg(hp* self, kx* deleter)
	{
		return self;
	}

	internal unsafe static hp* DecoderDeleterFromTiff(hp* self, kv* deleter)
	{
		return self;
	}

	internal unsafe static JpegDecoder** ForwardJpegDecoderPtr(JpegDecoder** _Arg)
	{
		return _Arg;
	}

	internal unsafe static TiffDecoder** ForwardTiffDecoderPtr(TiffDecoder** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Calls ayb on the member at offset 144 and then ayd on the member at offset 136, in that
	/// order.
	/// </summary>
	internal unsafe static void JpegDecoderDestroy(JpegDecoder* self)
	{
		ayb((la*)((nint)self + 144));
		ayd((lb*)((nint)self + 136));
	}

	/// <summary>
	/// Maps grayscale to Gray8, RGB to Rgb24 and YCbCr to YcbCr; every other libjpeg color space
	/// gives Unknown.
	/// </summary>
	internal static PixelFormat ToPixelFormat(J_COLOR_SPACE colorSpace)
	{
		switch (colorSpace)
		{
		case J_COLOR_SPACE.JCS_GRAYSCALE:
			return PixelFormat.Gray8;
		case J_COLOR_SPACE.JCS_RGB:
			return PixelFormat.Rgb24;
		default:
			return (colorSpace != J_COLOR_SPACE.JCS_YCbCr) ? PixelFormat.Unknown : PixelFormat.YcbCr;
		}
	}

	/// <summary>
	/// libjpeg must release its internal memory through jpeg_destroy_decompress while the struct
	/// still exists. Only then are the 456 bytes of the struct freed.
	/// </summary>
	internal unsafe static void DestroyDecompress(lg* self, jpeg_decompress_struct* cinfo)
	{
		jpeg_destroy_decompress(cinfo);
		delete(cinfo, 456u);
	}

	/// <summary>
	/// Same release order as the overload above, for callers that have no owner pointer.
	/// </summary>
	internal unsafe static void DestroyDecompress(jpeg_decompress_struct* cinfo)
	{
		jpeg_destroy_decompress(cinfo);
		delete(cinfo, 456u);
	}

	internal unsafe static jpeg_decompress_struct* JpegSharedGet(la* self)
	{
		return *(jpeg_decompress_struct**)self;
	}

	internal unsafe static jpeg_decompress_struct* JpegSharedPointer(la* self)
	{
		return *(jpeg_decompress_struct**)self;
	}

	internal unsafe static _iobuf* FileSharedGet(lb* self)
	{
		return *(_iobuf**)self;
	}

	internal unsafe static jpeg_decompress_struct* JpegHolderGet(le* self)
	{
		return *(jpeg_decompress_struct**)((nint)self + 4);
	}

	internal unsafe static jpeg_decompress_struct* JpegBaseGet(lc* self)
	{
		return *(jpeg_decompress_struct**)self;
	}

	/// <summary>
	/// Swaps both the decompressor pointer and the control word, keeping each pair consistent.
	/// </summary>
	internal unsafe static void JpegSharedSwap(la* self, la* _Other)
	{
		_Ref_count_base* value = (_Ref_count_base*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = *(int*)((nint)_Other + 4);
		*(int*)((nint)_Other + 4) = (int)value;
		jpeg_decompress_struct* value2 = (jpeg_decompress_struct*)*(int*)self;
		*(int*)self = *(int*)_Other;
		*(int*)_Other = (int)value2;
	}

	internal unsafe static _iobuf* FileBaseGet(ld* self)
	{
		return *(_iobuf**)self;
	}

	internal unsafe static void FileSharedSwap(lb* self, lb* _Other)
	{
		_Ref_count_base* value = (_Ref_count_base*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = *(int*)((nint)_Other + 4);
		*(int*)((nint)_Other + 4) = (int)value;
		_iobuf* value2 = (_iobuf*)*(int*)self;
		*(int*)self = *(int*)_Other;
		*(int*)_Other = (int)value2;
	}

	internal unsafe static jpeg_decompress_struct** JpegDeleterPtr(lh* self)
	{
		return (jpeg_decompress_struct**)((nint)self + 4);
	}

	internal unsafe static void JpegBaseSwap(lc* self, lc* _Right)
	{
		_Ref_count_base* value = (_Ref_count_base*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)_Right + 4) = (int)value;
		jpeg_decompress_struct* value2 = (jpeg_decompress_struct*)*(int*)self;
		*(int*)self = *(int*)_Right;
		*(int*)_Right = (int)value2;
	}

	internal unsafe static void FileBaseSwap(ld* self, ld* _Right)
	{
		_Ref_count_base* value = (_Ref_count_base*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)_Right + 4) = (int)value;
		_iobuf* value2 = (_iobuf*)*(int*)self;
		*(int*)self = *(int*)_Right;
		*(int*)_Right = (int)value2;
	}

	internal unsafe static jpeg_decompress_struct** JpegCompressedPtr(li* self)
	{
		return (jpeg_decompress_struct**)((nint)self + 4);
	}

	internal unsafe static void SwapDecompress(jpeg_decompress_struct** _Left, jpeg_decompress_struct** _Right)
	{
		jpeg_decompress_struct* value = (jpeg_decompress_struct*)*(int*)_Left;
		*(int*)_Left = *(int*)_Right;
		*(int*)_Right = (int)value;
	}

	internal unsafe static void SwapFile(_iobuf** _Left, _iobuf** _Right)
	{
		_iobuf* value = (_iobuf*)*(int*)_Left;
		*(int*)_Left = *(int*)_Right;
		*(int*)_Right = (int)value;
	}

	/// <summary>
	/// Builds from a holder: self is zeroed and the decompressor pointer is taken from the holder's
	/// offset 4. That word is cleared before azf receives the pointer and the holder's first word.
	/// </summary>
	internal unsafe static la* JpegSharedFromHolder(la* self, le* _Right)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		jpeg_decompress_struct* value = (jpeg_decompress_struct*)*(int*)((nint)_Right + 4);
		*(int*)((nint)_Right + 4) = 0;
		azf(self, value, *(int*)_Right);
		return self;
	}

	/// <summary>
	/// Same hand-over as JpegSharedFromHolder, for a file holder; azg receives the pointer and the
	/// holder's first word.
	/// </summary>
	internal unsafe static lb* FileSharedFromHolder(lb* self, kh* _Right)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		_iobuf* value = (_iobuf*)*(int*)((nint)_Right + 4);
		*(int*)((nint)_Right + 4) = 0;
		azg(self, value, *(int*)_Right);
		return self;
	}

	internal unsafe static le* ForwardJpegHolder(le* _Arg)
	{
		return _Arg;
	}

	internal unsafe static kh* ForwardFileHolder(kh* _Arg)
	{
		return _Arg;
	}

	internal unsafe static jpeg_decompress_struct** ForwardDecompressPtr(jpeg_decompress_struct** _Arg)
	{
		return _Arg;
	}

	internal unsafe static _iobuf** ForwardFilePtrArg(_iobuf** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns the file pointer at offset 4 and zeroes it, so the holder no longer owns the file.
	/// </summary>
	internal unsafe static _iobuf* FileHolderRelease(kh* self)
	{
		int result = *(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = 0;
		return (_iobuf*)result;
	}

	/// <summary>
	/// Returns the decompressor pointer at offset 4 and zeroes it, so the holder no longer owns it.
	/// </summary>
	internal unsafe static jpeg_decompress_struct* JpegHolderRelease(le* self)
	{
		int result = *(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = 0;
		return (jpeg_decompress_struct*)result;
	}

	internal unsafe static _iobuf** FileDeleterPtrRef(ki* self)
	{
		return (_iobuf**)((nint)self + 4);
	}

	internal unsafe static jpeg_decompress_struct** JpegDeleterPtrRef(lh* self)
	{
		return (jpeg_decompress_struct**)((nint)self + 4);
	}

	internal unsafe static _iobuf** FileCompressedPtrRef(kj* self)
	{
		return (_iobuf**)((nint)self + 4);
	}

	internal unsafe static jpeg_decompress_struct** JpegCompressedPtrRef(li* self)
	{
		return (jpeg_decompress_struct**)((nint)self + 4);
	}

	internal unsafe static jpeg_decompress_struct** ForwardDecompressPtrArg(jpeg_decompress_struct** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// The old control word is passed to uj before the new pointer and control word are stored.
	/// </summary>
	internal unsafe static void JpegSharedSet(la* self, jpeg_decompress_struct* _Px, _Ref_count_base* _Rx)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
		*(int*)((nint)self + 4) = (int)_Rx;
		*(int*)self = (int)_Px;
	}

	/// <summary>
	/// Same replace-and-release order as JpegSharedSet, for a file handle.
	/// </summary>
	internal unsafe static void FileSharedSet(lb* self, _iobuf* _Px, _Ref_count_base* _Rx)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
		*(int*)((nint)self + 4) = (int)_Rx;
		*(int*)self = (int)_Px;
	}

	/// <summary>
	/// The old control word is passed to uj before the new pointer and control word are stored.
	/// </summary>
	internal unsafe static void JpegBaseSet(lc* self, jpeg_decompress_struct* _Other_ptr, _Ref_count_base* _Other_rep)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
		*(int*)((nint)self + 4) = (int)_Other_rep;
		*(int*)self = (int)_Other_ptr;
	}

	internal unsafe static void FileBaseSet(ld* self, _iobuf* _Other_ptr, _Ref_count_base* _Other_rep)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
		*(int*)((nint)self + 4) = (int)_Other_rep;
		*(int*)self = (int)_Other_ptr;
	}

	/// <summary>
	/// Counts bytes up to the 0 terminator: an empty string gives 0 and "abc" gives 3.
	/// </summary>
	internal unsafe static uint CharLength(sbyte* _First)
	{
		uint result;
		if (*_First == 0)
		{
			result = 0u;
		}
		else
		{
			sbyte* ptr = _First;
			do
			{
				ptr++;
			}
			while (*ptr != 0);
			result = (uint)(ptr - _First);
		}
		return result;
	}

	/// <summary>
	/// Measures the terminated string and then assigns it through aqv.
	/// </summary>
	internal unsafe static bi* StringAssign(bi* self, sbyte* _Ptr)
	{
		uint count;
		if (*_Ptr == 0)
		{
			count = 0u;
		}
		else
		{
			sbyte* ptr = _Ptr;
			do
			{
				ptr++;
			}
			while (*ptr != 0);
			count = (uint)(ptr - _Ptr);
		}
		return aqv(self, _Ptr, count);
	}

	/// <summary>
	/// True only for a non-null pointer in [start, start + length), with the start chosen by the
	/// inline-or-heap rule used in StringBegin.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StringInside(bi* self, sbyte* _Ptr)
	{
		if (_Ptr != null)
		{
			sbyte* ptr2 = ((*(int*)((nint)self + 20) >= 16) ? ((sbyte*)(*(int*)self)) : ((sbyte*)self));
			if ((uint)_Ptr >= (uint)ptr2)
			{
				sbyte* ptr3 = ((*(int*)((nint)self + 20) >= 16) ? ((sbyte*)(*(int*)self)) : ((sbyte*)self));
				if (ptr3 + *(int*)((nint)self + 16) > _Ptr)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Zeroes the word at offset 12 before calling baw on the shared member at offset 4.
	/// </summary>
	internal unsafe static void TiffDecoderClose(TiffDecoder* self)
	{
		*(int*)((nint)self + 12) = 0;
		baw((hx*)((nint)self + 4));
	}

	/// <summary>
	/// TIFF photometric value 6 (YCbCr) maps to YcbCr; every other value is treated as Rgb24,
	/// including grayscale and palette images.
	/// </summary>
	internal unsafe static PixelFormat PixelFormatFromPhotometric(TiffDecoder* self, ushort nPhotometric)
	{
		return nPhotometric switch
		{
			6 => PixelFormat.YcbCr, 
			_ => PixelFormat.Rgb24, 
		};
	}

	internal unsafe static tiff* TiffSharedGet(hx* self)
	{
		return *(tiff**)self;
	}

	internal unsafe static tiff* TiffHolderGet(lo* self)
	{
		return *(tiff**)((nint)self + 4);
	}

	internal unsafe static tiff* TiffBaseGet(ih* self)
	{
		return *(tiff**)self;
	}

	/// <summary>
	/// Swaps both the TIFF handle and the control word, keeping each pair consistent.
	/// </summary>
	internal unsafe static void TiffSharedSwap(hx* self, hx* _Other)
	{
		_Ref_count_base* value = (_Ref_count_base*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = *(int*)((nint)_Other + 4);
		*(int*)((nint)_Other + 4) = (int)value;
		tiff* value2 = (tiff*)*(int*)self;
		*(int*)self = *(int*)_Other;
		*(int*)_Other = (int)value2;
	}

	internal unsafe static tiff** TiffDeleterPtr(lp* self)
	{
		return (tiff**)((nint)self + 4);
	}

	internal unsafe static void TiffBaseSwap(ih* self, ih* _Right)
	{
		_Ref_count_base* value = (_Ref_count_base*)*(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)_Right + 4) = (int)value;
		tiff* value2 = (tiff*)*(int*)self;
		*(int*)self = *(int*)_Right;
		*(int*)_Right = (int)value2;
	}

	internal unsafe static tiff** TiffCompressedPtr(lq* self)
	{
		return (tiff**)((nint)self + 4);
	}

	internal unsafe static void SwapTiff(tiff** _Left, tiff** _Right)
	{
		tiff* value = (tiff*)*(int*)_Left;
		*(int*)_Left = *(int*)_Right;
		*(int*)_Right = (int)value;
	}

	/// <summary>
	/// Builds from a holder: self is zeroed and the TIFF pointer is taken from the holder's offset
	/// 4. That word is cleared before bbo receives the pointer and the holder's first word.
	/// </summary>
	internal unsafe static hx* TiffSharedFromHolder(hx* self, lo* _Right)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		tiff* value = (tiff*)*(int*)((nint)_Right + 4);
		*(int*)((nint)_Right + 4) = 0;
		bbo(self, value, *(int*)_Right);
		return self;
	}

	internal unsafe static lo* ForwardTiffHolder(lo* _Arg)
	{
		return _Arg;
	}

	internal unsafe static tiff** ForwardTiffPtr(tiff** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns the TIFF pointer at offset 4 and zeroes it, so the holder no longer owns it.
	/// </summary>
	internal unsafe static tiff* TiffHolderRelease(lo* self)
	{
		int result = *(int*)((nint)self + 4);
		*(int*)((nint)self + 4) = 0;
		return (tiff*)result;
	}

	internal unsafe static tiff** TiffDeleterPtrRef(lp* self)
	{
		return (tiff**)((nint)self + 4);
	}

	internal unsafe static tiff** TiffCompressedPtrRef(lq* self)
	{
		return (tiff**)((nint)self + 4);
	}

	internal unsafe static tiff** ForwardTiffPtrArg(tiff** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// The old control word is passed to uj before the new pointer and control word are stored.
	/// </summary>
	internal unsafe static void TiffSharedSet(hx* self, tiff* _Px, _Ref_count_base* _Rx)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
		*(int*)((nint)self + 4) = (int)_Rx;
		*(int*)self = (int)_Px;
	}

	internal unsafe static void TiffBaseSet(ih* self, tiff* _Other_ptr, _Ref_count_base* _Other_rep)
	{
		uint num = (uint)*(int*)((nint)self + 4);
		if (num != 0)
		{
			uj(num);
		}
		*(int*)((nint)self + 4) = (int)_Other_rep;
		*(int*)self = (int)_Other_ptr;
	}

	/// <summary>
	/// Calls baw on the encoder's shared member at offset 0, the same call TiffDecoderClose makes
	/// at offset 4.
	/// </summary>
	internal unsafe static void EncoderClose(TiffEncoder* self)
	{
		baw((hx*)self);
	}

	/// <summary>
	/// Measures the terminated string and appends that many bytes through arx.
	/// </summary>
	internal unsafe static bi* StringAppend(bi* self, sbyte* _Ptr)
	{
		uint count;
		if (*_Ptr == 0)
		{
			count = 0u;
		}
		else
		{
			sbyte* ptr = _Ptr;
			do
			{
				ptr++;
			}
			while (*ptr != 0);
			count = (uint)(ptr - _Ptr);
		}
		return arx(self, _Ptr, count);
	}

	/// <summary>
	/// Appends all of _Right from position 0; uint.MaxValue as the count asks for everything that
	/// remains.
	/// </summary>
	internal unsafe static bi* StringAppend(bi* self, bi* _Right)
	{
		return arx(self, _Right, 0u, uint.MaxValue);
	}

	internal unsafe static bi* StringAppendOperator(bi* self, sbyte* _Ptr)
	{
		uint count;
		if (*_Ptr == 0)
		{
			count = 0u;
		}
		else
		{
			sbyte* ptr = _Ptr;
			do
			{
				ptr++;
			}
			while (*ptr != 0);
			count = (uint)(ptr - _Ptr);
		}
		return arx(self, _Ptr, count);
	}

	/// <summary>
	/// Assignment operator form: measures the terminated string and replaces the contents through
	/// aqv.
	/// </summary>
	internal unsafe static bi* StringAssignOperator(bi* self, sbyte* _Ptr)
	{
		uint count;
		if (*_Ptr == 0)
		{
			count = 0u;
		}
		else
		{
			sbyte* ptr = _Ptr;
			do
			{
				ptr++;
			}
			while (*ptr != 0);
			count = (uint)(ptr - _Ptr);
		}
		return aqv(self, _Ptr, count);
	}

	/// <summary>
	/// The length is the word at offset 16, without the terminator.
	/// </summary>
	internal unsafe static uint StringSize(bi* self)
	{
		return (uint)*(int*)((nint)self + 16);
	}

	internal unsafe static bi* StringAppendOperator(bi* self, bi* _Right)
	{
		return arx(self, _Right, 0u, uint.MaxValue);
	}

	internal unsafe static bi* ForwardStringArg(bi* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Raised when cleanup fails after a load failure. The original error and the cleanup error are
	/// both kept in the thrown exception.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Adds handler to the module uninitializer, which InitializeUninitializer uses for
	/// OnDomainUnload.
	/// </summary>
	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Builds a Guid from a native 16-byte GUID: a 4-byte field at 0, 2-byte fields at 4 and 6, and
	/// eight single bytes from 8 to 15.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Guid ToGuid(_GUID* guid)
	{
		Guid result = new Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
		return result;
	}

	/// <summary>
	/// Returns false when __scrt_native_dllmain_reason is 1 or less, and true otherwise.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		int result;
		if (__scrt_native_dllmain_reason <= 1)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return (uint)result != 0;
	}

	/// <summary>
	/// Returns 0 without using cookie.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static int DefaultDomainCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// Because &amp;&amp; binds tighter than ||, this reads (bcv() &amp;&amp; !sm) || (bcw()
	/// &amp;&amp; !st &amp;&amp; native startup not attempted). The startup-state test applies only
	/// to the second branch.
	/// </summary>
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsNativeInitialization()
	{
		int result;
		if (bcv() && !sm || bcw() && !st && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_not_attempted)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (uint)result != 0;
	}

	/// <summary>
	/// Reports sk unchanged.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetNativeInitialized()
	{
		return sk;
	}

	/// <summary>
	/// Reset helpers clear a single state field each. They do not touch the other fields, so
	/// callers reset whichever ones they need.
	/// </summary>
	internal static void ResetDomainInitialized()
	{
		domainInitialized = 0;
	}

	internal static void ResetUnloadStarted()
	{
		unloadStarted = 0;
	}

	internal static void ResetIsDefaultDomain()
	{
		isDefaultDomain = false;
	}

	internal static void ResetPerProcessProgress()
	{
		perProcessProgress = Progress.NotStarted;
	}

	internal static void ResetPerAppDomainProgress()
	{
		perAppDomainProgress = Progress.NotStarted;
	}

	internal static void ResetVtablesProgress()
	{
		vtablesProgress = Progress.NotStarted;
	}

	internal static void ResetNativeProgress()
	{
		nativeProgress = Progress.NotStarted;
	}

	/// <summary>
	/// The error text is set before bcz runs. If bcz throws, the catch in LanguageSupportInitialize
	/// reads this text back and names this stage in the ModuleLoadException.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultDomain(LanguageSupport* support)
	{
		SetHandleString((lx*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		bcz();
	}

	/// <summary>
	/// Sets the stage text first, then registers OnDomainUnload, so a failed registration is
	/// reported with this message.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void InitializeUninitializer(LanguageSupport* support)
	{
		SetHandleString((lx*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(OnDomainUnload);
	}

	[SecurityCritical]
	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs _exit_callback and clears sm. Only when sq is set does it also call _cexit, mark native
	/// startup as not attempted and clear sq. st is cleared in every case, and the result is always
	/// 0.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int DomainUnloadCallback(void* cookie)
	{
		_exit_callback();
		sm = false;
		if (sq)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_not_attempted;
			sq = false;
		}
		st = false;
		return 0;
	}

	/// <summary>
	/// Runs only after initialization, and only for the first caller, because Interlocked.Exchange
	/// returns the old 0 just once. The rest of the body is the same sequence as Cleanup.
	/// </summary>
	[SecurityCritical]
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnDomainUnload(object sender, EventArgs e)
	{
		if (domainInitialized != 0 && Interlocked.Exchange(ref unloadStarted, 1) == 0)
		{
			// The counter is decremented before the exit callbacks run. bdq follows the callbacks
			// only when this decrement brought sn to zero.
			bool flag = Interlocked.Decrement(ref sn) == 0;
			RunAppExitCallbacks();
			if (flag)
			{
				bdq();
			}
		}
	}

	/// <summary>
	/// Undoes the counted load after a failure: same decrement, callbacks and bdq as
	/// OnDomainUnload. Any error raised during cleanup is rethrown together with innerException,
	/// the original failure.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Cleanup(LanguageSupport* support, Exception innerException)
	{
		try
		{
			bool flag = Interlocked.Decrement(ref sn) == 0;
			RunAppExitCallbacks();
			if (flag)
			{
				bdq();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
		catch
		{
			// Catches throws that are not Exception objects, reporting them with a null nested
			// exception.
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// Allocates the GCHandle that holds the current stage text; LanguageSupportDestroy must free
	/// it.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* LanguageSupportConstruct(LanguageSupport* support)
	{
		AllocHandle((lx*)support);
		return support;
	}

	[SecurityCritical]
	internal unsafe static void LanguageSupportDestroy(LanguageSupport* support)
	{
		FreeHandle((lx*)support);
	}

	/// <summary>
	/// Sets the generic failure text, increments sn and runs bdn. On any failure it undoes the
	/// increment through Cleanup and throws a ModuleLoadException carrying whatever stage text was
	/// last set.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void LanguageSupportInitialize(LanguageSupport* support)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetHandleString((lx*)support, "The C++ module failed to load.\n");
			// The increment sits in the finally of an empty try inside a constrained region, so it
			// cannot be cut off halfway. flag is set together with it, so Cleanup only undoes an
			// increment that really happened.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref sn);
				flag = true;
			}
			bdn(support);
		}
		catch (Exception innerException)
		{
			if (flag)
			{
				Cleanup(support, innerException);
			}
			// Reads back the handle text, which is the message of the last stage to set it, for
			// example from InitializeDefaultDomain.
			ThrowModuleLoadException(GetHandleString((lx*)support), innerException);
		}
		catch
		{
			if (flag)
			{
				Cleanup(support, null);
			}
			ThrowModuleLoadException(GetHandleString((lx*)support), null);
		}
	}

	/// <summary>
	/// Rebuilds the GCHandle from the 32-bit word at handle and returns its target as a string.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string GetHandleString(lx* handle)
	{
		IntPtr value = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)value;
		return (string)gCHandle.Target;
	}

	/// <summary>
	/// Replaces the handle's target with text; the handle word itself is unchanged.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static lx* SetHandleString(lx* handle, string text)
	{
		IntPtr value = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)value;
		gCHandle.Target = text;
		return handle;
	}

	/// <summary>
	/// Frees the GCHandle and zeroes the stored word, so the freed value is not reused.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeHandle(lx* handle)
	{
		IntPtr value = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)value;
		gCHandle.Free();
		*(int*)handle = 0;
	}

	/// <summary>
	/// Allocates a normal GCHandle with a null target and stores its value as a 32-bit word.
	/// SetHandleString fills the target later.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static lx* AllocHandle(lx* handle)
	{
		IntPtr value = (IntPtr)GCHandle.Alloc(null);
		*(int*)handle = (int)value.ToPointer();
		return handle;
	}

	/// <summary>
	/// Forwards to the unsigned-count overload, converting count to uint.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal unsafe static void __ehvec_dtor(void* ptr, uint size, int count, delegate*<void*, void> destructor)
	{
		__ehvec_dtor(ptr, size, (uint)count, destructor);
	}

	/// <summary>
	/// Returns the stored handle as a boxed GCHandle, or null when no raw handle is recorded.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType GetLockHandle()
	{
		if (lockHandle != null)
		{
			IntPtr value = new IntPtr(lockHandle);
			return GCHandle.FromIntPtr(value);
		}
		return null;
	}

	/// <summary>
	/// Clears the raw handle before passing value to bed.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetLockObject(object value)
	{
		lockHandle = null;
		bed(value);
	}

	/// <summary>
	/// A lock exists exactly when bee() returns non-null.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasLock()
	{
		int result;
		if (bee() == null)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return (uint)result != 0;
	}

	/// <summary>
	/// Creates a new lock object and restarts the count only when none exists, then counts this
	/// reference.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void AddLockRef()
	{
		if (!HasLock())
		{
			SetLockObject(new object());
			lockRefCount = 0;
		}
		lockRefCount++;
	}

	/// <summary>
	/// Drops one reference and calls bef when none remain. Each call must match an earlier
	/// AddLockRef, or the count goes negative.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseLockRef()
	{
		lockRefCount--;
		if (lockRefCount == 0)
		{
			bef();
		}
	}

	/// <summary>
	/// Monitor.Enter throws on a null object. Callers should go through TryEnterLock, which checks
	/// HasLock first.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void EnterLock()
	{
		Monitor.Enter(bee());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitLock()
	{
		Monitor.Exit(bee());
	}

	/// <summary>
	/// Enters the lock only when it exists, and returns whether it was entered.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool result = false;
		if (HasLock())
		{
			EnterLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Exits the lock only when it exists, and returns whether it did.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static bool TryExitLock()
	{
		bool result = false;
		if (HasLock())
		{
			ExitLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Adds a reference, creating the lock if needed, and reports whether a lock is now present.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static bool InitializeLock()
	{
		AddLockRef();
		return HasLock();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void TerminateLock()
	{
		ReleaseLockRef();
	}

	/// <summary>
	/// Appends func to an exit list whose begin and end pointers are stored encoded and whose
	/// capacity is counted in 4-byte entries. The list is grown in place when full. It returns 0 on
	/// success and -1 for a null func, a missing lock or an out-of-memory failure.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
	{
		int result = 0;
		if (func == null)
		{
			return -1;
		}
		try
		{
			if (TryEnterLock())
			{
				try
				{
					delegate*<void>* ptr = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
					delegate*<void>* ptr2 = (delegate*<void>*)DecodePointer(*__ponexitend_e);
					// Bytes currently in use; num >> 2 is the entry count.
					int num = (int)((byte*)ptr2 - (byte*)ptr);
					// The list is full when the entry count reaches the capacity. For example,
					// capacity 32 with 32 entries gives 31 < 32, so it grows.
					if (*__pexit_list_size - 1 < (uint)num >> 2)
					{
						try
						{
							// Grows by the current byte size, capped at 2048 bytes, and by a
							// matching number of entries, capped at 512. Capacity 32 (128 bytes)
							// becomes 256 bytes and 64 entries, and capacity 1000 (4000 bytes)
							// becomes 6048 bytes and 1512 entries.
							uint num2 = *__pexit_list_size * 4;
							uint num3 = ((2048 >= num2) ? num2 : 2048u);
							IntPtr hglobal = new IntPtr((int)(num2 + num3));
							IntPtr hglobal2 = new IntPtr((void*)ptr);
							IntPtr intPtr = Marshal.ReAllocHGlobal(@hglobal2, hglobal);
							IntPtr intPtr2 = intPtr;
							// ReAllocHGlobal may move the block, so end is rebuilt from the new
							// base plus the old used byte count.
							ptr2 = (delegate*<void>*)((byte*)intPtr.ToPointer() + num);
							ptr = (delegate*<void>*)(void*)intPtr2;
							uint num4 = *__pexit_list_size;
							uint num5 = ((512 >= num4) ? num4 : 512u);
							*__pexit_list_size = num4 + num5;
						}
						catch (OutOfMemoryException)
						{
							// The fallback grows by four entries (16 bytes), as the capacity below records.
							IntPtr hglobal3 = new IntPtr(*__pexit_list_size * 4 + 16);
							IntPtr hglobal4 = new IntPtr((void*)ptr);
							IntPtr intPtr3 = Marshal.ReAllocHGlobal(@hglobal4, hglobal3);
							IntPtr intPtr4 = intPtr3;
							// Same rebuild as above: end keeps its byte distance from the possibly
							// moved base.
							ptr2 = (delegate*<void>*)((byte*)(void*)intPtr3 - (byte*)ptr + (nint)ptr2);
							ptr = (delegate*<void>*)(void*)intPtr4;
							*__pexit_list_size += 4;
						}
					}
					*(int*)ptr2 = (int)func;
					// func was stored at the old end just before this line. Advancing end makes it
					// part of the list, and both ends are encoded again before being written back.
					ptr2++;
					// A nonzero result marks success. It stays 0 if the lock was missing or an
					// out-of-memory error was swallowed.
					result = (int)func;
					*(int*)__ponexitbegin_e = (int)EncodePointer(ptr);
					*(int*)__ponexitend_e = (int)EncodePointer(ptr2);
				}
				catch (OutOfMemoryException)
				{
				}
			}
			if (result == 0)
			{
				return -1;
			}
			return 0;
		}
		finally
		{
			// Runs on every exit path and releases the lock only if one exists.
			TryExitLock();
		}
	}

	/// <summary>
	/// Allocates a 128-byte list, room for 32 four-byte entries. It stores the encoded pointer in
	/// both td and th, so begin equals end and the list is empty, and sets te to 32. It returns 1
	/// only when a lock was available.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitializeLock())
		{
			IntPtr hglobal = Marshal.AllocHGlobal(128);
			td = (delegate*<void>*)(void*)EncodePointer(hglobal.ToPointer());
			th = td;
			te = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Per-domain version of _initatexit_m, filling the named exit-list fields. It returns 1 even
	/// when no lock could be set up, in which case the list fields are left unchanged.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeLock())
		{
			IntPtr hglobal = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)(void*)EncodePointer(hglobal.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	/// <summary>
	/// Module handle of the assembly that contains ThisModule, used to resolve method tokens.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the value passed in as a method metadata token, resolves it in this module and
	/// returns the native entry point of the resulting method.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
	{
		IntPtr functionPointer = GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}

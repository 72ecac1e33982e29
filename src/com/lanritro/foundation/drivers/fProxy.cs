/*
 * Reads the current proxy setting through the WinInet InternetQueryOption call and returns it as a
 * string, or null when the query fails. The struct mirrors the unmanaged proxy-information layout,
 * so the buffer filled by the call can be copied into managed fields.
 */
namespace com.lanritro.foundation.drivers
{

	using Marshal	= System.Runtime.InteropServices.Marshal;
	using DllImport = System.Runtime.InteropServices.DllImportAttribute;
	using GCHandle	= System.Runtime.InteropServices.GCHandle;
	using IntPtr	= System.IntPtr;

	/// <summary>
	/// based on commands from http://www.codeproject.com/csharp/wininet.asp
	/// </summary>
	public class fProxy
	{

		[ System.Runtime.InteropServices.StructLayout( System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto ) ]
		public struct InternetProxyInfo
		{
			public int dwAccessType;
			/// <summary>
			/// Sequential layout and LPStr marshalling make PtrToStructure read the pointers in the
			/// buffer as ANSI strings.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] 
			public string proxy;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] 
			public string proxyBypass;
		}
		[System.Flags]
		internal enum LocalMemoryFlags
		{
			LMEM_FIXED =           0,
			LMEM_MOVEABLE =        2,
			LMEM_NOCOMPACT =      16,
			LMEM_NODISCARD =      32,
			LMEM_ZEROINIT =       64,
			LMEM_MODIFY =        128,
			LMEM_DISCARDABLE =  3840,
			LMEM_VALID_FLAGS =  3954,
			LMEM_INVALID_HANDLE = 32768,
			LHND =  LMEM_MOVEABLE | LMEM_ZEROINIT,
			LPTR =  LMEM_FIXED | LMEM_ZEROINIT,

			NONZEROLHND =  LMEM_MOVEABLE,
			NONZEROLPTR =  LMEM_FIXED
		}
		public static class WinInetAPI
		{ 
			public const uint INTERNET_OPTION_PROXY =				38;

			[DllImport("WinInet.dll", EntryPoint="InternetQueryOption" )]
			public static extern bool InternetQueryOption( IntPtr hInternet, uint dwOption, IntPtr pInfo, ref int bufferLength );
		
			[DllImport("kernel32.dll", EntryPoint="LocalAlloc")]
				internal static extern IntPtr LocalAlloc_NoSafeHandle (LocalMemoryFlags uFlags, IntPtr sizetdwBytes);

			[DllImport("kernel32.dll", SetLastError=true)]
			public static extern IntPtr LocalFree( IntPtr hMem );
		}
		private static GCHandle lfBufferHandle;
		private const int INTERNET_OPEN_TYPE_PROXY = 3;

		public static string GetProxySettings()
		{
			int nBufferSize = 0;
				// This first call passes no buffer, only to learn the required size in
				// nBufferSize; its return value is ignored.
				WinInetAPI.InternetQueryOption( IntPtr.Zero, WinInetAPI.INTERNET_OPTION_PROXY, IntPtr.Zero, ref nBufferSize );
			IntPtr ipBuffer = Marshal.AllocHGlobal( nBufferSize );
			// The second call fills a buffer of that size; on success the struct is copied out of
			// it.
			if( WinInetAPI.InternetQueryOption( 
				IntPtr.Zero,
				WinInetAPI.INTERNET_OPTION_PROXY,
				ipBuffer,
				ref nBufferSize ) )
			{
				// Retrieve our proxy info from global memory
				// 
				InternetProxyInfo lpfInternetProxyInfo;
				lpfInternetProxyInfo = (InternetProxyInfo)Marshal.PtrToStructure( ipBuffer, typeof( InternetProxyInfo ) );
				// PtrToStructure has already copied the string into a managed string, so it stays
				// usable after the buffer is freed.
				string proxy = lpfInternetProxyInfo.proxy;
				Marshal.FreeHGlobal( ipBuffer );
				return proxy;
			}
			// The failure path frees the same buffer and returns null.
			Marshal.FreeHGlobal( ipBuffer );
			return null; 
		}
	}
}

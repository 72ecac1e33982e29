/*
 * Keeps one process-wide SSL provider factory and a license key string in static fields; Init
 * stores the factory that fSSLSocket later fetches through GetFactory.
 */
namespace com.lanritro.foundation.drivers
{
	
	public abstract class fSSLProviderFactory
	{
		private static fSSLProviderFactory factory = null;
		private static System.String _key;
		
		/// <summary>
		/// Each call supplies the provider that a new fSSLSocket wraps.
		/// </summary>
		public abstract fSSLProvider NewInstanceOf();
		
		public static void  Init(fSSLProviderFactory anInstance)
		{
			factory = anInstance;
		}
		
		public static fSSLProviderFactory GetFactory()
		{
			return factory;
		}
		
		public static System.String LicenseKey
		{
			get
			{
				return _key;
			}
			
			set
			{
				_key = value;
			}
			
		}
	}
}

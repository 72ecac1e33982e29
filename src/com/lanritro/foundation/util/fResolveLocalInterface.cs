namespace com.lanritro.foundation.util
{
	using System.Net;
	using IPAddress		   = System.Net.IPAddress;
	using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;
	using fLogger = com.lanritro.foundation.fbase.fLogger;
	using fDriver = com.lanritro.foundation.drivers.fDriver;
	using fURLDriver = com.lanritro.foundation.drivers.fURLDriver;
	using fSocketDriver = com.lanritro.foundation.drivers.fSocketDriver;
	using System;
	using System.Net.NetworkInformation;

	using System.Net.Sockets;
	/// <summary>
	/// Picks a local address to bind to, preferring the one the driver already uses and otherwise
	/// the first suitable address on the machine.
	/// </summary>
	internal class fResolveLocalInterface
	{

		static public IPAddress resolveLocalInterface( fDriver driver, bool isIPV6 )
		{
			if( driver is fSocketDriver )
			{
				// A socket driver's own local address is checked against the machine's interfaces
				// first.
				return checkValidInterface(((fSocketDriver)driver).getLocalAddress().Address, isIPV6);
			}
			else if( driver is fURLDriver )
			{
                fLogger.println(fLogger.WARNING, "Unable to resolve local interface whilst running NHP, please change protocol to NSP or set -DBindingInterface environment parameter.");
			}
            // Other drivers, and URL drivers after the warning, fall back to the first suitable
            // address.
            return findPossibleValidInterface(isIPV6);
		}

		/// <summary>
		/// This method will attempt to resolve a local interface based on the given IP address. If the interface does not belong
		/// to the system, this method will attempt to find a local interface that has been configured on the system. 
		/// If a local interface is not found, NULL will be returned.
		/// </summary>
		/// <param name="ipAddress">The ip address passed as the local binding interface</param>
		/// <returns>The source IP address of the outbound connection</returns>
		static public IPAddress resolveLocalInterface(string ipAddress, bool isIPV6)
		{
			// IPAddress.Parse throws on a malformed string rather than returning null.
			return checkValidInterface(IPAddress.Parse(ipAddress),isIPV6);
		}


		/// <summary>
		/// This method will check if the interface address exists in the tables of the local system.
		/// </summary>
		/// <param name="inter">The IP address you want to check</param>
		/// <returns>The IP address if it exists as an interface</returns>
		static private IPAddress checkValidInterface(IPAddress inter, bool isIPV6)
		{
			NetworkInterface[] nifs = NetworkInterface.GetAllNetworkInterfaces();

			foreach(NetworkInterface nif in nifs)
			{
				// Only multicast-capable interfaces are considered, which leaves out some loopback
				// and tunnel adapters.
				if(nif.SupportsMulticast)
				{
                    if ((nif.Supports(NetworkInterfaceComponent.IPv4) && !isIPV6 ) || (nif.Supports(NetworkInterfaceComponent.IPv6) && isIPV6 == true))
                    {
                        IPInterfaceProperties props = nif.GetIPProperties();
                        foreach (IPAddressInformation address in props.UnicastAddresses)
                        {
                            if (address.Address.Equals(inter))
                            {
                                return inter;
                            }
                        }
                    }
				}
			}
			// An address that is not on any suitable interface is replaced by a guessed one rather
			// than rejected, so callers may get back a different address.
			return findPossibleValidInterface(isIPV6);
		}
	
		/// <summary>
		/// Find a valid ip address from the interfaces on the system
		/// </summary>
		/// <returns>A valid IP address</returns>
		static private IPAddress findPossibleValidInterface(bool isIPV6)
		{
			NetworkInterface[] nifs = NetworkInterface.GetAllNetworkInterfaces();
			foreach(NetworkInterface nif in nifs)
			{
				if(nif.SupportsMulticast)
				{
                    if ((nif.Supports(NetworkInterfaceComponent.IPv4) && !isIPV6) || (nif.Supports(NetworkInterfaceComponent.IPv6) && isIPV6 == true))
                    {
                        IPInterfaceProperties props = nif.GetIPProperties();
                        // Only the IPv4 loopback literal is skipped; the address-family check
                        // below decides everything else.
                        IPAddress localHost = IPAddress.Parse("127.0.0.1");
                        foreach (IPAddressInformation address in props.UnicastAddresses)
                        {
                            if (!address.Address.Equals(localHost))
                            {
                                if (address.Address.AddressFamily.Equals(AddressFamily.InterNetwork) && !isIPV6 || address.Address.AddressFamily.Equals(AddressFamily.InterNetworkV6) && isIPV6 == true)
                                {
                                    return address.Address;
                                }

                            }
                        }
                    }
				}
			}
			// Null when no interface has an address of the requested family.
			return null;
		}

	}

}

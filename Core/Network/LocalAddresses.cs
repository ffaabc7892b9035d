/*
 * This machine's IPv4 addresses on the interfaces that are up, loopback left out, for the list of
 * addresses the printer can be reached at.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ZebraEmulator.Core.Network;

public static class LocalAddresses
{
    public static IReadOnlyList<string> Get()
    {
        try
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .Distinct()
                .ToList();
        }
        catch (NetworkInformationException)
        {
            return [];
        }
    }
}

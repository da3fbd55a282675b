// Stand-in for an Android device: listens on TCP and serves the device side of the adb protocol,
// as adbd does on a device in TCP mode. Run as root (it chroots into its device root folder).
//
//   AndroidDevice ADDRESS PORT ROOT [--features=a,b,c] [--auth] [--state=device]
//                 [--product=NAME] [--model=NAME] [--device=NAME]
//
// PORT 0 takes a free port; the first line printed is "listening on ADDRESS:PORT". --state=bootloader starts
// the device in its bootloader: the port then answers fastboot over TCP (fastboot -s tcp:ADDRESS:PORT).
using System.Net;
using System.Net.Sockets;
using AndroidDevice;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: AndroidDevice ADDRESS PORT ROOT [--features=a,b,c] [--auth] [--state=device] [--product=P] [--model=M] [--device=D]");
    return 2;
}

var options = args.Skip(3).Where(a => a.StartsWith("--")).Select(a => a[2..].Split('=', 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : "");
var address = IPAddress.Parse(args[0]);
var device = new Device(args[2], address, options);
device.Prepare();
device.PrepareStorage();
await device.Boot();

var listener = new TcpListener(address, int.Parse(args[1]));
listener.Start();
Console.WriteLine($"listening on {listener.LocalEndpoint}");
await device.AcceptAll(listener);
return 0;

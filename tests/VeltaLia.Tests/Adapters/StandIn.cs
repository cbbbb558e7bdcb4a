/*
 * Starts a stub program from a stubs folder as a child process, then returns once the stub accepts
 * a TCP connection on the given loopback port. Dispose kills the process. FreePort supplies a port
 * to pass to the stub.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace VeltaLia.Tests.Adapters
{
	/// <summary>
	/// A stand-in server of stubs/ run as a child process on this machine (a net10.0 one through
	/// dotnet, a .exe through mono) until disposed.
	/// </summary>
	internal sealed class StandIn : IDisposable
	{
		private readonly Process process;

		internal StandIn(string name, int port, string arguments)
		{
			string dir = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
			// Walks up from the test assembly's folder until a parent folder contains stubs.
			while (!Directory.Exists(Path.Combine(dir, "stubs")))
				dir = Path.GetDirectoryName(dir);
			// Takes the first matching .dll in any build folder under bin, and looks for an .exe
			// only when no .dll is found.
			string[] files = Directory.GetFiles(Path.Combine(dir, "stubs", name, "bin"), name + ".dll", SearchOption.AllDirectories);
			if (files.Length == 0)
				files = Directory.GetFiles(Path.Combine(dir, "stubs", name, "bin"), name + ".exe", SearchOption.AllDirectories);
			// An .exe runs under mono, otherwise under dotnet. The path is quoted so that spaces
			// survive, and the caller's arguments follow it.
			ProcessStartInfo info = new ProcessStartInfo(files[0].EndsWith(".exe") ? "mono" : "dotnet", "\"" + files[0] + "\" " + arguments);
			info.UseShellExecute = false;
			process = Process.Start(info);
			// ready once it takes a connection
			for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end; Thread.Sleep(100))
				try { using (TcpClient client = new TcpClient("127.0.0.1", port)) return; }
				catch (SocketException) {}
			// Reached after about 10 seconds of refused connection attempts, made every 100 ms.
			throw new TimeoutException(name + " did not listen on 127.0.0.1:" + port);
		}

		internal static int FreePort()
		{
			// Port 0 makes the system pick a free loopback port, which is read and then released
			// for the stub to bind.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
			// Waits at most 2000 ms for the process to exit, even when it had already ended.
			process.WaitForExit(2000);
		}
	}
}

// Stands in for the MT4 terminal and its expert advisor, which cannot be had here: it starts
// MT4ExpertAdvisor.exe with the chart's Name=Value arguments, sends it ALLSYMBOLS from a data file
// (symbols.json), serves the program's outbound pipe and prints what arrives, sends each line typed
// on its input to the communication pipe (TRACKEDSYMBOLSVALUE: lines to the price pipe), and sends
// EXIT when its input ends. Without a HandleId argument its console window is the chart.
// Usage: Terminal.exe <MT4ExpertAdvisor.exe> <symbols file> Name=Value ...
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MT4ExpertAdvisor.Code;
using MT4ExpertAdvisor.Code.Model;
using Newtonsoft.Json;

namespace Terminal
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var arguments = args.Skip(2).ToList();
			var handleId = arguments.Where(a => a.StartsWith("HandleId=")).Select(a => a.Substring("HandleId=".Length)).FirstOrDefault();
			if (handleId == null)
			{
				handleId = GetConsoleWindow().ToString();
				arguments.Add("HandleId=" + handleId);
			}
			var outbound = new OutboundPipe($"Communication{handleId}_Outbound");
			Process.Start(new ProcessStartInfo(args[0], string.Join(" ", arguments.Select(a => $"\"{a}\""))) { UseShellExecute = false });

			var symbols = JsonConvert.DeserializeObject<List<SymbolInfo>>(File.ReadAllText(args[1]));
			Send($"Communication{handleId}", "ALLSYMBOLS:" + JsonConvert.SerializeObject(symbols));
			string line;
			while ((line = Console.ReadLine()) != null)
				Send(line.StartsWith("TRACKEDSYMBOLSVALUE:") ? $"Price{handleId}" : $"Communication{handleId}", line);
			Send($"Communication{handleId}", "EXIT");
			GC.KeepAlive(outbound);
		}

		/// <summary>
		/// Waits up to half a minute for the program to listen.
		/// </summary>
		private static void Send(string pipeName, string message)
		{
			try
			{
				using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
				pipe.Connect(30000);
				using var writer = new StreamWriter(pipe);
				writer.WriteLine(message);
				Console.WriteLine($"> {pipeName}: {message}");
			}
			catch (TimeoutException)
			{
				Console.WriteLine($"Nobody listens on {pipeName}.");
			}
		}

		[DllImport("kernel32.dll")]
		private static extern IntPtr GetConsoleWindow();

		/// <summary>
		/// Prints what the program sends to the terminal: INLINEMODE, INITCANDLES, orders from the page.
		/// </summary>
		private class OutboundPipe : AbstractPipe
		{
			public OutboundPipe(string name) : base(name)
			{
			}

			protected override Task HandleMessage(string message)
			{
				Console.WriteLine($"< {message}");
				return Task.CompletedTask;
			}
		}
	}
}

using wellevia.Interfaces;
using wellevia.Logging;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace wellevia.Services
{
	/// <summary>
	/// Lets only one copy run per install folder; a later copy forwards its arguments through a
	/// named pipe and exits.
	/// </summary>
	class SingleInstanceService
	{
		internal Action<string> OnArgumentsReceived;

		private readonly ILogger _log;
		private readonly IArgsService _argsService;
		private readonly string _pipeName;
		private readonly string _semaphoreName;
		//Need to store the reference for garbage collection, otherwise the semaphoreName is lost!
		private static Semaphore _semaphore;

		internal SingleInstanceService(ILogger log, IArgsService argsService)
		{
			_log = log;
			_argsService = argsService;
			// Hashing the base directory gives each install folder its own semaphore and pipe
			// names. Copies in different folders therefore run side by side.
			var appKey = GetSha256Hash(AppDomain.CurrentDomain.BaseDirectory);
			this._pipeName = @"Wellevia.Translation.Tool.PipeStream." + appKey;
			this._semaphoreName = "Wellevia.Translation.Tool." + appKey;
		}

		internal bool IsFirstInstance()
		{
			try
			{
				// The semaphore existing means a first copy is running, so this copy only forwards
				// its arguments.
				if (Semaphore.TryOpenExisting(_semaphoreName, out _semaphore))
				{
					SendArguments();
					return false;
				}
				// Creating the semaphore marks this process as the first copy; the listener starts
				// on a pool thread so startup is not blocked.
				_semaphore = new Semaphore(0, 1, _semaphoreName);
				Task.Run(ListenForArguments);
				return true;
			}
			catch (UnauthorizedAccessException)
			{
				// A semaphore that exists but cannot be opened is treated as another copy being
				// present.
				return false;
			}
		}

		/// <summary>
		/// Async method, reads messages to a pipe stream which will contain arguments. Call this method to listen to messages.
		/// </summary>
		private void ListenForArguments()
		{
			try
			{
				var ps = new PipeSecurity();
				//Only the current user may connect and write to the pipe.
				//For details cf. http://msdn.microsoft.com/en-us/library/system.io.pipes.namedpipeserverstream.aspx
				using (var currentIdentity = WindowsIdentity.GetCurrent())
				{
					ps.AddAccessRule(new PipeAccessRule(currentIdentity.User, PipeAccessRights.FullControl, AccessControlType.Allow));
				}
				// Message mode lets the reader tell where one sender's arguments end.
				using (var pipeServerStream = NamedPipeServerStreamAcl.Create(_pipeName, PipeDirection.In, -1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 0, 0, ps))
				{
					pipeServerStream.WaitForConnection();
					//Read incoming argument(-s)
					var buffer = new byte[1024];
					using (var ms = new MemoryStream())
					{
						string arg;
						// One message may be longer than the 1024-byte buffer, so reads go on
						// until IsMessageComplete and are joined in the MemoryStream.
						do
						{
							var byteCount = pipeServerStream.Read(buffer, 0, buffer.Length);
							ms.Write(buffer, 0, byteCount);
						}
						while (!pipeServerStream.IsMessageComplete);
						arg = Encoding.UTF8.GetString(ms.ToArray());
						// Runs on the listener thread, not the UI thread.
						OnArgumentsReceived(arg);
						pipeServerStream.Disconnect();
					}
				}
				// Each pipe serves one client; recursion opens a fresh pipe for the next copy. An
				// exception ends listening for good.
				ListenForArguments();
			}
			catch (Exception e)
			{
				_log.Error("Unexpected error while waiting for connections from a second instance.", e);
			}
		}

		/// <summary>
		/// Send arguments to an existing first instance.
		/// </summary>
		private void SendArguments()
		{
			var args = _argsService.GetArgValues();
			try
			{
				using (var pipeClient = new NamedPipeClientStream(@".", _pipeName, PipeDirection.Out, PipeOptions.None))
				{
					// Connect without a timeout blocks until the first copy's pipe is listening.
					pipeClient.Connect();
					if (pipeClient.IsConnected)
					{
						var outBuffer = Encoding.UTF8.GetBytes(args);
						pipeClient.Write(outBuffer, 0, outBuffer.Length);
					}
				}
			}
			catch (Exception e)
			{
				_log.Error("Unexpected error while signaling first instance.", e);
			}
		}

		/// <summary>
		/// Returns the sha256Hash of the given input.
		/// </summary>
		private static string GetSha256Hash(string input)
		{
			using (var sha256Hash = SHA256.Create())
			{
				var bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
				// 32 bytes give 64 uppercase hex characters with the dashes removed.
				return BitConverter.ToString(bytes).Replace("-", string.Empty);
			}
		}
	}
}

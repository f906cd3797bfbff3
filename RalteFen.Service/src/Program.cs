/*
 * Runs a console host that parses command-line options, chooses runtime-only or training mode,
 * builds the matching library access and control, and starts an HTTP service on the given
 * addresses. In training mode it can also host a separate runtime library access on the same
 * service, and it can auto-save workspaces on a timer. The main thread then blocks on one reset
 * event until Ctrl-C, the console close event or SIGINT sets it. It offers to save modified
 * workspaces, and the finally block disposes the service, controls and library access, including
 * after any early return inside the try.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;

using System.Linq;
using System.Timers;

using BeldeVia;
using BeldeVia.Common;
using BeldeVia.Common.CommandLine;
using BeldeVia.Local;
using BeldeVia.Runtime.Local;
using BeldeVia.Runtime.Remote.Service;
using BeldeVia.Training.Local;
using BeldeVia.Training.Remote.Service.Http;
using BeldeVia.Training.Service;
using BeldeVia.Remote.Service.Http;

namespace BeldeVia
{
	/// <summary>
	/// Holds the entry point and the native console control hook that Main uses while waiting for
	/// shutdown.
	/// </summary>
	class Program
	{
		/// <summary>
		/// The order matters: options are validated before anything native is created, then library
		/// access and control are built, then the service starts. Only after that does the process
		/// wait for the exit signal.
		/// </summary>
		static void Main(string[] args)
		{
			//Parse command line arguments
			var commandLine = new RalteFenServiceCommandLineOptions();
			try
			{
				// The defaults object is passed in, so the catch blocks below can still print its
				// HelpText when parsing fails.
				commandLine = CommandLineParser.Parse<RalteFenServiceCommandLineOptions>(args, commandLine, true);
			}
			catch (InvalidArgumentException ex)
			{
				// Invalid commandline parameter => Output the parsing error and the help text
				Console.ForegroundColor = ConsoleColor.Yellow;
				Console.WriteLine(ex.Message);
				Console.ResetColor();
				Console.WriteLine(commandLine.HelpText);
				return;
			}
			catch (LogicException ex)
			{
				// Break in case someone set mutual exclusive parameters
				Console.WriteLine(ex.Message);
				return;
			}

			// http addresses for the service
			var httpAddresses = "";
			// The addresses are kept twice: the list goes to the service, and the comma-joined
			// string is only for console output. For example, an HTTP address A and an HTTPS
			// address B give the string "A,B", while B alone gives "B".
			List<string> addresses = new List<string>();

			if (!string.IsNullOrEmpty(commandLine.HttpAddress.Value))
			{
				addresses.Add(commandLine.HttpAddress.Value);
				httpAddresses += commandLine.HttpAddress.Value;
			}
			if (!string.IsNullOrEmpty(commandLine.HttpsAddress.Value))
			{
				addresses.Add(commandLine.HttpsAddress.Value);
				httpAddresses += httpAddresses == ""
								? commandLine.HttpsAddress.Value
								: "," + commandLine.HttpsAddress.Value;
			}

			// The version check runs before the help check, so when both are set only the version
			// is printed.
			if (commandLine.VersionRequested.Value)
			{
				// Print versions of service and library
				var xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(BeldeVia.Local.LibraryAccess.Version());
				Console.WriteLine(new BeldeVia.Version(xmlDoc.DocumentElement));
				return;
			}

			if (commandLine.HelpRequested.Value)
			{
				// show help text when command line option is set
				Console.WriteLine(commandLine.HelpText);
				return;
			}

			// check impossible options combinations
			Console.WriteLine("RalteFen Suite Service:\n");
			// This rejects two kinds of input: a training workspace path together with
			// runtime-only mode, and GPU mode OFF together with either a byte-based memory
			// override or any listed GPU devices.
			if ((commandLine.RuntimeOnly.Value && !string.IsNullOrEmpty(commandLine.TrainingWorkspacePath.Value)) ||
					((commandLine.GpuMode.Value == GpuMode.OFF) &&
					 ((commandLine.OptimizedGpuMemoryOverride.Value == OptimizedGpuMemoryOverride.Bytes) ||
						commandLine.GpuDevices.Value.Any())))
			{
				Console.ForegroundColor = ConsoleColor.Yellow;
				Console.WriteLine("Invalid combination of command line options.\n");
				Console.ResetColor();
				return;
			}

			BeldeVia.Local.LibraryAccess libraryAccess = null;
			BeldeVia.Runtime.Local.Control runtimeControl = null;
			BeldeVia.Remote.Service.Http.Service service = null;

			BeldeVia.Local.Control control = null;

			try
			{
				Console.Title = "RalteFen Suite Service";
				// Ctrl-C is treated as ordinary input only on an interactive console, so the
				// key-reading thread further down can see it. With redirected input it stays a
				// cancel signal.
				if (!Console.IsInputRedirected)
				{
					Console.TreatControlCAsInput = true;
				}

				// Validate license
				if (!commandLine.RuntimeOnly.Value)
				{
					// The dongle is tested only when training mode was asked for and the process
					// is not Arm64. A failed test switches to runtime-only mode, while on Arm64
					// training mode is kept without a test.
					var process = RuntimeInformation.ProcessArchitecture;
					if (!process.Equals(Architecture.Arm64))
					{
						commandLine.RuntimeOnly.Value = !Dongle.Instance.TestRalteFenProductCode(Dongle.ProductCode.RalteFenSuiteRuntimeDongle);
					}
				}

				Console.ForegroundColor = ConsoleColor.White;
				Console.WriteLine("\nRalteFen Suite {0}Service\n", commandLine.RuntimeOnly.Value ? "Runtime " : "");
				Console.ResetColor();

				// Create library source for machine learning
				if (commandLine.RuntimeOnly.Value)
				{
					// runtime
					var runtimeWorkspaceManager = new BeldeVia.Runtime.Local.WorkspaceDirectory();
					if (!string.IsNullOrEmpty(commandLine.RuntimeWorkspacePath.Value))
					{
						runtimeWorkspaceManager.Path = commandLine.RuntimeWorkspacePath.Value;
					}
					libraryAccess = new BeldeVia.Runtime.Remote.Service.LibraryAccess(runtimeWorkspaceManager);
					// In runtime-only mode the shared libraryAccess must be a runtime LibraryAccess,
					// since the same object is cast here and later passed to the HTTP service.
					control = new BeldeVia.Runtime.Local.Control((BeldeVia.Runtime.Local.LibraryAccess)libraryAccess,
																																	commandLine.GpuMode.Value,
																																	commandLine.GpuDevices.Value.ToList(),
																																	commandLine.DebugLogging.Value);
					Console.WriteLine("Setting runtime workspace path to '{0}'", runtimeWorkspaceManager.Path);
				}
				else
				{
					// Training / Service mode
					var trainingWorkspaceManager = new BeldeVia.Training.Local.WorkspaceDirectory();
					if (!string.IsNullOrEmpty(commandLine.TrainingWorkspacePath.Value))
					{
						trainingWorkspaceManager.Path = commandLine.TrainingWorkspacePath.Value;
					}
					Console.WriteLine("Setting training workspace path to '{0}'", trainingWorkspaceManager.Path);
					// The training HTTP library access is cast to the training LibraryAccess for
					// the control. The same object is also the one later handed to the service.
					libraryAccess = new BeldeVia.Training.Remote.Service.Http.HttpLibraryAccess(trainingWorkspaceManager);
					control = new BeldeVia.Training.Local.Control((BeldeVia.Training.Local.LibraryAccess)libraryAccess,
																																	 commandLine.GpuMode.Value,
																																	 commandLine.GpuDevices.Value.ToList(),
																																	 commandLine.DebugLogging.Value);
					// Set train image cache
					if (!string.IsNullOrEmpty(commandLine.TrainingImageCachePath.Value))
					{
						// GlobalConfig takes "key=value" strings. The same form is used again for
						// max_process_count.
						control.GlobalConfig("training_image_cache_path=" + commandLine.TrainingImageCachePath.Value);
					}

					// Setup runtime service in the service commandline so people can access runtime through the service
					if (commandLine.EnableRuntime.Value)
					{
						// This runtime access is separate from libraryAccess. It gets its own
						// control, which is disposed on its own in the finally block.
						var runtimeWorkspaceManager = new BeldeVia.Runtime.Local.WorkspaceDirectory();
						if (!string.IsNullOrEmpty(commandLine.RuntimeWorkspacePath.Value))
						{
							runtimeWorkspaceManager.Path = commandLine.RuntimeWorkspacePath.Value;
						}
						var runtime = new BeldeVia.Runtime.Remote.Service.LibraryAccess(runtimeWorkspaceManager);
						runtimeControl = new BeldeVia.Runtime.Local.Control(runtime,
																														 commandLine.GpuMode.Value,
																														 commandLine.GpuDevices.Value.ToList(),
																														 commandLine.DebugLogging.Value);
						Console.WriteLine("Setting runtime workspace path to '{0}'", runtimeWorkspaceManager.Path);

						// Start runtime service within this process
						service = new BeldeVia.Remote.Service.Http.Service(BeldeVia.Local.LibraryImage.Factory, addresses.ToArray());
						service.Start(runtime);
					}
				}

				if (commandLine.DevelLogging.Value)
				{
					// Enable full debug output
					BeldeVia.Local.LibraryAccess.DebugInfos(DebugSink.Full, string.Empty);
				}

				// Zero or a negative count leaves the library's own process limit in place.
				if (commandLine.MaxProcessCount.Value > 0)
				{
					control.GlobalConfig("max_process_count=" + commandLine.MaxProcessCount.Value);
				}

				// version
				Console.WriteLine("Using library v{0}", control.CLibraryVersion);
				Console.WriteLine("Available/selected compute devices:");
				// The device list comes back as XML. The id attribute of every device element is
				// printed, and an empty list prints only the heading.
				var computeDevices = libraryAccess.ListComputeDevices(null);
				XmlDocument cdDoc = new XmlDocument();
				cdDoc.LoadXml(computeDevices);
				var cdNodes = cdDoc.SelectNodes("//device");
				if (cdNodes.Count > 0)
				{
					foreach (var node in cdNodes)
					{
						XmlElement element = node as XmlElement;
						Console.WriteLine("    {0}", element.GetAttribute("id"));
					}
				}
				// Compute devices are initialized with the GPU on only when this device list has
				// entries.
				if (commandLine.DLagen1Devices.Value.Count() > 0)
				{
					if (control != null)
					{
						control.InitializeComputeDevices(GpuMode.ON, commandLine.DLagen1Devices.Value.ToList());
					}
				}

				// Must be a licensed feature of RalteFen Suite and of course a supported GPU
				if ((commandLine.OptimizedGpuMemoryOverride.Value == OptimizedGpuMemoryOverride.Bytes) &&
						(commandLine.GpuMode.Value != GpuMode.OFF))
				{
					// When the license lacks GPU optimization, startup stops only if a megabyte
					// amount was given. The return still goes through the finally block, so
					// everything created so far is disposed.
					if (control.License.GPUOptimization)
					{
						if (commandLine.RuntimeOnly.Value)
						{
							(control as BeldeVia.Runtime.Local.Control).OptimizedGPUMemory(commandLine.OptimizedGpuMemoryBytes);
						}
						else
						{
							(control as BeldeVia.Training.Local.Control).OptimizedGPUMemory(commandLine.OptimizedGpuMemoryBytes);
						}
					}
					else
					{
						if (commandLine.OptimizedGpuMemoryMegaBytes.Value > 0)
						{
							Console.WriteLine("\nMissing license to enable optimized memory feature!");
							return;
						}
					}
				}

				{
					// Start http service

					if (service == null)
					{
						service = new BeldeVia.Remote.Service.Http.Service(BeldeVia.Local.LibraryImage.Factory, addresses.ToArray());
					}
					// In training mode the service gets the training access. In runtime-only mode
					// it gets the runtime access built earlier.
					service.Start(libraryAccess);

					System.Timers.Timer autosaveTimer = null;
					if (!commandLine.RuntimeOnly.Value)
					{
						if (commandLine.AutoSaveInterval.Value > 0)
						{
							Console.WriteLine("Auto saving of workspaces is performed every {0} minutes", commandLine.AutoSaveInterval.Value);

							autosaveTimer = new System.Timers.Timer();
							// Minutes are turned into milliseconds for the timer, so an interval
							// of 5 gives 300000.
							autosaveTimer.Interval = TimeSpan.FromMinutes(commandLine.AutoSaveInterval.Value).TotalMilliseconds;

							// Elapsed runs on a thread-pool thread. Only workspaces flagged as
							// modified since the last auto-save are saved, and Save(true) marks
							// these as auto-saves.
							autosaveTimer.Elapsed += (object o, System.Timers.ElapsedEventArgs a) =>
							{
								//Auto save workspaces that were modified since the last auto save
								foreach (BeldeVia.Training.IWorkspace w in (control as BeldeVia.Training.Local.Control).Workspaces)
								{
									if (w.IsModifiedSinceAutoSave)
									{
										w.Save(true);
									}
								}
							};

							autosaveTimer.Start();
						}
						else
						{
							Console.WriteLine("Auto saving of workspaces is disabled");
						}
					}

					Console.ForegroundColor = ConsoleColor.White;
					if (!commandLine.RuntimeOnly.Value)
					{
						Console.WriteLine("\nListening at " + httpAddresses + " for training requests");
					}
					if (service != null)
					{
						if (commandLine.RuntimeOnly.Value || commandLine.EnableRuntime.Value)
						{
							Console.WriteLine("Listening at " + httpAddresses + " for runtime requests");
						}
					}
					Console.ResetColor();

					// Every exit path below sets this one event, and the main thread waits on it
					// alone.
					ManualResetEvent exitEvent = new ManualResetEvent(false);

					// Stop on Ctrl-C
					if (!Console.IsInputRedirected)
					{
						// The delegate is kept in a static field so it stays reachable while
						// native code still holds it as a callback. Every event type is reported
						// as handled, and only type 2, which the message calls the window closing,
						// sets the exit event.
						handler = new ConsoleEventDelegate(eventType =>
						{
							if (eventType == 2)
							{
								Console.WriteLine("Console window closing, death imminent");
								exitEvent.Set();
								return true;
							}
							return true;
						});
						// Only Windows has a console control handler; elsewhere Ctrl-C is watched below.
						if (Environment.OSVersion.Platform == PlatformID.Win32NT)
						{
							SetConsoleCtrlHandler(handler, true);
						}
						Console.CancelKeyPress += (object o, ConsoleCancelEventArgs a) =>
						{
							exitEvent.Set();
						};
						// Because Ctrl-C arrives as input here, this thread reads keys without
						// echo until Control+C and then releases the main thread.
						Thread thread = new Thread(() =>
						{
							ConsoleKeyInfo key;
							do
							{
								key = Console.ReadKey(true);
							}
							while (key.Key != ConsoleKey.C || key.Modifiers != ConsoleModifiers.Control);

							exitEvent.Set();
						});
						thread.Start();
					}
					else
					{
						// With redirected input, Ctrl-C is not treated as input, so
						// CancelKeyPress (or, under Mono, SIGINT below) signals the exit event.
						Console.CancelKeyPress += (object o, ConsoleCancelEventArgs a) =>
						{
							Console.WriteLine("Ctrl-C (delegate) occured");
							exitEvent.Set();
						};
						// Mono raises no CancelKeyPress while input is redirected: wait for SIGINT with its Mono.Posix.
						var unixSignal = Type.GetType("Mono.Unix.UnixSignal, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
						if (unixSignal != null)
						{
							// Reflection finds the SIGINT value and builds a UnixSignal, used as a
							// WaitHandle, only when that type loads. Otherwise only CancelKeyPress
							// is relied on.
							var sigint = Enum.Parse(unixSignal.Assembly.GetType("Mono.Unix.Native.Signum"), "SIGINT");
							var signal = (WaitHandle)Activator.CreateInstance(unixSignal, sigint);
							new Thread(() =>
							{
								signal.WaitOne();
								Console.WriteLine("Ctrl-C (delegate) occured");
								exitEvent.Set();
							}) { IsBackground = true }.Start();
						}
					}
					// Told only once Ctrl-C is watched for, so that it is never missed.
					Console.WriteLine("\nHit Ctrl-C to stop ...");
					// The main thread blocks here until one of the handlers above signals
					// shutdown.
					exitEvent.WaitOne();

					// Shutdown
					if (autosaveTimer != null)
					{
						// The timer is stopped before the save prompt so an auto-save does not run
						// during the final save.
						autosaveTimer.Stop();
					}
				}

				// Ask to save unsaved workspaces
				if (!commandLine.RuntimeOnly.Value)
				{
					// The prompt appears only when some workspace is modified.
					if ((control as BeldeVia.Training.Local.Control).Workspaces.Any(w => w.IsModified))
					{
						Console.WriteLine("\nWrite unsaved changes to workspaces? (Y/n)");

						ConsoleKey key;
						do
						{
							// Keys are read until Y, N or Enter is pressed. Enter counts as yes,
							// so only N skips saving.
							key = Console.ReadKey(true).Key;
						}
						while (key != ConsoleKey.Y && key != ConsoleKey.N && key != ConsoleKey.Enter);

						if (key != ConsoleKey.N)
						{
							foreach (BeldeVia.Training.IWorkspace wsp in (control as BeldeVia.Training.Local.Control).Workspaces)
							{
								if (wsp.IsModified)
								{
									Console.Write(" saving '{0}' ... ", wsp.DisplayName);
									// Save(false) is the ordinary save, unlike the auto-save's
									// Save(true).
									wsp.Save(false);
									Console.WriteLine("done.");
								}
							}
						}
					}
				}
			}
			catch (BeldeVia.Exception ex)
			{
				// Library exceptions show only their message. The wait for a key happens only on
				// an interactive console, so a redirected run does not block.
				Console.WriteLine(ex.Message);
				Console.ForegroundColor = ConsoleColor.Red;
				Console.ForegroundColor = ConsoleColor.Yellow;
				if (!Console.IsInputRedirected)
				{
					Console.ResetColor();
					Console.WriteLine("Hit any key ...");
					Console.ReadKey(true);
				}
				return;
			}
			catch (System.Exception e)
			{
				// Any other exception is printed in full, stack trace included.
				Console.ForegroundColor = ConsoleColor.Red;
				Console.WriteLine(e);
				Console.ResetColor();
				Console.WriteLine("\nHit any key ...");
				if (!Console.IsInputRedirected)
				{
					Console.ReadKey(true);
				}
				return;
			}
			finally
			{
				// The HTTP service is disposed first, then the runtime control, the main control
				// and finally the library access, so the service stops before the objects it was
				// started with. Each is checked for null because startup may have stopped before
				// creating it.
				Console.WriteLine("\nShutting down service.\n");
				if (service != null)
				{
					service.Dispose();
				}

				if (runtimeControl != null)
				{
					runtimeControl.Dispose();
				}
				if (control != null)
				{
					control.Dispose();
				}
				if (libraryAccess != null)
				{
					libraryAccess.Dispose();
				}
			}
		}

		/// <summary>
		/// The integer is the console control event code passed by the native handler, and
		/// returning true marks it as handled.
		/// </summary>
		private delegate bool ConsoleEventDelegate(int eventType);
		static ConsoleEventDelegate handler;

		/// <summary>
		/// This is bound only on Win32NT, where Main calls it to register the close handler.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern bool SetConsoleCtrlHandler(ConsoleEventDelegate callback, bool add);
	}
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using SignalStudio;
using SignalStudio.Hardware.Capture;
using SignalStudio.Hardware.Playback;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PxiInstruments.Tests
{
    /// <summary>
    /// The host's part in the tests: a working folder holding the IVI configuration store and an empty licensing
    /// folder (Windows paths are single names under Mono), and the plug-in's exports composed as the example does.
    /// </summary>
    internal static class Host
    {
        public static readonly ApplicationBase Application = new ApplicationBase();

        /// <summary>The working folder of the tests.</summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "pxi-tests-" + Guid.NewGuid().ToString("N"));

        static Host()
        {
            var folder = Folder;
            // Under Mono a backslash is not a separator, so this rooted Windows path becomes one
            // file name inside the working folder. On Windows, Path.Combine would return the
            // rooted path unchanged.
            Directory.CreateDirectory(Path.Combine(folder, @"C:\Program Files\Agilent\licensing"));
            File.WriteAllText(Path.Combine(folder, @"C:\ProgramData\IVI Foundation\IVI\IviConfigurationStore.xml"),
@"<?xml version=""1.0""?>
<IviConfigStore>
  <DriverSessions>
    <IviDriverSession><Name>VSA1</Name><SoftwareModuleName>AgM9391</SoftwareModuleName><DriverSetup>Model=M9391A, M9350A, M9301A, M9214A</DriverSetup></IviDriverSession>
    <IviDriverSession><Name>VSA2</Name><SoftwareModuleName>AgM9393</SoftwareModuleName><DriverSetup>Model=M9393A, M9308A, M9365A, M9214A</DriverSetup></IviDriverSession>
  </DriverSessions>
</IviConfigStore>");
            // The current directory is process-wide, like the console and the environment variable
            // used below, so test parallelization is disabled for the assembly.
            Directory.SetCurrentDirectory(folder);
        }

        public static CaptureModel Capture(string displayName, string address)
        {
            // Single throws unless exactly one export has this display name.
            var model = Example.Program.Compose().GetExportedValues<CaptureModel>().Single(x => x.DisplayName == displayName);
            model.Parent = Application;
            model.Address = address;
            return model;
        }

        public static PlaybackModel Playback(string displayName, string address)
        {
            var model = Example.Program.Compose().GetExportedValues<PlaybackModel>().Single(x => x.DisplayName == displayName);
            model.Parent = Application;
            // Throws unless the model has exactly one sub model, which receives the address.
            model.SubModels().Single().Address = address;
            return model;
        }

        /// <summary>Runs an action with these key=value fields added to one resource's line of the simulated system's description.</summary>
        public static void Simulating(string resource, string fields, Action action)
        {
            var path = Path.Combine(Folder, "pxi-system.txt");
            // The trailing space keeps a resource from matching a longer name that starts with it.
            // Fields are appended to the end of the line.
            File.WriteAllLines(path, File.ReadAllLines(PxiSimulation.SimulatedSystem.Path).Select(line => line.StartsWith(resource + " ") ? line + " " + fields : line));
            Environment.SetEnvironmentVariable(PxiSimulation.SimulatedSystem.Variable, path);
            try
            {
                action();
            }
            finally
            {
                // Cleared even on failure so later tests read the default description again.
                Environment.SetEnvironmentVariable(PxiSimulation.SimulatedSystem.Variable, null);
            }
        }

        /// <summary>Invokes a view model's action by name as a click does, answering its dialog; returns what it printed.</summary>
        public static string Click(object viewModel, string action, string answer = "")
        {
            // A test thread has no synchronization context of its own, so one is set before the
            // screen is activated.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            ((Caliburn.Micro.Screen)viewModel).Activate();
            // Only public parameterless methods can be invoked. An unknown name makes GetMethod
            // return null.
            return OnConsole(() => viewModel.GetType().GetMethod(action).Invoke(viewModel, null), answer);
        }

        /// <summary>Runs an action with the console answering it; returns what it printed.</summary>
        public static string OnConsole(Action action, string answer)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            // With an empty answer, console reads see end of input.
            Console.SetIn(new StringReader(answer));
            try
            {
                action();
            }
            finally
            {
                // AutoFlush keeps later output from waiting in a buffer. Console input is not
                // restored.
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
                Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
            }
            return output.ToString();
        }

        /// <summary>Average power in dBm of I/Q in volts on 50 ohm.</summary>
        public static double Power(Complex[] samples)
        {
            StaticMethods.CalculatePAPR(samples, out double papr, out double average);
            return average;
        }

        /// <summary>A tone of the given amplitude (full scale 1), written to a file of the given kind.</summary>
        public static string Tone(string fileName, double amplitude, int samples = 1000)
        {
            // A phase step of 0.1 rad gives about 62.8 samples per turn, at a constant magnitude
            // of amplitude.
            var tone = Enumerable.Range(0, samples).Select(i => new Complex { Real = amplitude * Math.Cos(i * 0.1), Imaginary = amplitude * Math.Sin(i * 0.1) }).ToArray();
            var path = Path.GetFullPath(fileName);
            // Any other extension is written as text.
            if (fileName.EndsWith(".mat"))
                new SignalStudio.Engine.IQMatlabFile(path, "").WriteComplex64(tone);
            else
                new SignalStudio.Engine.IQTextFile(path).WriteComplex64(tone);
            return path;
        }
    }
}

/*
 * Runs the plug-in from the command line in place of its host. It sets the invariant culture and a
 * synchronization context, composes the plug-in assembly's MEF exports, and parents every capture
 * and playback model to one application object. With "list" it prints the models and drivers it
 * found. Otherwise it finds the model by kind and display name, then walks the remaining arguments
 * left to right: Name=value arguments go to Set, and anything else goes to Jobs.Run as a step. The
 * exit code is 0 on success, 1 when a step or setting throws, and 2 on bad arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using SignalStudio;
using SignalStudio.Hardware.Capture;
using SignalStudio.Hardware.Playback;

namespace Example
{
    /// <summary>
    /// Does the host's part for the plug-in: composes its exports, picks a model, sets its settings and runs jobs.
    /// </summary>
    public static class Program
    {
        private const string Usage =
@"usage: Example list
       Example capture|playback ""<display name>"" [Setting=value | step ...]
Settings are the model's properties (Address, Frequency, SampleRate, CaptureLength, RefPowerMode, Amplitude,
SampleClock, RFOutputEnabled, ArbEnabled, ...) or its instrument model's (ReferenceModuleAddress, ...).
Steps run in order: address, connect, ranges, couple, capture <file>, power, acp <offset:bandwidth,...>,
capability <rate> <bw> <samples>, reference, play <file>, trig, et, remove, errors, options, action <name>, disconnect.
address opens the model's address editors as the property grid does; each takes the listed address named on the console.";

        public static int Main(string[] args)
        {
            // Setting both the default for new threads and the current thread keeps number
            // formatting invariant in every thread the models may use.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // A console thread has no synchronization context of its own, so
            // SynchronizationContext.Current would be null. This base context posts callbacks to
            // the thread pool.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var application = new ApplicationBase();
            var container = Compose();
            var captures = container.GetExportedValues<CaptureModel>().ToList();
            var playbacks = container.GetExportedValues<PlaybackModel>().ToList();
            // The parent is set on every exported model before any of them is listed or used.
            captures.ForEach(x => x.Parent = application);
            playbacks.ForEach(x => x.Parent = application);

            // "list" is recognised only as the sole argument. With anything after it, the check
            // below prints the usage.
            if (args.Length == 1 && args[0] == "list")
            {
                captures.ForEach(x => Console.WriteLine("capture   {0,-18} {1,-8} {2}", x.DisplayName, x.Name, x.Sequence));
                playbacks.ForEach(x => Console.WriteLine("playback  {0,-18} {1,-8} {2}", x.DisplayName, x.Name, x.Sequence));
                container.GetExportedValues<Instrument>().ToList().ForEach(x => Console.WriteLine("driver    {0}", x.GetType().Name));
                return 0;
            }
            if (args.Length < 2 || (args[0] != "capture" && args[0] != "playback"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            // Display names must match exactly, including case, and the first match wins. A name
            // containing spaces has to be quoted as one argument.
            ModelBase model = args[0] == "capture"
                ? (ModelBase)captures.FirstOrDefault(x => x.DisplayName == args[1])
                : playbacks.FirstOrDefault(x => x.DisplayName == args[1]);
            if (model == null)
            {
                Console.Error.WriteLine("No {0} model named '{1}'.", args[0], args[1]);
                return 2;
            }

            try
            {
                // The queue is shared with Jobs.Run. For `capture "X" Frequency=1e9 connect
                // capture out.mat`, this loop sets Frequency, runs connect, then runs capture,
                // which consumes out.mat itself.
                var steps = new Queue<string>(args.Skip(2));
                while (steps.Count > 0)
                {
                    var step = steps.Dequeue();
                    // The split is at the first '=', so "Name=a=b" sets Name to "a=b".
                    if (step.Contains("="))
                        Set(model, step.Substring(0, step.IndexOf('=')), step.Substring(step.IndexOf('=') + 1));
                    else
                        Console.WriteLine(Jobs.Run(model, step, steps));
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Reflection calls such as Invoke and SetValue wrap the real exception in a
                // TargetInvocationException. Only one level is unwrapped, and steps already run
                // keep their effects.
                Console.WriteLine("error: " + (ex.InnerException ?? ex).Message);
                return 1;
            }
        }

        /// <summary>
        /// Composes the plug-in's MEF exports. The WPF views cannot load under Mono, so the catalog takes the types that do.
        /// </summary>
        public static CompositionContainer Compose()
        {
            Type[] types;
            try
            {
                types = typeof(PxiCaptureModel).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // GetTypes throws when any type of the assembly cannot load. The exception's Types
                // array then holds null in place of each such type, and those nulls are dropped
                // here.
                types = ex.Types.Where(x => x != null).ToArray();
            }
            return new CompositionContainer(new TypeCatalog(types));
        }

        /// <summary>
        /// Sets a property of the model, or else of its instrument model, as the host's property grid does.
        /// </summary>
        public static void Set(ModelBase model, string name, string value)
        {
            object target = model;
            // The model's own property is preferred. The instrument model is searched only when
            // the model has no writable public property of that exact, case-sensitive name.
            var property = model.GetType().GetProperty(name);
            if (property == null || !property.CanWrite)
            {
                target = Jobs.Instrument(model);
                property = target.GetType().GetProperty(name) ?? throw new ArgumentException("No setting named " + name);
            }
            // The type's converter parses the text without regard to culture. For example, "1e9"
            // becomes a double 1e9, "True" becomes a bool, and an enum takes its member name.
            property.SetValue(target, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value));
        }
    }
}

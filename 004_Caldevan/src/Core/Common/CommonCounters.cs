/*
 * Sets up six Windows performance counters for connection pools and failed operations, and removes
 * their instances when the AppDomain unloads or the process exits. A derived class calls the
 * protected constructor, which hooks the shutdown events, and then InitCounters with its category
 * name and help text; until InitCounters runs, every counter field is null. InitCounters creates
 * the multi-instance category if it does not exist, builds one instance name per process, and
 * wraps each counter in a CounterInstance. A CounterInstance with no underlying PerformanceCounter
 * turns every call into a no-op, so failures at setup leave the counters inert rather than
 * throwing later.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;

namespace Core.Common
{
#pragma warning disable 1591

    /// <summary>
    /// Provides a base class for defining custom performance
    /// counters for a .NET Framework data provider.
    /// </summary>
    public class CommonCounters
    {
        internal const string RevisionTag = "$Revision$";

        /// <summary>
        /// Assigned only by InitCounters; each stays null until then, and DisposCounter skips
        /// nulls.
        /// </summary>
        internal CounterInstance PoolCountCounter;
        internal CounterInstance PooledConnectionCounter;
        internal CounterInstance AllConnectionCounter;
        internal CounterInstance PeakConnectionCounter;
        internal CounterInstance FailedConnectCounter;
        internal CounterInstance FailedCommandCounter;

        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.AppDomain.add_ProcessExit", Justification = "signaling server process exiting")]
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.AppDomain.add_DomainUnload", Justification = "signaling server process exiting")]
        protected CommonCounters()
        {
            // Dispose can be reached from more than one of these events, so it may run more than
            // once; the handlers also keep this object referenced for the life of the AppDomain.
            AppDomain.CurrentDomain.DomainUnload += this.OnDomainUnload;
            AppDomain.CurrentDomain.ProcessExit += this.OnProcessExit;
            AppDomain.CurrentDomain.UnhandledException += this.OnProcessExit;
        }

        /// <summary>
        /// InitCounters
        /// </summary>
        protected void InitCounters(string categoryName, string categoryHelp)
        {
            string instanceName;
            try
            {
                // An existing category is used as it is; the six counter definitions are only
                // registered when the category has to be created.
                if (!PerformanceCounterCategory.Exists(categoryName))
                {
                    CounterCreationDataCollection counterData = new CounterCreationDataCollection();
                    counterData.Add(CounterDefinitions.PoolCountData);
                    counterData.Add(CounterDefinitions.PooledConnectionData);
                    counterData.Add(CounterDefinitions.AllConnectionData);
                    counterData.Add(CounterDefinitions.PeakPooledConnectionData);
                    counterData.Add(CounterDefinitions.FailedConnectData);
                    counterData.Add(CounterDefinitions.FailedCommandData);

                    // MultiInstance lets each process publish its own instance, named by
                    // GetInstanceName, under one shared category.
                    PerformanceCounterCategory.Create(
                        categoryName,
                        categoryHelp,
                        PerformanceCounterCategoryType.MultiInstance,
                        counterData);
                }
            }
            catch (Exception)
            {
                // we need to ignore insuffient permissions
                categoryName = null;
            }
            if (null != categoryName)
            {
                instanceName = this.GetInstanceName();
            }
            else
            {
                instanceName = null;
            }

            this.PoolCountCounter = new CounterInstance(
                categoryName, instanceName,
                CounterDefinitions.PoolCountData.CounterName,
                CounterDefinitions.PoolCountData.CounterType);

            this.PooledConnectionCounter = new CounterInstance(
                categoryName, instanceName,
                CounterDefinitions.PooledConnectionData.CounterName,
                CounterDefinitions.PooledConnectionData.CounterType);

            this.AllConnectionCounter = new CounterInstance(
                categoryName, instanceName,
                CounterDefinitions.AllConnectionData.CounterName,
                CounterDefinitions.AllConnectionData.CounterType);

            this.PeakConnectionCounter = new CounterInstance(
                categoryName, instanceName,
                CounterDefinitions.PeakPooledConnectionData.CounterName,
                CounterDefinitions.PeakPooledConnectionData.CounterType);

            this.FailedConnectCounter = new CounterInstance(
                categoryName, instanceName,
                CounterDefinitions.FailedConnectData.CounterName,
                CounterDefinitions.FailedConnectData.CounterType);

            this.FailedCommandCounter = new CounterInstance(
                categoryName, instanceName,
                CounterDefinitions.FailedCommandData.CounterName,
                CounterDefinitions.FailedCommandData.CounterType);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public virtual void Dispose()
        {
            // Each counter's instance is removed through DisposCounter, which tolerates fields
            // that InitCounters never set.
            this.DisposCounter(this.PoolCountCounter);
            this.DisposCounter(this.PooledConnectionCounter);
            this.DisposCounter(this.AllConnectionCounter);
            this.DisposCounter(this.PeakConnectionCounter);
            this.DisposCounter(this.FailedConnectCounter);
            this.DisposCounter(this.FailedCommandCounter);
        }

        private void OnProcessExit(object sender, UnhandledExceptionEventArgs e)
        {
            // Only an unhandled exception that ends the runtime removes the counter instances; a
            // non-terminating one leaves them in place.
            if ((null != e) && e.IsTerminating)
            {
                this.Dispose();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification="slightly faster was to not trigger the security checkpoint")]
        private void OnProcessExit(object sender, EventArgs e)
        {
            this.Dispose();
        }

        /// <summary>
        /// Builds the per-process instance name from the entry assembly name, or the AppDomain
        /// friendly name when that is null or empty, plus the process id.
        /// </summary>
        private string GetInstanceName()
        {
            string instanceName = null;
            Assembly entryAsmbly = Assembly.GetEntryAssembly();
            AppDomain appDomain;

            if (null != entryAsmbly)
            {
                instanceName = entryAsmbly.GetName().Name;
            }

            if (CommonHelper.IsNullOrEmpty(instanceName))
            {
                appDomain = AppDomain.CurrentDomain;
                if (null != appDomain)
                {
                    instanceName = appDomain.FriendlyName;
                }
            }

            // For an entry assembly named "App (x64)" in process 4242, the result is "App
            // [x64][4242]"; parentheses become brackets and '#', '/' and '\' become underscores.
            instanceName = string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", instanceName, System.Diagnostics.Process.GetCurrentProcess().Id)
                .Replace('(', '[')
                .Replace(')', ']')
                .Replace('#', '_')
                .Replace('/', '_')
                .Replace('\\', '_');

            // Names longer than 127 characters keep only their first 127, so a long assembly name
            // can push the process id suffix off the end.
            if ((null != instanceName) && (127 < instanceName.Length))
            {
                instanceName = instanceName.Substring(0, 127);
            }

            return instanceName;
        }

        private void DisposCounter(CounterInstance e)
        {
            if (null != e)
            {
                e.RemoveInstance();
            }
        }

        private void OnDomainUnload(object sender, EventArgs e)
        {
            this.Dispose();
        }

        /// <summary>
        /// Holds the name, help text and type of each of the six counters; InitCounters reads the
        /// same objects both to create the category and to open each counter by name.
        /// </summary>
        private static class CounterDefinitions
        {
            internal static readonly CounterCreationData PoolCountData;
            internal static readonly CounterCreationData PooledConnectionData;
            internal static readonly CounterCreationData AllConnectionData;
            internal static readonly CounterCreationData PeakPooledConnectionData;
            internal static readonly CounterCreationData FailedConnectData;
            internal static readonly CounterCreationData FailedCommandData;

            /// <summary>
            /// Matches the six definitions built in the static constructor.
            /// </summary>
            internal const int CounterCount = 6;


            static CounterDefinitions()
            {
                // All six counters are NumberOfItems32, plain 32-bit values that Increment,
                // Decrement and RawValue change directly.
                PoolCountData = new CounterCreationData("Current # of Connection Pools", "Current number of pools associated with the process.", PerformanceCounterType.NumberOfItems32);
                PooledConnectionData = new CounterCreationData("Current # of Pooled Connections", "Current number of connections in all pools associated with the process", PerformanceCounterType.NumberOfItems32);
                AllConnectionData = new CounterCreationData("Current # of Pooled and Non-Pooled Connections", "Current number of connections, pooled or not.", PerformanceCounterType.NumberOfItems32);
                PeakPooledConnectionData = new CounterCreationData("Peak # of Pooled Connections", "The highest number of connections in all pools since the process started.", PerformanceCounterType.NumberOfItems32);
                FailedConnectData = new CounterCreationData("Total # of Failed Connects", "The total number of connection open attempts that have failed for any reason.", PerformanceCounterType.NumberOfItems32);
                FailedCommandData = new CounterCreationData("Total # of Failed Commands", "The total number of command executes that have failed for any reason.", PerformanceCounterType.NumberOfItems32);
            }
        }

        /// <summary>
        /// Wraps one writable counter, or none; every method checks the field for null first, so an
        /// instance that failed to open is silent.
        /// </summary>
        internal sealed class CounterInstance
        {
            private readonly PerformanceCounterType counterType;
            private PerformanceCounter counter;

            internal CounterInstance(string categoryName, string instanceName, string counterName, PerformanceCounterType counterType)
            {
                this.counterType = counterType;
                // On systems before Windows 2000 the counter is never created and only counterType
                // is kept.
                if (!CommonHelper.IsWindows2000OrLater)
                {
                    return;
                }
                try
                {
                    // A null or empty category or instance name, as InitCounters passes after a
                    // failed category setup, leaves the counter null.
                    if (!CommonHelper.IsNullOrEmpty(categoryName) && !CommonHelper.IsNullOrEmpty(instanceName))
                    {
                        this.counter = new PerformanceCounter();
                        this.counter.CategoryName = categoryName;
                        this.counter.CounterName = counterName;
                        this.counter.InstanceName = instanceName;
                        // The instance is tied to this process, and writing RawValue here resets
                        // it to zero on creation.
                        this.counter.InstanceLifetime = PerformanceCounterInstanceLifetime.Process;
                        this.counter.ReadOnly = false;
                        this.counter.RawValue = 0L;
                    }
                }
                catch (InvalidOperationException e)
                {
                    TraceLog.LogWarning(e);
                    this.counter = null;
                }
            }

            internal void DecrementCounter()
            {
                if (null != this.counter)
                {
                    this.counter.Decrement();
                }
            }

            internal void RemoveInstance()
            {
                if (null != this.counter)
                {
                    this.counter.RemoveInstance();
                }
            }

            internal void IncrementCounter()
            {
                if (null != this.counter)
                {
                    this.counter.Increment();
                }
            }

            /// <summary>
            /// Raises this counter to the other's raw value if it is larger: with this at 3 and
            /// other at 5 it becomes 5; with other at 2 it stays 3. other itself must not be null,
            /// since its counter field is read directly.
            /// </summary>
            internal void MergeMaxRawValue(CounterInstance other)
            {
                if ((null != this.counter) && (null != other.counter))
                {
                    long otherValue = other.counter.RawValue;
                    if (otherValue > this.counter.RawValue)
                    {
                        this.counter.RawValue = otherValue;
                    }
                }
            }
        }
    }
#pragma warning restore 1591
}

/*
 * Keeps Windows performance counters for the data provider: one set for this process and one
 * shared "_Global_" instance, in a category named after the provider. createCounters must run
 * before any update. Open calls it on every open, but it does its work once per process. It
 * creates the category with six counter definitions if the category is missing, then opens
 * writable counters into two static arrays. incrementCounter and decrementCounter update the
 * process and global copies of the same index. A failure during setup sets a flag that turns every
 * later update into a no-op.
 */
using System.Reflection;
using System.Security.Principal;
using System;
using System.Diagnostics;

namespace MiviTra.Common
{    
    class CCM
    {
        internal const string footprint = "$Revision:   1.5  $";

        //
        // Counter indexes
        // 

        internal const int CURRENT_POOLS = 0;
        /// <summary>
        /// These indexes address both counter arrays. m_counters has six slots (0 to 5) and
        /// m_globalCounters has five (0 to 4), so PEAK_POOLED_CONS has a slot only in the
        /// per-process array.
        /// </summary>
        internal const int CURRENT_POOLED_CONS = 1;
        internal const int CURRENT_CONS = 2;
        internal const int TOTAL_FAILED_CONS = 3;
        internal const int TOTAL_FAILED_CMDS = 4;
        internal const int PEAK_POOLED_CONS = 5;

        /// <summary>
        /// Per-process counters, opened under an instance named after the entry assembly. Every
        /// slot stays null until createCounters reaches the open step with a non-empty instance
        /// name.
        /// </summary>
        private static PerformanceCounter[] m_counters = new PerformanceCounter[6];
        /// <summary>
        /// Counters opened under the shared "_Global_" instance; there is no global peak slot.
        /// </summary>
        private static PerformanceCounter[] m_globalCounters = new PerformanceCounter[5];
        /// <summary>
        /// Set when setup throws; every later createCounters, incrementCounter and decrementCounter
        /// call then returns at once.
        /// </summary>
        private static bool exceptionOccured = false;
        /// <summary>
        /// Set before the try block, so a setup attempt that fails is never repeated.
        /// </summary>
        private static bool created = false;


        //
        // Counter names
        //
        private const string NAME_CURRENT_POOLS = "Current # of Connection Pools";
        /// <summary>
        /// Each name is used both to define the category and to open its counters, so the two uses
        /// must stay identical.
        /// </summary>
        private const string NAME_CURRENT_POOLED_CONS = "Current # of Pooled Connections";
        private const string NAME_CURRENT_CONS = "Current # of Pooled and Non-Pooled Connections";
        private const string NAME_PEAK_POOLED_CONS = "Peak # of Pooled Connections";
        private const string NAME_TOTAL_FAILED_CONS = "Total # of Failed Connects";
        private const string NAME_TOTAL_FAILED_CMDS = "Total # of Failed Commands";

        // counters creation method
        internal static void createCounters(string providerName)
        {
            // Locking on the type makes concurrent first opens wait, so the category is created
            // and the counters opened by one thread only.
            lock (typeof(CCM))
            {
                if (created)
                    return;

                if (exceptionOccured) return;

                // A null provider name returns before created is set, so a later call with a real
                // name can still run setup.
                if (providerName == null)
                    return;

                created = true;

                // A provider name of "X" gives the category "TalraRa X .NET Data Provider"; the
                // same text is passed below as the category's help string.
                string catName = "TalraRa " + providerName + " .NET Data Provider";
                try
                {
                    // Have to create the category first
                    if (!PerformanceCounterCategory.Exists(catName))
                    {
                        // The category is defined only when it does not exist yet. All six
                        // counters are NumberOfItems32 gauges, which hold a raw 32-bit value that
                        // can be incremented, decremented or set.
                        CounterCreationDataCollection ccdc = new CounterCreationDataCollection();
                        CounterCreationData ccd = new CounterCreationData();

                        ccd.CounterName = NAME_CURRENT_POOLS;
                        ccd.CounterHelp = "Current number of pools associated with the process.";
                        ccd.CounterType = PerformanceCounterType.NumberOfItems32;
                        ccdc.Add(ccd);

                        ccd = new CounterCreationData();
                        ccd.CounterName = NAME_CURRENT_POOLED_CONS;
                        ccd.CounterHelp = "Current number of connections in all pools associated with the process.";
                        ccd.CounterType = PerformanceCounterType.NumberOfItems32;
                        ccdc.Add(ccd);

                        ccd = new CounterCreationData();
                        ccd.CounterName = NAME_CURRENT_CONS;
                        ccd.CounterHelp = "Current number of connections, pooled or not.";
                        ccd.CounterType = PerformanceCounterType.NumberOfItems32;
                        ccdc.Add(ccd);

                        ccd = new CounterCreationData();
                        ccd.CounterName = NAME_PEAK_POOLED_CONS;
                        ccd.CounterHelp = "The highest number of connections in all pools since the process started.";
                        ccd.CounterType = PerformanceCounterType.NumberOfItems32;
                        ccdc.Add(ccd);

                        ccd = new CounterCreationData();
                        ccd.CounterName = NAME_TOTAL_FAILED_CONS;
                        ccd.CounterHelp = "The total number of connection open attempts that have failed for any reason.";
                        ccd.CounterType = PerformanceCounterType.NumberOfItems32;
                        ccdc.Add(ccd);

                        ccd = new CounterCreationData();
                        ccd.CounterName = NAME_TOTAL_FAILED_CMDS;
                        ccd.CounterHelp = "The total number of command executes that have failed for any reason.";
                        ccd.CounterType = PerformanceCounterType.NumberOfItems32;
                        ccdc.Add(ccd);

                        // If creating the category fails, for example for lack of rights, the
                        // catch below disables all counters.
                        PerformanceCounterCategory.Create(catName, catName, ccdc);
                    }

                    // The instance name comes from the entry assembly's simple name. When that is
                    // null or empty, which happens for instance when the entry assembly itself is
                    // null, the name falls back to the application domain's friendly name, and
                    // then to a fixed literal.
                    string instanceName = null;
                    Assembly asm = Assembly.GetEntryAssembly();
                    if (asm != null)
                        instanceName = asm.GetName().Name;
                    if (instanceName == null || instanceName == string.Empty)
                    {
                        instanceName = "JALRONIA";
                        AppDomain appDomain = AppDomain.CurrentDomain;
                        if (appDomain != null)
                            instanceName = appDomain.FriendlyName;
                    }
                    // With an empty name the per-process slots stay null and updates stop at the
                    // null check. The global counters are still opened below, but nothing updates
                    // them.
                    if (instanceName != null && instanceName != string.Empty)
                    {
                        // The false argument opens the counter writable, which Increment,
                        // Decrement and setting RawValue all need.
                        m_counters[CURRENT_POOLS] = new PerformanceCounter(catName,
                            NAME_CURRENT_POOLS,
                            instanceName, false);
                        m_counters[CURRENT_POOLED_CONS] = new PerformanceCounter(catName,
                            NAME_CURRENT_POOLED_CONS,
                            instanceName, false);
                        m_counters[CURRENT_CONS] = new PerformanceCounter(catName,
                            NAME_CURRENT_CONS,
                            instanceName, false);
                        m_counters[TOTAL_FAILED_CONS] = new PerformanceCounter(catName,
                            NAME_TOTAL_FAILED_CONS,
                            instanceName, false);
                        m_counters[TOTAL_FAILED_CMDS] = new PerformanceCounter(catName,
                            NAME_TOTAL_FAILED_CMDS,
                            instanceName, false);
                        m_counters[PEAK_POOLED_CONS] = new PerformanceCounter(catName,
                            NAME_PEAK_POOLED_CONS,
                            instanceName, false);
                    }

                    // Open a global counter
                    m_globalCounters[CURRENT_POOLS] = new PerformanceCounter(catName,
                           NAME_CURRENT_POOLS,
                           "_Global_", false);
                    m_globalCounters[CURRENT_POOLED_CONS] = new PerformanceCounter(catName,
                        NAME_CURRENT_POOLED_CONS,
                        "_Global_", false);
                    m_globalCounters[CURRENT_CONS] = new PerformanceCounter(catName,
                        NAME_CURRENT_CONS,
                        "_Global_", false);
                    m_globalCounters[TOTAL_FAILED_CONS] = new PerformanceCounter(catName,
                        NAME_TOTAL_FAILED_CONS,
                        "_Global_", false);
                    m_globalCounters[TOTAL_FAILED_CMDS] = new PerformanceCounter(catName,
                        NAME_TOTAL_FAILED_CMDS,
                        "_Global_", false);
                }
                catch(Exception)
                {
                    // Any exception, whether from category creation or from opening a counter,
                    // lands here.
                    exceptionOccured = true;
                    return;
                }
            } // lock(typeof(CCM))
        }

        /// <summary>
        /// Adds one to the process and global counters at counterId. A change to the pooled count
        /// also adds one to CURRENT_CONS in both instances and may raise the per-process peak.
        /// </summary>
        internal static void incrementCounter(int counterId)
        {
            if (exceptionOccured) return;

            // If setup returned early without creating counters, these entries are null and
            // the call is skipped.
            PerformanceCounter counter = m_counters[counterId];
            // The slot is null when setup was skipped or the instance name was empty.
            if (counter == null) return;
            counter.Increment();

            counter = m_globalCounters[counterId];
            counter.Increment();

            // Check the peak
            if (counterId == CURRENT_POOLED_CONS)
            {
                // Increment the CURRENT_CONS
                m_counters[CURRENT_CONS].Increment();
                m_globalCounters[CURRENT_CONS].Increment();

                // At this point counter refers to the global instance, so the peak is compared
                // with the global pooled count. For example, a global count of 7 against a stored
                // peak of 5 sets the peak to 7.
                if (counter.RawValue > m_counters[PEAK_POOLED_CONS].RawValue)
                    m_counters[PEAK_POOLED_CONS].RawValue = counter.RawValue;
            }
        }

        /// <summary>
        /// Mirrors incrementCounter, subtracting one from the process and global counters. The peak
        /// is never lowered.
        /// </summary>
        internal static void decrementCounter(int counterId)
        {
            if (exceptionOccured) return;

            PerformanceCounter counter = m_counters[counterId];
            if (counter == null) return;
            counter.Decrement();

            counter = m_globalCounters[counterId];
            counter.Decrement();

            // Removing a pooled connection also lowers the total connection count in both
            // instances.
            if (counterId == CURRENT_POOLED_CONS)
            {
                // Decrement the non-pooled counter
                m_counters[CURRENT_CONS].Decrement();
                m_globalCounters[CURRENT_CONS].Decrement();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SharpDX.DirectInput;
using Xunit;

namespace InputBindings.Tests
{
    public class JoystickMonitorTests
    {
        /// <summary>
        /// LetPollsPass sleeps Interval * 20, which is 100 ms, giving the monitor time to run
        /// several polls.
        /// </summary>
        private const int Interval = 5;

        /// <summary>
        /// Attaches a stand-in controller, runs JoystickMonitor over it with handlers that record
        /// what they are told, and shuts the monitor down on Dispose.
        /// </summary>
        private sealed class MonitorRun : IDisposable
        {
            public readonly JoystickState Live;
            private readonly List<string> reports = new List<string>();
            private int deviceIndex;

            public MonitorRun(string instanceName, int buttons, int hats, params Guid[] axes)
            {
                Live = DirectInput.AttachController(instanceName, buttons, hats, axes);
            }

            public MonitorRun Start()
            {
                JoystickMonitor.Initialize(
                    (device, index, value) => Record(device, "button " + index + "=" + value),
                    (device, index, value) => Record(device, "hat " + index + "=" + value),
                    (device, axis, value) => Record(device, axis + "=" + value),
                    Interval);
                // The controller was attached in the constructor, before Initialize, and the stub
                // never removes controllers. So the last device is this run's.
                deviceIndex = JoystickMonitor.Devices.Count - 1;
                return this;
            }

            /// <summary>
            /// Reports arrive while the test thread sleeps in WaitFor, so the list is locked for
            /// both writing and counting.
            /// </summary>
            private void Record(int device, string report)
            {
                lock (reports)
                {
                    reports.Add(device + ":" + report);
                }
            }

            public int Count(string report)
            {
                lock (reports)
                {
                    // The whole string must match, including the device prefix, for example
                    // "2:button 35=1".
                    return reports.FindAll(r => r == deviceIndex + ":" + report).Count;
                }
            }

            public int CountStartingWith(string prefix)
            {
                lock (reports)
                {
                    return reports.FindAll(r => r.StartsWith(deviceIndex + ":" + prefix)).Count;
                }
            }

            public bool WaitFor(string report)
            {
                var clock = Stopwatch.StartNew();
                // Checks every millisecond for up to 5 s. On timeout it returns false, and the
                // Assert.True that called it fails.
                while (Count(report) == 0 && clock.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(1);
                }
                return Count(report) > 0;
            }

            public void LetPollsPass()
            {
                Thread.Sleep(Interval * 20);
            }

            public void Dispose()
            {
                JoystickMonitor.Shutdown();
            }
        }

        [Fact]
        public void ChangesAreReportedUntilShutdown()
        {
            var run = new MonitorRun("Stand-in stick", 40, 1, ObjectGuid.XAxis, ObjectGuid.Slider);
            using (run.Start())
            {
                run.Live.Buttons[35] = true;
                run.Live.PointOfViewControllers[0] = 9000;
                run.Live.Sliders[0] = 20000;
                Assert.True(run.WaitFor("button 35=1"));
                Assert.True(run.WaitFor("hat 0=9000"));
                Assert.True(run.WaitFor("slider=20000"));
                run.Live.Buttons[35] = false;
                Assert.True(run.WaitFor("button 35=0"));
            }
            // After Shutdown, a change to the live state must produce no report.
            run.Live.Buttons[1] = true;
            run.LetPollsPass();
            Assert.Equal(0, run.Count("button 1=1"));
        }

        [Fact]
        public void HeldButtonIsReportedOnce()
        {
            using (var run = new MonitorRun("Stand-in stick", 4, 0).Start())
            {
                run.Live.Buttons[3] = true;
                Assert.True(run.WaitFor("button 3=1"));
                run.LetPollsPass();
                // The button stays held through many polls but is counted only once, so only
                // changes are reported.
                Assert.Equal(1, run.Count("button 3=1"));
            }
        }

        [Fact]
        public void AxisIsReportedOnlyWhenItMovesTheThresholdFromItsLastValue()
        {
            var run = new MonitorRun("Stand-in stick", 1, 4, ObjectGuid.XAxis);
            // A centred stick at start is primed, not reported.
            run.Live.X = 32767;
            using (run.Start())
            {
                // A move of 1000 from the primed value 32767 is not reported. A move of 1100 is
                // reported with its new value: 32767 + 1100 = 33867.
                run.Live.X = 32767 + 1000;
                run.LetPollsPass();
                Assert.Equal(0, run.CountStartingWith("XAxis="));
                run.Live.X = 32767 + 1100;
                Assert.True(run.WaitFor("XAxis=33867"));
                Assert.Equal(1, run.CountStartingWith("XAxis="));
            }
        }

        [Fact]
        public void X56ReportsNoButtonPast33()
        {
            using (var run = new MonitorRun("Stand-in X-56 stick", 40, 0).Start())
            {
                // Both buttons change in the same poll. Waiting for button 32 proves that poll has
                // run, so if button 33 has no report, the monitor dropped it.
                run.Live.Buttons[33] = true;
                run.Live.Buttons[32] = true;
                Assert.True(run.WaitFor("button 32=1"));
                run.LetPollsPass();
                Assert.Equal(0, run.Count("button 33=1"));
            }
        }

        [Fact]
        public void StoredKeyNamesSurviveDisplayAndBack()
        {
            // Initialize builds the name tables that the conversions below read.
            JoystickMonitor.Initialize(interval: 1);
            JoystickMonitor.Shutdown();
            Assert.Equal("Num_7", JoystickMonitor.ToDisplayName("VK_NUMPAD7"));
            // ToDisplayName also maps a display name: Num_7 becomes home. The loop checks only
            // that stored names survive going to display form and back.
            Assert.Equal("home", JoystickMonitor.ToDisplayName("Num_7"));
            foreach (string stored in JoystickMonitor.KeyNames.Values)
            {
                Assert.Equal(stored, JoystickMonitor.ToVirtualKeyName(JoystickMonitor.ToDisplayName(stored)));
            }
        }
    }
}

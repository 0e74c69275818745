using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using evdaro.Assorted;
using evdaro.Logging;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests
{
    /// <summary>
    /// Tests of the evdaro framework foundation: Logging files, Events.OnEvent marshalling, fixed-width strings.
    /// </summary>
    [TestClass]
    public class FrameworkTests
    {
        [TestMethod]
        public void LoggingAppendsEntriesToTheDatedFileFromManyThreads()
        {
            // A "Logs" folder under a unique folder. finally deletes the parent so both go.
            string folder = Path.Combine(Path.GetTempPath(), "FrameworkTests_" + Guid.NewGuid().ToString("N"), "Logs");
            try
            {
                string day = DateTime.Now.ToString("yyyy-MM-dd");
                // The last argument makes this the default logging, replaced only by another
                // instance that sets it.
                var logging = new Logging(null, folder, "IDCam", true);
                Assert.AreSame(logging, Logging.DefaultLogging);

                logging.Log("Starting to update licenses", false);
                logging.Log(LogTypes.Warning, "Axis camera not configured", "LicenseManager", false);
                // Writes the "[Exception]" line, then the exception type and message, then inner
                // exceptions indented four spaces.
                logging.Log("Could not load frame", new IOException("outer", new InvalidOperationException("inner")));
                logging.LogLine("IP: 127.0.0.1; Model: M1125");
                Parallel.For(0, 200, i => logging.LogLine("line " + i));

                string file = Path.Combine(folder, "IDCam_" + day + ".log");
                Assert.IsTrue(File.Exists(file), "one file per day, named after the log and the date");
                string[] lines = File.ReadAllLines(file);
                StringAssert.EndsWith(lines[0], "[Information] Starting to update licenses");
                StringAssert.StartsWith(lines[0], day + " ");
                StringAssert.EndsWith(lines[1], "[Warning] LicenseManager: Axis camera not configured");
                StringAssert.EndsWith(lines[2], "[Exception] Could not load frame");
                Assert.AreEqual("IOException: outer", lines[3]);
                Assert.IsTrue(lines.Contains("    InvalidOperationException: inner"), "inner exception indented below the outer one");
                Assert.IsTrue(lines.Contains("IP: 127.0.0.1; Model: M1125"), "LogLine writes the line as given");
                // Every parallel line arrives whole and once.
                CollectionAssert.AreEquivalent(Enumerable.Range(0, 200).Select(i => "line " + i).ToList(), lines.Where(l => l.StartsWith("line ")).ToList());

                // Created without setAsDefault. It writes its own dated file and leaves the
                // default alone.
                var second = new Logging(null, folder, "Other", false);
                Assert.AreSame(logging, Logging.DefaultLogging, "only setAsDefault replaces the default");
                second.LogLine("x");
                Assert.IsTrue(File.Exists(Path.Combine(folder, "Other_" + day + ".log")));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        [TestMethod]
        public void OnEventRunsHandlersOnTheSynchronizingThreadWhenAnInvokeIsRequired()
        {
            // Disposing completes the queue, which ends the synchronizer's thread.
            using (var sync = new ThreadSynchronizer())
            {
                var calls = new List<Tuple<object, string, int>>();
                EventHandler<LineEventArgs> handler = (s, e) => calls.Add(Tuple.Create(s, e.Line, Thread.CurrentThread.ManagedThreadId));
                var sender = new object();

                // Required is true and this is not the synchronizer's thread, so the call goes
                // through Invoke, counted in Invokes.
                Events.OnEvent(handler, sender, new LineEventArgs("marshalled"), sync);
                Assert.AreEqual(1, sync.Invokes);
                Assert.AreSame(sender, calls[0].Item1);
                Assert.AreEqual("marshalled", calls[0].Item2);
                Assert.AreEqual(sync.ThreadId, calls[0].Item3, "the handler ran on the synchronizing thread");

                // The extension form, and a synchronizer that needs no invoke: the handler runs directly.
                sync.Required = false;
                // Neither call invokes, so Invokes stays 1 and the handler runs on the test
                // thread.
                handler.OnEvent(sender, new LineEventArgs("direct"), sync);
                Events.OnEvent(handler, sender, new LineEventArgs("no sync"));
                Assert.AreEqual(1, sync.Invokes);
                Assert.AreEqual(Thread.CurrentThread.ManagedThreadId, calls[1].Item3);
                CollectionAssert.AreEqual(new[] { "marshalled", "direct", "no sync" }, calls.Select(c => c.Item2).ToArray());

                // Nobody subscribed: nothing is invoked.
                sync.Required = true;
                // A null handler returns without touching the synchronizer.
                Events.OnEvent((EventHandler<LineEventArgs>)null, sender, new LineEventArgs("none"), sync);
                Events.OnEvent((EventHandler)null, sender, EventArgs.Empty);
                Assert.AreEqual(1, sync.Invokes);

                EventArgs plain = null;
                EventHandler plainHandler = (s, e) => plain = e;
                // The non-generic EventHandler form passes the args through as given.
                plainHandler.OnEvent(sender, EventArgs.Empty);
                Assert.AreSame(EventArgs.Empty, plain);
            }
        }

        [TestMethod]
        public void TrimFitsTextsToFixedWidthFields()
        {
            // Padding on the side away from the alignment, as the Daldemex and scoreboard lines need it.
            Assert.AreEqual("0012", "12".Trim(4, StringExtensions.enumAlignment.Right, "0", false));
            Assert.AreEqual("1--", "1".Trim(3, StringExtensions.enumAlignment.Left, "-", false));
            Assert.AreEqual("  12", "12".Trim(4));
            Assert.AreEqual("    ", "".Trim(4));
            // Null is padded like an empty string.
            Assert.AreEqual("  ", ((string)null).Trim(2, StringExtensions.enumAlignment.Left, " "));
            // A longer pad text is repeated and cut.
            Assert.AreEqual("AB12345678901", "AB".Trim(13, StringExtensions.enumAlignment.Left, "1234567890"));
            // Cutting keeps the aligned side.
            Assert.AreEqual("Ath", "Athletica".Trim(3, StringExtensions.enumAlignment.Left, "_"));
            // Right alignment keeps the right end: "12345" to width 4 is "2345".
            Assert.AreEqual("2345", "12345".Trim(4, StringExtensions.enumAlignment.Right, "0", culture: false));
            // Width 0 gives an empty string.
            Assert.AreEqual("", "abc".Trim(0, StringExtensions.enumAlignment.Left, " "));
            // With culture a letter and its combining accent count as one character.
            Assert.AreEqual("e\u0301  ", "e\u0301".Trim(3, StringExtensions.enumAlignment.Left, " "));
            Assert.AreEqual("e\u0301 ", "e\u0301".Trim(3, StringExtensions.enumAlignment.Left, " ", false));
            // Width 1 keeps the whole element, accent included.
            Assert.AreEqual("e\u0301", "e\u0301xyz".Trim(1, StringExtensions.enumAlignment.Left, " "));

            Assert.IsTrue(((string)null).IsNullOrEmpty());
            Assert.IsFalse(StringExtensions.IsNullOrEmpty(" "));
        }

        [TestMethod]
        public void ToBibReadsTheFirstNumber()
        {
            Assert.AreEqual(12, " 12".ToBib());
            // Only the first run of digits counts: "A7b3" gives 7.
            Assert.AreEqual(7, "A7b3".ToBib());
            Assert.AreEqual(0, "none".ToBib());
            Assert.AreEqual(0, ((string)null).ToBib());
            // 99999999999 is above int.MaxValue (2147483647), so 0 comes back instead of an
            // overflow.
            Assert.AreEqual(0, "99999999999".ToBib(), "too large for an int");
        }

        class LineEventArgs : EventArgs
        {
            public LineEventArgs(string line)
            {
                Line = line;
            }

            public string Line { get; }
        }

        /// <summary>
        /// An ISynchronizeInvoke that runs invoked delegates on its own thread, like a UI dispatcher.
        /// </summary>
        class ThreadSynchronizer : ISynchronizeInvoke, IDisposable
        {
            readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new System.Collections.Concurrent.BlockingCollection<Action>();
            readonly Thread thread;

            public ThreadSynchronizer()
            {
                // A background thread does not keep the test process alive. The loop ends once
                // CompleteAdding is called.
                thread = new Thread(() => { foreach (Action action in queue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
                thread.Start();
            }

            public bool Required { get; set; } = true;

            public int Invokes { get; private set; }

            public int ThreadId => thread.ManagedThreadId;

            /// <summary>
            /// A call from the synchronizer's own thread never needs an invoke. Queuing to itself
            /// and waiting would block forever.
            /// </summary>
            public bool InvokeRequired => Required && Thread.CurrentThread != thread;

            public object Invoke(Delegate method, object[] args)
            {
                Invokes++;
                object result = null;
                using (var done = new ManualResetEventSlim())
                {
                    // Invoke blocks until the delegate has run on the synchronizer's thread and
                    // its result is captured.
                    queue.Add(() => { result = method.DynamicInvoke(args); done.Set(); });
                    done.Wait();
                }
                return result;
            }

            /// <summary>
            /// Only the synchronous Invoke is supported.
            /// </summary>
            public IAsyncResult BeginInvoke(Delegate method, object[] args) => throw new NotSupportedException();

            public object EndInvoke(IAsyncResult result) => throw new NotSupportedException();

            public void Dispose() => queue.CompleteAdding();
        }
    }
}

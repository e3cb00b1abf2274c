/*
 * Tests two parts of torsatra.Common. NinjectContext builds its bindings from an XML file written
 * to a temp path: named and unnamed bindings resolve, unknown names give null, and an unknown type
 * fails unless told to be ignored. WorkerMgr runs its workers one after another and reports each
 * start and end, then one completion. The first exception stops the run and is carried into the
 * completion event, and disposing the manager disposes each worker once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using torsatra.Common.Component;
using torsatra.Common.Configuration;
using Xunit;

namespace SOLDERA.Tests.Common
{
    /// <summary>
    /// Name tells the assertions which implementation a binding resolved to.
    /// </summary>
    public interface IReportStore { string Name { get; } }
    public class FileReportStore : IReportStore { public string Name { get { return "file"; } } }
    public class FtpReportStore : IReportStore { public string Name { get { return "ftp"; } } }

    public class BindingTests
    {
        static string Bindings(params string[] binds)
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(file, "<configuration><module>" + string.Concat(binds) + "</module></configuration>");
            return file;
        }

        static string Bind(string to, string name = null)
        {
            // A call without a name writes no bind_name attribute, giving an unnamed binding,
            // which the parameterless Get resolves.
            return "<bind name=\"b\" service=\"SOLDERA.Tests.Common.IReportStore, SOLDERA.Tests\" to=\"SOLDERA.Tests.Common." + to + ", SOLDERA.Tests\"" + (name == null ? "" : " bind_name=\"" + name + "\"") + "/>";
        }

        [Fact]
        public void ResolvesAnInterfaceFromTheBindingsFile()
        {
            // Get by the name "remote" must pick FtpReportStore even though an unnamed
            // FileReportStore binding comes first. TryGet with an unbound name gives null instead
            // of throwing. Get of an interface with no binding at all must throw.
            NinjectContext.Init(Bindings(Bind("FileReportStore"), Bind("FtpReportStore", "remote")));
            Assert.Equal("ftp", NinjectContext.Instance.Get<IReportStore>("remote").Name);
            Assert.Null(NinjectContext.Instance.TryGet<IReportStore>("none"));
            Assert.ThrowsAny<Exception>(() => NinjectContext.Instance.Get<IDisposable>());

            // A second Init with a file holding only the unnamed binding must be what the
            // following Get sees.
            NinjectContext.Init(Bindings(Bind("FileReportStore")));
            Assert.Equal("file", NinjectContext.Instance.Get<IReportStore>().Name);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnUnknownTypeFailsUnlessIgnoredAndThenOnlyItsBindingIsSkipped(bool ignore)
        {
            // NoSuchStore is not a type in the test assembly, so Init fails unless ignore is true.
            // With ignore, the "remote" binding after it must still resolve.
            string file = Bindings(Bind("NoSuchStore"), Bind("FtpReportStore", "remote"));
            Exception error = Record.Exception(() => NinjectContext.Init(file, ignore));
            Assert.Equal(ignore, error == null);
            if (ignore) Assert.NotNull(NinjectContext.Instance.TryGet<IReportStore>("remote"));
            // A bind with only a service attribute, and no valid type, must throw under Init's
            // default for ignoring.
            Assert.ThrowsAny<Exception>(() => NinjectContext.Init(Bindings("<bind service=\"x\"/>")));
        }
    }

    public class WorkerTests
    {
        /// <summary>
        /// Logs its name into the shared list when run and when disposed, so the tests can see
        /// which workers ran, in what order, and how often each was disposed. Fail throws after
        /// logging.
        /// </summary>
        class Step : Worker
        {
            public List<string> Log;
            public string Name;
            public bool Fail;
            public override void DoWork() { Log.Add(Name); if (Fail) throw new InvalidOperationException(Name + " failed"); }
            public override void Dispose() { Log.Add("dispose " + Name); }
        }

        /// <summary>
        /// The events are collected into plain strings and returned once DoWorkList returns, so the
        /// assertions rely on every event having been raised by then.
        /// </summary>
        static List<string> Run(WorkerMgr mgr)
        {
            var events = new List<string>();
            mgr.WorkItemStarted += (s, e) => events.Add("start " + ((Step)s).Name);
            mgr.WorkItemFinished += (s, e) => events.Add("end " + ((Step)s).Name + (e.Exception == null ? "" : ": " + e.Exception.Message));
            // " by worker" is added only when e.Worker is set; none of the expected strings
            // contains it.
            mgr.WorkerCompleted += (s, e) => events.Add("completed" + (e.Exception == null ? "" : ": " + e.Exception.Message + (e.Worker == null ? "" : " by worker")));
            mgr.DoWorkList();
            return events;
        }

        [Fact]
        public void RunsWorkersInOrderAndReportsTheirEnd()
        {
            var log = new List<string>();
            var mgr = new WorkerMgr();
            mgr.Add(new Step { Log = log, Name = "a" });
            mgr.Add(new Step { Log = log, Name = "b" });
            // Each worker's start and end come before the next worker starts, and exactly one
            // "completed" closes the list.
            Assert.Equal(new[] { "start a", "end a", "start b", "end b", "completed" }, Run(mgr));
            // Dispose is called twice, yet the log shows one dispose per worker, after both runs.
            mgr.Dispose();
            mgr.Dispose();
            Assert.Equal(new[] { "a", "b", "dispose a", "dispose b" }, log);
        }

        [Fact]
        public void TheFirstErrorStopsTheRunAndIsReported()
        {
            var log = new List<string>();
            var mgr = new WorkerMgr();
            mgr.Add(new Step { Log = log, Name = "a", Fail = true });
            mgr.Add(new Step { Log = log, Name = "b" });
            // a's exception ends the run: b never starts and is never logged, and both a's end and
            // the completion carry a's message.
            Assert.Equal(new[] { "start a", "end a: a failed", "completed: a failed" }, Run(mgr));
            Assert.Equal(new[] { "a" }, log);
            // An empty manager still raises completion, with no exception.
            Assert.Equal(new[] { "completed" }, Run(new WorkerMgr()));
        }
    }
}

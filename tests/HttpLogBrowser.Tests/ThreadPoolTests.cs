using System;
using System.IO;
using System.Threading;
using Common;
using Xunit;

namespace HttpLogBrowser.Tests
{
    public class ThreadPoolTests
    {
        class CountJob : Job
        {
            public static int Count;
            public string Name;
            public override void Execute() { Interlocked.Increment(ref Count); }
            public override string ToString() { return Name; }
        }

        class FailingJob : Job
        {
            public override void Execute() { throw new InvalidOperationException("job broke"); }
        }

        [Fact]
        public void EveryJobRunsAndFailuresAreRaised()
        {
            var pool = new Common.ThreadPool();
            Exception failure = null;
            pool.OnJobFailed = ex => failure = ex;
            CountJob.Count = 0;
            pool.Start(3);
            for (int i = 0; i < 50; i++)
                pool.Produce(new CountJob());
            pool.Produce(new FailingJob());
            pool.Stop();
            pool.Wait();

            Assert.Equal(50, CountJob.Count);
            Assert.Equal("job broke", failure.Message);
        }

        [Fact]
        public void JobsOfOneKeyStayOnTheThreadThatHoldsIt()
        {
            var pool = new Common.ThreadPool();
            var first = new PooledThread { Id = 1 };
            var second = new PooledThread { Id = 2 };
            string firstKey = null, secondKey = null;
            int transferedThread;

            Assert.False(pool.CheckJob(new CountJob(), "host", ref firstKey, first, out transferedThread));
            Assert.Equal("host", firstKey);
            Assert.True(pool.CheckJob(new CountJob(), "host", ref secondKey, second, out transferedThread));
            Assert.Equal(1, transferedThread);
            Assert.Single(first.LocalQueue);
            Assert.True(pool.CheckJob(new CountJob(), "host", ref secondKey, second, out transferedThread));
            Assert.Equal(2, first.LocalQueue.Count);
            Assert.False(pool.CheckJob(new CountJob(), "other", ref firstKey, first, out transferedThread));
            Assert.False(pool.CheckJob(new CountJob(), "host", ref secondKey, second, out transferedThread));
        }

        class SignalJob : Job
        {
            public ManualResetEvent Done = new ManualResetEvent(false);
            public override void Execute() { Done.Set(); }
        }

        class OneThreadPool : Common.ThreadPool
        {
            public PooledThread Worker = new PooledThread();
            protected override PooledThread CreatePooledThread() { return Worker; }
        }

        [Fact]
        public void AHandedOverJobWakesTheWaitingOwner()
        {
            var pool = new OneThreadPool();
            pool.Start(1);
            var started = new SignalJob();
            pool.Produce(started);
            Assert.True(started.Done.WaitOne(5000));
            Thread.Sleep(200);
            string ownerKey = null, otherKey = null;
            int transferedThread;
            pool.CheckJob(new CountJob(), "host", ref ownerKey, pool.Worker, out transferedThread);
            var handedOver = new SignalJob();

            Assert.True(pool.CheckJob(handedOver, "host", ref otherKey, new PooledThread(), out transferedThread));
            Assert.True(handedOver.Done.WaitOne(5000));
            pool.Stop();
            pool.Wait();
        }

        [Fact]
        public void SaveQueueWritesQueuedJobsAndKeepsABackup()
        {
            var file = Path.Combine(TestFiles.NewFolder(), "queue.txt");
            var pool = new Common.ThreadPool();
            pool.Start(0);
            pool.Produce(new CountJob { Name = "one" });
            pool.Produce(new CountJob { Name = "two" });

            pool.SaveQueue(file, true);
            pool.SaveQueue(file, true);

            Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(file));
            Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(Path.ChangeExtension(file, "old..txt")));
            Assert.Equal(2, pool.QueueCount);
        }
    }
}

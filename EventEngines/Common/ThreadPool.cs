/*
 * Runs jobs on a fixed set of worker threads. Produce adds a job to a shared queue. Each worker
 * started by Start loops in ConsumerJob, takes jobs through Consume (its local queue first, then
 * the shared one) and runs them through Job.ExecuteJob, which reports results to its PooledThread.
 * CheckJob routes a keyed job to the local queue of the worker already registered for that key, so
 * jobs with one key stay on one thread. All queues and the key table are guarded by listLock, a
 * null job ends one worker, and Start must run before Stop, Wait or SaveQueue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvtBaseLibrary;

namespace Common
{
    /// <summary>
    /// Base for units of work: subclasses implement Execute, and a worker thread calls ExecuteJob.
    /// </summary>
    public abstract class Job
    {
        public abstract void Execute();

        /// <summary>
        /// Set only while ExecuteJob runs the job, so Execute can reach the worker that runs it.
        /// </summary>
        protected PooledThread _PooledThread;

        /// <summary>
        /// Private function for starting the job and catching JobAbortException.
        /// </summary>
        internal void ExecuteJob(PooledThread pooledThread)
        {
            // A JobAbortException ends the job with no finish or failure call and leaves
            // _PooledThread set. Any other exception goes to OnJobFinished(ex), which raises the
            // failure callback.
            try
            {
                _PooledThread = pooledThread;
                _PooledThread.OnJobStart(this);
                Execute();
                // A derived job can clear this protected field during Execute, and then no finish
                // notification is sent.
                if (_PooledThread != null)
                    _PooledThread.OnJobFinished();
                _PooledThread = null;
            }
            catch (JobAbortException)
            { }
            catch (Exception ex)
            {
                _PooledThread.OnJobFinished(ex);
            }
        }
    }

    public class ThreadPool
    {
        private readonly object listLock = new object();
        /// <summary>
        /// Shared FIFO queue. A null entry is a stop marker for one worker.
        /// </summary>
        private Queue<Job> _Queue = new Queue<Job>();

        /// <summary>
        /// Maps a job key to the worker that owns it now. Only CheckJob adds, replaces or removes
        /// entries.
        /// </summary>
        private SortedList<string, PooledThread> _LocalQueues = new SortedList<string, PooledThread>();

        public void Produce(Job o)
        {
            lock (listLock)
            {
                _Queue.Enqueue(o);
                // Pulse wakes a single waiting worker, which is enough because one job was added.
                Monitor.Pulse(listLock);
            }
        }

        /// <summary>
        /// Returns true when the job was handed to another worker, which will run it from its local
        /// queue. Example: worker A owns key "k" and worker B calls with key "k" and oldKey "j".
        /// The job goes into A's local queue, transferedThread becomes A's Id, "j" is removed and
        /// B's oldKey becomes null. If no worker owns "k", or B owns it, B registers "k", drops
        /// "j", sets oldKey to "k" and returns false.
        /// </summary>
        public bool CheckJob(Job o, string key, ref string oldKey, PooledThread localQueue,out int transferedThread)
        {
            transferedThread = -1;
            // The key is the same as last time, so the caller already owns it; nothing changes and
            // no lock is taken.
            if (key == oldKey)
            {
                return false;
            }
            lock (listLock)
            {
                PooledThread pooledThread;
                bool tranfered = false;
                if (_LocalQueues.TryGetValue(key, out pooledThread) && (!object.ReferenceEquals(pooledThread, localQueue)) && (pooledThread != null))
                {
                    pooledThread.LocalQueue.Enqueue(o);
                    // Wakes the owner if it waits in Consume for shared jobs.
                    Monitor.PulseAll(listLock);
                    tranfered = true;
                    transferedThread = pooledThread.Id;
                }
                else
                {
                    // This also overwrites an entry whose value is null. Key differs from oldKey
                    // here, so the removal below cannot drop this new entry.
                    _LocalQueues[key] = localQueue;
                }
                // The caller drops its previous key, so each thread owns at most one key at a
                // time; a handed-over key stays with the thread that owns it.
                if (oldKey != null)
                    _LocalQueues.Remove(oldKey);

                oldKey = tranfered ? null : key;
                return tranfered;
            }
        }

        public Job Consume(Queue<Job> localQueue)
        {
            lock (listLock)
            {
                while (_Queue.Count == 0 && localQueue.Count == 0)
                {
                    // Blocks until Produce or a hand-over pulses; the loop guards against waking
                    // with both queues still empty.
                    Monitor.Wait(listLock);
                }
                // The local queue comes first, so handed-over jobs run before shared ones.
                if (localQueue.Count > 0)
                    return localQueue.Dequeue();
                // Only dequeues from the shared queue are counted, null stop markers included.
                _ProceedJobs++;
                return _Queue.Dequeue();
            }
        }

        public void EmptyQueue()
        {
            lock (listLock)
            {
                _Queue.Clear();
            }
        }

        /// <summary>
        /// Writes one line per job, its ToString, for each worker's local queue and then for the
        /// shared queue, and all jobs stay queued.
        /// </summary>
        public void SaveQueue(string fileName, bool keepQueue)
        {
            try
            {
                // An existing file is moved to a backup name, replacing any older backup. Failures
                // here are ignored and the save goes on.
                if (File.Exists(fileName))
                {
                    string backFilename = Path.ChangeExtension(fileName, @"old." + Path.GetExtension(fileName));

                    File.Delete(backFilename);
                    File.Move(fileName, backFilename);
                }
            }
#pragma warning disable 168
            catch (Exception ex)
#pragma warning restore 168
            { }

            TextWriter file = File.CreateText(fileName);
            lock (listLock)
            {
                for (int i = 0; i < _ThreadCount; i++)
                {
                    SaveQueue(file, ref _PooledThreads[i].LocalQueue);
                }
                SaveQueue(file, ref _Queue);
            }
            file.Close();
        }

        /// <summary>
        /// Drains the queue, writing each job and collecting it in order into a new queue, which
        /// replaces the original through ref. Null stop markers are not written and are dropped.
        /// </summary>
        private static void SaveQueue(TextWriter file, ref Queue<Job> queueToSave)
        {
            Queue<Job> temp = new Queue<Job>();
            while (queueToSave.Count > 0)
            {
                var item = queueToSave.Dequeue();
                if (item != null)
                {
                    file.WriteLine(item.ToString());
                    temp.Enqueue(item);
                }
            }
            queueToSave = temp;
        }

        private string GetPooledThreadStatus(PooledThread pooledThread)
        {
            lock (listLock)
            {
                return pooledThread.ToString();
            }
        }

        /// <summary>
        /// Checked by each worker after every job. Set by Abort.
        /// </summary>
        private bool _Abort;
        /// <summary>
        /// Private function running in a separate thread waiting for enqueued jobs and calling their Execute
        /// method. Needs to catch all exceptions thrown by Execute.
        /// </summary>
        /// <param name="parameter"></param>
        private void ConsumerJob(object parameter)
        {
            // Counts live workers. The exit message below prints the count before this worker's
            // decrement.
            Interlocked.Increment(ref _RunningThreads);
            try
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                PooledThread pooledThread = parameter as PooledThread;
                pooledThread.Id = Thread.CurrentThread.ManagedThreadId;
                // Exceptions from jobs are caught in ExecuteJob, so the loop ends only on a null
                // job, or after a job once _Abort is set.
                do
                {
                    Job o = Consume(pooledThread.LocalQueue);

                    if (o == null)
                        break;
                    o.ExecuteJob(pooledThread);
                }
                while (!_Abort);
                ConsoleEx.WriteLine(ConsoleColor.Yellow, "Thread {0} exited ({1}). {2}", Thread.CurrentThread.ManagedThreadId.ToString(), _RunningThreads, GetPooledThreadStatus(pooledThread));
            }
            catch (Exception ex)
            {
                // Reached only by exceptions outside ExecuteJob's handling, such as from Consume
                // or the exit message.
                ConsoleEx.WriteLine(ConsoleColor.Red, "Thread {0} aborted! {1}", Thread.CurrentThread.ManagedThreadId.ToString(), ex);
            }
            Interlocked.Decrement(ref _RunningThreads);
        }

        private volatile int _RunningThreads = 0;

        public int QueueCount { get { lock (listLock) { return _Queue.Count; } } }

        /// <summary>
        /// Counts jobs taken from the shared queue. Start resets it.
        /// </summary>
        private int _ProceedJobs = 0;

        public int ProceedJobs { get { lock (listLock) { return _ProceedJobs; } } }

        private int _ThreadCount;
        private Thread[] _Threads;

        protected PooledThread[] _PooledThreads;

        /// <summary>
        /// Called by OnJobFailure, which the failure callback of every pooled thread created by
        /// Start reaches.
        /// </summary>
        public PooledThread.OnFailedJob OnJobFailed;
       /// <summary>
       /// Creates threadCount workers, each with its own PooledThread. As background threads they
       /// do not keep the process alive. Calling Start again replaces the arrays that Stop, Wait
       /// and SaveQueue use.
       /// </summary>
       public void Start(int threadCount)
        {
            _ProceedJobs = 0;
            _ThreadCount = threadCount;
            _Threads = new Thread[threadCount];
            _PooledThreads = new PooledThread[threadCount];
            for (int i = 0; i < threadCount; i++)
            {
                PooledThread pooledThread = CreatePooledThread();

                pooledThread.OnJobFailure += new PooledThread.OnFailedJob(OnJobFailure);

                _PooledThreads[i] = pooledThread;
                Thread thread = new Thread(ConsumerJob,1 * 0x800000);//8MB
                thread.IsBackground = true;
                thread.Start(pooledThread);
                _Threads[i] = thread;
            }
        }

        /// <summary>
        /// Override to supply a PooledThread subclass with its own start, finish or progress hooks.
        /// </summary>
        protected virtual PooledThread CreatePooledThread()
        {
            return new PooledThread();
        }

        /// <summary>
        /// Queues one null per worker. Each worker exits on the first null it takes, after its
        /// local jobs and the jobs queued ahead of the null. Stop does not wait; Wait does.
        /// </summary>
        public void Stop()
        {
            for (int i = 0; i < _ThreadCount; i++)
                Produce(null);
        }

        public void Abort()
        {
            // Each worker exits after the job it is running or takes next, instead of draining the
            // shared queue. The nulls from Stop wake workers that are waiting.
            _Abort = true;
            Stop();
        }

        /// <summary>
        /// Joins each worker with its own timeout in milliseconds, so the total wait can reach
        /// thread count times timeOut. Returns at once if Start never ran.
        /// </summary>
        public void Wait(int timeOut = 60000)
        {
            if (_Threads == null)
                return;
            foreach (Thread thread in _Threads)
                thread.Join(timeOut);
        }

        /// <summary>
        /// Clears and drops the shared queue. Call it only after the workers have stopped, because
        /// Produce, Consume and QueueCount use this queue.
        /// </summary>
        public void Release()
        {
            _Queue.Clear();
            _Queue = null;
        }

        /// <summary>
        /// Traces each failure and passes it on to OnJobFailed when a handler is set.
        /// </summary>
        protected virtual void OnJobFailure(Exception ex)
        {
            TraceEx.WriteLine("Job failure");
            if (OnJobFailed != null)
                OnJobFailed(ex);
        }
    }

    /// <summary>
    /// Per-worker state: the managed thread Id, which ConsumerJob sets, the local queue, and
    /// virtual hooks around each job.
    /// </summary>
    public class PooledThread
    {
        public int Id { get; set; }

        public delegate void OnFailedJob(Exception ex);

        public OnFailedJob OnJobFailure;

        /// <summary>
        /// A public field so SaveQueue can replace it through ref. The pool reads and writes it
        /// under listLock.
        /// </summary>
        public Queue<Job> LocalQueue = new Queue<Job>();
        public override string ToString()
        {
            return string.Format("Local queue: {0}", LocalQueue.Count);
        }

        public virtual void OnJobStart(Job job)
        { }

        /// <summary>
        /// Null means success and does nothing. An exception is traced and passed to OnJobFailure
        /// when a handler is attached.
        /// </summary>
        public virtual void OnJobFinished(Exception ex = null)
        {
            if (ex != null)
            {
                TraceEx.WriteLine("Job failed: " + ex);
                if (OnJobFailure != null)
                {
                    TraceEx.WriteLine("Job failed notified");
                    OnJobFailure(ex);
                }
            }
        }

        public virtual void OnProgress(object progressState)
        {
        }
    } 

    /// <summary>
    /// Thrown from Execute to end a job silently, with no finish or failure callback.
    /// </summary>
    public class JobAbortException : Exception
    { }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Common;
using EvtBaseLibrary;

namespace EventEngines
{
    /// <summary>
    /// Resolves the client address of each event to a host name on a pool of worker threads,
    /// writes it to the "c-dns" field and hands the event to the engine. Each address is looked up
    /// once; an address that does not resolve is kept as its own host name.
    /// </summary>
    public class ReverseDnsEngine
    {
        #region Members
        public const string ClientIpField = "c-ip";
        public const string ClientDnsField = "c-dns";

        private readonly int _ThreadCount;
        private readonly IEventEngine _EventEngine;
        private readonly ConcurrentDictionary<string, Lazy<string>> _IpToHostName = new ConcurrentDictionary<string, Lazy<string>>();
        private readonly object _PendingLock = new object();
        private Common.ThreadPool _ThreadPool;
        private int _PendingEvents;
        #endregion

        public ReverseDnsEngine(int threadCount, IEventEngine eventEngine)
        {
            _ThreadCount = threadCount;
            _EventEngine = eventEngine;
        }

        /// <summary>
        /// Preloads known host names; null loads nothing.
        /// </summary>
        public void LoadIpToHostName(IDictionary<string, string> ipToHostName)
        {
            if (ipToHostName == null)
                return;
            foreach (var pair in ipToHostName)
            {
                var hostName = pair.Value;
                _IpToHostName[pair.Key] = new Lazy<string>(() => hostName);
            }
        }

        /// <summary>
        /// Queues the event; the workers start with the first event of a load.
        /// </summary>
        public void ProceedEvent(WinEvent winEvent)
        {
            lock (_PendingLock)
            {
                if (_ThreadPool == null)
                {
                    _ThreadPool = new Common.ThreadPool();
                    _ThreadPool.Start(_ThreadCount);
                }
                _PendingEvents++;
                _ThreadPool.Produce(new ReverseDnsJob(this, winEvent));
            }
        }

        /// <summary>
        /// Returns once every queued event has reached the engine, or after timeout milliseconds
        /// (-1: no limit). The workers are then stopped, and the next event starts new ones.
        /// </summary>
        public bool WaitDone(int timeout)
        {
            lock (_PendingLock)
            {
                while (_PendingEvents > 0)
                {
                    if (!Monitor.Wait(_PendingLock, timeout))
                        return false;
                }
                if (_ThreadPool != null)
                {
                    _ThreadPool.Stop();
                    _ThreadPool = null;
                }
                return true;
            }
        }

        string GetHostName(string ip)
        {
            return _IpToHostName.GetOrAdd(ip, x => new Lazy<string>(() => Resolve(x))).Value;
        }

        static string Resolve(string ip)
        {
            try
            {
                return Dns.GetHostEntry(IPAddress.Parse(ip)).HostName;
            }
            catch (Exception)
            {
                return ip;
            }
        }

        void Resolve(WinEvent winEvent)
        {
            try
            {
                object ip;
                if (winEvent.TryGetParamValue(ClientIpField, out ip) && !string.IsNullOrWhiteSpace(ip as string))
                {
                    winEvent[ClientDnsField] = GetHostName((string)ip);
                }
                _EventEngine.ProceedEvent(winEvent);
            }
            finally
            {
                lock (_PendingLock)
                {
                    _PendingEvents--;
                    Monitor.PulseAll(_PendingLock);
                }
            }
        }

        class ReverseDnsJob : Job
        {
            readonly ReverseDnsEngine _ReverseDnsEngine;
            readonly WinEvent _WinEvent;

            public ReverseDnsJob(ReverseDnsEngine reverseDnsEngine, WinEvent winEvent)
            {
                _ReverseDnsEngine = reverseDnsEngine;
                _WinEvent = winEvent;
            }

            public override void Execute()
            {
                _ReverseDnsEngine.Resolve(_WinEvent);
            }
        }
    }

    /// <summary>
    /// Reverse DNS whose resolved events are stored by an EventEngine.
    /// </summary>
    public class ReverseDnsLucene : ReverseDnsEngine
    {
        public ReverseDnsLucene(int threadCount, EventEngine eventEngine) : base(threadCount, eventEngine)
        {
        }
    }
}

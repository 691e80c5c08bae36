using System;
using System.Collections.Generic;
using System.Threading;

namespace XmlEditor
{
    /// <summary>
    /// Reader/writer locks keyed by the object they guard. EnterRead and EnterWrite block until
    /// the object is free for them and return an id; ExitRead and ExitWrite take that id back.
    /// An id of -1 stands for no lock and is ignored. The thread that holds the write lock of an
    /// object may also enter it again, for reading or writing.
    /// </summary>
    public class ReferenceTracker
    {
        private class Entry
        {
            public object Target;
            public int Readers;
            public Thread Writer;
            public int WriterDepth;
        }

        private class Held
        {
            public Entry Entry;
            public bool Write;
        }

        private readonly object sync = new object();
        private readonly List<Entry> entries = new List<Entry>();
        private readonly Dictionary<int, Held> held = new Dictionary<int, Held>();
        private int nextId = 0;

        public ReferenceTracker()
        {
        }

        public int EnterRead(object target)
        {
            return EnterRead(target, Timeout.Infinite);
        }

        /// <summary>
        /// Waits at most timeout milliseconds (Timeout.Infinite: no limit) and returns -1 when
        /// another thread still holds the write lock then.
        /// </summary>
        public int EnterRead(object target, int timeout)
        {
            lock (sync)
            {
                Entry entry = GetEntry(target);
                DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
                while (entry.Writer != null && entry.Writer != Thread.CurrentThread)
                {
                    if (timeout == Timeout.Infinite)
                    {
                        Monitor.Wait(sync);
                    }
                    else
                    {
                        int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                        if (left <= 0 || !Monitor.Wait(sync, left))
                        {
                            return -1;
                        }
                    }
                }
                entry.Readers++;
                return AddHeld(entry, false);
            }
        }

        public int EnterWrite(object target)
        {
            lock (sync)
            {
                Entry entry = GetEntry(target);
                Thread current = Thread.CurrentThread;
                while ((entry.Writer != null && entry.Writer != current) || (entry.Writer == null && entry.Readers > 0))
                {
                    Monitor.Wait(sync);
                }
                entry.Writer = current;
                entry.WriterDepth++;
                return AddHeld(entry, true);
            }
        }

        public void ExitRead(int id)
        {
            Exit(id);
        }

        public void ExitWrite(int id)
        {
            Exit(id);
        }

        private void Exit(int id)
        {
            lock (sync)
            {
                Held lockHeld;
                if (!held.TryGetValue(id, out lockHeld))
                {
                    return;
                }
                held.Remove(id);
                Entry entry = lockHeld.Entry;
                if (lockHeld.Write)
                {
                    entry.WriterDepth--;
                    if (entry.WriterDepth == 0)
                    {
                        entry.Writer = null;
                    }
                }
                else
                {
                    entry.Readers--;
                }
                if (entry.Readers == 0 && entry.Writer == null)
                {
                    entries.Remove(entry);
                }
                Monitor.PulseAll(sync);
            }
        }

        private Entry GetEntry(object target)
        {
            foreach (Entry entry in entries)
            {
                if (ReferenceEquals(entry.Target, target))
                {
                    return entry;
                }
            }
            Entry created = new Entry { Target = target };
            entries.Add(created);
            return created;
        }

        private int AddHeld(Entry entry, bool write)
        {
            int id = nextId++;
            held.Add(id, new Held { Entry = entry, Write = write });
            return id;
        }
    }
}

/*
 * Keeps the connection to a running game process, the dwarf list read from it, and a queue of
 * edited dwarfs awaiting write-back. Update connects or reconnects when needed, then replaces the
 * dwarf list and drops pending edits; MarkDirty queues a dwarf, and Commit writes the queue and
 * empties it. Update, Commit, MarkDirty and the exit handler all lock on the instance, so a
 * disconnect cannot interleave with them. Listeners learn of connection changes and the pending
 * edit count through three events.
 */
using System;
using System.Collections.Generic;
using DwarfManager.Data;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DwarfManager
{
    public class DwarfFortressData
    {
        #region Events
        /// <summary>
        /// Each event wraps a private delegate so the class can test it for null and invoke it
        /// directly.
        /// </summary>
        private Action<DwarfFortressAccess> connected;
        public event Action<DwarfFortressAccess> Connected
        {
            add
            {
                this.connected += value;
            }
            remove
            {
                this.connected -= value;
            }
        }

        private Action disconnected;
        public event Action Disconnected
        {
            add
            {
                this.disconnected += value;
            }
            remove
            {
                this.disconnected -= value;
            }
        }

        private Action<int> numberModificationsChanged;
        public event Action<int> NumberModificationsChanged
        {
            add
            {
                this.numberModificationsChanged += value;
            }
            remove
            {
                this.numberModificationsChanged -= value;
            }
        }
        #endregion

        #region Constructors
        public DwarfFortressData()
        {
            this.dwarfs = new List<Dwarf>();
            this.dirtyDwarfs = new List<Dwarf>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Tries processes named dwarfort first, then "Dwarf Fortress", and connects to the first
        /// match; finding neither tears down any current state.
        /// </summary>
        protected void RetrieveAccess()
        {
            Process[] processes = Process.GetProcessesByName("dwarfort");
            if (processes.Length == 0)
            {
                processes = Process.GetProcessesByName("Dwarf Fortress");
            }
            if (processes.Length > 0)
            {
                this.Connect(processes[0]);
            }
            else
            {
                this.Disconnect();
            }
        }

        protected void Connect(Process process)
        {
            this.access = new DwarfFortressAccess(process);
            // Exited is raised only when EnableRaisingEvents is set, so without this a closed game
            // would never trigger Disconnect.
            process.EnableRaisingEvents = true;
            process.Exited += new EventHandler(process_Exited);
            if (this.connected != null)
            {
                this.connected(this.access);
            }
        }

        /// <summary>
        /// Clears the dwarf list in place and empties the queue, which reports a count of 0 before
        /// Disconnected fires.
        /// </summary>
        protected void Disconnect()
        {
            this.access = null;
            this.dwarfs.Clear();
            this.ResetDirty();
            if (this.disconnected != null)
            {
                this.disconnected();
            }
        }
        #endregion

        #region Event Handlers
        // Exited arrives on another thread: it waits for a running Update, Commit or MarkDirty.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void process_Exited(object sender, EventArgs e)
        {
            this.Disconnect();
        }
        #endregion

        #region Properties
        private DwarfFortressAccess access;
        public bool HasAccess
        {
            get { return this.access != null; }
        }

        private IList<Dwarf> dwarfs;
        public IList<Dwarf> Dwarfs
        {
            get { return this.dwarfs; }
        }
        #endregion

        #region Labors and Dirty Tracking
        private IList<Dwarf> dirtyDwarfs;
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void MarkDirty(Dwarf dwarf)
        {
            // A dwarf already queued is ignored and raises no event, so the reported count equals
            // the number of distinct queued dwarfs.
            if (!this.dirtyDwarfs.Contains(dwarf))
            {
                this.dirtyDwarfs.Add(dwarf);
                if (this.numberModificationsChanged != null)
                {
                    this.numberModificationsChanged(this.dirtyDwarfs.Count);
                }
            }
        }

        protected void ResetDirty()
        {
            this.dirtyDwarfs.Clear();
            if (this.numberModificationsChanged != null)
            {
                this.numberModificationsChanged(this.dirtyDwarfs.Count);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Update()
        {
            // Reconnects both when there is no access and when the existing access reports itself
            // invalid.
            if (!this.HasAccess || !this.access.IsValid)
            {
                this.RetrieveAccess();
            }
            if (this.HasAccess)
            {
                // Assigns a new list object, so a list taken from Dwarfs before this call no
                // longer follows the game; ResetDirty then discards any unsaved edits.
                this.dwarfs = this.access.ReadDwarfs();
                this.ResetDirty();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Commit()
        {
            // Without valid access nothing is written and the queue is kept for a later Commit.
            if (this.HasAccess && this.access.IsValid)
            {
                this.access.WriteDwarfs(this.dirtyDwarfs);
                this.ResetDirty();
            }
        }
        #endregion
    }
}

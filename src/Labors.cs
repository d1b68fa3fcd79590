using System;
using System.Linq;
using DwarfManager.Data;

namespace DwarfManager
{
    /// <summary>
    /// Manages the state of a dwarves labors generically, will work on any number of labors and all states should work
    /// </summary>
    public class Labors
    {
        /// <summary>
        /// One byte per labor, indexed by the labor's Id and holding a LaborState cast to byte.
        /// </summary>
        private byte[] states;

        public Labors()
        {
            states = new byte[Configuration.Instance.LaborCount];
        }

        public Labors(byte[] data)
        {
            // Keeps the caller's array itself, so later changes through this object show up in
            // that array.
            states = data;
        }

        public Labors(LaborState initialState)
            : this()
        {
            for (int i = 0; i < states.Length; i++)
            {
                states[i] = (byte)initialState;
            }
        }

        public byte[] Data
        {
            get { return states; }
        }

        /// <summary>
        /// Access a labors' state
        /// </summary>
        /// <param name="idx">Internal array index of the labor</param>
        /// <returns>State of that labor</returns>
        public LaborState this[int idx]
        {
            get
            {
                return (LaborState)states[idx];
            }
            set
            {
                states[idx] = (byte)value;
            }
        }

        /// <summary>
        /// Merge two sets of labors properly, copies the second set of labors into a new object
        /// </summary>
        public static Labors operator +(Labors left, Labors right)
        {
            // Clones the left array so that merging leaves the left operand unchanged.
            Labors result = new Labors(left.Data == null ? null : (byte[])left.Data.Clone());

            result.Merge(right);

            return result;
        }

        public void Merge(Labors jobs)
        {
            // Only labors listed in the configuration are merged, and only Toggle labors change.
            foreach (LaborDescription labor in Configuration.Instance.Labors)
            {
                LaborState jobsState = jobs[labor.Id];
                LaborState curState = this[labor.Id];

                switch (labor.Type)
                {
                    case LaborType.Toggle:
                        // Unknown simply takes the other set's state. Enabled or Disabled turns to
                        // Mixed when the other differs, including when it is Unknown. Mixed stays
                        // Mixed.
                        switch (curState)
                        {
                            case LaborState.Unknown:
                                this[labor.Id] = jobsState;
                                break;
                            case LaborState.Disabled:
                            case LaborState.Enabled:
                                if (curState != jobsState)
                                {
                                    this[labor.Id] = LaborState.Mixed;
                                }
                                break;
                            default: break;
                        }
                        break;
                }
            }
        }

        public void CopyFrom(Labors jobs, Predicate<LaborDescription> predicate)
        {
            foreach (LaborDescription ld in Configuration.Instance.Labors.Where(d => predicate(d)))
            {
                this[ld.Id] = jobs[ld.Id];
            }
        }

        /// <summary>
        /// Forces any labors with the original state to be the new state
        /// </summary>
        /// <param name="origState">original state to replace</param>
        /// <param name="newState">new state</param>
        public void Replace(LaborState origState, LaborState newState)
        {
            // Walks every slot in the array, not only the configured labors.
            for (int i = 0; i < states.Length; i++)
            {
                if (this[i] == origState)
                    this[i] = newState;
            }
        }
    }
}

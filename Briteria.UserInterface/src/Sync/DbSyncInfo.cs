/*
 * Tracks the progress of a database sync on top of the shared SyncInfo results: the current phase,
 * the items processed in it and its expected total. XmlSerializer writes none of these out.
 */
using System;
using System.Xml.Serialization;

namespace Briteria.UserInterface.Sync
{
    [Serializable]
    public class DbSyncInfo : SyncInfo, ICloneable
    {
        private DbSyncPhase _currPhase;

        [XmlIgnore]
        public DbSyncPhase CurrPhase
        {
            get
            {
                return _currPhase;
            }

            set
            {
                _currPhase = value;
                // Each new phase starts counting from zero, so callers set CurrPhase before adding
                // items for it.
                CurrPhaseNumProcessedItems = 0;
            }
        }

        [XmlIgnore]
        public int CurrPhaseNumProcessedItems { get; private set; }

        [XmlIgnore]
        public int CurrPhaseTotItems { get; set; }

        public void AddItemsDone(int n)
        {
            CurrPhaseNumProcessedItems += n;
        }

        public override void Reset()
        {
            base.Reset();
            CurrPhase = DbSyncPhase.None;
            CurrPhaseTotItems = 0;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}

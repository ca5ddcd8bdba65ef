/*
 * Wraps a Plc for display together with a HasPlc flag, integer connection and activity state
 * values, and an enum of connection states.
 */
using System;
using rides.protocol;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class PlcForUI
    {
        private Plc _plc;

        /// <summary>
        /// The Plc starts as a new instance, so the Plc property is non-null until a caller assigns
        /// null. HasPlc stays false regardless and must be set separately.
        /// </summary>
        public PlcForUI()
        {
            _plc = new Plc();
        }
        public bool HasPlc { get; set; }
        public Plc Plc
        {
            get
            {
                return _plc;
            }

            set
            {
                this._plc = value;
            }
        }

        public int ConnectionState_Value { get; set; }
        public int ActivityState_Value { get; set; }

        // Connection states named by PlcTest (same numbers as the ride status the repository returns)
        public enum ConnectionstatusEnum
        {
            NotConnected = 0,
            Searching = 1,
            InTest = 2,
            InRun = 3,
            InRun_Error = 4,
            InRun_Warn = 5
        }
    }
}

using System;
using rides.protocol;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class PlcForUI
    {
        private Plc _plc;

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
    }
}

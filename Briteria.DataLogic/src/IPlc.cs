using System.Threading.Tasks;
using rides.protocol;

namespace Briteria.DataLogic
{
    /// <summary>
    /// Reads one PLC's details, or null when no usable reply arrives.
    /// </summary>
    public interface IPlc
    {
        Task<Plc> GetPlcInfo(int _plcId);
    }
}

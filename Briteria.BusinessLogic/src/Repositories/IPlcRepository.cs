/*
 * Declares one async lookup returning a Plc's information by its id.
 */
using rides.protocol;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public interface IPlcRepository
    {
        Task<Plc> GetPLcInfo(int plcId);

    }
}

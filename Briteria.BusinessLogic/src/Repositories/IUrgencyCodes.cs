/*
 * Declares one async method returning the list of urgency codes.
 */
using rides.protocol;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public interface IUrgencyCodes
    {
        Task<List<UrgencyCode>> GetUrgencyCodeList();
    }
}

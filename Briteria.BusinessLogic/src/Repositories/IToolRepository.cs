/*
 * Declares one async lookup of the attachments linked to a tool id.
 */
using rides.protocol;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public interface IToolRepository
    {
        Task<List<Attachment>> GetToolAttachments(int toolId);
    }
}

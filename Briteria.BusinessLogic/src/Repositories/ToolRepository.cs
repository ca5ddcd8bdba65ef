/*
 * Implements IToolRepository by passing the tool id, as the named argument toolId, to
 * RepoRRManager.RRDownloadAttachments.GetAttachmentsList and returning its list.
 */
using Briteria.Business.Repositories;
using rides.protocol;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public class ToolRepository : IToolRepository
    {
        public async Task<List<Attachment>> GetToolAttachments(int toolId)
        {
            return await RepoRRManager.RRDownloadAttachments.GetAttachmentsList(toolId: toolId);
        }
    }

}

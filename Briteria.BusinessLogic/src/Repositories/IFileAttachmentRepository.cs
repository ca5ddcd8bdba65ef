/*
 * Declares async lookups by attachment id: its spare-parts table rows, and its thumbnail as raw
 * bytes, with an Online-suffixed variant.
 */
using rides.protocol;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public interface IFileAttachmentRepository
    {
        Task<List<SparePartsTable>> GetAttachmentSparepars(int attachmentId);

        Task<byte[]> GetThumbnail(int AttachmentId);

        Task<byte[]> GetThumbnailOnline(int AttachmentId);


    }
}

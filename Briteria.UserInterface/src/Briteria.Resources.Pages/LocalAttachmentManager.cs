/*
 * Holds one attachment's local path, content type, optional step and attachment ids, and upload
 * and deletion flags, all set through a constructor whose optional arguments default to null or
 * false.
 */
using Briteria.UIEntities.Entities.Enum;

namespace Briteria.Resources.Pages
{
    public class LocalAttachmentManager
    {
        public string path;
        public int? stepId;
        public int? _stepOder;
        public int? _attachmentId;
        public ConstContent type;
        public bool uploaded;
        public bool deleted;

        public LocalAttachmentManager(ConstContent _type, string _path, int? _stepId = null, int? stepOder = null,
            int? attachmentId = null, bool _uploaded = false)
        {
            this.path = _path;
            this.stepId = _stepId;
            this._stepOder = stepOder;
            this.type = _type;
            this._attachmentId = attachmentId;
            this.uploaded = _uploaded;
            // The constructor takes no argument for deleted, so every new instance starts with it
            // false.
            this.deleted = false;

        }
    }
}

/*
 * Three serializable ResBase results, each carrying its payload in a public field named res: a
 * string, a bool, or a list of Attachment.
 */
using System;
using System.Collections.Generic;
using rides.protocol;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class StringRes : ResBase
    {
        public String res;
    }

    [Serializable]
    public class BoolRes : ResBase
    {
        public Boolean res;
    }

    [Serializable]
    public class ListAttachmentRes : ResBase
    {
        public List<Attachment> res;
    }
}

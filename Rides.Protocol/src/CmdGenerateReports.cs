/*
 * Request listing scheduled activity ids for report generation; the response's nullable IsDone
 * stays null unless set.
 */
using System;
using System.Collections.Generic;


namespace rides.protocol
{
   [Serializable]
   public class CmdGenerateReports : CmdBase
    {
       public List<int> ScheduledActivityIdsToGenerateReports { get; set; }
    }

    [Serializable]
    public class ResGenerateReports : ResBase
    {
        public bool? IsDone { get; set; }

    }


}

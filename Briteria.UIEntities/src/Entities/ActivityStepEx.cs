/*
 * Describes one step of a scheduled activity: short and long text, an Index, and whether a picture
 * is required. It also has a DescrizioneMisura text, nullable ValoreMassimo and ValoreMinimo
 * values, four nullable Attach ids, and server and local ids for both activity and step.
 */
using System;

namespace Briteria.UIEntities.Entities
{
	public class ActivityStepEx
	{
		
			public int? Id { get; set; }
			public int ScheduledActivityId { get; set; }
			public int StepId { get; set; }
			public string ShortDescr { get; set; }
			public string LongDescr { get; set; }
			public int Index { get; set; }
			public bool PictureRequired { get; set; }

			public int? LocalScheduledActivityId { get; set; }
			public int? LocalStepId { get; set; }
			public string DescrizioneMisura { get; set; }
			public double? ValoreMassimo { get; set; }
			public double? ValoreMinimo { get; set; }
			public int? Attach1 { get; set; }
			public int? Attach2 { get; set; }
			public int? Attach3 { get; set; }
			public int? Attach4 { get; set; }

		
	}
}

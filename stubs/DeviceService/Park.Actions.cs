// Stand-in for the park server (DeviceService.asmx): the action scripts of the custom steps' action buttons
// (CmdActionScript). The park's actions are plain rules of its seed over the fields of
// the step the button sits in ("sum" of the source fields, or "copy" of the first one into the target field),
// computed from the activity data the device sends.
using rides.protocol;
using System.Collections.Generic;
using System.Linq;
using Codes = rides.protocol.ProtocolException.ErrorCodes;

namespace Briteria.DeviceService
{
    /// <summary>The action of one action-button field (StepName/FieldName): Rule over Sources into Target.</summary>
    public class ActionScriptRule
    {
        public string StepName { get; set; }
        public string FieldName { get; set; }
        public string Rule { get; set; }
        public List<string> Sources { get; set; } = new List<string>();
        public string Target { get; set; }
    }

    public partial class ParkData
    {
        public List<ActionScriptRule> ActionScripts { get; set; } = new List<ActionScriptRule>();
    }

    public partial class Park
    {
        void RegisterActions()
        {
            On<CmdActionScript>((c, s) =>
            {
                ActivityOf(c.EntityId ?? 0, s);
                var rule = Data.ActionScripts.FirstOrDefault(r => r.StepName == c.ActionStep?.StepName && r.FieldName == c.ActionStep.FieldName)
                    ?? throw new ProtocolException(Codes.undefined);
                var values = rule.Sources.Select(name => (c.Data ?? new List<ActivityDataScript>())
                    .FirstOrDefault(d => d.StepName == c.ActionStep.StepName && d.StepIndex == c.ActionStep.StepIndex && d.FieldName == name)).ToList();
                var target = new ActivityDataScript { StepName = c.ActionStep.StepName, StepIndex = c.ActionStep.StepIndex, FieldName = rule.Target, LastModify = Tick() };
                if (rule.Rule == "sum")
                {
                    target.ValueFloat = values.Sum(v => v?.ValueFloat ?? v?.ValueInt32 ?? 0);
                }
                else
                {
                    var first = values.FirstOrDefault();
                    target.ValueFloat = first?.ValueFloat;
                    target.ValueInt32 = first?.ValueInt32;
                    target.ValueString = first?.ValueString;
                    target.ValueBool = first?.ValueBool;
                    target.ValueDateTime = first?.ValueDateTime;
                }
                return new ResActionScript { UpdateFieldsAfterAction = true, Data = new List<ActivityDataScript> { target } };
            });
        }
    }
}

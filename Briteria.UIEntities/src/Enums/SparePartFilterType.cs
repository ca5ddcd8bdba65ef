using System;
namespace Briteria.UIEntities.Enums
{
    [Flags]
    public enum SparePartFilterType
    {
        /// <summary>
        /// Each value is a separate bit so filters combine; for example, AssetOnly | UsedOnly is 9.
        /// </summary>
        None = 0,
        AssetOnly = 1,
        GenericOnly = 2,
        SuggestedOnly = 4,
        UsedOnly = 8,
        NameFilter = 16,
        Executed = 32,
        ChosenByActivityId = 64,
    }
}

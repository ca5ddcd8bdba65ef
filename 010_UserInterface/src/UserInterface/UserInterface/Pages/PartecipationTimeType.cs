namespace Briteria.UserInterface.UserControls
{
    // Which time of a partecipation TravelDetails edits (missing from the first commit).
    public enum PartecipationTimeType
    {
        TimeSpent,
        TimeExtra,
        TimeTravelGoing,
        TimeTravelReturn
    }
}

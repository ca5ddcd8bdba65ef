namespace Briteria.UserInterface.UserControls
{
    // Which time of a partecipation TravelDetails edits.
    public enum PartecipationTimeType
    {
        /// <summary>
        /// Members take the implicit values 0 to 3 in this order.
        /// </summary>
        TimeSpent,
        TimeExtra,
        TimeTravelGoing,
        TimeTravelReturn
    }
}

/*
 * Serializable tree node for a category or a ride, with an id, plain and indented descriptions,
 * and a parent id.
 */
using System;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class CategoryRide
    {
        public enum CategoryType
        {
            Category = 1,
            Ride = 2
        }

        public int CategoryRideID { get; set; }

        public string CategoryRideDescription { get; set; }
        public string CategoryRideIndentedDescription { get; set; }
        public int CategoryParentID { get; set; }

        /// <summary>
        /// Type is a public field, and its default 0 matches neither Category (1) nor Ride (2)
        /// until it is set.
        /// </summary>
        public CategoryType Type;
    }
}

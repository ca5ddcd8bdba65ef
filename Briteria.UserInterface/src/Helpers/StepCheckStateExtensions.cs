/*
 * Turns a step check state into display text: None maps to an empty string, Pass and Fail to
 * resource strings, and any other value to its enum name; context is not used.
 */
using System;
using System.Collections.Generic;

using Android.Content;

using rides.protocol;

namespace Briteria.UserInterface.Helpers
{
    public static class StepCheckStateExtensions
    {
        /// <summary>
        /// The resource strings are read once, when the type initializes.
        /// </summary>
        private static readonly Dictionary<StepCheckState, string> Descriptions = new Dictionary<StepCheckState, string>
        {
            { StepCheckState.None, ""},
            { StepCheckState.Pass, AppResources.Step_header_pass },
            { StepCheckState.Fail, AppResources.Step_header_fail }
        };

        public static string GetDescription(this StepCheckState state, Context context)
        {
            if (!Descriptions.ContainsKey(state))
            {
                return Enum.GetName(typeof(StepCheckState), state);
            }

            return Descriptions[state];
        }

    }
}

/*
 * Pairs a notification condition type with the ids of the units it covers.
 */
using System.Collections.Generic;
using AlsaRex.Model;

namespace AlsaRex.DataClasses
{
    public class Condition
    {
        public NotificationConditionEnum Type { get; set; }
        public List<int> UnitIds { get; set; }
    }
}

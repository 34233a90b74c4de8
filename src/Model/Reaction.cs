/*
 * Holds a list of contact ids, which stays null until assigned.
 */
using System.Collections.Generic;

namespace AlsaRex.Model
{
    public class Reaction
    {
        public List<int> ContactIds { get; set; }
    }
}

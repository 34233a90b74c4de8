/*
 * Describes a unit kind by type, model and title; ToString returns Title, so anything showing it
 * as text shows that title.
 */
namespace AlsaRex.Model
{
    public class UnitInfo
    {
        public string Type { get; set; }
        public string Model { get; set; }
        public string Title { get; set; }
        public bool ShowInRegistrationList { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }
}

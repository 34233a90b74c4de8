/*
 * A plain contact record holding an id, a ContactType, a title and a name.
 */
namespace AlsaRex.Model
{
    public class Contact
    {
        public int Id { get; set; }
        public ContactType Type { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
    }
}

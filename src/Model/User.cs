/*
 * Holds a user's full name, email, demo flag and settings, with no logic.
 */
namespace AlsaRex.Model
{
    public class User
    {
        public string FullName { get; set; }
        public string Email { get; set; }
        public bool IsDemo { get; set; }
        public UserSettings Settings { get; set; }
    }
}

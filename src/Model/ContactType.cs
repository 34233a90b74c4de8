/*
 * Lists the kinds of contact; TE_PUSH is its only member.
 */
namespace AlsaRex.Model
{
    public enum ContactType
    {
        TE_PUSH
    }
}

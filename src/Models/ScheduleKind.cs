/*
 * Kinds of schedule target, used to tag autocomplete suggestions.
 */
namespace NorvoTro.Models
{
    public enum ScheduleKind
    {
        Any,
        Class,
        Room,
        Subject,
        Teacher,
        User
    }
}

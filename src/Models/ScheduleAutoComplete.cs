/*
 * Search suggestion with a kind. Match is a case-insensitive substring test on name or
 * description, where a null field never matches.
 */
using NorvoTro.Extensions;
using Microsoft.AppCenter.Crashes;

namespace NorvoTro.Models
{    
    public class ScheduleAutoComplete
    {
        public string Name { get; set; }
        
        public ScheduleKind Kind { get; set; }
        
        public string Description { get; set; }

        public bool Match(string text)
        {
            return Name.ContainsCaseIntensitive(text) || Description.ContainsCaseIntensitive(text);
        }
    }
}

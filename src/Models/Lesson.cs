/*
 * Lesson model with display strings for a list.
 */
using System;

namespace NorvoTro.Models
{
    public class Lesson
    {
        public string[] Classes { get; set; }

        public string Room { get; set; }

        public string Subject { get; set; }

        public string TeacherAbbreviation { get; set; }

        public Person Teacher { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public Guid Uid { get; set; }

        public string Description { get; set; }

        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Weekday name in the current culture followed by dd-MM-yyyy; Schedule groups lessons by
        /// this string.
        /// </summary>
        public string DateString => $"{Start.ToString("dddd")} {Start.ToString("dd-MM-yyyy")}";
        public string StartString => Start.ToString("HH:mm");
        public string EndString => End.ToString("HH:mm");
        public string TimeString => StartString + " - " + EndString;
        public string Title => Subject + " " + Description;
        /// <summary>
        /// Uses the resolved teacher's display name when Schedule has linked one, and the
        /// abbreviation otherwise.
        /// </summary>
        public string TeacherString => Teacher != null ? Teacher.DisplayName : TeacherAbbreviation;  

        /// <summary>
        /// Classes must not be null here, or string.Join throws.
        /// </summary>
        public string ClassString => string.Join(" / ", Classes);
    }
}

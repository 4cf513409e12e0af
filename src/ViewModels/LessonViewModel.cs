using NorvoTro.Models;

namespace NorvoTro.ViewModels
{
    public class LessonViewModel : BaseViewModel
    {
        public LessonViewModel(Lesson lesson)
        {
            Lesson = lesson;
        }

        public Lesson Lesson { get; }

        /// <summary>
        /// A matched teacher shows the full name, which needs a smaller font than the abbreviation.
        /// </summary>
        public double TeacherFontSize => Lesson?.Teacher != null ? 20 : 25;
    }
}

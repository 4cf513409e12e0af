/*
 * Shows one lesson and lets the user tap its room or teacher to open a further page. A single tap
 * recognizer is shared by both controls, and its handler picks the target page by sender.
 */
using System.ComponentModel;
using NorvoTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorvoTro.Views
{
    [DesignTimeVisible(true)]
    public partial class LessonPage : ContentPage
    {
        LessonViewModel viewModel;

        public LessonPage() : this(new LessonViewModel(null))
        {
        }

        public LessonPage(LessonViewModel lessonViewModel)
        {
            InitializeComponent();
            // The same view model is kept in a field, so the tap handler reads the Lesson the page
            // is bound to.
            BindingContext = viewModel = lessonViewModel;
            var clicked = new TapGestureRecognizer();
            clicked.Tapped += async (sender, e) =>
            {
                if (sender == btnRoom)
                {
                    await Navigation.PushAsync(new SchedulePage($"schedule/room/{viewModel.Lesson.Room}"));
                }
                else if (sender == btnTeacher)
                {
                    // A tap on the teacher does nothing when the lesson has no teacher.
                    if (viewModel.Lesson.Teacher != null)
                    {
                        await Navigation.PushAsync(new PersonPage(viewModel.Lesson.Teacher));
                    }
                }
            };

            btnRoom.GestureRecognizers.Add(clicked);
            btnTeacher.GestureRecognizers.Add(clicked);
        }
    }
}

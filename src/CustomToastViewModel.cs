using System.Windows.Media;

namespace AutotuningModule
{
    /// <summary>
    /// What one toast shows: its text on its background, at its size. Made through
    /// ViewModelSource by AutotuningViewModel.ShowCustom and drawn by the notification template.
    /// </summary>
    public class CustomToastViewModel
    {
        public virtual double Width { get; set; }
        public virtual double Height { get; set; }
        public virtual string Text { get; set; }
        public virtual Brush Background { get; set; }
    }
}

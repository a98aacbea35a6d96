// A stand-in for DevExpress WPF, which no registry here serves: only the members this module
// uses. Here: the notification service a view declares in Interaction.Behaviors. A toast is a
// small borderless topmost window that shows its view model through CustomNotificationTemplate,
// at the chosen corner, no more than CustomNotificationVisibleMaxCount at once (the others wait),
// closed after CustomNotificationDuration (TimedOut) or on a click (Activated).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DevExpress.Mvvm.UI
{
    public enum NotificationPosition
    {
        BottomRight,
        TopRight,
        BottomLeft,
        TopLeft
    }

    public enum NotificationScreen
    {
        Primary,
        ApplicationWindow
    }

    public enum PredefinedSound
    {
        NoSound,
        Default
    }

    public static class Interaction
    {
        // Registered under another name, so that XAML fills the collection GetBehaviors returns.
        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("BehaviorsCollection", typeof(FreezableCollection<Freezable>), typeof(Interaction));

        public static FreezableCollection<Freezable> GetBehaviors(DependencyObject element)
        {
            var behaviors = (FreezableCollection<Freezable>)element.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new FreezableCollection<Freezable>();
                ((INotifyCollectionChanged)behaviors).CollectionChanged += (sender, e) =>
                {
                    foreach (var service in e.NewItems?.OfType<NotificationService>() ?? Enumerable.Empty<NotificationService>())
                    {
                        service.Attach(element as FrameworkElement);
                    }
                };
                // As the element's property value the collection, and so each behavior, takes the
                // element's DataContext for its bindings.
                element.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }

    public class NotificationService : Freezable, INotificationService
    {
        private const double ToastSpacing = 4.0;

        public static readonly DependencyProperty CustomNotificationTemplateProperty =
            DependencyProperty.Register("CustomNotificationTemplate", typeof(DataTemplate), typeof(NotificationService));
        public static readonly DependencyProperty CustomNotificationDurationProperty =
            DependencyProperty.Register("CustomNotificationDuration", typeof(TimeSpan), typeof(NotificationService), new PropertyMetadata(TimeSpan.FromSeconds(6)));
        public static readonly DependencyProperty CustomNotificationVisibleMaxCountProperty =
            DependencyProperty.Register("CustomNotificationVisibleMaxCount", typeof(int), typeof(NotificationService), new PropertyMetadata(3));
        public static readonly DependencyProperty CustomNotificationPositionProperty =
            DependencyProperty.Register("CustomNotificationPosition", typeof(NotificationPosition), typeof(NotificationService));
        public static readonly DependencyProperty CustomNotificationScreenProperty =
            DependencyProperty.Register("CustomNotificationScreen", typeof(NotificationScreen), typeof(NotificationService));

        // A shown toast keeps its slot (its place in the stack from the corner) until it closes.
        private readonly List<Window> _slots = new List<Window>();
        private readonly Queue<Toast> _waiting = new Queue<Toast>();
        private FrameworkElement _owner;

        public DataTemplate CustomNotificationTemplate
        {
            get { return (DataTemplate)GetValue(CustomNotificationTemplateProperty); }
            set { SetValue(CustomNotificationTemplateProperty, value); }
        }

        public TimeSpan CustomNotificationDuration
        {
            get { return (TimeSpan)GetValue(CustomNotificationDurationProperty); }
            set { SetValue(CustomNotificationDurationProperty, value); }
        }

        public int CustomNotificationVisibleMaxCount
        {
            get { return (int)GetValue(CustomNotificationVisibleMaxCountProperty); }
            set { SetValue(CustomNotificationVisibleMaxCountProperty, value); }
        }

        public NotificationPosition CustomNotificationPosition
        {
            get { return (NotificationPosition)GetValue(CustomNotificationPositionProperty); }
            set { SetValue(CustomNotificationPositionProperty, value); }
        }

        public NotificationScreen CustomNotificationScreen
        {
            get { return (NotificationScreen)GetValue(CustomNotificationScreenProperty); }
            set { SetValue(CustomNotificationScreenProperty, value); }
        }

        public INotification CreateCustomNotification(object viewModel)
        {
            return new Toast(this, viewModel);
        }

        internal void Attach(FrameworkElement owner)
        {
            _owner = owner;
            ServiceRegistry.Register(this);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new NotificationService();
        }

        private void Enqueue(Toast toast)
        {
            _waiting.Enqueue(toast);
            ShowWaiting();
        }

        private void ShowWaiting()
        {
            while (_waiting.Count > 0 && _slots.Count(w => w != null) < Math.Max(1, CustomNotificationVisibleMaxCount))
            {
                Show(_waiting.Dequeue());
            }
        }

        private void Show(Toast toast)
        {
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                Content = toast.ViewModel,
                ContentTemplate = CustomNotificationTemplate
            };
            var slot = _slots.IndexOf(null);
            if (slot < 0)
            {
                slot = _slots.Count;
                _slots.Add(null);
            }
            _slots[slot] = window;

            var result = NotificationResult.TimedOut;
            var timer = new DispatcherTimer { Interval = CustomNotificationDuration };
            timer.Tick += (sender, e) => window.Close();
            window.MouseLeftButtonUp += (sender, e) =>
            {
                result = NotificationResult.Activated;
                window.Close();
            };
            window.Closed += (sender, e) =>
            {
                timer.Stop();
                _slots[slot] = null;
                toast.Result.TrySetResult(result);
                ShowWaiting();
            };

            window.Show();
            Place(window, slot);
            timer.Start();
        }

        private void Place(Window window, int slot)
        {
            var area = SystemParameters.WorkArea;
            var owner = (_owner != null) ? Window.GetWindow(_owner) : null;
            if (CustomNotificationScreen == NotificationScreen.ApplicationWindow && owner != null)
            {
                area = new Rect(owner.Left, owner.Top, owner.ActualWidth, owner.ActualHeight);
            }
            var offset = slot * (window.ActualHeight + ToastSpacing) + ToastSpacing;
            var right = CustomNotificationPosition == NotificationPosition.BottomRight || CustomNotificationPosition == NotificationPosition.TopRight;
            var bottom = CustomNotificationPosition == NotificationPosition.BottomRight || CustomNotificationPosition == NotificationPosition.BottomLeft;
            window.Left = right ? area.Right - window.ActualWidth - ToastSpacing : area.Left + ToastSpacing;
            window.Top = bottom ? area.Bottom - window.ActualHeight - offset : area.Top + offset;
        }

        private class Toast : INotification
        {
            private readonly NotificationService _service;

            public Toast(NotificationService service, object viewModel)
            {
                _service = service;
                ViewModel = viewModel;
            }

            public object ViewModel { get; }

            public TaskCompletionSource<NotificationResult> Result { get; } = new TaskCompletionSource<NotificationResult>();

            public Task<NotificationResult> ShowAsync()
            {
                _service.Enqueue(this);
                return Result.Task;
            }
        }
    }
}

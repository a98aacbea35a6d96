// A stand-in for DevExpress WPF, which no registry here serves: only the members this module
// uses. Here: the XAML namespaces, and ribbon and bar items that show their items and values
// as plain WPF controls, with the look of the controls they derive from.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/ribbon", "DevExpress.Xpf.Ribbon")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]

namespace DevExpress.Xpf.Ribbon
{
    public class RibbonControl : ItemsControl
    {
    }

    public class RibbonPageCategory : ItemsControl
    {
    }

    public class RibbonPage : ItemsControl
    {
    }

    public class RibbonPageGroup : ItemsControl
    {
        public RibbonPageGroup()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        }
    }
}

namespace DevExpress.Xpf.Bars
{
    /// <summary>
    /// A value edited in a text box; EditValue binds two-way by default.
    /// </summary>
    public class BarEditItem : TextBox
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(BarEditItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public BarEditItem()
        {
            MinWidth = 80;
            Margin = new Thickness(2);
            SetBinding(TextProperty, new Binding("EditValue") { Source = this, Mode = BindingMode.TwoWay });
        }

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }
    }

    public class BarCheckItem : CheckBox
    {
    }
}

/*
 * A binding to an entry of the shared ResourceTranslation indexer, given by key, that updates the
 * text one way when the culture changes.
 */
using System.Windows.Data;

namespace AutotuningModule
{
    public class LocExtension : Binding
    {
        public LocExtension(string name): base("[" + name + "]") 
        {
            Mode = BindingMode.OneWay;
            Source = ResourceTranslation.Instance;
        }
    }
}

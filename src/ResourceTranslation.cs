/*
 * A single shared source of localized strings, read through its indexer from the project's
 * resources in the selected culture. A key that is missing, or whose text is empty or whitespace,
 * comes back as "[key]", so gaps show up on screen. Setting CurrentCulture raises PropertyChanged
 * with an empty name, which WPF reads as "all properties changed". Every binding to the indexer,
 * such as those made by LocExtension, then fetches its text again.
 */
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace AutotuningModule
{
    internal class ResourceTranslation : INotifyPropertyChanged
    {
        private readonly ResourceManager resManager = Properties.Resources.ResourceManager;
        private const char KeySeparator = '_';
        private static readonly ResourceTranslation instance = new ResourceTranslation();
        /// <summary>
        /// Starts null; ResourceManager then uses the thread's current UI culture.
        /// </summary>
        private CultureInfo currentCulture;

        public static ResourceTranslation Instance
        {
            get { return instance; }
        }

        public string this[string key]
        {
            get
            {
                var resxKey = resManager.GetString(key, currentCulture);

                if (string.IsNullOrWhiteSpace(resxKey))
                    return "[" + key + "]";

                return resxKey;
            }
        }

        public CultureInfo CurrentCulture
        {
            get { return currentCulture; }
            set
            {
                // Setting the same culture again raises no event, so no bindings refresh.
                if (currentCulture != value)
                {
                    currentCulture = value;
                    var handler = PropertyChanged;
                    if (handler != null)
                        handler(this, new PropertyChangedEventArgs(string.Empty));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

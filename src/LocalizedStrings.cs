/*
 * Holds one static AppResources and returns it through a private property to any LocalizedStrings
 * instance.
 */
using TorriDor.Resources;

namespace TorriDor
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// Static, so every instance returns this same AppResources object.
        /// </summary>
        private static AppResources localizedresources = new AppResources();
        public LocalizedStrings()
        {
        }

        private AppResources Localizedresources
        {
            get { return localizedresources; }
        }
	}
}

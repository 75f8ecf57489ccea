using System;
using System.Globalization;
using System.Threading;

namespace GarraLia.RemotingSharedLib.Utils
{
    /// <summary>
    /// aide opérationnelle au traitement des textes des ressources multilangues
    /// provoque un changement de configuration objet à chaud(instanciation nouveaux objets après le changement de culture)
    /// pour changer catalogue anglais à français par exemple
    /// </summary>
    public static class LanguageHelper
    {
        #region fields

        /// <summary>
        ///  lock en cas de thread multiple(appel de la méthode `SetLanguage`)
        /// </summary>
        static readonly object _syncLock = new object();

        /// <summary>
        /// culture de l'application en cours
        /// </summary>
        static CultureInfo _appCulture;

        #endregion fields

        /// <summary>
        /// défini le langage de l'application (le code ISO principal : xx sans variante xx_XX )
        /// </summary>
        /// <param name="language"> language(xx_XX) std format(import xx otherwise xx_XX if supported) </param>
        /// <param name="forceReload"> force rechargement des ressources dans le langage choisi </param>
        public static void SetLanguage(string language, bool forceReload = false)
        {
            // The unlocked check skips the lock once a culture is stored, unless a reload is
            // forced.
            if (forceReload || _appCulture == null)
            {
                lock (_syncLock)
                { // Critical code section
                    // Checked again under the lock because another thread may have stored a
                    // culture while this one waited.
                    if (forceReload || _appCulture == null)
                    {
                        try
                        {
                            language = language ?? "fr";
                            var appCulture = CultureInfo.GetCultureInfo(language);

                            if (appCulture.IsNeutralCulture)
                            {
                                // A neutral name gets a specific culture: if the thread already
                                // uses that language with a region (fr-CA for "fr"), its regional
                                // formats are kept.
                                if (Thread.CurrentThread.CurrentCulture.Parent.LCID == appCulture.LCID)
                                {
                                    appCulture = Thread.CurrentThread.CurrentCulture; // to preserve regional settings
                                }
                                else
                                {
                                    appCulture = CultureInfo.CreateSpecificCulture(language);
                                }
                            }
                            _appCulture = appCulture;
                        }
                        catch { return; } // unknown culture
                    }
                }
            }
            // This runs on every call, so the stored culture is applied to the calling thread even
            // when nothing was reloaded.
            Thread.CurrentThread.CurrentCulture = _appCulture;
            Thread.CurrentThread.CurrentUICulture = _appCulture;
            CultureInfo.DefaultThreadCurrentCulture = _appCulture;
            CultureInfo.DefaultThreadCurrentUICulture = _appCulture;
            // _appCulture is never null here, so the event is raised only when forceReload is
            // true.
            if (forceReload || _appCulture == null)
            {
                OnLanguageChanged();
            }
        }

        /// <summary>
        /// CultureInfo actuelle (en cours)
        /// </summary>
        public static CultureInfo Current { get { return _appCulture; } }

        /// <summary>
        /// événement suite à déclenchenement du changement de culture
        /// </summary>
        public static event EventHandler LanguageChanged;

        /// <summary>
        /// prévient l'abonné : les objets ici doivent être réinstanciés(à l'aide du nouveau paramétrage)
        /// </summary>
        public static void OnLanguageChanged()
        {
            // The sender is the new CultureInfo.
            LanguageChanged?.Invoke(_appCulture, new EventArgs());
        }
    }
}

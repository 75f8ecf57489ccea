/*
 * Reads a culture code from the profile registry key once, caches it as the application culture
 * and applies it to a thread's CurrentCulture and CurrentUICulture. Every overload funnels into
 * the (Thread, bool) form, and the Current property triggers a lazy load before returning the
 * cache. A lock keeps first-use and forced reloads to one registry read at a time, and a forced
 * reload raises LanguageChanged with the culture as sender.
 */
using System;
using System.Globalization;
using System.Threading;
using Microsoft.Win32;

namespace GarroTia.RemotingSharedLib.Utils
{
    public static class LanguageHelper
    {
        /// <summary>
        /// Shared by all threads; null until a registry read succeeds, and left unchanged when the
        /// key is missing or reading throws.
        /// </summary>
        private static CultureInfo _appCulture;

        public static event EventHandler LanguageChanged;
        public static void SetLanguageFromRegistry()
        {
            SetLanguageFromRegistry(System.Threading.Thread.CurrentThread, false);
        }

        public static void SetLanguageFromRegistry(Thread thread)
        {
            SetLanguageFromRegistry(thread, false);
        }

        public static void SetLanguageFromRegistry(bool forceReload)
        {
            SetLanguageFromRegistry(System.Threading.Thread.CurrentThread, forceReload);
        }

        public static void SetLanguageFromRegistry(Thread thread, bool forceReload)
        {
            if (forceReload || _appCulture == null)
            {
                // double-lock pattern
                lock (_syncLock)
                {
                    if (forceReload || _appCulture == null)
                    {
                        try
                        {
                            using (var key = RegistryHelper.GetProfileKey())
                            {
                                if (key == null)
                                    return;
                                string langCode = (string)key.GetValue("Language") ?? "fr";
                                CultureInfo cultureInfo = CultureInfo.GetCultureInfo(langCode);
                                // Example: "fr" is neutral; if the current culture is fr-CA, its
                                // parent is fr, so fr-CA is kept; under en-US,
                                // CreateSpecificCulture("fr") yields a specific French culture
                                // instead.
                                if (cultureInfo.IsNeutralCulture) // some machines don't find "fr" CultureInfo
                                {
                                    // user's culture for correct regional resources
                                    if (Thread.CurrentThread.CurrentCulture.Parent.LCID == cultureInfo.LCID)
                                        cultureInfo = Thread.CurrentThread.CurrentCulture; // same cultures - use all regional resources
                                    else
                                        cultureInfo = CultureInfo.CreateSpecificCulture(langCode); // different cultures - use default regional resources
                                }
                                _appCulture = cultureInfo;
                            }
                        }
                        catch
                        {
                            // Any failure is swallowed and the thread's cultures are left
                            // untouched.
                            return;
                        }
                    }
                }
            }
            thread.CurrentCulture = _appCulture;
            thread.CurrentUICulture = _appCulture;
            if (forceReload || _appCulture == null)
            {
                OnLanguageChanged();
            }
        }

        public static CultureInfo Current
        {
            get
            {
                SetLanguageFromRegistry();
                // Can still be null if the profile key is missing or unreadable.
                return _appCulture;
            }
        }

        public static void OnLanguageChanged()
        {
            if (LanguageChanged!=null)
                LanguageChanged(_appCulture, new EventArgs());
        }
        static readonly object _syncLock = new object();
    }
}

/*
 * Answers whether the store server can be reached, checks only once per process and caches the
 * answer in static state. A wininet check for any connection runs first. Only if it succeeds is
 * the store URL opened with the proxy disabled, and only success there makes the cached answer
 * true. Every failure is logged and leaves the answer false.
 */
using ValtaLor.T4RDock.Services.Logger;
using ValtaLor.T4RDock.Themes;
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace ValtaLor.T4RDock.Services
{
    public class InternetConnectionService
    {
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int connDescription, int ReservedValue);

        /// <summary>
        /// Once this is true, later calls return the cached answer without network access; setting
        /// it back to false makes the next call check again.
        /// </summary>
        public static bool WasChecked { get; set; }

        private static bool ConnectionAvailable { get; set; }

        private static bool IsConnectionAvailable()
        {
            return InternetGetConnectedState(out int Desc, 0);
        }

        public static bool ServerConnectionAvailable()
        {
            if (WasChecked == true)
            {
                return ConnectionAvailable;
            }

            // Both flags are set before the check starts, so the stored answer stays false unless
            // the store URL actually opens.
            ConnectionAvailable = false;
            WasChecked = true;

            try
            {
                LoggerInternal.WriteLine("Check for internet connection state");

                if (IsConnectionAvailable())
                {
                    try
                    {
                        LoggerInternal.WriteLine("Check for internet connection state by store url");

                        using (WebClient client = new WebClient())
                        {
                            try
                            {
                                // A null proxy makes WebClient connect directly instead of through
                                // the system proxy.
                                client.Proxy = null;
								string appData = AppStoreSourceConstants.GetAppStoreSourceUrl();
								// Opening the stream is enough to prove reachability; the content
								// is never read and the stream is disposed at once.
								using (client.OpenRead(appData))
                                {
                                    LoggerInternal.WriteLine("Check for internet connection state by store url - available");

                                    ConnectionAvailable = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggerInternal.WriteLine("Check for internet connection state by store url - failed.", ex);
                                ConnectionAvailable = false;
                            }
                        }                        
                    }
                    catch (Exception ex)
                    {
                        LoggerInternal.WriteLine("Check for internet connection state by store url failed", ex);
                        ConnectionAvailable = false;
                    }
                }
                else
                {
                    LoggerInternal.WriteLine("Check for internet connection state - connection unavailable");
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("Server connection availability check error", ex);
                ConnectionAvailable = false;
            }

            return ConnectionAvailable;
        }
    }
}

/*
 * Answers two connectivity questions for the app: whether the Android device has any connected or
 * connecting network, and which web service of the current park answers. Device checks query
 * ConnectivityManager, using per-network lookups on API 21 and later and the older all-network
 * listing below that, and turn any failure into a negative answer. Server checks probe the local
 * URL first, and the remote URL only if the local one is empty, fails or does not answer. The
 * setup methods then store the chosen URL and a local flag in AppSettings for later calls.
 * BroadcastServerConnectivityChange is separate: callers pass it an outcome, and it sends that
 * outcome as an app-wide intent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Net;
using Android.OS;

using Briteria.Common;
using Briteria.Logger;
using Briteria.Storage;
using Briteria.WebServiceBKGround;

namespace Briteria.UserInterface.Utils
{
    public class ConnectivityHelper
    {
        /// <summary>
        /// Get connection status
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsConnectionAvailable(Context context)
        {
            // Thrown before the try block, so a null context reaches the caller instead of being
            // logged and reported as false.
            if (context == null) throw new ArgumentNullException("context");

            try
            {
                // If the service lookup returns null, the cast yields null and the loop below
                // throws, which the catch turns into false.
                ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);

                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    foreach (Network nw in connectivityManager.GetAllNetworks())
                    {
                        // The null check covers a network that has no info by the time it is
                        // looked up, for example one that disappeared after being listed.
                        NetworkInfo ni = connectivityManager.GetNetworkInfo(nw);
                        if (ni != null && ni.IsConnectedOrConnecting)
                        {
                            // Stops at the first match; a network that is only connecting still
                            // counts, so true does not promise that data can flow yet.
                            return true;
                        }
                    }
                }
                else
                {
#pragma warning disable 618
                    foreach (NetworkInfo ni in connectivityManager.GetAllNetworkInfo())
                    {
                        if (ni != null && ni.IsConnectedOrConnecting)
                        {
                            return true;
                        }
                    }
#pragma warning restore 618
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged at Info level and falls through to false, so callers
                // cannot tell an error from having no network.
                Logger.Logger.Default.Log("Unable to get device connection status", LogType.Info, ex, null);
            }

            return false;
        }

        /// <summary>
        /// Gets a list of active connection types
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static IEnumerable<ConnectivityType> GetActiveConnectionTypes(Context context)
        {
            // Thrown outside the try, so unlike other failures it is not turned into an empty
            // list.
            if (context == null) throw new ArgumentNullException("context");

            // Types are appended per network without removing duplicates, so two connected Wi-Fi
            // networks put the Wi-Fi type in the list twice.
            List<ConnectivityType> networkTypes = new List<ConnectivityType>();

            try
            {
                ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);

                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    foreach (Network nw in connectivityManager.GetAllNetworks())
                    {
                        NetworkInfo ni = connectivityManager.GetNetworkInfo(nw);
                        if (ni != null && ni.IsConnectedOrConnecting)
                        {
                            networkTypes.Add(ni.Type);
                        }
                    }
                }
                else
                {
#pragma warning disable 618
                    foreach (NetworkInfo ni in connectivityManager.GetAllNetworkInfo())
                    {
                        if (ni != null && ni.IsConnectedOrConnecting)
                        {
                            networkTypes.Add(ni.Type);
                        }
                    }
#pragma warning restore 618
                }

                return networkTypes;
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log("Unable to get device connection status", ex, null);
                // Any partial list built before the failure is discarded; callers always receive a
                // list, never null.
                return Enumerable.Empty<ConnectivityType>().ToList();
            }
        }

        /// <summary>
        /// Check server connection availability
        /// </summary>
        public static bool CheckAndSetupServerConnection()
        {
            // The park is read once, so the probe and the URL stored below come from the same
            // settings object.
            ParkSettings currentPark = AppSettings.CurrentPark;
            // With no park selected there is nothing to probe, and AppSettings is left untouched.
            if (currentPark == null) return false;

            // Seleziona la connessione in base al tipo di connessione
            switch (GetServerConnectionType(currentPark))
            {
                case WebServiceBKGround.ConnectionType.Local:
                    // Local wins whenever it answers; LocalConnection records that
                    // CurrentWebServiceUrl now points at the local service.
                    AppSettings.LocalConnection = true;
                    AppSettings.CurrentWebServiceUrl = currentPark.Configuration.LocalWebServiceUrl;
                    return true;
                case WebServiceBKGround.ConnectionType.Remote:
                    AppSettings.LocalConnection = false;
                    AppSettings.CurrentWebServiceUrl = currentPark.Configuration.RemoteWebServiceUrl;
                    return true;
                // On None the earlier LocalConnection and CurrentWebServiceUrl stay as they were,
                // so a failed check does not clear a previously chosen URL.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check server connection availability
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> CheckAndSetupServerConnectionAsync()
        {
            // Same flow as CheckAndSetupServerConnection, but the probe is awaited, so the calling
            // thread is not blocked while the servers are contacted.
            ParkSettings currentPark = AppSettings.CurrentPark;
            if (currentPark == null) return false;

            // Seleziona la connessione in base al tipo di connessione
            switch (await GetServerConnectionTypeAsync(currentPark))
            {
                case WebServiceBKGround.ConnectionType.Local:
                    AppSettings.LocalConnection = true;
                    AppSettings.CurrentWebServiceUrl = currentPark.Configuration.LocalWebServiceUrl;
                    return true;
                case WebServiceBKGround.ConnectionType.Remote:
                    AppSettings.LocalConnection = false;
                    AppSettings.CurrentWebServiceUrl = currentPark.Configuration.RemoteWebServiceUrl;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Get the type of server connection
        /// </summary>
        /// <returns></returns>
        public static WebServiceBKGround.ConnectionType GetServerConnectionType(ParkSettings parkSettings)
        {
            if (parkSettings == null) throw new ArgumentNullException("parkSettings");

            // Se non è configurato ritorna che non c'è connessione
            if (parkSettings == ParkSettings.Emtpy || parkSettings.Configuration == null)
            {
                // An unconfigured park, meaning the ParkSettings.Emtpy value or one without
                // Configuration, returns None without creating any client.
                return WebServiceBKGround.ConnectionType.None;
            }

            // Connessione al servizio web
            DeviceServiceClient client = null;

            try
            {
                // A fresh client is used for each probe; the finally block disposes it even when
                // the return inside the try runs.
                client = new DeviceServiceClient();

                // An empty local URL skips straight to the remote check.
                if (!string.IsNullOrEmpty(parkSettings.Configuration.LocalWebServiceUrl))
                {
                    client.SetUrl(parkSettings.Configuration.LocalWebServiceUrl);
                    if (client.IsConnectionAlive())
                    {
                        return WebServiceBKGround.ConnectionType.Local;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the local probe are logged together with the park settings and do
                // not stop the remote attempt.
                Logger.Logger.Default.Log("Fail checking local server connection", ex, new LogData("parkSettings", parkSettings));
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }

            // Verifica la connessione in remoto
            try
            {
                // Reached only when the local URL is empty, the local probe did not answer, or it
                // threw.
                client = new DeviceServiceClient();

                if (!string.IsNullOrEmpty(parkSettings.Configuration.RemoteWebServiceUrl))
                {
                    client.SetUrl(parkSettings.Configuration.RemoteWebServiceUrl);
                    if (client.IsConnectionAlive())
                    {
                        return WebServiceBKGround.ConnectionType.Remote;
                    }
                }
            }
            catch (Exception ex)
            {
                // A remote failure is logged and ends in None, the same result as an unanswered
                // probe.
                Logger.Logger.Default.Log("Fail checking remote server connection - Error", ex, null);
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }

            // Non è in grado di determinare alcuna connessione
            return WebServiceBKGround.ConnectionType.None;
        }

        /// <summary>
        /// Get the type of server connection
        /// </summary>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<WebServiceBKGround.ConnectionType> GetServerConnectionTypeAsync(ParkSettings parkSettings)
        {
            if (parkSettings == null) throw new ArgumentNullException("parkSettings");

            // Se non è configurato ritorna che non c'è connessione
            if (parkSettings == ParkSettings.Emtpy ||
                parkSettings.Configuration == null)
            {
                return WebServiceBKGround.ConnectionType.None;
            }

            // Connessione al servizio web
            DeviceServiceClient client = null;

            try
            {
                client = new DeviceServiceClient();
                if (!string.IsNullOrEmpty(parkSettings.Configuration.LocalWebServiceUrl))
                {
                    client.SetUrl(parkSettings.Configuration.LocalWebServiceUrl);
                    // The probes run one after another: the remote probe starts only after this
                    // await completes and the client is disposed.
                    if (await client.IsConnectionAliveAsync())
                    {
                        return WebServiceBKGround.ConnectionType.Local;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the synchronous version, this log entry does not carry the park settings.
                Logger.Logger.Default.Log("Fail checking local server connection", ex, null);
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }

            // Verifica la connessione in remoto
            try
            {
                client = new DeviceServiceClient();
                if (!string.IsNullOrEmpty(parkSettings.Configuration.RemoteWebServiceUrl))
                {
                    client.SetUrl(parkSettings.Configuration.RemoteWebServiceUrl);
                    if (await client.IsConnectionAliveAsync())
                    {
                        return WebServiceBKGround.ConnectionType.Remote;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log("Fail checking remote server connection", ex, null);
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }

            // Non è in grado di determinare alcuna connessione
            return WebServiceBKGround.ConnectionType.None;
        }

        /// <summary>
        /// Notifica che la connessione ad un server di rete è cambiata
        /// </summary>
        /// <param name="connectionAvailable"></param>
        public static void BroadcastServerConnectivityChange(bool connectionAvailable)
        {
            // Invia un messaggio in broadcast.
            var broadcast = new Intent("briteria.opera.broadcast.SERVER_CONNECTIVITY_CHANGE");
            // Receivers must register for this exact action string and read the boolean under the
            // key ConnectionAvailable.
            broadcast.PutExtra("ConnectionAvailable", connectionAvailable);
            // The application context is used, so this can be called from code that holds no
            // activity or service.
            Android.App.Application.Context.SendBroadcast(broadcast);
        }
    }
}

/*
 * Tracks WCF duplex clients in a static dictionary that maps each client id to its callback
 * channel, guarded by one static lock. Clients add themselves through RegisterClient and leave
 * through ReleaseClient. Server-side code calls the static methods to ping the channels, announce
 * shutdown, or push order changes. In each of those passes, clients whose channel is not open or
 * whose callback throws are collected and removed after the loop. Removing a client also drops its
 * data held by DataDistributor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace SyraTro.Data.Distributor
{
    /// <summary>
    /// A single service instance handles one call at a time, but the static methods are called from
    /// outside WCF, so the lock still serialises access to the dictionary.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Single)]
    public class ClientManagement : IClientManagement
    {
        /// <summary>
        /// Every method that touches the dictionary takes this lock, and RemoveClients relies on
        /// its callers already holding it.
        /// </summary>
        private static object lockAccessToClients = new object();
        /// <summary>
        /// This stays null until the first successful registration, and every method treats null as
        /// "no clients".
        /// </summary>
        private static Dictionary<string, IClientManagementCb> clients;

        public ClientManagement()
        {
        }

        public void RegisterClient(string clientId)
        {
            if (string.IsNullOrEmpty(clientId) == true)
                return;

            // The callback channel can only be read inside a service call, so calls made without
            // an operation context are ignored.
            if (OperationContext.Current == null)
                return;

            
            lock (lockAccessToClients)
            {
                if (clients == null)
                    clients = new Dictionary<string, IClientManagementCb>();

                // A second registration with the same id is ignored, so the callback from the
                // first registration is kept.
                if (clients.ContainsKey(clientId) == false)
                {
                    IClientManagementCb callback = OperationContext.Current.GetCallbackChannel<IClientManagementCb>();
                    if (callback != null)
                    {
                        clients.Add(clientId, callback);
                    }
                }
            }
        }

        public void ReleaseClient(string clientId)
        {
            lock (lockAccessToClients)
            {
                // Ids that are not registered are skipped by RemoveClients.
                RemoveClients(new List<string>() { clientId });
            }
        }

        internal static void TestClientConnections()
        {
            lock (lockAccessToClients)
            {
                if (clients == null)  // if there are no connected clients
                {
                    return;
                }

                // The list is only created when a client fails, so on a healthy pass RemoveClients
                // receives null and returns at once.
                List<string> clientsToRemove = null;

                // Check for all connected clients, if they are still responding
                foreach (KeyValuePair<string, IClientManagementCb> entry in clients)
                {
                    string clientToRemove = null;

                    try
                    {
                        // if state is not open (alive) then disconnect client
                        if (((ICommunicationObject)entry.Value).State != CommunicationState.Opened)
                        {
                            clientToRemove = entry.Key;
                            // The continue still runs the finally block, which is where the key is
                            // added to the removal list.
                            continue;
                        }
                    }
                    catch (Exception exMessage)
                    {
                        clientToRemove = entry.Key;
                        DataDistributor.WriteMessageAndException(Logging.Log.LogLevel.ERROR,
                            $"Client{entry.Key} not responding.", exMessage.ToString());
                    }
                    finally
                    {
                        // Both the non-open state and a thrown exception arrive here with
                        // clientToRemove set.
                        if (clientToRemove != null)
                        {
                            if (clientsToRemove == null)
                                clientsToRemove = new List<string>();

                            clientsToRemove.Add(entry.Key);

                            DataDistributor.WriteMessage(Logging.Log.LogLevel.ERROR, $"Client {entry.Key} did not respond during ping and will be disconnected.");
                        }
                    }
                }

                // Removal waits until after the loop because changing a Dictionary while
                // enumerating it throws InvalidOperationException.
                RemoveClients(clientsToRemove);
            }
        }

        internal static void ServerShuttingDown()
        {
            lock (lockAccessToClients)
            {
                if (clients == null)
                    return;

                List<string> clientsToRemove = null;

                foreach (KeyValuePair<string, IClientManagementCb> entry in clients)
                {
                    try
                    {
                        // Only clients whose ServerGone call returns normally are queued for
                        // removal; a client whose call throws is logged and stays registered.
                        entry.Value.ServerGone();

                        if (clientsToRemove == null)
                            clientsToRemove = new List<string>();

                        clientsToRemove.Add(entry.Key);
                    }
                    catch (Exception exMessage)
                    {
                        DataDistributor.WriteMessageAndException(Logging.Log.LogLevel.ERROR,
                            $"Notify shuting down of server to client {entry.Key} failed", exMessage.ToString());
                    }
                }

                RemoveClients(clientsToRemove);
            }
        }

        /// <summary>
        /// The toDelete flag is passed to each client unchanged, and a null list means no callback
        /// is made.
        /// </summary>
        internal static void OrderDataChanged(List<string> changedData, bool toDelete)
        {
            DataDistributor.WriteMessage(Logging.Log.LogLevel.INFO, $"Entered here");

            lock (lockAccessToClients)
            {
                if (clients != null)
                {
                    if (changedData != null)
                    {
                        List<string> clientsToRemove = null;

                        foreach (KeyValuePair<string, IClientManagementCb> entry in clients)
                        {
                            try
                            {
                                // A failing client is logged and skipped so the remaining clients
                                // are still notified; it is removed after the loop.
                                entry.Value.ChangedOrder(changedData, toDelete);
                                // Logs only the first changed id, or an empty string when the list
                                // is empty.
                                DataDistributor.WriteMessage(Logging.Log.LogLevel.INFO, $"Called ChangedOrder for order {(changedData.Any() ? changedData[0] : "")}");
                            }
                            catch (Exception exMessage)
                            {
                                DataDistributor.WriteMessageAndException(Logging.Log.LogLevel.ERROR,
                                    $"Inform client {entry.Key} about changes in defect information failed", exMessage.ToString());

                                if (clientsToRemove == null)
                                    clientsToRemove = new List<string>();

                                clientsToRemove.Add(entry.Key);
                            }
                        }

                        RemoveClients(clientsToRemove);
                    }
                }
            }
        }

        /// <summary>
        /// Callers must hold lockAccessToClients. For example, given ["a","b"] when only "a" is
        /// registered, the data for "a" is released and its entry removed, while "b" is skipped.
        /// </summary>
        private static void RemoveClients(List<string> clientsToRemove)
        {
            if (clientsToRemove == null)
                return;

            // if there are no connected clients
            if (clients == null)
                return;

            foreach (string entry in clientsToRemove)
            {
                if (clients.ContainsKey(entry) == true)
                {
                    DataDistributor.RemoveClientData(entry);
                    clients.Remove(entry);
                }
            }
        }
    }
}

using System;
using SyraTro.Logging;

namespace SyraTro.Data.Query
{

 /// <summary>
 /// class ClientManagementCb
 /// 
 /// This is the code behind the callbacks
 ///   from the 
 /// </summary>
 [System.ServiceModel.CallbackBehavior(UseSynchronizationContext = true,
                                       ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single)]
 public class ClientManagementCb : IClientManagementCb
 {
  private DataQuery dataQuery;

  /// <summary>
  /// Callbacks are marshalled through the synchronization context captured when the proxy was
  /// opened, and are handled one at a time, so data layer updates run on the UI thread.
  /// </summary>
  public ClientManagementCb(DataQuery dataQueryObj)
  {
   dataQuery = dataQueryObj;
  }

  public void ChangedOrder(System.Collections.Generic.List<string> newOrders,
                           Boolean toDelete)
  {
   // This execution gets onto the UI thread
   // The same list is passed on, and toDelete decides whether these orders are added or removed.
   dataQuery.integrateNewOrderData(newOrders,
                                   toDelete);
  }

  public void ServerGone()
  {
   // Reconnects using the configured RetryFail setting.
   dataQuery.serverConnect(DataQuerySettings.DataQuerySettings.dataQuerySettings.RetryFail);
  }

 } // class ClientManagementCb
}

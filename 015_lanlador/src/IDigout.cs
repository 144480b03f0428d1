/*
 * Binds a digital on/off interface to native connector and acceptor objects. On the client side,
 * IDigoutCnct bundles optional managed callbacks into a native callback structure and reads or
 * writes the remote boolean state through its handle. On the serving side, IDigoutAcpt builds an
 * IDigoutServc whose two raw entry points, getStateC and setStateC, unpack native argument blocks
 * and call the user's getState and setState delegates. Each constructor first links the helper
 * back to its owner, then builds the native structure, and only then creates the native object.
 * The callback and servant objects are held in fields so they stay reachable while the native side
 * may call them.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador
{
   //
   // client connector class (raw)
   //
   public class IDigoutCnctC : CommCnct
   {
      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr IDigoutCnctC_new(ref IDigoutCallbC cb);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern void IDigoutCnctC_delete(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern uint IDigoutCnctC_getState(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern int IDigoutCnctC_setState(HandleRef self, uint val);
   }

   //
   // client connector class
   //
   public class IDigoutCnct : IDigoutCnctC
   {
      /// <summary>
      /// Keeps the managed callback set, and the native structure built from it, reachable for as
      /// long as this connector lives.
      /// </summary>
      private IDigoutCallb m_callb;
      private IDigoutCallbC m_callbC;

      public IDigoutCnct(cbBool_f<IDigoutCnct> state = null,
                         cbVoid_f<IDigoutCnct> connect = null,
                         cbVoid_f<IDigoutCnct> disconn = null,
                         cbVoid_f<IDigoutCnct> abort = null,
                         cbVoid_f<IDigoutCnct> open = null,
                         cbVoid_f<IDigoutCnct> close = null,
                         cbInt16_f<IDigoutCnct> respond = null)
      {
         m_callb = new IDigoutCallb(state,connect,disconn,abort,open,close,respond);
         // The back-link is set before the native structure is built and the native connector
         // created, so callbacks see this connector from the start.
         m_callb.m_cnct = this;
         m_callbC = m_callb.createCallbC();
         // The structure is passed by reference to the native constructor, and the returned
         // pointer is owned by this wrapper until the finalizer runs.
         m_hndl = new HandleRef(this, IDigoutCnctC_new(ref m_callbC));
      }
      ~IDigoutCnct()
      {
         IDigoutCnctC_delete(m_hndl);
      }

      public bool getState()
      {
         return (IDigoutCnctC_getState(m_hndl)!=0);
      }
      public int setState(bool val)
      {
         // The boolean is sent as 1 or 0, and the native status code is returned unchanged.
         return IDigoutCnctC_setState(m_hndl,(uint)(val?1:0));
      }
   }

   //
   // servant class
   //
   internal class IDigoutServc : CommServc<IDigoutAcpt>
   {
      /// <summary>
      /// The raw entry points are stored as delegate fields so the Servc wrappers built from them
      /// in createServcC stay valid.
      /// </summary>
      private servc_f m_getStateC;
      private servc_f m_setStateC;
      private getBool_f<IDigoutAcpt> m_getStateCs;
      private setBool_f<IDigoutAcpt> m_setStateCs;

      unsafe private void getStateC(void* ctxt, void* args)
      {
         // The native caller passes an argument block. The managed getState result is stored
         // through its ret pointer as 1 or 0, and the block's client context is wrapped in a
         // Cltpctxt.
         getBoolArgs* b = (getBoolArgs*)args;
         uint c = (uint)(m_getStateCs(m_acpt,new Cltpctxt((*b).cctxt))?1:0);
         *(*b).ret = c;
      }
      unsafe private void setStateC(void* ctxt, void* args)
      {
         setBoolArgs* b = (setBoolArgs*)args;
         // Any nonzero native value becomes true before the managed setState delegate is called.
         m_setStateCs(m_acpt,new Cltpctxt((*b).cctxt),((*b).value!=0));
      }
      unsafe public IDigoutServc(getBool_f<IDigoutAcpt> getState,
                                 setBool_f<IDigoutAcpt> setState,
                                 getBool_f<IDigoutAcpt> attachreq,
                                 callVoid_f<IDigoutAcpt> attachackn,
                                 callVoid_f<IDigoutAcpt> detach,
                                 callVoid_f<IDigoutAcpt> abort)
      {
         m_getStateC = new servc_f(getStateC);
         m_setStateC = new servc_f(setStateC);
         m_getStateCs = getState;
         m_setStateCs = setState;
         // The remaining optional handlers are handed to the base servant.
         @set(attachreq,attachackn,detach,abort);
      }
      public IDigoutServcC createServcC()
      {
	 // Fills the native servant table with six entries: the four connection handlers and the two
	 // state handlers.
	 IDigoutServcC c = new IDigoutServcC();
	 c.m_attachreq = new Servc(m_attachreqC);
	 c.m_attachackn = new Servc(m_attachacknC);
	 c.m_detach = new Servc(m_detachC);
	 c.m_abort = new Servc(m_abortC);
	 c.m_getState = new Servc(m_getStateC);
	 c.m_setState = new Servc(m_setStateC);
	 return c;
      }
   }

   //
   // acceptor class (raw)
   //
   public class IDigoutAcptC : CommAcpt
   {
      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr IDigoutAcptC_new(ref IDigoutServcC sv, HandleRef que);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern void IDigoutAcptC_delete(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern uint IDigoutAcptC_cbState(HandleRef self, IntPtr cctxt);
   }

   //
   // acceptor class
   //
   public class IDigoutAcpt : IDigoutAcptC
   {
      /// <summary>
      /// Keeps the servant and its native table reachable for as long as the acceptor lives.
      /// </summary>
      private IDigoutServc m_servc;
      private IDigoutServcC m_servcC;
      public IDigoutAcpt(Commque que,
                         getBool_f<IDigoutAcpt> getState,
                         setBool_f<IDigoutAcpt> setState,
                         getBool_f<IDigoutAcpt> attachreq = null,
                         callVoid_f<IDigoutAcpt> attachackn = null,
                         callVoid_f<IDigoutAcpt> detach = null,
                         callVoid_f<IDigoutAcpt> abort = null)
      {
         m_servc = new IDigoutServc(getState,setState,attachreq,attachackn,detach,abort);
         // The back-link is needed because the raw handlers pass the acceptor to the user
         // delegates. It is set before the native acceptor exists.
         m_servc.m_acpt = this;
         m_servcC = m_servc.createServcC();
         // The native acceptor is created on the given queue's handle, and this wrapper owns the
         // returned pointer.
         m_hndl = new HandleRef(this, IDigoutAcptC_new(ref m_servcC,que.m_hndl));
      }
      ~IDigoutAcpt()
      {
         IDigoutAcptC_delete(m_hndl);
      }
      public void cbState()
      {
	 // Calls the native state callback with a null client context and discards its result.
	 IDigoutAcptC_cbState(m_hndl,NULL);
      }
   }
}

/*
 * Holds seven Callb slots; sequential layout keeps them in declared order, so reordering fields
 * moves every later offset.
 */
using System.Runtime.InteropServices;


namespace lanlador
{
  [StructLayout(LayoutKind.Sequential)]
  public struct IActivatorCallbC
  {
    public Callb m_cbConnect;
    public Callb m_cbDisconn;
    public Callb m_cbAbort;
    public Callb m_cbOpen;
    public Callb m_cbClose;
    public Callb m_cbRespond;
    public Callb m_cbLock;
  }
}

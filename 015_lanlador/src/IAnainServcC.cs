/*
 * Groups five Servc entries in sequential layout, so field order fixes their memory offsets.
 */
using System.Runtime.InteropServices;


namespace lanlador
{
  [StructLayout(LayoutKind.Sequential)]
  public struct IAnainServcC
  {
    public Servc m_attachreq;
    public Servc m_attachackn;
    public Servc m_detach;
    public Servc m_abort;
    public Servc m_getValue;
  }
}

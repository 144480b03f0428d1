/*
 * Holds seven Servc entries in sequential layout, so their declared order fixes each entry's
 * memory offset.
 */
using System.Runtime.InteropServices;


namespace lanlador
{
  [StructLayout(LayoutKind.Sequential)]
  public struct IActivatorServcC
  {
    public Servc m_attachreq;
    public Servc m_attachackn;
    public Servc m_detach;
    public Servc m_abort;
    public Servc m_join;
    public Servc m_leave;
    public Servc m_activate;
  }
}

/*
 * Wraps the application object in lanlador.dll. lanladorAppC creates it with three lifecycle
 * callbacks routed to the overridable OnStartup, OnShutdown and OnExit, and deletes it in its
 * finalizer. lanladorApp exposes init, run, shutdown, abort and term as direct native calls and
 * keeps a static instance. That instance is set only by a successful init and cleared by term, so
 * getInstance returns null before init and after term.
 */
namespace lanlador
{
using System;
using System.Runtime.InteropServices;

//-----------------------------------------------------------------------------

public class lanladorAppC
{
    /// <summary>
    /// The delegates and Callb values are kept in fields so they stay reachable as long as this
    /// object does; each Callb is passed to the native constructor by reference.
    /// </summary>
    protected unsafe lanladorAppC()
    {
        m_cbOnStartupC = (ctxt) => { OnStartup(); };
        m_cbOnShutdownC= (ctxt) => { OnShutdown(); };
        m_cbOnExitC    = (ctxt) => { OnExit(); };

        m_OnStartup    = new Callb(m_cbOnStartupC);
        m_OnShutdown   = new Callb(m_cbOnShutdownC);
        m_OnExit       = new Callb(m_cbOnExitC);

        m_hndl = new HandleRef(this,
            lanladorAppC_new(ref m_OnStartup, ref m_OnShutdown, ref m_OnExit));
    }
    ~lanladorAppC()
    {
        lanladorAppC_delete(m_hndl);
    }

    protected virtual void OnStartup()
    {
        Console.WriteLine("lanladorAppC.OnStartup()");
    }

    protected virtual void OnShutdown()
    {
        Console.WriteLine("lanladorAppC.OnShutdown()");
    }

    /// <summary>
    /// The default exits the process with code 0; an override that does not call the base leaves
    /// the process running.
    /// </summary>
    protected virtual void OnExit()
    {
        Console.WriteLine("lanladorAppC.OnExit()");

        Environment.Exit(0);
    }

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr lanladorAppC_new(ref Callb startup, ref Callb shutdown, ref Callb exit);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void lanladorAppC_delete(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern int  lanladorAppC_init(HandleRef self,
        [MarshalAs(UnmanagedType.LPStr)] string name,
        [MarshalAs(UnmanagedType.LPStr)] string cfg,
        [MarshalAs(UnmanagedType.LPStr)] string mdir,
        [MarshalAs(UnmanagedType.LPStr)] string nspc,
        [MarshalAs(UnmanagedType.LPStr)] string srb,
        [MarshalAs(UnmanagedType.LPStr)] string dlv);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void lanladorAppC_term(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern int  lanladorAppC_setprogname(HandleRef self, [MarshalAs(UnmanagedType.LPStr)] string name);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void lanladorAppC_run(HandleRef self);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void lanladorAppC_shutdown(HandleRef self);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void lanladorAppC_abort(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr lanladorAppC_getname(HandleRef self);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern int   lanladorAppC_setunbfd(HandleRef self);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern uint  lanladorAppC_isInitialized(HandleRef self);

    protected System.Runtime.InteropServices.HandleRef m_hndl;

    private callb_f m_cbOnStartupC;
    private callb_f m_cbOnShutdownC;
    private callb_f m_cbOnExitC;

    private Callb m_OnStartup;
    private Callb m_OnShutdown;
    private Callb m_OnExit;
}

//-----------------------------------------------------------------------------

public class lanladorApp : lanladorAppC
{
    /// <summary>
    /// Returns -1 when an instance already exists or the native init reports a negative result, so
    /// only one app can be initialized until term. Null arguments are passed as null pointers.
    /// </summary>
    public int init(string name=null, string cfg=null, string mdir=null,
        string nspc=null, string srb=null, string dlv=null)
    {
        if( instance != null)
            return -1;

        if( lanladorAppC_init(m_hndl, name, cfg, mdir, nspc, srb, dlv) < 0)
            return -1;

        instance = this;

        return 0;
    }

    /// <summary>
    /// Acts only while the native side reports itself initialized; the static instance is cleared
    /// before the native term runs.
    /// </summary>
    public void term()
    {
        if( isInitialized()) {
            instance = null;
            lanladorAppC_term(m_hndl);
        }
    }

    public int setprogname(string name)
    {
        return lanladorAppC_setprogname(m_hndl, name);
    }

    public void run()
    {
        lanladorAppC_run(m_hndl);
    }

    public void shutdown()
    {
        lanladorAppC_shutdown(m_hndl);
    }

    public void abort()
    {
        lanladorAppC_abort(m_hndl);
    }

    public int setunbfd()
    {
        return lanladorAppC_setunbfd(m_hndl);
    }

    /// <summary>
    /// The native result is a pointer, wrapped in Str and converted to a managed string.
    /// </summary>
    public string getname()
    {
        var str = new Str(lanladorAppC_getname(m_hndl));

        return str.ToString();
    }

    public bool isInitialized()
    {
        // Any nonzero native result counts as initialized.
        return lanladorAppC_isInitialized(m_hndl) != 0;
    }

    public static lanladorApp getInstance() { return instance; }

    private static lanladorApp instance = null;
}
}

/*
 * Runs the calling thread's dispatcher in a nested loop until its queued work above Background
 * priority is done, then returns.
 */
using System.Windows.Threading;

namespace SyraTro.HMI.Utilities
{
    public class DoEventsMimic
    {
        public DoEventsMimic()
        {
        }

        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame(true);

            // The queued callback ends the nested frame pushed below.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new System.Threading.SendOrPostCallback(delegate (object arg)
                {
                    DispatcherFrame f = arg as DispatcherFrame;
                    f.Continue = false;
                }), frame);

            Dispatcher.PushFrame(frame);
        }
    }
}

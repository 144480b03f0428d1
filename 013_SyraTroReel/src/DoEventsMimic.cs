/*
 * Runs a nested dispatcher loop on the calling thread until a callback queued at Background
 * priority ends it, so pending dispatcher work gets processed first.
 */
using System.Windows.Threading;
using System.Threading;

namespace SyraTro.Reel
{
    public class DoEventsMimic
    {
		public static void DoEvents()
		{
			DispatcherFrame frame = new DispatcherFrame(true);
			Dispatcher.CurrentDispatcher.BeginInvoke(
				DispatcherPriority.Background, 
				new SendOrPostCallback(arg => 
						{
							if (arg is DispatcherFrame) (arg as DispatcherFrame).Continue = false;
						}
						), frame
				);
			Dispatcher.PushFrame(frame);
		}
    }
}

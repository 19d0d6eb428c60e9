/*
 * Static queue of status text passed from the worker to the UI. The AutoResetEvent is created
 * signaled and serves as a lock around each access.
 */
using System.Collections;
using System.Threading;

namespace ApiTan_Free
{
    class MoniMesg
    {
        static public Queue queue = new Queue();
        static public AutoResetEvent qlock = new AutoResetEvent(true);

        static public void SetMessage(string mesg)
        {
            qlock.WaitOne();
            queue.Enqueue(mesg);
            qlock.Set();
        }
    }
}

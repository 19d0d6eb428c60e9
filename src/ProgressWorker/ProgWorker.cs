/*
 * Turns a job's progress into percentage updates for a progress display and passes them on through
 * PBQueue. Init sets the scale, and then Report or BaseUp advance the percentage in fixed steps.
 * The Publish overloads instead send percentages directly, and they add a time-left estimate once
 * Publish_Start has stamped StartTime. Every change to PBQueue happens between Qlock.WaitOne and
 * Qlock.Set. Report and Finish pump window messages so a display on the calling thread can
 * repaint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

namespace ProgressWorker
{
    public class ProgWorker
    {
        /// <summary>
        /// One queued update. LeftTime stays at TimeSpan.MinValue when no estimate is made, and
        /// constructors that don't set Value leave it at 10.
        /// </summary>
        public class Param
        {
            public int Value = 10;
            public string Text = "";
            public bool Visible = true;
            public TimeSpan LeftTime = TimeSpan.MinValue;
            public Param() { }
            public Param(string text)
            {
                Text = text;
            }
            public Param(int value, string text)
            {
                Text = text;
                Value = value;
            }
            public Param(int value)
            {
                Value = value;
            }
            public Param(bool visible)
            {
                Visible = visible;
            }
        }
        /// <summary>
        /// loopStep is set by Init to MaxValue / DiviNumber. loopValue is the threshold the next
        /// Report must reach, and it grows by one step for each accepted report.
        /// </summary>
        public double loopStep;
        public double loopValue;
        public int DiviNumber;
        public double MaxValue;
        public int BaseValue;
        public int PreValue;

        public Queue PBQueue = new Queue();
        /// <summary>
        /// Serves as a lock: it is created signaled, so the first WaitOne passes and resets it, and
        /// it stays reset until Set.
        /// </summary>
        public AutoResetEvent Qlock = new AutoResetEvent(true);
        /// <summary>
        /// MaxValue makes every StartTime &lt; Now test fail, so no LeftTime is computed until
        /// Publish_Start runs.
        /// </summary>
        public DateTime StartTime = DateTime.MaxValue;
        public ProgWorker()
        {
        }
        public void Init(int diviNumber, double maxValue, string text = "", int WaitTime = 0)
        {
            DiviNumber = diviNumber;
            MaxValue = maxValue;
            loopValue = 0;
            this.loopStep = MaxValue / (DiviNumber);
            BaseValue = 0;
            // For example, diviNumber 10 and maxValue 200 give a step of 20. Report(0) then lifts
            // loopValue to 20 and queues (40 * 100 / 200) = 20 percent.
            Report(0, text, WaitTime);
        }
        public bool Report(double sourceValue, string text = "", int WaitTime = 0)
        {
            // A value below the threshold returns false. An accepted value moves the threshold by
            // only one step, however far the value has gone.
            if (sourceValue + BaseValue < loopValue)
            {
                return false;
            }
            loopValue += this.loopStep;
            Param p = new Param();
            p.Text = text;
            // The percentage is taken one step ahead of the new threshold, rounded by adding 0.5
            // before truncating, then clamped to 0..100. Continuing the example, Report(25) sets
            // loopValue to 40 and queues 30.
            p.Value = (int)(((loopValue + this.loopStep) * 100 / MaxValue) + 0.5);
            p.Value = (p.Value > 100) ? 100 : p.Value;
            p.Value = (p.Value < 0) ? 0 : p.Value;
            p.Visible = true;
            Qlock.WaitOne();
            PBQueue.Enqueue(p);
            Qlock.Set();
            Application.DoEvents();
            if (WaitTime > 0)
            {
                for (int i = 0; i < WaitTime; i++)
                {
                    System.Threading.Thread.Sleep(10);
                    Application.DoEvents();
                }
            }

            return true;
        }
        public void BaseUp(int sourceValue, string text = "")
        {
            BaseValue += sourceValue;
            Report(BaseValue, text);
        }
        public void Finish(bool visible, int waitms = 0)
        {
            // A visible 100 percent goes first so the full bar shows during the wait; the second
            // update then applies the requested visibility.
            Param p = new Param();
            p.Text = "";
            p.Value = 100;
            p.Visible = true;
            Qlock.WaitOne();
            PBQueue.Enqueue(p);
            Qlock.Set();

            // Waits waitms in 10 ms slices, as Report counts its WaitTime; e.g. waitms 1000 gives
            // 100 sleeps of 10 ms.
            int WaitTime = (waitms / 10);
            for (int i = 0; i < WaitTime; i++)
            {
                System.Threading.Thread.Sleep(10);
                Application.DoEvents();
            }
            p = new Param();
            p.Text = "";
            p.Value = 100;
            p.Visible = visible;

            Qlock.WaitOne();
            PBQueue.Enqueue(p);
            Qlock.Set();
        }
        static public ProgWorker Job = new ProgWorker();
        public void Clear()
        {
            Qlock.WaitOne();
            PBQueue.Clear();
            Qlock.Set();
        }
        public void Publish()
        {
            Param prm = new Param(true);
            Qlock.WaitOne();
            PBQueue.Enqueue(prm);
            Qlock.Set();
        }
        public void Publish(Param prm)
        {

            // A repeat of the last percentage is dropped. Time left is elapsed * (100 / value -
            // 1); for example, 25 percent after 30 s gives 30 * 3 = 90 s.
            if (PreValue == prm.Value)
            {
                return;
            }
            if (StartTime < DateTime.Now && prm.Value > 0)
            {
                DateTime Now = DateTime.Now;
                TimeSpan ts1 = Now - StartTime;
                DateTime EndTime = Now.AddSeconds(ts1.TotalSeconds * ((100.0 / prm.Value) - 1));
                prm.LeftTime = EndTime - Now;
            }
            Qlock.WaitOne();
            PBQueue.Enqueue(prm);
            Qlock.Set();
            PreValue = prm.Value;
        }
        public void Publish_End()
        {
            Param prm = new Param(false);
            // Clearing first makes this hidden zero-percent update the next one taken from the
            // queue.
            prm.Value = 0;
            Qlock.WaitOne();
            PBQueue.Clear();
            PBQueue.Enqueue(prm);
            Qlock.Set();
            PreValue = prm.Value;
        }
        public void Publish_Start(string text)
        {
            // Stamping StartTime enables the time estimates in later calls, and clearing drops
            // updates left over from an earlier job.
            StartTime = DateTime.Now;
            Param prm = new Param(true);
            prm.Text = text;
            prm.Value = 0;
            Qlock.WaitOne();
            PBQueue.Clear();
            PBQueue.Enqueue(prm);
            Qlock.Set();
            PreValue = prm.Value;
        }
        public void Publish(string text)
        {
            Param prm = new Param(text);
            // A text-only update keeps the last published percentage, so the bar stays where it is
            // and the estimate uses the job's progress.
            prm.Value = PreValue;
            if (StartTime < DateTime.Now && prm.Value > 0)
            {
                DateTime Now = DateTime.Now;
                TimeSpan ts1 = Now - StartTime;
                DateTime EndTime = Now.AddSeconds(ts1.TotalSeconds * ((100.0 / prm.Value) - 1));
                prm.LeftTime = EndTime - Now;
            }
            Qlock.WaitOne();
            PBQueue.Enqueue(prm);
            Qlock.Set();
        }
        public void Publish(int value)
        {
            Param prm = new Param(value);
            if (PreValue == prm.Value)
            {
                return;
            }
            if (StartTime < DateTime.Now && prm.Value > 0)
            {
                DateTime Now = DateTime.Now;
                TimeSpan ts1 = Now - StartTime;
                DateTime EndTime = Now.AddSeconds(ts1.TotalSeconds * ((100.0 / prm.Value) - 1));
                prm.LeftTime = EndTime - Now;
            }
            Qlock.WaitOne();
            PBQueue.Enqueue(prm);
            Qlock.Set();
            PreValue = prm.Value;
        }
        public void Publish_Parallel(int value)
        {
            Qlock.WaitOne();
            // The count is updated under Qlock so several workers can add finished units. The
            // percentage is scaled by 105 and rounded: total 200 and count 100 give 52.5 + 0.5,
            // truncated to 53, and a full count gives 105.
            Parallel_Cnt += value;
            Qlock.Set();
            Publish((int)(((105.0 * Parallel_Cnt)/Parallel_Value)+0.5));
        }
        public int Parallel_Value = 0;
        public int Parallel_Cnt = 0;
        /// <summary>
        /// Must run before Publish_Parallel, which divides by Parallel_Value.
        /// </summary>
        public void Publish_Parallel_Init(int total)
        {
            Parallel_Value = total;
            Parallel_Cnt = 0;
        }
    }
}

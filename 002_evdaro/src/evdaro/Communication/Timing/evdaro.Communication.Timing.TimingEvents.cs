/*
 * Collects the notices that timing-device communication code raises (staging, course selection,
 * finish, memory, rank, passing, channel, speed, heartbeat and similar times) and delivers each
 * one to its subscribers. Most raising methods return at once when nobody has subscribed.
 * Otherwise, if a SynchronizationObject is set and reports InvokeRequired, they marshal the call
 * through ISynchronizeInvoke.Invoke, which waits until the handler has run on that object's
 * thread; in every other case they call the handlers directly on the caller's thread. Several
 * events go through Events.OnEvent or the private RaiseBibTime helper instead of repeating this
 * branch. OnChannel and OnPassing also use the one-shot SyncOnNextImpulse flag to set the system
 * clock from an impulse time, and ParseBib is a static helper that splits a bib string into a
 * prefix and a number.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text.RegularExpressions;
using evdaro.Assorted;
using evdaro.Communication.Timing.Daldemex;
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Summary description for TimingEvents.
    /// </summary>
    public class TimingEvents
    {
        /// <summary>
        /// One-shot request: the next OnChannel or OnPassing call clears it and sets the system
        /// time to that impulse's time, even when nobody subscribes to Channel or Passing.
        /// </summary>
        public bool SyncOnNextImpulse;

        /// <summary>
        /// When this is set and InvokeRequired is true, handlers are called through Invoke on its
        /// thread; when it is null, the raising methods that test it call handlers on the raising
        /// thread.
        /// </summary>
        public ISynchronizeInvoke SynchronizationObject;

        /// <summary>
        /// Passed as the sender argument to most handlers, so subscribers see this object rather
        /// than the TimingEvents instance; OnSequentialTime, OnHeartbeat and the calls through
        /// Events.OnEvent pass this instance instead.
        /// </summary>
        public object sender;

        /// <summary>
        /// Either argument may be null; a null synchronizationObject makes the raising methods that
        /// test it call handlers on the caller's thread.
        /// </summary>
        public TimingEvents(ISynchronizeInvoke synchronizationObject, object sender)
        {
            this.SynchronizationObject = synchronizationObject;
            this.sender = sender;
        }

        public event BibStagedEventHandler BibStaged;

        public event BibCourseEventHandler BibCourseSelected;

        public event BibTimeEventHandler BibTimeFinished;

        public event BibTimeEventHandler BibTotaltimeFinished;

        public event BibTimeEventHandler BibTimeFinishedFirst;

        public event BibTimeEventHandler BibMemorytime;

        public event BibTimeCourseEventHandler BibCourseFinished;

        public event CourseTimeEventHandler CourseTimeFinished;

        public event BibTimeEventHandler Classement;

        public event EventHandler<ChannelEventArgs> Channel;

        public event EventHandler<PassingEventArgs> Passing;

        public event EventHandler<SpeedEventArgs> Speed;

        public event BibRankTimeEventHandler BibRankTime;

        public event EventHandler<SecondsOrPointsEventArgs> SecondsOrPointsReceived;
        /// <summary>
        /// Forwards to Events.OnEvent with this instance as sender, not the stored sender field,
        /// and hands it SynchronizationObject.
        /// </summary>
        internal void OnSecondsOrPointsReceived(SecondsOrPointsEventArgs e)
        {
           Events.OnEvent<SecondsOrPointsEventArgs>(SecondsOrPointsReceived, (object) this, e, SynchronizationObject);
        }
        public event BibTimeEventHandler BibSequentialTime;
        public event EventHandler<ChannelStatesEventArgs> ChannelStatesReceived;
        public event EventHandler<TrainingRefEventArgs> TrainingRefReceived;
        public event EventHandler<HeartbeatEventArgs> Heartbeat;

        /// <summary>
        /// Raises BibStaged with the stored sender, bib a and stage type b; the Invoke path packs
        /// the three values into an object array in the delegate's parameter order.
        /// </summary>
        internal void OnBibStaged(int a, StageTypes b)
        {
            if (BibStaged == null)
                return;
            if (SynchronizationObject != null)
            {
                // Invoke runs the handler on the synchronizing object's thread and waits for it,
                // so this method returns only after the subscribers have finished.
                if (SynchronizationObject.InvokeRequired)
                    SynchronizationObject.Invoke(BibStaged, new object[3]
                   {
            sender,
            a,
            b
                   });
                else
                    BibStaged(sender, a, b);
            }
            else
                BibStaged(sender, a, b);
        }

        internal void OnBibCourseSelected(int bib, Courses course, StageTypes stageType)
        {
            if (this.BibCourseSelected == null)
                return;
            if (this.SynchronizationObject != null)
            {
                if (this.SynchronizationObject.InvokeRequired)
                    this.SynchronizationObject.Invoke((Delegate)this.BibCourseSelected, new object[4] { this.sender, (object)bib, (object)course, (object)stageType });
                else
                    this.BibCourseSelected(this.sender, bib, course, stageType);
            }
            else
                this.BibCourseSelected(this.sender, bib, course, stageType);
        }
        /// <summary>
        /// Public, unlike most raisers here, so callers outside the assembly can report a bib's
        /// finish time through BibTimeFinished with the same marshalling rules.
        /// </summary>
        public void OnBibFinished(int bib, Time time)
        {
            if (this.BibTimeFinished == null)
                return;
            if (this.SynchronizationObject != null)
            {
                if (this.SynchronizationObject.InvokeRequired)
                    this.SynchronizationObject.Invoke((Delegate)this.BibTimeFinished, new object[3]
                    {
                    (object) this.sender,
                    (object) bib,
                    (object) time
                    });
                else
                    this.BibTimeFinished(this.sender, bib, time);
            }
            else
                this.BibTimeFinished(this.sender, bib, time);
        }

        /// <summary>
        /// Same pattern as OnBibFinished, but raises BibTotaltimeFinished for a bib's total time.
        /// </summary>
        internal void OnTotaltimeFinished(int bib, Time time)
        {
            if (this.BibTotaltimeFinished == null)
                return;
            if (this.SynchronizationObject != null)
            {
                if (this.SynchronizationObject.InvokeRequired)
                    this.SynchronizationObject.Invoke((Delegate)this.BibTotaltimeFinished, new object[3] { this.sender, (object)bib, (object)time });
                else
                    this.BibTotaltimeFinished(this.sender, bib, time);
            }
            else
                this.BibTotaltimeFinished(this.sender, bib, time);
        }

        /// <summary>
        /// Same pattern, raising BibTimeFinishedFirst with the stored sender, bib and time.
        /// </summary>
        internal void OnBibTimeFinishedFirst(int bib, Time time)
        {
            if (this.BibTimeFinishedFirst == null)
                return;
            if (this.SynchronizationObject != null)
            {
                if (this.SynchronizationObject.InvokeRequired)
                    this.SynchronizationObject.Invoke((Delegate)this.BibTimeFinishedFirst, new object[3] { this.sender, (object)bib, (object)time });
                else
                    this.BibTimeFinishedFirst(this.sender, bib, time);
            }
            else
                this.BibTimeFinishedFirst(this.sender, bib, time);
        }

        /// <summary>
        /// Same pattern, raising BibMemorytime with the stored sender, bib and time.
        /// </summary>
        internal void OnBibMemorytime(int bib, Time time)
        {
            if (this.BibMemorytime == null)
                return;
            if (this.SynchronizationObject != null)
            {
                if (this.SynchronizationObject.InvokeRequired)
                    this.SynchronizationObject.Invoke((Delegate)this.BibMemorytime, new object[3] { this.sender, (object)bib, (object)time });
                else
                    this.BibMemorytime(this.sender, bib, time);
            }
            else
                this.BibMemorytime(this.sender, bib, time);
        }
        internal void OnClassement(int bib, Time time)
        {
            // Copying the event into a local means the null test and the call use the same
            // delegate even if a subscriber detaches in between.
            BibTimeEventHandler eventHandler = this.Classement;
            if (eventHandler == null)
                return;
            if (this.SynchronizationObject != null)
            {
                if (this.SynchronizationObject.InvokeRequired)
                    this.SynchronizationObject.Invoke((Delegate)eventHandler, new object[3] { (object)this.sender, (object)bib, (object)time });
                else
                    eventHandler(this.sender, bib, time);
            }
            else
                eventHandler(this.sender, bib, time);
        }
        /// <summary>
        /// The clock sync runs before the subscriber check, so the flag is used up even when
        /// Channel has no handlers; it is cleared before SystemTime.Set, so one impulse resets the
        /// clock only once.
        /// </summary>
        public void OnChannel(ChannelEventArgs e)
        {
            if (this.SyncOnNextImpulse)
            {
                this.SyncOnNextImpulse = false;
                SystemTime.Set(e.Time);
            }
            if (this.Channel == null)
                return;
            // Unlike the bib raisers, a null SynchronizationObject and a false InvokeRequired
            // share one direct-call branch here.
            if (this.SynchronizationObject != null && this.SynchronizationObject.InvokeRequired)
                this.SynchronizationObject.Invoke((Delegate)this.Channel, new object[2] { (object)this.sender, (object)e });
            else
                this.Channel(this.sender, e);
        }
        /// <summary>
        /// Same one-shot clock sync as OnChannel, using the passing's time, followed by the same
        /// local-copy raise of Passing.
        /// </summary>
        internal void OnPassing(PassingEventArgs e)
        {
            if (this.SyncOnNextImpulse)
            {
                this.SyncOnNextImpulse = false;
                SystemTime.Set(e.Time);
            }
            EventHandler<PassingEventArgs> passing = this.Passing;
            if (passing == null)
                return;
            if (this.SynchronizationObject != null && this.SynchronizationObject.InvokeRequired)
                this.SynchronizationObject.Invoke((Delegate)passing, new object[2] { (object)this.sender, (object)e });
            else
                passing(this.sender, e);
        }

        /// <summary>
        /// Forwards to Events.OnEvent with this instance as sender and the current
        /// SynchronizationObject.
        /// </summary>
        internal void OnSpeed(SpeedEventArgs e)
        {
            Events.OnEvent<SpeedEventArgs>(Speed, (object)this, e, SynchronizationObject);
        }

        /// <summary>
        /// The Invoke path passes four values in the handler's order: sender, bib, rank, time.
        /// </summary>
        internal void OnBibRankTime(int bib, int rank, Time time)
        {
            if (this.BibRankTime == null)
                return;
            if (this.SynchronizationObject != null)
            {
                if (this.SynchronizationObject.InvokeRequired)
                    this.SynchronizationObject.Invoke((Delegate)this.BibRankTime, new object[4]
                    {
                    (object) this.sender,
                    (object) bib,
                    (object) rank,
                    (object) time
                    });
                else
                    this.BibRankTime(this.sender, bib, rank, time);
            }
            else
                this.BibRankTime(this.sender, bib, rank, time);
        }
        /// <summary>
        /// Public forwarder to Events.OnEvent, with this instance as sender.
        /// </summary>
        public void OnChannelStatesReceived(ChannelStatesEventArgs e)
        {
           Events.OnEvent<ChannelStatesEventArgs>(ChannelStatesReceived, (object) this, e, SynchronizationObject);
        }

        /// <summary>
        /// Built once for the type; its pattern text comes from aek.hcw(3510), and ParseBib uses
        /// only its first match.
        /// </summary>
        static Regex INTEGER = new Regex(aek.hcw(3510));

        /// <summary>
        /// Example: if the pattern matches the digits "12" in "A12", match.Index is 1, so
        /// bibInteger is 12 and bibPrefix is "A"; for "12" alone the index is 0 and bibPrefix is
        /// empty. Any text after the match is dropped. With no match, bibInteger is 0 and bibPrefix
        /// is the whole input. A null bib makes Regex.Match throw ArgumentNullException.
        /// </summary>
        public static void ParseBib(string bib, out int bibInteger, out string bibPrefix)
        {
            Match match = INTEGER.Match(bib);
            if (match.Success)
            {
                // int.Parse throws FormatException or OverflowException when the matched text is
                // not a number within Int32 range.
                bibInteger = int.Parse(bib.Substring(match.Index, match.Length));
                if (match.Index > 0)
                {
                    bibPrefix = bib.Substring(0, match.Index);
                    return;
                }

                bibPrefix = "";
                return;
            }

            bibInteger = 0;
            bibPrefix = bib;
        }

        internal void OnTrainingRefReceived(TrainingRefEventArgs e)
        {
            // Forwards to Events.OnEvent with this instance as sender.
            Events.OnEvent<TrainingRefEventArgs>(TrainingRefReceived, (object)this, e, SynchronizationObject);
        }

        internal void OnSequentialTime(int bib, Time time)
        {
            // The local is named timeFinishedFirst but holds BibSequentialTime; handlers receive
            // this instance as sender, not the stored sender field.
            BibTimeEventHandler timeFinishedFirst = this.BibSequentialTime;
            if (timeFinishedFirst == null)
                return;
            if (this.SynchronizationObject != null)
            {
                if (this.SynchronizationObject.InvokeRequired)
                    this.SynchronizationObject.Invoke((Delegate)timeFinishedFirst, new object[3] { (object)this, (object)bib, (object)time });
                else
                    timeFinishedFirst(this, bib, time);
            }
            else
                timeFinishedFirst(this, bib, time);
        }

        internal void OnHeartbeat(Time t)
        {
           EventHandler<HeartbeatEventArgs> heartbeat = this.Heartbeat;
           if (heartbeat == null)
              return;
           // The args object is built only after a subscriber has been found, so nothing is
           // allocated when nobody listens; sender is this instance.
           HeartbeatEventArgs args = new HeartbeatEventArgs();
           args.Heartbeat = t;
           if (this.SynchronizationObject != null)
           {
              if (this.SynchronizationObject.InvokeRequired)
                 this.SynchronizationObject.Invoke((Delegate)heartbeat, new object[2] { (object)this, (object)args });
              else
                 heartbeat((object)this, args);
           }
           else
              heartbeat((object)this, args);
        }

        /// <summary>
        /// Each of these shares the bib-and-time signature and is raised by a matching one-line On
        /// method below through RaiseBibTime.
        /// </summary>
        public event BibTimeEventHandler BibFinished_2, BibFinished_3, BibFinished_4, Channel_2_Start, Channel_2_Finish, X1, Xn, H2, SonderKanal2, Manually, Disturbance, Intermediate, IntermediateReceived, Runtime;
        public event BibTimeNumberEventHandler BibFinishedWithTimeNumber;

        internal void OnBibFinished_2(int bib, Time time) => RaiseBibTime(BibFinished_2, bib, time);
        internal void OnBibFinished_3(int bib, Time time) => RaiseBibTime(BibFinished_3, bib, time);
        internal void OnBibFinished_4(int bib, Time time) => RaiseBibTime(BibFinished_4, bib, time);
        internal void OnChannel_2_Start(int bib, Time time) => RaiseBibTime(Channel_2_Start, bib, time);
        internal void OnChannel_2_Finish(int bib, Time time) => RaiseBibTime(Channel_2_Finish, bib, time);
        internal void OnX1(int bib, Time time) => RaiseBibTime(X1, bib, time);
        internal void OnXn(int bib, Time time) => RaiseBibTime(Xn, bib, time);
        internal void OnH2(int bib, Time time) => RaiseBibTime(H2, bib, time);
        internal void OnSonderKanal2(int bib, Time time) => RaiseBibTime(SonderKanal2, bib, time);
        internal void OnManually(int bib, Time time) => RaiseBibTime(Manually, bib, time);
        internal void OnDisturbance(int bib, Time time) => RaiseBibTime(Disturbance, bib, time);
        internal void OnIntermediate(int bib, Time time) => RaiseBibTime(Intermediate, bib, time);
        internal void OnIntermediateReceived(int bib, Time time) => RaiseBibTime(IntermediateReceived, bib, time);
        internal void OnRuntime(int bib, Time time) => RaiseBibTime(Runtime, bib, time);

        /// <summary>
        /// The Invoke path passes sender, bib, timeNumber and time in the delegate's parameter
        /// order.
        /// </summary>
        internal void OnBibFinishedWithTimeNumber(int bib, int timeNumber, Time time)
        {
            BibTimeNumberEventHandler handler = BibFinishedWithTimeNumber;
            if (handler == null)
                return;
            if (SynchronizationObject != null && SynchronizationObject.InvokeRequired)
                SynchronizationObject.Invoke(handler, new object[] { sender, bib, timeNumber, time });
            else
                handler(sender, bib, timeNumber, time);
        }

        /// <summary>
        /// Raises a bib and time notice the same way as OnClassement.
        /// </summary>
        void RaiseBibTime(BibTimeEventHandler handler, int bib, Time time)
        {
            // The handler arrives as an argument, so the delegate tested here is the one called
            // even if subscriptions change meanwhile.
            if (handler == null)
                return;
            if (SynchronizationObject != null && SynchronizationObject.InvokeRequired)
                SynchronizationObject.Invoke(handler, new object[] { sender, bib, time });
            else
                handler(sender, bib, time);
        }
    }

    /// <summary>
    /// timeNumber is the device's running number of the time.
    /// </summary>
    public delegate void BibTimeNumberEventHandler(object sender, int bib, int timeNumber, Time time);

    /// <summary>
    /// Carries the time that OnHeartbeat reports to Heartbeat subscribers.
    /// </summary>
    public class HeartbeatEventArgs : EventArgs
    {
       public Time Heartbeat { get; set; }
    }
}

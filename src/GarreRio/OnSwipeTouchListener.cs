/*
 * Turns raw touch events into four swipe callbacks and a hidden multi-tap callback, all meant to
 * be overridden. OnTouch passes each event to a GestureDetector, whose GestureListener calls back
 * into Parent on a fling. Outside the Production runtime environment, each event is also counted
 * by EasterEggOnTouch. Only the detector's result decides whether the event is consumed.
 */
using System;
using Android.Views;
using Serilog;
using SelreBex.DrabetixNCAAFShared;

namespace SelreBex.GarreRio
{
    public class OnSwipeTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        private GestureDetector gestureDetector;
        private static readonly string TAG = "OnSwipeTouchListener";

        private int _NumberOfClicks;
        /// <summary>
        /// Marks the start of the current tap run; it is reset only when a run begins or ends, not
        /// on every tap.
        /// </summary>
        private DateTime _TimeOfLastClick;

        public OnSwipeTouchListener()
        {
            gestureDetector = new GestureDetector(new GestureListener { Parent = this });
        }

        private void ResetTimer()
        {
            _TimeOfLastClick = DateTime.Now;
        }

        /// <summary>
        /// Counts Down events only. A run must reach ten taps within 3 seconds of its first tap,
        /// because the timer is not refreshed per tap. With taps every 0.25 s, the tenth lands at
        /// 2.25 s and fires OnShowEasterEgg. A tap at 3.1 s instead restarts the count at 1. It
        /// always returns false.
        /// </summary>
        private bool EasterEggOnTouch(View v, MotionEvent e)
        {
            if (e.Action != MotionEventActions.Down)
                return false;

            if (_NumberOfClicks == 0)
            {
                _NumberOfClicks = 1;
                ResetTimer();
            }
            else
            {
                DateTime currentTime = DateTime.Now;

                if ((currentTime - _TimeOfLastClick).TotalSeconds < 3)
                    ++_NumberOfClicks;
                else
                {
                    _NumberOfClicks = 1;
                    ResetTimer();
                }
            }

            if (_NumberOfClicks >= 10)
            {
                OnShowEasterEgg();
                _NumberOfClicks = 0;
                ResetTimer();
            }

            return false;
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            if (DrabetixNCAAFSharedConstants.Constants.RuntimeEnvironment != RuntimeEnvironment.Production)
            {
                EasterEggOnTouch(v, e);
            }
            return gestureDetector.OnTouchEvent(e);
        }

        private class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            private const int SWIPE_THRESHOLD = 100;
            private const int SWIPE_VELOCITY_THRESHOLD = 100;

            public OnSwipeTouchListener Parent { get; set; }

            /// <summary>
            /// The larger of the two distances picks the axis. That axis then needs both distance
            /// and velocity above 100. For example, diffX 150, diffY 40 and velocityX 500 give a
            /// right swipe. A fling of diffX 80 returns false even though horizontal wins. Positive
            /// Y is downward, so diffY &gt; 0 means OnSwipeBottom.
            /// </summary>
            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                bool result = false;
                try
                {
                    float diffY = e2.GetY() - e1.GetY();
                    float diffX = e2.GetX() - e1.GetX();
                    if (Math.Abs(diffX) > Math.Abs(diffY))
                    {
                        if (Math.Abs(diffX) > SWIPE_THRESHOLD && Math.Abs(velocityX) > SWIPE_VELOCITY_THRESHOLD)
                        {
                            if (diffX > 0)
                            {
                                result = Parent.OnSwipeRight();
                            }
                            else
                            {
                                result = Parent.OnSwipeLeft();
                            }
                        }
                    }
                    else
                    {
                        if (Math.Abs(diffY) > SWIPE_THRESHOLD && Math.Abs(velocityY) > SWIPE_VELOCITY_THRESHOLD)
                        {
                            if (diffY > 0)
                            {
                                result = Parent.OnSwipeBottom();
                            }
                            else
                            {
                                result = Parent.OnSwipeTop();
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Errors are logged with a "TAG" property and the result stays false.
                    Log.ForContext("TAG", TAG, false).Error(exception, "Error OnFling");
                }
                return result;
            }
        }

        /// <summary>
        /// Each swipe hook returns false unless overridden; the returned value becomes the fling
        /// result.
        /// </summary>
        public virtual bool OnSwipeRight()
        {
            return false;
        }

        public virtual bool OnSwipeLeft()
        {
            return false;
        }

        public virtual bool OnSwipeTop()
        {
            return false;
        }

        public virtual bool OnSwipeBottom()
        {
            return false;
        }

        public virtual void OnShowEasterEgg()
        {
        }
    }

}

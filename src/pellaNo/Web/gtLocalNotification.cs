/*
 * Keeps a list of local notifications timed against the device clock and hands them to ANM_Wrapper
 * only when the application loses focus; when focus returns, it clears them through ANM_Wrapper.
 * ScheduleNotification and RemoveNotification only edit the list. RegisterNotifications, run from
 * OnApplicationFocus, turns each future entry into a delay in seconds and drops entries whose time
 * has passed. Entries that were handed over stay in the list, so they are handed over again on
 * every later focus loss until their time passes or they are removed.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;


namespace pellaNo.Web
{
    public class gtLocalNotification : pellaNo.Objects.gtComponent
    {
        /// <summary>
        /// A struct, so List.Remove finds an entry by comparing all three fields, and removes only
        /// the first equal entry per call.
        /// </summary>
        private struct Entry
        {
            public string id;
            public DateTime displayTimestamp;
            public string displayText;
        }
        private List<Entry> notificationEntries = new List<Entry>();

        private bool registeredForPush = false;
        private string pushTokenBase64 = null;

        /// <summary>
        /// Null whenever ANM_Wrapper has no instance.
        /// </summary>
        public string PushToken
        {
            get
            {
                if ( ANM_Wrapper.Instance != null )
                {
                    return ANM_Wrapper.Instance.GetGCMToken();
                }
                return null;
            }
        }

        public override void OnPostLoadInit()
        {
            base.OnPostLoadInit();

            this.registeredForPush = true;
        }

        protected virtual void OnApplicationFocus( bool gainFocus )
        {
            if ( !gainFocus )
            {
                this.RegisterNotifications();
            }
            else
            {
                this.UnregisterNotifications();
            }
        }

        public void ScheduleNotification( string id, int secondsFromNow, string message  )
        {
            Entry entry = new Entry();
            entry.id = id;
            entry.displayText = message;
            // The absolute time is stored so the delay can be worked out again at focus loss; a
            // zero or negative secondsFromNow gives an entry that RegisterNotifications drops
            // without sending.
            entry.displayTimestamp = DateTime.Now.AddSeconds( secondsFromNow );
            this.notificationEntries.Add( entry );
        }

        public void RemoveNotification( string id )
        {
            // Collects every entry with this id, so several notifications scheduled under one id
            // are all removed.
            List<Entry> entriesToRemove = this.notificationEntries.FindAll( entry => entry.id == id );
            this.RemoveNotifications( entriesToRemove );
        }

        private void RegisterNotifications()
        {
            // Sorting by display time makes entries go to ANM_Wrapper earliest first.
            this.notificationEntries.Sort( ( x, y ) => x.displayTimestamp.CompareTo( y.displayTimestamp ) );
            DateTime currentTime = DateTime.Now;
            List<Entry> entriesToRemove = new List<Entry>();
            for ( int i = 0; i < this.notificationEntries.Count; ++i )
            {
                Entry entry = this.notificationEntries[ i ];
                if ( entry.displayTimestamp.CompareTo( currentTime ) <= 0 )
                {
                    // Timestamp has already passed at this point, remove the notification
                    entriesToRemove.Add( entry );
                }
                else
                {
                    // Measured against a fresh DateTime.Now rather than currentTime; e.g. an entry
                    // 89.6 seconds ahead is sent as Math.Round 90.
                    int secondsFromNow = (int)Math.Round( entry.displayTimestamp.Subtract( DateTime.Now ).TotalSeconds );
                    if ( ANM_Wrapper.Instance != null )
                    {
                        ANM_Wrapper.Instance.SendNotificationSecsFromNow( secondsFromNow, entry.displayText, null );
                    }
                }
            }
            // Pruning after the loop keeps the list unchanged while it is being indexed.
            this.RemoveNotifications( entriesToRemove );
        }

        private void RemoveNotifications( List<Entry> entriesToRemove )
        {
            for ( int i = 0; i < entriesToRemove.Count; ++i )
            {
                this.notificationEntries.Remove( entriesToRemove[ i ] );
            }
        }

        private void UnregisterNotifications()
        {
            if ( ANM_Wrapper.Instance != null )
            {
                ANM_Wrapper.Instance.ClearActive();
            }
        }

        private void ResetBadgeNum()
        {
        }
    }
}

/*
 * Teleports a player to where their dropped warp grenade lies, six seconds after the drop. Queue
 * starts a one-shot timer. The timer's callback passes the work to the main thread, which reads
 * the item's block position, unloads the item, moves the player there and disposes the timer. Each
 * grenade object owns its own timer.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using UnityEngine;

namespace SDTMWarpLib
{
    public class WarpGrenade
    {
        private EntityPlayer _player;
        private EntityItem _item;
        private System.Timers.Timer _timer;

        public WarpGrenade(EntityPlayer player, EntityItem item)
        {
            _player = player;
            _item = item;
        }

        public void Queue()
        {
            SetTimer();
        }
        private void SetTimer()
        {
            // The interval is 6000 ms. With AutoReset set to false below, Elapsed fires only once.
            _timer = new System.Timers.Timer(6000);
            _timer.Elapsed += (source, e) => ThreadManager.AddSingleTaskMainThread("WarpGrenade", _ => OnTimedEvent(source, e));
            _timer.AutoReset = false;
            _timer.Enabled = true;
        }
        /// <summary>
        /// The timer's pool thread only queues this; it runs on the game's main thread.
        /// </summary>
        private void OnTimedEvent(System.Object source, ElapsedEventArgs e)
        {
            if (_item != null)
            {
                Vector3i strikePoint = _item.GetBlockPosition();
                _item.MarkToUnload();
                SDTM.PlayerUtils.SetPosition(_player, strikePoint);
            }
            _timer.Stop();
            _timer.Dispose();
        }

    }
}

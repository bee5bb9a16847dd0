/*
 * Event arguments that carry only a data channel's name.
 */
using System;

namespace VesselViewMobile.Core.Engine.Models
{
    public class DataChannelEventArgs : EventArgs
    {
        public string ChannelName { get; set; }
    }
}

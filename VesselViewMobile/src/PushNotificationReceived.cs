/*
 * Plain data holder with a title, message and string-keyed custom data; fields start null.
 */
using System;
using System.Collections.Generic;

namespace VesselViewMobile
{
	public class PushNotificationReceived
	{
		public IDictionary<string, string> CustomData;
		public string Title;
		public String Message;
	}
}

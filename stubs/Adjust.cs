// Stand-in for the Adjust attribution SDK (an ad and attribution service, not rebuilt): Adjust runs through an
// IAdjust implementation that prints the start and every tracked event.
using System;
using UnityEngine;

namespace com.adjust.sdk
{
	public class AdjustConfig
	{
		public readonly string appToken;
		public readonly AdjustEnvironment environment;
		public AdjustConfig(string appToken, AdjustEnvironment environment) { this.appToken = appToken; this.environment = environment; }
	}

	public class AdjustEvent
	{
		public readonly string eventToken;
		public double revenue;
		public string currency;
		public AdjustEvent(string eventToken) { this.eventToken = eventToken; }
		public void setRevenue(double amount, string currency) { revenue = amount; this.currency = currency; }
	}

	public class AdjustAttribution
	{
	}

	public static class Adjust
	{
		static readonly IAdjust instance = new AdjustStandIn();
		public static void start(AdjustConfig adjustConfig) { instance.start(adjustConfig); }
		public static void trackEvent(AdjustEvent adjustEvent) { instance.trackEvent(adjustEvent); }
	}

	public class AdjustStandIn : IAdjust
	{
		bool enabled;

		public void start(AdjustConfig adjustConfig)
		{
			enabled = true;
			// Only prints the token and environment, whereas the real SDK starts sending data to
			// Adjust.
			Engine.Print("attribution: start " + adjustConfig.appToken + " " + adjustConfig.environment);
		}

		public void trackEvent(AdjustEvent adjustEvent)
		{
			if (!enabled) return;
			string revenue = adjustEvent.currency == null ? string.Empty : " revenue " + adjustEvent.revenue + " " + adjustEvent.currency;
			Engine.Print("attribution: event " + adjustEvent.eventToken + revenue);
		}

		public bool isEnabled() { return enabled; }
		public string getAdid() { return null; }
		public AdjustAttribution getAttribution() { return null; }
		public void onPause() { }
		public void onResume() { }
		public void sendFirstPackages() { }
		public void setEnabled(bool enabled) { this.enabled = enabled; }
		public void setOfflineMode(bool enabled) { }
		public void setDeviceToken(string deviceToken) { }
		public string getIdfa() { return null; }
		public void setReferrer(string referrer) { }
		/// <summary>
		/// Calls back at once with null, whereas the real SDK passes the device's advertising ID.
		/// </summary>
		public void getGoogleAdId(Action<string> onDeviceIdsRead) { onDeviceIdsRead(null); }
	}
}

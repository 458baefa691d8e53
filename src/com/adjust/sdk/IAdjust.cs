/*
 * Contract for an Adjust wrapper: enable and offline state, identifiers and attribution, pause and
 * resume, starting from a config, tracking events, and reading the Google advertising id through a
 * callback.
 */
using UnityEngine;
using System;

namespace com.adjust.sdk {
    public interface IAdjust {
		bool		isEnabled();
		string		getAdid();
		AdjustAttribution getAttribution();

        void onPause();
        void onResume();

		void sendFirstPackages();

        void setEnabled(bool enabled);
		void setOfflineMode(bool enabled);
		void setDeviceToken(string deviceToken);

        void start(AdjustConfig adjustConfig);
        void trackEvent(AdjustEvent adjustEvent);

        string getIdfa();
        
        void setReferrer(string referrer);

        void getGoogleAdId(System.Action<string> onDeviceIdsRead);
    }
}

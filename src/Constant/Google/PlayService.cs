/*
 * Google Play license key kept as a compile-time string constant.
 */
namespace Constant.Google
{
	struct PlayService
	{
		public const string LICENSE_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
	}
}

/*
 * Sender project number passed to GCM registration in Util.getGcmRegistrationId.
 */
namespace Constant.Google
{
	struct CloudMessage
	{
		public const string PROJECT_NUMBER = "YOUR_GCM_SENDER_ID";
	}
}

/*
 * Float timeout values for in-app purchase and push token steps.
 */
namespace Constant
{
	struct TimeOut
	{
		public const float IAP = 20f;
        public const float PUSH_TOKEN = 20f;
	}
}

/*
 * Japanese dialog texts for a Google Play services prompt and purchase failures.
 */
namespace Constant
{
	struct Error
	{
        // UIドキュメントにて文言管理
		public const string GOOGLE_PLAY_SERVICE_TITLE = "Google Play開発者サービス";
		/// <summary>
		/// Asks whether to check again and warns that push and other Play features may not work
		/// until the service is updated.
		/// </summary>
		public const string GOOGLE_PLAY_SERVICE_MESSAGE = "再度チェックしますか？\nGoogle Play 開発者サービスが\n更新されていない場合、\nPUSH通知がアプリの設定に\n関わらず受け取ることができません。\nその他、Google Playに関わるサービスが\nご利用になれない可能性があります。";
		public const string BUY_INIT_FAILED = "購入処理中にエラーが発生しました\nGoogleアカウントの設定をご確認の上\nアプリを再起動し再度お試しください";
        public const string BUY_PRODUCT = "購入処理中にエラーが発生しました\nアプリを再起動し再度お試しください";
	}
}

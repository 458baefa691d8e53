/*
 * Small Transform shortcuts; Find chains Transform.Find and GetComponent, so an item's "Name"
 * child gives its Text in one call.
 */
using UnityEngine;

public static class TransformExtensions
{
	/// <summary>
	/// 子を探してコンポーネントを返す. 見つからなければnull.
	/// </summary>
	public static T Find<T>(this Transform transform, string path)
	{
		Transform child = transform.Find(path);
		if (child == null) {
			// T has no constraint, so default(T) stands for the null result.
			return default(T);
		}
		return child.GetComponent<T>();
	}

	/// <summary>
	/// 座標の設定.
	/// </summary>
	public static void SetAnchoredPosition(this RectTransform transform, float x, float y)
	{
		transform.anchoredPosition = new Vector2(x, y);
	}
}

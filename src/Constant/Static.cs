/*
 * Looks up the scene object at "Main Camera/Canvas" on every access; the two properties call
 * GetComponent straight on the lookup, while GetCanvas returns default(T) when nothing is found.
 */
using UnityEngine;

namespace Constant
{
	// リテラル用
	public class Static
	{
		public static Transform TrsCanvas
		{
			get { return GameObject.Find("Main Camera/Canvas").GetComponent<Transform>(); }
		}

		public static RectTransform RtrsCanvas
		{
			get { return GameObject.Find("Main Camera/Canvas").GetComponent<RectTransform>(); }
		}

		public static T GetCanvas<T>()
		{
			GameObject canvas = GameObject.Find("Main Camera/Canvas");
			if( canvas == null ) return default(T);

			return canvas.GetComponent<T>();
		}
	}
}

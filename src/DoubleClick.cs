/*
 * Blocks repeated taps with one shared timestamp: a callback runs only when more than 0.8 seconds
 * have passed since the last accepted tap and IndicatorManager.isDisp is false. Example: taps at
 * 10.0, 10.5 and 10.9 run, skip and run.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// ダブルクリック検知.
/// </summary>
public static class DoubleClick 
{
	private static float clickTime = 0;


	//==============================================
	// 状態取得.
	//==============================================
	/// <summary>
	/// ダブルクリック中かを判定する.
	/// </summary>
	/// <returns><c>true</c>, if is was double clicked, <c>false</c> otherwise.</returns>
	public static bool Is() 
	{
		// A clickTime of 0 counts as no earlier tap, so the first call is not blocked.
		return !(clickTime == 0 || (Time.time - clickTime) > 0.8f);
	}
	//----------------------------------------------


	public static void Clear(float time=-1f) 
	{
		// -1 stands for the current time; any other value is stored as given.
		if (time == -1f) 
		{
			time = Time.time;
		}
		
		clickTime = time;
	}
	//----------------------------------------------

	public static void Check(UnityAction callback) 
	{
		if (Is() == false && IndicatorManager.isDisp == false) 
		{
			Clear(-1);
			callback();
		}
	}

	public static void ScrollCheck(RectTransform scrollView, UnityAction callback) 
	{
		if (Is() == false && IndicatorManager.isDisp == false) 
		{
			// The window restarts before the ScrollRectExt check, so a tap that check blocks still
			// blocks the next 0.8 seconds.
			Clear(-1);
			var scroll = scrollView.GetComponent<ScrollRectExt>();
			if (scroll != null && scroll.IsEnableClick()) 
			{
				callback();
			}
		}
	}
	public static void AddClickListener(RectTransform scrollView, Button btn, UnityAction callback) 
	{
		btn.onClick.AddListener(() => 
		{
			ScrollCheck (scrollView, callback);
		});
	}
}

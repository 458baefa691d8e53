/*
 * Holds a coroutine until the web view reports progress of 100, checking once per interval and
 * spending one interval of the timeout on each check that falls short.
 */
using System;
using UnityEngine;

/// <summary>
/// WebViewの読み込み待ち.
/// </summary>
public class WaitForWebViewLoad : CustomYieldInstruction, IDisposable
{
	/// <summary>
	/// 残りのタイムアウト秒数. 0以下はタイムアウト.
	/// </summary>
	public float m_TimeoutSeconds;

	private WebViewObject m_WebView;
	private float m_IntervalSeconds;
	/// <summary>
	/// Starting at zero makes the first poll check progress at once.
	/// </summary>
	private float m_NextCheckSeconds = 0f;

	public WaitForWebViewLoad(WebViewObject _WebView, float _IntervalSeconds, float _TimeoutSeconds)
	{
		m_WebView = _WebView;
		m_IntervalSeconds = _IntervalSeconds;
		m_TimeoutSeconds = _TimeoutSeconds;
	}

	/// <summary>
	/// 読み込み状態は一定間隔ごとに確認する.
	/// </summary>
	public override bool keepWaiting
	{
		get {
			if (m_WebView == null) {
				// Dispose nulls the view, so the wait ends at the next poll.
				return false;
			}

			m_NextCheckSeconds -= Time.deltaTime;
			if (0f < m_NextCheckSeconds) {
				return true;
			}

			if (m_WebView.Progress() >= 100) {
				return false;
			}

			// With an interval of 0.5 and a timeout of 2, the checks leave 1.5, 1, 0.5 and 0, so
			// the fourth short check ends the wait.
			m_TimeoutSeconds -= m_IntervalSeconds;
			m_NextCheckSeconds = m_IntervalSeconds;
			return 0f < m_TimeoutSeconds;
		}
	}

	public void Dispose()
	{
		m_WebView = null;
	}
}

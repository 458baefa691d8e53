/*
 * Holds a coroutine until the given request description's m_Disposed flag is set, checked whenever
 * Unity asks keepWaiting.
 */
using UnityEngine;

/// <summary>
/// 通信終了待ち.
/// </summary>
public class WaitForNetworkRequest : CustomYieldInstruction
{
	private NetworkRequest.RequestDesc m_Desc;

	public WaitForNetworkRequest(NetworkRequest.RequestDesc _Desc)
	{
		m_Desc = _Desc;
	}

	/// <summary>
	/// リクエストが破棄されるまで待つ.
	/// </summary>
	public override bool keepWaiting
	{
		get { return !m_Desc.m_Disposed; }
	}
}
